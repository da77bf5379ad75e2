/*
 * Drives the underwear editing view. It lists the current model's cloth items, then the parts
 * (renderers) of the chosen item, then the PNG fabrics saved for the chosen part, and it applies a
 * clicked fabric to that part's material. Selection lives in m_currMenuID, m_currNeyiItemRender
 * and the two highlight images, and each list rebuild reads the selection made by the one before
 * it. Fabrics arrive by notification: NeiyiChangeFabric applies a texture, and Completed saves a
 * new one to the part's folder and reloads the list. Both observers are added in Start and removed
 * in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System;

public class UnderwearController : ViewController
{
    [Header("Cloth item Menu")]
    [SerializeField]
    Button clothItemMenuBttnPrefab;
    [SerializeField]
    GameObject clothItemMenuContent;

    [Header("Fabric Items")]
    [SerializeField]
    Button fabricBttnPrefab;
    [SerializeField]
    GameObject fabricListContent;
    [SerializeField]
    GameObject emptyItemPanel;
    [SerializeField]
    Button addFabricBttn;
    [Header("underwear cloth inner Item")]
    [SerializeField]
    Button underwearItemBttnPrefab;
    [SerializeField]
    GameObject underwearItemListContent;

    /// <summary>
    /// Id of the selected cloth item. LoadClothItemMenu sets it to the first valid id, and menu
    /// clicks change it.
    /// </summary>
    int m_currMenuID;
    /// <summary>
    /// The part that receives fabrics; its name picks the fabric folder. It stays null until a part
    /// list with renderers has been built.
    /// </summary>
    Renderer m_currNeyiItemRender;
    /// <summary>
    /// Highlight of the selected cloth item button, turned off when another is clicked.
    /// </summary>
    Image m_currClothItemMenuImage;
    /// <summary>
    /// Highlight of the selected part button, swapped the same way.
    /// </summary>
    Image m_currNeiyiItemMenuImage;

    #region initialization

    // Start is called before the first frame update
    void Start()
    {
        // Both handlers cast the first argument to Texture2D.
        ObserverNotificationCenter.Instance.AddObserver(this, "NeiyiChangeFabric", NeiyiChangeFabric);
        ObserverNotificationCenter.Instance.AddObserver(this, "Completed", AddFabricCalback);
    }

    private void OnDestroy()
    {
        ObserverNotificationCenter.Instance.RemoveObserver(this, "NeiyiChangeFabric");
        ObserverNotificationCenter.Instance.RemoveObserver(this, "Completed");
    }

    private void NeiyiChangeFabric(params object[] obj) {

        Texture2D texture = (Texture2D)obj[0];
        // Renderer.material gives this renderer its own material instance, so only this part
        // changes. A part must be selected before a fabric is clicked.
        m_currNeyiItemRender.material.mainTexture = texture;
    }

    private void AddFabricCalback(params object[] obj) {

        // A null texture is ignored. The texture's name becomes the saved file's name.
        Texture2D texture = (Texture2D)obj[0];
        if (texture != null) {
            byte[] bytes = texture.EncodeToPNG();
            StartCoroutine(SaveStickerToDisk(bytes, texture));
        }
    }

    #endregion

    #region  overwrite methods

    protected override void AfterViewLoad()
    {
        // Registers this view as current before building its lists.
        sceneController.SetCurrentView(GlobalConstant.UIName.UnderwearViewCanvas);
        InitView();
    }

    protected override void BeforeViewUnload()
    {
        sceneController.ModelsManager.ResetModelPosition();
        sceneController.SetLastActiveView(GlobalConstant.UIName.UnderwearViewCanvas);
        sceneController.ResetCameraZoom();
        // Frees assets that are no longer referenced once the view closes.
        Resources.UnloadUnusedAssets();
    }
    #endregion

    protected override void OnBackView() {
        OnCloseView();
    }

    /// <summary>
    /// The cloth menu must be built first because it sets m_currMenuID to the first valid cloth
    /// item id. LoadUnderwearValues reads that id next.
    /// </summary>
    private void InitView() {
        LoadClothItemMenu();
        LoadUnderwearValues(m_currMenuID);
        sceneController.ResetCameraZoom();
        sceneController.ModelsManager.ResetModelPosition();
    }

    /// <summary>
    /// The two exits differ only in whether design changes are kept.
    /// </summary>
    public void OnCloseView() {
        sceneController.KeepDesignChanges(false);
        UIManager.Instance.AvtiveMainCanvas(true);
    }

    public void OnKeepChange() {
        sceneController.KeepDesignChanges(true);
        UIManager.Instance.AvtiveMainCanvas(true);
    }

    #region Create Cloth Item Menu

    void LoadClothItemMenu() {
        // When either field is unassigned, nothing is built and m_currMenuID keeps its old value.
        if (clothItemMenuBttnPrefab != null && clothItemMenuContent != null) {
            ClearContentValues(clothItemMenuContent);
            int len = AppLocalData.modelsData[AppLocalData.currModelId].clothItemsId.Length;
            if (len > 0)
            {
                bool activeFlag = false;
                for (int i = 0; i < len; i++)
                {
                    int itemId = AppLocalData.modelsData[AppLocalData.currModelId].clothItemsId[i];
                    // Ids of -1 and ids absent from clothItemsData get no button, so the
                    // highlighted first button may not be index 0.
                    if (itemId != -1 && AppLocalData.clothItemsData.ContainsKey(itemId))
                    {
                        Button menuBttn = Instantiate(clothItemMenuBttnPrefab);

                        menuBttn.transform.SetParent(clothItemMenuContent.transform);
                        menuBttn.transform.localScale = Vector3.one;
                        menuBttn.GetComponentInChildren<Text>().text = AppLocalData.clothItemsData[itemId].title;
                        // The highlight is the second Image found under the button, so the prefab
                        // needs at least two.
                        Image activeImage = menuBttn.GetComponentsInChildren<Image>()[1];
                        // Only the first listed item is highlighted. m_currMenuID gets its
                        // itemId, as a click later passes.
                        if (!activeFlag)
                        {
                            activeImage.gameObject.SetActive(true);
                            m_currClothItemMenuImage = activeImage;
                            activeFlag = true;
                            m_currMenuID = itemId;

                        }
                        else
                        {
                            activeImage.gameObject.SetActive(false);
                        }
                        // itemId and activeImage are declared inside the loop, so each listener
                        // captures its own values.
                        menuBttn.onClick.AddListener(() => { OnClothItemMenuBttnClick(itemId, activeImage); });
                    }
                }
            }
        }
    }

    void OnClothItemMenuBttnClick(int menuItemId, Image activeImage) {

        m_currMenuID = menuItemId;
        // Relies on LoadClothItemMenu having set a highlight first.
        m_currClothItemMenuImage.gameObject.SetActive(false);
        m_currClothItemMenuImage = activeImage;
        activeImage.gameObject.SetActive(true);
        LoadUnderwearValues(menuItemId);
    }
    #endregion

    #region create Underwear Sub Item Menu

    void LoadUnderwearValues(int clothItemId)
    {
        // Each renderer the models manager returns for this cloth item gets one button.
        Renderer[] itemRenders = sceneController.ModelsManager.GetUnderwearRenders(clothItemId);
        ClearContentValues(underwearItemListContent);
        if (itemRenders != null && itemRenders.Length > 0)
        {
            int count = 1;
            foreach (Renderer itemRender in itemRenders)
            {
                Button menuBttn = Instantiate(underwearItemBttnPrefab);

                menuBttn.transform.SetParent(underwearItemListContent.transform);
                menuBttn.transform.localScale = Vector3.one;
                // Example: for an item titled "Bra", the second part is labelled "Bra2".
                // clothItemId must exist in clothItemsData.
                menuBttn.GetComponentInChildren<Text>().text = AppLocalData.clothItemsData[clothItemId].title + (count);
                Image activeImage = menuBttn.GetComponentsInChildren<Image>()[1];
                menuBttn.onClick.AddListener(() => { OnUnderwearhItemBttnClick(itemRender, activeImage); });

                // The first part becomes current and highlighted.
                if (count == 1)
                {
                    activeImage.gameObject.SetActive(true);
                    m_currNeiyiItemMenuImage = activeImage;
                    m_currNeyiItemRender = itemRender;
                }
                else {
                    activeImage.gameObject.SetActive(false);
                }
                count++;
            }
        }
        // Runs even when no renderers were found. In that case the part selected earlier stays
        // current; with none selected yet no fabrics are listed.
        if (m_currNeyiItemRender != null)
        {
            LoadItemFabrics(GetNeiyiFolderName(m_currNeyiItemRender.name));
        }
    }

    void OnUnderwearhItemBttnClick(Renderer aRender, Image activeImage)
    {
        m_currNeyiItemRender = aRender;
        m_currNeiyiItemMenuImage.gameObject.SetActive(false);
        m_currNeiyiItemMenuImage = activeImage;
        activeImage.gameObject.SetActive(true);
        LoadItemFabrics(GetNeiyiFolderName(m_currNeyiItemRender.name));
    }
    #endregion
    #region load Item Fabric 

    /// <summary>
    /// Each fabric button loads its own image through NeiyiFabricController. With no folder or no
    /// PNGs, an empty-state panel is shown instead, and the add button always comes last.
    /// </summary>
    private void LoadItemFabrics(string underwearFolderName) {

        ClearContentValues(fabricListContent);
        string[] files = null;
        if (Directory.Exists(underwearFolderName)) {
            files = Directory.GetFiles(underwearFolderName, "*.png");
        }
        if (files != null && files.Length > 0)
        {
            foreach (string file in files)
            {
                Button fButton = Instantiate(fabricBttnPrefab);

                fButton.transform.SetParent(fabricListContent.transform);
                fButton.transform.localScale = Vector3.one;

                NeiyiFabricController ctrl = fButton.GetComponent<NeiyiFabricController>();
                ctrl.Create(file);
            }
        }
        else {

            GameObject fButton = Instantiate(emptyItemPanel);
            fButton.transform.SetParent(fabricListContent.transform);
            fButton.transform.localScale = Vector3.one;
            fButton.GetComponentInChildren<Text>().text = "请添加面料";
            fButton.GetComponentInChildren<Text>().fontSize = 38;
        }

        Button addBttn = Instantiate(addFabricBttn);

        addBttn.transform.SetParent(fabricListContent.transform);
        addBttn.transform.localScale = Vector3.one;
        // Saving a new fabric happens in AddFabricCalback when Completed arrives, not here.
        addBttn.GetComponent<Button>().onClick.AddListener(() => { OnAddFabricBttnClick(); });
    }

    void OnAddFabricBttnClick() {

        UIManager.Instance.OpenUI(GlobalConstant.UIName.SelectPhotoCanvas);
    }

    #endregion

    #region clear history info
    void ClearContentValues(GameObject content)
    {
        foreach (Transform child in content.transform)
        {
            // Unity destroys objects at the end of the frame, so old children still exist while
            // new ones are added in the same call.
            GameObject.Destroy(child.gameObject);
        }
    }
    #endregion

    #region Item Controller
    private void OnClothItemBttnClick(int clothItemId, string name)
    {
        sceneController.ModelsManager.SwapClothItem(clothItemId, name);
        // Items marked turnBack turn the model 180 degrees; others face front.
        float degree = AppLocalData.clothItemsData[clothItemId].turnBack ? 180 : 0;
        sceneController.ModelsManager.RotateModel(degree);
    }
    #endregion

    #region tools
    public string GetNeiyiFolderName(string renderName) {

        // Example: model "ModelA" and renderer "cup" give neiyiImageSavePath/ModelA_cup. Saving
        // and listing use this same folder, so a saved fabric shows in the next listing.
        string allName = sceneController.ModelsManager.CurrModel.name + "_" + renderName;
        return Path.Combine(AppLocalData.neiyiImageSavePath, allName);
    }

    private IEnumerator SaveStickerToDisk(byte[] bytes, Texture2D t)
    {
        // The folder is taken from the part that is current when the coroutine starts.
        string path = GetNeiyiFolderName(m_currNeyiItemRender.name);
        yield return new WaitForEndOfFrame();

        string filename = Path.Combine(path, t.name + ".png");
        try
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            System.IO.File.WriteAllBytes(filename, bytes);
            // The wait screen is closed on success, and on failure after the exception is logged.
            UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
            // Rerunning the click with the current part and highlight rebuilds the fabric list to
            // show the new file.
            OnUnderwearhItemBttnClick(m_currNeyiItemRender, m_currNeiyiItemMenuImage);
        }
        catch (Exception e)
        {
            Debug.LogError("IEnumerator SaveImage: " + e);
            UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
        }
    }
    #endregion
}
