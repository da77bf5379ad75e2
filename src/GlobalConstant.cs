/*
 * Groups app-wide constants as static members of nested classes: UI canvas names, server
 * endpoints, URL query suffixes, gray shades and a direction enum. UIManager.OpenUI loads the
 * prefab at Resources/UI/ plus the name, so each UIName value must match a prefab name exactly.
 * Every URL value is built by appending a path to AppLocalData.RealServerName when the nested URL
 * class is initialized.
 */
using UnityEngine;

public class GlobalConstant 
{
    /// <summary>
    /// These are mutable statics, not constants, so changing one at runtime changes which prefab
    /// later OpenUI calls load and cache under.
    /// </summary>
    public static class UIName
    {
        public static string MainViewCanvas = "MainViewCanvas";

        public static string FabricCanvas = "FabricCanvas";

        public static string DetailsCanvas = "DetailsCanvas";

        public static string ModelInventoryView = "ModelInventoryView";

        public static string AddFabricView = "AddFabricView";

        public static string scaleFabricViewCanvas = "scaleFabricViewCanvas";

        public static string PersonalInfoViewCanvas = "PersonalInfoViewCanvas";

        public static string StyleViewCanvas = "StyleViewCanvas";

        public static string PersonalCenterViewCanvas = "PersonalCenterViewCanvas";

        public static string DesignViewCanvas = "DesignViewCanvas";

        public static string FabricManagerViewCanvas = "FabricManagerViewCanvas";

        public static string MagazineViewCanvas = "MagazineViewCanvas";

        public static string FeedbackViewCanvas = "FeedbackViewCanvas";

        public static string SettingsViewCanvas = "SettingsViewCanvas";

        public static string UnderwearViewCanvas = "UnderwearViewCanvas";

        public static string SelectPhotoCanvas = "SelectPhotoCanvas";

        /// <summary>
        /// Net.SendQuestion opens this canvas around each request.
        /// </summary>
        public static string WaitCanvas = "WaitCanvas";

        public static string BtnTipsCanvas = "BtnTipsCanvas";

        /// <summary>
        /// OpenTipsUI opens this lower-case name; TipsCanvas below is a separate key in UIManager's
        /// cache.
        /// </summary>
        public static string tipsCanvas= "tipsCanvas";
  
        public static string CommingSoonCanvas = "CommingSoonCanvas";
        
        public static string AddTextDlgCanvas = "AddTextDlgCanvas";

        /// <summary>
        /// The field name and its value differ: the prefab that loads is StyleView2DCanvas.
        /// </summary>
        public static string style2DView = "StyleView2DCanvas";

        /// <summary>
        /// The value starts with 2DModel, not Model2D.
        /// </summary>
        public static string Model2DDesignCanvas= "2DModelDesignCanvas";

        public static string LoginCanvas = "LoginCanvas";

        public static string RegisterCanvas = "RegisterCanvas";

        public static string FristNavigationCanvas = "FristNavigationCanvas";

        public static string TipsCanvas = "TipsCanvas";
    }

    /// <summary>
    /// Each endpoint is RealServerName plus a path, built once when this class is first used;
    /// Net.Send posts form data to them.
    /// </summary>
    public static class URL
    {
        public static readonly string loginUrl = AppLocalData.RealServerName + "/appuser/login";           //登录
        
        public static readonly string registerUrl = AppLocalData.RealServerName + "/appuser/register";     //注册

        public static readonly string resetPassByCodeUrl = AppLocalData.RealServerName + "/appuser/resetPassByCode"; //重置密码

        public static readonly string phoneCodeUrl = AppLocalData.RealServerName + "/userverify/send"; //获取验证码

        public static readonly string checkCodeUrl = AppLocalData.RealServerName + "/userverify/check"; //验证验证码

        public static readonly string feedbackUrl = AppLocalData.RealServerName + "/feedBack/save";  //反馈意见

        public static readonly string fileUploadUrl = AppLocalData.RealServerName + "/file/upload"; //文件上传

        public static readonly string appInfoUrl = AppLocalData.RealServerName + "/appuser/appInfo"; //软件信息

