using System.Windows;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.WinApp.UI.Dialogs;
using static MelsaRa.Shared.Lib.Base.Logging.Internals;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// Unlocks the encrypted backup an archive path points to, asking the user when this machine has no
/// working key of its own.
/// </summary>
/// <remarks>
/// The archive's own vault descriptor is read and its key is looked up in this machine's key cache
/// before the user is asked for a password.
/// </remarks>
internal static class ArchiveUnlock
{
    /// <summary>
    /// Returns the vault of the archive at <paramref name="archivePath"/>, or null when it holds no
    /// encrypted backup, cannot be read, or the unlock was cancelled (<paramref name="cancelled"/>
    /// distinguishes the last case).
    /// </summary>
    internal static Vault? TryUnlock(string archivePath, Window owner, out bool cancelled)
    {
        cancelled = false;

        VaultDescriptor? descriptor;

        try
        {
            // A descriptor that fails to load is logged and treated like a missing one, so the
            // caller sees no encrypted backup.
            using ArchiveSource archive = ArchiveSource.For(archivePath);
            descriptor = archive.TryLoadVaultDescriptor();
        }
        catch (Exception ex)
        {
            Log?.Error($"Reading the vault descriptor of '{archivePath}' failed", ex);

            return null;
        }

        if (descriptor is null)
        {
            return null;
        }

        // The machine's key cache is tried first; the user is only asked when it has no working
        // key for this pair.
        var cache = new VaultKeyCache(AppConfig.VaultKeyCacheDirectory);

        if (cache.TryUnlock(descriptor.PairId, descriptor) is Vault cached)
        {
            return cached;
        }

        var dialog = new VaultUnlockDialog(descriptor, archivePath) { Owner = owner };

        // A closed dialog and a dialog with no unlocked vault both count as cancelled, which
        // callers can tell apart from "not encrypted".
        if (dialog.ShowDialog() != true || dialog.UnlockedVault is null)
        {
            cancelled = true;

            return null;
        }

        // The key is only cached on request; otherwise the next unlock asks for the password
        // again.
        if (dialog.RememberOnThisMachine)
        {
            cache.Store(descriptor.PairId, dialog.UnlockedVault);
        }

        return dialog.UnlockedVault;
    }
}
