/// <summary>
/// 主界面URL标记
/// </summary>
public enum AppViews
{
    /// <summary>
    /// Members take implicit ints in order, so inserting one shifts every later value and breaks
    /// any view stored as a number.
    /// </summary>
    MainView, // 首页
    FabricView, // 面料主页
    DetailsView, // 面料编辑页
    ModelInventoryView, // 模特库主页
    AddFabricView, // 面料添加页
    ScaleFabricView, // 面料缩放页
    StyleView,        // 款式页
    PersonalCenterView, //个人中心
    FeedbackView,//意见反馈
    PersonalInfoView, //个人信息
    SettingsView,    //设置
    DesignView,     //作图纯色的界面
    FabricManager,   //面料管理
    MagazineView    //款式杂志
}
