using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace MelsaRa.Shared.Lib.Install;

/// <summary>
/// Why a manifest could not be parsed at all: the bytes on the wire are not a manifest this
/// client can accept - see <see cref="Error"/>.
/// </summary>
public sealed class ToolManifestException : Exception
{
    public ToolManifestError Error { get; }

    public ToolManifestException(ToolManifestError error, string message)
        : base(message)
    {
        // Error tells a rejected manifest's cause; TryFetchManifestAsync logs it alongside the
        // message.
        Error = error;
    }

    /// <summary>
    /// Keeps the JsonException as the inner exception, so the position of the parse error is not
    /// lost.
    /// </summary>
    public ToolManifestException(ToolManifestError error, string message, Exception innerException)
        : base(message, innerException)
    {
        Error = error;
    }
}

/// <summary>
/// One downloadable package: the architecture it is built for, the file it is stored under and how to verify it:
/// <em>Size</em> and <em>Sha256</em>.
/// </summary>
public sealed class ToolPackage
{
    /// <summary>
    /// The architecture the <em>File</em> was built for.
    /// </summary>
    public ToolArchitecture Architecture { get; }

    public string ArchitectureName => ToolManifest.ArchitectureName(Architecture);

    /// <summary>
    /// The plain file name only, validated in <see cref="ToolManifest.Parse(string)"/>, so that joining it with a
    /// local directory cannot point anywhere else.
    /// </summary>
    public string FileName { get; }

    public long Size { get; }

    /// <summary>
    /// Lower case, whatever case the manifest used.
    /// </summary>
    public string Sha256 { get; }

    internal ToolPackage(ToolArchitecture architecture, string fileName, long size, string sha256) {
        Architecture = architecture;
        FileName = fileName;
        Size = size;
        Sha256 = sha256;
    }

    public override string ToString() => $"{ArchitectureName}:{FileName} ({Size} bytes)";
}

/// <summary>
/// A version manifest: schema, version, packaging style, optional changelog and one package per architecture.
/// </summary>
/// <remarks>
/// Additional properties are ignored (not rejected).
/// Missing required fields and an unknown <em>Schema</em> are rejected, never defaulted.
/// </remarks>
public sealed class ToolManifest
{
    /// <summary>
    /// The only schema this client reads.
    /// </summary>
    public const int SupportedSchema = 1;

    /// <summary>
    /// The largest manifest accepted, in bytes.
    /// </summary>
    public const long MaximumBytes = 65536L;

    private sealed class Dto
    {
        [JsonPropertyName("schema")]
        public int? Schema { get; set; }

        [JsonPropertyName("version")]
        public string? Version { get; set; }

        [JsonPropertyName("style")]
        public string? Style { get; set; }

        [JsonPropertyName("changelog")]
        public string? Changelog { get; set; }

        [JsonPropertyName("packages")]
        public List<PackageDto>? Packages { get; set; }
    }

    private sealed class PackageDto
    {
        [JsonPropertyName("arch")]
        public string? Arch { get; set; }

        [JsonPropertyName("file")]
        public string? File { get; set; }

        /// <summary>
        /// Nullable so that a missing size can be told apart from zero, and both are rejected.
        /// </summary>
        [JsonPropertyName("size")]
        public long? Size { get; set; }

        [JsonPropertyName("sha256")]
        public string? Sha256 { get; set; }
    }

    /// <summary>
    /// Exactly 64 hex digits, the 32 bytes of a SHA-256 hash written as hex; both cases are
    /// accepted and lowered later.
    /// </summary>
    private static readonly Regex Sha256Pattern = new(
        "^[0-9a-fA-F]{64}$",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// Case-insensitive names, trailing commas and comments are tolerated so that a hand-edited
    /// manifest still parses.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new() {
        PropertyNameCaseInsensitive = true,
        AllowTrailingCommas = true,
        ReadCommentHandling = JsonCommentHandling.Skip,
    };

    public int Schema { get; }

    /// <summary>
    /// Always a four-part <see cref="System.Version"/>.
    /// </summary>
    public System.Version Version { get; }

    public ToolPackagingStyle Style { get; }

    public string StyleName => Style.ToString();

    /// <summary>
    /// <see langword="null"/> when the manifest names none; otherwise an absolute HTTPS URL.
    /// </summary>
    public System.Uri? Changelog { get; }

    /// <summary>
    /// Never empty and without two entries of one architecture, see
    /// <see cref="ToolArchitecture"/>.
    /// </summary>
    public IReadOnlyList<ToolPackage> Packages { get; }

    private ToolManifest(int schema, System.Version version, ToolPackagingStyle style, System.Uri? changelog, IReadOnlyList<ToolPackage> packages) {
        Schema = schema;
        Version = version;
        Style = style;
        Changelog = changelog;
        Packages = packages;
    }

    public static ToolManifest Parse(string json) {
        if (json == null) {
            throw new ArgumentNullException(nameof(json));
        }
        return Parse(Encoding.UTF8.GetBytes(json));
    }

