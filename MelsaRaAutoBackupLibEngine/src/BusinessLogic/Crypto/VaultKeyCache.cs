using MelsaRa.AutoBackup.LibEngine.Properties;
using MelsaRa.Shared.Lib.Base.Logging;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;

/// <summary>
/// Per-user DPAPI cache of the archive vault's master key, one file per sync pair - so a
/// backup that runs on a timer after one password prompt finds the key instead of taking
/// or dead-ending on a headless run. The cache holds the same secret a recovery kit does.
/// </summary>
public sealed class VaultKeyCache
{
    private readonly string _directory;

    /// <summary>Off Windows there is no DPAPI: the key is kept in memory, for the process, under its cache file's path.</summary>
    private static readonly ConcurrentDictionary<string, byte[]> Memory = new(StringComparer.Ordinal);

    public VaultKeyCache(string directory)
    {
        // A null directory is rejected here, so every path built later has a root.
        _directory = directory ?? throw new ArgumentNullException(nameof(directory));
    }

    public bool Exists(string pairId) => File.Exists(PathFor(pairId)) || Memory.ContainsKey(PathFor(pairId));

    /// <summary>Stores the vault's master key for the pair (in memory off Windows); false when the key is not
    /// exportable (a recovered vault) or DPAPI fails.</summary>
    public bool Store(string pairId, Vault vault)
    {
        if (vault == null) throw new ArgumentNullException(nameof(vault));
        var master = vault.ExportMasterKey();
        try
        {
            if (!OperatingSystem.IsWindows())
            {
                Memory[PathFor(pairId)] = (byte[])master.Clone();
                return true;
            }
            // The entropy binds the blob to this pair id, and CurrentUser scope means only the
            // same Windows user can unprotect it.
            var protectedBytes = ProtectedData.Protect(master, Entropy(pairId), DataProtectionScope.CurrentUser);
            Directory.CreateDirectory(_directory);
            File.WriteAllBytes(PathFor(pairId), protectedBytes);
            return true;
        }
        catch (Exception ex)
        {
            Internals.Log?.Error("Caching the vault key for pair '" + pairId + "' failed", ex);
            return false;
        }
        finally
        {
            // Wipes the plain master key whether protecting or writing succeeded or threw.
            CryptographicOperations.ZeroMemory(master);
        }
    }

    /// <summary>Tries the cached key against the destination's vault descriptor; null when absent, unreadable or
    /// not the destination's key.</summary>
    public Vault? TryUnlock(string pairId, VaultDescriptor descriptor)
    {
        var path = PathFor(pairId);
        if (Memory.TryGetValue(path, out var kept)) return Vault.TryUnlockWithMasterKey(descriptor, kept);
        if (!File.Exists(path)) return null;
        byte[]? master = null;
        try
        {
            // Unprotect throws for another user or for a file written under a different pair id;
            // that lands in the catch and yields null, the same as a missing cache file.
            master = ProtectedData.Unprotect(File.ReadAllBytes(path), Entropy(pairId), DataProtectionScope.CurrentUser);
            return Vault.TryUnlockWithMasterKey(descriptor, master);
        }
        catch (Exception ex)
        {
            Internals.Log?.Debug("Reading the cached vault key for pair '{0}' failed: {1}", pairId, ex.Message);
            return null;
        }
        finally
        {
            // Wipes the plain master key on every outcome; it stays null only when reading or
            // unprotecting threw.
            if (master != null) CryptographicOperations.ZeroMemory(master);
        }
    }

    public void Remove(string pairId)
    {
        try
        {
            // Drops the key and the recorded descriptor together; a failure is only logged and
            // never thrown.
            var path = PathFor(pairId);
            if (Memory.TryRemove(path, out var kept)) CryptographicOperations.ZeroMemory(kept);
            if (File.Exists(path)) File.Delete(path);
            var descriptorPath = DescriptorPathFor(pairId);
            if (File.Exists(descriptorPath)) File.Delete(descriptorPath);
        }
        catch (Exception ex)
        {
            Internals.Log?.Debug("Removing the cached vault key for pair '{0}' failed: {1}", pairId, ex.Message);
        }
    }

    /// <summary>Records the vault descriptor of a pair's archive destination so it can be asked of an offline
    /// destination (which has no _dradenix-vault.json, and a cache file holds only the one pair it was written
    /// for). Records metadata - wrapped keys and KDF parameters, never a password or key - and a failure here
    /// must never fail the backup.</summary>
    public void StoreDescriptor(string pairId, VaultDescriptor descriptor)
    {
        // A null descriptor is ignored silently rather than thrown.
        if (descriptor == null) return;
        try
        {
            Directory.CreateDirectory(_directory);
            File.WriteAllText(DescriptorPathFor(pairId), descriptor.ToJson(), Encoding.UTF8);
        }
        catch (Exception ex)
        {
            Internals.Log?.Debug("Recording the vault descriptor for pair '{0}' failed: {1}", pairId, ex.Message);
        }
    }

    public VaultDescriptor? TryLoadDescriptor(string pairId)
    {
        try
        {
            var path = DescriptorPathFor(pairId);
            if (!File.Exists(path)) return null;
            return VaultDescriptor.FromJson(File.ReadAllText(path, Encoding.UTF8));
        }
        catch (Exception ex)
        {
            Internals.Log?.Debug("Reading the recorded vault descriptor for pair '{0}' failed: {1}", pairId, ex.Message);
            return null;
        }
    }

    /// <summary>
    /// A null pair id contributes nothing, so the entropy is the prefix alone.
    /// </summary>
    private static byte[] Entropy(string pairId) => Encoding.UTF8.GetBytes("dradenix-vault-cache:" + (pairId ?? string.Empty));

    private string PathFor(string pairId) => Path.Combine(_directory, "vault-" + Safe(pairId) + ".dpapi");
    private string DescriptorPathFor(string pairId) => Path.Combine(_directory, "vault-" + Safe(pairId) + ".json");
    /// <summary>
    /// Every character that is not a letter or digit becomes '_'. For example, "A-1" and "A.1" both
    /// give "vault-A_1.dpapi", while Entropy still uses the raw id.
    /// </summary>
    private static string Safe(string pairId)
    {
        var sb = new StringBuilder(pairId?.Length ?? 0);
        foreach (var c in pairId ?? string.Empty)
            sb.Append(char.IsLetterOrDigit(c) ? c : '_');
        return sb.ToString();
    }
}
