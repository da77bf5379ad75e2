/*
 * One fabric entry in a list. SetInfo stores the MyFabric and downloads its reduced preview; once
 * loaded, the preview fills the image, and if isChangeFab is set the entry selects itself.
 * Selecting posts ChangeFabric with the texture and data, which ClothShowCtrl applies.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/**
 * 面料
 */
public class FabItemCtrl : MonoBehaviour
{
    //图片
    [SerializeField]
    private RawImage clothImg;

    //数据
    private MyFabric templateData;

    //图片资源
    private Texture2D texture;

    //赋值
    public void SetInfo(MyFabric data, bool isChangeFab)
    {
        templateData = data;
        StartCoroutine(LoadTexture(isChangeFab));
    }

    IEnumerator LoadTexture(bool isChangeFab)
    {
        WWW www = new WWW(templateData.preview + GlobalConstant.OssSuffix.Reduce450);

        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            // On error, texture stays null, so selecting this entry posts nothing.
            yield break;
        }

        texture = www.texture;
        clothImg.texture = www.texture;

        clothImg.SizeToParent();

        if (isChangeFab)
        {
            OnClickFabBtn();
        }

        // Frees assets that are no longer referenced, such as previews that were replaced.
        Resources.UnloadUnusedAssets();
    }

    public void OnClickFabBtn()
    {
        // A preview that failed to load is no fabric to choose.
        if (texture != null)
        {
            ObserverNotificationCenter.Instance.PostNotify("ChangeFabric", texture, templateData);
        }
    }
}
