/// <summary>
/// Declares two payment calls: wxpay takes signed order fields and a message name, and alipay takes
/// one info string.
/// </summary>
public interface IChannel
{
    void wxpay(string partnerid, string prepayid, string noncster, string time, string sign,string messageName);

    void alipay(string alipayInfo);
    
}
