using System;
using System.Globalization;
using System.Windows;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.UI.Dialogs;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// The program location steps of the application start: hand-off to the installed copy,
/// relocation into the permanent location and the report about it.
/// </summary>
public static class ProgramLocationStartup
{
    /// <summary>
    /// Hands this start over to the installed copy when that one is the same or newer. True when
    /// the caller has to shut down.
    /// </summary>
    public static bool TryHandOff(string[] args) => ProgramLocation.TryHandOff(args);

    /// <summary>
    /// Copies the program into the permanent location and starts the copy there (the /RELOCATE
    /// switch). True when the copy runs and the caller has to shut down; otherwise the user is told
    /// why nothing was moved.
    /// </summary>
    public static bool Relocate(string[] args)
    {
        var result = ProgramLocation.Relocate(args);
        if (result.Succeeded)
            return true;

        string text = result.Failure == ProgramLocation.RelocationFailure.AlreadyThere
            ? string.Format(CultureInfo.CurrentCulture, Resources.ProgramLocation_Relocate_AlreadyThere, result.TargetPath)
            : string.Format(CultureInfo.CurrentCulture, Resources.ProgramLocation_Relocate_Failed, result.TargetPath, result.Detail ?? result.Failure.ToString());
        MessageBoxEx.Show(text, Resources.ApplicationName, MessageBoxButton.OK,
            result.Failure == ProgramLocation.RelocationFailure.AlreadyThere ? MessageBoxImage.Information : MessageBoxImage.Warning);
        return false;
    }

    /// <summary>
    /// Asks the setup question once (see <see cref="SetupPrompt"/>) and carries out a wanted move
    /// into the permanent location. True when the moved copy runs and the caller has to shut down.
    /// </summary>
    public static bool EnsureConfigured(string[] args)
    {
        SetupPrompt.EnsureConfigured();

        // The move asked for (here or in the settings) happens at the start after the answer.
        if (!AppConfig.Settings.PermanentLocationWanted || ProgramLocation.RunsFromPermanentLocation)
            return false;

        var result = ProgramLocation.Relocate(args);
        if (!result.Succeeded)
            Internals.Log?.Warning("ProgramLocationStartup: the move to the permanent location did not take place ({0} {1})",
                result.Failure, result.Detail ?? string.Empty);
        return result.Succeeded;
    }

    /// <summary>Tells the user that this copy was moved here from <paramref name="relocatedFrom"/>.</summary>
    public static void ReportRelocation(string relocatedFrom)
    {
        if (string.IsNullOrEmpty(relocatedFrom))
            return;

        MessageBoxEx.Show(
            string.Format(CultureInfo.CurrentCulture, Resources.ProgramLocation_Relocated_Text, relocatedFrom, ProgramLocation.PermanentFolder),
            Resources.ProgramLocation_Relocated_Title, MessageBoxButton.OK, MessageBoxImage.Information);
    }
}
