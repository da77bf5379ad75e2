/*
 * This is the platform contract for showing an image picker, implemented here by PickerAndroid and
 * PickerUnsupported.
 */
using UnityEngine;
namespace Kakera
{
    interface IPicker
    {
        void Show(string title, string outputFileName, int maxSize);
    }
}
