using System;
using MelsaRa.AutoBackup.LibEngine.Properties;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;

/// <summary>
/// Grundlagen des Tresor-Verschluesselungsformats:
/// - Verschluesselung: AES-256-GCM je Block, mit Kopfbereich von <see cref="HeaderSize"/> Byte und einem Tag je Block.
/// - Schluessel: 32 Byte (AES-256).
/// - Optionaler Metadaten-Block mit 4-Byte-Laengenangabe und eigenem Tag.
/// </summary>
public static class VaultFormat
{
	/// <summary>Dateiformat-Revision 1.</summary>
	public const ushort FileFormatVersion = 1;

	/// <summary>Dateiformat-Revision 2: Format 1 + Metadaten-Block.</summary>
	public const ushort FileFormatVersionWithMetadata = 2;

	/// <summary>Hoechste unterstuetzte Dateiformat-Revision.</summary>
	public const ushort MaxSupportedFileFormatVersion = FileFormatVersionWithMetadata;

	/// <summary>Blockindex des Metadaten-Blocks.</summary>
	public const long MetadataChunkIndex = -1;

	/// <summary>Anzahl der Bytes der Laengenangabe des Metadaten-Blocks.</summary>
	public const int MetadataLengthPrefixSize = 4;

	/// <summary>Hoechstlaenge der unverschluesselten Metadaten in Byte.</summary>
	public const int MaxMetadataLength = 65536;

	/// <summary>Formatversion des Beschreibers.</summary>
	public const int DescriptorFormatVersion = 1;

	/// <summary>Groesse des Kopfbereichs in Byte.</summary>
	public const int HeaderSize = 128;

	/// <summary>
	/// GCM sizes used in every wrap and blob layout here. Changing them alters the stored format
	/// and makes the fixed-length check on a master key blob reject existing blobs.
	/// </summary>
	public const int TagSize = 16;
	public const int NonceSize = 12;
	public const int KeySize = 32;

	/// <summary>Standard-Verschluesselungsblockgroesse.</summary>
	public const int DefaultChunkSize = 1 * 1024 * 1024;

	public const int MinChunkSize = 4 * 1024;
	public const int MaxChunkSize = 64 * 1024 * 1024;

	/// <summary>Dateiendung verschluesselter Dateien.</summary>
	public const string FileSuffix = ".dradenix";

	/// <summary>Dateiname des Beschreibers im Zielverzeichnis.</summary>
	public const string DescriptorFileName = "_dradenix-vault.json";

	/// <summary>Kennbytes verschluesselter Dateien.</summary>
	public static readonly byte[] Magic = new byte[] { 79, 79, 70, 66 };

	/// <returns>Hat der Dateiname die Endung <see cref="FileSuffix"/>?</returns>
	public static bool HasSuffix(string? fileName)
		=> !string.IsNullOrEmpty(fileName) && fileName.EndsWith(FileSuffix, StringComparison.OrdinalIgnoreCase);

	/// <summary>Entfernt die Endung <see cref="FileSuffix"/>, falls vorhanden.</summary>
	public static string StripSuffix(string fileName)
	{
		if (!HasSuffix(fileName)) { return fileName; }
		return fileName.Substring(0, fileName.Length - FileSuffix.Length);
	}

	/// <returns>Dateiname mit Endung, die nur angehaengt wird, wenn sie noch fehlt.</returns>
	public static string AddSuffix(string fileName)
	{
		// Idempotent: a name that already ends in the suffix, in any letter case, is returned
		// unchanged.
		if (!HasSuffix(fileName)) { return fileName + FileSuffix; }
		return fileName;
	}

	/// <returns>Anzahl der Verschluesselungsbloecke (0 bei 0 Byte).</returns>
	public static long ChunkCount(long plainLength, int chunkSize)
	{
		EnsureChunkSize(chunkSize);
		if (plainLength < 0) { throw new ArgumentOutOfRangeException(nameof(plainLength)); }
		if (plainLength == 0) { return 0; }
		// Ceiling division. Example: 10000 bytes in 4096-byte chunks gives 3 chunks, the last
		// holding 1808 bytes.
		return (plainLength + chunkSize - 1) / chunkSize;
	}

	/// <returns>Laenge der verschluesselten Datei in Byte ohne Metadaten-Block.</returns>
	public static long CipherLength(long plainLength, int chunkSize)
		=> HeaderSize + plainLength + ChunkCount(plainLength, chunkSize) * TagSize;

	/// <summary>Laenge der verschluesselten Datei mit optionalem Metadaten-Block (<paramref name="metadataLength"/> = 0: ohne).</summary>
	public static long CipherLength(long plainLength, int chunkSize, int metadataLength)
	{
		if (metadataLength < 0) { throw new ArgumentOutOfRangeException(nameof(metadataLength)); }
		long baseLen = CipherLength(plainLength, chunkSize);
		// A length of 0 means no metadata block at all, not an empty block with a prefix and a
		// tag.
		if (metadataLength == 0) { return baseLen; }
		// The metadata block adds a 4-byte length prefix, the data itself and its own 16-byte tag.
		// Example: 100 bytes of metadata add 120 bytes.
		return baseLen + MetadataLengthPrefixSize + metadataLength + TagSize;
	}

	/// <summary>Gegenteil zu <see cref="CipherLength(long, int)"/>.</summary>
	public static bool TryPlainLength(long cipherLength, int chunkSize, out long plainLength)
	{
		EnsureChunkSize(chunkSize);
		plainLength = 0;
		if (cipherLength < HeaderSize) { return false; }
		// A bare header is the encoding of an empty file, because zero plain bytes give zero
		// chunks and so no tags.
		if (cipherLength == HeaderSize) { return true; }
		long body = cipherLength - HeaderSize;
		long perChunk = chunkSize + TagSize;
		long count = body / perChunk;
		// A partial last chunk still carries its own tag, so any remainder past whole
		// chunk-plus-tag units counts as one more chunk. Example with chunk size 4096: a
		// 10176-byte file has a 10048-byte body, which is 2 full units of 4112 bytes plus 1824
		// bytes, so the count is 3.
		if (body - count * perChunk > 0) { count++; }
		long plain = body - count * TagSize;
		// A body that holds only tags, or less, cannot come from a non-empty plain length.
		if (plain <= 0) { return false; }
		// Rejects lengths that no plain length could produce, such as a leftover no larger than
		// one tag. Example: 10048 minus 3 tags of 16 bytes gives 10000, and ChunkCount(10000,
		// 4096) is 3 again, so the length is accepted.
		if (ChunkCount(plain, chunkSize) != count) { return false; }
		plainLength = plain;
		return true;
	}

	/// <summary>
	/// Every size calculation and every descriptor runs through this check, so chunk sizes outside
	/// 4 KiB to 64 KiB are rejected before any arithmetic is done.
	/// </summary>
	internal static void EnsureChunkSize(int chunkSize)
	{
		if (chunkSize < MinChunkSize || chunkSize > MaxChunkSize) {
			throw new ArgumentOutOfRangeException(nameof(chunkSize), chunkSize, EngineText.ChunkSizeInvalid());
		}
	}
}
