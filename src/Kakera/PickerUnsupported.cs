/*
 * Fallback IPicker that logs an error and reports the failure to the object named Unimgpicker,
 * whose OnFailure raises Failed.
 */
using UnityEngine;
namespace Kakera
{
    class PickerUnsupported : IPicker
    {
        public void Show(string title, string outputFileName, int maxSize)
        {
            var message = "Unimgpicker is not supported on this platform.";
            Debug.LogError(message);
            // The object is found by name, not by tag; if it is missing, only the log entry
            // remains.
            var target = GameObject.Find("Unimgpicker");
            if (target != null)
            {
                target.SendMessage("OnFailure", message);
            }
        }
    }
}
