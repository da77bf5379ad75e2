/*
 * Holds the app's shared state in static fields and fills most of it when the component wakes.
 * JSON lists are read from StreamingAssets or persistentDataPath and copied into dictionaries
 * keyed by id. When the persisted copies of the material menu and default texture lists yield
 * nothing, they are seeded from the bundled files. Awake must run before Start, because
 * LoadInitData walks fmlMaterialData and uses the save paths that Awake sets. Each Save method
 * rebuilds its JSON holder from the matching dictionary and writes it to persistentDataPath, so
 * dictionary edits persist only after a Save call. The user profile and settings go through
 * PlayerPrefs instead.
 */
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Networking;
using UnityEngine.UI;
using NetworkData;


//服务端保存类
public class AppLocalData : MonoBehaviour
{
    /// <summary>
    /// Ids of the current selection, shared through statics; this class only declares them.
    /// </summary>
    public static int currCategoryId;
    public static int currClothItemId;
    public static int currModelId;
    public static int currDesignId;

    /// <summary>
    /// Folder paths under persistentDataPath, set in Awake; they stay null until Awake has run, so
    /// static callers must not use them earlier.
    /// </summary>
    public static string userTextureSavePath;
    public static string userBackgroundSavePath;
    public static string designPreviewSavePath;
    public static string userIconImageSavePath;
    public static string neiyiImageSavePath;
    /// <summary>
    /// Created fresh in Awake; LoadUserAppSettings and LoadPersonalInformationData later fill
    /// userInfoData from PlayerPrefs.
    /// </summary>
    public static PersonalInfoData userInfoData;
    public static AppSettingData appSettingData;

    /// <summary>
    /// Set by LoadUserAppSettings, which falls back to "cn" and "default" when the PlayerPrefs key
    /// is absent, and written back by SaveSettings.
    /// </summary>
    public static string currLanguage;
    public static string currBackground;

    /// <summary>
    /// The same file names are used in both folders: reads pick StreamingAssets or
    /// persistentDataPath, but WriteJsonFile always writes under persistentDataPath.
    /// </summary>
    static string dTexturesDataFileName = "defaultTextures.json";
    static string categoryDataFileName = "categories.json";
    static string clothItemsDataFileName = "clothItems.json";
    static string designsDataFileName = "designs.json";
    static string fmlDataFileName = "materialFml.json";
    static string modelsDataFileName = "models.json";

    /// <summary>
    /// Holder objects that JsonUtility.FromJsonOverwrite fills in place; the Save methods reuse
    /// these same instances, clearing and refilling their lists before writing.
    /// </summary>
    static CategoryList jsonCategoryData = new CategoryList();
    static ElementList jsonClothItems = new ElementList();
    static DesignList jsonDesigns = new DesignList();

    /// <summary>
    /// Two separate holders keep the bundled default menu apart from the user's persisted menu,
    /// because both are read from files named materialFml.json.
    /// </summary>
    static MaterialFmlList jsonfmlMaterial = new MaterialFmlList();
    static MaterialFmlList jsonfmlDefaultMaterial = new MaterialFmlList();
    static DefaultTexturesList jsonDefaulTextures = new DefaultTexturesList();
    static ModelList jsonModelData = new ModelList();

    /// <summary>
    /// Id-keyed views of the loaded lists. Each Load method clears its dictionary first, and
    /// Dictionary.Add throws ArgumentException if a file lists the same key twice.
    /// </summary>
    public static IDictionary<int, CategoryData> categoryData = new Dictionary<int, CategoryData>();
    public static IDictionary<int, ElementData> clothItemsData = new Dictionary<int, ElementData>();
    public static IDictionary<int, DesignData> designData = new Dictionary<int, DesignData>();
    public static IDictionary<int, MaterialFmlData> fmlMaterialData = new Dictionary<int, MaterialFmlData>();
    public static IDictionary<int, MaterialFmlData> fmlDefaultMaterialData = new Dictionary<int, MaterialFmlData>();
    /// <summary>
    /// Keyed by textureName rather than by a numeric id.
    /// </summary>
    public static IDictionary<string, DefaultTexturesData> defaultTextureData = new Dictionary<string, DefaultTexturesData>();
    public static IDictionary<int, ModelData> modelsData = new Dictionary<int, ModelData>();
    public static readonly string modelsClothItemInternalName = "ClothItem";
    public static readonly string modelMagazineImgName = "modelMagazineImgName";
    /// <summary>
    /// Filled only by Get2DCategory, which skips ids that are already present, so this dictionary
    /// accumulates across calls instead of being cleared.
    /// </summary>
    public static IDictionary<int, CategoryData> category2DData = new Dictionary<int, CategoryData>();

