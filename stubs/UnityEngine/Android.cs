// Stand-in for Unity's engine (UnityEngine): AndroidJavaClass/AndroidJavaObject and a small table of the phone's plug-ins.
using System;
using System.IO;

namespace UnityEngine
{
    public static class AndroidPlugins
    {
        // WeChat Pay and Alipay always answer that nothing was paid.
        const string CancelMessage = "用户取消支付";

        internal static bool Known(string cls) =>
            cls == Picker || cls == Wechat || cls == Alipay || cls == "com.unity3d.player.UnityPlayer" ||
            cls == "android.media.MediaScannerConnection" || cls == "android.app.Activity";

        const string Picker = "com.kakeragames.unimgpicker.Picker", Wechat = "cn.aoyuntech.nudesign.WechatClass", Alipay = "cn.aoyuntech.nudesign.AlipayClass";

        static void Send(string objectName, string method, string arg) => Engine.Later(() =>
        {
            var target = GameObject.Find(objectName);
            if (target != null) target.SendMessage(method, arg);
            else Debug.LogError("Plug-in answer " + method + ": no object named " + objectName);
        });

        internal static object CallStatic(string cls, string method, object[] args)
        {
            if (cls == Picker && method == "show")
            {
                var file = Environment.GetEnvironmentVariable("PICKER_FILE");
                if (!string.IsNullOrEmpty(file) && File.Exists(file)) Send("Unimgpicker", "OnComplete", Path.GetFullPath(file));
                else Send("Unimgpicker", "OnFailure", "Failed to pick the image.");
            }
            if ((cls == Wechat || cls == Alipay) && method == "GetInstance")
                return new AndroidJavaObject(cls, args.Length > 0 ? args[0] as string : null);
            return null;
        }

        internal static void Call(AndroidJavaObject o, string method)
        {
            if ((o.cls == Wechat && method == "WXPay") || (o.cls == Alipay && method == "Alipay"))
                Send(o.target, "PayResult", CancelMessage);
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        internal readonly string cls, target;

        /// <summary>
        /// The arguments are ignored and no Java object is made; Unity passes them to the Java
        /// constructor.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            if (!AndroidPlugins.Known(className)) throw new Exception("java.lang.ClassNotFoundException: " + className);
            cls = className;
        }
        internal AndroidJavaObject(string className, string target) { cls = className; this.target = target; }

        /// <summary>
        /// Arguments are ignored and only the pay calls do anything, where Unity invokes the named
        /// Java method.
        /// </summary>
        public void Call(string methodName, params object[] args) => AndroidPlugins.Call(this, methodName);
        /// <summary>
        /// Empty here; Unity's Dispose releases the Java object reference.
        /// </summary>
        public void Dispose() { }
        public void CallStatic(string methodName, params object[] args) => AndroidPlugins.CallStatic(cls, methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => AndroidPlugins.CallStatic(cls, methodName, args) is T t ? t : default;
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
        public T GetStatic<T>(string fieldName) =>
            cls == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" && typeof(T) == typeof(AndroidJavaObject)
                ? (T)(object)new AndroidJavaObject("android.app.Activity") : default;
    }
}