        public static readonly string appUpdateUrl = AppLocalData.RealServerName + "/appuser/appUpdate"; //软件更新

        /// <summary>
        /// Get2DCategory posts an id field to this endpoint.
        /// </summary>
        public static readonly string ConfigValue = AppLocalData.RealServerName + "/config/info";//查询字典集

        public static readonly string Template2DList = AppLocalData.RealServerName + "/template2d/list";//2d模板查询

        public static readonly string memberPriceFirst = AppLocalData.RealServerName + "/app3dTheMemberPriceSendTimeSyrevik/list"; //会员价格第一次的

        public static readonly string memberPriceAgain = AppLocalData.RealServerName + "/app3dTheMemberPriceSyrevik/list"; //会员价格续费的

        public static readonly string BuyMenberTime = AppLocalData.RealServerName + "/appPurchaseTimeSyrevik/save"; // 购买会员

        public static readonly string BuyMenberTimeInfo = AppLocalData.RealServerName + "/appPurchaseTimeSyrevik/info"; // 购买会员之后的信息获取

        public static readonly string Create2DOrder= AppLocalData.RealServerName + "/template2dIndentMain/create";//创建2d模板订单

        public static readonly string Payment2DModel = AppLocalData.RealServerName + "/template2dIndentMain/payment";//订单支付
        
        public static readonly string Payment2DInfo= AppLocalData.RealServerName + "/template2dIndentMain/info";//支付成功后获取2d模板信息

        public static readonly string Compose2D= AppLocalData.RealServerName + "/template2d/compose";//2d贴片图生成

        public static readonly string composeHD = AppLocalData.RealServerName + "/template2d/composeHD";//2d高清贴片图生成

        public static readonly string Template2dOwnList = AppLocalData.RealServerName + "/template2d/ownList";//我的2d模板

        public static readonly string FabricUpload= AppLocalData.RealServerName + "/app3dFlowerMyUpload/save";//我的上传

        public static readonly string FabricList= AppLocalData.RealServerName + "/app3dFlowerMyUpload/list";//获取我的上传列表
        /// <summary>
        /// Deletion posts to an update route, not to a delete route.
        /// </summary>
        public static readonly string FabricDelete = AppLocalData.RealServerName + "/app3dFlowerMyUpload/update";//删除我的上传


        public static readonly string FabricMuneList= AppLocalData.RealServerName + "/app3dFlowerMyUploadType/list";//获取菜单栏列表

        public static readonly string AddFabricMune = AppLocalData.RealServerName + "/app3dFlowerMyUploadType/save";//添加菜单栏

        public static readonly string DeleteFabridMune = AppLocalData.RealServerName + "/app3dFlowerMyUploadType/delete";//删除菜单栏

        public static readonly string UpdateFabricMenu= AppLocalData.RealServerName + "/app3dFlowerMyUploadType/update";//修改菜单栏
        
    }

    /// <summary>
    /// Both strings begin with '?', so they fit after a URL that has no query part yet.
    /// </summary>
    public static class OssSuffix
    {
        /// <summary>
        /// An alias of AppLocalData.ReducePicture, so the two values always match.
        /// </summary>
        public static readonly string Reduce450 = AppLocalData.ReducePicture;

        public static readonly string Cricle = "?x-oss-process=image/circle,r_100";
    }

    /// <summary>
    /// Each channel is a byte value over 255, for example 155 / 255f ≈ 0.608; the f suffix forces
    /// float division, since integer 155 / 255 would give 0.
    /// </summary>
    public static class MyColor
    {
        public static readonly Color gray155 = new Color(155 / 255f, 155 / 255f, 155 / 255f, 1);

        public static readonly Color gray204 = new Color(204 / 255f, 204 / 255f, 204 / 255f, 1);

        public static readonly Color black31 = new Color(31 / 255f, 31 / 255f, 31 / 255f, 1);

        public static readonly Color black94 = new Color(94 / 255f, 94 / 255f, 94 / 255f, 1);
    }

    /// <summary>
    /// Down is 1, so Up, Left and Right are 2, 3 and 4; casting 0 to this enum matches no named
    /// value.
    /// </summary>
    public enum DirectionBtn { Down = 1, Up, Left, Right }
}
