/*
 * Saves and restores a WPF window's placement as a string by passing the window's native handle to
 * WindowPlacement.
 */
using System.Windows;
using System.Windows.Interop;

using MelsaRa.Shared.Lib.UI.Support;


namespace MelsaRa.AutoBackup.WinApp.UI.Main
{
  public static class MainWindowEx
  {
    public static void SetPlacement(this Window window, string placementList, bool minimizeWindow)
    {
      WindowPlacement.SetPlacementList(new WindowInteropHelper(window).Handle, placementList, minimizeWindow);
    }

    public static string GetPlacement(this Window window)
    {
      // A null result from WindowPlacement becomes an empty string.
      return WindowPlacement.GetPlacementList(new WindowInteropHelper(window).Handle) ?? "";
    }
  }
}