    //数据服务器表示
    public static readonly string ReducePicture= "?x-oss-process=image/resize,l_450";

    /// <summary>
    /// Prefix that every endpoint in GlobalConstant.URL is concatenated onto.
    /// </summary>
    public static readonly string RealServerName = "https://www.server.example";

    private static IChannel channel;


    /// <summary>
    /// Creates an AndroidPay instance on first access and returns that same object on every later
    /// access.
    /// </summary>
    public static IChannel Channel {
        get{
            if (channel == null)
            {
                channel = new AndroidPay();
            }
            return channel;
        }
    }

    public static bool isBackFromMainView = false;

    /// <summary>
    /// Paths are set before any loader runs, because LoadInitData and the Save methods depend on
    /// them.
    /// </summary>
    void Awake()
    {

        userTextureSavePath = Path.Combine(Application.persistentDataPath, "textures");
        userBackgroundSavePath = Path.Combine(Application.persistentDataPath, "background");


        designPreviewSavePath = Path.Combine(Application.persistentDataPath, "designSreenShot");
        userIconImageSavePath = Path.Combine(Application.persistentDataPath, "user");
        neiyiImageSavePath = Path.Combine(Application.persistentDataPath, "neiyi");

        // Replaces any profile or settings objects a previous instance left in the statics.
        userInfoData = new PersonalInfoData();
        appSettingData = new AppSettingData();

        LoadCategoryData();
        LoadClothItemData();
        LoadDesignsData();

        // The order matters here: the bundled defaults and the persisted menu must both be loaded
        // before CreateDefaultFmlData decides whether to copy defaults into the empty user menu.
        LoadDefaultMaterialFmlData();
        LoadMaterialFmlData();
        // false reads the persisted copy; if that yields nothing, CreateDefaultFmlData falls back
        // to the bundled file.
        LoadDefaultTexturesData(false);
        CreateDefaultFmlData();

        LoadModelsData();
    }

    /// <summary>
    /// Seeds first-run data. When no persisted menu entries were read, it copies the bundled
    /// defaults and saves them, so materialFml.json exists under persistentDataPath from then on.
    /// The default texture list is handled the same way.
    /// </summary>
    void CreateDefaultFmlData()
    {
        if (fmlMaterialData.Count == 0)
        {

            // With no bundled defaults either, the empty list is still saved.
            if (fmlDefaultMaterialData.Count > 0)
                foreach (KeyValuePair<int, MaterialFmlData> entryfdm in fmlDefaultMaterialData)
                {
                    // Keyed by elementid, as in LoadDefaultMaterialFmlData; both dictionaries now
                    // hold the same MaterialFmlData objects, so an edit through one shows in the
                    // other.
                    fmlMaterialData.Add(entryfdm.Value.elementid, entryfdm.Value);
                }
            SaveMaterialFmlData();
        }

        //初始化默认数据
        if (defaultTextureData.Count == 0)
        {
            // true switches the read to the bundled file in StreamingAssets.
            LoadDefaultTexturesData(true);

            //将地下数据写入defautTextures.json
            SaveDTexturesData();
        }
    }

    /// <summary>
    /// Start runs after every Awake in the scene, so fmlMaterialData and the save paths are ready
    /// by now.
    /// </summary>
    void Start()
    {
        LoadInitData();
    }

    //场景文字翻译
    public static void TranslateScene()
    {
        // FindObjectsOfTypeAll also returns inactive objects, so hidden Text components are
        // translated as well.
        Text[] sceneText = Resources.FindObjectsOfTypeAll<Text>();
        LanguageHelper.Traslate(sceneText);
    }

