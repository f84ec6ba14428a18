using System.Security.Cryptography;
using System;
using System.Text;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;

/// <summary>
/// Ein geoeffneter Tresor: der 32 Byte lange Hauptschluessel (Master key) sowie die daraus per HKDF-SHA256
/// abgeleiteten Schluessel je Verwendungszweck (Verpackung der Dateischluessel, Inhalt-Mac, Indextabelle).
/// </summary>
public sealed class Vault : IDisposable
{
	private static readonly byte[] InfoKeyWrap = Encoding.UTF8.GetBytes("dradenix-keywrap");
	private static readonly byte[] InfoContentMac = Encoding.UTF8.GetBytes("dradenix-content-mac");
	/// <summary>
	/// This info string only produces the verifier stored in the descriptor. Because it differs
	/// from the three working-key strings, the stored value reveals none of those keys.
	/// </summary>
	private static readonly byte[] InfoVerifier = Encoding.UTF8.GetBytes("dradenix-verify");

	private static readonly byte[] InfoIndex = Encoding.UTF8.GetBytes("dradenix-index");

	private byte[] _masterKey;
	private byte[] _keyWrapKey;
	private byte[] _contentMacKey;

	private byte[] _indexKey;
	private bool _disposed;

	private Vault(byte[] masterKey, int chunkSize, string pairId)
	{
		_masterKey = masterKey;
		// Each purpose gets a separate 32-byte key from HKDF with its own info string, so a file
		// key wrap, a content MAC and an index blob never share a key. Changing an info string
		// breaks every archive that already exists.
		_keyWrapKey = Derive(masterKey, InfoKeyWrap);
		_contentMacKey = Derive(masterKey, InfoContentMac);
		_indexKey = Derive(masterKey, InfoIndex);
		ChunkSize = chunkSize;
		PairId = pairId ?? string.Empty;
	}

	/// <summary>Verschluesselungsblockgroesse in Byte.</summary>
	public int ChunkSize { get; }

	/// <summary>Kennung des Paares: nur informativ, nicht authentifiziert.</summary>
	public string PairId { get; }

	/// <summary>Erzeugt einen neuen Tresor: zufaelliger Hauptschluessel, Beschreiber mit Pruefwert sowie zwei Verpackungen
	/// des Hauptschluessels (Kennwort und Wiederherstellungsschluessel). Der Wiederherstellungsschluessel wird als Text
	/// in <paramref name="recoveryKeyText"/> zurueckgegeben.</summary>
	public static Vault Create(
		string pairId,
		string password,
		out VaultDescriptor descriptor,
		out string recoveryKeyText,
		int chunkSize = VaultFormat.DefaultChunkSize,
		KdfParameters? kdf = null)
	{
		if (string.IsNullOrEmpty(password)) { throw new ArgumentException("Kennwort fehlt.", nameof(password)); }

		VaultFormat.EnsureChunkSize(chunkSize);

		byte[] masterKey = RandomNumberGenerator.GetBytes(VaultFormat.KeySize);
		byte[] hwkParts = Array.Empty<byte>();

		try {
			recoveryKeyText = RecoveryKey.Create(out hwkParts);

			descriptor = new VaultDescriptor
			{
				PairId = pairId ?? string.Empty,
				Kdf = kdf ?? KdfParameters.CreateDefault(),
				ChunkSize = chunkSize,
				Verifier = Convert.ToBase64String(Derive(masterKey, InfoVerifier))
			};

			// The KEK lives only for this one wrap and is zeroed even if the wrap throws.
			byte[] kek = descriptor.Kdf.DeriveKek(password);
			try { descriptor.Set(WrappedMasterKey.KindPassword, WrapMaster(masterKey, kek)); }
			finally { CryptographicOperations.ZeroMemory(kek); }

			byte[] recoveryKek = RecoveryKey.DeriveKek(hwkParts);
			try { descriptor.Set(WrappedMasterKey.KindRecovery, WrapMaster(masterKey, recoveryKek)); }
			finally { CryptographicOperations.ZeroMemory(recoveryKek); }

			// The Vault takes ownership of masterKey and zeroes it in Dispose, so it is not zeroed
			// here.
			return new Vault(masterKey, chunkSize, descriptor.PairId);
		}
		finally {
			// hwkParts starts as an empty array, so this zeroing also runs safely when
			// RecoveryKey.Create throws before assigning it.
			CryptographicOperations.ZeroMemory(hwkParts);
		}
	}

