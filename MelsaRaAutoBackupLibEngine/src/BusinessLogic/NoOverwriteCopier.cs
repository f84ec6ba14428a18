using System;
using System.IO;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>
/// Copies a file to a target that must not be overwritten: the copy goes to a temporary name beside the
/// target and is renamed into place only when complete, and the rename fails when a file took the name
/// meanwhile. An existing target is never replaced: the copy fails with "file exists".
/// </summary>
public sealed class NoOverwriteCopier
{
    private readonly Action<string, string, bool> _copy;

    /// <param name="copy">Copies (source, target, overwrite).</param>
    public NoOverwriteCopier(Action<string, string, bool> copy)
    {
        _copy = copy ?? throw new ArgumentNullException(nameof(copy));
    }

    public void Copy(string source, string target, bool targetExists)
    {
        if (targetExists)
        {
            // Lets the copy itself fail on the existing file, so the failure reads as "target exists".
            _copy(source, target, false);
            return;
        }

        string temp = target + ".copying";
        try
        {
            _copy(source, temp, true);
            File.Move(temp, target, overwrite: false);
        }
        catch
        {
            try { if (File.Exists(temp)) File.Delete(temp); }
            catch { /* a leftover temporary file is harmless */ }
            throw;
        }
    }
}