    /// <summary>
    /// Registers the design preview folder, the folder of each active menu entry and the user icon
    /// folder with ResourcesHelper.
    /// </summary>
    public static void LoadInitData()
    {
        ResourcesHelper.LoadAllUserTexture(designPreviewSavePath);
        //加载所有的菜单贴图 textures
        foreach (KeyValuePair<int, MaterialFmlData> entry in fmlMaterialData)
        {
            // Inactive entries are skipped; for an active entry, fname "fml3" gives the folder
            // textures/fml3 under persistentDataPath.
            if (entry.Value.active)
                ResourcesHelper.LoadUserTexturesName(Path.Combine(userTextureSavePath, entry.Value.fname));
        }

        //肖像
        ResourcesHelper.LoadAllUserTexture(AppLocalData.userIconImageSavePath);
    }

    //读取json文件到holder，没有数据时返回false
    static bool ReadJsonFile(string filePath, object holder)
    {
        string dataAsJson = string.Empty;
        // On Android, StreamingAssets sits inside the packaged app where File APIs cannot reach
        // it, so the read goes through WWW and the loop blocks until it is done.
        if (Application.platform == RuntimePlatform.Android)
        {
            WWW www = new WWW(filePath.Contains("://") ? filePath : "file://" + filePath);
            while (!www.isDone) { }
            dataAsJson = www.text;
        }
        else if (File.Exists(filePath))
            dataAsJson = File.ReadAllText(filePath);
        // When no text was read, it returns false and leaves holder untouched, so the caller's
        // dictionary stays empty after its Clear.
        if (dataAsJson == string.Empty)
            return false;
        // Fills the existing holder rather than creating a new one; any field absent from the JSON
        // keeps its current value.
        JsonUtility.FromJsonOverwrite(dataAsJson, holder);
        return true;
    }

    //将holder写入persistentDataPath下的json文件
    static void WriteJsonFile(string fileName, object holder)
    {
        // Pretty-printed; the file is created if missing and otherwise overwritten whole.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, fileName), JsonUtility.ToJson(holder, true));
    }

    //加载分类数据
    public static void LoadCategoryData()
    {
        categoryData.Clear();
        // Categories come only from the bundled file, never from a persisted copy.
        if (ReadJsonFile(Path.Combine(Application.streamingAssetsPath, categoryDataFileName), jsonCategoryData))
        {
            foreach (CategoryData item in jsonCategoryData.category)
            {
                categoryData.Add(item.id, item);
            }
        }
    }

    //加载服装数据
    public static void LoadClothItemData()
    {
        clothItemsData.Clear();
        if (ReadJsonFile(Path.Combine(Application.streamingAssetsPath, clothItemsDataFileName), jsonClothItems))
        {
            foreach (ElementData item in jsonClothItems.clothElements)
            {
                clothItemsData.Add(item.elementid, item);
            }
        }
    }

    //加载默认菜单栏贴图列表
    void LoadDefaultTexturesData(bool loadDefaultFile)
    {
        defaultTextureData.Clear();
        // Choosing the folder lets the same loader serve both the first-run seed and later
        // launches.
        string defaultTexturesFilePath = loadDefaultFile
            ? Path.Combine(Application.streamingAssetsPath, dTexturesDataFileName)
            : Path.Combine(Application.persistentDataPath, dTexturesDataFileName);
        if (ReadJsonFile(defaultTexturesFilePath, jsonDefaulTextures))
        {
            for (var i = 0; i < jsonDefaulTextures.textures.Count; i++)
            {
                defaultTextureData.Add(jsonDefaulTextures.textures[i].textureName, jsonDefaulTextures.textures[i]);
            }
        }
    }

    //加载默认材料组合菜单栏
    void LoadDefaultMaterialFmlData()
    {
        // Bundled defaults, kept separately so that CreateDefaultFmlData can copy them when the
        // user menu is empty.
        fmlDefaultMaterialData.Clear();
        if (ReadJsonFile(Path.Combine(Application.streamingAssetsPath, fmlDataFileName), jsonfmlDefaultMaterial))
        {
            foreach (MaterialFmlData item in jsonfmlDefaultMaterial.materialFML)
            {
                fmlDefaultMaterialData.Add(item.elementid, item);
            }
        }
    }
    //加载菜单栏贴图
    void LoadMaterialFmlData()
    {
        fmlMaterialData.Clear();
        // The user's own menu; on a first run nothing is there yet and the dictionary stays empty.
        if (ReadJsonFile(Path.Combine(Application.persistentDataPath, fmlDataFileName), jsonfmlMaterial))
        {
            foreach (MaterialFmlData item in jsonfmlMaterial.materialFML)
            {
                fmlMaterialData.Add(item.elementid, item);
            }
        }
    }

