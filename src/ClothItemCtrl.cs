/*
 * Shows one template thumbnail in a list. SetInfo stores the template and downloads its background
 * image with the reduced-size suffix, then fits it to the parent. A click posts ChangeCloth with
 * that template, which ClothShowCtrl loads.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using NetworkData;

public class ClothItemCtrl : MonoBehaviour
{
    [SerializeField]
    private RawImage clothImg;

    private Template2DList templateData;

    public void SetInfo(Template2DList data)
    {
        templateData = data;
        StartCoroutine(LoadTexture());
    }

    IEnumerator LoadTexture()
    {
        WWW www = new WWW(templateData.backgroudImage + GlobalConstant.OssSuffix.Reduce450);

        yield return www;

        clothImg.texture = www.texture;

        CanvasExtensions.SizeToParent(clothImg);

        Resources.UnloadUnusedAssets();
    }

    public void OnClickCloth()
    {
        ObserverNotificationCenter.Instance.PostNotify("ChangeCloth", templateData);
    }
}
