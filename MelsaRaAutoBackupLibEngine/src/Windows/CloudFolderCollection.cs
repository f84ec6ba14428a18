using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using Microsoft.Win32;

namespace MelsaRa.AutoBackup.LibEngine.Windows
{
    /// <summary>
    /// Folders kept in sync by a cloud provider, which backups leave out unless a pair includes
    /// them: the folders held here plus the folder of every OneDrive account of the user.
    /// </summary>
    /// <remarks>
    /// As a collection, only the folders are written to the settings file; the XML serializer
    /// does not write the other members of a collection type.
    /// </remarks>
    public class CloudFolderCollection : List<string>
    {
        private const string OneDriveAccountsKey = @"Software\Microsoft\OneDrive\Accounts";

        /// <summary>The former global switch: leave the OneDrive folders out of backups.</summary>
        public bool ExcludeOneDriveFolders { get; set; } = true;

        /// <summary>
        /// Patterns that match everything under a cloud folder: the folders of this collection
        /// and the OneDrive account folders found now.
        /// </summary>
        [XmlIgnore]
        public ExcludedFileObjectCollection ExcludedFileObjects
        {
            get
            {
                var excluded = new ExcludedFileObjectCollection();
                foreach (string folder in this)
                    if (!string.IsNullOrWhiteSpace(folder))
                        excluded.AddFolder(folder);
                foreach (OneDriveAccount account in GetOneDriveAccounts())
                    excluded.AddFolder(account.Path);
                return excluded;
            }
        }

        /// <summary>Whether <paramref name="path"/> is a OneDrive account folder or lies beneath one.</summary>
        public static bool IsUnderOneDriveAccount(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return false;
            string full = Path.GetFullPath(path).TrimEnd('\\', '/');
            foreach (OneDriveAccount account in GetOneDriveAccounts())
            {
                string root = account.Path.TrimEnd('\\', '/');
                if (full.Equals(root, StringComparison.OrdinalIgnoreCase)
                    || (full.StartsWith(root, StringComparison.OrdinalIgnoreCase)
                        && (full[root.Length] == '\\' || full[root.Length] == '/')))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The OneDrive accounts the current user has set up on this computer, as the OneDrive
        /// client registers them; accounts without a folder are left out. Empty off Windows.
        /// </summary>
        public static List<OneDriveAccount> GetOneDriveAccounts()
        {
            var accounts = new List<OneDriveAccount>();
            if (!OperatingSystem.IsWindows())
                return accounts;
            try
            {
                using RegistryKey? key = Registry.CurrentUser.OpenSubKey(OneDriveAccountsKey);
                if (key == null)
                    return accounts;
                foreach (string name in key.GetSubKeyNames())
                {
                    using RegistryKey? account = key.OpenSubKey(name);
                    string? folder = account?.GetValue("UserFolder") as string;
                    if (string.IsNullOrWhiteSpace(folder))
                        continue;
                    accounts.Add(new OneDriveAccount
                    {
                        Path = folder,
                        DisplayName = account!.GetValue("DisplayName") as string ?? account.GetValue("UserEmail") as string ?? name,
                        IsBusiness = name.StartsWith("Business", StringComparison.OrdinalIgnoreCase),
                    });
                }
            }
            catch (Exception)
            {
                // An unreadable registry leaves the accounts found so far.
            }
            return accounts;
        }
    }
}
