/*
 * Resolves the Windows folders offered as backup sources and defines two custom exception types.
 * LibraryFolder turns either a known-folder GUID or an environment-variable path into a list of
 * concrete folders. DefaultBackupFolders holds a fixed set of these, built once on first use of
 * the class, and uses it to decide whether a path is a library folder and how to label it.
 * GetMyFilesKnownFolders separately builds the My Files source list from the user profile plus a
 * table of known-folder GUIDs, each resolved through ResolveKnownFolderPath and
 * NativeMethods.SHGetKnownFolderPath.
 */
using MelsaRa.Shared.Lib.Base.FileEx;
using System.IO;
using System.Xml;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>
/// One backup source entry whose Folders list comes from one of two constructors: a known-folder
/// GUID resolved through the shell, or a path string with environment variables expanded.
/// </summary>
public class LibraryFolder
{
    /// <summary>
    /// Stays null when the constructor received Guid.Empty or an empty path, or when the shell
    /// lookup failed, so readers must check for null as IsLibraryFolder does.
    /// </summary>
    public List<string> Folders { get; private set; }
    public Guid ID { get; set; }
    public string SpecialFolder { get; set; } = string.Empty;
    public LibraryFolderType FolderType { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public bool IncludeSubfolders { get; set; }

    public LibraryFolder(Guid id, LibraryFolderType libraryFolderType, bool includeSubfolders)
    {
        ID = id;
        FolderType = libraryFolderType;
        IncludeSubfolders = includeSubfolders;
        // Guid.Empty skips the native lookup entirely and leaves Folders null.
        if (ID != Guid.Empty)
            Folders = GetLibraryFolders(ID);
    }

    public LibraryFolder(string specialFolder, LibraryFolderType libraryFolderType, bool includeSubfolders)
    {
        SpecialFolder = specialFolder;
        FolderType = libraryFolderType;
        IncludeSubfolders = includeSubfolders;
        // Variables are expanded once here, so %USERPROFILE%\\Desktop becomes a single absolute
        // path inside the current user's profile.
        if (!string.IsNullOrEmpty(SpecialFolder))
            Folders = new List<string>() { Environment.ExpandEnvironmentVariables(SpecialFolder) };
    }

    /// <summary>
    /// Asks the shell for the path behind the GUID, opens that path as an XML document and collects
    /// the text of the url element that follows each simpleLocation element. Any exception during
    /// lookup, parsing or conversion makes the whole result null rather than a partial list.
    /// </summary>
    private static List<string> GetLibraryFolders(Guid guid)
    {
        try
        {
            IntPtr pszPath = 0;
            NativeMethods.SHGetKnownFolderPath(guid, 0, IntPtr.Zero, out pszPath);
            string csvPath = System.Runtime.InteropServices.Marshal.PtrToStringUni(pszPath);
            // The shell allocates the string with CoTaskMem, so it is copied to a managed string
            // first and only then freed.
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pszPath);
            List<string> XmlFolderPaths = new List<string>();
            using (var xmlReader = XmlReader.Create(csvPath))
            {
                while (xmlReader.ReadToFollowing("simpleLocation"))
                {
                    xmlReader.ReadToFollowing("url");
                    XmlFolderPaths.Add(xmlReader.ReadElementContentAsString());
                }
            }
            for (int i = 0; i < XmlFolderPaths.Count; i++)
            {
                // A url of the form knownfolder:{X} names another known folder. The prefix and the
                // closing brace are stripped, leaving X, which is parsed as a GUID and replaced in
                // place by its resolved path.
                if (XmlFolderPaths[i].Contains("knownfolder"))
                {
                    XmlFolderPaths[i] = XmlFolderPaths[i].Replace("knownfolder:{", "");
                    XmlFolderPaths[i] = XmlFolderPaths[i].Replace("}", "");
                    NativeMethods.SHGetKnownFolderPath(new Guid(XmlFolderPaths[i]), 0, IntPtr.Zero, out pszPath);
                    XmlFolderPaths[i] = System.Runtime.InteropServices.Marshal.PtrToStringUni(pszPath);
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pszPath);
                }
            }
            return XmlFolderPaths;
        }
        catch
        {
            return null;
        }
    }
    public enum LibraryFolderType { Documents, Pictures, Videos, Music }
}
/// <summary>
/// Static helpers for source folders. The LibraryFolders list below is a static initializer, so its
/// shell lookups run on first use of this class.
/// </summary>
public static class DefaultBackupFolders
{
    /// <summary>
    /// Classic well-known folders for legacy UI code only. NOT a pair
    /// scope resolver: My Files sources come from GetMyFilesKnownFolders.
    /// </summary>
    private static readonly List<LibraryFolder> LibraryFolders = new()
    {
        new LibraryFolder("%USERPROFILE%", LibraryFolder.LibraryFolderType.Documents, false),
        new LibraryFolder("%USERPROFILE%\\Desktop", LibraryFolder.LibraryFolderType.Documents, true),
        new LibraryFolder(Guid.Parse("7B0DB17D-9CD2-4A93-9733-46CC89022E7C"), LibraryFolder.LibraryFolderType.Documents, true),
        new LibraryFolder(Guid.Parse("A990AE9F-A03B-4E80-94BC-9912D7504104"), LibraryFolder.LibraryFolderType.Pictures, true),
        new LibraryFolder(Guid.Parse("491E922F-5643-4AF4-A7EB-4E7A138D8174"), LibraryFolder.LibraryFolderType.Videos, true),
        new LibraryFolder(Guid.Parse("2112AB0A-C86A-4FFE-A368-0DE96E47012E"), LibraryFolder.LibraryFolderType.Music, true)
    };
    /// <summary>
    /// Returns the shared list itself, not a copy, so any change a caller makes is seen by
    /// IsLibraryFolder.
    /// </summary>
    public static List<LibraryFolder> GetLibraryFolders()
    {
        return LibraryFolders;
    }

