/*
 * Lets the user pick a fabric image, choose a category and register the fabric with the server. A
 * "Completed" notification supplies the picked texture, its bytes and its path. Each view load
 * resets the category, fetches the category list and fills the dropdown. Saving uploads the bytes
 * as a file, then posts the returned URL with the category id and texture size as a fabric record;
 * with no picked path it just returns to the fabric canvas.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Linq;
using System;
using NetworkData;

[Serializable]
public class MyFabric
{
    public string createTime;
    public int flowerTyoe;
    public int id;
    public string preview;
    public int sizeHeight;
    public int sizeWidth;
}

public class AddFabricController : ViewController
{
    [Header("Add fabric values")]
    [SerializeField]
    Dropdown clothesCategDropDown = null;
    [SerializeField]
    InputField fabricCodeInputField = null;
    [SerializeField]
    RawImage fabricImagePrev=null;
    [SerializeField]
    GameObject addFabricTitle = null;
    /// <summary>
    /// Category id sent as flowerTyoe. It is 1 on each view load until the category request
    /// answers, then the first fetched id, then whatever the dropdown selects.
    /// </summary>
    int currCatgId;
    byte[] bytes;
    string path;
    Texture2D texture;
    /// <summary>
    /// Maps category name to id. Keys and values enumerate in the same order, so a dropdown index
    /// picks the matching id in DropdownValueChanged.
    /// </summary>
    Dictionary<string, int> fabricCatgList = new Dictionary<string, int>();
    void Start()
    {
        // The payload is expected as an object array holding a texture, a byte array and a path,
        // in that order.
        ObserverNotificationCenter.Instance.AddObserver(this, "Completed", AddFabricCalback);
        fabricImagePrev.gameObject.SetActive(false);
        addFabricTitle.SetActive(true);
    }

    void OnDestroy()
    {
        ObserverNotificationCenter.Instance.RemoveObserver(this, "Completed");
    }

    void AddFabricCalback(object[] obj)
    {
        // obj[0] is cast directly, so a payload that is not a texture throws, while obj[1] becomes
        // null if it is not a byte array; the preview only switches on when a texture arrived.
        texture = (Texture2D)obj[0];
        bytes = obj[1] as byte[];
        path = obj[2].ToString();
        if (texture != null)
        {
            fabricImagePrev.texture = texture;
            fabricImagePrev.gameObject.SetActive(true);
            addFabricTitle.SetActive(false);
        }
    }   
    #region Overrides
    protected override void AfterViewLoad()
    {
        sceneController.SetCurrentView(GlobalConstant.UIName.AddFabricView);
        InitView();
    }

    protected override void BeforeViewUnload()
    {
        sceneController.ModelsManager.ResetModelPosition();
        sceneController.SetLastActiveView(GlobalConstant.UIName.AddFabricView);
        sceneController.ResetCameraZoom();

        Resources.UnloadUnusedAssets();
    }

    protected override void OnBackView()
    {
        OnCloseView();
    }
    #endregion Overrides

    #region Scene Center
    /// <summary>
    /// Initializes the view point of camera and general camera zoom.
    /// </summary>
    private void InitView()
    {
        currCatgId = 1;
        LoadFabricCategList();
        sceneController.ResetCameraZoom();        
        sceneController.ModelsManager.ResetModelPosition();
        fabricImagePrev.gameObject.SetActive(false);
        addFabricTitle.SetActive(true);
    }
    #endregion Scene Center
    #region Event Methods

    /// <summary>
    /// Event thowned when the user touch close button.
    /// </summary>
    public void OnCloseView()
    {
         sceneController.LoadAppView(GlobalConstant.UIName.FabricCanvas);
    }
    /// <summary>
    /// Event thowned when the user tochs keep change button.
    /// </summary>
    public void OnKeepChange()
    {
        SaveFabricImage();
    }

    public void OnAddFabricBttn()
    {
        UIManager.Instance.OpenUI(GlobalConstant.UIName.SelectPhotoCanvas);
    }

    #endregion Event Methods

    #region Save

    /// <summary>
    /// Save the fabric image.
    /// </summary>
    public void SaveFabricImage()
    {
        // An empty path means no image was picked, so the view closes without sending any request.
        if (string.IsNullOrEmpty(path))
        {
            UIManager.Instance.CloseUI(GlobalConstant.UIName.AddFabricView);
            UIManager.Instance.OpenUI(GlobalConstant.UIName.FabricCanvas);
            SceneController.CurView = GlobalConstant.UIName.FabricCanvas;
        }
        else 
        {
            UIManager.Instance.OpenUI(GlobalConstant.UIName.WaitCanvas);
            // The wait canvas opened here is closed by upLoadFabric as soon as the upload answers,
            // whatever the outcome.
            StartCoroutine(upLoadFabric());
        }           
    }

    private void SaveMyFabric(string fabricUrl)
    {
        // Needs texture to be set, since its width and height are sent. On status 0 the view is
        // replaced by the fabric canvas; otherwise the server message is shown and the view stays
        // open.
        WWWForm formData = new WWWForm();
        formData.AddField("flowerTyoe", currCatgId);
        formData.AddField("preview", fabricUrl);
        formData.AddField("sizeWidth", texture.width);
        formData.AddField("sizeHeight", texture.height);
        formData.AddField("myStatus", 0);

        Net.Instance.Send<MyFabric>(GlobalConstant.URL.FabricUpload,
            formData,
            data =>
            {
                if (data.status == 0)
                {
                    UIManager.Instance.OpenTipsUI("添加面料成功！");
                    UIManager.Instance.CloseUI(GlobalConstant.UIName.AddFabricView);

                    UIManager.Instance.OpenUI(GlobalConstant.UIName.FabricCanvas);

                    SceneController.CurView = GlobalConstant.UIName.FabricCanvas;
                }
                else
                {
                    UIManager.Instance.OpenTipsUI(data.msg);
                }
            },
            null
        );
    }
    IEnumerator upLoadFabric()
    {
        WWWForm formData = new WWWForm();
        // Sends the picked bytes as a multipart field named file, with the path as the file name.
        formData.AddBinaryData("file", bytes, path);
        UnityWebRequest webRequest = UnityWebRequest.Post(GlobalConstant.URL.fileUploadUrl,formData);
        yield return webRequest.SendWebRequest();
        UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
        if (webRequest.isNetworkError || webRequest.isHttpError)
            Debug.Log(webRequest.error);
        else if (webRequest.responseCode == 200)
        {
            string info = webRequest.downloadHandler.text;
            ServerUniqueData result = new ServerUniqueData();
            JsonUtility.FromJsonOverwrite(info, result);
            // The upload answer's result is the file URL; only status 0 with a non-empty URL goes
            // on to create the record, and other outcomes are only logged.
            if (result.status == 0 && !string.IsNullOrEmpty(result.result))
            {
                SaveMyFabric(result.result);
            }
            else Debug.Log("status error: " + result.msg);
        }
    }
    #endregion Save
    #region Private Methods
    /// <summary>
    /// Returns the name that will be setup to new texture file.
    /// </summary>
    /// <returns>The name that will be setup to new texture file.</returns>
    string SetFabricFilename()
    {
        // First two characters of the selected material's title plus the current time, e.g. a
        // title starting "AB" at 14:05:09 gives "AB140509"; a title shorter than two characters
        // makes Substring throw.
        return AppLocalData.fmlMaterialData[clothesCategDropDown.value].title.Substring(0,2) +DateTime.Now.ToString("HHmmss");
    }


    /// <summary>
    /// Loads the dropdrown values of categories to clothes categories drop down.
    /// </summary>
    void LoadFabricCategList()
    {
        fabricCatgList.Clear();
        WWWForm formData = new WWWForm();

        Net.Instance.Send<List<FabricMenu>>(GlobalConstant.URL.FabricMuneList,
            formData,
            data =>
            {
                for (int i = 0; i < data.result.Count; i++)
                {
                    // Duplicate type names keep the id of their first occurrence; later ones are
                    // skipped.
                    if (!fabricCatgList.ContainsKey(data.result[i].typeName))
                    {
                        fabricCatgList.Add(data.result[i].typeName, data.result[i].id);
                    }
                }
                // result[0] is always the first key added, so this id matches dropdown index 0.
                // The callback expects a non-empty list.
                currCatgId = data.result[0].id;
                LoadDropDownCategories();
            },
            null);
    }

    /// <summary>
    /// Loads the dropdrown values of categories to clothes categories drop down.
    /// </summary>
    void LoadDropDownCategories()
    {
        if (clothesCategDropDown != null)
        {
            clothesCategDropDown.ClearOptions();
            clothesCategDropDown.AddOptions(fabricCatgList.Keys.ToList());
            clothesCategDropDown.onValueChanged.AddListener(DropdownValueChanged);
            // Setting 0 when the value is already 0 raises no change event, which is why
            // currCatgId is set before this call.
            clothesCategDropDown.value = 0;
        }
    }

    /// <summary>
    /// Dropdowns the value changed.
    /// </summary>
    /// <param name="value">Value.</param>
    void DropdownValueChanged(int value)
    {
        // Example: categories A (id 5) and B (id 7) give options A, B; choosing index 1 sets
        // currCatgId to 7.
        currCatgId = fabricCatgList.Values.ElementAt(value);
    }

    #endregion Private Methods

}
