/*
 * Acts as a list tile for a 2D clothing template. It loads the thumbnail, labels the template as
 * VIP, owned, priced or free, and on click either opens it in the designer or starts a gate. VIP
 * templates need a VIP player. Unowned paid templates go through order creation, a
 * payment-parameter request, a native Alipay or WeChat Pay call, and a server check of the order
 * once the native callback fires. A confirmed payment posts OnFreshModelItemInfo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;
using System;
using NetworkData;

/// <summary>
/// Order response shape used by both CreateOrder and PayCallBack; JsonUtility overwrites these
/// fields by name.
/// </summary>
[Serializable]
public class Model2DOrderData
{
    public int status;
    public Model2DOrderResult result;
}
[Serializable]
public class Model2DOrderResult
{
    public string createTime;
    public int id;
    public int modeOfPayment;
    public int newId;
    public string orderReference;
    public string paymentTime;
    public string picture;
    public double price;
    public string remark;
    public int status;
    public double theAmountActuallyPaid;
    public int userId;
    public int whetherPayment;
}
public class ClothesImageCtrl : MonoBehaviour {
    [SerializeField]
    RawImage clothImg;

    [SerializeField]
    Text VIPtext;

    private Template2DList templateData;

    private bool isVip;

    public void SetInfo(Template2DList data, bool page)
    {
        templateData = data;
        // page forces the VIP flag off. Example: userType 2 with page true gives isVip false, and
        // since userType is not 3 the label shows the free text; userType 3, unowned, at price
        // 12.5 shows ¥12.50.
        isVip = data.userType == 2;
        isVip = page ? false : isVip;
        VIPtext.text = isVip ? "VIP" : (data.userType == 3 ? (data.have ? "拥有" : ("¥"+string.Format("{0:N2}", data.price))) : "免费");
        StartCoroutine(LoadTexture());
    }

    public void OnClickCloth()
    {
        // Checks run in order: the VIP gate first, then the purchase gate, then opening.
        // Confirming the VIP prompt posts OnLoadPersonalCenter.
        if (isVip && !Player.Instance.vip)
        {
            UIManager.Instance.OpenBtnTips("该模型是VIP模型，是否前往充值VIP", () =>
            {
                ObserverNotificationCenter.Instance.PostNotify("OnLoadPersonalCenter");              
            }, true, null);
        }
        else if (templateData.userType == 3&&!templateData.have)
        {
            UIManager.Instance.OpenBtnTips("该模型是付费模型，是否前往购买", () =>
            {
                StartCoroutine(CreateOrder());
            }, true, null);
        }
        else
        {
            // Any exception while opening is logged; if it happens before CloseUI, the style list
            // stays open.
            try
            {
                Player.Instance.curTemplateData = templateData;
                // A template from the list starts a new design, after the saved ones.
                AppLocalData.currDesignId = AppLocalData.designData.Count;
                UIManager.Instance.AvtiveMainCanvas(true);
                ObserverNotificationCenter.Instance.PostNotify("Show2DModel");
                UIManager.Instance.CloseUI(GlobalConstant.UIName.StyleViewCanvas);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
           
        }
    }
    IEnumerator LoadTexture()
    {
        WWW www = new WWW(templateData.thumbnail+ AppLocalData.ReducePicture);
        yield return www;
        clothImg.texture = www.texture;
        // On failure the error and the byte count, if any, are logged and the tile keeps a null
        // texture. On success the image is sized through Player with bounds of 493 by 569.
        if (www.texture == null)
        {
            Debug.LogError(www.error);
            var bytes = www.bytes;
            if (bytes == null)
            {
                Debug.LogError("www.error");
            }
            else
            {
                Debug.LogError(bytes.Length);
            }
        }
        else
        {
            Player.Instance.ChangeIamgeSize(www.texture, clothImg, 493, 569);
        }
    }

    IEnumerator CreateOrder()
    {
        WWWForm formData = new WWWForm();
        formData.AddField("token", AppLocalData.userInfoData.Token);
        formData.AddField("userId", AppLocalData.userInfoData.UserId);
        // Ids go as a bracketed list of one, e.g. id 42 gives "[42]".
        string ids = "["+templateData.id+"]";
        formData.AddField("ids", ids);
        UnityWebRequest webRequest = UnityWebRequest.Post(GlobalConstant.URL.Create2DOrder, formData);
        yield return webRequest.SendWebRequest();

        if (webRequest.isNetworkError || webRequest.isHttpError)
        {
            Debug.Log(webRequest.error);
            UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
        }
        else if (webRequest.responseCode == 200)
        {
            string info = webRequest.downloadHandler.text;
            Debug.LogError(info);
            Model2DOrderData orderData = new Model2DOrderData();
            JsonUtility.FromJsonOverwrite(info, orderData);
            // On status 0 a two-button dialog offers payment: OK maps to payType 1 and the close
            // button to payType 2, matching the cases in Payment2DModel. Every failure path closes
            // the wait canvas.
            if(orderData.status==0)
            {
                UIManager.Instance.OpenBtnTips("选择支付方式", () =>
                {
                    StartCoroutine(Payment2DModel(1, orderData.result.id));
                }, true, () =>
                {
                    StartCoroutine(Payment2DModel(2, orderData.result.id));
                },"提示","支付宝","微信");
            }
            else
            {
                UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
            }
        }
        else
        {
            UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
        }
    }

    IEnumerator Payment2DModel(int payType,int id)
    {
        WWWForm formData = new WWWForm();
        formData.AddField("token", AppLocalData.userInfoData.Token);
        formData.AddField("userId", AppLocalData.userInfoData.UserId);
        formData.AddField("id", id);
        formData.AddField("modeOfPayment", payType);
        UnityWebRequest webRequest = UnityWebRequest.Post(GlobalConstant.URL.Payment2DModel, formData);
        yield return webRequest.SendWebRequest();

        if (webRequest.isNetworkError || webRequest.isHttpError)
            Debug.Log(webRequest.error);
        else if (webRequest.responseCode == 200)
        {
            string info = webRequest.downloadHandler.text;
            PayData orderResult = new PayData();
            JsonUtility.FromJsonOverwrite(info, orderResult);
            if(orderResult.status==0)
            {
                // The callback is replaced on each payment, so only the latest order is checked
                // when it fires.
                UIManager.Instance.myCallBack = () =>//在原生终端支付成功后会回调对应的终端接口UIManager.Instance.myCallBack，在里面根据回调去做自己游戏的处理
                {
                    StartCoroutine(PayCallBack(id));
                };

                // Any payType other than 1 or 2 leaves the callback set but starts no payment.
                switch (payType)
                {
                    case 1:
                        {
                            //支付宝支付
                            Buy(orderResult.result.aliPay);
                            break;
                        }
                    case 2:
                        {
                            //微信支付
                            Buy(orderResult.result.wxPay);
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }
    }

    IEnumerator PayCallBack(int id)
    {
        WWWForm formData = new WWWForm();
        formData.AddField("token", AppLocalData.userInfoData.Token);
        formData.AddField("userId", AppLocalData.userInfoData.UserId);
        formData.AddField("id", id);
        UnityWebRequest webRequest = UnityWebRequest.Post(GlobalConstant.URL.Payment2DInfo, formData);
        yield return webRequest.SendWebRequest();

        if (webRequest.isNetworkError || webRequest.isHttpError)
        {
            Debug.Log(webRequest.error);
            UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
        }
        else if (webRequest.responseCode == 200)
        {
            string info = webRequest.downloadHandler.text;
            Debug.LogError(info);
            Model2DOrderData orderData = new Model2DOrderData();
            JsonUtility.FromJsonOverwrite(info, orderData);
            if (orderData.status == 0)
            {
                // whetherPayment 1 is the only value treated as paid; any other value shows the
                // not-paid tip.
                if(orderData.result.whetherPayment == 1)
                {
                    UIManager.Instance.OpenTipsUI("支付成功");
                    ObserverNotificationCenter.Instance.PostNotify("OnFreshModelItemInfo");
                }
                else
                {
                    UIManager.Instance.OpenTipsUI("您没有支付");
                }
            }
            else
            {
                UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
            }
        }
        else
        {
            UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
        }
    }

    public void Buy(WXPayResult payreuslt)
    {
        // Passes the WeChat fields one by one, plus the result's ToString as the last argument.
        AppLocalData.Channel.wxpay(payreuslt.partnerid, payreuslt.prepayid, payreuslt.noncestr, payreuslt.timestamp, payreuslt.sign, payreuslt.ToString());
    }

    public void Buy(string payinfo)
    {
        // Hands the Alipay order string from the server straight to the native channel.
        AppLocalData.Channel.alipay(payinfo);
    }
}
