using System.Reflection;
using MelsaRa.AutoBackup.LibEngine;
using MelsaRa.AutoBackup.LibEngine.Configuration;

namespace MelsaRa.AutoBackup.Tests;

/// <summary>
/// Points AppConfig's configuration folder (and the licence folder) at a fresh temp folder, so a test can save
/// without touching the user's own configuration. Usage: <c>using var cfg = AppConfigRedirect.Apply();</c>
/// Dispose deletes the folder; the redirect stays on it, so a later stray save never reaches the user's file.
/// </summary>
public sealed class AppConfigRedirect : IDisposable
{
    public string Folder { get; }

    private AppConfigRedirect(string folder) => Folder = folder;

    /// <param name="init">Run AppConfig.Init on the empty folder (defaults, migrations, first save).</param>
    public static AppConfigRedirect Apply(bool init = true)
    {
        string folder = Path.Combine(Path.GetTempPath(), "mr-cfg-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(folder);
        SetStatic(typeof(AppConfig), "_workingFolderAtStartup", folder);
        SetStatic(typeof(LibEngine.License), "_folderOverride", folder);
        // What an earlier test left in AppConfig's static state is reset to a fresh process's.
        SetStatic(typeof(AppConfig), "<UnreadableConfiguration>k__BackingField", null);
        SetStatic(typeof(AppConfig), "_unreadableConfigurationFound", null);
        SetStatic(typeof(AppConfig), "_pairsInFile", 0);
        SetStatic(typeof(AppConfig), "_emptyPairListApproved", false);
        ((HashSet<Guid>)typeof(AppConfig).GetField("_removedPairIds", BindingFlags.Static | BindingFlags.NonPublic)!.GetValue(null)!).Clear();
        AppConfig.Settings = new Settings();
        if (init)
            AppConfig.Init();
        return new AppConfigRedirect(folder);
    }

    private static void SetStatic(Type type, string field, object? value) =>
        (type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic)
            ?? throw new MissingFieldException(type.FullName, field)).SetValue(null, value);

    public void Dispose()
    {
        try { Directory.Delete(Folder, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
}