	/// <summary>Oeffnet den Tresor mit dem Kennwort. <c>null</c>, wenn keine Kennwort-Verpackung vorhanden ist,
	/// das Kennwort leer ist oder nicht passt.</summary>
	public static Vault? TryUnlock(VaultDescriptor descriptor, string password)
	{
		if (descriptor is null) { throw new ArgumentNullException(nameof(descriptor)); }
		descriptor.Validate();
		WrappedMasterKey? wrapped = descriptor.Find(WrappedMasterKey.KindPassword);
		if (wrapped is null) { return null; }

		// An empty password is treated as a mismatch rather than an error, unlike Create and
		// RewrapPassword.
		if (string.IsNullOrEmpty(password)) { return null; }

		byte[] kek = descriptor.Kdf.DeriveKek(password);
		try { return TryUnlockWithKek(descriptor, wrapped, kek); }
		finally { CryptographicOperations.ZeroMemory(kek); }
	}

	/// <summary>Oeffnet den Tresor mit dem Wiederherstellungsschluessel. <c>null</c>, wenn keine passende Verpackung
	/// vorhanden ist oder der Schluessel ungueltig ist bzw. nicht passt.</summary>
	public static Vault? TryUnlockWithRecoveryKey(VaultDescriptor descriptor, string recoveryKeyText)
	{
		if (descriptor is null) { throw new ArgumentNullException(nameof(descriptor)); }
		descriptor.Validate();
		WrappedMasterKey? wrapped = descriptor.Find(WrappedMasterKey.KindRecovery);
		if (wrapped is null) { return null; }

		if (!RecoveryKey.TryParse(recoveryKeyText, out byte[] hwkParts)) { return null; }

		byte[] kek = RecoveryKey.DeriveKek(hwkParts);
		try { return TryUnlockWithKek(descriptor, wrapped, kek); }
		finally {
			CryptographicOperations.ZeroMemory(kek);
			CryptographicOperations.ZeroMemory(hwkParts);
		}
	}

	/// <summary>
	/// Oeffnet den Tresor direkt mit einem bereits bekannten Hauptschluessel (32 Byte), ohne Kennwort oder
	/// Wiederherstellungsschluessel. Der Schluessel wird ueber den Pruefwert (<see cref="VerifierMatches"/>) geprueft;
	/// <c>null</c>, wenn er fehlt, die falsche Laenge hat oder nicht passt.
	/// </summary>
	public static Vault? TryUnlockWithMasterKey(VaultDescriptor descriptor, byte[] masterKey)
	{
		if (descriptor is null) { throw new ArgumentNullException(nameof(descriptor)); }
		descriptor.Validate();
		if (masterKey is null || masterKey.Length != VaultFormat.KeySize) { return null; }

		if (!VerifierMatches(descriptor, masterKey)) { return null; }

		// The clone gives the Vault its own buffer. Dispose zeroes that buffer, so the caller's
		// array is left untouched.
		return new Vault((byte[])masterKey.Clone(), descriptor.ChunkSize, descriptor.PairId);
	}

	private static Vault? TryUnlockWithKek(VaultDescriptor descriptor, WrappedMasterKey wrapped, byte[] kek)
	{
		byte[]? mk = TryUnwrapMaster(wrapped.Blob, kek);
		if (mk is null) { return null; }

		// A successful GCM decrypt is checked again against the stored verifier, so a wrap whose
		// key differs from the descriptor's master key is refused. The rejected key is zeroed
		// because no Vault takes ownership of it.
		if (!VerifierMatches(descriptor, mk)) {
			CryptographicOperations.ZeroMemory(mk);
			return null;
		}

		return new Vault(mk, descriptor.ChunkSize, descriptor.PairId);
	}

	/// <summary>Verpackt den Hauptschluessel neu mit einem neuen Kennwort; mit <paramref name="freshSalt"/> werden neue
	/// KDF-Parameter erzeugt. Die Verpackung mit dem Wiederherstellungsschluessel bleibt unveraendert.</summary>
	public void RewrapPassword(VaultDescriptor descriptor, string newPassword, bool freshSalt = true)
	{
		ThrowIfDisposed();
		if (descriptor is null) { throw new ArgumentNullException(nameof(descriptor)); }
		if (string.IsNullOrEmpty(newPassword)) { throw new ArgumentException("Kennwort fehlt.", nameof(newPassword)); }

		// New KDF parameters invalidate the old password wrap, so the wrap is written again
		// straight afterwards. The recovery wrap does not depend on Kdf and stays valid.
		if (freshSalt) { descriptor.Kdf = KdfParameters.CreateDefault(); }

		byte[] kek = descriptor.Kdf.DeriveKek(newPassword);
		try { descriptor.Set(WrappedMasterKey.KindPassword, WrapMaster(_masterKey, kek)); }
		finally { CryptographicOperations.ZeroMemory(kek); }
		// Revision is only raised after the wrap has been stored. A failure before that leaves it
		// unchanged.
		descriptor.Revision++;
	}

