namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;

/// <summary>
/// Supplies the vault key for a destination that carries a vault descriptor - an interactive
/// password prompt, a DPAPI key cache for a headless run, or a recovery kit for a restore.
/// </summary>
public interface IVaultKeySource
{
    /// <returns>The open vault, or null when the key could not be obtained in this context.</returns>
    VaultAccess Open(SyncPair pair, string destinationRoot, VaultDescriptor? descriptor);
}
