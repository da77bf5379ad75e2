/*
 * Covers the main scene: starting into the template list, paging its categories, opening free, VIP
 * and paid templates, and saving the composed picture. Tests drive the app with Do commands and
 * read the visible text with Screen. Server helpers mark payments as taken, so each purchase path
 * is checked both before and after the server has the payment. Unreachable services are simulated
 * by rewriting APP_HOSTS, which each test restores in a finally block. The last test builds a
 * single fabric item on its own and gives it a preview address that does not answer.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MainSceneTests : AppTest
{
    public MainSceneTests(BackendFixture backend) : base(backend)
    {
    }

    [Fact]
    public void StartKeepsTheSignInAndOpensTheListOrShowsTheNetworkError()
    {
        SignedIn();
        // Restarting the main scene with the saved sign-in goes straight to the style list, with
        // its categories and price labels.
        Host.Start("main", DataPath);
        Assert.Contains("[StyleViewCanvas(Clone)] 款式 | 上衣 | 连衣裙 | 家纺 | 免费 | VIP | ¥12.50", Screen());

        string hosts = Environment.GetEnvironmentVariable("APP_HOSTS");
        // Both the catalog host and the app server are pointed at a local address where nothing
        // answers.
        Environment.SetEnvironmentVariable("APP_HOSTS", "www.catalogservice.example=http://127.0.0.1:9,www.server.example=http://127.0.0.1:9");
        try
        {
            Host.Start("main", DataPath);

            // That start shows the network error instead of the list.
            Assert.Contains("网络断开连接", Screen());
            Assert.DoesNotContain("StyleViewCanvas", Screen());
        }
        finally
        {
            Environment.SetEnvironmentVariable("APP_HOSTS", hosts);
        }
    }

    [Fact]
    public void CategoriesAndPagesReloadTheCardsWithTheirThumbnails()
    {
        SignedIn();
        // Takes the first card's thumbnail texture; a red channel of 240 at its first pixel shows
        // that a picture was loaded into the card.
        var thumb = (Texture2D)EngineHost.RootObjects.First(r => r.name == "StyleViewCanvas(Clone)").GetComponentInChildren<ClothesImageCtrl>().GetComponentInChildren<RawImage>().texture;
        Assert.Equal(240, Mathf.RoundToInt(thumb.GetPixel(0, 0).r * 255));

        Do("tap 连衣裙");
        // 连衣裙 lists a free card and one at ¥20.00, followed by the page buttons.
        Assert.Contains("家纺 | 免费 | ¥20.00 | 上一页", Screen());

        Do("click StyleViewController.OnClickNextBtn");
        // The next page has no cards, and going back reloads the first page's two.
        Assert.Contains("家纺 | 上一页", Screen());
        Do("click StyleViewController.OnClickLastBtn");
        Assert.Contains("家纺 | 免费 | ¥20.00 | 上一页", Screen());
    }

    [Fact]
    public void AFreeTemplateOpensOnTheMainViewAndTheListComesBack()
    {
        SignedIn();
        Do("click ClothesImageCtrl#0.OnClickCloth");
        string screen = Screen();
        Assert.Contains("[MainViewCanvas]", screen);
        Assert.Contains("[FabricCanvas(Clone)]", screen);
        Assert.DoesNotContain("StyleViewCanvas", screen);
        // No 恢复 entry is shown right after opening.
        Assert.DoesNotContain("恢复", screen);
        Material first = Player.Instance.curMaterial;
        // The 2D model is read from the template picture, and the material's main texture starts
        // transparent at its first pixel.
        Assert.Equal(240, Mathf.RoundToInt(Player.Instance.cur2DModel.GetPixel(0, 0).r * 255));
        Assert.Equal(0, ((Texture2D)first.mainTexture).GetPixel(0, 0).a);

        Do("click SceneController.OnLoadStyleView");
        screen = Screen();
        Assert.Contains("[StyleViewCanvas(Clone)] 款式 | 上衣", screen);
        Assert.DoesNotContain("[MainViewCanvas]", screen);
        Assert.DoesNotContain("FabricCanvas", screen);

        Do("click ClothesImageCtrl#0.OnClickCloth");
        // Reopening a template builds a new material instead of reusing the first one.
        Assert.NotSame(first, Player.Instance.curMaterial);
    }

    [Fact]
    public void AVipTemplateSendsAnExpiredUserToTheMemberPanelAndBackThenOpensForAMember()
    {
        string phone = SignedIn();
        Do("click ClothesImageCtrl#1.OnClickCloth");
        Assert.Contains("该模型是VIP模型，是否前往充值VIP", Screen());
        // Accepting the prompt opens the personal centre on the VIP offer.
        Do("click BtnTipsController.okBtn");
        Assert.Contains("个人中心", Screen());
        Assert.Contains("开通VIP，畅享全部模板", Screen());

        // The first two Escapes step back to the main view, and the third returns to the style
        // list.
        Do("press Escape");
        Do("press Escape");
        Assert.StartsWith("[MainViewCanvas]", Screen());
        Do("press Escape");
        Assert.Contains("[StyleViewCanvas(Clone)]", Screen());

        // Orders membership 11 straight from the server with the stored token; the "id" in the
        // reply is the purchase that MarkMembershipPaid then records as paid.
        string reply = Encoding.UTF8.GetString(new System.Net.WebClient().UploadValues(Server.BaseUrl + "/appPurchaseTimeSyrevik/save",
            new NameValueCollection { { "token", PlayerPrefs.GetString("Token") }, { "id", "11" } }));
        Server.MarkMembershipPaid(int.Parse(Regex.Match(reply, "\"id\":(\\d+)").Groups[1].Value));
        // Logging in again fetches the new membership state, after which the VIP template opens.
        LogIn(phone, "pass");
        Do("click ClothesImageCtrl#1.OnClickCloth");
        Assert.Contains("[FabricCanvas(Clone)]", Screen());
    }

    [Fact]
    public void APaidTemplateIsOrderedAndOnlyOwnedOnceTheServerHasThePayment()
    {
        SignedIn();
        Do("click ClothesImageCtrl#2.OnClickCloth");
        Assert.Contains("该模型是付费模型，是否前往购买", Screen());
        Do("click BtnTipsController.okBtn");
        Assert.Contains("选择支付方式 | 支付宝 | 微信", Screen());
        // Closing the payment choice counts as not paid: a tip shows and the card keeps its price.
        Do("click BtnTipsController.closeBtn");
        Assert.Contains("您没有支付", Screen());
        Assert.Contains("¥12.50", Screen());

        // Runs 100 frames before trying again.
        Do("frames 100");
        Do("click ClothesImageCtrl#2.OnClickCloth");
        Do("click BtnTipsController.okBtn");
        // Tap 支付宝 and, while the pay plug-in is open, have the server take the payment.
        var before = UIManager.Instance.myCallBack;
        // Invokes the dialog's Ok button directly, which takes the 支付宝 path.
        EngineHost.RootObjects.First(r => r.name == "BtnTipsCanvas(Clone)").GetComponentsInChildren<Button>().First(b => b.name == "Ok").onClick.Invoke();
        // Waits for the pay plug-in to set its callback: at most 1000 rounds of one frame plus a 5
        // ms sleep, ending as soon as myCallBack differs from its value before the tap.
        for (int i = 0; i < 1000 && UIManager.Instance.myCallBack == before; i++)
        {
            EngineHost.RunFrames(1);
            System.Threading.Thread.Sleep(5);
        }
        // The order is marked paid only once the callback is in place; after the engine goes idle,
        // the card shows as owned.
        Server.MarkOrderPaid(Server.LastOrderId);
        EngineHost.RunUntilIdle();
        Assert.Contains("支付成功", Screen());
        Assert.Contains("VIP | 拥有", Screen());

        Do("click ClothesImageCtrl#2.OnClickCloth");
        Assert.Contains("[FabricCanvas(Clone)]", Screen());
    }

    [Fact]
    public void TheComposedPictureIsSavedAndAFailedDownloadOfItSavesNothing()
    {
        SignedIn();
        Do("click ClothesImageCtrl#0.OnClickCloth");
        string png = Path.Combine(DataPath, "silk.png");
        // A new blank 40x20 texture encoded as PNG is used as the fabric.
        File.WriteAllBytes(png, new Texture2D(40, 20).EncodeToPNG());
        AddFabric(png);
        Do("tap FabricButton(Clone)");
        Do("click SceneController.OnLoadMagazineView");
        string magazine = Path.Combine(DataPath, "magazine");
        // The first compose writes exactly one file.
        Assert.Single(Directory.GetFiles(magazine));

        // The server composes, but nothing answers at the address of the composed picture.
        string hosts = Environment.GetEnvironmentVariable("APP_HOSTS");
        // Appends a mapping that sends the app server's host and port to an address where nothing
        // answers, keeping the mappings already there.
        Environment.SetEnvironmentVariable("APP_HOSTS", hosts + "," + new Uri(Server.BaseUrl).Authority + "=http://127.0.0.1:9");
        try
        {
            Do("frames 100");
            Do("click SceneController.OnLoadMagazineView");
        }
        finally
        {
            Environment.SetEnvironmentVariable("APP_HOSTS", hosts);
        }
        // Neither the saved message nor an empty file: every file in the folder has content.
        Assert.DoesNotContain("已保存至相册", Screen());
        Assert.All(Directory.GetFiles(magazine), f => Assert.NotEqual(0, new FileInfo(f).Length));
    }

    // The other version's fabric item, on an object of its own: a preview that fails to load is
    // neither shown nor handed on as the chosen fabric.
    [Fact]
    public void AFabricItemWhosePreviewFailsShowsAndChoosesNothing()
    {
        Host.Start("login", DataPath);
        // Builds one object carrying a FabItemCtrl and takes that component.
        var item = EngineHost.BuildScene("FabItem : FabItemCtrl")[0].GetComponent<FabItemCtrl>();
        object[] chosen = null;
        ObserverNotificationCenter.Instance.AddObserver(item, "ChangeFabric", args => chosen = args);
        // The preview address has nothing answering at it, so the load fails.
        item.SetInfo(new MyFabric { preview = "http://127.0.0.1:9/silk.png" }, true);
        EngineHost.RunUntilIdle();
        // A click after the failed load must not send ChangeFabric.
        item.OnClickFabBtn();
        ObserverNotificationCenter.Instance.RemoveObserver(item, "ChangeFabric");
        Assert.Null(chosen);
        Assert.Null(item.GetComponentInChildren<RawImage>().texture);
    }
}
