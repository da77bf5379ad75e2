/*
 * Opens, finds and closes UI canvases by name through a lazily created, scene-persistent singleton
 * that caches one instance per name. OpenUI either reactivates a cached canvas or instantiates the
 * prefab Resources/UI/ plus the name. CloseUI destroys the canvas and drops it from the cache, so
 * the next open makes a new copy. The tip, confirm and add-text helpers open their canvas and pass
 * content to its controller when that component exists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIManager : MonoBehaviour
{
    public delegate void CallBack();

    public CallBack myCallBack;

    protected static UIManager m_Instance;

    /// <summary>
    /// Maps each UI name to its one live instance.
    /// </summary>
    private Dictionary<string, GameObject> CanvasDic = new Dictionary<string, GameObject>();

    public static UIManager Instance
    {
        get
        {
            if (m_Instance == null)
            {
                GameObject obj = new GameObject("UIManager");
                DontDestroyOnLoad(obj);
                m_Instance = obj.AddComponent<UIManager>();
            }
            return m_Instance;
        }
    }

    /// <summary>
    /// Disabling this component destroys the singleton's GameObject; the next Instance access then
    /// builds a new manager with an empty cache.
    /// </summary>
    public void OnDisable()
    {
        if (m_Instance)
            Destroy(m_Instance.gameObject);
    }


    /// <summary>
    /// 打开UI
    /// </summary>
    /// <param name="uiName"></param>
    public GameObject OpenUI(string uiName)
    {
        GameObject UI = null;
        // A cached canvas is reactivated rather than recreated, so it keeps whatever state it had
        // while hidden.
        if (CanvasDic.ContainsKey(uiName))
        {
            UI = CanvasDic[uiName];
            UI.SetActive(true);
        }
        else
        {
            GameObject prefab = Resources.Load("UI/" + uiName) as GameObject;
            UI = Instantiate(prefab);
            if (UI != null)
            {
                CanvasDic.Add(uiName, UI);
            }
        }
        return UI;
    }

    /// <summary>
    /// 获得UI
    /// </summary>
    /// <param name="uiName"></param>
    /// <returns></returns>
    public GameObject GetUI(string uiName)
    {
        // Returns null for a name that was never opened or is already closed; nothing is loaded
        // here.
        GameObject UI = null;
        if (CanvasDic.ContainsKey(uiName))
        {
            UI = CanvasDic[uiName];
        }
        return UI;
    }

    /// <summary>
    /// 关闭UI
    /// </summary>
    /// <param name="uiName"></param>
    public void CloseUI(string uiName)
    {
        // Destroys the canvas rather than hiding it, so its state is lost; UnloadUnusedAssets runs
        // even when the name was not open.
        if (CanvasDic.ContainsKey(uiName))
        {
            GameObject uiObj = CanvasDic[uiName];
            CanvasDic.Remove(uiName);
            Destroy(uiObj);
        }
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// 关闭所有ui
    /// </summary>
    public void CloseAllUI()
    {
        // The null check skips objects already destroyed; the cache is cleared after the loop
        // because it cannot change during enumeration.
        foreach(KeyValuePair<string, GameObject> item in CanvasDic)
        {
            GameObject obj = item.Value;
            if(obj!=null)
            {
                Destroy(obj);
            }
        }
        CanvasDic.Clear();
    }

    /// <summary>
    /// 打开温馨提示UI
    /// </summary>
    /// <param name="tips"></param>
    public void OpenTipsUI(string tips, string title = "")
    {
        GameObject TipUi = OpenUI(GlobalConstant.UIName.tipsCanvas);
        if (TipUi != null)
        {
            TipsController TipCtrl = TipUi.GetComponent<TipsController>();
            if (TipCtrl != null)
            {
                TipCtrl.SetTipsTxt(tips);
            }
        }
    }

    /// <summary>
    /// 打开是否确定UI
    /// </summary>
    public void OpenBtnTips(string tips, UnityAction act,bool isTwoBtn = true, UnityAction Closeact = null,string title="",string ok="",string nostr="")
    {
        // Nothing is shown beyond the canvas if the prefab lacks a BtnTipsController; otherwise
        // all arguments go to its SetInfo.
        GameObject oUI = OpenUI(GlobalConstant.UIName.BtnTipsCanvas);
        if (oUI != null)
        {
            BtnTipsController tipCnTemp = oUI.GetComponent<BtnTipsController>();
            if (tipCnTemp != null)
            {
                tipCnTemp.SetInfo(tips, act,isTwoBtn,Closeact, title, ok, nostr);
            }
        }
    }

    public void AvtiveMainCanvas(bool isActive)
    {
        // Touches no canvas itself; it posts ActiveMainCanvas with isActive as the only argument,
        // so only NotifiHandlerParams observers receive the value.
        ObserverNotificationCenter.Instance.PostNotify("ActiveMainCanvas", isActive);
    }

    //添加文本回调（占位文本，回调函数名）
    public void OpenAddTextDlg(string placeholderText, string actionCallback)
    {
        // actionCallback is a method name string handed on to AddTextDlgCtrl.SetInfo unchanged.
        GameObject oUI = OpenUI(GlobalConstant.UIName.AddTextDlgCanvas);
        if (oUI != null)
        {
            AddTextDlgCtrl addTextDlgCtrl = oUI.GetComponent<AddTextDlgCtrl>();
            if (addTextDlgCtrl != null)
            {
                addTextDlgCtrl.SetInfo(placeholderText, actionCallback);
            }
        }
    }
}