    //加载设计数据
    void LoadDesignsData()
    {
        designData.Clear();
        // Designs exist only under persistentDataPath, written by SaveDesigns; there is no bundled
        // default.
        if (ReadJsonFile(Path.Combine(Application.persistentDataPath, designsDataFileName), jsonDesigns))
        {
            foreach (DesignData item in jsonDesigns.designs)
            {
                designData.Add(item.idDesign, item);
            }
        }
    }

    //转码
    byte[] ReadFile(string filePath)
    {
        // Reads the whole file into one array sized from the stream length; FileMode.Open throws
        // if the file does not exist.
        FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
        fs.Seek(0, SeekOrigin.Begin);

        byte[] bt = new byte[fs.Length];
        fs.Read(bt, 0, bt.Length);
        fs.Close();
        return bt;
    }

    //加载模型数据
    void LoadModelsData()
    {
        modelsData.Clear();
        // Models are keyed by ModelId, not by the separate id field.
        if (ReadJsonFile(Path.Combine(Application.streamingAssetsPath, modelsDataFileName), jsonModelData))
        {
            foreach (ModelData item in jsonModelData.models)
            {
                modelsData.Add(item.ModelId, item);
            }
        }
    }

    //保存设计数据
    public static void SaveDesigns()
    {
        // The list is rebuilt from designData, so entries removed from the dictionary also
        // disappear from the file.
        jsonDesigns.designs.Clear();
        foreach (KeyValuePair<int, DesignData> entry in designData)
        {
            jsonDesigns.designs.Add(entry.Value);
        }
        WriteJsonFile(designsDataFileName, jsonDesigns);
    }

    //添加材料菜单栏
    public static void AddFabricCat(string catName)
    {
        // The new id is the current count: with entries 0, 1 and 2 it gets 3 and fname "fml3". It
        // is only added in memory, so SaveMaterialFmlData must follow to persist it.
        MaterialFmlData aFmlData = new MaterialFmlData();
        aFmlData.title = catName;
        aFmlData.elementid = fmlMaterialData.Count;
        aFmlData.fname = "fml" + aFmlData.elementid;
        aFmlData.active = true;
        aFmlData.isDefault = false;

        fmlMaterialData.Add(aFmlData.elementid, aFmlData);
    }
    //保存材料菜单栏
    public static void SaveMaterialFmlData()
    {
        // Reuses jsonfmlMaterial, the holder LoadMaterialFmlData filled, after clearing its list.
        jsonfmlMaterial.materialFML.Clear();
        foreach (KeyValuePair<int, MaterialFmlData> entry in fmlMaterialData)
        {
            jsonfmlMaterial.materialFML.Add(entry.Value);
        }
        WriteJsonFile(fmlDataFileName, jsonfmlMaterial);
    }

    //保存默认菜单栏
    public static void SaveDTexturesData()
    {
        // Writes to persistentDataPath, the file that LoadDefaultTexturesData(false) reads on the
        // next launch.
        jsonDefaulTextures.textures.Clear();
        foreach (KeyValuePair<string, DefaultTexturesData> entry in defaultTextureData)
        {
            jsonDefaulTextures.textures.Add(entry.Value);
        }
        WriteJsonFile(dTexturesDataFileName, jsonDefaulTextures);
    }

