/*
 * Looks up localized engine message texts by key from the embedded EngineStrings resources and can
 * fill their numbered placeholders. Get resolves a key for the current UI culture and falls back
 * to the key itself; Format builds on Get and falls back to the unfilled template. Every remaining
 * method is a fixed wrapper that names one key and hands its arguments to Format or, when it has
 * none, calls Get. For a missing key or a template whose placeholders do not match, callers
 * therefore get text back, at worst the bare key name.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace MelsaRa.AutoBackup.LibEngine.Properties;

/// <summary>
/// Laufzeit-Zugriff auf die Ressourcentexte der Engine-Bibliothek.
///
/// Der Zugriff erfolgt über den <see cref="ResourceManager"/> auf die nach
/// <c>MelsaRa.AutoBackup.LibEngine.Properties.EngineStrings</c> gebaute
/// Ressource.
/// </summary>
internal static class EngineText
{
    /// <summary>Manager für die eingebetteten Ressourcen-Zeichenfolgen der Engine.</summary>
    private static readonly ResourceManager Manager =
        new ResourceManager(
            "MelsaRa.AutoBackup.LibEngine.Properties.EngineStrings",
            typeof(EngineText).Assembly);

    /// <summary>
    /// Liefert den Ressourcentext zu einem Namen, in der aktuellen
    /// Oberflächen-Kultur. Existiert für eine Kultur keine Übersetzung,
    /// löst der Manager über die Kulturkette bis auf die eingebettete
    /// Neutralkultur auf; fehlt der Name selbst, wird der Name als
    /// Rückgabewert geliefert und keine Ausnahme oder Leerstelle
    /// erzeugt.
    /// </summary>
    internal static string Get(string name)
    {
        // The catch covers failures of the ResourceManager itself, such as resources that cannot
        // be found in the assembly, and turns them into the same key-name fallback as a missing
        // entry.
        try
        {
            return Manager.GetString(name, CultureInfo.CurrentUICulture) ?? name;
        }
        catch (Exception)
        {
            return name;
        }
    }

    /// <summary>
    /// Setzt einen Ressourcentext mit nummerierten Platzhaltern (<c>{0}</c>)
    /// um; Werte in der aktuellen Kultur formatiert. Passen die Platzhalter
    /// nicht zu den Werten, wird der Text roh geliefert.
    /// </summary>
    internal static string Format(string name, params object[] arguments)
    {
        var template = Get(name);
        try
        {
            // The text is chosen by CurrentUICulture in Get, while numbers and dates among the
            // arguments are formatted with CurrentCulture; the two settings can differ.
            return string.Format(CultureInfo.CurrentCulture, template, arguments);
        }
        catch (FormatException)
        {
            // For example, a template "{0} of {1}" given only one argument throws FormatException
            // and is returned unfilled, placeholders included.
            return template;
        }
    }

    /// <summary>
    /// Passes written as placeholder 0 and announced as placeholder 1.
    /// </summary>
    internal static string SourceShrankWhileCopying(long written, long announced)
    {
        return Format("Copy_SourceShrankWhileCopying", written, announced);
    }

    internal static string SourceGrewWhileCopying()
    {
        return Get("Copy_SourceGrewWhileCopying");
    }

    internal static string StreamAlreadyFinished()
    {
        return Get("Copy_StreamAlreadyFinished");
    }

    /// <summary>
    /// The name is built from a translatable template, so the wording of the conflict copy's name
    /// follows the template for the current UI culture.
    /// </summary>
    internal static string ConflictCopyName(string baseName, string stamp)
    {
        return Format("Sync_ConflictCopyName", baseName, stamp);
    }

    internal static string FileTruncatedBeforeMetadata()
    {
        return Get("Vault_File_TruncatedBeforeMetadata");
    }

    internal static string FileMetadataLengthInvalid()
    {
        return Get("Vault_File_MetadataLengthInvalid");
    }

    internal static string FileMetadataIncomplete()
    {
        return Get("Vault_File_MetadataIncomplete");
    }

    internal static string FileMetadataDamaged()
    {
        return Get("Vault_File_MetadataDamaged");
    }

    internal static string FileTruncated()
    {
        return Get("Vault_File_Truncated");
    }

    /// <summary>
    /// Only wrappers that take arguments go through Format; parameterless ones such as
    /// FileTruncated use Get directly, so any braces in their text are left as written.
    /// </summary>
    internal static string FileChunkDamaged(long chunkIndex)
    {
        return Format("Vault_File_ChunkDamaged", chunkIndex);
    }

    internal static string FileSeekOutOfRange()
    {
        return Get("Vault_File_SeekOutOfRange");
    }

    internal static string FileNewerFormat(int version)
    {
        return Format("Vault_File_NewerFormat", version);
    }

    internal static string HeaderMacLengthUnexpected()
    {
        return Get("Vault_Header_MacLengthUnexpected");
    }

    internal static string HeaderFileKeyUnwrapFailed()
    {
        return Get("Vault_Header_FileKeyUnwrapFailed");
    }

    internal static string HeaderLengthUnexpected()
    {
        return Get("Vault_Header_LengthUnexpected");
    }

    internal static string HeaderNotAnEncryptedFile()
    {
        return Get("Vault_Header_NotAnEncryptedFile");
    }

    internal static string HeaderChunkSizeInvalid()
    {
        return Get("Vault_Header_ChunkSizeInvalid");
    }

    internal static string HeaderPlainLengthInvalid()
    {
        return Get("Vault_Header_PlainLengthInvalid");
    }

    internal static string MetadataPathTooLong()
    {
        return Get("Vault_Metadata_PathTooLong");
    }

    internal static string MetadataPathLengthInvalid()
    {
        return Get("Vault_Metadata_PathLengthInvalid");
    }

    internal static string KdfUnknownAlgorithm(string algorithm)
    {
        return Format("Vault_Kdf_UnknownAlgorithm", algorithm);
    }

    internal static string KdfMemoryTooLow()
    {
        return Get("Vault_Kdf_MemoryTooLow");
    }

    internal static string KdfIterationsTooLow()
    {
        return Get("Vault_Kdf_IterationsTooLow");
    }

    internal static string KdfParallelismTooLow()
    {
        return Get("Vault_Kdf_ParallelismTooLow");
    }

    internal static string KdfTooHigh()
    {
        return Get("Vault_Kdf_TooHigh");
    }

    internal static string KdfSaltMissing()
    {
        return Get("Vault_Kdf_SaltMissing");
    }

    internal static string RecoveryKeyLengthUnexpected()
    {
        return Get("Vault_RecoveryKey_LengthUnexpected");
    }

    internal static string DescriptorNewerFormat(int format)
    {
        return Format("Vault_Descriptor_NewerFormat", format);
    }

    internal static string DescriptorNoWrappedMasterKey()
    {
        return Get("Vault_Descriptor_NoWrappedMasterKey");
    }

    internal static string DescriptorVerifierMissing()
    {
        return Get("Vault_Descriptor_VerifierMissing");
    }

    internal static string DescriptorUnreadable(string destinationRoot)
    {
        return Format("Vault_Descriptor_Unreadable", destinationRoot);
    }

    internal static string ChunkSizeInvalid()
    {
        return Get("Vault_ChunkSizeInvalid");
    }

    /// <summary>
    /// Placeholder 0 is the destination root and placeholder 1 the pair id.
    /// </summary>
    internal static string DestinationBelongsToAnotherPair(string destinationRoot, string pairId)
    {
        return Format("Vault_Destination_BelongsToAnotherPair", destinationRoot, pairId);
    }

    internal static string ArchiveIndexEmpty()
    {
        return Get("Archive_Index_Empty");
    }

    /// <summary>
    /// As with the other NewerFormat messages, the number goes in as placeholder 0 and is formatted
    /// with CurrentCulture.
    /// </summary>
    internal static string ArchiveIndexNewerFormat(int format)
    {
        return Format("Archive_Index_NewerFormat", format);
    }
}
