/*
 * P/Invoke binding to the Win32 GetOpenFileName dialog in Comdlg32.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class WindowDll
{
    /// <summary>
    /// [In, Out] copies the dialog's writes, such as the chosen path, back into ofn, and
    /// SetLastError keeps the Win32 error code for Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("Comdlg32.dll", CharSet = CharSet.Auto, SetLastError = true, ThrowOnUnmappableChar = true)]
    public static extern bool GetOpenFileName([In, Out]OpenFileName ofn);

    public static bool GetOpenFileName1([In, Out]OpenFileName ofn)
    {
        return GetOpenFileName(ofn);
    }
}