    /// <summary>
    /// Coroutine that posts id 14 to the config endpoint, parses the reply envelope, then parses a
    /// category list out of result.json1 and merges it into category2DData before posting
    /// "InitView".
    /// </summary>
    IEnumerator Get2DCategory()
    {
        WWWForm formData = new WWWForm();
        formData.AddField("id", 14); //14 2d风格
        UnityWebRequest webRequest = UnityWebRequest.Post(GlobalConstant.URL.ConfigValue, formData);
        yield return webRequest.SendWebRequest();
        // On a network or HTTP failure it only shows a tip; category2DData is left unchanged and
        // InitView is not posted.
        if (webRequest.isNetworkError || webRequest.isHttpError)
        {
            UIManager.Instance.OpenTipsUI("网络断开连接");
        }
        else
        {
            // Other response codes and a non-zero status end the coroutine without notifying
            // anyone.
            if (webRequest.responseCode == 200)
            {
                string jsonText = webRequest.downloadHandler.text;
                Debug.LogError(jsonText);
                PDMenuConfigData jsonData = new PDMenuConfigData();
                JsonUtility.FromJsonOverwrite(jsonText, jsonData);
                if (jsonData.status == 0)
                {
                    CategoryList data = new CategoryList();
                    // json1 holds a second JSON document as a string, so it needs its own parse
                    // into a CategoryList.
                    JsonUtility.FromJsonOverwrite(jsonData.result.json1, data);


                    Debug.LogError(data.category.Count);
                    for (var i = 0; i < data.category.Count; i++)
                    {
                        // Existing ids keep their current entry, so repeat calls only add new
                        // categories.
                        if (!category2DData.ContainsKey(data.category[i].id))
                        {
                            category2DData.Add(data.category[i].id, data.category[i]); //添加模板分类
                        }
                    }

                    // Posted after the merge, so listeners see the new entries.
                    ObserverNotificationCenter.Instance.PostNotify("InitView");
                }
            }
        }
    }

    /// <summary>
    /// Hue is drawn from 0.5 to 1.0 when halfRange is set and from 0 to 1 otherwise; for example,
    /// hue 0.75 with s 0.5 and v 1 gives RGB (0.75, 0.5, 1).
    /// </summary>
    public static Color RandomColor(float s, float v, bool halfRange)
    {
        float randomHue = halfRange ? Random.Range(0.5f, 1.0f) : Random.Range(0f, 1f);
        return Color.HSVToRGB(randomHue, s, v);
    }


    public static void LoadUserAppSettings()
    {
        // The login flag is stored as an int; only 1 counts as logged in, and a missing key reads
        // as 0, which skips loading the profile.
        int isLoginSuccessful = PlayerPrefs.HasKey("LoginSuccessful") ? PlayerPrefs.GetInt("LoginSuccessful") : 0;
        userInfoData.LoginSuccessful = isLoginSuccessful == 1;
        if (userInfoData.LoginSuccessful)
        {
            LoadPersonalInformationData();
        }
        // Defaults apply only when a key has never been saved.
        currBackground = PlayerPrefs.HasKey("currBackground") ? PlayerPrefs.GetString("currBackground") : "default";
        currLanguage = PlayerPrefs.HasKey("currLanguage") ? PlayerPrefs.GetString("currLanguage") : "cn";
    }

    //清除本地个人数据
    public static void DeleteLocalPersonalInfoData()
    {
        PlayerPrefs.DeleteKey("UserName");
        PlayerPrefs.DeleteKey("UserPhone");
        PlayerPrefs.DeleteKey("UserRole");
        PlayerPrefs.DeleteKey("ServerIcon");
        PlayerPrefs.DeleteKey("UserDescription");
        PlayerPrefs.DeleteKey("Token");
        PlayerPrefs.DeleteKey("UserId");
        //头像
        string icon = Path.Combine(userIconImageSavePath, userInfoData.UserLocalIcon + ".png");
        if (File.Exists(icon))
        {
            File.Delete(icon);
        }
        ResourcesHelper.userTexturesList.Remove(userIconImageSavePath);
    }

    /// <summary>
    /// Each field falls back to a placeholder when its key is absent; UserId falls back to -1 and
    /// Token to an empty string.
    /// </summary>
    static void LoadPersonalInformationData()
    {
        userInfoData.UserName = PlayerPrefs.HasKey("UserName") ? PlayerPrefs.GetString("UserName") : "示例用户";
        userInfoData.UserPhone = PlayerPrefs.HasKey("UserPhone") ? PlayerPrefs.GetString("UserPhone") : "0000-00000000";
        userInfoData.UserRole = PlayerPrefs.HasKey("UserRole") ? PlayerPrefs.GetString("UserRole") : "设计师";
        userInfoData.UserServerIcon = PlayerPrefs.HasKey("ServerIcon") ? PlayerPrefs.GetString("ServerIcon") : string.Empty;
        userInfoData.UserDescription = PlayerPrefs.HasKey("UserDescription") ? PlayerPrefs.GetString("UserDescription") : "示例公司于2016年创办，是一个提供全球性柔性织物供应链平台、服装定制化平台的互联网企业，致力于提供3D智能仿真、3D服装DIY设计、ai人工智能、云端大数据、智慧工厂等系统。";
        userInfoData.Token = PlayerPrefs.HasKey("Token") ? PlayerPrefs.GetString("Token") : string.Empty;
        userInfoData.UserId = PlayerPrefs.HasKey("UserId") ? PlayerPrefs.GetInt("UserId") : -1;
        userInfoData.ExpirationTime = PlayerPrefs.HasKey("ExpirationTime") ? PlayerPrefs.GetString("ExpirationTime") : "1546751446000"; //有效期必须从服务器拿取
        userInfoData.HowManyTimes = PlayerPrefs.HasKey("HowManyTimes") ? PlayerPrefs.GetInt("HowManyTimes") : 0;
    }