    /// <summary>
    /// True when the path equals, ignoring case, any resolved folder of any entry; entries whose
    /// Folders is null are skipped. The match is exact, so a subfolder of a library folder returns
    /// false.
    /// </summary>
    public static bool IsLibraryFolder(string path)
    {
        foreach (var lib in LibraryFolders)
            if (lib.Folders != null)
                foreach (string folder in lib.Folders)
                    if (string.Compare(path, folder, StringComparison.InvariantCultureIgnoreCase) == 0)
                        return true;
        return false;
    }

    /// <summary>
    /// True when the path is the expanded %USERPROFILE% itself or when its parent, with the
    /// trailing separator removed, equals it. Both tests ignore case, and deeper descendants return
    /// false.
    /// </summary>
    public static bool IsPathInUserProfile(string path)
    {
        string parent = FileOps.RemoveLastDirectorySeparator(FileOps.GetParent(path));
        string folders = Environment.ExpandEnvironmentVariables("%USERPROFILE%");
        if (string.Compare(path, folders, StringComparison.InvariantCultureIgnoreCase) == 0 ||
            string.Compare(parent, folders, StringComparison.InvariantCultureIgnoreCase) == 0)
            return true;
        else return false;
    }

    /// <summary>
    /// Paths that are not library folders come back unchanged. A library folder at or directly in
    /// the profile shows only its last name; any other library folder shows as "name (parent)", so
    /// same-named folders in different places stay distinct.
    /// </summary>
    public static string GetDisplayName(string path)
    {
        if (IsLibraryFolder(path))
        {
            string parentFolder = FileOps.RemoveLastDirectorySeparator(FileOps.GetParent(path));
            string name = FileOps.RemoveParent(path);
            if (IsPathInUserProfile(path))
                return name;
            else
                return $"{name} ({parentFolder})";
        }
        return path;
    }
    public sealed class MyFilesFolder
    {
        public string Path { get; }
        public bool IncludeSubfolders { get; }

        // True = "user profile itself" is selected AND this folder is not a
        // separately declared Windows Known Folder. It may still be OneDrive-moved.
        public bool IsCloudMovedCandidate { get; }

        // True = separately selected Windows Known Folder.
        public bool IsLibrary { get; }

        /// <summary>
        /// isLibrary defaults to false, so callers that omit it get a non-library entry.
        /// </summary>
        public MyFilesFolder(string path, bool includeSubfolders, bool isCloudMovedCandidate, bool isLibrary = false)
        {
            Path = path;
            IncludeSubfolders = includeSubfolders;
            IsCloudMovedCandidate = isCloudMovedCandidate;
            IsLibrary = isLibrary;
        }
    }

