/*
 * Runs the main clothing screen: on Start it registers notification handlers and requests a
 * category config, which it groups by categType into category2DData. Picking a category toggle
 * builds that category's secondary buttons, selects its first entry and requests its templates,
 * which are bound into a horizontal list. The fabric toggle works the same way for fabrics. A
 * photo upload is posted as a file first, then saved as a fabric with the returned URL, and then
 * the fabric list reloads. Handlers call each other directly and share page, fabPage, categType,
 * elementType and isClick, with panel positions set through SetPositiion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NetworkData;
public class MainCtrl : MonoBehaviour
{
    #region 成员变量
    [SerializeField]
    private RawImage headImg;//头像
    [SerializeField]
    private Text userNameText;//昵称
    [SerializeField]
    private GameObject customizedTipsPanel;
    [SerializeField]
    private ToggleGroup tGroup;
    /// <summary>
    /// Set back to 1 each time a new clothes list is requested.
    /// </summary>
    private int page = 1;
    //服装类型
    [SerializeField]
    private GameObject ClothPanel;//二级目录所在区域
    //服装二级目录下属具体分类
    [SerializeField]
    private GameObject elementPre;//二级下属分类预制件
    [SerializeField]
    private Transform elementParent;//二级下属分类父对象
    [SerializeField]
    private GameObject nextBtn;//右按钮
    [SerializeField]
    private GameObject lastBtn;//左按钮
    [SerializeField]
    private GameObject clothImgPre;//二级目录具体衣物预制件
    [SerializeField]
    private Transform clothesImageListContent;//衣服预制件父对象
    [SerializeField]
    private Transform btnsCtrl;//底部按钮
    //面料选择
    [SerializeField]
    private GameObject FabCtrl;//面料面板
    [SerializeField]
    private GameObject fabNextBtn;
    [SerializeField]
    private GameObject fabLastBtn;
    [SerializeField]
    private GameObject fabImgPre;
    [SerializeField]
    private GameObject fabPanel;
    //面料列表主面板
    [SerializeField]
    private Transform fabsImageListContent;//具体面料父对象
    [SerializeField]
    private Toggle selectFabToggle;
    /// <summary>
    /// Parsed from the active toggle's GameObject name and used as the key into category2DData.
    /// </summary>
    private int categType;//目录主类型
    /// <summary>
    /// Id of the chosen secondary category. It is sent as "genre2" and marks which element button
    /// is drawn as selected.
    /// </summary>
    private int elementType;//单个种类
    #endregion

    /// <summary>
    /// Holds, for each categType, its categories in the order the config listed them. Get2DCategory
    /// fills it once.
    /// </summary>
    private IDictionary<int, List<CategoryData>> category2DData = new Dictionary<int, List<CategoryData>>();
    #region unity生命周期
    /// <summary>
    /// Horizontal list for clothes templates; fabUIHorizontal below does the same for fabrics.
    /// </summary>
    [SerializeField]
    private UIHorizontal uIHorizontal;
    [SerializeField]
    private UIHorizontal fabUIHorizontal;

    void Start()
    {
        ObserverNotificationCenter.Instance.AddObserver(this, "SetHeadInfo", SetHeadInfo);
        ObserverNotificationCenter.Instance.AddObserver(this, "RefreshCloth", RefreshCloth);
        ObserverNotificationCenter.Instance.AddObserver(this, "SetFabCtrlActive", SetFabCtrlActive);
        // The "Completed" notification is expected to carry a texture, its encoded bytes and a
        // file name, in that order.
        ObserverNotificationCenter.Instance.AddObserver(this, "Completed", UpLoadFabric);
        ObserverNotificationCenter.Instance.AddObserver(this, "InitView", InitView);
        // OnClickToggle indexes category2DData, so category selection depends on this reply having
        // arrived.
        Get2DCategory();
    }
    void OnDestroy()
    {
        // Removes every handler registered in Start, so the notification center keeps none for
        // this destroyed object.
        ObserverNotificationCenter.Instance.RemoveObserver(this, "SetHeadInfo");
        ObserverNotificationCenter.Instance.RemoveObserver(this, "RefreshCloth");
        ObserverNotificationCenter.Instance.RemoveObserver(this, "SetFabCtrlActive");
        ObserverNotificationCenter.Instance.RemoveObserver(this, "Completed");
        ObserverNotificationCenter.Instance.RemoveObserver(this, "InitView");

    }

    //恢复初始化界面
    private void InitView()
    {
        Debug.LogError("InitView");
        //方案1尝试
        tGroup.SetAllTogglesOff();
        // With every toggle off, OnClickToggle takes its hide branch: panels go back to the origin
        // and the clothes list is cleared.
        OnClickToggle();
        //方案2尝试
        selectFabToggle.isOn = false;
    }
    #endregion

    #region 面料相关
    /// <summary>
    /// 上传图片
    /// </summary>
    public void OnClickUpLoadFabBtn()
    {
        UIManager.Instance.OpenUI(GlobalConstant.UIName.SelectPhotoCanvas);
    }
    /// <summary>
    /// 将图片上传并保存成自己的织物
    /// </summary>
    /// <param name="obj"></param>
    private void UpLoadFabric(object[] obj)
    {
        // obj[0] supplies the pixel size, obj[1] the file content and obj[2] the upload name.
        Texture2D tex = obj[0] as Texture2D;
        byte[] imageBytes = obj[1] as byte[];
        string fileName = obj[2].ToString();
        WWWForm form = new WWWForm();
        form.AddBinaryData("file", imageBytes, fileName);
        // The upload returns the stored file's URL in result, which SaveMyFabric then registers
        // with the texture's width and height.
        Net.Instance.Send<string>(GlobalConstant.URL.fileUploadUrl, form, (data) =>
        {
            SaveMyFabric(data.result, tex.width, tex.height);
        }, (data) =>
        {
            UIManager.Instance.OpenTipsUI(data.msg, "操作失败");
        });
    }
    /// <summary>
    /// 上传织物预览图和织物
    /// </summary>
    /// <param name="fabricUrl"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    private void SaveMyFabric(string fabricUrl, int width, int height)
    {
        WWWForm form = new WWWForm();
        form.AddField("flowerTyoe", 0);
        // Sends the uploaded URL as the preview, the pixel dimensions, and fixed zeros for the
        // other two fields.
        form.AddField("preview", fabricUrl);
        form.AddField("myStatus", 0);
        form.AddField("sizeWidth", width);
        form.AddField("sizeHeight", height);
        Net.Instance.Send<MyFabric>(GlobalConstant.URL.FabricUpload, form, (data) =>
        {
            fabPage = 1;
            // Reloads with ischangeFab true, so CreateFab flags the item at index 0.
            GetFabList(true);
        }, (data) =>
        {
            UIManager.Instance.OpenTipsUI(data.msg, "操作失败");
        });
    }

    /// <summary>
    /// 服装目录和织物目录切换
    /// </summary>
    /// <param name="obj"></param>
    private void SetFabCtrlActive(object[] obj)
    {
        // obj[0] must be a boxed bool, or the unboxing cast throws.
        FabCtrl.SetActive((bool)obj[0]);
    }
    /// <summary>
    /// 服装自定义按钮或具体分类按钮显示ui界面时调整位置
    /// </summary>
    /// <param name="isShow"></param>
    private void SetPositiion(bool isShow)
    {
        Vector3 vector = Vector3.zero;
        // The bottom buttons and the fabric control share one offset: 350 up while a panel is
        // shown, the origin otherwise.
        if (isShow)
            vector = new Vector3(0, 350, 0);
        btnsCtrl.localPosition = vector;
        FabCtrl.transform.localPosition = vector;
    }
    #endregion

    #region 二级目录相关
    /// <summary>
    /// 刷新二级目录位置图
    /// </summary>
    /// <param name="obj">当前服装种类</param>
    private void RefreshCloth(object[] obj)
    {
        // obj[0] is the boxed id of the chosen secondary category. It replaces elementType, and
        // the list restarts at page 1.
        elementType = (int)obj[0];
        page = 1;
        GetTemplateList();
    }

    /// <summary>
    ///获取服饰netType对应的服饰列表
    /// </summary>
    private void GetTemplateList()
    {
        // Old items are destroyed before the request, so the list stays empty until the reply.
        // isClick marks a request in flight, and both callbacks reset it.
        ClearClothesImagesBttn(clothesImageListContent);
        WWWForm form = new WWWForm();
        form.AddField("genre2", elementType);
        isClick = true;
        Net.Instance.Send<List<Template2DList>>(GlobalConstant.URL.Template2DList, form, (data) =>
        {
            CreateCloth(data.result);
            isClick = false;
        }, (data) =>
        {
            UIManager.Instance.OpenTipsUI(data.msg, "操作失败");
            isClick = false;
        });
    }
    /// <summary>
    /// 清除具体衣服父对象下原有的物体及资源
    /// </summary>
    private void ClearClothesImagesBttn(Transform clearTransform)
    {
        // Destroy takes effect at the end of the frame, so the children stay in place while this
        // loop walks them.
        foreach (Transform item in clearTransform)
        {
            Destroy(item.gameObject);
        }
        // Asks Unity to unload assets that nothing references any longer.
        Resources.UnloadUnusedAssets();
    }
    /// <summary>
    /// 产生二级目录对应衣服
    /// </summary>
    /// <param name="list"></param>
    private void CreateCloth(List<Template2DList> list)
    {
        Debug.LogError(list.Count);
        uIHorizontal.Init(140, 206, 4, 1);
        // For each index the list hands out, the callback names the item after the index and binds
        // list[index] to its ClothItemCtrl.
        uIHorizontal.InitList(list.Count, (Transform item, int index) =>
        {
            item.name = index.ToString();
            Debug.LogError(index);
            item.gameObject.SetActive(true);
            ClothItemCtrl clothItemCtrl = item.GetComponent<ClothItemCtrl>();
            clothItemCtrl.SetInfo(list[index]);
        });
    }
    #endregion

    #region 选择面料相关
    /// <summary>
    /// 选择面料
    /// </summary>
    /// <param name="value"></param>
    public void OnClickSelectFabBtn(bool value)
    {
        Debug.LogError(value);
        // When on, it drops any clothes category selection (closing the clothes panel through
        // OnClickToggle) and fetches fabrics from page 1. When off, it lowers the panels, hides
        // the fabric panel and destroys its items.
        if (value)
        {
            tGroup.SetAllTogglesOff();
            OnClickToggle();
            fabPage = 1;
            GetFabList();
        }
        else
        {
            SetPositiion(false);
            fabPanel.SetActive(false);
            ClearClothesImagesBttn(fabsImageListContent);
        }
    }
    /// <summary>
    /// 选择面料左按钮
    /// </summary>
    public void OnClickFabLastBtn()
    {
        // Scroll step is 750 pixels over the fabric list width. 750 divided by a width of 3000
        // moves 0.25 of the range.
        fabUIHorizontal.scrollRect.horizontalNormalizedPosition -= 750 / fabUIHorizontal.m_rectWidth;
    }
    /// <summary>
    /// 选择面料右按钮
    /// </summary>
    public void OnClickFabNextBtn()
    {
        // Mirror of the left button: moves the normalized position forward by 750 over the list
        // width.
        fabUIHorizontal.scrollRect.horizontalNormalizedPosition += 750 / fabUIHorizontal.m_rectWidth;
    }
    /// <summary>
    /// 获取面料列表
    /// </summary>
    /// <param name="ischangeFab">改变页中的位置为第一个</param>
    private void GetFabList(bool ischangeFab = false)
    {
        ClearClothesImagesBttn(fabsImageListContent);
        WWWForm form = new WWWForm();
        // The panel is shown only from the success callback, so a failed request leaves it hidden.
        Net.Instance.Send<List<MyFabric>>(GlobalConstant.URL.FabricList, form, (data) =>
        {
            SetPositiion(true);
            fabPanel.SetActive(true);
            CreateFab(data.result, ischangeFab);
            isClick = false;
        }, (data) =>
        {
            UIManager.Instance.OpenTipsUI(data.msg, "操作失败");
            isClick = false;
        });
    }
    /// <summary>
    /// 产生面料列表
    /// </summary>
    /// <param name="list"></param>
    /// <param name="ischangFab">标志在预览状态下刷新列表并将其置于第一位置</param>
    private void CreateFab(List<MyFabric> list, bool ischangFab)
    {
        fabUIHorizontal.Init(140, 206, 4, 1);
        fabUIHorizontal.InitList(list.Count, (Transform item, int index) =>
        {
            item.name = index.ToString();
            Debug.LogError(index);
            item.gameObject.SetActive(true);
            FabItemCtrl fabItemCtrl = item.GetComponent<FabItemCtrl>();
            // Only the item at index 0 receives true, and only when ischangFab is set.
            fabItemCtrl.SetInfo(list[index], ischangFab && index == 0);
        });
    }
    #endregion

    #region 自定义按钮按钮相关
    public void OnClickCustomizedBtn()
    {
        page = 1;
        // isFirst true makes a non-empty reply reset the rest of the screen before listing.
        GetCustomizedModelList(true);
    }
    /// <summary>
    /// 自定义按钮中的内容
    /// </summary>
    /// <param name="isFirst">是否强制性刷新整个页面</param>
    private void GetCustomizedModelList(bool isFirst = false)
    {
        ClearClothesImagesBttn(clothesImageListContent);
        WWWForm form = new WWWForm();
        isClick = true;
        Net.Instance.Send<List<Template2DList>>(GlobalConstant.URL.Template2dOwnList, form, (data) =>
        {
            // With no owned templates, only the tips panel opens and the current view is left as
            // it was.
            if (data.result.Count == 0)
            {
                customizedTipsPanel.SetActive(true);
            }
            else
            {
                if (isFirst)
                {
                    // Clears the fabric toggle and every category toggle, hides the element
                    // buttons and raises the panels, so owned templates take over the clothes
                    // list.
                    selectFabToggle.isOn = false;
                    tGroup.SetAllTogglesOff();
                    OnClickToggle();
                    ClearElementParent();
                    SetPositiion(true);
                    ClothPanel.SetActive(true);
                }
                CreateCloth(data.result);
                isClick = false;
            }
        }, (data) =>
        {
            UIManager.Instance.OpenTipsUI(data.msg, "操作失败");
            isClick = false;
        });
    }
    #endregion
    #region 服装类目相关
    /// <summary>
    /// 服装类型按钮被点击
    /// </summary>
    public void OnClickToggle()
    {
        // GetActive yields the selected toggle, or null when none is on.
        Toggle toggle = tGroup.GetActive();
        if (toggle != null)
        {
            selectFabToggle.isOn = false;
            SetPositiion(true);
            // The toggle name must parse as an integer that is a key with at least one entry. For
            // example, a toggle named "3" selects category2DData[3], and that list's first id
            // becomes elementType.
            categType = int.Parse(toggle.name);
            elementType = this.category2DData[categType][0].id;
            CreateElement();
            ClothPanel.SetActive(true);
            page = 1;
            GetTemplateList();
        }
        else
        {
            SetPositiion(false);
            ClothPanel.SetActive(false);
            ClearClothesImagesBttn(clothesImageListContent);
        }
    }
    /// <summary>
    /// 服装种类二级菜单
    /// </summary>
    private void CreateElement()
    {
        // Children are reused: all are hidden, and the first N are filled again. With 6 children
        // and 4 categories, children 0–3 are rebound and 4–5 stay hidden; with 2 children, two new
        // instances are created.
        ClearElementParent();
        // The parent stays inactive during the rebuild, and WaitForNull turns it back on one frame
        // later.
        elementParent.gameObject.SetActive(false);
        for (int i = 0; i < this.category2DData[categType].Count; i++)
        {
            GameObject go;
            if (i < elementParent.childCount)
            {
                go = elementParent.GetChild(i).gameObject;
            }
            else
            {
                go = Instantiate(elementPre);
            }
            ElementItemCtrl elementItemCtrl = go.GetComponent<ElementItemCtrl>();
            if (elementItemCtrl != null)
            {
                elementItemCtrl.SetInfo(this.category2DData[categType][i], this.elementType == this.category2DData[categType][i].id);
            }
            go.transform.SetParent(elementParent);
            // SetParent keeps world scale by default, so local scale is reset to one.
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
        }
        StartCoroutine(WaitForNull());
    }
    /// <summary>
    /// 服装菜单执行完后激活
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitForNull()
    {
        // Waits a single frame.
        yield return null;
        elementParent.gameObject.SetActive(true);
    }
    /// <summary>
    /// 清除服装种类父对象下未隐藏的对象
    /// </summary>
    private void ClearElementParent()
    {
        // Hides rather than destroys, so CreateElement can reuse the children.
        for (int i = 0; i < elementParent.childCount; i++)
        {
            elementParent.GetChild(i).gameObject.SetActive(false);
        }
    }
    #endregion

    #region 各类点击事件
    private int fabPage = 1;
    /// <summary>
    /// 左按钮
    /// </summary>
    public void OnClickLastBtn()
    {
        uIHorizontal.scrollRect.horizontalNormalizedPosition -= 750 / uIHorizontal.m_rectWidth;
    }
    /// <summary>
    /// 右按钮
    /// </summary>
    public void OnClickNextBtn()
    {
        uIHorizontal.scrollRect.horizontalNormalizedPosition += 750 / uIHorizontal.m_rectWidth;
    }
    /// <summary>
    /// True while a template or fabric list request is in flight.
    /// </summary>
    private bool isClick;
    /// <summary>
    /// 保存模型
    /// </summary>
    public void OnClickSaveBtn()
    {
        // Only broadcasts "OnClickSave"; listeners do the saving.
        ObserverNotificationCenter.Instance.PostNotify("OnClickSave");
    }
    /// <summary>
    /// 头像按钮
    /// </summary>
    public void OnClickHeadBtn()
    {
        UIManager.Instance.OpenUI(GlobalConstant.UIName.LoginCanvas);
    }
    #endregion
    #region 界面资源加载相关
    /// <summary>
    /// 设置头像信息
    /// </summary>
    private void SetHeadInfo()
    {
        // Runs only when a login token exists; otherwise name and picture stay as they were.
        if (!string.IsNullOrEmpty(Net.Instance.UserData.token))
        {
            userNameText.text = Net.Instance.UserData.user.nickname;
            StartCoroutine(LoadHeadImg());
        }
    }
    /// <summary>
    /// 载入头像信息
    /// </summary>
    /// <returns></returns>
    private IEnumerator LoadHeadImg()
    {
        // Appends a suffix from GlobalConstant to the user's photo URL, and keeps the old texture
        // if none was downloaded.
        WWW www = new WWW(Net.Instance.UserData.user.headPhoto + GlobalConstant.OssSuffix.Cricle);
        yield return www;
        if (www.texture != null)
        {
            headImg.texture = www.texture;
        }
    }
    /// <summary>
    /// 获取服装对应的种类
    /// </summary>
    private void Get2DCategory()
    {
        //请求2d服装目录
        WWWForm form = new WWWForm();
        form.AddField("id", 14);
        Net.Instance.Send<PDMenuValue>(GlobalConstant.URL.ConfigValue, form, (data) =>
        {
            CategoryList categoryList = new CategoryList();
            // Parses the config string in result.json1 into a new CategoryList.
            JsonUtility.FromJsonOverwrite(data.result.json1, categoryList);
            for (int i = 0; i < categoryList.category.Count; i++)
            {
                // Groups by categType and keeps config order. Entries a(1), b(1), c(2) become {1:
                // [a, b], 2: [c]}, and a becomes category 1's default in OnClickToggle.
                if (!category2DData.ContainsKey(categoryList.category[i].categType))
                {
                    List<CategoryData> list = new List<CategoryData>();
                    list.Add(categoryList.category[i]);
                    category2DData.Add(categoryList.category[i].categType, list);
                }
                else
                {
                    category2DData[categoryList.category[i].categType].Add(categoryList.category[i]);
                }
            }
        }, null);
    }
    #endregion
}
