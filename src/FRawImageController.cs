/*
 * Fabric picker item. Create keeps the MyFabric data, then a coroutine loads a reduced copy of the
 * image, optionally registers it with ResourcesHelper under its folder, and shows it with a short
 * name label. Clicking the item posts "ChangeFab" with the loaded texture and the stored MyFabric.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using SelmeLio.Native;
using System.IO;
using System;

public class FRawImageController : MonoBehaviour
{
    string imagePath;
    byte[] bytes;
    /// <summary>
    /// Stored by Create so the click handler can send it back with the texture.
    /// </summary>
    MyFabric myFabric;

    /// <summary>
    /// Pass false to only display the image without adding it to ResourcesHelper's user textures.
    /// </summary>
    public void Create(string pathFile, MyFabric data, bool addToUserTexture = true)
    {
        try
        {
            imagePath = pathFile;
            myFabric = data;
            StartCoroutine(CreateStickerObj(pathFile, addToUserTexture));
        }
        catch (Exception exc)
        {
            Debug.LogError(exc);
        }
    }
    
    void LoadTexture(string path, bool addToUserTexture = true)
    {
        string filepath = "file://" + path;

        FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
        fileStream.Seek(0, SeekOrigin.Begin);

        bytes = new byte[fileStream.Length];

        fileStream.Read(bytes, 0, (int)fileStream.Length);
        fileStream.Close();
        fileStream.Dispose();
        fileStream = null;

        int rawheight = 8 * 100;
        int rawwidth = 8 * 80;

        Texture2D texture = new Texture2D(rawheight, rawwidth);
        texture.LoadImage(bytes);

        string destinationDirectory = Path.GetDirectoryName(path);
        texture.name = Path.GetFileNameWithoutExtension(path);

        SetNewObjectValues(gameObject, texture);
    }

    IEnumerator CreateStickerObj(string path, bool addToUserTexture = true)
    {
        WWW www = new WWW(path + AppLocalData.ReducePicture);
        yield return www;
        Texture2D texture = www.texture;

        if (texture != null)
        {
            try
            {
                string destinationDirectory = Path.GetDirectoryName(path);
                texture.name = Path.GetFileNameWithoutExtension(path);
                // Handed on so that a design wearing this fabric finds it again by its name.
                if (addToUserTexture)
                {
                    ResourcesHelper.AddUserTexture(destinationDirectory, texture);
                }

                SetNewObjectValues(gameObject, texture);

            }
            catch (System.FormatException e)
            {
                Console.WriteLine(e.Message);
            }
        }
        else
        {
            Debug.LogError("Failed to load texture url:" + path);
        }
    }

    void SetNewObjectValues(GameObject newObj, Texture2D t)
    {
        if (newObj != null)
        {
            RawImage rImage = newObj.GetComponentInChildren<RawImage>();
            rImage.texture = t;
            newObj.GetComponentInChildren<Text>().fontSize = 30;
            // Names longer than 8 characters are cut to 8 plus "...", so "silk_blue_01" becomes
            // "silk_blu...".
            newObj.GetComponentInChildren<Text>().text = t.name.Length > 8
                ? t.name.Substring(0, 8) + "..."
                : t.name;
            // Each call adds another listener to the root Button, so a second load on the same
            // item would post ChangeFab twice per click.
            newObj.GetComponent<Button>().onClick.AddListener(() => OnUserFabricBttnClick(t));
        }
    }

    void OnUserFabricBttnClick(Texture2D texture)
    {
        // Observers receive the texture first and the MyFabric second.
        ObserverNotificationCenter.Instance.PostNotify("ChangeFab", texture, myFabric);
    }  
}
