/*
 * Keeps a magazine text overlay hidden until a "NewMagazineAddTextCallBack" notification arrives,
 * then shows its first argument, cast to string, in the overlay. The observer is removed when the
 * object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class MGScreenShotCtrl : MonoBehaviour
{
    [SerializeField] GameObject magazineText;

    private void Start()
    {
        magazineText.SetActive(false);
        ObserverNotificationCenter.Instance.AddObserver(this,
            "NewMagazineAddTextCallBack", AddTextToMGCallBack);
    }

    private void OnDestroy()
    {
        ObserverNotificationCenter.Instance.RemoveObserver(this,
            "NewMagazineAddTextCallBack");
    }

    void AddTextToMGCallBack(params object[] obj)
    {
        string newText = (string)obj[0];
        magazineText.GetComponentInChildren<Text>().text = newText;
        magazineText.SetActive(true);
    }
}
