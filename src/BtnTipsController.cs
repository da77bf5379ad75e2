/*
 * Drives a configurable confirm dialog. SetInfo fills the texts and stores one action per button.
 * Either button runs its action, if there is one, and then closes the dialog canvas.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
public class BtnTipsController : MonoBehaviour {
    [SerializeField]
    Text tipText;

    [SerializeField]
    Button okBtn;

    [SerializeField]
    GameObject closeBtn;

    [SerializeField]
    GameObject CloseObj;

    [SerializeField]
    Text titleText;

    [SerializeField]
    Text OkText;

    [SerializeField]
    Text CloseText;

    UnityAction act;
    UnityAction CloseAct;

    public void CloseUI()
    {
        UIManager.Instance.CloseUI(GlobalConstant.UIName.BtnTipsCanvas);
    }
    public void SetInfo(string tips, UnityAction action, bool isTwoBtm, UnityAction Closeaction,string title="",string ok="",string no="")
    {
        tipText.text = tips;
        // An empty argument keeps the label already on the prefab.
        if (title != string.Empty)
        {
            titleText.text = title;
        }
        if (ok != string.Empty)
        {
            OkText.text = ok;
        }
        if(no!=string.Empty)
        {
            CloseText.text = no;
        }
        // The close row is shown only when a close action is given, while isTwoBtm controls the
        // close button itself.
        if (Closeaction != null)
        {
            CloseObj.SetActive(true);
        }
        else
        {
            CloseObj.SetActive(false);
        }
        okBtn.onClick.RemoveAllListeners();
        act = action;
        CloseAct = Closeaction;
        okBtn.onClick.AddListener(OnClickOkBtn);
        // Removing before adding keeps exactly one handler when SetInfo is called again on the
        // same dialog.
        closeBtn.GetComponent<Button>().onClick.RemoveListener(OnClickCloseBtn);
        closeBtn.GetComponent<Button>().onClick.AddListener(OnClickCloseBtn);
        closeBtn.SetActive(isTwoBtm);
    }

    void OnClickOkBtn()
    {
        if (act != null)
        {
            act();
        }
        CloseUI();
    }

    void OnClickCloseBtn()
    {
        if (CloseAct != null)
        {
            CloseAct();
        }
        CloseUI();
    }
}
