using System.Collections.Generic;

namespace MelsaRa.AutoBackup.LibEngine;

public static class Globals
{
    // --- Application ---

    /// <summary>
    /// Application name.
    /// </summary>
    public const string ApplicationName = "O&O AutoBackup";

    /// <summary>
    /// Shared folder under ProgramData – all processes resolve the same configuration file.
    /// </summary>
    public const string FolderCompanyName = "OO Software";
    /// <summary>
    /// Together with FolderCompanyName this forms the path under ProgramData used by License.
    /// </summary>
    public const string FolderApplicationName = "OO AutoBackup";

    /// <summary>
    /// Configuration filename.
    /// </summary>
    public const string ConfigFilename = "FenviLio.cfg";

    /// <summary>
    /// Log filename.
    /// </summary>
    public const string LogFilename = "FenviLio.log";

    /// <summary>
    /// Identifier for the console log.
    /// </summary>
    public const string CmdLogName = "OOABCMD";

    public const string UIAppName = "OOABUI";

    /// <summary>
    /// Prefix for renaming/relocating
    /// </summary>
    public const string RenameIdentifier = "DRADENIX";

    // Fixed subfolder under the target path
    public const string BackupFolderID = "Backup";

    /// <summary>
    /// The languages the application ships - the two-letter codes of the satellite assemblies next to the host executable.
    /// </summary>
    public static List<string> Localizations => ["en", "de", "fr", "es", "it", "ru", "ja", "zh"];

    /// <summary>
    /// Empty or null is accepted because an empty language means the OS language.
    /// </summary>
    public static bool IsValidLocalization(string lang) => string.IsNullOrEmpty(lang) || Localizations.Contains(lang);
}
