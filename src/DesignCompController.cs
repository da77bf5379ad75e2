/*
 * Fills a design card from a preview name and up to two fabric names. The preview texture, if
 * found, becomes the sprite of every child Image tagged DesignRawImage. Each fabric swatch under
 * fabricPanel tries ResourcesHelper.GetTexture first. Next it tries any user-texture folder
 * listing that name, which is loaded from disk and cached in ResourcesHelper.userTexturesList.
 * Last it falls back to the model's default texture.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO;

public class DesignCompController : MonoBehaviour
{
    /// <summary>
    /// Kept so the fallbacks can ask for this model's default texture, including those inside the
    /// disk-load coroutine after Create returns.
    /// </summary>
    int m_modelId;

    public void Create(string previewName, string[] aTextures, int modelId)
    {
        m_modelId = modelId;
        Texture2D previewTexture = ResourcesHelper.GetUserTexture(previewName);
        Image[] images = gameObject.GetComponentsInChildren<Image>();

        if (previewTexture != null)
        {
            foreach (Image image in images)
            {
                if (image.tag == "DesignRawImage")
                {
                    image.sprite = ResourcesHelper.TextureToSprite(previewTexture);
                }
            }
        }

        // An empty array leaves both swatches as they are. Only the first two names are used, and
        // fabricPanel must hold at least two RawImages.
        if (aTextures.Length > 0)
        {
            RawImage[] fabricImages = gameObject.transform.Find("fabricPanel").GetComponentsInChildren<RawImage>();
            fabricImages[0].GetComponentInChildren<Text>().text = GetDesignFabricText(aTextures[0], "空的");

            Texture2D firstTexture = ResourcesHelper.GetTexture(aTextures[0]);
            if (firstTexture != null)
            {
                fabricImages[0].texture = firstTexture;
            }
            else
            {
                SetTextureFromFolder(aTextures[0], fabricImages[0]);
            }

            // The second swatch is hidden when only one fabric is given.
            fabricImages[1].gameObject.SetActive(aTextures.Length > 1);
            if (aTextures.Length > 1)
            {
                Texture2D secondTexture = ResourcesHelper.GetTexture(aTextures[1]);
                if (secondTexture != null)
                {
                    fabricImages[1].texture = secondTexture;
                }
                else
                {
                    SetTextureFromFolder(aTextures[1], fabricImages[1]);
                }
                fabricImages[1].GetComponentInChildren<Text>().text = GetDesignFabricText(aTextures[1], "空的");
            }
        }
    }

    /// <summary>
    /// Every folder that lists the name starts its own load into the same image, so with duplicates
    /// the last load to finish wins.
    /// </summary>
    void SetTextureFromFolder(string tName, RawImage aRawImage)
    {
        bool found = false;
        foreach (AppUserTextures userTextures in ResourcesHelper.userTexturesList.Values)
        {
            if (userTextures.texturesName.ContainsKey(tName))
            {
                StartCoroutine(LoadUserTextureFromDisk(userTextures.texturesName[tName], ResourcesHelper.userTexturesList, tName, aRawImage));
                found = true;
            }
        }

        if (!found)
        {
            aRawImage.texture = ModelsManager.instance.GetModelDefaultTexture(m_modelId);
        }
    }

    /// <summary>
    /// The label is the name after a fixed caption meaning "fabric name:"; the category argument
    /// plays no part in it.
    /// </summary>
    string GetDesignFabricText(string fabricName, string fabricCatg)
    {
        return "面料名称：" + fabricName;
    }

    IEnumerator LoadUserTextureFromDisk(string path, IDictionary<string, AppUserTextures> output, string tName, RawImage aImage)
    {
        string url = "file://" + path;
        WWW www = new WWW(url);
        yield return www;
        // The 2x2 size is only a starting size; LoadImage resizes the texture to the decoded
        // image.
        Texture2D texture = new Texture2D(2, 2);

        if (!texture.LoadImage(www.bytes))
        {
            texture = ModelsManager.instance.GetModelDefaultTexture(m_modelId);
            aImage.texture = texture;
            Debug.LogError("Failed to load texture url:" + url);
        }
        else
        {
            // Cached under the file's folder and bare name: for example, "/u/fab/silk.png" goes to
            // folder "/u/fab" under key "silk". An existing key is not replaced, and a new folder
            // entry gets no file-name map.
            string directory = Path.GetDirectoryName(path);
            texture.name = Path.GetFileNameWithoutExtension(path);

            if (output.ContainsKey(directory))
            {
                if (!output[directory].textures.ContainsKey(texture.name))
                {
                    output[directory].textures.Add(texture.name, texture);
                }
            }
            else
            {
                AppUserTextures userTextures = new AppUserTextures();
                userTextures.textures.Add(texture.name, texture);
                userTextures.isDefault = false;
                output.Add(directory, userTextures);
            }

            aImage.texture = texture;
        }
    }
}