    //个人信息保存
    public static void SavePersonalInfomation()
    {
        // Uses the same key names that the load methods read, with LoginSuccessful stored as 1 or
        // 0; PlayerPrefs.Save is not called, so Unity writes the values to disk on its own
        // schedule.
        PlayerPrefs.SetString("UserName", userInfoData.UserName);
        PlayerPrefs.SetString("UserPhone", userInfoData.UserPhone);
        PlayerPrefs.SetString("UserRole", userInfoData.UserRole);
        PlayerPrefs.SetString("ServerIcon", userInfoData.UserServerIcon);
        PlayerPrefs.SetString("UserDescription", userInfoData.UserDescription);
        PlayerPrefs.SetInt("HowManyTimes", userInfoData.HowManyTimes);
        PlayerPrefs.SetString("Token", userInfoData.Token);
        PlayerPrefs.SetInt("UserId", userInfoData.UserId);
        PlayerPrefs.SetInt("LoginSuccessful", userInfoData.LoginSuccessful ? 1 : 0);
        PlayerPrefs.SetString("ExpirationTime", userInfoData.ExpirationTime);
    }

    /// <summary>
    /// The phone number doubles as the initial user name; the icon, token and id keys are not
    /// touched.
    /// </summary>
    public static void SaveRegisterPersonalInfomation(string userPhone, string userRole)
    {
        PlayerPrefs.SetString("UserName", userPhone);
        PlayerPrefs.SetString("UserPhone", userPhone);
        PlayerPrefs.SetString("UserRole", userRole);
        PlayerPrefs.SetString("UserDescription", "请输入个人介绍。");
    }

    //保存app设置
    public static void SaveSettings()
    {
        // Stores the two values that LoadUserAppSettings reads back on the next launch.
        PlayerPrefs.SetString("currBackground", currBackground);
        PlayerPrefs.SetString("currLanguage", currLanguage);
    }


}
/// <summary>
/// 请求数据
/// </summary>
[System.Serializable]
public class PDMenuConfigData
{
    /// <summary>
    /// Reply envelope parsed in Get2DCategory, where status 0 means success.
    /// </summary>
    public string action;
    public string e_msg;
    public string msg;
    public PDMenuValue result;
    public int status;
}

/// <summary>
/// Its fields hold raw strings; Get2DCategory parses json1 a second time as a CategoryList.
/// </summary>
[System.Serializable]
public class PDMenuValue
{
    public string json1;
    public string json2;
    public string var1;
    public string var2;
}

/// <summary>
/// Awake creates one instance, so each launch starts with appType 1 and the Android channel string
/// until something sets them.
/// </summary>
public class AppSettingData
{
    private int appType;
    private string downloadTheChannels;
    public AppSettingData() //构造函数
    {
        appType = 1;
        downloadTheChannels = "安卓";
    }
    /// <summary>
    /// 本软件的类别
    /// </summary>
    public int AppType//0表示安卓的普通版，1表示安卓年度版，2表示IOS，
    {
        get { return appType; }
        set { appType = value; }
    }

    /// <summary>
    /// 软件的下载途径
    /// </summary>
    public string DownloadTheChannels
    {
        get { return downloadTheChannels; }
        set { downloadTheChannels = value; }
    }
}

