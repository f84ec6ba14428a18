using MelsaRa.AutoBackup.LibEngine.Properties;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.Base.Storage;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;

/// <summary>
/// Both the archive vault descriptor and the S3 object index live as an underscore-prefixed file at the
/// destination root/bucket - an S3 destination's only backlink to its pair, and the manifest's name.
/// </summary>
public static class VaultStore
{
    /// <summary>
    /// With a store, the descriptor is read from the store's root. Without one, it is read from
    /// destinationRoot on the local file system.
    /// </summary>
    public static VaultDescriptor? TryLoad(string destinationRoot, IFileStore? store)
    {
        string json;
        try
        {
            if (store != null)
            {
                if (!store.FileExists("_dradenix-vault.json")) return null;
                using (var stream = store.OpenRead("_dradenix-vault.json"))
                using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                    json = reader.ReadToEnd();
            }
            else
            {
                var path = VaultDescriptor.PathInRoot(destinationRoot!);
                if (!File.Exists(path)) return null;
                json = File.ReadAllText(path, System.Text.Encoding.UTF8);
            }
        }
        catch (Exception ex)
        {
            // Only I/O failures are wrapped as InvalidDataException, and a missing file returns
            // null. FromJson runs outside the try, so its exceptions pass through unwrapped.
            throw new InvalidDataException(EngineText.DescriptorUnreadable(destinationRoot!), ex);
        }
        return VaultDescriptor.FromJson(json);
    }

    public static void Save(string destinationRoot, IFileStore? store, VaultDescriptor descriptor)
    {
        if (descriptor == null) throw new ArgumentNullException(nameof(descriptor));
        var bytes = System.Text.Encoding.UTF8.GetBytes(descriptor.ToJson());
        if (store != null)
        {
            // Written at the store root under the same name TryLoad reads.
            store.WriteBytes("_dradenix-vault.json", bytes);
            return;
        }
        // Creates the root first so that the first save to a new destination succeeds.
        Directory.CreateDirectory(destinationRoot!);
        File.WriteAllBytes(VaultDescriptor.PathInRoot(destinationRoot!), bytes);
    }

    /// <summary>Throws when a destination already holds a vault of a different pair - using one destination for two
    /// pairs would scatter their files through one inventory.</summary>
    public static void EnsureBelongsToPair(VaultDescriptor? descriptor, string pairId, string destinationRoot)
    {
        if (descriptor == null) return;
        // A descriptor without a pair id is accepted for any pair.
        if (string.IsNullOrEmpty(descriptor.PairId)) return;
        // Pair ids are compared ignoring case.
        if (string.Equals(descriptor.PairId, pairId, StringComparison.OrdinalIgnoreCase)) return;
        throw new InvalidOperationException(EngineText.DestinationBelongsToAnotherPair(destinationRoot!, descriptor.PairId!));
    }

    /// <summary>True for app bookkeeping files that live among vault objects (descriptor, object index, recovery
    /// deployment) and must be skipped when walking the tree.</summary>
    public static bool IsVaultMetadataPath(string relativePath)
    {
        var name = Path.GetFileName(relativePath ?? string.Empty);
        // An empty name is never metadata. The descriptor name matches in any folder, not only at
        // the root.
        return name.Length > 0 && (
            string.Equals(name, "_dradenix-vault.json", StringComparison.OrdinalIgnoreCase)
            || ArchiveIndexStore.IsIndexFile(name)
            || RecoveryDeployment.IsDeployedPath(relativePath));
    }

    internal static void LogOpened(string pairName, string destinationRoot, bool created)
        => Internals.Log?.Info("Sync pair '{0}': {1} the vault at '{2}'", pairName, created ? "created" : "opened", destinationRoot);
}
