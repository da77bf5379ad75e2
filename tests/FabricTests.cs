/*
 * Drives the fabric part of the app through its UI commands and checks the results on screen, in
 * the shared Player state and on disk. It covers adding a fabric from a picked photo into a
 * category, paging the fabric list, fitting, scaling and moving the fabric on the model, composing
 * the final image, and reading user texture files at start. Most tests first open the free
 * template, add a generated two-colour picture and tap its tile, so later steps can read the
 * chosen fabric's material through Player.Instance. The photo picker is steered through
 * PICKER_FILE and server hosts through APP_HOSTS, each set just around the step that needs it and
 * put back afterwards. Post reaches the same backend directly with the stored token, making server
 * changes the app only sees when it reloads.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using UnityEngine;
using Xunit;

public class FabricTests : AppTest
{
    public FabricTests(BackendFixture backend) : base(backend)
    {
    }

    // A new user with the free template open: the model image shows and the fabric view opens.
    void OpenTemplate()
    {
        SignedIn();
        Do("click ClothesImageCtrl#0.OnClickCloth");
    }

    // A 40x20 picture under the test's data folder: its left half red, its right half blue.
    string Picture()
    {
        // Written to the same path on every call, so each call overwrites the previous picture and
        // returns the same file name.
        string file = Path.Combine(DataPath, "fabric.png");
        using (var bmp = new Bitmap(40, 20))
        {
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(System.Drawing.Color.Red);
                // Clear paints the whole 40x20 bitmap red, then columns 20 to 39 are filled blue,
                // so the colour split falls exactly at the middle column.
                g.FillRectangle(Brushes.Blue, 20, 0, 20, 20);
            }
            bmp.Save(file);
        }
        return file;
    }

    void AddFabric()
    {
        // Adds the generated two-colour picture through the AddFabric(string) overload.
        AddFabric(Picture());
    }

    // A call to the server as the signed-in user, from elsewhere than this app.
    void Post(string path, params string[] fields)
    {
        // The token the app stored at sign-in goes into the form first, so the server treats the
        // call as this user's.
        var form = new System.Collections.Specialized.NameValueCollection { ["token"] = PlayerPrefs.GetString("Token") };
        // The remaining arguments are read as name, value pairs: fields[0] is a name and fields[1]
        // its value, and so on; a repeated name overwrites the earlier value.
        for (int i = 0; i < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
        // UploadValues sends the form as a POST and the reply is not read; an error status
        // surfaces as a WebException and fails the test.
        using (var web = new WebClient()) web.UploadValues(Server.BaseUrl + path, form);
    }

    /// <summary>
    /// Both helpers read the _FabTex slot of the current material, and the tests compare their text
    /// form with two decimals, e.g. "(1.00, 3.00)".
    /// </summary>
    static string Scale() => Player.Instance.curMaterial.GetTextureScale("_FabTex").ToString();

    static string Offset() => Player.Instance.curMaterial.GetTextureOffset("_FabTex").ToString();

    /// <summary>
    /// First throws when no fabric view is open, which fails the test at that point.
    /// </summary>
    static GameObject FabricView() => EngineHost.RootObjects.First(r => r.name == "FabricCanvas(Clone)");

    [Fact]
    public void AddingAFabricFromAPhotoUploadsItIntoTheChosenCategory()
    {
        OpenTemplate();
        // Saving with no photo chosen leaves the category list unchanged: only 默认 and the add
        // prompt.
        Do("click FabricViewController.OnAddFabricClick");
        Do("click AddFabricController.OnKeepChange");
        Assert.Contains("[FabricCanvas(Clone)] 面料 | 默认 | 请添加面料", Screen());

        string big = Path.Combine(DataPath, "big.png");
        // SetLength makes a file of exactly 20 x 1024 x 1024 = 20,971,520 bytes, and the 20MB
        // limit message is expected for it, so a file right at the limit is refused and the
        // placeholder stays.
        using (var f = File.Create(big)) f.SetLength(20 * 1024 * 1024);
        Do("click FabricViewController.OnAddFabricClick");
        Do("click AddFabricController.OnAddFabricBttn");
        // PICKER_FILE is set only for the picker call and cleared straight after, so later picks
        // cannot reuse the oversized file.
        Environment.SetEnvironmentVariable("PICKER_FILE", big);
        Do("click SelcetPhotoController.OnPressShowPicker");
        Environment.SetEnvironmentVariable("PICKER_FILE", null);
        Assert.Contains("每张图片最大20MB", Screen());
        Assert.Contains("点击添加面料图片", Screen());
        Do("click SelcetPhotoController.OnClickCloseBtn");
        Do("click AddFabricController.OnCloseView");

        // 夏季 is created on the server behind the app's back; dropdown entry 1 chosen below is
        // expected to be it, after 默认 at 0.
        Post("/app3dFlowerMyUploadType/save", "typeName", "夏季");
        Environment.SetEnvironmentVariable("PICKER_FILE", Picture());
        Do("click FabricViewController.OnAddFabricClick");
        Do("click AddFabricController.OnAddFabricBttn");
        Do("click SelcetPhotoController.OnPressShowPicker");
        Environment.SetEnvironmentVariable("PICKER_FILE", null);
        // The placeholder disappearing shows that the picked photo was taken.
        Assert.DoesNotContain("点击添加面料图片", Screen());
        Do("click AddFabricController.clothesCategDropDown 1");
        Do("click AddFabricController.OnKeepChange");

        // The success tip, the new category in the fabric view and exactly one fabric under 夏季
        // together show that the upload landed in the chosen category.
        Assert.Contains("添加面料成功！", Screen());
        Assert.Contains("[FabricCanvas(Clone)] 面料 | 默认 | 夏季 | 请添加面料", Screen());
        Do("tap 夏季");
        Assert.Single(FabricView().GetComponentsInChildren<FRawImageController>());
    }

    [Fact]
    public void ATileDressesTheModelAndFabricsPageTenAtATime()
    {
        OpenTemplate();
        AddFabric();
        // Tapping the tile makes the fabric current, so curTempFab holds the preview reused by the
        // ten uploads below.
        Do("tap FabricButton(Clone)");
        // With the one fabric added above, the default category now holds 11, which pages as 10
        // and then 1.
        for (int i = 0; i < 10; i++)
            Post("/app3dFlowerMyUpload/save", "flowerTyoe", "0", "preview", Player.Instance.curTempFab, "sizeWidth", "40", "sizeHeight", "20");
        Post("/app3dFlowerMyUploadType/save", "typeName", "夏季");
        // Opening and closing the add dialog reloads the fabric view, so the posted fabrics and
        // category appear.
        Do("click FabricViewController.OnAddFabricClick");
        Do("click AddFabricController.OnCloseView");
        // label finds a page button by its visible text; on the first page 上一页 is gray and 下一页
        // black, the reverse on the last.
        Func<string, UnityEngine.UI.Text> label = text => FabricView().GetComponentsInChildren<UnityEngine.UI.Text>().First(t => t.text == text);
        Assert.Equal(10, FabricView().GetComponentsInChildren<FRawImageController>().Length);
        Assert.Equal(UnityEngine.Color.gray, label("上一页").color);
        Assert.Equal(UnityEngine.Color.black, label("下一页").color);

        // Page two holds the eleventh fabric alone and has no further page.
        Do("click FabricViewController.OnClickNextBtn");
        Assert.Single(FabricView().GetComponentsInChildren<FRawImageController>());
        Assert.Equal(UnityEngine.Color.black, label("上一页").color);
        Assert.Equal(UnityEngine.Color.gray, label("下一页").color);
        Do("click FabricViewController.OnClickLastBtn");
        Assert.Equal(10, FabricView().GetComponentsInChildren<FRawImageController>().Length);
        // Next and back again before the first page arrives: only the page asked for last shows.
        var view = FabricView().GetComponent<FabricViewController>();
        view.OnClickNextBtn();
        view.OnClickLastBtn();
        EngineHost.RunUntilIdle();
        Assert.Equal(10, FabricView().GetComponentsInChildren<FRawImageController>().Length);

        Do("tap FabricButton(Clone)");
        // 40x20 on the 200x300 template: once across, three times down.
        Assert.Equal("(1.00, 3.00)", Scale());
        // The current fabric texture keeps the picture's 40 px width, and the current fabric's
        // preview matches the one stored as current.
        Assert.Equal(40, Player.Instance.curFab.width);
        Assert.Equal(Player.Instance.curFabricData.preview, Player.Instance.curTempFab);

        // The new 夏季 category has no fabrics, so the list is empty and only its add prompt shows.
        Do("tap 夏季");
        Assert.Empty(FabricView().GetComponentsInChildren<FRawImageController>());
        Assert.Contains("夏季 | 请添加面料", Screen());
    }

    [Fact]
    public void WithNoCategoryLeftTheFabricViewCreatesTheDefaultOne()
    {
        OpenTemplate();
        AddFabric();
        // The default category is removed elsewhere (another device).
        Post("/app3dFlowerMyUploadType/delete", "id", "0");

        // Reopening the view reloads the categories; with none returned, 默认 is expected to be
        // created again.
        Do("click FabricViewController.OnAddFabricClick");
        Do("click AddFabricController.OnCloseView");

        Assert.Contains("[FabricCanvas(Clone)] 面料 | 默认 | 请添加面料", Screen());
    }

    [Fact]
    public void TheSliderScalesTheFabricCloseRestoresAndAPinchScalesToo()
    {
        OpenTemplate();
        AddFabric();
        Do("tap FabricButton(Clone)");

        Do("click FabricViewController.OnScaleClick");
        Assert.Contains("[scaleFabricViewCanvas(Clone)] 面料缩放 | <50>", Screen());
        // The panel opened at 50 with scale (1, 3); a slider value of 2.5 shows as 25, and halving
        // the shown value from 50 to 25 doubles both scale components to (2, 6).
        Do("click ScaleFabricController.OnSliderChange 2.5");
        Assert.Contains("<25>", Screen());
        Assert.Equal("(2.00, 6.00)", Scale());
        // Closing without keeping restores the scale the panel opened with.
        Do("click ScaleFabricController.OnCloseView");
        Assert.Equal("(1.00, 3.00)", Scale());
        Assert.Contains("[FabricCanvas(Clone)]", Screen());

        Do("click FabricViewController.OnScaleClick");
        Do("click ScaleFabricController.OnSliderChange 2.5");
        // Once kept, the doubled scale stays, and reopening the panel shows 25 again.
        Do("click ScaleFabricController.OnKeepChange");
        Assert.Equal("(2.00, 6.00)", Scale());
        Do("click FabricViewController.OnScaleClick");
        Assert.Contains("<25>", Screen());

        // Two fingers spread by 100 px in one frame: the kept scale drops by 100 x 0.02 x 0.02 s.
        Do("touch 0,0 100,0");
        // The first touch sets a starting spread of 100 px and this one widens it to 200 px; 2 -
        // 0.04 = 1.96, and y shrinks in the same ratio, 6 x 0.98 = 5.88.
        Do("touch 0,0 200,0");
        Assert.Equal("(1.96, 5.88)", Scale());
    }

    [Fact]
    public void DirectionButtonsAndADragMoveTheFabricAndCancelPutsItBack()
    {
        OpenTemplate();
        AddFabric();
        Do("tap FabricButton(Clone)");

        Do("click FabricViewController.OnClickOpenDirBtn");
        // Each press moves the offset by 0.02: two Right presses and one Down give (0.04, -0.02).
        foreach (var dir in new[] { GlobalConstant.DirectionBtn.Right, GlobalConstant.DirectionBtn.Right, GlobalConstant.DirectionBtn.Down })
            Do("click FabricViewController.OnClickDirectionBtn " + (int)dir);
        Assert.Equal("(0.04, -0.02)", Offset());
        // Left and Up each undo one step, leaving (0.02, 0.00).
        Do("click FabricViewController.OnClickDirectionBtn " + (int)GlobalConstant.DirectionBtn.Left);
        Do("click FabricViewController.OnClickDirectionBtn " + (int)GlobalConstant.DirectionBtn.Up);
        Assert.Equal("(0.02, 0.00)", Offset());
        // Cancel restores the offset from before the direction panel opened, here (0, 0), and not
        // just the last step.
        Do("click FabricViewController.OnCannelDirBtn");
        Assert.Equal("(0.00, 0.00)", Offset());

        // A drag of 10 px right and 20 px up over the 100x100 drag area moves the fabric the other way.
        Do("drag FingerCtrl 50,50 60,70");
        // The drag starts from the restored (0, 0): -10/100 and -20/100 give (-0.10, -0.20).
        Assert.Equal("(-0.10, -0.20)", Offset());
    }

    [Fact]
    public void ComposeNeedsAFabricThenSavesTheComposedImage()
    {
        OpenTemplate();
        // Composing with no fabric chosen only asks for one.
        Do("click SceneController.OnLoadMagazineView");
        Assert.Contains("请选择面料", Screen());

        AddFabric();
        Do("tap FabricButton(Clone)");
        Do("click SceneController.OnLoadMagazineView");

        Assert.Contains("已保存至相册", Screen());
        // Single fails unless exactly one PNG was written to the magazine folder.
        var saved = Directory.GetFiles(Path.Combine(DataPath, "magazine"), "*.png").Single();
        var image = new Texture2D(1, 1);
        image.LoadImage(File.ReadAllBytes(saved));
        // The composed image keeps the template's 200 px width.
        Assert.Equal(200, image.width);
        // One fabric tile spans the template's width (ratio 5): red left, blue right on the garment.
        Assert.Equal(new UnityEngine.Color(1, 0, 0, 1), image.GetPixel(70, 150));
        Assert.Equal(new UnityEngine.Color(0, 0, 1, 1), image.GetPixel(130, 150));
        // Two pixels near the left and right ends of the bottom row must match.
        Assert.Equal(image.GetPixel(1, 1), image.GetPixel(198, 1));
    }

    [Fact]
    public void APickedPhotoCarriesItsExtensionAndAFailedUploadClosesTheWaitScreen()
    {
        OpenTemplate();
        string suffix = null;
        // Records the third argument of any Completed notification sent during the pick;
        // registering with this test as the observer keeps it apart from the app's own observers.
        ObserverNotificationCenter.Instance.AddObserver(this, "Completed", args => suffix = (string)args[2]);
        Environment.SetEnvironmentVariable("PICKER_FILE", Picture());
        Do("click FabricViewController.OnAddFabricClick");
        Do("click AddFabricController.OnAddFabricBttn");
        Do("click SelcetPhotoController.OnPressShowPicker");
        // Removed right after the pick, so later notifications cannot overwrite suffix.
        ObserverNotificationCenter.Instance.RemoveObserver(this, "Completed");
        Assert.Equal(".png", suffix);

        string hosts = Environment.GetEnvironmentVariable("APP_HOSTS");
        // The earlier APP_HOSTS value is kept, and the server host is pointed at a local address
        // where nothing answers, so the upload fails.
        Environment.SetEnvironmentVariable("APP_HOSTS", "www.server.example=http://127.0.0.1:9");
        try
        {
            Do("click AddFabricController.OnKeepChange");
        }
        finally
        {
            // Restored in finally, so the dead host cannot leak into later steps or tests even if
            // the click throws.
            Environment.SetEnvironmentVariable("APP_HOSTS", hosts);
        }
        // After the failed upload the add dialog is still open and the 请稍候 wait screen is gone.
        Assert.Contains("[AddFabricView(Clone)]", Screen());
        Assert.DoesNotContain("请稍候", Screen());
    }

    [Fact]
    public void CancellingTheDirectionWithNoTemplateOpenDoesNothing()
    {
        SignedIn();
        // The fabric view is opened straight from the scene, without opening a template first.
        Do("click SceneController.OnLoadFabricView");
        Do("click FabricViewController.OnClickOpenDirBtn");
        // Do returns the command's output; the check is that cancelling reports no error.
        Assert.DoesNotContain("error", Do("click FabricViewController.OnCannelDirBtn"));
    }

    [Fact]
    public void TheUsersDefaultTexturesAndFabricFilesAreReadAtStartAsLeft()
    {
        // Left by an earlier run: a default texture turned off, and one name in two subfolders.
        Directory.CreateDirectory(DataPath);
        // silk is marked inactive; the start must keep that flag and must not rewrite the file
        // without the silk entry.
        File.WriteAllText(Path.Combine(DataPath, "defaultTextures.json"), "{\"textures\":[{\"textureName\":\"silk\",\"active\":false}]}");
        // Picture() runs once per copy and overwrites fabric.png each time; the same linen.png
        // lands in subfolders a and b of fml1.
        string fml = Path.Combine(DataPath, "textures", "fml1");
        foreach (string sub in new[] { "a", "b" })
        {
            Directory.CreateDirectory(Path.Combine(fml, sub));
            File.Copy(Picture(), Path.Combine(fml, sub, "linen.png"));
        }

        // Starting the login scene against this data folder makes the app read the files written
        // above.
        Host.Start("login", DataPath);

        Assert.False(AppLocalData.defaultTextureData["silk"].active);
        Assert.Contains("silk", File.ReadAllText(Path.Combine(DataPath, "defaultTextures.json")));
        // User textures are keyed by the fml1 folder path and hold linen by name, although the
        // file sits in two subfolders.
        Assert.True(ResourcesHelper.userTexturesList[fml].texturesName.ContainsKey("linen"));
    }
}
