/*
 * Runs the personal centre screen: it shows the stored user name and icon and a VIP expiry
 * message, and sends button presses on to other views. Start subscribes to "Completed", which
 * delivers a picked icon texture, and to "VIPFresh", which rebuilds the VIP text; OnDestroy
 * removes both. A successful pick sets m_lastPickUpSuccessful, and BeforeViewUnload checks it to
 * upload and save the icon. The member panel is filled from a server price request the first time
 * it opens; later opens only reactivate it, and back closes the panel before it leaves the view.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PersonalCenterController : ViewController
{
    [Header("Add fabric values")]

    [SerializeField]
    private Text userName;
    [SerializeField]
    private RawImage iconImage;
    [SerializeField]
    GameObject memberPannel;
    [SerializeField]
    Text vipTextTip;
    [SerializeField]
    GameObject tipsObj;

    /// <summary>
    /// True only after "Completed" has delivered a non-null texture since the last
    /// OnChangeHeadIcon; BeforeViewUnload reads it to decide whether to upload and save the icon.
    /// </summary>
    private bool m_lastPickUpSuccessful;
    /// <summary>
    /// Lets back close the member panel instead of leaving the view.
    /// </summary>
    private bool isOpenMemberPannel;
    /// <summary>
    /// Set as soon as the price request starts and never reset, so every later open just
    /// reactivates the panel without requesting again.
    /// </summary>
    private bool isOpen;

    void Start()
    {
        ObserverNotificationCenter.Instance.AddObserver(this, "Completed", AddImageCallback);
        ObserverNotificationCenter.Instance.AddObserver(this, "VIPFresh", InitMemberView);

        m_lastPickUpSuccessful = false;

        InitMemberView();

    }

    void InitMemberView()
    {
        // The stamp is parsed before the branch, so this runs for every user; GetDateTime uses
        // long.Parse, which throws when the stamp is not numeric.
        DateTime expireTime = Player.Instance.GetDateTime(AppLocalData.userInfoData.ExpirationTime);
        if (Player.Instance.vip)
        {            
            vipTextTip.text = string.Format("您的VIP将于{0}到期", expireTime.ToString("yyyy-MM-dd HH:mm:ss"));
        }
        else if (AppLocalData.userInfoData.HowManyTimes > 0)
        {
            // A non-VIP user with HowManyTimes above zero gets the expiry date in the past tense;
            // zero falls through to the never-charged message.
            vipTextTip.text = string.Format("您的VIP已于{0}到期", expireTime.ToString("yyyy-MM-dd HH:mm:ss"));
        }
        else
        {
            vipTextTip.text = "您还没有充值VIP";
        }
    }

    void OnDestroy()
    {
        ObserverNotificationCenter.Instance.RemoveObserver(this, "Completed");
        ObserverNotificationCenter.Instance.RemoveObserver(this, "VIPFresh");
    }

    private void AddImageCallback(params object[] obj)
    {
        // A null first argument passes the cast and is ignored, leaving both the icon and the flag
        // as they were.
        Texture2D t = (Texture2D)obj[0];
        if (t != null)
        {
            iconImage.texture = t;
            m_lastPickUpSuccessful = true;
        }
    }

    protected override void AfterViewLoad()
    {
        sceneController.SetCurrentView(GlobalConstant.UIName.PersonalCenterViewCanvas);
        InitView();
    }

    protected override void BeforeViewUnload()
    {
        // Uploads only a texture picked since the last change request, then saves it locally under
        // the user's icon name and path.
        if (m_lastPickUpSuccessful)
        {
            if (iconImage.texture != null)
            {
                BackendServerHelper.OnUpdatePersonalInfo(iconImage);
                ResourcesHelper.OnSaveTextureToUserFolder((Texture2D)iconImage.texture, AppLocalData.userInfoData.UserLocalIcon, AppLocalData.userIconImageSavePath);
            }
        }
        Resources.UnloadUnusedAssets();

    }

    protected override void OnBackView()
    {
        OnCloseView();
    }

    private void InitView()
    {
        userName.text = AppLocalData.userInfoData.UserName;
        // If no saved icon is found, the RawImage keeps whatever texture it already had.
        Texture t = ResourcesHelper.GetUserTexture(AppLocalData.userIconImageSavePath, AppLocalData.userInfoData.UserLocalIcon);
        if (t != null)
        {
            iconImage.texture = t;
        }
    }

    public void OnCloseView()
    {
        // Back first closes an open member panel, and only a second press returns to the last
        // active view.
        if (isOpenMemberPannel)
        {
            memberPannel.SetActive(false);
            isOpenMemberPannel = false;
        }
        else
        {
            sceneController.LoadAppView(sceneController.LastActiveView);
        }
    }

    public void OnKeepChange()
    {
        sceneController.LoadAppView(sceneController.LastActiveView);
    }

    public void OnLoadFeedbackView()
    {
        sceneController.LoadAppView(GlobalConstant.UIName.FeedbackViewCanvas);
    }

    public void OnLoadPersonalInfoView()
    {
        // PersonalInfoViewController.InitView reads this texture to show the same icon.
        sceneController.IconImageTexture = iconImage.texture;
        sceneController.LoadAppView(GlobalConstant.UIName.PersonalInfoViewCanvas);
    }

    public void OnLoadSettingView()
    {
        sceneController.LoadAppView(GlobalConstant.UIName.SettingsViewCanvas);
    }

    public void OnLoadDesingView()
    {
        sceneController.LoadAppView(GlobalConstant.UIName.DesignViewCanvas);
    }

    public void OnLoadFabricManagerView()
    {
        sceneController.LoadAppView(GlobalConstant.UIName.FabricManagerViewCanvas);
    }

    public void OnLoadVipView()
    {
        OpenMemberCenterCanvas();
    }

    public void OnLoadMagazineCenter()
    {
        UIManager.Instance.OpenUI(GlobalConstant.UIName.CommingSoonCanvas);
    }

    public void OnChangeHeadIcon()
    {
        // Cleared before the picker opens, so only a texture delivered through "Completed"
        // afterwards sets it again.
        m_lastPickUpSuccessful = false;
        UIManager.Instance.OpenUI(GlobalConstant.UIName.SelectPhotoCanvas);
    }

    public void OpenMemberCenterCanvas()
    {
        if (isOpen)
        {
            memberPannel.SetActive(true);
            tipsObj.SetActive(true);
            isOpenMemberPannel = true;
        }
        else
        {
            isOpen = true;
            StartCoroutine(GetMembersPrice());
        }
    }

    /// <summary>
    /// Posts an empty form to the price URL. Network or HTTP errors are only logged. On a 200
    /// response whose status is 0, it shows the panel and passes the result to
    /// MemberCanvasController.Create; any other status does nothing.
    /// </summary>
    IEnumerator GetMembersPrice()
    {
        WWWForm formData = new WWWForm();

        string url = GlobalConstant.URL.memberPriceAgain;
        Debug.LogError(url);
        UnityWebRequest webRequest = UnityWebRequest.Post(url, formData);
        yield return webRequest.SendWebRequest();

        if (webRequest.isNetworkError || webRequest.isHttpError)
        {
            Debug.Log(webRequest.error);
        }
        else
        {
            if (webRequest.responseCode == 200)
            {
                string jsonStr = webRequest.downloadHandler.text;
                Debug.LogError(jsonStr);
                MemberInfoData data = new MemberInfoData();
                // FromJsonOverwrite fills only the fields present in the JSON, so a reply with no
                // status keeps the default 0 and counts as success.
                JsonUtility.FromJsonOverwrite(jsonStr, data);
                if (data.status == 0)
                {
                    memberPannel.SetActive(true);
                    tipsObj.SetActive(true);
                    isOpenMemberPannel = true;
                    var memberController = memberPannel.GetComponent<MemberCanvasController>();
                    memberController.Create(data.result);
                }
            }
        }
    }
}
