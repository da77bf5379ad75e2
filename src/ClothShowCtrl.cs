/*
 * Shows a garment template with a chosen fabric tiled over it, and sends the fabric's placement to
 * a server that composes a finished image. Start loads a default template and subscribes to
 * notifications. ChangeCloth and ChangeFabric swap the template or the fabric;
 * ChangeSizeForFinger, ChangeDirection and the scale slider change the "_FabTex" scale and offset
 * on the material. Each time the y scale is set, it comes from the x scale and the aspect ratios
 * of the two images. OnClickSave reads the scale and offset back and posts them, then downloads
 * the result and saves it to the device gallery.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using NetworkData;

public class ClothShowCtrl : MonoBehaviour 
{
    [SerializeField]
    RawImage clothRawImage;

    [SerializeField]
    Material clothMaterial;

    [SerializeField]
    Slider scaleSlider;

    /// <summary>
    /// A copy of clothMaterial made in LoadMainTex for each template, so texture changes never
    /// touch the shared asset; InitScaleSlider also reads it.
    /// </summary>
    Material curMaterial;

    Texture2D clothTex;//裤子图片

    Texture2D bgTexture;//背景图


    Texture2D curFab;//当前的面料

    MyFabric curFabricInfo;//当前的面料

    float tmpScaleValue;

    Template2DList curClothInfo = new Template2DList();

    void Start()
    {
        // A default template is parsed into curClothInfo, so a garment is shown before any
        // ChangeCloth arrives.
        string jsonStr = @"{""adminId"":1,""backgroudImage"":""http://assets.example/template2d/b9b6284a-20f5-4a69-ad70-5773e42ce1ce.png"",""clotheImage"":""https://storage.example/template2d/2019/12/1-b2ae1e379e8b40d0910dc60591b97417.png"",""clotheThumbnail"":""http://assets.example/template2d/39d9ce5c-1b21-4e2e-9018-aad9316ad2b6.png"",""coat"":null,""coatInner"":null,""coatInnerTmb"":null,""coatTmb"":null,""coatUnder"":null,""coatUnderTmb"":null,""createTime"":1575270111000,""genre1"":0,""genre2"":9,""have"":null,""height"":1503,""id"":3719,""newId"":null,""price"":null,""status"":0,""suitType"":null,""templateName"":""123"",""thumbnail"":""https://storage.example/template2d/2019/12/1-3554d7598a16494b97e22caa27f83d87.png"",""updateTime"":null,""userType"":null,""width"":1000}";


        JsonUtility.FromJsonOverwrite(jsonStr, curClothInfo);
        StartCoroutine(LoadMainTex());

        // Each subscription is paired with a removal in OnDestroy; a new notification needs both.
        ObserverNotificationCenter.Instance.AddObserver(this, "ChangeSizeForFinger", ChangeSizeForFinger);
        ObserverNotificationCenter.Instance.AddObserver(this, "ChangeCloth", ChangeCloth);
        ObserverNotificationCenter.Instance.AddObserver(this, "ChangeFabric", ChangeFabric);
        ObserverNotificationCenter.Instance.AddObserver(this, "ChangeDirection", ChangeDirection);
        ObserverNotificationCenter.Instance.AddObserver(this, "OnClickSave", OnClickSave);
    }

    void OnDestroy()
    {
        ObserverNotificationCenter.Instance.RemoveObserver(this, "ChangeSizeForFinger");
        ObserverNotificationCenter.Instance.RemoveObserver(this, "ChangeCloth");
        ObserverNotificationCenter.Instance.RemoveObserver(this, "ChangeFabric");
        ObserverNotificationCenter.Instance.RemoveObserver(this, "ChangeDirection");
        ObserverNotificationCenter.Instance.RemoveObserver(this, "OnClickSave");
    }

    void ChangeFabric(object[] obj)
    {
        // Only for the first fabric: the RawImage has been showing the bare background texture, so
        // it is switched to the material that combines background, garment and fabric.
        if (curFab == null)
        {
            clothRawImage.texture = null;
            curMaterial.SetTexture("_BGTex", bgTexture);
            curMaterial.SetTexture("_MainTex", clothTex);
            clothRawImage.material = curMaterial;
        }

        // The payload order is texture, then MyFabric info, as FabItemCtrl posts it.
        curFab = obj[0] as Texture2D;
        clothRawImage.material.SetTexture("_FabTex", curFab);
        curFabricInfo = obj[1] as MyFabric;

        // With x scale 1, y corrects for aspect. For example, a 500×500 fabric on a 1000×1503
        // template gives y = 1/500·1503·500/1000 = 1.503.
        clothRawImage.material.SetTextureScale("_FabTex", new Vector2(1, 1f / curFab.height * curClothInfo.height * curFab.width / curClothInfo.width));


        ObserverNotificationCenter.Instance.PostNotify("SetFabCtrlActive", true);

        InitScaleSlider();
    }

    void ChangeSizeForFinger(object[] obj)
    {
        // obj[0] must be a boxed float; unboxing any other numeric type throws.
        float value = (float)obj[0];
        clothRawImage.material.SetTextureScale("_FabTex", new Vector2(value, value * curClothInfo.height / curFab.height * curFab.width / curClothInfo.width));
        InitScaleSlider();
    }

    void ChangeDirection(object[] obj)
    {
        float x = (float)obj[0];
        float y = (float)obj[1];

        // Offsets are ignored until a fabric has been chosen.
        if (curFab == null)
        {
            return;
        }
        //移动
        Vector2 offset = clothRawImage.material.GetTextureOffset("_FabTex");
        // Offsets add up; each direction button press moves the fabric 0.02 UV units.
        clothRawImage.material.SetTextureOffset("_FabTex", offset + new Vector2(x, y));

    }

    void ChangeCloth(object[] obj)
    {
        curClothInfo = obj[0] as Template2DList;
        StartCoroutine(LoadMainTex());
    }
    IEnumerator LoadMainTex()
    {
        // The image stays hidden until both downloads finish and the material is set.
        clothRawImage.gameObject.SetActive(false);

        // The background and the thumbnail are downloaded one after the other.
        WWW www = new WWW(curClothInfo.backgroudImage);

        yield return www;

        WWW www2 = new WWW(curClothInfo.clotheThumbnail);

        yield return www2;

        curMaterial = Instantiate(clothMaterial);

        clothTex = www2.texture;
        bgTexture = www.texture;


        // If a fabric is already chosen, it is put on the new material with its x scale reset to
        // 1, so an earlier zoom is not carried over; the offset comes from the clothMaterial copy.
        if (curFab != null)
        {
            clothRawImage.texture = null;
            curMaterial.SetTexture("_BGTex", www.texture);
            curMaterial.SetTexture("_MainTex", www2.texture);
            curMaterial.SetTexture("_FabTex", curFab);


            curMaterial.SetTextureScale("_FabTex", new Vector2(1, 1f / curFab.height * curClothInfo.height * curFab.width / curClothInfo.width));

            InitScaleSlider();

            clothRawImage.material = curMaterial;
        }
        else
        {
            // With no fabric, only the plain background texture is shown, with no material.
            clothRawImage.material = null;

            clothRawImage.texture = www.texture;
        }

        // The target box is 750 wide with the screen's aspect; a 1080×1920 screen gives
        // 750×1333.3.
        clothRawImage.ChangeIamgeSize(www.texture, 750, 750f * Screen.height / Screen.width);
        clothRawImage.gameObject.SetActive(true);
    }

    public void OnClickDirectionBtn(int dir)
    {
        // Any value not in GlobalConstant.DirectionBtn does nothing; the step goes out as a
        // notification that ChangeDirection receives.
        switch (dir)
        {
            case (int)GlobalConstant.DirectionBtn.Right:
                ObserverNotificationCenter.Instance.PostNotify("ChangeDirection", 0.02f, 0f);
                break;
            case (int)GlobalConstant.DirectionBtn.Left:
                ObserverNotificationCenter.Instance.PostNotify("ChangeDirection", -0.02f, 0f);
                break;
            case (int)GlobalConstant.DirectionBtn.Up:
                ObserverNotificationCenter.Instance.PostNotify("ChangeDirection", 0f, 0.02f);
                break;
            case (int)GlobalConstant.DirectionBtn.Down:
                ObserverNotificationCenter.Instance.PostNotify("ChangeDirection", 0f, -0.02f);
                break;
            default:
                break;
        }
    }

    void InitScaleSlider()
    {
        // The slider value is 5 divided by the fabric x scale: scale 1 gives 5 and scale 0.5 gives
        // 10. Without a material it falls back to 5.
        if (curMaterial != null)
        {
            tmpScaleValue = 5 / curMaterial.GetTextureScale("_FabTex").x;
        }
        else
        {
            tmpScaleValue = 5;
        }
        scaleSlider.value = tmpScaleValue;
    }

    public void OnScaleSliderChange(float value)
    {
        // This reverses InitScaleSlider: slider 10 gives x 0.5, so the fabric tiles appear twice
        // as large. The x value is then posted as ChangeDistance.
        float x = 5 / value;
        curMaterial.SetTextureScale("_FabTex", new Vector2(x, x * curClothInfo.height / curFab.height * curFab.width / curClothInfo.width));

        ObserverNotificationCenter.Instance.PostNotify("ChangeDistance", x);
    }

    void OnClickSave()
    {
        // Saving needs a chosen fabric; without one, a tip is shown and nothing is sent.
        if (curFab == null)
        {
            UIManager.Instance.OpenTipsUI("请选择面料", "操作失败");
            return;
        }
        Compose2DModel(curFabricInfo.preview);
    }

    void Compose2DModel(string url)
    {
        WWWForm form = new WWWForm();


        float ratio1Width = 1f;
        // The ratio works out to template width / (scale.x · sizeWidth). For width 1000, sizeWidth
        // 50 and scale.x 2: ratio1Width = 2, then 10/2·2 = 10.
        ratio1Width = (curClothInfo.width*1.0f) / 10 / curFabricInfo.sizeWidth;
        Debug.LogError(ratio1Width);
        string ratio = ((10 / clothRawImage.material.GetTextureScale("_FabTex").x)*ratio1Width).ToString();

        form.AddField("templateId", curClothInfo.id);
        form.AddField("ratio", ratio);
        form.AddField("imageUrl",url);
        Vector2 offect1 = clothRawImage.material.GetTextureOffset("_FabTex");
        Debug.LogError("ratio"+ratio);

        Vector2 offset = clothRawImage.material.GetTextureOffset("_FabTex");
        Vector2 scale = clothRawImage.material.GetTextureScale("_FabTex");


        // Trace: with offset.y 0 and scale.y 1.503, the result is -(0 + 0.503 - 1) = 0.497. The x
        // offset is sent unchanged.
        float dirOffset = (offset.y + (scale.y % 1 - 1)) / -1;
        float dirOffset1 = offset.x/(1);

        string RotateX = string.Format("{0}",dirOffset1);
        form.AddField("rotateX", RotateX);

        string RotateY = string.Format("{0}",dirOffset);
        form.AddField("rotateY", RotateY);
        // The wait overlay stays open until LoadTexture finishes or the request fails.
        UIManager.Instance.OpenUI(GlobalConstant.UIName.WaitCanvas);
        Net.Instance.Send(GlobalConstant.URL.composeHD, form, (ServerCallback<string> data) =>
        {
            StartCoroutine(LoadTexture(data.result));
        }, (ServerCallback<string> data) =>
        {
            UIManager.Instance.OpenTipsUI(data.msg, "操作失败");
            UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
        }, true);
    }

    IEnumerator LoadTexture(string url)
    {
        // The server's result string becomes the url parameter of the download endpoint.
        url = "https://www.download.example/file/download?url=" + url;
        WWW www = new WWW(url);
        Debug.LogError(url);
        yield return www;
        // On a download error, the overlay closes and the error text is shown.
        if (!string.IsNullOrEmpty(www.error))
        {
            UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
            UIManager.Instance.OpenTipsUI(www.error, "操作失败");
            yield break;
        }

        byte[] bytes = www.bytes;

        string[] pathArr = new string[1];
        // The file is named by a timestamp to the second, so two saves in the same second share a
        // name and the second write replaces the first.
        string mingming = DateTime.Now.ToString("yyyyMMddHHmmss");
        string path;
        // On Android, a jpg is written to the camera folder and pathArr is filled for ScanFile.
        // Other platforms write a png under persistentDataPath/magazine and leave pathArr empty.
        if (Application.platform == RuntimePlatform.Android)
        {
            path = "/sdcard/DCIM/Camera/" + mingming + ".jpg";
            pathArr[0] = path;
        }
        else
        {
            path = string.Format("{0}/{1}/{2}.png",Application.persistentDataPath,"magazine",mingming);
        }

        // A missing folder is created before the write.
        if (! System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path)))
        {
            Debug.Log("Path not found. Has been created");
            UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
        }

        if (string.IsNullOrEmpty(path))
        {
            Debug.LogError("Path invalid");
        }
        System.IO.File.WriteAllBytes(path, bytes);

        // Outside Android, the file is handed to USavePicToAlbum. On Android, the media scanner is
        // asked at the end so the gallery sees the new file.
        if (Application.platform != RuntimePlatform.Android)
        {
            USavePicToAlbum.SavePictureToAlbum(path);
        }

        UIManager.Instance.OpenTipsUI("已保存至相册", "保存成功");
        UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);

        if (Application.platform == RuntimePlatform.Android)
        {
            ScanFile(pathArr);
        }
    }

    private static void ScanFile(string[] path)
    {
        // Takes the current Unity activity as the Context and calls
        // MediaScannerConnection.scanFile with the path array and no MIME types or callback.
        using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            var ca = player.GetStatic<AndroidJavaObject>("currentActivity");
            using (var conn = new AndroidJavaObject("android.media.MediaScannerConnection", ca, null))
            {
                conn.CallStatic("scanFile", ca, path, null, null);
            }
        }
    }
}
