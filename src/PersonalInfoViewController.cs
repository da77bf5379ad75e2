/*
 * Edits personal details: it shows the name, the role, a description cut to 20 characters and the
 * icon handed over through sceneController. ONChangeValue picks the target label and swaps the
 * main panel for the input panel. OnSaveInfo writes the entered text to that label and to local
 * storage, then swaps the panels back. Closing either leaves edit mode or notifies the backend and
 * returns to the personal centre, also saving the icon when one arrived through "Completed".
 */
using UnityEngine;
using UnityEngine.UI;

public class PersonalInfoViewController : ViewController
{
    [Header("UI")]
    [SerializeField]
    private GameObject inputPanel;
    [SerializeField]
    private GameObject mainPanel;
    [SerializeField]
    private GameObject saveBttn;

    [Header("Personal Information")]
    [SerializeField]
    private RawImage userIconImage;
    [SerializeField]
    private Text userName;
    [SerializeField]
    private Text userRole;
    [SerializeField]
    private Text userDescript;

    private bool isEditing;
    /// <summary>
    /// Label chosen by ONChangeValue; OnSaveInfo dereferences it, so ONChangeValue must run first.
    /// </summary>
    private Text currText;
    private bool m_lastPickUpSuccessful;

    void Start()
    {
        ObserverNotificationCenter.Instance.AddObserver(this, "Completed", AddImageCallback);
        m_lastPickUpSuccessful = false;
    }

    void OnDestroy()
    {
        ObserverNotificationCenter.Instance.RemoveObserver(this, "Completed");
    }

    private void AddImageCallback(params object[] obj)
    {
        Texture2D t = (Texture2D)obj[0];
        if (t != null)
        {
            userIconImage.texture = t;
            m_lastPickUpSuccessful = true;
        }
    }

    protected override void AfterViewLoad()
    {
        sceneController.SetCurrentView(GlobalConstant.UIName.PersonalInfoViewCanvas);

        InitView();
    }

    protected override void BeforeViewUnload()
    {
        Resources.UnloadUnusedAssets();
    }

    protected override void OnBackView()
    {
        OnCloseView();
    }

    private void InitView()
    {
        isEditing = false;
        userName.text = AppLocalData.userInfoData.UserName;
        userRole.text = AppLocalData.userInfoData.UserRole;
        userDescript.text = SetSubString(AppLocalData.userInfoData.UserDescription, 20);
        // Set by PersonalCenterController.OnLoadPersonalInfoView just before this view loads.
        userIconImage.texture = sceneController.IconImageTexture;
        mainPanel.SetActive(true);
        inputPanel.SetActive(false);
        saveBttn.SetActive(false);
    }

    public void OnCloseView()
    {
        // While editing, back only cancels the edit and never leaves the view.
        if (!isEditing)
        {
            if (m_lastPickUpSuccessful)
            {
                BackendServerHelper.OnUpdatePersonalInfo(userIconImage);
                sceneController.SaveImageLoadView(userIconImage, AppLocalData.userInfoData.UserLocalIcon, AppLocalData.userIconImageSavePath, GlobalConstant.UIName.PersonalCenterViewCanvas);
            }else
            {
                // Without a new pick, the backend update is called with null instead of an image.
                BackendServerHelper.OnUpdatePersonalInfo(null);               
                sceneController.LoadAppView(GlobalConstant.UIName.PersonalCenterViewCanvas);
            }
        }
        else
        {
            isEditing = false;
            inputPanel.SetActive(false);
            mainPanel.SetActive(true);
            saveBttn.SetActive(false);
        }
    }

    public void ONChangeValue(bool isUserName)
    {
        isEditing = true;
        InputField input = inputPanel.GetComponentInChildren<InputField>();
        // The first Text found under the input panel gets the prompt for either the user name or
        // the introduction.
        inputPanel.GetComponentInChildren<Text>().text = isUserName ? "请输入用户名" : "请输入个人介绍";
        // Prefilled with the full stored value rather than the shortened label text.
        input.text = isUserName ? AppLocalData.userInfoData.UserName : AppLocalData.userInfoData.UserDescription;
        currText = isUserName ? userName : userDescript;
        mainPanel.SetActive(false);
        saveBttn.SetActive(true);
        inputPanel.SetActive(true);
    }

    public void OnSaveInfo(Text atext)
    {
        // Empty input leaves both the label and the stored data unchanged but still exits edit
        // mode.
        if (!string.IsNullOrEmpty(atext.text))
        {
            // The full text goes into the label first because SaveInfoData reads it from there;
            // only afterwards is it cut for display, so a 25-character description is stored whole
            // and shown as its first 20 characters.
            currText.text = atext.text;
            SaveInfoData();
            currText.text = SetSubString(atext.text, 20);
        }
        isEditing = false;
        saveBttn.SetActive(false);
        inputPanel.SetActive(false);
        mainPanel.SetActive(true);
    }

    public void OnChangeHeadIcon()
    {
        m_lastPickUpSuccessful = false;
        UIManager.Instance.OpenUI(GlobalConstant.UIName.SelectPhotoCanvas);
    }

    private void SaveInfoData()
    {
        // Only the label being edited holds the full text; the other may show a 20-character cut.
        if (currText == userName) AppLocalData.userInfoData.UserName = userName.text;
        if (currText == userDescript) AppLocalData.userInfoData.UserDescription = userDescript.text;
        AppLocalData.SavePersonalInfomation();
    }


    private string SetSubString(string str, int length)
    {
        // Returns the first length characters when str is longer, and otherwise returns str
        // unchanged, for example "abc" with 20. str must not be null, since Length is read.
        if (str.Length > length)
            return str.Substring(0, length);
        return str;
    }
}
