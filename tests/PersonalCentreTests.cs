/*
 * Exercises the personal centre opened from the main scene: profile and VIP status, the member
 * shop, avatar, nickname and description, the fabric manager with its categories and paging,
 * feedback, password reset by texted code, settings and log-out. Centre signs in a new user, opens
 * the centre and returns the phone number the checks look for on screen. PickerGives writes a
 * one-colour PNG and points PICKER_FILE at it, so later picks return that colour; Dispose clears
 * the variable after each test so no pick carries over. View keeps only the screen line of one
 * open canvas, and fabric items are counted by their 面料名称： label.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using DrawingColor = System.Drawing.Color;

public class PersonalCentreTests : AppTest, IDisposable
{
    public PersonalCentreTests(BackendFixture backend) : base(backend)
    {
    }

    /// <summary>
    /// xUnit creates a fresh instance for every test and calls Dispose after it, so this runs once
    /// per test.
    /// </summary>
    public void Dispose()
    {
        Environment.SetEnvironmentVariable("PICKER_FILE", null);
    }

    string Centre()
    {
        string phone = SignedIn();
        Do("click SceneController.OnLoadPersonalCenter");
        return phone;
    }

    // The photo picker answers with a small PNG of one colour.
    void PickerGives(DrawingColor colour)
    {
        // The file is named after the colour, so each colour gets its own file.
        string file = Path.Combine(DataPath, "picked-" + colour.Name + ".png");
        // The data folder may not exist yet when the first pick is set up.
        Directory.CreateDirectory(DataPath);
        using (var bitmap = new System.Drawing.Bitmap(4, 4))
        {
            using (var g = System.Drawing.Graphics.FromImage(bitmap)) g.Clear(colour);
            bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
        }
        // Every later picker call returns this file until another colour is set or Dispose clears
        // the variable.
        Environment.SetEnvironmentVariable("PICKER_FILE", file);
    }

    /// <summary>
    /// Converts 0-255 channels to Unity's 0-1 range with full alpha, so the result compares with a
    /// loaded pixel.
    /// </summary>
    static UnityEngine.Color Colour(DrawingColor c) => new UnityEngine.Color(c.R / 255f, c.G / 255f, c.B / 255f, 1);

    UnityEngine.Color SavedIcon()
    {
        // LoadImage resizes the 1x1 texture to the saved avatar, and its first pixel is returned.
        var t = new Texture2D(1, 1);
        t.LoadImage(File.ReadAllBytes(Path.Combine(DataPath, "user", "iconImage.png")));
        return t.GetPixel(0, 0);
    }

    // The line of one open view (views the scripts left behind without a canvas are not on it).
    string View(string name)
    {
        // Returns an empty string when the view is not open, so Contains checks fail and counts
        // read zero.
        return Screen().Split('\n').FirstOrDefault(l => l.StartsWith("[" + name + "(Clone)]")) ?? "";
    }

    /// <summary>
    /// The avatar is the RawImage on the child named Icon of the personal centre canvas.
    /// </summary>
    static RawImage Icon() => EngineHost.RootObjects.First(r => r.name.StartsWith("PersonalCenterViewCanvas")).transform.Find("Icon").GetComponent<RawImage>();

    void AddFabric()
    {
        // One complete add: open the dialog, pick the photo set by PickerGives, then save it.
        Do("click FabricManagerController.OnAddBttnClick");
        Do("click FabricManagerController.OnAddFabricBttn");
        Do("click SelcetPhotoController.OnPressShowPicker");
        Do("click FabricManagerController.OnSaveFabricImage");
    }

    /// <summary>
    /// Regex.Escape makes the part match literally; matches do not overlap.
    /// </summary>
    static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    [Fact]
    public void ProfileShowsNameRoleAndVipStatusByExpiryAndTimesPaid()
    {
        string phone = Centre();
        // A new user's header shows the phone as the name plus the no-VIP line, and the info view
        // gives the role 设计师.
        Assert.Contains("个人中心 | " + phone + " | 您还没有充值VIP", Screen());
        Do("click PersonalCenterController.OnLoadPersonalInfoView");
        Assert.Contains(phone + " | 设计师", Screen());

        // ExpirationTime holds Unix milliseconds; with a value 10 days ahead, a restart shows that
        // date as yyyy-MM-dd followed by a space.
        string future = DateTimeOffset.Now.AddDays(10).ToUnixTimeMilliseconds().ToString();
        PlayerPrefs.SetString("ExpirationTime", future);
        Host.Start("main", DataPath);
        Do("click SceneController.OnLoadPersonalCenter");
        Assert.Contains("您的VIP将于" + DateTime.Now.AddDays(10).ToString("yyyy-MM-dd") + " ", Screen());

        // A fixed expiry with HowManyTimes set to 2 is shown with the expired wording, as local
        // date and time to the second.
        PlayerPrefs.SetString("ExpirationTime", "1546751446000");
        PlayerPrefs.SetInt("HowManyTimes", 2);
        Host.Start("main", DataPath);
        Do("click SceneController.OnLoadPersonalCenter");
        Assert.Contains("您的VIP已于" + DateTimeOffset.FromUnixTimeMilliseconds(1546751446000).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss") + "到期", Screen());
    }

    [Fact]
    public void MemberCentreListsPricesAndOnlyAPaidPurchaseMovesTheExpiry()
    {
        Centre();
        Do("click PersonalCenterController.OnLoadVipView");
        // Three tiers with their prices, one per line.
        Assert.Contains("月度会员  ¥30.00\n季度会员  ¥78.00\n年度会员  ¥258.00", Screen());

        // Buying when the payment did not go through shows 您没有支付 and leaves the status unchanged,
        // whichever price is selected.
        Do("click MemberCanvasController.OnBuy 1");
        Assert.Contains("[tipsCanvas(Clone)] 您没有支付", Screen());
        Do("click MemberCanvasController.OnSelectPrice 1");
        Do("click MemberCanvasController.OnBuy 2");
        Assert.Contains("[tipsCanvas(Clone)] 您没有支付", Screen());
        Assert.Contains("您还没有充值VIP", Screen());

        // The payment goes through after all and the plug-in answers again.
        Server.MarkMembershipPaid(Server.LastPurchaseId);
        // PayResult carries the plug-in's answer; the server now has the payment, so the app moves
        // the expiry.
        Do("click SceneController.PayResult 支付成功");
        Assert.Contains("[tipsCanvas(Clone)] 支付成功", Screen());
        DateTime expiry = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(PlayerPrefs.GetString("ExpirationTime"))).LocalDateTime;
        // Price 1 is the quarterly tier, so the new expiry should fall three months from now, with
        // two hours allowed either side.
        Assert.InRange(expiry, DateTime.Now.AddMonths(3).AddHours(-2), DateTime.Now.AddMonths(3).AddHours(2));
        Assert.Contains("您的VIP将于" + expiry.ToString("yyyy-MM-dd HH:mm:ss") + "到期", Screen());
        // The one paid purchase sets HowManyTimes to 1.
        Assert.Equal(1, PlayerPrefs.GetInt("HowManyTimes"));

        // Back closes the member panel first, then leaves the centre.
        Do("click PersonalCenterController.OnCloseView");
        Assert.DoesNotContain("支付宝支付", Screen());
        Assert.Contains("[PersonalCenterViewCanvas(Clone)]", Screen());
    }

    [Fact]
    public void AvatarPickedOnEitherScreenIsSavedForgottenAtLogOutAndFetchedAtTheNextLogin()
    {
        string phone = Centre();
        PickerGives(DrawingColor.Red);
        // A red pick from the centre is saved at once, so the file already holds red when the info
        // view opens.
        Do("click PersonalCenterController.OnChangeHeadIcon");
        Do("click SelcetPhotoController.OnPressShowPicker");
        Do("click PersonalCenterController.OnLoadPersonalInfoView");
        Assert.Equal(Colour(DrawingColor.Red), SavedIcon());

        // A blue pick from the info view replaces the saved file.
        PickerGives(DrawingColor.Blue);
        Do("click PersonalInfoViewController.OnChangeHeadIcon");
        Do("click SelcetPhotoController.OnPressShowPicker");
        Do("click PersonalInfoViewController.OnCloseView");
        Assert.Equal(Colour(DrawingColor.Blue), SavedIcon());

        Do("click PersonalCenterController.OnLoadSettingView");
        // Logging out deletes the saved avatar file.
        Do("click SettingsViewController.OnQuit true");
        Assert.False(File.Exists(Path.Combine(DataPath, "user", "iconImage.png")));
        // The next user on the same phone sees no avatar.
        Register(NewPhone(), "pass", false);
        Do("click SceneController.OnLoadPersonalCenter");
        // The next user's Icon has no texture.
        Assert.Null(Icon().texture);
        Do("click PersonalCenterController.OnLoadSettingView");
        Do("click SettingsViewController.OnQuit true");

        // Logging in again as the first user fetches blue back into the file and into the centre's
        // icon.
        LogIn(phone, "pass");
        Assert.Equal(Colour(DrawingColor.Blue), SavedIcon());
        Do("click SceneController.OnLoadPersonalCenter");
        Assert.Equal(Colour(DrawingColor.Blue), ((Texture2D)Icon().texture).GetPixel(0, 0));
    }

    [Fact]
    public void NicknameAndDescriptionAreSavedAnEmptyEntryIgnoredAndTheNicknameSent()
    {
        string phone = Centre();
        Do("click PersonalCenterController.OnLoadPersonalInfoView");
        // ONChangeValue true edits the name, prefilled with the phone; false edits the
        // description.
        Do("click PersonalInfoViewController.ONChangeValue true");
        Assert.Contains("请输入用户名 | <" + phone + ">", Screen());
        Do("type PersonalInfoViewController.currText Alice");
        Do("click PersonalInfoViewController.OnSaveInfo currText");
        Do("click PersonalInfoViewController.ONChangeValue false");
        Do("type PersonalInfoViewController.currText 专做衬衫和连衣裙的独立设计师，有十年以上经验");
        Do("click PersonalInfoViewController.OnSaveInfo currText");
        // The label shows the description's first 20 characters: the 22-character text loses its
        // last two, 经验, and the full text stays in UserDescription.
        Assert.Contains("Alice | 设计师 | 专做衬衫和连衣裙的独立设计师，有十年以上\n", Screen());
        Assert.Equal("专做衬衫和连衣裙的独立设计师，有十年以上经验", PlayerPrefs.GetString("UserDescription"));

        Do("click PersonalInfoViewController.ONChangeValue true");
        // An empty name is ignored, and UserName stays Alice.
        Do("type PersonalInfoViewController.currText ");
        Do("click PersonalInfoViewController.OnSaveInfo currText");
        Assert.Equal("Alice", PlayerPrefs.GetString("UserName"));
        // Saving the name again keeps the whole description, not the label's cut.
        Do("click PersonalInfoViewController.ONChangeValue true");
        Do("type PersonalInfoViewController.currText Alice");
        Do("click PersonalInfoViewController.OnSaveInfo currText");
        Assert.Equal("专做衬衫和连衣裙的独立设计师，有十年以上经验", PlayerPrefs.GetString("UserDescription"));
        Do("click PersonalInfoViewController.OnCloseView");
        Assert.Contains("个人中心 | Alice |", Screen());

        // After a fresh login the name still shows, which means it reached the server.
        LogIn(phone, "pass");
        Do("click SceneController.OnLoadPersonalCenter");
        Assert.Contains("个人中心 | Alice |", Screen());
    }

    [Fact]
    public void FabricAddedFromAPhotoIsListedAndADeletedOneIsGone()
    {
        Centre();
        Do("click PersonalCenterController.OnLoadFabricManagerView");
        // A new user has only 默认, with nothing in it.
        Assert.Contains("默认 | 暂无内容", View("FabricManagerViewCanvas"));

        PickerGives(DrawingColor.Green);
        // Two adds with the green photo give two listed items.
        AddFabric();
        AddFabric();
        Assert.Equal(2, Count(View("FabricManagerViewCanvas"), "面料名称："));

        // Deleting one and reopening the manager leaves one.
        Do("tap 删除");
        Do("click FabricManagerController.OnCloseView");
        Do("click PersonalCenterController.OnLoadFabricManagerView");
        Assert.Equal(1, Count(View("FabricManagerViewCanvas"), "面料名称："));
    }

    [Fact]
    public void FabricListShowsTenAPageForTheChosenCategory()
    {
        Centre();
        Do("click PersonalCenterController.OnLoadFabricManagerView");
        PickerGives(DrawingColor.Green);
        // Eleven fabrics go into 默认, the category selected when the manager opens.
        for (int i = 0; i < 11; i++) AddFabric();
        // Creates 棉布 from the group manager, leaves it, selects 棉布 and adds one fabric there.
        Do("click FabricManagerController.OnManagerCatg");
        Do("click FabricManagerController.OnAddBttnClick");
        Do("type FabricManagerController.menuText 棉布");
        Do("click FabricManagerController.OnSaveCateg menuText");
        Do("click FabricManagerController.OnCloseView");
        Do("tap 棉布");
        AddFabric();

        // After that add the list shows ten items with both page buttons, and the next page holds
        // one.
        Assert.Equal(10, Count(View("FabricManagerViewCanvas"), "面料名称："));
        Assert.Contains("上一页 | 下一页", View("FabricManagerViewCanvas"));
        Do("click FabricManagerController.OnClickNextBtn");
        Assert.Equal(1, Count(View("FabricManagerViewCanvas"), "面料名称："));
        // 棉布 holds the single fabric added to it and has no next page.
        Do("tap 棉布");
        Assert.Equal(1, Count(View("FabricManagerViewCanvas"), "面料名称："));
        Assert.DoesNotContain("下一页", View("FabricManagerViewCanvas"));

        // Back from managing the groups: the first category from its first page, highlighted.
        Do("tap 默认");
        Do("click FabricManagerController.OnClickNextBtn");
        Do("click FabricManagerController.OnManagerCatg");
        Do("click FabricManagerController.OnCloseView");
        Assert.Equal(10, Count(View("FabricManagerViewCanvas"), "面料名称："));
        Do("tap 棉布");
        Do("click FabricManagerController.OnManagerCatg");
        Do("click FabricManagerController.OnCloseView");
        // The second Image of each button, counting inactive ones, is its highlight; only the
        // first button's is active.
        Assert.Equal(new[] { true, false }, CategoryButtons().Select(b => b.GetComponentsInChildren<Image>(true)[1].gameObject.activeSelf));

        // Two categories chosen before the first one's fabrics arrive: only the second's show.
        CategoryButtons()[0].onClick.Invoke();
        CategoryButtons()[1].onClick.Invoke();
        EngineHost.RunUntilIdle();
        Assert.Equal(1, Count(View("FabricManagerViewCanvas"), "面料名称："));
    }

    /// <summary>
    /// The category buttons under Main/Categories of the manager canvas, in the order they are
    /// shown.
    /// </summary>
    static Button[] CategoryButtons() => EngineHost.RootObjects.First(r => r.name == "FabricManagerViewCanvas(Clone)").transform.Find("Main/Categories").GetComponentsInChildren<Button>();

    [Fact]
    public void CategoriesAreAddedRenamedAndDeletedButTheFirstKeepsNoDeleteButton()
    {
        Centre();
        Do("click PersonalCenterController.OnLoadFabricManagerView");
        Do("click FabricManagerController.OnManagerCatg");
        // In group management the first category shows only 编辑, with no 删除.
        Assert.EndsWith("默认 | 编辑", View("FabricManagerViewCanvas").Trim());

        // The dialog's text reaches OnSaveCateg as a Text: typed into one of the controller's.
        Do("click FabricManagerController.OnAddBttnClick");
        // An empty name is refused with a tip.
        Do("type FabricManagerController.menuText ");
        Do("click FabricManagerController.OnSaveCateg menuText");
        Assert.Contains("[tipsCanvas(Clone)] 请填写类别名", Screen());
        // A name already in use is refused.
        Do("type FabricManagerController.menuText 默认");
        Do("click FabricManagerController.OnSaveCateg menuText");
        Assert.Contains("[tipsCanvas(Clone)] 类别已存在", Screen());
        Do("type FabricManagerController.menuText 棉布");
        Do("click FabricManagerController.OnSaveCateg menuText");
        // A new category gets both 编辑 and 删除.
        Assert.Contains("默认 | 编辑 | 棉布 | 编辑 | 删除", Screen());

        // #1 picks the second 编辑, the one belonging to 棉布.
        Do("tap 编辑#1");
        Do("type FabricManagerController.menuText 麻布");
        Do("click FabricManagerController.OnSaveCateg menuText");
        Do("click FabricManagerController.OnCloseView");
        // The rename shows in the manager's category row.
        Assert.Contains("面料中心 | 添加 | 默认 | 麻布 |", View("FabricManagerViewCanvas"));

        Do("click FabricManagerController.OnManagerCatg");
        // The only 删除 belongs to 麻布, so deleting it leaves 默认 and its empty list.
        Do("tap 删除");
        Do("click FabricManagerController.OnCloseView");
        Assert.Contains("面料中心 | 添加 | 默认 | 暂无内容", View("FabricManagerViewCanvas"));
    }

    [Fact]
    public void FeedbackIsSentOnlyWithTextAndAPicture()
    {
        string phone = Centre();
        Do("click PersonalCenterController.OnLoadFeedbackView");
        // Text with no picture is not sent.
        Do("type FeedbackViewController.fBacktext 保存太慢");
        Do("click FeedbackViewController.OnKeepChange");
        PickerGives(DrawingColor.Yellow);
        // A picture with no text typed in this view is not sent either.
        Do("click PersonalCenterController.OnLoadFeedbackView");
        Do("click Kakera.PickerController.OnPressShowPicker");
        Do("click FeedbackViewController.OnKeepChange");
        // Checked on the server: nothing from this phone so far.
        Assert.DoesNotContain(Server.Feedbacks, f => f["phone"] == phone);

        Do("click PersonalCenterController.OnLoadFeedbackView");
        // The user turns the 建议 toggle on.
        EngineHost.RootObjects.First(r => r.name.StartsWith("FeedbackViewCanvas")).transform.Find("Types/Advice").GetComponent<Toggle>().isOn = true;
        Do("type FeedbackViewController.fBacktext 保存太慢");
        Do("click Kakera.PickerController.OnPressShowPicker");
        Do("click FeedbackViewController.OnKeepChange");

        var sent = Server.Feedbacks.Single(f => f["phone"] == phone);
        // The 建议 toggle is sent as feedbackType 2.
        Assert.Equal("2", sent["feedbackType"]);
        Assert.Equal("保存太慢", sent["content"]);
        var picture = new Texture2D(1, 1);
        // The uploaded picture is fetched back by its picUrl and still has the picked yellow.
        picture.LoadImage(Server.GetFile(sent["picUrl"]));
        Assert.Equal(Colour(DrawingColor.Yellow), picture.GetPixel(0, 0));
        // Sending returns to the personal centre.
        Assert.Contains("[PersonalCenterViewCanvas(Clone)]", Screen());
    }

    [Fact]
    public void PasswordChangedByTextedCodeSignsInInsteadOfTheOldOne()
    {
        string phone = Centre();
        Do("click PersonalCenterController.OnLoadSettingView");
        Do("click SettingsViewController.OnChangePassword");
        // Server.LastCode gives the code the backend sent to this phone.
        Do("click SettingsViewController.OnSendCodeResquest");
        Do("type SettingsViewController.registerCodeField " + Server.LastCode(phone));
        Do("click SettingsViewController.OnVerifyCode");
        Do("type SettingsViewController.newPasswordField new");
        Do("type SettingsViewController.newPasswordReField new");
        Do("click SettingsViewController.OnRegisterResetToServer");
        // After the reset the settings view is back, with the phone shown.
        Assert.Contains("设置 | " + phone + " | 修改密码 | 关于我们 | 使用帮助 | 退出登录\n", Screen());

        // The old password is refused, and the new one reaches the main scene with its
        // SceneController.
        LogIn(phone, "pass");
        Assert.Contains("密码错误", Screen());
        LogIn(phone, "new");
        Assert.Contains(EngineHost.RootObjects, r => r.name == "SceneController");
    }

    [Fact]
    public void PasswordChangeChecksItsFieldsAndTheCode()
    {
        string phone = Centre();
        Do("click PersonalCenterController.OnLoadSettingView");
        Do("click SettingsViewController.OnChangePassword");
        // The phone field starts filled with the user's number.
        Assert.Contains("<" + phone + ">", Screen());
        Do("type SettingsViewController.registerPhoneField ");
        Do("click SettingsViewController.OnSendCodeResquest");
        Assert.Contains("手机号码是空的", Screen());
        Do("type SettingsViewController.registerPhoneField " + phone);
        Do("click SettingsViewController.OnVerifyCode");
        Assert.Contains("手机号码或验证码是空的", Screen());
        Do("click SettingsViewController.OnSendCodeResquest");
        // The resend countdown shows a value from 50 to 59 seconds.
        Assert.Matches("5[0-9]秒", Screen());
        // Picks whichever of 000000 and 111111 differs from the real code, so the entry is always
        // wrong.
        Do("type SettingsViewController.registerCodeField " + (Server.LastCode(phone) == "000000" ? "111111" : "000000"));
        Do("click SettingsViewController.OnVerifyCode");
        Assert.Contains("验证码错误", Screen());

        Do("type SettingsViewController.registerCodeField " + Server.LastCode(phone));
        Do("click SettingsViewController.OnVerifyCode");
        Do("type SettingsViewController.newPasswordField a");
        Do("type SettingsViewController.newPasswordReField b");
        Do("click SettingsViewController.OnRegisterResetToServer");
        // Two different new passwords are refused with a tip.
        Assert.Contains("两次密码不一致", Screen());
        Do("type SettingsViewController.newPasswordField ");
        Do("type SettingsViewController.newPasswordReField ");
        Do("click SettingsViewController.OnRegisterResetToServer");
        // Empty password fields get the empty-parameter tip.
        Assert.Contains("参数不能是空的", Screen());
    }

    [Fact]
    public void SettingsShowAboutAndHelpLogOutToTheLoginSceneAndQuit()
    {
        string phone = Centre();
        Do("click PersonalCenterController.OnLoadSettingView");
        // false opens 关于我们 and true opens 使用帮助.
        Do("click SettingsViewController.OnShowInfoPanel false");
        Assert.Contains("[SettingsViewCanvas(Clone)] 设置 | 关于我们\n", Screen());
        Do("click SettingsViewController.OnCloseView");
        Do("click SettingsViewController.OnShowInfoPanel true");
        Assert.Contains("[SettingsViewCanvas(Clone)] 设置 | 使用帮助\n", Screen());
        Do("click SettingsViewController.OnCloseView");

        // Logging out clears LoginSuccessful, so a restart of the main scene lands on the login
        // canvas.
        Do("click SettingsViewController.OnQuit true");
        Assert.Contains("[LoginCanvas] 登录", Screen());
        Assert.Equal(0, PlayerPrefs.GetInt("LoginSuccessful"));
        Host.Start("main", DataPath);
        Assert.Contains(EngineHost.RootObjects, r => r.name == "LoginCanvas");

        LogIn(phone, "pass");
        Do("click SceneController.OnLoadPersonalCenter");
        Do("click PersonalCenterController.OnLoadSettingView");
        // OnQuit false asks the engine to quit instead of logging out.
        Do("click SettingsViewController.OnQuit false");
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void MagazineCentreIsComingSoon()
    {
        Centre();
        Do("click PersonalCenterController.OnLoadMagazineCenter");
        // The magazine centre only shows the 敬请期待 placeholder view.
        Assert.Contains("[CommingSoonCanvas(Clone)] 敬请期待", Screen());
    }
}
