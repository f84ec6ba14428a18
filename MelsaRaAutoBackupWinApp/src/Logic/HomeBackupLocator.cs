using System;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Windows;
using SyncPairsCollection = MelsaRa.AutoBackup.LibEngine.BusinessLogic.SyncPairCollection;

namespace MelsaRa.AutoBackup.WinApp.Logic
{
   /// <summary>
   /// Locates the special pairs the app knows by origin, so Home and the
   /// disk indicator need no configured pair names:
   /// <list type="bullet">
   /// <item><description><b>MyFiles</b> (origin 1) - the primary backup pair shown on Home
   /// (<c>BackupOfMyFiles</c> is gone - re-running the wizard updates the MyFiles
   /// pair IN PLACE; its own backup of the destination is the restored <c>Backups</c> shortcut).</description></item>
   /// <item><description><b>OSProtection</b> (origin 0) - a multi-source pair backing up the user profile
   /// with folders pinned to other drives. Only ever the user's own folder paths, NEVER internal app paths,
   /// so it is safe to resolve and display here too.
   /// The shape test: the profile folder without its subtree, and no source under a OneDrive account.</description></item>
   /// </list>
   /// </summary>
   public static class HomeBackupLocator
   {
      /// <summary>
      /// Returns the MyFiles backup pair (origin 1), else the OSProtection pair (origin 0),
      /// or null when neither is configured.
      /// </summary>
      public static SyncPair FindMyFilesPair()
      {
         // A missing configuration means no pair, not an error.
         SyncPairsCollection pairs = AppConfig.Settings?.Pairs;
         if (pairs == null)
         {
            return null;
         }

         foreach (SyncPair pair in pairs)
         {
            if (pair == null)
            {
               continue;
            }

            // Origin 1 = MyFiles (BackupOfMyFiles is gone - MyFiles updates in
            // place; its own backup is the restored Backups shortcut).
            if (pair.Origin == SyncPair.PairOriginEnum.MyFiles && pair.IsBackupMode)
            {
               return pair;
            }
         }

         // Resolved once for the whole loop; an empty result means no OSProtection pair can match.
         string profileRoot = SafeProfileRoot();
         foreach (SyncPair pair in pairs)
         {
            if (pair == null || pair.Origin != SyncPair.PairOriginEnum.MyFiles || !pair.IsBackupMode || !pair.IsMultiSource)
            {
               continue;
            }

            bool hasProfileRoot = false;
            bool underOneDrive = false;
            foreach (PairSource source in pair.SourceFolders)
            {
               if (source == null || string.IsNullOrWhiteSpace(source.Path))
               {
                  continue;
               }

               // One OneDrive source disqualifies the whole pair, so the loop stops at once.
               if (CloudFolderCollection.IsUnderOneDriveAccount(source.Path))
               {
                  underOneDrive = true;
                  break;
               }

               // Only a profile source without subfolders matches; a profile source with its whole
               // subtree does not.
               if (!source.IncludeSubfolders && !string.IsNullOrEmpty(profileRoot) && PathEquals(source.Path, profileRoot))
               {
                  hasProfileRoot = true;
               }
            }

            if (hasProfileRoot && !underOneDrive)
            {
               return pair;
            }
         }

         return null;
      }

      private static string SafeProfileRoot()
      {
         try
         {
            return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
         }
         catch
         {
            // An empty string leaves hasProfileRoot false, so no OSProtection pair is returned.
            return string.Empty;
         }
      }

      private static bool PathEquals(string a, string b) =>
         string.Equals(a?.TrimEnd('\\', '/'), b?.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase);
   }
}
