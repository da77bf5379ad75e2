/*
 * Loads a PNG from disk into a texture in a coroutine, shows it in this button's child RawImage,
 * and wires the button so a click posts "NeiyiChangeFabric" with that texture. Create starts a
 * coroutine, so it must be called on an active object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class NeiyiFabricController : MonoBehaviour
{
    public void Create(string pathFile) {
        StartCoroutine(CreateStickerObj(pathFile));
    }

    IEnumerator CreateStickerObj(string path)
    {
        string url = "file://" + path;
        WWW www = new WWW(url);
        yield return www;
        // The 2x2 size is only a starting point, because LoadImage resizes the texture to the
        // decoded image.
        Texture2D texture = new Texture2D(2, 2);
        if (texture.LoadImage(www.bytes))
        {
            try
            {
                string dirName = System.IO.Path.GetDirectoryName(path);
                texture.name = System.IO.Path.GetFileNameWithoutExtension(path);
                texture.Compress(true);
                SetNewObjectValues(this.gameObject, texture);
            }
            catch (System.FormatException e)
            {
                System.Console.WriteLine(e.Message);
            }
        }
        else
        {
            Debug.LogError("Failed to load texture url:" + url);

        }
    }

    void SetNewObjectValues(GameObject newObj, Texture2D texture)
    {
        if (newObj != null)
        {
            RawImage imgView = newObj.GetComponentInChildren<RawImage>();
            imgView.texture = texture;
            // Each successful load adds a listener, so calling Create twice on one button posts
            // the notification twice per click.
            newObj.GetComponent<Button>().onClick.AddListener(() => { OnBttnClick(texture); });
        }
    }

    void OnBttnClick(Texture2D texture) {

        ObserverNotificationCenter.Instance.PostNotify("NeiyiChangeFabric", texture);
    }
}