    public static ToolManifest Parse(byte[] utf8Json) {
        if (utf8Json == null) {
            throw new ArgumentNullException(nameof(utf8Json));
        }
        // The size is checked before any parsing, so an oversized manifest is rejected without
        // being deserialized.
        if (utf8Json.Length > MaximumBytes) {
            throw new ToolManifestException(ToolManifestError.TooLarge,
                $"Manifest is {utf8Json.Length} bytes, more than the {MaximumBytes} bytes a manifest may have.");
        }
        var json = (ReadOnlySpan<byte>)utf8Json;
        // A leading UTF-8 byte order mark is skipped.
        if (json.Length >= 3 && json[0] == 0xEF && json[1] == 0xBB && json[2] == 0xBF) {
            json = json.Slice(3);
        }
        Dto? dto;
        try {
            dto = JsonSerializer.Deserialize<Dto>(json, SerializerOptions);
        } catch (JsonException ex) {
            throw new ToolManifestException(ToolManifestError.InvalidJson, "Manifest is not valid JSON: " + ex.Message, ex);
        }
        // The JSON literal null deserializes to null and is reported as an empty manifest.
        if (dto == null) {
            throw new ToolManifestException(ToolManifestError.InvalidJson, "Manifest is empty.");
        }
        return FromDto(dto);
    }

    private static ToolManifest FromDto(Dto dto) {
        if (dto.Schema == null) {
            throw new ToolManifestException(ToolManifestError.MissingField, "Manifest has no 'schema' field.");
        }
        if (dto.Schema.Value != SupportedSchema) {
            throw new ToolManifestException(ToolManifestError.UnsupportedSchema,
                $"Manifest schema {dto.Schema.Value} is not supported; this client reads schema {SupportedSchema}.");
        }
        if (string.IsNullOrWhiteSpace(dto.Version)) {
            throw new ToolManifestException(ToolManifestError.MissingField, "Manifest has no 'version' field.");
        }
        if (!TryParseFourPartVersion(dto.Version!, out var version)) {
            throw new ToolManifestException(ToolManifestError.InvalidVersion,
                "Manifest version '" + dto.Version + "' is not a four-part version.");
        }
        if (string.IsNullOrWhiteSpace(dto.Style)) {
            throw new ToolManifestException(ToolManifestError.MissingField, "Manifest has no 'style' field.");
        }
        // Enum.TryParse also accepts numbers and comma lists, so undefined values and any text
        // starting with a digit are refused as well. Only the member names are accepted.
        if (!Enum.TryParse<ToolPackagingStyle>(dto.Style, true, out var style)
            || !Enum.IsDefined(style)
            || char.IsDigit(dto.Style!.Trim()[0])) {
            throw new ToolManifestException(ToolManifestError.UnsupportedStyle,
                "Manifest style '" + dto.Style + "' is not supported.");
        }
        System.Uri? changelog = null;
        if (!string.IsNullOrWhiteSpace(dto.Changelog)) {
            if (!System.Uri.TryCreate(dto.Changelog!, System.UriKind.Absolute, out changelog)
                || !string.Equals(changelog.Scheme, System.Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)) {
                throw new ToolManifestException(ToolManifestError.InvalidChangelog,
                    "Manifest changelog '" + dto.Changelog + "' is not an absolute HTTPS URL.");
            }
        }
        if (dto.Packages == null) {
            throw new ToolManifestException(ToolManifestError.MissingField, "Manifest has no 'packages' field.");
        }
        if (dto.Packages.Count == 0) {
            throw new ToolManifestException(ToolManifestError.NoPackages, "Manifest lists no packages.");
        }
        var packages = new List<ToolPackage>(dto.Packages.Count);
        var seenArchitectures = new HashSet<ToolArchitecture>();
        foreach (var packageDto in dto.Packages) {
            if (packageDto == null) {
                throw new ToolManifestException(ToolManifestError.InvalidPackage, "Manifest contains an empty package entry.");
            }
            if (!TryParseArchitecture(packageDto.Arch, out var architecture)) {
                throw new ToolManifestException(ToolManifestError.InvalidPackage,
                    "Package architecture '" + packageDto.Arch + "' is unknown.");
            }
            // Checked before the other fields, so a duplicate is reported as such even if its
            // entry is otherwise invalid.
            if (!seenArchitectures.Add(architecture)) {
                throw new ToolManifestException(ToolManifestError.DuplicateArchitecture,
                    "Manifest lists two packages for architecture '" + ArchitectureName(architecture) + "'.");
            }
            if (!IsSafeFileName(packageDto.File)) {
                throw new ToolManifestException(ToolManifestError.InvalidPackage,
                    "Package file name '" + packageDto.File + "' is missing or not a plain file name.");
            }
            if (packageDto.Size == null || packageDto.Size.Value <= 0L) {
                throw new ToolManifestException(ToolManifestError.InvalidPackage,
                    "Package '" + packageDto.File + "' has no positive size.");
            }
            if (string.IsNullOrWhiteSpace(packageDto.Sha256) || !Sha256Pattern.IsMatch(packageDto.Sha256!)) {
                throw new ToolManifestException(ToolManifestError.InvalidPackage,
                    "Package '" + packageDto.File + "' has no valid SHA-256.");
            }
            // The hash is stored in lower case, so it can be compared directly with lower-case hex
            // output.
            packages.Add(new ToolPackage(architecture, packageDto.File!, packageDto.Size.Value, packageDto.Sha256!.ToLowerInvariant()));
        }
        return new ToolManifest(dto.Schema.Value, version!, style, changelog, packages.AsReadOnly());
    }

