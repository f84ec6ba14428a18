using System;
using System.IO;
using System.Security.Cryptography;

using Logging = MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto
{
    /// <summary>
    /// Keeps the <see cref="ArchiveIndex"/> of an obfuscated backup encrypted in one file at the
    /// destination root. Layout: magic (4), format byte, nonce (12), tag (16), ciphertext of the
    /// index JSON under the vault's index key; the first 5 bytes are the AAD.
    /// </summary>
    public static class ArchiveIndexStore
    {
        /// <summary>Name of the index file in the destination root.</summary>
        public const string FileName = "_dradenix-index.dat";

        private const byte Format = 1;
        private const int PrefixSize = 5;

        public static string PathIn(string root) => Path.Combine(root ?? string.Empty, FileName);

        /// <summary>True for the index file and the temporary file a save writes first.</summary>
        public static bool IsIndexFile(string name)
        {
            name = Path.GetFileName(name ?? string.Empty);
            return string.Equals(name, FileName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, FileName + ".tmp", StringComparison.OrdinalIgnoreCase);
        }

        public static bool Exists(string root) => File.Exists(PathIn(root));

        /// <summary>The stored index, or null when the file is missing or cannot be read with this vault.</summary>
        public static ArchiveIndex? TryLoad(string root, Vault vault)
        {
            string path = PathIn(root);
            try
            {
                if (!File.Exists(path)) return null;
                byte[] blob = File.ReadAllBytes(path);
                int headerSize = PrefixSize + VaultFormat.NonceSize + VaultFormat.TagSize;
                if (blob.Length < headerSize || !blob.AsSpan(0, 4).SequenceEqual(VaultFormat.Magic) || blob[4] != Format)
                {
                    Logging.Internals.Log?.Warning("'{0}' is not an index file this version can read", path);
                    return null;
                }

                byte[]? plain = vault.TryDecryptIndexBlob(blob.AsSpan(headerSize),
                                                          blob.AsSpan(PrefixSize, VaultFormat.NonceSize),
                                                          blob.AsSpan(PrefixSize + VaultFormat.NonceSize, VaultFormat.TagSize),
                                                          blob.AsSpan(0, PrefixSize));
                if (plain == null)
                {
                    Logging.Internals.Log?.Warning("The index '{0}' does not open with this vault or is damaged", path);
                    return null;
                }

                try
                {
                    using var stream = new MemoryStream(plain, writable: false);
                    return ArchiveIndex.ReadFrom(stream);
                }
                finally
                {
                    CryptographicOperations.ZeroMemory(plain);
                }
            }
            catch (Exception ex)
            {
                Logging.Internals.Log?.Warning("Reading the index '{0}' failed: {1}", path, ex.Message);
                return null;
            }
        }

        /// <summary>Encrypts and writes the index; a temporary file replaces the old one only when complete.</summary>
        public static void Save(string root, Vault vault, ArchiveIndex index)
        {
            if (vault == null) throw new ArgumentNullException(nameof(vault));
            if (index == null) throw new ArgumentNullException(nameof(index));
            index.UpdatedUtc = DateTime.UtcNow;

            byte[] plain;
            using (var stream = new MemoryStream())
            {
                index.WriteTo(stream);
                plain = stream.ToArray();
            }

            byte[] prefix = new byte[PrefixSize];
            VaultFormat.Magic.CopyTo(prefix, 0);
            prefix[4] = Format;
            byte[] cipher = vault.EncryptIndexBlob(plain, prefix, out byte[] nonce, out byte[] tag);
            CryptographicOperations.ZeroMemory(plain);

            Directory.CreateDirectory(root);
            string path = PathIn(root);
            string temp = path + ".tmp";
            using (var output = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                output.Write(prefix);
                output.Write(nonce);
                output.Write(tag);
                output.Write(cipher);
                output.Flush(true);
            }
            File.Move(temp, path, overwrite: true);
        }
    }
}