    // Windows Known Folders that make up My Files, resolved at runtime
    // instead of hard-coded absolute paths.
    private static readonly (Guid FolderGuid, bool IncludeSubfolders, bool IsCloudMovedCandidate, bool IsLibrary)[] MyFilesKnownFolderGuids =
    {
        ( new Guid("FDD39AD0-238F-46AF-ADB4-6C85480369C7"), true, true, true), // Documents
        ( new Guid("B4BFCC3A-DB2C-424C-B029-7FE99A87C641"), true, true, true), // Desktop
        ( new Guid("33E28130-4E1E-4676-835A-98395C3BC3BB"), true, true, true), // Pictures
        ( new Guid("18989B1D-99B5-455B-841C-AB7C74E4DDFC"), true, false, true), // Videos
        ( new Guid("4BD8D571-6D19-48D3-BE97-422220080E43"), true, false, true), // Music
        ( new Guid("374DE290-123F-4565-9164-39C4925E467B"), true, false, true), // Downloads
        ( new Guid("1777F761-68AD-4D8A-87BD-30B759FA33DD"), true, false, false), // Favorites
        ( new Guid("BFB9D5E0-C6A9-404C-B2B2-AE6DB6AF4968"), true, false, false), // Links
        ( new Guid("56784854-C6CB-462B-8169-88E350ACB882"), true, false, false), // Contacts
        ( new Guid("4C5C32FF-BB9D-43B0-B5B4-2D72E54EAAA4"), true, false, false), // Saved Games
        ( new Guid("7D1D3A04-DEBB-4115-95CF-2F29DA2920DA"), true, false, false), // Searches
        ( new Guid("31C0DD25-9439-4F12-BF41-7FF4EDA38722"), true, false, false), // 3D Objects
    };

    /// <summary>
    /// Returns the folder path for a GUID, or null when the call reports a nonzero HRESULT, yields
    /// a null pointer or a blank string, or throws. The finally block frees any non-null pointer on
    /// every one of these paths, including the early returns.
    /// </summary>
    private static string? ResolveKnownFolderPath(Guid folderGuid)
    {
        IntPtr p = IntPtr.Zero;
        try
        {
            int hr = NativeMethods.SHGetKnownFolderPath(folderGuid, 0, IntPtr.Zero, out p);
            if (hr != 0) return null;
            if (p == IntPtr.Zero) return null;

            // The ?? turns a null conversion into an empty string, which the blank check below
            // then maps to null.
            string? path = System.Runtime.InteropServices.Marshal.PtrToStringUni(p) ?? "";
            return string.IsNullOrWhiteSpace(path) ? null : path;
        }
        catch
        {
            return null;
        }
        finally
        {
            if (p != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(p);
        }
    }

    /// <summary>
    /// Builds the My Files list in a fixed order: the profile first, then each known folder in
    /// table order. Folders that fail to resolve are dropped, so the list can be shorter than the
    /// table.
    /// </summary>
    public static List<MyFilesFolder> GetMyFilesKnownFolders()
    {
        var result = new List<MyFilesFolder>();

        // Normal Windows profile. Not cloud-move-detectable: OneDrive moves
        // folders, not the profile folder itself.
        string? profile = Environment.ExpandEnvironmentVariables("%USERPROFILE%");
        // ExpandEnvironmentVariables leaves an unset variable unexpanded, so a result still
        // starting with % adds no profile entry, and neither does a blank one. The profile is
        // added without subfolders and with both flags false.
        if (!string.IsNullOrWhiteSpace(profile) && !profile.StartsWith("%", StringComparison.Ordinal))
            result.Add(new MyFilesFolder(profile, false, false, false));

        // Actual Windows Known Folders.
        foreach (var known in MyFilesKnownFolderGuids)
        {
            Guid folderGuid = known.FolderGuid;
            bool includeSubfolders = known.IncludeSubfolders;
            bool isCloudMovedCandidate = known.IsCloudMovedCandidate;
            bool isLibrary = known.IsLibrary;

            // A null here means the folder could not be resolved on this machine, and the entry is
            // skipped rather than added with an empty path.
            string? path = ResolveKnownFolderPath(folderGuid);
            if (path != null)
                result.Add(new MyFilesFolder(path, includeSubfolders, isCloudMovedCandidate, isLibrary));
        }

        return result;
    }
}
/// <summary>
/// Signals a cancellation by the user; the constructors only pass a message and an inner exception
/// to Exception.
/// </summary>
[Serializable]
public class UserCanceledException : Exception
{
    public UserCanceledException(string message) : base(message) { }
    public UserCanceledException(string message, Exception innerException) : base(message, innerException) { }
    public UserCanceledException() { }
}

[Serializable]
public class InvalidSourceException : Exception
{
    public string SourcePath { get; set; } = string.Empty;
    /// <summary>
    /// Stores the path without a message, so Message is the base Exception default.
    /// </summary>
    public InvalidSourceException(string sourcePath)
    {
        SourcePath = sourcePath;
    }
    public InvalidSourceException() { }
    public InvalidSourceException(string message, Exception innerException) : base(message, innerException) { }
}
