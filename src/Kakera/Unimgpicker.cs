/*
 * Scene-level image picker that hands Show to an IPicker and turns the OnComplete and OnFailure
 * messages into the Completed and Failed events. Instance holds the component that woke most
 * recently. The picker field is fixed to PickerAndroid.
 */
using UnityEngine;
namespace Kakera
{
    public class Unimgpicker : MonoBehaviour
    {
        public delegate void ErrorDelegate(string message);

        public delegate void ImageDelegate(string path);
        public static Unimgpicker Instance;
        
        IPicker picker = new PickerAndroid();

        public event Unimgpicker.ImageDelegate Completed;

        public event Unimgpicker.ErrorDelegate Failed;

        void Awake()
        {
            Instance = this;
        }

        public void Show(string title, string outputFileName, int maxSize)
        {        
            picker.Show(title, outputFileName, maxSize);
        }

        /// <summary>
        /// This method is private and is invoked by name through Unity messaging, as
        /// PickerUnsupported does for OnFailure, so the method names must not change.
        /// </summary>
        void OnComplete(string path)
        {
            if (Completed != null)
            {
                Completed(path);
            }
        }

        void OnFailure(string message)
        {
            if (Failed != null)
            {
                Failed(message);
            }
        }
    }
}
