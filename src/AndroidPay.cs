/*
 * Forwards Alipay and WeChat Pay requests from the IChannel interface to two Android Java plugin
 * singletons fetched once in the constructor. The public methods pass their arguments unchanged to
 * the plugins' Alipay and WXPay methods.
 */
using UnityEngine;

public class AndroidPay : IChannel
{
    AndroidJavaObject pluginObject;
	AndroidJavaObject pluginWXObject;
	public AndroidPay(){
		// Each plugin comes from its Java class's static GetInstance, given "SceneController" as
		// its first argument; the WeChat one also takes an app id string.
		pluginWXObject = new AndroidJavaClass("cn.aoyuntech.nudesign.WechatClass").CallStatic<AndroidJavaObject>("GetInstance", "SceneController", "YOUR_WECHAT_APP_ID");
		pluginObject = new AndroidJavaClass("cn.aoyuntech.nudesign.AlipayClass").CallStatic<AndroidJavaObject>("GetInstance", "SceneController");
	}
	
	// --------------------------------接口调用------------------------------------------

    public void alipay(string alipayInfo)
    {
        StartAlipay(alipayInfo);
    }

    public void wxpay(string partnerid, string prepayid, string noncster, string time, string sign, string messageName)
    {
        StartWXpay(partnerid, prepayid, noncster, time, sign, messageName);
    }
	
	// -------------------------------Android相关----------------------------------------
	void StartAlipay(string orderInfo)
    {
        pluginObject.Call("Alipay", orderInfo);
    }

    void StartWXpay(string partnerid,string prepayid,string noncster,string time,string sign,string messageName)
    {
        pluginWXObject.Call("WXPay",partnerid,prepayid,noncster,time,sign,messageName);
    }
}
