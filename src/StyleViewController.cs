/*
 * Runs the 2D template browser: at Start it adds one menu button a category from
 * AppLocalData.category2DData and selects the first, and every selection or page change posts the
 * category id and page to the template list URL. A successful reply sets the paging buttons and
 * replaces the cards with one ClothesImageCtrl each. currMenuID and curPage are the state each
 * request reads, and an "OnFreshModelItemInfo" notification reloads the current page.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using NetworkData;

/// <summary>
/// Template list: one button a 2D category of AppLocalData.category2DData, and the chosen
/// category's templates a page at a time, each shown by a ClothesImageCtrl card.
/// </summary>
public class StyleViewController : ViewController
{
    [Header("Style Category Menu")]
    [SerializeField]
    private Button styleMenuBttnPrefab;
    [SerializeField]
    private GameObject styleMenuContent;

    [Header("Templates")]
    [SerializeField]
    private ClothesImageCtrl clothesImagePrefab;
    [SerializeField]
    private GameObject clothesListContent;
    [SerializeField]
    private Button nextBtn;
    [SerializeField]
    private Button lastBtn;

    private int currMenuID;
    /// <summary>
    /// Pages count from 1; choosing a category sets it back to 1.
    /// </summary>
    private int curPage = 1;

    void Start()
    {
        // A paid template bought from a card changes what the list shows, so the page is reloaded.
        ObserverNotificationCenter.Instance.AddObserver(this, "OnFreshModelItemInfo", LoadTemplates);
        LoadStyleMenu();
    }

    void OnDestroy()
    {
        // Removing the observer keeps the centre from calling back into a destroyed view.
        ObserverNotificationCenter.Instance.RemoveObserver(this, "OnFreshModelItemInfo");
    }

    protected override void AfterViewLoad()
    {
        sceneController.SetCurrentView(GlobalConstant.UIName.StyleViewCanvas);
    }

    protected override void BeforeViewUnload()
    {
        Resources.UnloadUnusedAssets();
    }

    protected override void OnBackView()
    {
    }

    private void LoadStyleMenu()
    {
        // Only the first category is selected at once; with no categories nothing loads and
        // currMenuID stays 0.
        bool first = true;
        foreach (CategoryData category in AppLocalData.category2DData.Values)
        {
            // A local copy, so each button's listener keeps its own category id.
            int menuId = category.id;
            Button bttn = Instantiate(styleMenuBttnPrefab);
            bttn.transform.SetParent(styleMenuContent.transform);
            bttn.transform.localScale = Vector3.one;
            bttn.GetComponentInChildren<Text>().text = category.category;
            bttn.onClick.AddListener(() => OnStyleMenuBttnClick(menuId));
            if (first)
            {
                first = false;
                OnStyleMenuBttnClick(menuId);
            }
        }
    }

    private void OnStyleMenuBttnClick(int menuId)
    {
        currMenuID = menuId;
        curPage = 1;
        LoadTemplates();
    }

    public void OnClickNextBtn()
    {
        // No bound check here; the enabled state set from the last reply is what stops paging past
        // the ends.
        curPage += 1;
        LoadTemplates();
    }

    public void OnClickLastBtn()
    {
        curPage -= 1;
        LoadTemplates();
    }

    private void LoadTemplates()
    {
        // Each call starts a new request; earlier ones are not stopped.
        StartCoroutine(GetTemplateList(currMenuID, curPage));
    }

    IEnumerator GetTemplateList(int menuId, int page)
    {
        WWWForm formData = new WWWForm();
        formData.AddField("token", AppLocalData.userInfoData.Token);
        formData.AddField("userId", AppLocalData.userInfoData.UserId);
        // genre2 carries the category id.
        formData.AddField("genre2", menuId);
        formData.AddField("page", page);
        UnityWebRequest webRequest = UnityWebRequest.Post(GlobalConstant.URL.Template2DList, formData);
        yield return webRequest.SendWebRequest();
        if (webRequest.isNetworkError || webRequest.isHttpError)
        {
            UIManager.Instance.OpenTipsUI("网络断开连接");
        }
        else if (webRequest.responseCode == 200)
        {
            Template2DData data = new Template2DData();
            JsonUtility.FromJsonOverwrite(webRequest.downloadHandler.text, data);
            if (data.status == 0)
            {
                // The previous/next buttons only work while the server has such a page.
                lastBtn.enabled = data.result.hasPreviousPage;
                nextBtn.enabled = data.result.hasNextPage;
                foreach (Transform child in clothesListContent.transform)
                {
                    // Destroy takes effect at the end of the frame, so the old cards stay children
                    // while the new ones are added.
                    Destroy(child.gameObject);
                }
                foreach (Template2DList item in data.result.list)
                {
                    ClothesImageCtrl card = Instantiate(clothesImagePrefab);
                    card.transform.SetParent(clothesListContent.transform);
                    card.transform.localScale = Vector3.one;
                    card.SetInfo(item, false);
                }
            }
            else
            {
                UIManager.Instance.OpenTipsUI(data.msg);
            }
        }
    }
}
