/*
 * Keeps a license string in an XML file under the common application data folder. The file has the
 * same name as Globals.ConfigFilename, and its root element and namespace match Settings. Setting
 * Data to a new value writes the file at once. Load reads the file back and reports whether a
 * non-empty string is stored. A read failure is logged at debug level and clears the data, while a
 * write failure is swallowed.
 */
using MelsaRa.Shared.Lib.Base.FileEx;
using MelsaRa.Shared.Lib.Base.Logging;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml.Serialization;

namespace MelsaRa.AutoBackup.LibEngine;

[XmlRoot("Settings", Namespace = "https://www.oo-software.com")]
public class License
{
    private string? _Data;
    private static string? _folderOverride;

    public string? Data
    {
        get => _Data;
        set
        {
            // Only a changed value is written, so assigning the current value again, null
            // included, leaves the file alone.
            if (value != _Data)
            {
                _Data = value;
                Save();
            }
        }
    }

    /// <summary>
    /// Any non-empty string counts, and its content is not inspected.
    /// </summary>
    public bool IsValid => !string.IsNullOrEmpty(Data);

    private static string LicenseFileName => FileOps.PathCombine(LicenseFolderPath, "FenviLio.cfg");

    /// <summary>
    /// Loads the license from <see cref="LicenseFileName"/>; returns whether a valid license is stored.
    /// </summary>
    public bool Load()
    {
        try
        {
            Internals.Log?.Debug("Loading license from {0}", LicenseFileName);

            // If the wait does not report the file readable, _Data keeps its previous value and
            // the result reflects that.
            if (LockedFile.WaitForFileToRead(LicenseFileName) == true)
            {
                FileStream fs = new(LicenseFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                XmlSerializer SerializerObj = new(typeof(License));
                License? li = (License?)SerializerObj.Deserialize(fs);
                fs.Close();
                // Assigns the field rather than Data, so loading does not call Save and rewrite
                // the file it just read.
                _Data = li?.Data;
            }
        }
        catch
        {
            // Any exception ends up here, not only a missing file, and leaves no license.
            Internals.Log?.Debug("{0} not found - no license used.", LicenseFileName);
            _Data = null;
        }

        return IsValid;
    }

    private void Save()
    {
        try
        {
            Internals.Log?.Debug("Saving license to {0}", LicenseFileName);

            FileStream fs = LockedFile.CreateTextFile(LicenseFileName);
            XmlSerializer xsSettings = new(typeof(License));

            xsSettings.Serialize(fs, this);
            fs.Close();

            // Runs only after serializing succeeded; on Windows it gives the built-in Users group
            // Modify rights on the file.
            GrantAccess(LicenseFileName);
        }
        catch { }
    }

    private static string LicenseFolderPath
    {
        get
        {
            if (_folderOverride != null) return _folderOverride;

            string strfolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // For example, C:\ProgramData becomes C:\ProgramData followed by the two Globals
            // folder names, ending in a backslash.
            strfolder += string.Format(@"\{0}\{1}\",
                 Globals.FolderCompanyName, Globals.FolderApplicationName);


            if (strfolder.Substring(strfolder.Length - 1) != @"\") strfolder += @"\";

            return strfolder;
        }
    }

    private void GrantAccess(string fullPath)
    {
        if (!OperatingSystem.IsWindows()) return;
        FileInfo dInfo = new FileInfo(fullPath);
        FileSecurity dSecurity = dInfo.GetAccessControl();
        dSecurity.AddAccessRule(new FileSystemAccessRule(
                     new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                     FileSystemRights.Modify,
                     InheritanceFlags.None,
                     PropagationFlags.None,
                     AccessControlType.Allow));
        dInfo.SetAccessControl(dSecurity);
    }
}
