using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using MelsaRa.AutoBackup.LibEngine.Properties;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto
{
    /// <summary>
    /// Per-file metadata that is encrypted together with the file payload.
    /// </summary>
    /// <remarks>
    /// <para>Its own block in the cipher file, under its own tag, and absent when no metadata is given.</para>
    /// <para><see cref="RelativePath"/> records the file's path so a restore can put it back.</para>
    /// </remarks>
    public sealed class FileMetadata
    {
        /// <summary> Structure version written today. </summary>
        public const byte CurrentStructVersion = 1;

        /// <summary>
        /// One version byte plus a 4-byte path length.
        /// </summary>
        private const int HeaderBytes = 5;

        /// <summary>
        /// Path of the source a restore puts back, relative to the vault root.
        /// Empty when it was never set.
        /// </summary>
        public string RelativePath { get; set; } = string.Empty;

        /// <summary>Creates metadata with <see cref="RelativePath"/> unset.</summary>
        public FileMetadata() { }

        /// <summary>Creates metadata recording <paramref name="relativePath"/>.</summary>
        public FileMetadata(string relativePath) => RelativePath = relativePath ?? string.Empty;

        /// <summary>
        /// The plain structure as it is encrypted and stored: the 5-byte header (version byte,
        /// 32-bit path length) followed by the path as UTF-8. Nothing is padded.
        /// </summary>
        public byte[] ToBytes()
        {
            // The limit counts UTF-8 bytes, not characters. A non-ASCII character takes 2 to 4
            // bytes.
            byte[] path = Encoding.UTF8.GetBytes(RelativePath ?? string.Empty);
            // Keeps the whole block within 64 KiB.
            if (path.Length > 65531)
                throw new ArgumentException(EngineText.MetadataPathTooLong(), nameof(RelativePath));

            // For "docs/a.txt" the path takes 10 bytes, so the result is 15 bytes.
            byte[] result = new byte[HeaderBytes + path.Length];
            result[0] = CurrentStructVersion;
            BinaryPrimitives.WriteInt32LittleEndian(result.AsSpan(1), path.Length);
            Buffer.BlockCopy(path, 0, result, HeaderBytes, path.Length);
            return result;
        }

        /// <summary>
        /// Reads the structure back.
        /// </summary>
        /// <remarks>
        /// This method takes untrusted input: a short span, version 0 or a length that does not
        /// fit the span all throw.
        /// </remarks>
        /// <exception cref="InvalidDataException">
        /// The span is too short, the version is 0 or the path length is impossible.
        /// </exception>
        public static FileMetadata FromBytes(ReadOnlySpan<byte> bytes)
        {
            // Fewer than 5 bytes cannot hold the version and the length.
            if (bytes.Length < HeaderBytes) throw new InvalidDataException("Der Vorsatz der Datei ist zu kurz.");

            byte version = bytes[0];
            // Version 0 is never written.
            if (version == 0)
                throw new InvalidDataException("Der Vorsatz der Datei nennt keine Aufbaufassung.");

            // Any nonzero version is read with this layout, including versions above
            // CurrentStructVersion.
            int pathLength = BinaryPrimitives.ReadInt32LittleEndian(bytes.Slice(1));
            // Bytes after the path are ignored.
            if (pathLength < 0 || HeaderBytes + pathLength > bytes.Length)
                throw new InvalidDataException(EngineText.MetadataPathLengthInvalid());

            // Invalid UTF-8 decodes to replacement characters rather than throwing.
            string path = Encoding.UTF8.GetString(bytes.Slice(HeaderBytes, pathLength));

            return new FileMetadata(path);
        }
    }
}
