/*
 * List item for managing one user fabric. Create loads a reduced copy of the image, compresses it
 * and shows it with a name label, then wires the item's buttons. The second button, shown here,
 * posts "RemoveFabric" with the folder, name and fabric id, then destroys the item.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using SelmeLio.Native;
using System.IO;
using System;

public class FManagerRawImgCtrl : MonoBehaviour
{
    public void Create(string pathFile, int fabricId)
    {
        // The try only covers starting the coroutine; anything thrown after its first yield is not
        // caught here.
        try
        {
            StartCoroutine(CreateStickerObj(pathFile, fabricId));
        }
        catch (Exception exc)
        {
            Debug.LogError(exc);
        }
    }
    
    IEnumerator CreateStickerObj(string path, int fabricId)
    {
        // The ReducePicture suffix is appended to the path, so the path must already be a URL that
        // WWW can fetch.
        WWW www = new WWW(path + AppLocalData.ReducePicture);
        yield return www;
        Texture2D texture = www.texture;

        if (texture != null)
        {
            try
            {
                string destinationDirectory = Path.GetDirectoryName(path);
                texture.name = Path.GetFileNameWithoutExtension(path);
                texture.Compress(true);

                SetNewObjectValues(gameObject, texture, destinationDirectory, fabricId);
            }
            catch (FormatException e)
            {
                Console.WriteLine(e.Message);
            }
        }
        else
        {
            Debug.LogError("Failed to load texture url:" + path);
        }
    }

    void SetNewObjectValues(GameObject newObj, Texture2D t, string path, int fabricId)
    {
        if (newObj != null)
        {
            RawImage rImage = newObj.GetComponentInChildren<RawImage>();
            if (t != null && rImage != null)
            {
                rImage.texture = t;
            }

            // Inactive buttons are included so the hidden delete button at index 1 is found and
            // then shown; index order follows the hierarchy.
            Button[] btns = newObj.GetComponentsInChildren<Button>(true);
            if (btns != null)
            {
                btns[0].onClick.AddListener(
                    () => OnEditFabricInfoClick());

                btns[1].gameObject.SetActive(true);
                btns[1].onClick.AddListener(
                    () => OnDeleteFabricClick(path, t.name, fabricId));
            }

            newObj.transform.Find("fabricPanel").GetComponentInChildren<Text>().text = GetFabricText(t.name,"空的");
        }
    }

    void OnDeleteFabricClick(string path, string tName, int fabricId)
    {
        ObserverNotificationCenter.Instance.PostNotify("RemoveFabric", path, tName, fabricId);
        Destroy(gameObject);
    }

    private void OnEditFabricInfoClick()
    {
    }

    string GetFabricText(string fabricName,string fabricCatg)
    {
        return "面料名称：" + fabricName ;
    }
}
