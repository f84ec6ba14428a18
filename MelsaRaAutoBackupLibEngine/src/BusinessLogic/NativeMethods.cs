using System.Runtime.InteropServices;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;
/// <summary>
/// SHGetKnownFolderPath returns an HRESULT. Zero means success, and pszPath holds a path only then.
/// </summary>
internal class NativeMethods
{
    // Returns a CoTaskMem string pointer: convert it with Marshal.PtrToStringUni
    // and release it with Marshal.FreeCoTaskMem.
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    public static extern int SHGetKnownFolderPath(
        [MarshalAs(UnmanagedType.LPStruct)] Guid rfid,
        uint dwFlags,
        IntPtr hToken,
        out IntPtr pszPath);
}
