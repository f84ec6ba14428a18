using System;
using System.IO;
using System.Runtime.InteropServices;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>Moves files and folders to the Windows Recycle Bin.</summary>
public static class RecycleBin
{
    /// <summary>The error reported for a path that has no Recycle Bin (network, removable, other systems).</summary>
    public const int NoRecycleBin = -1;

    /// <summary>
    /// Recycles <paramref name="path"/>. False with the shell's error code when it failed, or with
    /// <see cref="NoRecycleBin"/> when the path's volume has no Recycle Bin - the shell would delete it for good.
    /// </summary>
    public static bool TryRecycle(string path, out int error)
    {
        error = NoRecycleBin;
        if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(path) || !HasRecycleBin(path)) return false;

        var operation = new SHFILEOPSTRUCT
        {
            wFunc = FO_DELETE,
            pFrom = path.TrimEnd('\\') + "\0\0",
            fFlags = FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_NOERRORUI | FOF_SILENT,
        };
        error = SHFileOperation(ref operation);
        if (error == 0 && operation.fAnyOperationsAborted) error = 1223;
        return error == 0;
    }

    private static bool HasRecycleBin(string path)
    {
        try
        {
            string? root = Path.GetPathRoot(Path.GetFullPath(path));
            if (string.IsNullOrEmpty(root) || root.StartsWith(@"\\", StringComparison.Ordinal)) return false;
            return new DriveInfo(root).DriveType == DriveType.Fixed;
        }
        catch
        {
            return false;
        }
    }

    private const uint FO_DELETE = 3;
    private const ushort FOF_SILENT = 0x4, FOF_NOCONFIRMATION = 0x10, FOF_ALLOWUNDO = 0x40, FOF_NOERRORUI = 0x400;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SHFILEOPSTRUCT
    {
        public IntPtr hwnd;
        public uint wFunc;
        public string pFrom;
        public string? pTo;
        public ushort fFlags;
        [MarshalAs(UnmanagedType.Bool)] public bool fAnyOperationsAborted;
        public IntPtr hNameMappings;
        public string? lpszProgressTitle;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHFileOperationW")]
    private static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);
}
