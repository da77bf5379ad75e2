/*
 * Runs the member-centre panel and the JSON shapes its replies fill: Create shows a price list,
 * OnSelectPrice records a choice, and OnBuy posts that price's id to the purchase URL. On success
 * it hands the returned Alipay or WeChat order to AppLocalData.Channel and leaves a callback on
 * UIManager that later asks BuyMenberTimeInfo whether the purchase was paid. A paid reply writes
 * the new expiry and count into AppLocalData.userInfoData and saves them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Reply of the member price lists.
/// </summary>
[Serializable]
public class MemberInfoData
{
    public int status;
    public string msg;
    public List<MemberPriceData> result = new List<MemberPriceData>();
}

[Serializable]
public class MemberPriceData
{
    public int id;
    public string title;
    public int month;
    public double price;
}

/// <summary>
/// Reply of BuyMenberTimeInfo; whetherPayment 1 means paid.
/// </summary>
[Serializable]
public class MemberOrderData
{
    public int status;
    public string msg;
    public MemberOrderResult result;
}

[Serializable]
public class MemberOrderResult
{
    public int whetherPayment;
    /// <summary>
    /// Copied as is into userInfoData.ExpirationTime; nothing here parses it.
    /// </summary>
    public string expirationTime;
    public int howManyTimes;
}

/// <summary>
/// Member centre panel: shows the member prices and buys membership time.
/// </summary>
public class MemberCanvasController : MonoBehaviour
{
    [SerializeField]
    Text priceText;

    List<MemberPriceData> prices = new List<MemberPriceData>();

    /// <summary>
    /// Index into prices, 0 until OnSelectPrice runs, so OnBuy buys the first price by default; an
    /// empty list or an index past the end throws in OnBuy.
    /// </summary>
    int selected;

    public void Create(List<MemberPriceData> list)
    {
        // The list is kept by reference, not copied.
        prices = list;
        string text = string.Empty;
        for (int i = 0; i < list.Count; i++)
        {
            // One line a price with format N2 in the current culture: title "A" and price 1200
            // give "A  ¥1,200.00" under an English culture.
            text += string.Format("{0}  ¥{1:N2}\n", list[i].title, list[i].price);
        }
        priceText.text = text;
    }

    public void OnSelectPrice(int index)
    {
        selected = index;
    }

    /// <summary>
    /// payType 1 is Alipay and 2 is WeChat Pay.
    /// </summary>
    public void OnBuy(int payType)
    {
        StartCoroutine(BuyMemberTime(prices[selected].id, payType));
    }

    IEnumerator BuyMemberTime(int priceId, int payType)
    {
        WWWForm formData = new WWWForm();
        // Needs a logged-in user, since userInfoData is read with no null check.
        formData.AddField("token", AppLocalData.userInfoData.Token);
        formData.AddField("userId", AppLocalData.userInfoData.UserId);
        formData.AddField("id", priceId);
        formData.AddField("modeOfPayment", payType);
        UnityWebRequest webRequest = UnityWebRequest.Post(GlobalConstant.URL.BuyMenberTime, formData);
        yield return webRequest.SendWebRequest();
        // Network and HTTP errors show a tip; any other code but 200 ends with no message.
        if (webRequest.isNetworkError || webRequest.isHttpError)
        {
            UIManager.Instance.OpenTipsUI("网络断开连接");
        }
        else if (webRequest.responseCode == 200)
        {
            PayData order = new PayData();
            JsonUtility.FromJsonOverwrite(webRequest.downloadHandler.text, order);
            if (order.status == 0)
            {
                // The native side calls SceneController.PayResult, which runs this callback.
                UIManager.Instance.myCallBack = () =>
                {
                    StartCoroutine(BuyMemberTimeInfo(order.result.id));
                };
                // Any payType other than 1 goes the WeChat way.
                if (payType == 1)
                {
                    AppLocalData.Channel.alipay(order.result.aliPay);
                }
                else
                {
                    WXPayResult wx = order.result.wxPay;
                    AppLocalData.Channel.wxpay(wx.partnerid, wx.prepayid, wx.noncestr, wx.timestamp, wx.sign, wx.ToString());
                }
            }
            else
            {
                UIManager.Instance.OpenTipsUI(order.msg);
            }
        }
    }

    /// <summary>
    /// Asks the server whether the order was paid; a paid one sets the new expiry, which posts
    /// "VIPFresh".
    /// </summary>
    IEnumerator BuyMemberTimeInfo(int id)
    {
        WWWForm formData = new WWWForm();
        formData.AddField("token", AppLocalData.userInfoData.Token);
        formData.AddField("userId", AppLocalData.userInfoData.UserId);
        formData.AddField("id", id);
        UnityWebRequest webRequest = UnityWebRequest.Post(GlobalConstant.URL.BuyMenberTimeInfo, formData);
        yield return webRequest.SendWebRequest();
        if (webRequest.isNetworkError || webRequest.isHttpError)
        {
            UIManager.Instance.OpenTipsUI("网络断开连接");
        }
        else if (webRequest.responseCode == 200)
        {
            MemberOrderData orderData = new MemberOrderData();
            JsonUtility.FromJsonOverwrite(webRequest.downloadHandler.text, orderData);
            // Both must hold; a failed status is also reported as not paid.
            if (orderData.status == 0 && orderData.result.whetherPayment == 1)
            {
                AppLocalData.userInfoData.HowManyTimes = orderData.result.howManyTimes;
                AppLocalData.userInfoData.ExpirationTime = orderData.result.expirationTime;
                // Saved right after both fields change, so the stored copy matches them.
                AppLocalData.SavePersonalInfomation();
                UIManager.Instance.OpenTipsUI("支付成功");
            }
            else
            {
                UIManager.Instance.OpenTipsUI("您没有支付");
            }
        }
    }
}
