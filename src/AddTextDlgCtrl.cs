/*
 * Text-entry dialog. SetInfo sets the hint and the notification name. Save posts the typed text
 * under that name and then closes; empty input posts nothing and just closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class AddTextDlgCtrl : MonoBehaviour
{
    [SerializeField] Text m_PlaceholderText;
    [SerializeField] Text m_imputText;

    string m_actionCallback;

    public void OnSaveClick()
    {
        if (!string.IsNullOrEmpty(m_imputText.text))
        {
            ObserverNotificationCenter.Instance.PostNotify(m_actionCallback, m_imputText.text);
        }

        OnCloseClick();
    }

    public void OnCloseClick()
    {
        UIManager.Instance.CloseUI(GlobalConstant.UIName.AddTextDlgCanvas);
    }

    public void SetInfo(string PlaceholderText, string actionCallback)
    {
        m_PlaceholderText.text = PlaceholderText;
        m_actionCallback = actionCallback;
    }
}
