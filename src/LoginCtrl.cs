/*
 * A login form. InitView fills the fields from PlayerPrefs. The login button checks both fields,
 * posts phone and password, and on success stores the user data, notifies other views and closes
 * the login canvas. OnClickInptField moves a highlight between the field labels.
 */
using UnityEngine;
using UnityEngine.UI;
using NetworkData;

public class LoginCtrl : MonoBehaviour
{
    [SerializeField]
    InputField phoneInputField;

    [SerializeField]
    InputField passwordInputField;

    [SerializeField]
    GameObject clearBtn;

    [SerializeField]
    GameObject passwordClearBtn;

    Text curSelectText;

    void Start()
    {
        InitView();
    }

    void InitView()
    {
        // The fields are filled only if a phone was stored. A successful login deletes the
        // password key, so GetString then returns an empty string.
        if (PlayerPrefs.HasKey("phone"))
        {
            phoneInputField.text = PlayerPrefs.GetString("phone");
            passwordInputField.text = PlayerPrefs.GetString("password");
        }
    }

    public void OnClikcLoginBtn()
    {
        // The account is checked before the password; each check shows its own tip and stops.
        if (string.IsNullOrEmpty(phoneInputField.text))
        {
            UIManager.Instance.OpenTipsUI("请输入账号", "登录失败");
            return;
        }
        if (string.IsNullOrEmpty(passwordInputField.text))
        {
            UIManager.Instance.OpenTipsUI("请输入密码", "登录失败");
            return;
        }
        WWWForm form = new WWWForm();
        form.AddField("phone", phoneInputField.text);
        form.AddField("password", passwordInputField.text);

        Net.Instance.Send(GlobalConstant.URL.loginUrl, form, (ServerCallback<ServerResultData> data) =>
            {
                // After a successful login, only the phone number stays in PlayerPrefs.
                PlayerPrefs.SetString("phone", phoneInputField.text);
                PlayerPrefs.DeleteKey("password");
                Net.Instance.SetUserData(data.result);

                // These are posted after SetUserData has stored the result.
                ObserverNotificationCenter.Instance.PostNotify("SetHeadInfo");
                ObserverNotificationCenter.Instance.PostNotify("InitView");
                UIManager.Instance.CloseUI(GlobalConstant.UIName.LoginCanvas);
            }, (ServerCallback<ServerResultData> data) =>
            {
                // On failure the login canvas stays open and the server message is shown.
                UIManager.Instance.OpenTipsUI(data.msg, "登录失败");
            }, true);
    }

    public void OnClickRegisterBtn()
    {
        UIManager.Instance.OpenUI(GlobalConstant.UIName.RegisterCanvas);
    }

    public void OnEndChange(Text text)
    {

    }

    public void OnClickInptField(Text text)
    {
        // The previous label's text and icon go back to the gray colors before the new one is
        // highlighted. The icon is the Image on the label's first child, which must exist.
        if (curSelectText != null)
        {
            curSelectText.color =GlobalConstant.MyColor.gray155;

            Image img = curSelectText.transform.GetChild(0).GetComponent<Image>();
            img.color =GlobalConstant.MyColor.gray204;
        }

        curSelectText =text;
        curSelectText.color = GlobalConstant.MyColor.black31;
        Image img1 = curSelectText.transform.GetChild(0).GetComponent<Image>();
        img1.color =GlobalConstant.MyColor.black94;
    }
}