// Category data definition (面料分类)
[System.Serializable]
public class CategoryData
{
    /// <summary>
    /// id is the key in both categoryData and category2DData.
    /// </summary>
    public int id;				// 面料分类id
    public string fname;			// 面料分类文件夹名
    public string title;			// 面料分类标题
    public int[] elements; //分类下相关联的域，比如朋塑，相关联的就是里子口袋
    public int categType;		// 面料所属类型
    public string category;		// 种类名称
    public string picName;		// 图片地址
}

// Category list definition (面料分类列表)
[System.Serializable]
public class CategoryList
{
    public List<CategoryData> category = new List<CategoryData>();
}

// Cloth element definition (服装部件数据)
[System.Serializable]
public class ElementData
{
    /// <summary>
    /// elementid is the key in clothItemsData.
    /// </summary>
    public int elementid;			// 服装部件id
    public string title;	      // 服装部件名
    public string fname;			// 未使用
    public bool turnBack;			// 图片翻转标记
}

// Cloth element list definition (服装部件列表)
[System.Serializable]
public class ElementList
{
    public List<ElementData> clothElements = new List<ElementData>(); //服装部件：所有的那些朋塑，归袋等
}

// Default textures  菜单栏贴图资源json对于的类
[System.Serializable]
public class DefaultTexturesData
{
    /// <summary>
    /// textureName is the key in defaultTextureData, so two entries with the same name cannot both
    /// load.
    /// </summary>
    public string textureName;			// 图片名，这个名字在材料菜单栏显示
    public string textureExt;		// 图片扩展名
    public string textureFolder;	// 未使用
    public bool active;				// 默认激活
}

// Default textures list (默认菜单栏贴图资源列表)
[System.Serializable]
public class DefaultTexturesList
{
    public List<DefaultTexturesData> textures = new List<DefaultTexturesData>();//默认贴图所有文件名
}

// Design data definition (设计数据)
[System.Serializable]
public class DesignData
{
    public int idDesign;			// 设计id
    public int idCategory;			// 分类id
    public int idModel;             // 模型id
    public string previewName;		// preview图片，未使用
    public string[] textures;		// 设计包含的贴图名
    public string[] clothItems;     // 模型服装部件, 服装部件
    public float[] textureScale_x;	// 贴图缩放X
    public float[] textureScale_y;	// 贴图缩放Y
    public float[] colorR;			// r
    public float[] colorG;			// g
    public float[] colorB;			// b
    public float[] colorA;			// a, colorR, colorG colorB colorA 为第一个/最外层材料的颜色
    public bool active;				// 未使用
}



// Design list definition (设计资源列表)
[System.Serializable]
public class DesignList
{
    public List<DesignData> designs = new List<DesignData>();
}

// MaterialFmlData definition (材料菜单栏数据)
[System.Serializable]
public class MaterialFmlData
{
    /// <summary>
    /// elementid is the key in both fmlMaterialData and fmlDefaultMaterialData; AddFabricCat
    /// assigns it from the dictionary count.
    /// </summary>
    public int elementid; // 材料菜单栏id 
    public string title;			// 材料菜单栏标题
    public string fname;			// 未使用
    public bool isDefault;			 // 是否为默认材料菜单栏
    public bool active;              // 未使用
}

// MaterialFmlList list defination (材料菜单栏列表)
[System.Serializable]
public class MaterialFmlList
{
    public List<MaterialFmlData> materialFML = new List<MaterialFmlData>();
}

// Language data (文本集)
[System.Serializable]
public class LanguageData
{
    public string key;				// 文本集关键词
    public string traslation;		// 文本集文本
}

// Language list (文本集列表)
[System.Serializable]
public class LanguageList
{
    public List<LanguageData> translations = new List<LanguageData>();
}

// Model data (模型数据)
[System.Serializable]
public class ModelData
{
    /// <summary>
    /// ModelId, not id, is the key in modelsData.
    /// </summary>
    public int ModelId;				// 模型id
    public string ModelName;	    // 模型名
    public int[] clothItemsId;		//模型id对应的服装部件id 
    public int id;
    public string menuName;
    public string modelType;
    public string modelLink;
    public Template2DRaw template2DPrefab;
    /// <summary>
    /// JsonUtility reads and writes a Vector3 as an object with x, y and z fields.
    /// </summary>
    public Vector3 cameraTransform;
}

// Model list definition (模型列表)
[System.Serializable]
public class ModelList
{
    public List<ModelData> models = new List<ModelData>();
}
