/*
 * Drives the fabric screen. It fetches fabric categories from the server and builds one button per
 * category. For the selected category it fetches a page of ten fabrics into a list, and the reply
 * enables the previous and next buttons. A texture arriving as a "ChangeFab" notification goes
 * onto the current model, or into bump color while the shared IsBumpColor flag is set. Start must
 * run before any category click, because the first menu reply sets the highlighted category image
 * that clicks rely on. The other public methods are UI handlers that forward to the scene
 * controller, its ModelsManager or the notification center.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
public class FabricViewController : ViewController
{
	#region Fabric_variables
	[Header("Fabric Categories Menu")]
	[SerializeField] UnityEngine.UI.Button fabricCategMenuBttnPrefab;
	[SerializeField] GameObject fabricCategMenuContent;
	[Header("Fabric")]
	[SerializeField] UnityEngine.UI.Button userFabricBttnPrefab;
	[SerializeField] GameObject fabricListContent;
	[SerializeField] GameObject emptyPrevPrefab;
	[Header("Bump Color menu image")]
	[SerializeField] UnityEngine.UI.Image bumpColorBttnActiveImage;
	[SerializeField] UnityEngine.UI.Image bumpColorBttnUnActiveImage;

	[SerializeField] UnityEngine.UI.Button nextBtn;
	[SerializeField] UnityEngine.UI.Text nextText;
	[SerializeField] UnityEngine.UI.Button lastBtn;
	[SerializeField] UnityEngine.UI.Text lastText;
	UnityEngine.UI.Image currFabricCategImage;
	/// <summary>
	/// Page number sent to the server, starting at 1. It is reset to 1 on every category change and
	/// moved by one by the paging buttons.
	/// </summary>
	int curPage = 1;
	/// <summary>
	/// Counter of list requests. Each request keeps its own number, so a late reply can be
	/// recognised and dropped.
	/// </summary>
	int fabricRequest;
	/// <summary>
	/// Category whose fabrics are shown, reused by the paging buttons.
	/// </summary>
	private int currMenuID;
	/// <summary>
	/// Texture offset saved by OnClickOpenDirBtn and put back by OnCannelDirBtn. It stays (0,0)
	/// until the first save.
	/// </summary>
	private Vector2 offset;
    #endregion


    private void Start()
    {
        // Removed again in OnDestroy, so the callback stops once this view is destroyed.
        ObserverNotificationCenter.Instance.AddObserver(this, "ChangeFab", OnUserFabricCallBack);
        InitView();
    }

    private void OnDestroy()
    {
        ObserverNotificationCenter.Instance.RemoveObserver(this, "ChangeFab");
    }

    #region Functions

    private void OnUserFabricCallBack(params object[] obj)
    {
        // The first argument must be a Texture2D or null. A null texture is ignored, and another
        // type throws on the cast.
        var t = (Texture2D)obj[0];
        if(t!=null)
        {
            ChangeCurrentModelTexture(t);
        }
    }
    protected override void AfterViewLoad()
	{
		sceneController.SetCurrentView(GlobalConstant.UIName.FabricCanvas);
    }

	protected override void BeforeViewUnload()
	{
        // Undoes view-only changes on leaving. Model position and camera zoom are reset, and
        // bump-color mode is cancelled if active. The screen is recorded as the last active view
        // before unused assets are freed.
        sceneController.ModelsManager.ResetModelPosition();
        sceneController.SetLastActiveView(GlobalConstant.UIName.FabricCanvas);
		sceneController.ResetCameraZoom();
		if (ModelsManager.IsBumpColor)
		{
			sceneController.ModelsManager.CancelBumpColor();
		}
		Resources.UnloadUnusedAssets();
	}

	protected override void OnBackView()
	{
		OnCloseView();
	}

	/// <summary>
	/// Called once from Start. The menu request is asynchronous, so the fabric list appears only
	/// when its reply arrives.
	/// </summary>
	private void InitView()
	{
		LoadFabricCategMenu();
		sceneController.ResetCameraZoom();
        sceneController.ModelsManager.ResetModelPosition();
        // Always opens in normal mode, so a picked fabric goes to the model texture rather than to
        // bump color.
        ModelsManager.IsBumpColor = false;
    }

    /// <summary>
    /// Differs from OnKeepChange only in passing false, which discards the design changes before
    /// returning to the main canvas.
    /// </summary>
    public void OnCloseView()
	{
		sceneController.KeepDesignChanges(false);
		UIManager.Instance.AvtiveMainCanvas(true);

    }

	public void OnKeepChange()
	{
        sceneController.KeepDesignChanges(true);
        UIManager.Instance.AvtiveMainCanvas(true);
	}

    private void LoadfabricMaterial(int menuId)
	{
		// Old items are queued for destruction before the request is sent, so the reply's items
		// replace them rather than join them.
		ClearContentValues(fabricListContent);
		Resources.UnloadUnusedAssets();
		LoadUserFabric(menuId);
	}

    private void LoadUserFabric(int menuId)
    {
        // Does nothing if either the item prefab or the list container is unassigned.
        if (userFabricBttnPrefab != null && fabricListContent != null)
        {
            {
				UnityEngine.WWWForm wWWForm = new UnityEngine.WWWForm();
				// Asks for ten items of page curPage in category menuId. The server's
				// hasPreviousPage and hasNextPage flags then drive the paging buttons.
				wWWForm.AddField("pageSize", 10);
				wWWForm.AddField("page", curPage);
				wWWForm.AddField("flowerTyoe", menuId);
				// Only the reply to the latest request fills the list, and paging waits for it, so a
				// page or category left before its reply arrived adds nothing.
				int request = ++fabricRequest;
				// Both paging buttons stay disabled until the reply. For example, on page 1 of 3
				// the reply enables next only and greys the previous label.
				lastBtn.enabled = nextBtn.enabled = false;
                Net.Instance.Send<FabricPaging>(GlobalConstant.URL.FabricList, wWWForm, (ServerCallback<FabricPaging> data) => {
                    if (request != fabricRequest) return;

                    lastBtn.enabled = data.result.hasPreviousPage;
                    lastText.color = data.result.hasPreviousPage ? Color.black : Color.gray;

                    nextBtn.enabled = data.result.hasNextPage ;
                    nextText.color = data.result.hasNextPage ? Color.black : Color.gray;

                    // An empty page gets a single placeholder item, with fixed text in font size
                    // 38, instead of fabric buttons.
                    if (data.result.list.Count > 0)
					{
                      
                        foreach (var item in data.result.list)
                        {
                            Button userFabricObj = Instantiate(userFabricBttnPrefab);
                            // Parented under the list container, then its scale is reset to one so
                            // the layout shows it at prefab size.
                            userFabricObj.transform.SetParent(fabricListContent.transform);
                            userFabricObj.transform.localScale = Vector3.one;
                            FRawImageController itemImgCtrl = userFabricObj.GetComponent<FRawImageController>();
                            itemImgCtrl.Create(item.preview, item, true);
                        }
                    }
					else
					{
                        var empt = Instantiate(emptyPrevPrefab);
                        empt.transform.SetParent(fabricListContent.transform);
                        empt.transform.localScale = Vector3.one;
                        empt.GetComponentInChildren<Text>().text = "请添加面料";
                        empt.GetComponentInChildren<Text>().fontSize = 38;
                    }
                });
            }
        }
    }

	private void LoadFabricCategMenu()
	{
		if (fabricCategMenuBttnPrefab != null && fabricCategMenuContent != null)
		{
            // Existing category buttons are cleared first, so calling this again rebuilds the menu
            // instead of appending to it.
            ClearContentValues(fabricCategMenuContent);
			WWWForm wWWForm = new WWWForm();
            Net.Instance.Send<List<FabricMenu>>(GlobalConstant.URL.FabricMuneList, wWWForm, OnFabricCategMenuLoaded);
        }
    }

	private void ClearContentValues(GameObject content)
	{
		// Unity's Destroy takes effect at the end of the frame, so removing children while
		// iterating the transform does not disturb the loop.
		foreach (Transform item in content.transform)
		{
			Destroy(item.gameObject);
		}
	}

    #endregion


    #region Publics_functions
    
    public void ChangeCurrentModelTexture(Texture2D t)
    {
        // In bump-color mode the texture goes to bump color and the button images switch to
        // inactive. IsBumpColor stays true, so later picks also go to bump color until OnBumpColor
        // or OnBumpColorBack clears it.
        if (!ModelsManager.IsBumpColor)
        {
            sceneController.ModelsManager.ChangeCurrentModelTexture(t);
        }
        else 
        {
            sceneController.ModelsManager.ChangeBumpColorTexture(t);
            SetBumpColorBttnActive(false);
        }
    }

    public void ChangeTextureTiling(float value)
    {
        sceneController.ModelsManager.ChangeTextureTiling(value);
    }

    public void RestoreDesign()
    {
        sceneController.ModelsManager.LoadDesign(AppLocalData.currDesignId);
    }
    
    public void OnAddFabricClick()
    {
        sceneController.LoadAppView(GlobalConstant.UIName.AddFabricView);
        UIManager.Instance.CloseUI(GlobalConstant.UIName.FabricCanvas);
     }

    public void OnModelInventoryClick()
    {
        sceneController.LoadAppView(GlobalConstant.UIName.ModelInventoryView);
    }

    public void OnScaleClick()
    {
        sceneController.LoadAppView(GlobalConstant.UIName.scaleFabricViewCanvas);
    }

    /// <summary>
    /// Only one category highlight is visible at a time: the old image is hidden before the new one
    /// is stored. currFabricCategImage must already be set by OnFabricCategMenuLoaded, or this throws.
    /// </summary>
    void OnFabricCategMenuClick(int menuId, UnityEngine.UI.Image activeImage) 
    {
        currMenuID = menuId;
        // Paging restarts at page 1 for the new category.
        curPage = 1;
        currFabricCategImage.gameObject.SetActive(false);
        currFabricCategImage = activeImage;
        activeImage.gameObject.SetActive(true);

        LoadfabricMaterial(menuId);
    }

    #endregion

    public void OnBumpColor()
    {
        // Toggles bump-color mode. The first press turns it on and sets up the model, and a second
        // press undoes it through OnBumpColorBack.
        if (!ModelsManager.IsBumpColor)
		{
			ModelsManager.IsBumpColor = true;
			sceneController.ModelsManager.SetModelBumpColorCompnt();
            SetBumpColorBttnActive(true);
        }
		else 
		{
            OnBumpColorBack();
        }
    }

	public void OnBumpColorBack()
	{
        ModelsManager.IsBumpColor = false;
        sceneController.ModelsManager.CancelBumpColor();
        SetBumpColorBttnActive(false);
    }

    void SetBumpColorBttnActive(bool active)
    {
        // Exactly one of the two button images is shown, so the active and inactive looks never
        // appear together.
        bumpColorBttnActiveImage.gameObject.SetActive(active);
        bumpColorBttnUnActiveImage.gameObject.SetActive(!active);
    }

	public void SelectAllModelItemsBumpColor()
	{
        sceneController.ModelsManager.SelectAllModelItemsBumpColor();
    }

	public void UnSelectAllModelItemsBumpColor()
	{
		sceneController.ModelsManager.UnSelectAllModelItemsBumpColor();
    }

	bool IsFabricListEmpty(int menuId)
	{
		// Checks two keyed texture lists for the category: the "textures/fml<id>" path and the
		// same name under the user save path. A missing key counts as empty, so the result is true
		// only if neither list holds a texture.
		var userPath = Path.Combine("textures", "fml" + menuId); 
		bool galleryEmpty = true, localEmpty = true;
		string localTexturesPath = Path.Combine(AppLocalData.userTextureSavePath, "fml" + menuId);
		if (ResourcesHelper.userTexturesList.ContainsKey(userPath))
		{
            galleryEmpty = ResourcesHelper.userTexturesList[userPath].textures.Count == 0;
		}
        if (ResourcesHelper.userTexturesList.ContainsKey(localTexturesPath))
        {
            localEmpty = ResourcesHelper.userTexturesList[localTexturesPath].textures.Count == 0;
        }

        return galleryEmpty && localEmpty;
	}

    // 方向键改变面料纹理贴图的方向
    public void OnClickDirectionBtn(int dir) 
    {
        // Each press posts one step of 0.02 on a single axis to "ChangeDirection", the same
        // notification FingerCtrl sends when dragging. Unknown values are ignored.
        switch (dir)
        {
            case (int)GlobalConstant.DirectionBtn.Right:
                ObserverNotificationCenter.Instance.PostNotify("ChangeDirection", 0.02f, 0f);
                break;
            case (int)GlobalConstant.DirectionBtn.Left:
                ObserverNotificationCenter.Instance.PostNotify("ChangeDirection", -0.02f, 0f);
                break;
            case (int)GlobalConstant.DirectionBtn.Up:
                ObserverNotificationCenter.Instance.PostNotify("ChangeDirection", 0f, 0.02f);
                break;
            case (int)GlobalConstant.DirectionBtn.Down:
                ObserverNotificationCenter.Instance.PostNotify("ChangeDirection", 0f, -0.02f);
                break;
            default: break;
        }
    }

    public void OnClickOpenDirBtn() 
    {
        // Snapshots the current "_FabTex" offset so OnCannelDirBtn can undo any later moves.
        // Nothing is saved when no material is current.
        if (Player.Instance.curMaterial != null)
        {
            offset = Player.Instance.curMaterial.GetTextureOffset("_FabTex");
        }
    }

    public void OnCannelDirBtn()
    {
        if (Player.Instance.curMaterial != null)
        {
            Player.Instance.curMaterial.SetTextureOffset("_FabTex", offset);
        }
    }

	/// <summary>
	/// Relies on nextBtn being disabled on the last page and while a page loads, so curPage does not
	/// pass the final page.
	/// </summary>
	public void OnClickNextBtn()
	{
        curPage += 1;
        LoadfabricMaterial(currMenuID);

    }

	public void OnClickLastBtn()
	{
        // Relies on lastBtn being disabled on page 1 and during loads, so curPage stays at least
        // 1.
        curPage -= 1;
        LoadfabricMaterial(currMenuID);
    }

    private void OnFabricCategMenuLoaded(ServerCallback<List<FabricMenu>> data)
    {
        // An empty menu list causes a category to be created on the server. Its reply builds a
        // single selected button the same way as the loop below.
        if (data.result.Count != 0)
        {
            for (int i = 0; i < data.result.Count; i++)
            {
                // Declared inside the loop so each click listener captures its own id. Capturing
                // the shared i would leave every listener with its final value.
                int menuId;
                menuId = data.result[i].id;
                Button fabricCatgObj = Instantiate(fabricCategMenuBttnPrefab);
                fabricCatgObj.transform.SetParent(fabricCategMenuContent.transform);
                fabricCatgObj.transform.localScale = Vector3.one;
                fabricCatgObj.GetComponentInChildren<Text>().text = data.result[i].typeName;

                // Takes the second Image found on the button and its children as the selection
                // highlight, so the prefab must have at least two.
                var activeImage = fabricCatgObj.GetComponentsInChildren<UnityEngine.UI.Image>()[1];
                // The first category starts selected and its fabrics are requested at once. Later
                // buttons start unhighlighted.
                if (i == 0)
                {
                    activeImage.gameObject.SetActive(true);
                    currFabricCategImage = activeImage;
                    currMenuID = data.result[i].id;
                    LoadfabricMaterial(currMenuID);
                }
                else
                {
                    activeImage.gameObject.SetActive(false);
                }
                fabricCatgObj.GetComponent<FabricCatData>().menuId = menuId;
                fabricCatgObj.onClick.AddListener(() =>
                {
                    OnFabricCategMenuClick(menuId, activeImage);
                });
            }
        }
        else 
        {
			WWWForm wWWForm = new WWWForm();
			// The new category's name is a fixed string, and the server reply supplies its id.
			wWWForm.AddField("typeName", "默认");
            Net.Instance.Send<FabricMenu>(GlobalConstant.URL.AddFabricMune, wWWForm, (ServerCallback<FabricMenu> fabricMenuData) => {
                int menuId;
                menuId = fabricMenuData.result.id;
                Button fabricCatgObj = Instantiate(fabricCategMenuBttnPrefab);
                fabricCatgObj.transform.SetParent(fabricCategMenuContent.transform);
                fabricCatgObj.transform.localScale = Vector3.one;
                fabricCatgObj.GetComponentInChildren<Text>().text = fabricMenuData.result.typeName;

                var activeImage = fabricCatgObj.GetComponentsInChildren<UnityEngine.UI.Image>()[1];

                    activeImage.gameObject.SetActive(true);
                    currFabricCategImage = activeImage;
                    currMenuID = fabricMenuData.result.id;
                    LoadfabricMaterial(currMenuID);
                fabricCatgObj.GetComponent<FabricCatData>().menuId = menuId;
                fabricCatgObj.onClick.AddListener(() =>
                {
                    OnFabricCategMenuClick(menuId, activeImage);
                });
            });
        }
    }
}
