/*
 * Declares Windows native entry points: the common file-open dialog from Comdlg32, and
 * active-window lookup and switching from user32. GetOpenFileName1 only forwards its argument to
 * the dialog call.
 */
using UnityEngine;
using System.Runtime.InteropServices;

/// <summary>
/// OSのDLLを呼び出す//
/// </summary>
public class DllTest
{
  [DllImport("Comdlg32.dll", SetLastError = true, ThrowOnUnmappableChar = true, CharSet = CharSet.Auto)] //ファイルを開く(ひらく)
  public static extern bool GetOpenFileName([In, Out] OpenFileName ofn);

  [DllImport("user32.dll")]
  public static extern System.IntPtr GetActiveWindow();
  [DllImport("user32.dll")]
  public static extern void SwitchToThisWindow(System.IntPtr hWnd, bool fAltTab);

  public static bool GetOpenFileName1([In, Out] OpenFileName ofn)
  {
    return GetOpenFileName(ofn); //DLLを呼び出す。
  }
}
