/*
 * Serializable containers for a payment response: a status and message envelope whose result holds
 * a group of WX pay parameters, an aliPay string and an id.
 */
using System;

[Serializable]
public class PayData
{
    public string action;
    public string e_msg;
    public int status;
    public string msg;
    public PayResultData result;
}

[Serializable]
public class PayResultData
{
    public WXPayResult wxPay;
    public string aliPay;
    public int id;
}

[Serializable]
public class WXPayResult
{
    public string package;
    public string appid;
    public string sign;
    public string partnerid;
    public string prepayid;
    public string noncestr;
    public string timestamp;
}
