using System;
using System.Buffers.Binary;
using System.IO;
using System.Security.Cryptography;
using MelsaRa.AutoBackup.LibEngine.Properties;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto
{
    /// <summary>
    /// The <see cref="VaultFormat.HeaderSize"/>-byte head of an encrypted file. Layout (little endian):
    /// magic (4), format version (2), chunk size (4), plain length (8), source last write UTC ticks (8),
    /// nonce prefix (4), wrapped file key (32), wrap nonce (12), wrap tag (16), content MAC length (1),
    /// content MAC (32), reserved (5). The file key is wrapped with the vault; the wrap authenticates
    /// every other header byte, so a changed header fails to unwrap.
    /// </summary>
    public sealed class EncryptedFileHeader
    {
        private const int OffVersion = 4, OffChunkSize = 6, OffPlainLength = 10, OffLastWrite = 18, OffNoncePrefix = 26;
        private const int OffWrappedKey = 30, OffWrapNonce = 62, OffWrapTag = 74, OffMacLength = 90, OffMac = 91;
        private const int MacSize = 32;

        private EncryptedFileHeader(byte[] bytes)
        {
            Bytes = bytes;
        }

        /// <summary>The complete header as stored.</summary>
        public byte[] Bytes { get; }

        public ushort Version => BinaryPrimitives.ReadUInt16LittleEndian(Bytes.AsSpan(OffVersion));

        public int ChunkSize => BinaryPrimitives.ReadInt32LittleEndian(Bytes.AsSpan(OffChunkSize));

        public long PlainLength => BinaryPrimitives.ReadInt64LittleEndian(Bytes.AsSpan(OffPlainLength));

        public DateTime SourceLastWriteUtc => new DateTime(BinaryPrimitives.ReadInt64LittleEndian(Bytes.AsSpan(OffLastWrite)), DateTimeKind.Utc);

        /// <summary>The source's content MAC, or an empty array when none was stored.</summary>
        public byte[] ContentMac => Bytes.AsSpan(OffMac, Bytes[OffMacLength]).ToArray();

        /// <summary>True when a metadata block follows the header.</summary>
        public bool HasMetadata => Version >= VaultFormat.FileFormatVersionWithMetadata;

        public long ChunkCount => VaultFormat.ChunkCount(PlainLength, ChunkSize);

        /// <summary>Builds the header of a new file and wraps <paramref name="fileKey"/> with the vault.</summary>
        public static EncryptedFileHeader Create(Vault vault, byte[] fileKey, long plainLength, int chunkSize,
                                                 DateTime sourceLastWriteUtc, byte[]? contentMac, bool hasMetadata)
        {
            if (vault is null) throw new ArgumentNullException(nameof(vault));
            VaultFormat.EnsureChunkSize(chunkSize);
            if (plainLength < 0) throw new ArgumentOutOfRangeException(nameof(plainLength), EngineText.HeaderPlainLengthInvalid());
            contentMac ??= Array.Empty<byte>();
            if (contentMac.Length != 0 && contentMac.Length != MacSize)
                throw new ArgumentException(EngineText.HeaderMacLengthUnexpected(), nameof(contentMac));

            byte[] bytes = new byte[VaultFormat.HeaderSize];
            VaultFormat.Magic.CopyTo(bytes, 0);
            BinaryPrimitives.WriteUInt16LittleEndian(bytes.AsSpan(OffVersion),
                hasMetadata ? VaultFormat.FileFormatVersionWithMetadata : VaultFormat.FileFormatVersion);
            BinaryPrimitives.WriteInt32LittleEndian(bytes.AsSpan(OffChunkSize), chunkSize);
            BinaryPrimitives.WriteInt64LittleEndian(bytes.AsSpan(OffPlainLength), plainLength);
            long ticks = sourceLastWriteUtc == default ? 0 : sourceLastWriteUtc.ToUniversalTime().Ticks;
            BinaryPrimitives.WriteInt64LittleEndian(bytes.AsSpan(OffLastWrite), ticks);
            RandomNumberGenerator.Fill(bytes.AsSpan(OffNoncePrefix, 4));
            bytes[OffMacLength] = (byte)contentMac.Length;
            contentMac.CopyTo(bytes, OffMac);

            byte[] wrapped = vault.WrapFileKey(fileKey, WrapAad(bytes), out byte[] nonce, out byte[] tag);
            wrapped.CopyTo(bytes, OffWrappedKey);
            nonce.CopyTo(bytes, OffWrapNonce);
            tag.CopyTo(bytes, OffWrapTag);
            return new EncryptedFileHeader(bytes);
        }

        /// <summary>Checks a stored header and unwraps its file key with the vault.</summary>
        /// <exception cref="InvalidDataException">Not an encrypted file, an unsupported format, or a key that does not open.</exception>
        public static EncryptedFileHeader Read(byte[] bytes, Vault vault, out byte[] fileKey)
        {
            if (bytes is null || bytes.Length != VaultFormat.HeaderSize) throw new InvalidDataException(EngineText.HeaderLengthUnexpected());
            if (!bytes.AsSpan(0, VaultFormat.Magic.Length).SequenceEqual(VaultFormat.Magic)) throw new InvalidDataException(EngineText.HeaderNotAnEncryptedFile());
            var header = new EncryptedFileHeader(bytes);
            if (header.Version == 0 || header.Version > VaultFormat.MaxSupportedFileFormatVersion)
                throw new InvalidDataException(EngineText.FileNewerFormat(header.Version));
            if (header.ChunkSize < VaultFormat.MinChunkSize || header.ChunkSize > VaultFormat.MaxChunkSize)
                throw new InvalidDataException(EngineText.HeaderChunkSizeInvalid());
            if (header.PlainLength < 0) throw new InvalidDataException(EngineText.HeaderPlainLengthInvalid());
            int macLength = bytes[OffMacLength];
            if (macLength != 0 && macLength != MacSize) throw new InvalidDataException(EngineText.HeaderMacLengthUnexpected());

            fileKey = vault.TryUnwrapFileKey(bytes.AsSpan(OffWrappedKey, VaultFormat.KeySize), bytes.AsSpan(OffWrapNonce, VaultFormat.NonceSize),
                                             bytes.AsSpan(OffWrapTag, VaultFormat.TagSize), WrapAad(bytes))
                      ?? throw new InvalidDataException(EngineText.HeaderFileKeyUnwrapFailed());
            return header;
        }

        /// <summary>Nonce of one chunk: the header's 4-byte prefix followed by the chunk index.</summary>
        public byte[] ChunkNonce(long index)
        {
            byte[] nonce = new byte[VaultFormat.NonceSize];
            Bytes.AsSpan(OffNoncePrefix, 4).CopyTo(nonce);
            BinaryPrimitives.WriteInt64LittleEndian(nonce.AsSpan(4), index);
            return nonce;
        }

        /// <summary>AAD of one chunk: its index and whether it is the last one, so chunks cannot be reordered or cut off.</summary>
        public byte[] ChunkAad(long index, bool isLast)
        {
            byte[] aad = new byte[9];
            BinaryPrimitives.WriteInt64LittleEndian(aad, index);
            aad[8] = isLast ? (byte)1 : (byte)0;
            return aad;
        }

        public byte[] MetadataNonce() => ChunkNonce(VaultFormat.MetadataChunkIndex);

        /// <summary>AAD of the metadata block: the metadata index and the plain length.</summary>
        public byte[] MetadataAad(int plainLength)
        {
            byte[] aad = new byte[12];
            BinaryPrimitives.WriteInt64LittleEndian(aad, VaultFormat.MetadataChunkIndex);
            BinaryPrimitives.WriteInt32LittleEndian(aad.AsSpan(8), plainLength);
            return aad;
        }

        /// <summary>The header with the wrap fields blanked: everything the wrap authenticates.</summary>
        private static byte[] WrapAad(byte[] header)
        {
            byte[] aad = (byte[])header.Clone();
            Array.Clear(aad, OffWrappedKey, OffMacLength - OffWrappedKey);
            return aad;
        }
    }
}
