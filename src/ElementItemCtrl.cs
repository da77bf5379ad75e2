/*
 * A category toggle in a list: SetInfo shows the category title and sets the toggle state, and
 * turning the toggle on posts RefreshCloth with the category id.
 */
using UnityEngine;
using UnityEngine.UI;

public class ElementItemCtrl : MonoBehaviour
{
    [SerializeField]
    private Text sizeText;

    [SerializeField]
    private Text contentText;

    [SerializeField]
    private Toggle toggle;

    private CategoryData categoryData;

    public void SetInfo(CategoryData data, bool isOn)
    {
        // The listener is removed before isOn is set, so the programmatic change posts no
        // RefreshCloth; it is added back afterwards.
        toggle.onValueChanged.RemoveAllListeners();
        toggle.isOn = isOn;
        toggle.onValueChanged.AddListener(OnClickToggle);
        categoryData = data;
        sizeText.text = string.Format("   {0}   ",data.title);
        contentText.text = data.title;
    }

    public void OnClickToggle(bool value)
    {
        if (value)
        {
            ObserverNotificationCenter.Instance.PostNotify("RefreshCloth", categoryData.id);
        }
    }
}
