/*
 * A Unity view controller for a fabric library screen with three panels: a main view with category
 * buttons above a paged grid of fabric previews, a category manager for adding, renaming and
 * deleting categories, and an add-fabric panel that uploads a picked image under a chosen
 * category. Category ids and names come from the server into fabricCatgList each time the main
 * view opens, and that dictionary then fills the manager rows and the dropdown. currCatgManagerId
 * is shared by all three panels: it is the selected category in the main view, the category being
 * edited (or -1 for a new one) in the manager, and the target category of an uploaded fabric.
 * Picked images and fabric deletions arrive through notification center observers registered in
 * Start. Saving a fabric is a chain of two requests: a file upload, then a save that carries the
 * url returned by the upload.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class FabricManagerController : ViewController
{
    /// <summary>
    /// The panel on screen: SetPanelActive records it in currViewPanel, and OnAddBttnClick and
    /// OnCloseView branch on that value.
    /// </summary>
    private enum ViewPanels
    {
        mainView,
        catgManager,
        addFabric
    }

    [Header("UI")]
    [SerializeField] private GameObject mainViewPanel;
    [SerializeField] private GameObject catgManagerPanel;
    [SerializeField] private GameObject addFabricPanel;
    [SerializeField] private Text menuText;
    [SerializeField] private GameObject addBttn;
    [SerializeField] private Dropdown clothesCategDropDown;
    [SerializeField] private InputField fabricCodeInputField;
    [SerializeField] private RawImage fabricImagePrev;

    [Header("Main view Fabric and Category")]
    [SerializeField] private Button fabricCatgMenuBttnPrefab;
    [SerializeField] private GameObject fabricCatgMenuContent;
    [SerializeField] private GameObject fabricPrevPrefab;
    [SerializeField] private GameObject fabricListContent;
    [SerializeField] private GameObject emptyPrevPrefab;

    [Header("Manager Fabric Categories")]
    [SerializeField] private GameObject CategMangerPrefab;
    [SerializeField] private GameObject CategManagerListContent;
    [SerializeField] private GameObject InputDlgPanel;
    [SerializeField] private GameObject BtnPanel;
    [SerializeField] private Button nextBtn;
    [SerializeField] private Text nextText;
    [SerializeField] private Button lastBtn;
    [SerializeField] private Text lastText;

    /// <summary>
    /// Highlight image of the selected category button; OnClothesMenuBttnClick hides it before
    /// showing the new one, so LoadClothesMenu sets it to the first button's highlight.
    /// </summary>
    Image currClothMenuImage;
    /// <summary>
    /// In the manager, -1 is never a key of fabricCatgList, so OnSaveCateg sends an add request
    /// rather than an update for it.
    /// </summary>
    int currCatgManagerId;
    private ViewPanels currViewPanel;
    /// <summary>
    /// Category id to name, filled only from the category list reply; its Keys and Values enumerate
    /// in matching order, which the manager rows and the dropdown indices both depend on.
    /// </summary>
    Dictionary<int, string> fabricCatgList = new Dictionary<int, string>();

    /// <summary>
    /// One-based page number sent with each fabric list request.
    /// </summary>
    int curPage = 1;
    int fabricRequest;
    /// <summary>
    /// Set together by AddFabricCalback; upLoadFabric sends bytes and textureName, and SaveMyFabric
    /// reads the texture's width and height.
    /// </summary>
    private byte[] bytes;
    private string textureName;
    private Texture2D texture;

    static Net.CallBack<string> cw;


    void Start()
    {
        // The same two notification names are removed in OnDestroy, so the observers end with this
        // object.
        ObserverNotificationCenter.Instance.AddObserver(this, "Completed", AddFabricCalback);
        ObserverNotificationCenter.Instance.AddObserver(this, "RemoveFabric", OnDeleteFabricCallBack);
        // Kept hidden until a picture arrives; OnSaveFabricImage uploads only while this preview
        // is active.
        fabricImagePrev.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        ObserverNotificationCenter.Instance.RemoveObserver(this, "Completed");
        ObserverNotificationCenter.Instance.RemoveObserver(this, "RemoveFabric");
    }

    private void AddFabricCalback(object[] obj)
    {
        // Payload order is texture, bytes, file name. A null texture leaves the earlier texture,
        // bytes and name in place.
        Texture2D picked = (Texture2D)obj[0];
        if (picked != null)
        {
            texture = picked;
            fabricImagePrev.texture = texture;
            fabricImagePrev.gameObject.SetActive(true);
            bytes = obj[1] as byte[];
            textureName = obj[2].ToString();
        }
    }



    /// <summary>
    /// 视图加载完成后调用此方法
    /// </summary>
    protected override void AfterViewLoad()
    {
        sceneController.SetCurrentView(GlobalConstant.UIName.FabricManagerViewCanvas);
        // InitView sets category 0 and opens the main view, which starts the category request.
        InitView();
    }
    /// <summary>
    /// 视图隐藏前调用此方法
    /// </summary>
    protected override void BeforeViewUnload()
    {
        Resources.UnloadUnusedAssets();
    }

    protected override void OnBackView()
    {
        OnCloseView();
    }

    void InitView()
    {
        currCatgManagerId = 0;
        SetPanelActive(ViewPanels.mainView);
    }

    /// <summary>
    /// From the main view this leaves for the personal center; from either other panel it returns
    /// to the main view, which reloads the categories and shows page 1 again.
    /// </summary>
    public void OnCloseView()
    {
        if (currViewPanel == ViewPanels.mainView)
        {
            sceneController.LoadAppView(GlobalConstant.UIName.PersonalCenterViewCanvas);
        }
        else
        {
            SetPanelActive(ViewPanels.mainView);
        }
    }
    public void OnKeepChange()
    {
        sceneController.LoadAppView(GlobalConstant.UIName.PersonalCenterViewCanvas);
    }
    /// <summary>
    /// All three panels are hidden first, so exactly one is active after each call.
    /// </summary>
    private void SetPanelActive(ViewPanels aPanel)
    {
        mainViewPanel.SetActive(false);
        catgManagerPanel.SetActive(false);
        addFabricPanel.SetActive(false);

        switch (aPanel)
        {
            case ViewPanels.mainView:
                mainViewPanel.SetActive(true);
                addBttn.SetActive(true);
                menuText.text = "面料中心";
                currViewPanel = ViewPanels.mainView;
                curPage = 1;
                // The category request also loads the fabrics of the first category, so no
                // separate fabric load follows here.
                LoadClothesMenu();
                ClearContentValues(fabricListContent);
                Resources.UnloadUnusedAssets();
                break;
            case ViewPanels.catgManager:
                addBttn.SetActive(true);
                catgManagerPanel.SetActive(true);
                menuText.text = "管理分组";
                currViewPanel = ViewPanels.catgManager;
                LoadMangerCatgList();
                break;
            case ViewPanels.addFabric:
                fabricImagePrev.gameObject.SetActive(false);
                addFabricPanel.SetActive(true);
                menuText.text = "添加面料";
                currViewPanel = ViewPanels.addFabric;
                addBttn.SetActive(false);
                // The dropdown is filled from fabricCatgList as the main view last loaded it, and
                // preselects currCatgManagerId.
                LoadFabricCategList(); LoadClothesCategoriesToDropDown();
                break;
            default:
                menuText.text = "面料中心";
                currViewPanel = ViewPanels.mainView;
                mainViewPanel.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// In the add-fabric panel the add button is hidden by SetPanelActive, so that case does
    /// nothing.
    /// </summary>
    public void OnAddBttnClick()
    {
        switch (currViewPanel)
        {
            case ViewPanels.mainView:
                SetPanelActive(ViewPanels.addFabric);
                currViewPanel = ViewPanels.addFabric;
                break;
            case ViewPanels.catgManager:
                // Marks the dialog as a new category, so a later save adds instead of updating.
                currCatgManagerId = -1;
                InputDlgPanel.GetComponentInChildren<InputField>().text = string.Empty;
                InputDlgPanel.SetActive(true);
                break;
            case ViewPanels.addFabric:
                break;
            default:
                break;
        }
    }

    public void OnAddFabricBttn()
    {
        UIManager.Instance.OpenUI(GlobalConstant.UIName.SelectPhotoCanvas);
    }

    /// <summary>
    /// Runs only when the button prefab and its container are assigned; the old buttons and
    /// dictionary are cleared before the request goes out.
    /// </summary>
    private void LoadClothesMenu() // 加载服装
    {
        if (fabricCatgMenuBttnPrefab != null && fabricCatgMenuContent != null)
        {
            ClearContentValues(fabricCatgMenuContent);
            fabricCatgList.Clear();
            WWWForm wf = new WWWForm();
            Net.Instance.Send<List<FabricMenu>>(GlobalConstant.URL.FabricMuneList, wf, (data) =>
            {
                for (int i = 0; i < data.result.Count; i++)
                {
                    // Keyed by id, so two categories of one name both keep an entry for their
                    // buttons, the manager list and the dropdown.
                    if (!fabricCatgList.ContainsKey(data.result[i].id))
                    {
                        fabricCatgList.Add(data.result[i].id, data.result[i].typeName);
                    }

                    // Copied to a local so each button's listener keeps its own id rather than the
                    // loop index.
                    int itemId = data.result[i].id;

                    Button fabricMuneBttn = GameObject.Instantiate(fabricCatgMenuBttnPrefab);
                    fabricMuneBttn.transform.SetParent(fabricCatgMenuContent.transform);
                    fabricMuneBttn.transform.localScale = Vector3.one;
                    // Names longer than six characters are cut by SubStringTo and end in an
                    // ellipsis.
                    fabricMuneBttn.GetComponentInChildren<Text>().text = SubStringTo(data.result[i].typeName, 6);
                    // The second Image in the button's hierarchy serves as that button's selection
                    // marker.
                    Image activeImage = fabricMuneBttn.GetComponentsInChildren<Image>()[1];
                    // The first entry gets the highlight, as its fabrics are the ones loaded below.
                    if (i == 0)
                    {
                        activeImage.gameObject.SetActive(true);
                        currClothMenuImage = activeImage;
                    }
                    else
                    {
                        activeImage.gameObject.SetActive(false);
                    }


                    fabricMuneBttn.onClick.AddListener(() =>
                    {
                        OnClothesMenuBttnClick(itemId, activeImage);
                    });

                    // The first category becomes current and its first page loads; for a reply
                    // with ids 3 and 7, currCatgManagerId becomes 3 and category 3 is requested.
                    if (i == 0)
                    {
                        currCatgManagerId = data.result[i].id;
                        LoadFabrics(currCatgManagerId);
                        currClothMenuImage = activeImage;
                    }
                }

            });
        }
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame, so the children are gone from the
    /// hierarchy only after that.
    /// </summary>
    private void ClearContentValues(GameObject content)
    {
        foreach (Transform child in content.transform)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Moves the highlight, resets to page 1, clears the grid and frees assets of the destroyed
    /// previews before requesting the new category.
    /// </summary>
    private void OnClothesMenuBttnClick(int itemId, Image activeImage)
    {
        currCatgManagerId = itemId;
        currClothMenuImage.gameObject.SetActive(false);
        currClothMenuImage = activeImage;
        activeImage.gameObject.SetActive(true);
        curPage = 1;
        ClearContentValues(fabricListContent);
        Resources.UnloadUnusedAssets();
        LoadFabrics(itemId);
    }

    /// <summary>
    /// Logs an error instead of requesting when either the preview prefab or the grid container is
    /// unassigned.
    /// </summary>
    private void LoadFabrics(int menuId)
    {
        if (fabricPrevPrefab != null && fabricListContent != null)
        {
            LoadUserFabric(menuId);
        }
        else
        {
            Debug.LogError("fabricPrevPrefab or fabricListContent is null");
        }
    }

    private void LoadUserFabric(int menuId)
    {
        if (fabricPrevPrefab != null && fabricListContent != null)
        {
            WWWForm wf = new WWWForm();
            // Ten previews per page; curPage starts at 1 and is reset to 1 whenever another
            // category is chosen or the main view opens.
            wf.AddField("pageSize", 10);
            wf.AddField("page", curPage);
            wf.AddField("flowerTyoe", menuId);
            // Only the reply to the latest request fills the list, so a category left before its
            // reply arrived adds nothing.
            int request = ++fabricRequest;
            Net.Instance.Send<FabricPaging>(GlobalConstant.URL.FabricList, wf, (data) =>
            {
                if (request != fabricRequest) return;
                // An empty page gets one placeholder item instead of previews and pager.
                if (data.result.list.Count > 0)
                {
                    for (int j = 0; j < data.result.list.Count; j++)
                    {
                        CreatePrefabObj(data.result.list[j].preview, data.result.list[j].id);
                    }

                    // The pager row is appended after the previews only when more than one page
                    // exists. On page 1 of 3, the previous button is disabled with gray text on
                    // white, and the next button is enabled with white text on black.
                    if (data.result.hasNextPage || data.result.hasPreviousPage)
                    {
                        lastBtn.enabled = data.result.hasPreviousPage;
                        lastText.color = data.result.hasPreviousPage ? Color.white : Color.gray;
                        lastBtn.image.color = data.result.hasPreviousPage ? Color.black : Color.white;

                        nextBtn.enabled = data.result.hasNextPage;
                        nextText.color = data.result.hasNextPage ? Color.white : Color.gray;
                        nextBtn.image.color = data.result.hasNextPage ? Color.black : Color.white;

                        GameObject BtnItem = Instantiate(BtnPanel);
                        BtnItem.transform.SetParent(fabricListContent.transform);
                        BtnItem.transform.localScale = Vector3.one;
                    }

                }
                else
                {
                    GameObject emptyPrev = GameObject.Instantiate(emptyPrevPrefab);
                    emptyPrev.transform.SetParent(fabricListContent.transform);
                    emptyPrev.transform.localScale = Vector3.one;
                }
            });
        }
    }

    /// <summary>
    /// Creates one preview in the grid and hands its preview path and fabric id to the item's
    /// FManagerRawImgCtrl.
    /// </summary>
    private void CreatePrefabObj(string file, int fabricId)
    {
        GameObject fabricPrev = GameObject.Instantiate(fabricPrevPrefab);
        fabricPrev.transform.SetParent(fabricListContent.transform);
        fabricPrev.transform.localScale = Vector3.one;
        FManagerRawImgCtrl itemImgCtrl = fabricPrev.GetComponent<FManagerRawImgCtrl>();
        itemImgCtrl.Create(file, fabricId);

    }

    //删除
    private void OnDeleteFabricCallBack(object[] obj)
    {
        string ImageUrl = (string)obj[0];
        string name = (string)obj[1];
        int fabricId = (int)obj[2];
        WWWForm wf = new WWWForm();
        wf.AddField("id", fabricId);
        wf.AddField("status", -10);
        Net.Instance.Send<string>(GlobalConstant.URL.FabricDelete, wf, (data) => { });
    }

    public void OnManagerCatg()
    {
        SetPanelActive(ViewPanels.catgManager);
    }

    /// <summary>
    /// Rebuilds one row per entry of fabricCatgList; each row's first button edits and its second
    /// deletes that category.
    /// </summary>
    private void LoadMangerCatgList()
    {
        if (CategMangerPrefab != null && CategManagerListContent != null)
        {
            ClearContentValues(CategManagerListContent);

            foreach (KeyValuePair<int, string> item in fabricCatgList)
            {
                GameObject CategItem = GameObject.Instantiate(CategMangerPrefab);
                CategItem.transform.SetParent(CategManagerListContent.transform);
                CategItem.transform.localScale = Vector3.one;
                CategItem.GetComponentInChildren<Text>().text = item.Value;
                Button[] btns = CategItem.GetComponentsInChildren<Button>();
                // Copied per entry so the edit and delete listeners each keep their own row's id.
                int catgId = item.Key;
                if (btns != null)
                {
                    btns[0].onClick.AddListener(() =>
                    {
                        OnEditCatgClick(catgId, item.Value);
                    });
                    btns[1].onClick.AddListener(() =>
                    {
                        OnDeleteCatgClick(catgId, item.Value);
                    });
                    // The delete button is hidden for id 0, so that category can only be renamed.
                    btns[1].gameObject.SetActive(catgId == 0 ? false : true);
                }
            }
        }
    }

    /// <summary>
    /// The dictionary entry is removed and the rows rebuilt only when the reply arrives;
    /// currCatgManagerId returns to 0.
    /// </summary>
    private void OnDeleteCatgClick(int catgId, string typeName)
    {
        WWWForm wf = new WWWForm();
        wf.AddField("id", catgId);
        Net.Instance.Send<FabricMenu>(GlobalConstant.URL.DeleteFabridMune, wf, (data) =>
        {
            currCatgManagerId = 0;
            fabricCatgList.Remove(catgId);
            LoadMangerCatgList();
        });
    }

    /// <summary>
    /// Remembers which category the dialog edits and fills the dialog with its current name.
    /// </summary>
    private void OnEditCatgClick(int catgId, string typeName)
    {
        currCatgManagerId = catgId;
        InputDlgPanel.GetComponentInChildren<InputField>().text = typeName;
        InputDlgPanel.SetActive(true);
    }

    /// <summary>
    /// Rejects an empty name and any name already held by a category, including the one being
    /// edited, so saving an unchanged name shows the exists tip. If currCatgManagerId is a key, an
    /// update is sent for it; otherwise an add is sent. Renaming id 5 from "Silk" to "Linen"
    /// updates id 5, and after the add button sets -1 an add request is sent.
    /// </summary>
    public void OnSaveCateg(Text value)
    {
        if (!string.IsNullOrEmpty(value.text) && !fabricCatgList.ContainsValue(value.text))
        {
            WWWForm wf = new WWWForm();
            wf.AddField("typeName", value.text);
            if (fabricCatgList.ContainsKey(currCatgManagerId))
            {
                int catgId = currCatgManagerId;
                wf.AddField("id", catgId);
                Net.Instance.Send<FabricMenu>(GlobalConstant.URL.UpdateFabricMenu, wf, (data) =>
                {
                    // Writes under the id the request was sent for, even if another row or the add
                    // button was chosen while it was pending.
                    fabricCatgList[catgId] = value.text;
                    LoadMangerCatgList();
                });
            }
            else
            {
                Net.Instance.Send<FabricMenu>(GlobalConstant.URL.AddFabricMune, wf, (data) =>
                {
                    // The new entry is keyed by the id the server returns.
                    fabricCatgList.Add(data.result.id, value.text);
                    LoadMangerCatgList();
                });
            }
        }
        else if (string.IsNullOrEmpty(value.text))
        {
            UIManager.Instance.OpenTipsUI("请填写类别名");
        }
        else
        {
            UIManager.Instance.OpenTipsUI("类别已存在");
        }
    }

    /// <summary>
    /// Keeps at most value characters and marks a cut with "..."; ("Cashmere", 6) gives
    /// "Cashme...", while a six-character name is returned unchanged.
    /// </summary>
    private string SubStringTo(string str, int value)
    {
        return str.Length > value ? str.Substring(0, value) + "..." : str;
    }

    private void LoadFabricCategList()
    {
    }

    private void LoadClothesCategoriesToDropDown()
    {
        if (clothesCategDropDown != null)
        {
            clothesCategDropDown.ClearOptions();
            clothesCategDropDown.AddOptions(fabricCatgList.Values.ToList());
            clothesCategDropDown.onValueChanged.AddListener(DropdownValueChanged);
            // The option at currCatgManagerId's position among the keys, which match the options.
            clothesCategDropDown.value = fabricCatgList.Keys.ToList().IndexOf(currCatgManagerId);
        }
    }

    /// <summary>
    /// Maps an option index to the key at the same position; with keys 3, 7 and 9, index 1 selects
    /// category 7.
    /// </summary>
    private void DropdownValueChanged(int value)
    {
        currCatgManagerId = fabricCatgList.Keys.ElementAt(value);
    }

    /// <summary>
    /// With no picked image showing, this reloads the fabric manager view instead of uploading.
    /// </summary>
    public void OnSaveFabricImage()
    {
        if (fabricImagePrev.gameObject.activeSelf && fabricImagePrev.texture != null)
        {
            upLoadFabric();

        }
        else
        {
            sceneController.LoadAppView(GlobalConstant.UIName.FabricManagerViewCanvas);
        }
    }

    /// <summary>
    /// 上传面料
    /// </summary>
    private void upLoadFabric()
    {
        WWWForm wf = new WWWForm();
        wf.AddBinaryData("file", bytes, textureName);
        Net.Instance.Send<string>(GlobalConstant.URL.fileUploadUrl, wf, (data) =>
        {
            SaveMyFabric(data.result);
        });
    }


    /// <summary>
    /// 保存个人面料
    /// </summary>
    /// <param name="fabricUrl"></param>
    private void SaveMyFabric(string fabricUrl)
    {
        WWWForm wf = new WWWForm();
        wf.AddField("flowerTyoe", currCatgManagerId);
        wf.AddField("preview", fabricUrl);
        wf.AddField("myStatus", 0);
        wf.AddField("sizeWidth", texture.width);
        wf.AddField("sizeHeight", texture.height);
        Net.Instance.Send<MyFabric>(GlobalConstant.URL.FabricUpload, wf, (data) =>
        {
            // Status 0 reloads the fabric manager view; any other status shows the server's
            // message.
            if (data.status == 0)
            {
                sceneController.LoadAppView(GlobalConstant.UIName.FabricManagerViewCanvas);

            }
            else
            {
                UIManager.Instance.OpenTipsUI(data.msg);
            }

        });
    }

    /// <summary>
    /// 重名
    /// </summary>
    /// <returns></returns>
    private string SetFabricFilename()
    {
        return AppLocalData.fmlMaterialData[currCatgManagerId].title.Length > 2 ? AppLocalData.fmlMaterialData[currCatgManagerId].title.Substring(0, 2) +
            System.DateTime.Now.ToString("yy-MM-dd-HH-mmss") : AppLocalData.fmlMaterialData[currCatgManagerId].title;
    }

    /// <summary>
    /// The next button is disabled when the reply says no next page exists, which keeps curPage
    /// within the server's range; the grid is cleared and refilled for the current category.
    /// </summary>
    public void OnClickNextBtn()
    {
        curPage++;
        ClearContentValues(fabricListContent);
        Resources.UnloadUnusedAssets();
        LoadFabrics(currCatgManagerId);
    }

    /// <summary>
    /// The previous button is disabled on the first page, so curPage does not drop below 1 through
    /// it.
    /// </summary>
    public void OnClickLastBtn()
    {
        curPage--;
        ClearContentValues(fabricListContent);
        Resources.UnloadUnusedAssets();
        LoadFabrics(currCatgManagerId);
    }
}

/// <summary>
/// One page of the fabric list reply; LoadUserFabric reads the two page flags and list.
/// </summary>
[System.Serializable]
public class FabricPaging
{
    //是否有前一页
    public bool hasPreviousPage;
    //是否有下一页
    public bool hasNextPage;
    //总页数
    public int pages;
    //第几页
    public int pageNum;
    public List<MyFabric> list = new List<MyFabric>();
}

/// <summary>
/// One category entry in the reply; this controller reads id and typeName.
/// </summary>
[System.Serializable]
public class FabricMenu
{
    public int id;
    public int isDef;
    public int newId;
    public int status;
    public int userId;
    public string typeName;
}