    /// <remarks>
    /// <see cref="System.Version.TryParse(string?, out System.Version?)"/> accepts two and three components as well;
    /// those are rejected here.
    /// </remarks>
    private static bool TryParseFourPartVersion(string text, out System.Version? version) {
        version = null;
        if (!System.Version.TryParse(text.Trim(), out var parsed)) {
            return false;
        }
        // Build and Revision are -1 when the text has only two or three parts, for example "1.2.3"
        // gives Revision -1 and is rejected.
        if (parsed.Build < 0 || parsed.Revision < 0) {
            return false;
        }
        version = parsed;
        return true;
    }

    /// <summary>
    /// <see langword="true"/> only for a plain file name: not <c>.</c> or <c>..</c>, no leading or trailing blanks,
    /// no invalid characters and nothing that <see cref="Path.GetFileName(string?)"/> would strip as a directory.
    /// </summary>
    private static bool IsSafeFileName(string? name) {
        // 255 is the usual limit for one path component on Windows file systems.
        if (string.IsNullOrWhiteSpace(name) || name!.Length > 255) {
            return false;
        }
        if (name == "." || name == ".." || name.Trim() != name) {
            return false;
        }
        if (name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0) {
            return false;
        }
        // A name with a separator or root differs from its GetFileName result, for example
        // "a/b.exe" gives "b.exe", so it is rejected.
        return string.Equals(Path.GetFileName(name), name, StringComparison.Ordinal);
    }

    /// <summary>
    /// The package for <paramref name="architecture"/>; <see langword="null"/> when the manifest has none.
    /// </summary>
    public ToolPackage? FindPackage(ToolArchitecture architecture) {
        foreach (var package in Packages) {
            if (package.Architecture == architecture) {
                return package;
            }
        }
        return null;
    }

    /// <summary>
    /// The package for <see cref="CurrentArchitecture"/>; <see langword="null"/> when
    /// the manifest has none for it or the architecture is unknown.
    /// </summary>
    public ToolPackage? FindPackageForThisMachine()
    {
        var architecture = CurrentArchitecture;
        return architecture == null ? null : FindPackage(architecture.Value);
    }

    /// <summary>
    /// Whether the manifest version is newer than <paramref name="installedVersion"/>; always
    /// <see langword="true"/> when that is <see langword="null"/>.
    /// </summary>
    public bool IsNewerThan(System.Version? installedVersion)
    {
        // Compares all four parts; with a null installed version it is always newer, so an unknown
        // installation is always offered an update.
        return installedVersion == null || Version > installedVersion;
    }

    /// <summary>
    /// <see langword="null"/> on an OS architecture the enum does not cover: such a machine gets no package
    /// from <see cref="FindPackageForThisMachine"/> rather than a crash.
    /// </summary>
    public static ToolArchitecture? CurrentArchitecture => RuntimeInformation.OSArchitecture switch {
        Architecture.X64 => ToolArchitecture.X64,
        Architecture.Arm64 => ToolArchitecture.Arm64,
        Architecture.X86 => ToolArchitecture.X86,
        _ => null,
    };

    public static string ArchitectureName(ToolArchitecture architecture) => architecture switch {
        ToolArchitecture.X86 => "x86",
        ToolArchitecture.X64 => "x64",
        ToolArchitecture.Arm64 => "arm64",
        _ => throw new ArgumentOutOfRangeException(nameof(architecture)),
    };

    /// <summary>
    /// Accepts only the three names the manifest writes; anything else is left for the caller to react
    /// to instead of guessed.
    /// </summary>
    public static bool TryParseArchitecture(string? text, out ToolArchitecture architecture) {
        // Surrounding blanks and case are ignored, so " X64 " is accepted as x64.
        switch (text?.Trim().ToLowerInvariant()) {
        case "x86":
            architecture = ToolArchitecture.X86;
            return true;
        case "x64":
            architecture = ToolArchitecture.X64;
            return true;
        case "arm64":
            architecture = ToolArchitecture.Arm64;
            return true;
        default:
            // The out value is X86 on failure only because one must be assigned; callers must
            // check the return value.
            architecture = ToolArchitecture.X86;
            return false;
        }
    }

    public override string ToString() => $"schema {Schema}, version {Version}, {StyleName}, {Packages.Count} package(s)";
}
