namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto
{
    /// <summary>
    /// The outcome of asking for one sync pair's vault: either an open vault with its descriptor,
    /// or nothing, meaning the pair must not proceed.
    /// </summary>
    /// <param name="Vault">The opened vault, or <c>null</c> when access was refused.</param>
    /// <param name="Descriptor">
    /// The descriptor of the vault, or <c>null</c> when access was refused.
    /// </param>
    /// <param name="Changed">
    /// <c>true</c> when <paramref name="Descriptor"/> must be persisted because a brand-new vault
    /// was created.
    /// </param>
    public readonly record struct VaultAccess(Vault? Vault, VaultDescriptor? Descriptor, bool Changed)
    {
        /// <summary>Access for a pair that has no vault to work against.</summary>
        public static VaultAccess None => new(null, null, false);

        /// <summary>An already existing vault needing no write-back.</summary>
        public static VaultAccess Existing(Vault vault, VaultDescriptor descriptor)
            => new(vault, descriptor, Changed: false);

        /// <summary>A freshly created vault whose descriptor must be written out.</summary>
        public static VaultAccess Created(Vault vault, VaultDescriptor descriptor)
            => new(vault, descriptor, Changed: true);
    }

    /// <summary>
    /// Access to sync-pair vaults that never prompts.
    ///
    /// A headless run has nobody to answer a password prompt, so it resolves keys in one way only:
    /// from the key cache. A vault whose key is not cached cannot be unlocked here, and its pair
    /// gets no vault.
    /// </summary>
    public sealed class CachedVaultKeySource : IVaultKeySource
    {
        private readonly VaultKeyCache _cache;

        /// <summary>Creates the source over the key cache it must resolve keys from.</summary>
        /// <param name="cache">Holds the cached vault keys, one per pair.</param>
        public CachedVaultKeySource(VaultKeyCache cache) => _cache = cache;

        /// <inheritdoc />
        public VaultAccess Open(SyncPair pair, string destinationRoot, VaultDescriptor? descriptor)
        {
            // No descriptor means the destination holds no vault. This source never creates one,
            // so it never returns Created and Changed is always false.
            if (descriptor is null)
            {
                // Logged rather than silent: an encrypted pair that never finds its descriptor must
                // say why it writes nothing.
                MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Error(
                    $"Sync pair '{pair?.Name}': the destination '{destinationRoot}' holds no vault yet, and no password can be requested in this context.");
                return VaultAccess.None;
            }

            // The cache is keyed by the pair ID as a string. A null pair looks up the empty key,
            // and the log lines also tolerate a null pair.
            Vault? vault = _cache.TryUnlock(pair?.ID.ToString() ?? string.Empty, descriptor);
            if (vault is null)
            {
                MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Error(
                    $"Sync pair '{pair?.Name}': the vault at '{destinationRoot}' is locked and no cached key is available. " +
                    $"Unlock it once in the application.");
                // Refusal comes back as None rather than an exception. The caller must check Vault
                // for null.
                return VaultAccess.None;
            }

            // The descriptor is handed back as received, so nothing needs to be persisted.
            return VaultAccess.Existing(vault, descriptor);
        }
    }
}
