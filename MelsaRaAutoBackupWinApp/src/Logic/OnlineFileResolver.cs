using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.Shared.Lib.Base.FileEx;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.UI.Converter;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// Before a run: settles, for every pair still set to ask, how its online-only cloud files
/// (files not downloaded to this computer) are handled.
/// </summary>
public static class OnlineFileResolver
{
    /// <summary>
    /// Asks for each pair whose handling is <see cref="SyncPair.OnlineFileHandlingEnum.Ask"/> and whose
    /// source holds online-only files, and stores the answer on the pair. False when the user cancelled.
    /// </summary>
    public static bool Resolve(IEnumerable<SyncPair> pairs, Window? owner)
    {
        bool changed = false;
        foreach (var pair in (pairs ?? Enumerable.Empty<SyncPair>()).Where(p => p is not null))
        {
            if (pair.OnlineFileHandling != SyncPair.OnlineFileHandlingEnum.Ask || !Directory.Exists(pair.Left))
                continue;

            var summary = CloudFiles.SummarizeOnlineOnly(pair.Left, pair.IncludeSubfolders);
            if (!summary.HasAny)
                continue;

            // Downloading everything is offered when it fits comfortably; otherwise each file is
            // downloaded only for its copy and released again.
            long free = -1, total = 0;
            try
            {
                var drive = FileOps.GetDriveInfo(pair.Left);
                if (drive is not null)
                {
                    free = drive.AvailableFreeSpace;
                    total = drive.TotalSize;
                }
            }
            catch (Exception ex)
            {
                Internals.Log?.Debug("OnlineFileResolver: free space of '{0}' unknown: {1}", pair.Left, ex.Message);
            }
            var download = CloudFiles.SmartSelectHandling(summary.TotalBytes, free, summary.MaxFileBytes, total);

            string text = string.Format(CultureInfo.CurrentCulture, Resources.OnlineFiles_Intro,
                RunNotifications.PairLabel(pair),
                summary.FileCount.ToString("N0", CultureInfo.CurrentCulture),
                Converter.ConvertBytes((ulong)Math.Max(0, summary.TotalBytes)))
                + Environment.NewLine + Environment.NewLine
                + (download == SyncPair.OnlineFileHandlingEnum.Smart ? Resources.OnlineFiles_Smart_Text : Resources.OnlineFiles_DownloadAll_Text)
                + Environment.NewLine + Resources.OnlineFiles_Skip_Text;

            var answer = owner is not null
                ? MessageBox.Show(owner, text, Resources.OnlineFiles_Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question)
                : MessageBox.Show(text, Resources.OnlineFiles_Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (answer == MessageBoxResult.Cancel || answer == MessageBoxResult.None)
            {
                Internals.Log?.Info("OnlineFileResolver: the user cancelled at pair '{0}'", pair.Name ?? string.Empty);
                if (changed) AppConfig.Save(true);
                return false;
            }

            pair.OnlineFileHandling = answer == MessageBoxResult.Yes ? download : SyncPair.OnlineFileHandlingEnum.Skip;
            changed = true;
            Internals.Log?.Info("OnlineFileResolver: pair '{0}' handles its {1} online-only files as {2}", pair.Name ?? string.Empty, summary.FileCount, pair.OnlineFileHandling);
        }

        if (changed) AppConfig.Save(true);
        return true;
    }
}
