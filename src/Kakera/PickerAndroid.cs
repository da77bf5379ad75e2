/*
 * Android IPicker that forwards Show to the static Java method show on the plugin picker class.
 */
using UnityEngine;
namespace Kakera
{
    class PickerAndroid : IPicker
    {
        private static readonly string PickerClass = "com.kakeragames.unimgpicker.Picker";

        public void Show(string title, string outputFileName, int maxSize)
        {
            // The using block disposes the JNI class reference as soon as the call returns.
            using (var picker = new AndroidJavaClass(PickerClass))
            {
                picker.CallStatic("show", title, outputFileName, maxSize);
            }
        }
    }
}
