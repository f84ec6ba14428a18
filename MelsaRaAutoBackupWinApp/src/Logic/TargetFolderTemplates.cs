using System;
using System.Globalization;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.WinApp.Properties;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// The three target-folder templates, read and written through the one place
/// every caller shares.
///
/// A template stored exactly as its fallback is stored as empty, so the
/// fallback — and any change to the translated word inside it — still applies
/// to a machine that never chose its own.
/// </summary>
internal static class TargetFolderTemplates
{
    /// <summary>The fallback for a pair at its default level of backup.</summary>
    public static string DefaultBackup => Resources.SelectDrive_PathToAddToDevice_Backup;

    /// <summary>The fallback for a pair held at level of Sync.</summary>
    public static string DefaultSync => Resources.SelectDrive_PathToAddToDevice_Sync;

    /// <summary>The fallback for the restore folder.</summary>
    public static string DefaultRestore => string.Format(CultureInfo.InvariantCulture,
        "{0}_{1}_{2}", Resources.SelectDrive_PathToAddToDevice_Restore, "{date}", "{time}");

    /// <summary>The template for a pair at its default level of backup.</summary>
    public static string Backup
    {
        // An empty or blank stored value yields the fallback; a stored one is trimmed on the way
        // out.
        get => Effective(AppConfig.Settings.TargetFolderTemplateBackup, DefaultBackup);
        set => AppConfig.Settings.TargetFolderTemplateBackup = Store(value, DefaultBackup);
    }

    /// <summary>The template for a pair held at level of Sync.</summary>
    public static string Sync
    {
        get => Effective(AppConfig.Settings.TargetFolderTemplateSync, DefaultSync);
        set => AppConfig.Settings.TargetFolderTemplateSync = Store(value, DefaultSync);
    }

    /// <summary>The restore template.</summary>
    public static string Restore
    {
        get => Effective(AppConfig.Settings.TargetFolderTemplateRestore, DefaultRestore);
        set => AppConfig.Settings.TargetFolderTemplateRestore = Store(value, DefaultRestore);
    }

    /// <summary>The name <paramref name="template"/> produces for this moment.</summary>
    public static string Preview(string template)
        => TargetFolderTemplate.Expand(template, DateTime.Now);

    private static string Store(string? value, string fallback)
    {
        // Trimmed before comparing, so " Backup " equal to the fallback after trimming is stored
        // as empty.
        var trimmed = (value ?? string.Empty).Trim();
        return string.Equals(trimmed, fallback, StringComparison.Ordinal) ? string.Empty : trimmed;
    }

    private static string Effective(string? stored, string fallback)
        => string.IsNullOrWhiteSpace(stored) ? fallback : stored.Trim();
}
