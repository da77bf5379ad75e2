/*
 * Runs the main design screen. It switches between named UI views through UIManager and keeps the
 * main canvas and the separate magazine canvas in step. It also reacts to
 * ObserverNotificationCenter notices that change the fabric, its tiling, its offset or the view.
 * The open view's name lives in the static m_curView, which SwitchToView, SetActiveMainView and
 * the setters all rewrite, so the order of those calls decides which view is closed next. Design
 * state goes through ModelsManager, with a restore snapshot in tmpDesignData and tmpScaleValue.
 * Fabric placement is held in the tiling and offset of clothRawImage's material, which
 * Compose2DModel sends to the server before LoadTexture saves the returned picture to the device.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using NetworkData;

public class SceneController : MonoBehaviour
{
    #region FIELDS

    [Header("Main View")]
    [SerializeField]
    string sceneToLoad;
    [SerializeField]
    Canvas mainViewCanvas;
    [SerializeField]
    GameObject menuMainPanel;
    [SerializeField]
    private RawImage backgroundImage;
    [SerializeField]
    private Light mainLight;
    [SerializeField]
    private RawImage clothRawImage;
    [SerializeField]
    private RawImage magazineRawImage;

    [Header("Views Canvas")]
    [SerializeField]
    private Canvas magazineViewCanvas;

    [Header("screenShot")]
    [SerializeField]
    private Camera screenShotCamera;
    [SerializeField]
    private Camera magazineScreenShotCamera;
    [SerializeField]
    private RawImage ScreenShotBg;

    

    [Header("Buttons")]
    [SerializeField]
    private GameObject restoreButton;

    /*暂时使用材质传值调整大小*/
    [SerializeField]
    private Material blockTexture;


    AppViews lastActiveView;
    static AppViews currentView;

    //camera
    Camera mainCamera;
    private ModelsManager modelsManager;

    //临时保存的数据
    DesignData tmpDesignData;
    /// <summary>
    /// Texture scale saved with the design snapshot; it stays 0 until the first snapshot and is
    /// reapplied by KeepDesignChanges(false).
    /// </summary>
    float tmpScaleValue;

    /// <summary>
    /// Raised by LoadAppView around each SwitchToView call, BeforeViewUnload first and
    /// AfterViewLoad once the new view is open.
    /// </summary>
    public event Action BeforeViewUnload;
    public event Action AfterViewLoad;

    public static string CurView
    {
        get { return m_curView; }
        set { m_curView = value; }
    }

    /// <summary>
    /// Static, so the open view name is shared by every SceneController and kept across scene
    /// loads; LoadAppView, SwitchToView, SetActiveMainView and SetCurrentView all write it.
    /// </summary>
    static string m_curView;

    string m_lastActiveView;

    public string LastActiveView
    {
        get { return m_lastActiveView; }
        set { m_lastActiveView = value; }
    }

    #endregion

    #region PROPERTIES
    private Texture iconImageTexture;
    public Texture IconImageTexture
    {
        get
        {
            return iconImageTexture;
        }

        set
        {
            iconImageTexture = value;
        }
    }

    public AppViews eLastActiveView
    {
        get
        {
            return lastActiveView;
        }
    }

    public static AppViews CurrentView
    {
        get
        {
            return currentView;
        }
    }

    public RawImage BackgroundImage
    {
        get
        {
            return backgroundImage;
        }
    }

    public ModelsManager ModelsManager
    {
        get
        {
            return modelsManager;
        }
    }
    /// <summary>
    /// 放大后面料的截屏相机
    /// </summary>
    public Camera MagazineScreenShotCamera
    {
        get
        {
            return magazineScreenShotCamera;
        }
    }

    #endregion

    #region UNITY_CYCLE

    /// <summary>
    /// Resolves the main camera and the ModelsManager before any Start runs; a missing
    /// ModelsManager throws here, so the rest of the class uses modelsManager without null checks.
    /// </summary>
    void Awake()
    {
        mainCamera = Camera.main;
        modelsManager = FindObjectOfType<ModelsManager>();
        if (!modelsManager)
        {
            throw new UnityException("Scene Controller could not be found, ensure that it exists in the MainView scene.");
        }

        tmpDesignData = new DesignData();
    }

    // Use this for initialization
    void Start()
    {
        // Handlers are registered before the category request starts, so the InitView notice that
        // Get2DCategory posts on success is already heard and opens the style view.
        ObserverNotificationCenter.Instance.AddObserver(this, "ActiveMainCanvas", ActiveMainCanvas);
        ObserverNotificationCenter.Instance.AddObserver(this, "ChangeFab", ChangeFab);
        ObserverNotificationCenter.Instance.AddObserver(this, "ChangeSizeForFinger", ChangeSizeForFinger);
        ObserverNotificationCenter.Instance.AddObserver(this, "Show2DModel", Show2DModel);
        ObserverNotificationCenter.Instance.AddObserver(this, "ChangeSize", ChangeSize);
        ObserverNotificationCenter.Instance.AddObserver(this, "OnLoadPersonalCenter", OnOpenVipCenter);
        ObserverNotificationCenter.Instance.AddObserver(this, "InitView", InitView);
        ObserverNotificationCenter.Instance.AddObserver(this, "ChangeDirection", ChangeDirection);
        LoadMainView();
        StartCoroutine(Get2DCategory());
    }

    void OnDestroy()
    {
        // Unregisters the same eight names that Start added.
        ObserverNotificationCenter.Instance.RemoveObserver(this, "ActiveMainCanvas");
        ObserverNotificationCenter.Instance.RemoveObserver(this, "Show2DModel");
        ObserverNotificationCenter.Instance.RemoveObserver(this, "ChangeFab");
        ObserverNotificationCenter.Instance.RemoveObserver(this, "ChangeSize");
        ObserverNotificationCenter.Instance.RemoveObserver(this, "OnLoadPersonalCenter");
        ObserverNotificationCenter.Instance.RemoveObserver(this, "InitView");
        ObserverNotificationCenter.Instance.RemoveObserver(this, "ChangeDirection");
        ObserverNotificationCenter.Instance.RemoveObserver(this, "ChangeSizeForFinger");
    }

    /// <summary>
    /// The payload must carry a bool at index 0; any other type makes the cast throw.
    /// </summary>
    void ActiveMainCanvas(object[] obj)
    {
        bool enable = (bool)obj[0];
        SetActiveMainView(enable);
    }

    /// <summary>
    /// Showing closes whatever m_curView names, opens the fabric canvas in its place and makes it
    /// current; hiding only closes the fabric canvas and leaves m_curView as it was.
    /// </summary>
    void SetActiveMainView(bool active)
    {
        mainViewCanvas.gameObject.SetActive(active);
        if (active)
        {
            UIManager.Instance.CloseUI(m_curView);
            UIManager.Instance.OpenUI(GlobalConstant.UIName.FabricCanvas);
            m_curView = GlobalConstant.UIName.FabricCanvas;
            modelsManager.SetActiveModel(true);
        }
        else
        {
            UIManager.Instance.CloseUI(GlobalConstant.UIName.FabricCanvas);
        }
    }


    /// <summary>
    /// Escape is handled only while the main view is current: the press returns to the style view,
    /// and holding Menu in the same frame also quits the app.
    /// </summary>
    void Update()
    {
        if (m_curView == GlobalConstant.UIName.MainViewCanvas && Input.GetKeyDown(KeyCode.Escape))
        {
            if (Input.GetKey(KeyCode.Home))
            {

            }

            if (Input.GetKey(KeyCode.Escape))
            {
                OnLoadStyleView();
            }

            if (Input.GetKey(KeyCode.Menu))
            {
                Application.Quit();
            }
        }
    }



    #endregion

    #region VIEW_MANAGEMENT

    /// <summary>
    /// Reached through the InitView notice; opens the style view and hides the restore button.
    /// </summary>
    void InitView()
    {
        LoadAppView(GlobalConstant.UIName.StyleViewCanvas);
        SetRestoreButtonActive(false);
    }

    /// <summary>
    /// Wraps SwitchToView with the two view events and is used by the view-opening handlers below.
    /// </summary>
    public void LoadAppView(string viewUIName)
    {
        if (BeforeViewUnload != null)
        {
            BeforeViewUnload();
        }

        SwitchToView(viewUIName);

        if (AfterViewLoad != null)
        {
            AfterViewLoad();
        }
        // The closing view still hears AfterViewLoad and names itself; the main view has no
        // controller to follow it.
        if (viewUIName == GlobalConstant.UIName.MainViewCanvas)
        {
            m_curView = viewUIName;
        }
    }

    /// <summary>
    /// Closes the current view unless it is the main view, hiding the magazine canvas with it. The
    /// magazine canvas is toggled directly rather than through UIManager. Any other non-empty name
    /// is opened through UIManager and becomes current, while the main view only turns its canvas
    /// on and leaves m_curView alone. Example: with the details canvas current and the magazine
    /// canvas requested, details closes, the magazine canvas hides and shows again, and m_curView
    /// becomes the magazine name.
    /// </summary>
    public void SwitchToView(string viewUIName)
    {
        if (!string.IsNullOrEmpty(m_curView) && m_curView != GlobalConstant.UIName.MainViewCanvas)
        {
            UIManager.Instance.CloseUI(m_curView);
            magazineViewCanvas.gameObject.SetActive(false);
        }

        if (!string.IsNullOrEmpty(viewUIName) && viewUIName == GlobalConstant.UIName.MagazineViewCanvas)
        {
            magazineViewCanvas.gameObject.SetActive(true);
            m_curView = GlobalConstant.UIName.MagazineViewCanvas;
        }
        else if (!string.IsNullOrEmpty(viewUIName) && viewUIName != GlobalConstant.UIName.MainViewCanvas)
        {
            m_curView = viewUIName;
            UIManager.Instance.OpenUI(viewUIName);
        }
        else if (viewUIName == GlobalConstant.UIName.MainViewCanvas)
        {
            mainViewCanvas.gameObject.SetActive(true);
        }
    }

    #endregion

    //SCREENSHOT
    #region SCREENSHOT

    public void SetLastActiveView(string aViewUIname)
    {
        m_lastActiveView = aViewUIname;
    }
    public void SetCurrentView(string aViewUIname)
    {
        m_curView = aViewUIname;
    }

    /// <summary>
    /// Pass true to snapshot the current design and texture scale, false to load the last snapshot
    /// back, reapplying the saved tiling as a separate step after the design loads.
    /// </summary>
    public void KeepDesignChanges(bool keep)
    {
        if (keep)
        {
            //保存当前的设计方案
            tmpDesignData = modelsManager.GetCurrentDesign();
            tmpScaleValue = modelsManager.GetCurrentModelScale();
        }
        else
        {
            modelsManager.LoadDesign(tmpDesignData);

            //恢复材质的缩放大小
            modelsManager.ChangeTextureTiling(tmpScaleValue);
        }
    }

    /// <summary>
    /// Does nothing when no background RawImage is assigned.
    /// </summary>
    public void ChangeBackgroundImage(Texture aBgImage)
    {
        if (BackgroundImage != null)
        {
            BackgroundImage.texture = aBgImage;
        }
    }

    /// <summary>
    /// Skips the capture when no screenshot camera is assigned.
    /// </summary>
    private void TakeScreenShot(string path, string filename, bool keepBg)
    {
        if (screenShotCamera != null)
        {
            ScreenShot.TakeScreenShot(path, filename, screenShotCamera);
        }
    }

    /// <summary>
    /// Sized variant used by SaveDesign for the 500 by 1024 preview.
    /// </summary>
    private void TakeScreenShot(string path, string filename, int width, int height, bool keepBg)
    {
        ScreenShot.TakeScreenShot(path, filename, width, height, screenShotCamera);
    }

    /// <summary>
    /// Switches between a narrow 25 degree view lifted to y = 35 and a 60 degree view at the
    /// origin.
    /// </summary>
    private void ZoomScreenShotCamera(bool zoom)
    {
        if (zoom)
        {
            screenShotCamera.fieldOfView = 25f;
            screenShotCamera.transform.position = new Vector3(0f, 35f, 0f);
        }
        else
        {
            screenShotCamera.fieldOfView = 60f;
            screenShotCamera.transform.position = Vector3.zero;
        }
    }

    public void SaveImageLoadView(RawImage imagePrev, string afilename, string path, string aView)
    {
        StartCoroutine(SaveTextureToUserFolder(imagePrev, afilename, path, aView));
    }

    /// <summary>
    /// Saves only when the preview image is active, and its texture must be a Texture2D or the cast
    /// throws. The PNG bytes are taken before waiting for the end of the frame. They are then
    /// written to path/afilename.png, e.g. path "shots" and name "look1" give "shots/look1.png",
    /// and the folder is created if needed. A failed write is only logged, and the target view
    /// loads whether or not anything was saved.
    /// </summary>
    private IEnumerator SaveTextureToUserFolder(RawImage input, string afilename, string path, string aView)
    {
        if (input.gameObject.activeSelf)
        {
            Texture2D screenShot = (Texture2D)input.texture;
            screenShot.name = afilename;
            byte[] bytes = screenShot.EncodeToPNG();
            yield return new WaitForEndOfFrame();
            string filename = Path.Combine(path, afilename + ".png");
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                File.WriteAllBytes(filename, bytes);
                ResourcesHelper.AddUserTexture(path, screenShot);
            }
            catch (Exception e)
            {
                Debug.LogError("IEnumerator SaveImage: " + e.ToString());
            }
        }
        LoadAppView(aView);
    }

    /// <summary>
    /// Captures through the magazine camera into the "magazine" folder and hands the path
    /// ScreenShot reports to the album helper. It then asks Unity to unload unreferenced assets.
    /// </summary>
    public void SaveMagazine()
    {
        if (screenShotCamera != null)
        {
            ScreenShot.TakeScreenShot("magazine", ScreenShot.ScreenShotName(), magazineScreenShotCamera);
            USavePicToAlbum.SavePictureToAlbum(ScreenShot.Path);
            Resources.UnloadUnusedAssets();
        }
    }


    #endregion

    //TOP BAR
    #region TOP_BAR

    public void OnLoadFabricView()
    {
        // LoadAppView opens the fabric canvas, and SetActiveMainView then closes and reopens it
        // while showing the main canvas, so the fabric canvas ends as the current view.
        LoadAppView(GlobalConstant.UIName.FabricCanvas);
        SetActiveMainView(true);
        SetRestoreButtonActive(true);
    }

    //BOTTOM BAR
    #region BOTTOM_BAR

    public void OnLoadDetailsView()
    {
        // Category 16 goes to the underwear view. For any other category the main view is shown
        // first, so LoadAppView then closes the fabric canvas it opened and puts the details
        // canvas in its place.
        if (AppLocalData.currCategoryId == 16)
        {
            OnLoadUnderwearDetails();
        }
        else
        {
            SetActiveMainView(true);
            LoadAppView(GlobalConstant.UIName.DetailsCanvas);
            SetRestoreButtonActive(true);
        }
    }

    /// <summary>
    /// Clears the current design before leaving; hiding the main view last also closes the fabric
    /// canvas.
    /// </summary>
    public void OnLoadStyleView()
    {
        modelsManager.ClearCurrDesign();
        AppLocalData.isBackFromMainView = true;
        LoadAppView(GlobalConstant.UIName.StyleViewCanvas);
        SetActiveMainView(false);
    }


    /// <summary>
    /// Records the main view as the place to return to before opening the personal center.
    /// </summary>
    public void OnLoadPersonalCenter()
    {
        SetLastActiveView(GlobalConstant.UIName.MainViewCanvas);
        LoadAppView(GlobalConstant.UIName.PersonalCenterViewCanvas);
    }

    /// <summary>
    /// Same as OnLoadPersonalCenter, then finds the opened canvas and opens its member section if
    /// it carries a PersonalCenterController; reached through the OnLoadPersonalCenter notice.
    /// </summary>
    public void OnOpenVipCenter()
    {
        SetLastActiveView(GlobalConstant.UIName.MainViewCanvas);
        LoadAppView(GlobalConstant.UIName.PersonalCenterViewCanvas);
        GameObject perCenterObj = UIManager.Instance.GetUI(GlobalConstant.UIName.PersonalCenterViewCanvas);
        if (perCenterObj != null)
        {
            PersonalCenterController perCenter = perCenterObj.GetComponent<PersonalCenterController>();
            if (perCenter != null)
            {
                perCenter.OpenMemberCenterCanvas();
            }
        }
    }

    /// <summary>
    /// Saves with a new preview and hides the restore button, since the shown state now matches the
    /// saved one.
    /// </summary>
    public void OnSaveDesign()
    {
        SaveDesign();
        SetRestoreButtonActive(false);

        UIManager.Instance.OpenTipsUI("保存成功", null);
    }

    /// <summary>
    /// 保存前的状态
    /// </summary>

    public void OnRestoreDesign()
    {
        // Reloads the stored design for the current id and takes a new snapshot, so a later
        // KeepDesignChanges(false) returns to this saved state.
        modelsManager.LoadDesign(AppLocalData.currDesignId);

        tmpDesignData = modelsManager.GetCurrentDesign();
        tmpScaleValue = modelsManager.GetCurrentModelScale();
        SetRestoreButtonActive(false);
    }
   
    /// <summary>
    /// 显示尺寸面料
    /// </summary>
    public void OnLoadMagazineView()
    {
        // A fabric must be chosen; its preview address, stored as curTempFab by ChangeFab, is sent
        // to the server as the image to compose.
        if(Player.Instance.curFab == null)
        {
            UIManager.Instance.OpenTipsUI("请选择面料");
            return;
        }
        StartCoroutine(Compose2DModel(Player.Instance.curTempFab));
    }

    public void OnLoadUnderwearDetails()
    {
        // Mirrors the details path: main view first, then the underwear canvas replaces the fabric
        // canvas.
        SetActiveMainView(true);
        LoadAppView(GlobalConstant.UIName.UnderwearViewCanvas);
        SetRestoreButtonActive(true);
    }

    public void ResetCameraZoom()
    {
        mainCamera.fieldOfView = 70f;
    }

    public void ChangeLight(float value)
    {
        mainLight.intensity = value;
    }

    private void SetRestoreButtonActive(bool active)
    {
        restoreButton.SetActive(active);
    }

    public void OnQuit()
    {
        Application.Quit();
    }

    private void SaveDesign()
    {
        // The model goes back to its reset position before the capture. An existing design keeps
        // its preview name, so resaving reuses it, while a new one gets a fresh name from
        // ScreenShot. The 500 by 1024 capture is read back from ScreenShot.LastScreenShot, named,
        // applied and registered under the design preview folder before ModelsManager stores the
        // design under that name.
        modelsManager.ResetModelPosition();
        string previewName = AppLocalData.designData.ContainsKey(AppLocalData.currDesignId) ? AppLocalData.designData[AppLocalData.currDesignId].previewName : ScreenShot.ScreenShotName();
        TakeScreenShot("designSreenShot", previewName, 500, 1024, false);
        Texture2D previewTexture = ScreenShot.LastScreenShot;
        previewTexture.name = previewName;
        previewTexture.Apply();
        ResourcesHelper.AddUserTexture(AppLocalData.designPreviewSavePath, previewTexture);
        modelsManager.SaveDesign(previewName);
    }

    /// <summary>
    /// Loads the design for the current id and snapshots it as the restore point for
    /// KeepDesignChanges.
    /// </summary>
    public void LoadMainView()
    {
        modelsManager.LoadDesign(AppLocalData.currDesignId);
        tmpDesignData = modelsManager.GetCurrentDesign();
        tmpScaleValue = modelsManager.GetCurrentModelScale();
    }

    /// <summary>
    /// Reloads the design, then builds the 2D template textures in loadMainTex.
    /// </summary>
    void Show2DModel()
    {
        LoadMainView();
        StartCoroutine(loadMainTex());
    }

    void ChangeFab(object[] obj)
    {
        // The 2D part belongs to an open template only.
        if (Player.Instance.cur2DModel == null)
        {
            return;
        }
        // Payload: the fabric Texture2D at index 0 and MyFabric at 1. The vertical tiling corrects
        // for the pixel shapes of both images, e.g. a fabric 512 wide and 256 high on a 1000 by
        // 2000 template gives y = (1/256) × 2000 × 512 / 1000 = 4, with x at 1.
        Texture2D fabTexture = obj[0] as Texture2D;
        clothRawImage.material.SetTexture("_FabTex", fabTexture);
        clothRawImage.material.SetTextureScale("_FabTex", new Vector2(1, (1f / fabTexture.height) * Player.Instance.cur2DModel.height * fabTexture.width / Player.Instance.cur2DModel.width));
        // The choice is stored on Player, where the size handlers and Compose2DModel read it.
        Player.Instance.curFab = fabTexture;
        Player.Instance.curFabricData = obj[1] as MyFabric;
        Player.Instance.curTempFab = Player.Instance.curFabricData.preview;
    }


    /// <summary>
    /// The float at index 0 sets horizontal tiling, and the vertical tiling uses the fabric's
    /// stated size rather than its pixels. E.g. value 2 on a 1000 by 2000 template with a fabric
    /// 100 wide and 50 high gives y = 2 × 2000 / 50 × 100 / 1000 = 8. The value is then broadcast
    /// as ChangeDistance.
    /// </summary>
    void ChangeSize(object[] obj)
    {
        float value = (float)obj[0];

        clothRawImage.material.SetTextureScale("_FabTex", new Vector2(value, value * Player.Instance.cur2DModel.height / Player.Instance.curFabricData.sizeHeight * Player.Instance.curFabricData.sizeWidth / Player.Instance.cur2DModel.width));
        ObserverNotificationCenter.Instance.PostNotify("ChangeDistance", value);
    }


    /// <summary>
    /// Same tiling as ChangeSize, without the ChangeDistance broadcast.
    /// </summary>
    void ChangeSizeForFinger(object[] obj)
    {
        float value = (float)obj[0];

        clothRawImage.material.SetTextureScale("_FabTex", new Vector2(value, value * Player.Instance.cur2DModel.height / Player.Instance.curFabricData.sizeHeight * Player.Instance.curFabricData.sizeWidth / Player.Instance.cur2DModel.width));
    }

    /// <summary>
    /// Adds the two floats to the current fabric offset, so repeated moves accumulate.
    /// </summary>
    void ChangeDirection(object[] obj)
    {
        float xvalue = (float)obj[0];
        float yvalue = (float)obj[1];
        Vector2 value = clothRawImage.material.GetTextureOffset("_FabTex");
        clothRawImage.material.SetTextureOffset("_FabTex", value + new Vector2(xvalue, yvalue));
    }
    /// <summary>
    /// Hides the cloth image while two downloads run. The template thumbnail comes first and is
    /// kept as Player.cur2DModel, because ChangeFab, the size handlers and Compose2DModel divide by
    /// its size; the clothing image follows. A copy of blockTexture is made so edits leave the
    /// material asset alone, and the same copy goes to clothRawImage, Player and magazineRawImage,
    /// so fabric changes show in both images.
    /// </summary>
    private IEnumerator loadMainTex()
    {
        UIManager.Instance.OpenUI(GlobalConstant.UIName.WaitCanvas);
        clothRawImage.gameObject.SetActive(false);
        WWW www1 = new WWW(Player.Instance.curTemplateData.thumbnail);
        yield return www1;
        Player.Instance.cur2DModel = www1.texture;
        WWW www = new WWW(Player.Instance.curTemplateData.clotheImage);
        yield return www;
        var mat = Instantiate(blockTexture);
        clothRawImage.material = mat;
        Player.Instance.curMaterial = mat;
        clothRawImage.material.SetTexture("_BGTex", Player.Instance.cur2DModel);

        clothRawImage.material.SetTexture("_MainTex", www.texture);
        clothRawImage.gameObject.SetActive(true);
       
        Debug.LogError(Screen.width);
        // Both sizes start from the screen height scaled to a 1080 wide layout, e.g. a 1080 by
        // 1920 screen gives 1920. The cloth image gets 900 and 1920 − 700 = 1220, the magazine
        // image 1080 and 1920.
        Player.Instance.ChangeIamgeSize(www.texture, clothRawImage, 900, ((1080f) * Screen.height / Screen.width - 700));
        Player.Instance.ChangeIamgeSize(www.texture, magazineRawImage, 1080, ((1080f) * Screen.height / Screen.width));
        magazineRawImage.material = mat;
        // The main view is shown only after both textures are set, and the wait canvas closes
        // last.
        SetActiveMainView(true);
        UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
    }

    #endregion

    #endregion

    /// <summary>
    /// Shows content as a tip, then invokes UIManager's myCallBack.
    /// </summary>
    public void PayResult(string content)
    {
        Debug.LogError(content);
        UIManager.Instance.OpenTipsUI(content, null);
        UIManager.Instance.myCallBack();
    }

    public void PayDebug(string content)
    {
        Debug.LogError(content);
    }

    /// <summary>
    /// Uploads the bytes as a form field named file while the wait canvas is open. On status 0 the
    /// returned result goes to Compose2DModel as the image address. Network, HTTP, non-200 and
    /// non-zero status replies only close the wait canvas.
    /// </summary>
    private IEnumerator LoadFileToServer(byte[] fileBytes)
    {
        WWWForm formData = new WWWForm();
        formData.AddBinaryData("file", fileBytes);
        Debug.LogError(fileBytes);
        UIManager.Instance.OpenUI(GlobalConstant.UIName.WaitCanvas);
        UnityWebRequest webRequest = UnityWebRequest.Post(GlobalConstant.URL.fileUploadUrl, formData);
        yield return webRequest.SendWebRequest();
        if (webRequest.isNetworkError || webRequest.isHttpError)
        {
            Debug.Log(webRequest.error);
            UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
        }
        else
        {
            if (webRequest.responseCode == 200)
            {
                string jsonResult = webRequest.downloadHandler.text;
                ServerUniqueData serverData = new ServerUniqueData();
                JsonUtility.FromJsonOverwrite(jsonResult, serverData);
                if (serverData.status == 0)
                {
                    StartCoroutine(Compose2DModel(serverData.result));
                }
                else
                {
                    Debug.Log("status error: " + serverData.msg);
                    UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
                }
            }
            else
            {
                UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
            }


        }
    }

    /// <summary>
    /// Converts the on-screen placement to the server's terms. The ratio undoes the tiling: scale x
    /// 2 on a 1000 pixel wide template with a fabric 100 wide gives (1/2) × 1000 / 100 = 5. rotateX
    /// is the offset x as is. rotateY negates the offset and subtracts the vertical tiling, e.g.
    /// offset y 0.25 and scale y 8 give −8.25. Numbers are formatted with the current culture.
    /// </summary>
    private IEnumerator Compose2DModel(string url)
    {
        WWWForm formData = new WWWForm();
        string ratio = ((1 / clothRawImage.material.GetTextureScale("_FabTex").x) * Player.Instance.cur2DModel.width / Player.Instance.curFabricData.sizeWidth).ToString();
        formData.AddField("templateId", Player.Instance.curTemplateData.id);
        formData.AddField("ratio", ratio);
        formData.AddField("imageUrl", url);
        Vector2 rotate = clothRawImage.material.GetTextureOffset("_FabTex");
        Debug.LogError("ratio" + ratio);
        string rotateX = string.Format("{0}",rotate.x);
        
        string rotateY = string.Format("{0}", -1 * rotate.y - clothRawImage.material.GetTextureScale("_FabTex").y);
        Debug.LogError("rotateX" + rotateX);
        Debug.LogError("rotateY" + rotateY);
        formData.AddField("rotateX", rotateX);
        formData.AddField("rotateY", rotateY);

        UIManager.Instance.OpenUI(GlobalConstant.UIName.WaitCanvas);
        UnityWebRequest webRequest = UnityWebRequest.Post(GlobalConstant.URL.Compose2D, formData);
        yield return webRequest.SendWebRequest();
        // The wait canvas closes as soon as the reply arrives. Status 0 passes the result address
        // to LoadTexture, and status −95 closes all UI and loads the login scene. Other statuses
        // show nothing.
        UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
        if (webRequest.isNetworkError || webRequest.isHttpError)
        {
            UIManager.Instance.OpenTipsUI(webRequest.error,null);
        }
        else
        {
            if (webRequest.responseCode == 200)
            {
                string jsonResult = webRequest.downloadHandler.text;
                Debug.Log(jsonResult);
                ServerUniqueData serverData = new ServerUniqueData();
                JsonUtility.FromJsonOverwrite(jsonResult, serverData);

                if (serverData.status == 0)
                {
                    StartCoroutine(LoadTexture(serverData.result));

                }
                else if (serverData.status == -95)
                {
                    UIManager.Instance.CloseAllUI();
                    SceneManager.LoadScene("login");
                }
            }
        }
    }
    /// <summary>
    /// Downloads the composed picture; an error closes the wait canvas and shows the error text. On
    /// Android the bytes go to the camera folder on the sd card as a .jpg named by a 14 digit local
    /// timestamp and are then passed to the media scanner. Elsewhere they go to a magazine folder
    /// under persistentDataPath as .png and are passed to the album helper. A missing folder is
    /// created first.
    /// </summary>
    private IEnumerator LoadTexture(string url)
    {
        WWW www = new WWW(url);
        UIManager.Instance.OpenUI(GlobalConstant.UIName.WaitCanvas);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
            UIManager.Instance.OpenTipsUI(www.error, null);
            yield break;
        }
        var bytes = www.bytes;
        // Holds the Android path for ScanFile, which takes an array.
        string[] pathArr = new string[1];//save sdcard info
        string dateInfo = DateTime.Now.ToString("yyyyMMddHHmmss");
        string path;
        if ((Application.platform == RuntimePlatform.Android))
        {
            path = "/sdcard/DCIM/Camera/" + dateInfo + ".jpg";
            pathArr[0] = path;
        }
        else
        {
            path = string.Format("{0}/{1}/{2}.png", Application.persistentDataPath, "magazine",dateInfo);
        }
        

        if (!Directory.Exists(Path.GetDirectoryName(path)))
        {
            Debug.Log("Path not found. Has been created");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
        }
        if (string.IsNullOrEmpty(path))
        {
            Debug.LogError("Path invalid");
        }
        File.WriteAllBytes(path, bytes);
        if (Application.platform != RuntimePlatform.Android)
        {
            USavePicToAlbum.SavePictureToAlbum(path);
        }
        UIManager.Instance.OpenTipsUI("已保存至相册", null);
        if ((Application.platform == RuntimePlatform.Android))
        {
            ScanFile(pathArr);
        }
        UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
    }

    /// <summary>
    /// scan some file to media activity
    /// </summary>
    /// <param name="path"></param>
    static void ScanFile(string[] path)
    {
        // Gets the running activity from UnityPlayer and calls MediaScannerConnection.scanFile
        // with the paths and no mime types or callback, so the gallery indexes the new file; the
        // using blocks release the Java object references.
        using (AndroidJavaClass PlayerActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject playerActivity = PlayerActivity.GetStatic<AndroidJavaObject>("currentActivity");
            using (AndroidJavaObject Conn = new AndroidJavaObject("android.media.MediaScannerConnection", playerActivity, null))
            {
                Conn.CallStatic("scanFile", playerActivity, path, null, null);
            }
        }
    }

    /// <summary>
    /// Fetches config entry 14, whose json1 field holds a second JSON text with the category list.
    /// Each category is added under its id unless that id is already present, so the first entry
    /// wins and a repeat run adds nothing new. Only success posts InitView, which opens the style
    /// view; a network or HTTP failure shows a tip instead.
    /// </summary>
    IEnumerator Get2DCategory()
    {
        WWWForm formData = new WWWForm();
        formData.AddField("id", 14);
        UnityWebRequest webRequest = UnityWebRequest.Post(GlobalConstant.URL.ConfigValue, formData);
        yield return webRequest.SendWebRequest();
        if (webRequest.isNetworkError || webRequest.isHttpError)
        {
            UIManager.Instance.OpenTipsUI("网络断开连接", null);
        }
        else
        {
            if (webRequest.responseCode == 200)
            {
                string jsonResult = webRequest.downloadHandler.text;
                Debug.LogError(jsonResult);
                PDMenuConfigData serverData = new PDMenuConfigData();
                JsonUtility.FromJsonOverwrite(jsonResult, serverData);

                if (serverData.status == 0)
                {
                    CategoryList categoryList = new CategoryList();
                    JsonUtility.FromJsonOverwrite(serverData.result.json1, categoryList);
                    Debug.LogError(categoryList.category.Count);
                    for (int i = 0; i < categoryList.category.Count; i++)
                    {
                        if (!AppLocalData.category2DData.ContainsKey(categoryList.category[i].id))
                        {
                            AppLocalData.category2DData.Add(categoryList.category[i].id, categoryList.category[i]);
                        }
                    }

                    ObserverNotificationCenter.Instance.PostNotify("InitView");
                }
            }
        }
    }


}
