/*
 * Process-wide holder for the current fabric, template, material, page and VIP state. It is
 * created on first access as a "Player" GameObject that survives scene loads. It also offers
 * helpers that fit a RawImage to a texture's aspect ratio and turn a numeric timestamp string into
 * a local DateTime.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using NetworkData;

public class Player : MonoBehaviour
{
    protected static Player m_Instance;
    public Texture2D cur2DModel;
    public Texture2D curFab;//当前面料的图片
    public string curTempFab;
    public MyFabric curFabricData;//当前面料的数据
    public Texture2D CurTempFabT;
    public Texture2D CurTempBgT;

    public Template2DList curTemplateData = new Template2DList(); 

    public string curTempModelUrl;
    public int CurPage = 1;
    public Material curMaterial;

    public bool isFirstLogin = true;

    public bool vip;    //是否已经充值了VIP


    public static Player Instance
    {
        get
        {
            if (m_Instance == null)
            {
               GameObject go =  new GameObject("Player");
                DontDestroyOnLoad(go);
                m_Instance = go.AddComponent<Player>();
            }
            return m_Instance;
        }
    }

    public void ChangeIamgeSize(Texture2D t, RawImage show2D, float tarWidth, float tarHeight)
    {
        // A texture taller than the target box fills the box height and scales its width,
        // otherwise it fills the width. For example, a 100x200 texture in a 300x300 box gives 2 >
        // 1, so the width is 300*0.5 and the size is 150x300.
        if ((float)t.height / t.width > tarHeight / tarWidth)
        {
            float sizerate = 1.0f * t.width / t.height;
            float width = tarHeight * sizerate;//宽度
            show2D.GetComponent<RectTransform>().sizeDelta = new UnityEngine.Vector2(width, tarHeight);
        }
        else
        {
            float sizerate = 1.0f * t.height / t.width;
            float height = tarWidth * sizerate;
            show2D.GetComponent<RectTransform>().sizeDelta = new Vector2(tarWidth, height);
        }


    }


    //将时间戳转换为DateTime类型
    public DateTime GetDateTime(string timeStamp)
    {
        // The epoch is moved to local time first, so the result is local time.
        DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
        // Appending four zeros multiplies by 10,000, turning milliseconds into 100-nanosecond
        // ticks; "1500" becomes 15,000,000 ticks, or 1.5 seconds.
        long lTime = long.Parse(timeStamp+ "0000");
        TimeSpan toNow = new TimeSpan(lTime);
        return dtStart.Add(toNow);
    }



}