	/// <summary>Erzeugt einen neuen Wiederherstellungsschluessel, ersetzt dessen Verpackung und liefert den Text.</summary>
	public string RewrapRecoveryKey(VaultDescriptor descriptor)
	{
		ThrowIfDisposed();
		if (descriptor is null) { throw new ArgumentNullException(nameof(descriptor)); }

		// The returned text is the only copy of the new recovery key. Once the wrap is replaced,
		// the previous recovery key no longer opens the vault.
		string text = RecoveryKey.Create(out byte[] parts);
		byte[] kek = RecoveryKey.DeriveKek(parts);
		try { descriptor.Set(WrappedMasterKey.KindRecovery, WrapMaster(_masterKey, kek)); }
		finally {
			CryptographicOperations.ZeroMemory(kek);
			CryptographicOperations.ZeroMemory(parts);
		}
		descriptor.Revision++;
		return text;
	}

	/// <summary>Prueft, ob der Beschreiber zu diesem Tresor gehoert.</summary>
	public bool Matches(VaultDescriptor? descriptor)
	{
		ThrowIfDisposed();
		return descriptor is not null && VerifierMatches(descriptor, _masterKey);
	}

	/// <summary>Liefert eine Kopie des Hauptschluessels (32 Byte). Der Aufrufer muss die Kopie nach Gebrauch
	/// per <see cref="CryptographicOperations.ZeroMemory(Span{byte})"/> loeschen.</summary>
	internal byte[] ExportMasterKey()
	{
		ThrowIfDisposed();
		return (byte[])_masterKey.Clone();
	}

	/// <summary>Verpackt einen Dateischluessel per AES-256-GCM. Das Ergebnis ist <paramref name="fileKey"/>.Length Byte lang;
	/// <paramref name="nonce"/>/<paramref name="tag"/> speichert der Aufrufer.</summary>
	internal byte[] WrapFileKey(byte[] fileKey, ReadOnlySpan<byte> aad, out byte[] nonce, out byte[] tag)
	{
		ThrowIfDisposed();
		nonce = RandomNumberGenerator.GetBytes(VaultFormat.NonceSize);
		tag = new byte[VaultFormat.TagSize];
		// GCM output is the same length as its input. The authentication data is bound by the tag,
		// so decrypting needs exactly the same aad.
		byte[] wrapped = new byte[fileKey.Length];
		using var gcm = new AesGcm(_keyWrapKey, VaultFormat.TagSize);
		gcm.Encrypt(nonce, fileKey, wrapped, tag, aad);
		return wrapped;
	}

	/// <summary>Gegenteil zu <see cref="WrapFileKey"/>; <c>null</c> bei falschem Schluessel oder veraenderten Daten.</summary>
	internal byte[]? TryUnwrapFileKey(ReadOnlySpan<byte> cipher, ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> tag, ReadOnlySpan<byte> aad)
	{
		ThrowIfDisposed();
		byte[] plain = new byte[cipher.Length];
		try {
			using var gcm = new AesGcm(_keyWrapKey, VaultFormat.TagSize);
			gcm.Decrypt(nonce, cipher, tag, plain, aad);
			return plain;
		} catch (CryptographicException) {
			// On an authentication failure the partly written buffer is zeroed before null is
			// returned.
			CryptographicOperations.ZeroMemory(plain);
			return null;
		}
	}

	/// <summary>Berechnet den Inhalt-Mac einer Pruefsumme (HMAC-SHA256).</summary>
	public byte[] ComputeContentMac(byte[] contentHash)
	{
		ThrowIfDisposed();
		if (contentHash is null) { throw new ArgumentNullException(nameof(contentHash)); }
		return HMACSHA256.HashData(_contentMacKey, contentHash);
	}

	/// <summary>Textvariante: berechnet den Inhalt-Mac einer als Text vorliegenden Pruefsumme (UTF-8).</summary>
	public byte[] ComputeContentMac(string checksum)
		=> ComputeContentMac(Encoding.UTF8.GetBytes(checksum ?? string.Empty));

	/// <summary>Verschluesselt einen Puffer der Indextabelle per AES-256-GCM mit dem abgeleiteten Indexschluessel.
	/// Das Ergebnis ist <paramref name="plain"/>.Length Byte lang; <paramref name="nonce"/>/<paramref name="tag"/> speichert der Aufrufer.</summary>
	internal byte[] EncryptIndexBlob(byte[] plain, ReadOnlySpan<byte> aad, out byte[] nonce, out byte[] tag)
	{
		ThrowIfDisposed();
		nonce = RandomNumberGenerator.GetBytes(VaultFormat.NonceSize);
		tag = new byte[VaultFormat.TagSize];
		byte[] cipher = new byte[plain.Length];
		using var gcm = new AesGcm(_indexKey, VaultFormat.TagSize);
		gcm.Encrypt(nonce, plain, cipher, tag, aad);
		return cipher;
	}

