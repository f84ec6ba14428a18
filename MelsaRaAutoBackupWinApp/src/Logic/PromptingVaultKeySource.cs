using System.Windows;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.WinApp.UI.Dialogs;
using static MelsaRa.Shared.Lib.Base.Logging.Internals;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// The vault key source of the interactive application: the machine's key cache first, then the
/// user is asked for the password (or recovery key) of the destination's vault.
/// </summary>
/// <remarks>
/// A new vault is never created here; that happens when encryption is switched on for a pair.
/// </remarks>
public sealed class PromptingVaultKeySource : IVaultKeySource
{
    public VaultAccess Open(SyncPair pair, string destinationRoot, VaultDescriptor? descriptor)
    {
        if (descriptor is null)
        {
            Log?.Error($"Sync pair '{pair?.Name}': the destination '{destinationRoot}' holds no vault.");
            return VaultAccess.None;
        }

        var cache = new VaultKeyCache(AppConfig.VaultKeyCacheDirectory);
        string pairId = pair?.ID.ToString() ?? descriptor.PairId;
        if (cache.TryUnlock(pairId, descriptor) is Vault cached)
            return VaultAccess.Existing(cached, descriptor);

        // The engine runs off the UI thread; the dialog is shown on it.
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is null)
        {
            Log?.Error($"Sync pair '{pair?.Name}': the vault at '{destinationRoot}' is locked and no password can be asked for.");
            return VaultAccess.None;
        }

        Vault? vault = dispatcher.Invoke(() =>
        {
            var dialog = new VaultUnlockDialog(descriptor, destinationRoot);
            var owner = Application.Current?.MainWindow;
            if (owner is { IsVisible: true })
                dialog.Owner = owner;
            if (dialog.ShowDialog() != true || dialog.UnlockedVault is null)
                return null;
            // The key is only cached on request, as in ArchiveUnlock.
            if (dialog.RememberOnThisMachine)
                cache.Store(pairId, dialog.UnlockedVault);
            return dialog.UnlockedVault;
        });

        if (vault is null)
        {
            Log?.Info($"Sync pair '{pair?.Name}': unlocking the vault at '{destinationRoot}' was cancelled.");
            return VaultAccess.None;
        }
        return VaultAccess.Existing(vault, descriptor);
    }
}
