using System.Security.Cryptography;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Serialization;
using System.Text.Json;
using System;
using System.Text;
using MelsaRa.AutoBackup.LibEngine.Properties;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;

/// <summary>Eine Verpackung des Hauptschluessels im Beschreiber: Art (Kennwort/Wiederherstellungsschluessel) +
/// Verpackungsdaten (12-Byte-Zufallswert + 32-Byte-Chiffrat + 16-Byte-Tag, Base64).</summary>
public sealed class WrappedMasterKey
{
	/// <summary>Art der Verpackung: mit dem aus dem Kennwort abgeleiteten Schluessel.</summary>
	public const string KindPassword = "password";

	/// <summary>Art der Verpackung: mit dem aus dem Wiederherstellungsschluessel abgeleiteten Schluessel.</summary>
	public const string KindRecovery = "recovery";

	/// <summary>Art der Verpackung: <see cref="KindPassword"/> oder <see cref="KindRecovery"/>.</summary>
	public string Kind { get; set; } = KindPassword;

	/// <summary>Verpackung als Base64: 12-Byte-Zufallswert + 32-Byte-Chiffrat (AES-256-GCM) + 16-Byte-Tag.</summary>
	public string Blob { get; set; } = string.Empty;
}

/// <summary>
/// Beschreiber eines Tresors: Verpackungen des Hauptschluessels (Kennwort und Wiederherstellungsschluessel),
/// KDF-Parameter, Pruefwert, Verschluesselungsblockgroesse und Kennung des Paares. Wird als JSON im Zielverzeichnis abgelegt.
/// </summary>
public sealed class VaultDescriptor
{
	public int Format { get; set; } = VaultFormat.DescriptorFormatVersion;

	/// <summary>Kennung des Paares: nur informativ, nicht authentifiziert.</summary>
	public string PairId { get; set; } = string.Empty;

	/// <summary>KDF-Parameter des Kennwort-Schluessels (Salt steht dort).</summary>
	public KdfParameters Kdf { get; set; } = new();

	/// <summary>Alle Verpackungen des 32-Byte-Hauptschluessels.</summary>
	public List<WrappedMasterKey> Wrapped { get; set; } = new();

	/// <summary>Pruefwert: Base64 des per HKDF-SHA256 (Info "dradenix-verify") aus dem Hauptschluessel abgeleiteten Werts.</summary>
	public string Verifier { get; set; } = string.Empty;

	/// <summary>Verschluesselungsblockgroesse in Byte.</summary>
	public int ChunkSize { get; set; } = VaultFormat.DefaultChunkSize;

	/// <summary>Revision des Beschreibers; wird bei jeder Neuverpackung erhoeht.</summary>
	public int Revision { get; set; }

	/// <summary>Prueft Format, Blockgroesse, KDF-Parameter, vorhandene Verpackungen und Pruefwert.</summary>
	public void Validate()
	{
		// Older or equal versions are accepted. Only a newer version is refused.
		if (Format > VaultFormat.DescriptorFormatVersion) {
			throw new NotSupportedException(EngineText.DescriptorNewerFormat(Format));
		}
		VaultFormat.EnsureChunkSize(ChunkSize);
		// A null Kdf is not rejected here. TryUnlock would then fail when it calls DeriveKek.
		Kdf?.Validate();
		if (Wrapped == null || Wrapped.Count == 0) {
			throw new InvalidDataException(EngineText.DescriptorNoWrappedMasterKey());
		}
		// Only checks that the verifier is present. Whether it matches is decided when the vault
		// is unlocked.
		if (string.IsNullOrEmpty(Verifier)) {
			throw new InvalidDataException(EngineText.DescriptorVerifierMissing());
		}
	}

	/// <summary>Findet die Verpackung einer Art (<see cref="WrappedMasterKey.KindPassword"/>/<see cref="WrappedMasterKey.KindRecovery"/>),
	/// sonst <c>null</c>; Abgleich ohne Gross-/Kleinschreibung.</summary>
	public WrappedMasterKey? Find(string kind)
	{
		foreach (WrappedMasterKey item in Wrapped) {
			// The kind is matched case-insensitively, so "Password" in JSON is found as the
			// password wrap. With duplicate kinds, the first one in the list wins.
			if (string.Equals(item.Kind, kind, StringComparison.OrdinalIgnoreCase)) { return item; }
		}
		return null;
	}

	/// <summary>Setzt fuer eine Art eine neue Verpackung (ersetzt eine vorhandene).</summary>
	public void Set(string kind, string blob)
	{
		// Replacing in place keeps at most one entry per kind and keeps the list order unchanged.
		WrappedMasterKey? existing = Find(kind);
		if (existing is not null) {
			existing.Blob = blob;
			return;
		}
		Wrapped.Add(new WrappedMasterKey { Kind = kind, Blob = blob });
	}

	/// <summary>Kopie des Beschreibers.</summary>
	public VaultDescriptor Clone()
	{
		var copy = new VaultDescriptor
		{
			Format = Format,
			PairId = PairId,
			Revision = Revision,
			Kdf = Kdf.Clone(),
			Verifier = Verifier,
			ChunkSize = ChunkSize
		};
		// The wraps are copied as new objects, so Set on the copy does not change this descriptor.
		foreach (WrappedMasterKey item in Wrapped) {
			copy.Wrapped.Add(new WrappedMasterKey { Kind = item.Kind, Blob = item.Blob });
		}
		return copy;
	}

	/// <summary>Kurzkennung aus dem Pruefwert (fuer Anzeige/Hinweise); kein Geheimnis.</summary>
	[JsonIgnore]
	public string ShortId
	{
		get {
			if (string.IsNullOrEmpty(Verifier)) { return "????????"; }
			// The first 4 bytes of SHA-256 over the verifier text, giving 8 hex characters. It is
			// derived only from the public verifier.
			return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Verifier)), 0, 4);
		}
	}

	public string ToJson()
		=> JsonSerializer.Serialize(this, VaultJsonContext.Default.VaultDescriptor);

	public static VaultDescriptor FromJson(string json)
	{
		// A JSON literal null yields null here and is turned into an exception. Validation runs
		// before the caller gets the object.
		VaultDescriptor? data = JsonSerializer.Deserialize(json, VaultJsonContext.Default.VaultDescriptor)
			?? throw new InvalidDataException("Der Tresor-Beschreiber ist leer.");
		data.Validate();
		return data;
	}

	/// <summary>Vollstaendiger Pfad der Beschreiberdatei im Zielverzeichnis.</summary>
	public static string PathInRoot(string destinationRoot)
		=> Path.Combine(destinationRoot ?? string.Empty, VaultFormat.DescriptorFileName);
}
