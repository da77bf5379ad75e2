/*
 * Lets the user pick an image and shows it in a RawImage. OnPressShowPicker asks the Unimgpicker
 * found by tag to show its picker, and that picker's Completed event hands back a file path.
 * LoadImage reads that path through WWW, decodes it into a texture and assigns it to
 * imageRenderer. EnterImage reaches the same LoadImage through the Windows open-file dialog in
 * WindowDll. The static lastPickUpSuccessful flag is cleared before each pick and set only once a
 * texture is shown, so other code can poll the outcome.
 */
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

namespace Kakera
{
	//唤起windows文件界面
    public class PickerController : MonoBehaviour
    {        

		/// <summary>
        /// 上传自定义图片
        /// </summary>
        [SerializeField]
        Unimgpicker imagePicker;
		[SerializeField]
		RawImage imageRenderer;
	    [SerializeField]
	    GameObject imageAddTitleOrDlg;

        string savedFileName;

        /// <summary>
        /// The flag is static, so every PickerController shares it; it stays false until a picked
        /// image has been decoded and shown.
        /// </summary>
        public static bool lastPickUpSuccessful;

        /// <summary>
        /// 上传上传上传
        /// </summary>
        private void Awake()
        {       
            // The picker is looked up by tag, which replaces any serialized imagePicker reference.
            GameObject tagObj = GameObject.FindGameObjectWithTag("Unimgpicker");
            imagePicker = tagObj.GetComponent<Unimgpicker>();
            lastPickUpSuccessful = false;

            
            // Each controller subscribes in its own Awake, so every subscribed controller loads a
            // completed pick into its own imageRenderer.
            imagePicker.Completed += delegate (string path)
            {//从相册打开以后
                // The add-title or dialog object is optional; when it is set, it is hidden before
                // the image loads.
                if (imageAddTitleOrDlg != null){
                    imageAddTitleOrDlg.SetActive(false);
                }
                StartCoroutine(LoadImage(path, imageRenderer));
            };
        }

        /// <summary>
        /// 上传上传上传
        /// </summary>
		public void OnPressShowPicker()
        {
            // The flag is reset before the picker shows, so a cancelled or failed pick leaves it
            // false.
            lastPickUpSuccessful = false;
            imagePicker.Show("Select Image", "unimgpicker", 1024);
        }

        /// <summary>
        /// 从本地加载封面为纹理
        /// </summary>
        /// <param name="path"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        private IEnumerator LoadImage(string path, RawImage output)
        {
            var url = "file://" + path;
            var www = new WWW(url);
            yield return www;

            // The 2×2 size is a placeholder, because LoadImage resizes the texture to the decoded
            // image.
            var texture = new Texture2D(2, 2);

            // If decoding fails, the flag stays false and the RawImage keeps whatever texture it
            // had before.
            if (!texture.LoadImage(www.bytes))
            {
                Debug.LogError("Failed to load texture url:" + url);
                yield break;
            }

            texture.name = System.IO.Path.GetFileNameWithoutExtension(url);
            output.texture = texture;
            output.gameObject.SetActive(true);
            lastPickUpSuccessful = true;
        }

        
        //
        // from
        // https://forum.unity.com/threads/folder-and-file-browser.165659/#post-1825634
        //


        private void EnterImage()
        {
            // Builds the Win32 dialog struct, in which the file and title strings are preallocated
            // buffers that the dialog writes into.
            OpenFileName ofn = new OpenFileName();

            // structSize must equal the marshaled size, or the dialog call fails.
            ofn.structSize = Marshal.SizeOf(ofn);

            ofn.filter = "All Files\0*.*\0\0";

            ofn.file = new string(new char[256]);

            // maxFile and maxFileTitle pass the buffer lengths, 256 and 64, to the dialog.
            ofn.maxFile = ofn.file.Length;

            ofn.fileTitle = new string(new char[64]);

            ofn.maxFileTitle = ofn.fileTitle.Length;

            ofn.initialDir = Application.dataPath;//默认路径  

            ofn.title = "Open Project";

            ofn.defExt = "JPG";//显示文件的类型
            //注意 一下项目不一定要全选 但是0x00000008项不要缺少  
            ofn.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000200 | 0x00000008;//OFN_EXPLORER|OFN_FILEMUSTEXIST|OFN_PATHMUSTEXIST| OFN_ALLOWMULTISELECT|OFN_NOCHANGEDIR  

            // The call returns true only when the user confirms a file, and ofn.file then holds
            // the chosen path.
            if (WindowDll.GetOpenFileName(ofn))
            {
	            if(imageAddTitleOrDlg != null){
	                imageAddTitleOrDlg.SetActive(false);
	            }
                StartCoroutine(LoadImage(ofn.file, imageRenderer));
            }
        }
   

    }
}