	/// <summary>Gegenteil zu <see cref="EncryptIndexBlob"/>; <c>null</c> bei falschem Schluessel oder veraenderten Daten.</summary>
	internal byte[]? TryDecryptIndexBlob(ReadOnlySpan<byte> cipher, ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> tag, ReadOnlySpan<byte> aad)
	{
		ThrowIfDisposed();
		byte[] plain = new byte[cipher.Length];
		try {
			using var gcm = new AesGcm(_indexKey, VaultFormat.TagSize);
			gcm.Decrypt(nonce, cipher, tag, plain, aad);
			return plain;
		} catch (CryptographicException) {
			CryptographicOperations.ZeroMemory(plain);
			return null;
		}
	}

	private static byte[] Derive(byte[] masterKey, byte[] info)
		=> HKDF.DeriveKey(HashAlgorithmName.SHA256, masterKey, VaultFormat.KeySize, null, info);

	private static bool VerifierMatches(VaultDescriptor descriptor, byte[] masterKey)
	{
		byte[] stored;
		// A verifier that is not valid Base64 counts as a mismatch instead of throwing.
		try { stored = Convert.FromBase64String(descriptor.Verifier); }
		catch (FormatException) { return false; }

		byte[] expected = Derive(masterKey, InfoVerifier);
		// A constant-time comparison, so how long the comparison takes does not show how many
		// bytes match.
		try { return CryptographicOperations.FixedTimeEquals(stored, expected); }
		finally { CryptographicOperations.ZeroMemory(expected); }
	}

	/// <summary>Verpackung: 12-Byte-Zufallswert + 32-Byte-Chiffrat (AES-256-GCM) + 16-Byte-Tag; als Base64.</summary>
	private static string WrapMaster(byte[] masterKey, byte[] kek)
	{
		byte[] nonce = RandomNumberGenerator.GetBytes(VaultFormat.NonceSize);
		byte[] cipher = new byte[masterKey.Length];
		byte[] tag = new byte[VaultFormat.TagSize];
		using (var gcm = new AesGcm(kek, VaultFormat.TagSize)) {
			gcm.Encrypt(nonce, masterKey, cipher, tag);
		}
		// Layout: nonce at 0 to 11, ciphertext at 12 to 43, tag at 44 to 59, which is 60 bytes and
		// 80 Base64 characters.
		byte[] blob = new byte[VaultFormat.NonceSize + cipher.Length + VaultFormat.TagSize];
		Buffer.BlockCopy(nonce, 0, blob, 0, nonce.Length);
		Buffer.BlockCopy(cipher, 0, blob, nonce.Length, cipher.Length);
		Buffer.BlockCopy(tag, 0, blob, nonce.Length + cipher.Length, tag.Length);
		return Convert.ToBase64String(blob);
	}

	private static byte[]? TryUnwrapMaster(string blobText, byte[] kek)
	{
		byte[] blob;
		try { blob = Convert.FromBase64String(blobText ?? string.Empty); }
		catch (FormatException) { return null; }

		int expected = VaultFormat.NonceSize + VaultFormat.KeySize + VaultFormat.TagSize;
		// Any blob length other than 12 + 32 + 16 bytes is refused before decryption is tried.
		if (blob.Length != expected) { return null; }

		byte[] plain = new byte[VaultFormat.KeySize];
		try {
			using var gcm = new AesGcm(kek, VaultFormat.TagSize);
			gcm.Decrypt(
				blob.AsSpan(0, VaultFormat.NonceSize),
				blob.AsSpan(VaultFormat.NonceSize, VaultFormat.KeySize),
				blob.AsSpan(VaultFormat.NonceSize + VaultFormat.KeySize, VaultFormat.TagSize),
				plain);
			return plain;
		} catch (CryptographicException) {
			CryptographicOperations.ZeroMemory(plain);
			return null;
		}
	}

	private void ThrowIfDisposed()
	{
		if (_disposed) { throw new ObjectDisposedException(nameof(Vault)); }
	}

	public void Dispose()
	{
		// Repeated calls are harmless. Afterwards every member that checks ThrowIfDisposed throws.
		if (_disposed) { return; }
		_disposed = true;
		CryptographicOperations.ZeroMemory(_masterKey);
		CryptographicOperations.ZeroMemory(_keyWrapKey);
		CryptographicOperations.ZeroMemory(_contentMacKey);
		CryptographicOperations.ZeroMemory(_indexKey);
		// The keys are replaced by empty arrays so the zeroed buffers are not reused.
		_masterKey = Array.Empty<byte>();
		_keyWrapKey = Array.Empty<byte>();
		_contentMacKey = Array.Empty<byte>();
		_indexKey = Array.Empty<byte>();
	}
}
