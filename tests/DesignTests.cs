/*
 * Drives the design screens end to end through the host's text commands after signing in a new
 * user. The tests cover fabrics on picked model parts, detail part swaps, underwear fabrics,
 * saving and restoring, the personal design list, touch gestures and the magazine cover. Helpers
 * read the model under ModelPosition: Part finds a renderer by name, Tex gives the name of its
 * main texture and Shown gives its activeSelf. AddFabric uploads a blank picture through the photo
 * picker. SavedDesign writes a designs.json and a preview before the main scene starts, so that
 * scene loads the design as if it had been saved earlier.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class DesignTests : AppTest
{
    public DesignTests(BackendFixture backend) : base(backend)
    {
    }

    /// <summary>
    /// Includes inactive renderers, so hidden parts such as TopB are still found. Throws when no
    /// part has that name.
    /// </summary>
    static Renderer Part(string name)
    {
        return GameObject.Find("ModelPosition").GetComponentsInChildren<Renderer>(true).First(r => r.name == name);
    }

    // The texts of one open view.
    string View(string name)
    {
        // The stripped prefix is "[", the name, "(Clone)", "]" and a space, which is name.Length +
        // 10 characters. For UnderwearViewCanvas that is 19 + 10 = 29. Throws when the view is not
        // on screen.
        return Screen().Split('\n').First(l => l.StartsWith("[" + name + "(Clone)] ")).Substring(name.Length + 10).Trim();
    }

    static string Tex(string part)
    {
        // Null when the part's material has no main texture, which the picking-mode test relies
        // on.
        return Part(part).material.mainTexture?.name;
    }

    static bool Shown(string part)
    {
        return Part(part).gameObject.activeSelf;
    }

    // Picks a photo and uploads it as a fabric; FabricCanvas then lists it.
    void AddFabric()
    {
        string png = Path.Combine(DataPath, "silk.png");
        // A blank 40 by 20 PNG made by the stub encoder is written into this test's own data
        // folder, and its path is handed to the shared helper.
        File.WriteAllBytes(png, new Texture2D(40, 20).EncodeToPNG());
        AddFabric(png);
    }

    // A design saved by an earlier run, showing one part of a model.
    void SavedDesign(int category, int model, string part)
    {
        Directory.CreateDirectory(Path.Combine(DataPath, "designSreenShot"));
        File.WriteAllBytes(Path.Combine(DataPath, "designSreenShot", "prev.png"), new Texture2D(5, 10).EncodeToPNG());
        // Holds one active design with id 0: one fabric named linen on the given part, scale and
        // colour components of 1, and the preview name prev that matches the file written above.
        File.WriteAllText(Path.Combine(DataPath, "designs.json"), "{\"designs\":[{\"idDesign\":0,\"idCategory\":" + category + ",\"idModel\":" + model +
            ",\"previewName\":\"prev\",\"textures\":[\"linen\"],\"clothItems\":[\"" + part + "\"],\"textureScale_x\":[1],\"textureScale_y\":[1],\"colorR\":[1],\"colorG\":[1],\"colorB\":[1],\"colorA\":[1],\"active\":true}]}");
        // Started after the files exist, so the main scene reads them on load.
        Host.Start("main", DataPath);
    }

    [Fact]
    public void PickedPartsTakeTheFabricAndClosingUndoesWhatKeepingKept()
    {
        SignedIn();
        Do("click ClothesImageCtrl#0.OnClickCloth");
        // Goes through the style view and opens template 0 a second time before adding the fabric.
        Do("click SceneController.OnLoadStyleView");
        Do("click ClothesImageCtrl#0.OnClickCloth");
        AddFabric();
        Do("click FabricViewController.OnBumpColor");
        Do("tap Top");
        Do("tap Back");
        Do("tap FabricButton(Clone)");

        // Only the picked parts, Top and Back, take the uploaded fabric. The unpicked Skirt keeps
        // the template's dress texture, and Label's colour stays white.
        string fabric = Tex("Top");
        Assert.NotEqual("dress", fabric);
        Assert.Equal(fabric, Tex("Back"));
        Assert.Equal("dress", Tex("Skirt"));
        Assert.Equal(Color.white, Part("Label").material.color);
        // Tiling 4 changes the scale only on picked parts: Top becomes (1.25, 2.5), while Label
        // keeps the default (1, 1).
        Do("click FabricViewController.ChangeTextureTiling 4");
        Assert.Equal(new Vector2(1.25f, 2.5f), Part("Top").material.mainTextureScale);
        Assert.Equal(new Vector2(1, 1), Part("Label").material.mainTextureScale);

        // After keeping, a new round with every part selected also puts the fabric on Skirt.
        // Closing without keeping then undoes only that unkept round.
        Do("click FabricViewController.OnKeepChange");
        Do("click FabricViewController.OnBumpColor");
        Do("click FabricViewController.SelectAllModelItemsBumpColor");
        Do("tap FabricButton(Clone)");
        Assert.Equal(fabric, Tex("Skirt"));
        Do("click FabricViewController.OnCloseView");

        Assert.Equal("dress", Tex("Skirt"));
        Assert.Equal(fabric, Tex("Top"));
    }

    [Fact]
    public void WithNothingPickedAFabricEndsPickingAndOutsidePickingItDressesEveryChangeablePart()
    {
        SignedIn();
        Do("click ClothesImageCtrl#0.OnClickCloth");
        AddFabric();
        Do("click FabricViewController.OnBumpColor");
        // In picking mode with nothing picked, Top shows no texture. Stand has no EventTrigger, so
        // it is not pickable.
        Assert.Null(Tex("Top"));
        Assert.Null(Part("Stand").GetComponent<EventTrigger>());
        Do("click FabricViewController.SelectAllModelItemsBumpColor");
        Do("click FabricViewController.UnSelectAllModelItemsBumpColor");
        // Selecting all and then unselecting all leaves nothing picked. The fabric tap then ends
        // picking and changes no texture or colour.
        Do("tap FabricButton(Clone)");
        Assert.False(ModelsManager.IsBumpColor);
        Assert.Equal("dress", Tex("Top"));
        Assert.All(GameObject.Find("ModelPosition").GetComponentsInChildren<Renderer>(true), r => Assert.Equal(Color.white, r.material.color));

        // Outside picking mode the same tap dresses Top and Skirt alike, while Collar keeps no
        // texture.
        Do("tap FabricButton(Clone)");
        Assert.NotEqual("dress", Tex("Top"));
        Assert.Equal(Tex("Top"), Tex("Skirt"));
        Assert.Null(Tex("Collar"));
    }

    [Fact]
    public void DetailsSwapAPartKeepingItsFabricTurnTheModelForTheBackAndClosingPutsThemBack()
    {
        SignedIn();
        Do("click ClothesImageCtrl#0.OnClickCloth");
        Do("click SceneController.OnLoadDetailsView");
        // The tabs read style details, upper body, lower body and back.
        Assert.Contains("[DetailsCanvas(Clone)] 款式细节 | 上身 | 下身 | 后背", Screen());

        // The second pattern swaps Top for TopB, and TopB takes over Top's dress fabric.
        Do("tap PatternButton(Clone)#1");
        Assert.False(Shown("Top"));
        Assert.True(Shown("TopB"));
        Assert.Equal("dress", Tex("TopB"));
        // The back tab turns the model 180 degrees, and its second pattern shows BackB together
        // with Zip.
        Do("tap 后背");
        Do("tap PatternButton(Clone)#1");
        Assert.True(Shown("BackB"));
        Assert.True(Shown("Zip"));
        Assert.Equal(180f, GameObject.Find("ModelPosition").transform.eulerAngles.y);

        // Closing without keeping puts Top back, hides TopB and returns to FabricCanvas.
        Do("click DetailsViewController.OnCloseView");
        Assert.True(Shown("Top"));
        Assert.False(Shown("TopB"));
        Assert.Contains("[FabricCanvas(Clone)]", Screen());
    }

    [Fact]
    public void UnderwearPartsTakeMyOwnFabricsAddedFromAPhoto()
    {
        SignedIn();
        SavedDesign(16, 1, "Cup");
        Do("click SceneController.OnLoadPersonalCenter");
        Do("click PersonalCenterController.OnLoadDesingView");
        Do("tap 内衣");
        Do("tap 编辑");
        Do("click SceneController.OnLoadDetailsView");
        // The saved underwear design opens with its fabric list empty, so the placeholder asking
        // for a fabric is shown before the add button.
        Assert.Equal("内衣面料 | 上身 | 下身 | 上身1 | 上身2 | 请添加面料 | 添加面料", View("UnderwearViewCanvas"));

        string png = Path.Combine(DataPath, "lace.png");
        File.WriteAllBytes(png, new Texture2D(8, 8).EncodeToPNG());
        System.Environment.SetEnvironmentVariable("PICKER_FILE", png);
        Do("tap 添加面料");
        Do("click SelcetPhotoController.OnPressShowPicker");
        // The picked photo is copied into a folder named after the model and part, and the
        // placeholder disappears from the view.
        Assert.True(File.Exists(Path.Combine(DataPath, "neiyi", "Underwear(Clone)_Cup", "lace.png")));
        Assert.Equal("内衣面料 | 上身 | 下身 | 上身1 | 上身2 | 添加面料", View("UnderwearViewCanvas"));
        Do("tap NeiyiFabricButton(Clone)");
        Assert.Equal("lace", Tex("Cup"));

        // The 上身2 part has no fabric of its own, so the placeholder comes back for it.
        Do("tap 上身2");
        Assert.EndsWith("上身2 | 请添加面料 | 添加面料", View("UnderwearViewCanvas"));

        // The view opens on the first listed cloth item, whatever its slot, even one with no parts.
        Do("click UnderwearController.OnCloseView");
        AppLocalData.modelsData[1] = new ModelData { ModelId = 1, clothItemsId = new[] { 1, 0 } };
        Do("click SceneController.OnLoadDetailsView");
        Assert.Equal("内衣面料 | 下身 | 上身 | 下身1 | 请添加面料 | 添加面料", View("UnderwearViewCanvas"));
        Do("click UnderwearController.OnCloseView");
        // Here item 2 is listed first. Its tab shows no parts or fabrics, and opening the view
        // must not report an error; tapping 下身 then fills in its part.
        AppLocalData.modelsData[1] = new ModelData { ModelId = 1, clothItemsId = new[] { 2, 1 } };
        Assert.DoesNotContain("error", Do("click SceneController.OnLoadDetailsView"));
        Assert.Equal("内衣面料 | 后背 | 下身", View("UnderwearViewCanvas"));
        Do("tap 下身");
        Assert.Equal("内衣面料 | 后背 | 下身 | 下身1 | 请添加面料 | 添加面料", View("UnderwearViewCanvas"));
    }

    [Fact]
    public void SavingWorksOnlyOnTheMainViewAndRestoreGoesBackToTheSavedDesign()
    {
        SignedIn();
        Do("click SceneController.OnSaveDesign");
        Assert.Contains("保存成功", Screen());
        // With the template list still open, the save reports success but writes no designs.json.
        Assert.False(File.Exists(Path.Combine(DataPath, "designs.json")));

        Do("click ClothesImageCtrl#0.OnClickCloth");
        AddFabric();
        Do("tap FabricButton(Clone)");
        Do("click FabricViewController.OnKeepChange");
        Do("click SceneController.OnSaveDesign");
        Assert.Contains("保存成功", Screen());
        string saved = File.ReadAllText(Path.Combine(DataPath, "designs.json"));
        // The saved file holds the fabric shown on Top and nothing for the hidden TopB.
        Assert.Contains("\"" + Tex("Top") + "\"", saved);
        Assert.DoesNotContain("\"TopB\"", saved);
        Assert.True(File.Exists(Path.Combine(DataPath, "designSreenShot", AppLocalData.designData[0].previewName + ".png")));

        // A template opened from the list is a new design, saved from the main view too.
        Do("click SceneController.OnLoadStyleView");
        Do("click ClothesImageCtrl#0.OnClickCloth");
        Assert.Equal("dress", Tex("Top"));
        // Opening and closing the personal center returns to the main view, where the second save
        // happens. The design list at the end counts both designs.
        Do("click SceneController.OnLoadPersonalCenter");
        Do("click PersonalCenterController.OnCloseView");
        Do("click SceneController.OnSaveDesign");

        Do("click SceneController.OnLoadDetailsView");
        Do("tap PatternButton(Clone)#1");
        Do("click DetailsViewController.OnKeepChange");
        Assert.True(Shown("TopB"));
        // A kept change to a loaded design brings up the restore button. Restoring shows Top
        // again, hides TopB and removes the button.
        Assert.Contains("恢复", Screen());
        Do("click SceneController.OnRestoreDesign");
        Assert.True(Shown("Top"));
        Assert.False(Shown("TopB"));
        Assert.DoesNotContain("恢复", Screen());
        Do("click SceneController.OnLoadPersonalCenter");
        Do("click PersonalCenterController.OnLoadDesingView");
        // Splitting on the edit label gives one piece more than the number of listed designs, so 3
        // pieces means 2 designs.
        Assert.Equal(2, Screen().Split(new[] { "编辑" }, System.StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void MyDesignsListByCategoryEditLoadsTheDesignAndDeleteRemovesIt()
    {
        SignedIn();
        SavedDesign(0, 0, "TopB");
        Do("click SceneController.OnLoadPersonalCenter");
        Do("click PersonalCenterController.OnLoadDesingView");
        // The saved design lists its fabric linen with edit and delete. The shirt tab, which has
        // no designs, shows the empty-category message.
        Assert.Contains("面料名称：linen | 编辑 | 删除", Screen());
        Do("tap 衬衫");
        Assert.Contains("这个分类没有设计", Screen());

        Do("tap 连衣裙");
        Do("tap 编辑");
        // Editing closes the design list and loads the saved parts, so TopB is shown in place of
        // Top.
        Assert.DoesNotContain("DesignViewCanvas", Screen());
        Assert.True(Shown("TopB"));
        Assert.False(Shown("Top"));
        AddFabric();
        Assert.DoesNotContain("error", Do("tap FabricButton(Clone)"));
        Assert.NotEqual("dress", Tex("TopB"));

        Do("click SceneController.OnLoadPersonalCenter");
        Do("click PersonalCenterController.OnLoadDesingView");
        // Deleting removes the preview picture and marks the design inactive in designs.json
        // rather than dropping it from the file.
        Do("tap 删除");
        Assert.Contains("这个分类没有设计", Screen());
        Assert.False(File.Exists(Path.Combine(DataPath, "designSreenShot", "prev.png")));
        Assert.Contains("\"active\": false", File.ReadAllText(Path.Combine(DataPath, "designs.json")));
    }

    [Fact]
    public void TouchTurnsAndMovesTheModelTheLightDimsAndTilingFollowsTheModelSize()
    {
        SignedIn();
        Do("click ClothesImageCtrl#0.OnClickCloth");
        Transform model = GameObject.Find("ModelPosition").transform;
        Do("click SceneController.ChangeLight 0.4");
        Assert.Equal(0.4f, Object.FindObjectOfType<Light>().intensity);
        Assert.Equal(70f, Camera.main.fieldOfView);

        Do("touch 100,500");
        Do("touch 300,520");
        // A drag from x 100 to x 300 turns the model to -14.4 degrees about y.
        Assert.Equal(-14.4f, model.eulerAngles.y, 3);
        // A moved touch with delta (0, 5) raises the model to y 0.5.
        Do("touch 100,900:Moved:0,5");
        Assert.Equal(0.5f, model.position.y, 3);

        // After one frame the tiling follows the new size: at scale 2 the Top scale becomes (10,
        // 10).
        model.localScale = new Vector3(2, 2, 2);
        Do("frames 1");
        Assert.Equal(new Vector2(10, 10), Part("Top").material.mainTextureScale);
    }

    [Fact]
    public void TheMagazineCoverShowsTheModelsFabricsTakesATitleAndIsSavedAsAPicture()
    {
        SignedIn();
        Do("click ClothesImageCtrl#0.OnClickCloth");
        Do("click SceneController.LoadAppView MagazineViewCanvas");
        // RootObjects and FindObjectsOfTypeAll are used here because they include inactive
        // objects, and opening the magazine view hides ModelPosition.
        Assert.False(EngineHost.RootObjects.First(r => r.name == "ModelPosition").activeSelf);
        Do("tap magazineMenuBttnPrefab(Clone)");
        Do("click MagazineViewController.ChangeMagazineModelSize 1.5");
        Transform magazine = EngineHost.RootObjects.First(r => r.name == "MagazineViewCanvas").transform;
        // The size 1.5 scales x and y only; z stays 1.
        Assert.Equal(new Vector3(1.5f, 1.5f, 1), magazine.Find("magazineModel").localScale);

        // Exactly one fabric piece exists on the cover, and it shows the model's dress texture.
        MagazineZoomMove fabric = Resources.FindObjectsOfTypeAll<MagazineZoomMove>().Single();
        Assert.Equal("dress", fabric.GetComponentInChildren<UnityEngine.UI.RawImage>().texture.name);
        Do("click MagazineZoomMove.OnDrag");
        Do("touch 0,0:Moved:20,10");
        // Between OnDrag and OnEndDrag, a move of (20, 10) shifts the piece to (0.2, 0.1, 0).
        Assert.Equal(new Vector3(0.2f, 0.1f, 0), fabric.transform.position);
        // Two fingers that go from 100 to 200 apart double the piece's scale to (2, 2, 1).
        Do("touch 500,500 500,600");
        Do("touch 500,500 500,700");
        Assert.Equal(new Vector3(2, 2, 1), fabric.transform.localScale);
        Do("click MagazineZoomMove.OnEndDrag");

        // The typed title appears on the cover, and saving writes exactly one PNG into the
        // magazine folder.
        Do("click MagazineViewController.OnAddTextToNewMG");
        Do("type AddTextDlgCtrl.m_imputText 春季新品");
        Do("click AddTextDlgCtrl.OnSaveClick");
        Assert.Contains("[MagazineViewCanvas] 春季新品", Screen());
        Do("click MagazineViewController.OnSaveChange");
        Assert.Single(Directory.GetFiles(Path.Combine(DataPath, "magazine"), "*.png"));
    }
}
