using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.Shared.Lib.Base.Config;
using static MelsaRa.Shared.Lib.Base.Logging.Internals;

namespace MelsaRa.AutoBackup.LibEngine.Windows
{
    /// <summary>
    /// Where a single file bundle unpacks itself, and what to do when that goes wrong.
    ///
    /// A self-contained single file executable unpacks its files below the directory named by the
    /// environment variable DOTNET_BUNDLE_EXTRACT_BASE_DIR, or, when that is not set, below a ".net"
    /// folder in the temporary directory. Files in that folder can be truncated or removed by other
    /// programs, and the process then fails to load them.
    ///
    /// This class makes that category of failure self repairing:
    /// - at the start it counts the files below the unpacking folder and compares that with a note that
    ///   describes the last complete start; a folder that holds fewer files or fewer bytes than it did
    ///   then, or holds a file that is not a usable library, is damaged and the process is restarted
    ///   with a fresh unpacking folder;
    /// - a file loading failure that names a file below that very folder can be recognised as well.
    ///
    /// The restart happens in a second process, because the first one holds those very files open.
    /// The damaged folder is remembered as "pending" and removed by the repaired start.
    /// </summary>
    public static class BundleExtraction
    {
        /// <summary>The environment variable that tells a single file bundle where to unpack itself.</summary>
        public const string HostBaseVariable = "DOTNET_BUNDLE_EXTRACT_BASE_DIR";

        /// <summary>
        /// Set by the repaired start. It must not happen a second time: a second failure is reported to
        /// the user as before.
        /// </summary>
        public const string RepairVariable = "DRADENIX_BUNDLE_REPAIR";

        private const string HostFolderName = ".net";
        private static readonly char[] Separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

        /// <summary>
        /// How long a repair keeps its word. When one already ran within this time, the failure is
        /// reported instead of restarted again.
        /// </summary>
        public static readonly TimeSpan RepairCooldown = TimeSpan.FromHours(6);

        private static string _folder;
        private static bool _folderResolved;

        /// <summary>The folder below which this very process unpacked its single file bundle.</summary>
        public static string Folder
        {
            get
            {
                // Resolved once per process; a null result is cached too, so a failed lookup is
                // not retried.
                if (_folderResolved)
                {
                    return _folder;
                }
                // Order matters below: the base variable and the temporary ".net" folder are both
                // roots, and a loaded module names the folder before the load directory is
                // consulted.
                _folder = ResolveFolder(
                    Product.ExecutablePath,
                    Environment.GetEnvironmentVariable(HostBaseVariable),
                    SafeTempPath(),
                    LoadedModulePaths(),
                    SafeLoadDirectory());
                _folderResolved = true;
                if (_folder != null)
                {
                    Log?.Debug("BundleExtraction: the single file was unpacked to '{0}'", _folder);
                }
                return _folder;
            }
        }

        /// <summary>
        /// Works out the folder of this process.
        ///
        /// The evidence lies in the files of the process itself: a loaded module below one of the
        /// possible unpacking bases names the folder, and otherwise the directory the process loads its
        /// files from, when it is not the executable's one.
        /// </summary>
        /// <param name="loadedModules">The files this process has actually loaded.</param>
        /// <param name="loadDirectory">Where this process loads its own files from.</param>
        public static string ResolveFolder(string runningExecutable, string hostBaseOverride,
                                           string tempFolder, IEnumerable<string> loadedModules,
                                           string loadDirectory)
        {
            // Modules next to the executable are skipped, so a program started from outside never
            // mistakes its own folder for the unpacking one.
            string executableFolder = Normalise(SafeDirectoryName(runningExecutable));
            List<string> roots = new List<string>();
            AddRoot(roots, hostBaseOverride);
            if (!string.IsNullOrWhiteSpace(tempFolder))
            {
                // Without an override the host unpacks below "<temp>\.net"; both roots are tried
                // because the variable may be set yet unused.
                AddRoot(roots, SafeCombine(tempFolder, HostFolderName));
            }

            if (loadedModules != null)
            {
                // The first module below a root wins; the rest of the modules are not looked at.
                foreach (string path in loadedModules)
                {
                    string folder = Normalise(SafeDirectoryName(path));
                    if (folder.Length == 0 || SamePath(folder, executableFolder))
                    {
                        continue;
                    }
                    foreach (string root in roots)
                    {
                        string candidate = ExtractionFolderUnder(folder, root);
                        if (candidate != null)
                        {
                            return candidate;
                        }
                    }
                }
            }

            // Started from outside: the program file runs below its own folder, its real files below
            // the unpacking folder.
            string loaded = Normalise(loadDirectory);
            // Only a load directory that differs from the executable's folder is taken; when both
            // are equal the process is not unpacked and null follows.
            if (loaded.Length > 0 && executableFolder.Length > 0 && !SamePath(loaded, executableFolder))
            {
                return loaded;
            }
            return null;
        }

        /// <summary>
        /// The unpacking folder that holds a file lies two levels below the chosen unpacking base.
        /// </summary>
        private static string ExtractionFolderUnder(string folder, string root)
        {
            if (root.Length == 0 || !IsInside(folder, root))
            {
                return null;
            }
            // The part below the root must have at least two segments. For example
            // "C:\T\.net\App\abc123\sub" below root "C:\T\.net" yields "C:\T\.net\App\abc123";
            // "C:\T\.net\App" alone yields null.
            string[] parts = folder.Substring(root.Length).Trim(Separators)
                .Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length < 2 ? null : Path.Combine(root, parts[0], parts[1]);
        }

        /// <summary>
        /// Whether a folder could be an unpacking folder of this application, no matter whether it is
        /// still loaded or already deleted.
        /// </summary>
        public static bool IsPlausibleExtractionFolder(string folder)
        {
            // An empty or unparsable path never counts as an unpacking folder.
            string normalised = Normalise(folder);
            if (normalised.Length == 0)
            {
                return false;
            }
            string executableFolder = Normalise(SafeDirectoryName(Product.ExecutablePath));
            if (SamePath(normalised, executableFolder))
            {
                return false;
            }
            foreach (string root in PlausibleRoots())
            {
                string inside = ExtractionFolderUnder(normalised, root);
                // Only the folder exactly two levels down qualifies; a subfolder of it maps to its
                // parent and fails this comparison.
                if (inside != null && SamePath(inside, normalised))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether a folder may be deleted. It must have a parent and a grandparent, and must be neither
        /// the executable's folder nor the current unpacking folder. A folder named by this
        /// application's own note is trusted; any other one must be a plausible unpacking folder or lie
        /// two levels below a ".net" folder.
        /// </summary>
        public static bool IsSafeToRemove(string folder, string currentFolder, bool fromOwnNote)
        {
            string normalised = Normalise(folder);
            if (normalised.Length == 0)
            {
                return false;
            }
            // The executable's folder and the running unpacking folder are never removed, whatever
            // the note says.
            if (SamePath(normalised, Normalise(SafeDirectoryName(Product.ExecutablePath))))
            {
                return false;
            }
            if (SamePath(normalised, currentFolder))
            {
                return false;
            }
            // Requiring a parent and a grandparent keeps a drive root or a top-level folder from
            // ever being deleted recursively.
            string parent = Path.GetDirectoryName(normalised);
            if (string.IsNullOrEmpty(parent))
            {
                return false;
            }
            string grandparent = Path.GetDirectoryName(parent);
            if (string.IsNullOrEmpty(grandparent))
            {
                return false;
            }
            // A note-named folder skips the root checks, because it was recorded by an earlier
            // repair, possibly under a base that is no longer configured.
            if (fromOwnNote)
            {
                return true;
            }
            // The ".net" test accepts a folder below the temporary base even when the current
            // roots differ from those of the damaged start.
            return IsPlausibleExtractionFolder(normalised)
                || string.Equals(Path.GetFileName(grandparent), HostFolderName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Every base folder below which an unpacking folder of this application can exist:
        /// the chosen one, the repair fallback, and the temporary folder the host uses otherwise.
        /// </summary>
        private static IEnumerable<string> PlausibleRoots()
        {
            List<string> roots = new List<string>();
            AddRoot(roots, Environment.GetEnvironmentVariable(HostBaseVariable));
            // The repair fallback is a root because a repaired start sets the base variable to it
            // only in its own environment.
            AddRoot(roots, RepairBaseFolder);
            string temp = SafeTempPath();
            if (temp.Length > 0)
            {
                AddRoot(roots, SafeCombine(temp, HostFolderName));
            }
            return roots;
        }

        /// <summary>The folder a repaired start unpacks below.</summary>
        public static string RepairBaseFolder => AppConfig.BundleRepairFolder;

        /// <summary>Where this application remembers which folder last unpacked fully.</summary>
        public static string StateFilePath => AppConfig.BundleStateFilePath;

        /// <summary>Reads the small note. A note that cannot be read is as good as absent.</summary>
        public static BundleExtractionState ReadState(string path)
        {
            BundleExtractionState state = new BundleExtractionState();
            try
            {
                if (!File.Exists(path))
                {
                    return state;
                }
                // Lines without "=" or with an empty key are skipped; a later duplicate key
                // overrides an earlier one.
                foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                {
                    int separator = line.IndexOf('=');
                    if (separator <= 0)
                    {
                        continue;
                    }
                    string key = line.Substring(0, separator).Trim();
                    string value = line.Substring(separator + 1).Trim();
                    switch (key.ToUpperInvariant())
                    {
                        case "FOLDER":
                            state.Folder = value;
                            break;
                        case "FILES":
                            // An unparsable count becomes -1, which the size comparisons treat as
                            // "nothing known".
                            state.Files = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int files) ? files : -1;
                            break;
                        case "BYTES":
                            state.Bytes = long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long bytes) ? bytes : -1L;
                            break;
                        case "PENDING":
                            state.Pending = value;
                            break;
                        case "REPAIRED":
                            // Timestamps are read as UTC to match the round-trip format written by
                            // WriteState.
                            state.Repaired = DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime when)
                                ? when
                                : (DateTime?)null;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log?.Debug("BundleExtraction: the note '{0}' could not be read: {1}", path, ex.Message);
            }
            return state;
        }

        /// <summary>Writes the note. Failing to do so is not an error of the program itself.</summary>
        public static void WriteState(string path, BundleExtractionState state)
        {
            if (state == null)
            {
                return;
            }
            try
            {
                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                StringBuilder text = new StringBuilder();
                text.AppendLine("folder=" + state.Folder);
                text.AppendLine("files=" + state.Files.ToString(CultureInfo.InvariantCulture));
                text.AppendLine("bytes=" + state.Bytes.ToString(CultureInfo.InvariantCulture));
                text.AppendLine("pending=" + state.Pending);
                if (state.Repaired.HasValue)
                {
                    // Written as UTC round-trip text so the cooldown compares correctly across
                    // time zones and cultures.
                    text.AppendLine("repaired=" + state.Repaired.Value.ToUniversalTime()
                        .ToString("o", CultureInfo.InvariantCulture));
                }
                File.WriteAllText(path, text.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Log?.Debug("BundleExtraction: the note '{0}' could not be written: {1}", path, ex.Message);
            }
        }

        /// <summary>
        /// Looks at the unpacking folder of this very process and, when some of its files are damaged
        /// or missing, starts over with a fresh folder.
        /// </summary>
        /// <returns>
        /// True when the process has been handed to a repaired start. The caller must then finish
        /// immediately, without initialising anything of its own.
        /// </returns>
        public static bool CheckAtStartup(IEnumerable<string> args)
        {
            string folder;
            try
            {
                folder = Folder;
                // Cleanup runs before the inventory, so a pending folder from a previous repair is
                // gone before this start records its own state.
                CleanUpAfterRepair(folder);
            }
            catch (Exception ex)
            {
                Log?.Warning("BundleExtraction: clearing up after a repair failed: {0}", ex.Message);
                // On a cleanup failure the check is skipped altogether and the start carries on as
                // usual.
                return false;
            }
            if (folder == null)
            {
                return false;
            }
            try
            {
                BundleExtractionState state = ReadState(StateFilePath);
                BundleInventory inventory = TakeInventory(folder);
                Log?.Info("BundleExtraction: the unpacked folder '{0}' holds {1} file(s), {2} byte(s), {3} of them empty; the last start counted {4} file(s), {5} byte(s)",
                    folder, inventory.Files, inventory.Bytes, inventory.Empty, state.Files, state.Bytes);
                // Fewer files or bytes than the note counts as damage only when the note describes
                // this same folder.
                bool sameFolder = SamePath(state.Folder, folder);
                string detail;
                if (IsIncomplete(inventory, state, sameFolder, out detail))
                {
                    Log?.Error("BundleExtraction: '{0}' is damaged - {1}", folder, detail);
                    if (Repair(detail, args))
                    {
                        return true;
                    }
                }
                else if (inventory.IsKnown
                    && (!sameFolder || inventory.Files != state.Files || inventory.Bytes != state.Bytes))
                {
                    // From now on this folder is the good one.
                    state.Folder = folder;
                    // A larger folder also replaces the counts; the baseline follows the latest
                    // complete unpacking upward.
                    state.Files = inventory.Files;
                    state.Bytes = inventory.Bytes;
                    WriteState(StateFilePath, state);
                }
            }
            catch (Exception ex)
            {
                Log?.Warning("BundleExtraction: the unpacked folder could not be examined: {0}", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Decides whether an inventory is that of a complete unpacking. A file that is visibly not a
        /// usable library always counts; merely fewer files or bytes than the last complete start
        /// counts only when the note refers to this very folder.
        /// </summary>
        public static bool IsIncomplete(BundleInventory inventory, BundleExtractionState state,
                                        bool sameFolder, out string detail)
        {
            detail = string.Empty;
            // An unknown inventory, for example when the folder is missing or unreadable, is never
            // called damaged and so never triggers a repair.
            if (inventory == null || !inventory.IsKnown)
            {
                return false;
            }
            if (inventory.Damaged > 0)
            {
                detail = string.Format(CultureInfo.InvariantCulture,
                    "{0} of its {1} file(s) are not a usable library ({2} of them empty)",
                    inventory.Damaged, inventory.Files, inventory.Empty);
                return true;
            }
            if (state == null || !sameFolder)
            {
                return false;
            }
            // A stored count of zero or -1 disables its comparison, so a fresh note after a repair
            // cannot flag anything.
            if (state.Files > 0 && inventory.Files < state.Files)
            {
                detail = string.Format(CultureInfo.InvariantCulture,
                    "it holds only {0} of the {1} file(s) it had", inventory.Files, state.Files);
                return true;
            }
            if (state.Bytes > 0 && inventory.Bytes < state.Bytes)
            {
                detail = string.Format(CultureInfo.InvariantCulture,
                    "it holds only {0} of the {1} byte(s) it had", inventory.Bytes, state.Bytes);
                return true;
            }
            return false;
        }

        /// <summary>What the files below a folder amount to.</summary>
        public static BundleInventory TakeInventory(string folder)
        {
            try
            {
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                {
                    return BundleInventory.Unknown;
                }
                int files = 0;
                long bytes = 0L;
                int empty = 0;
                int damaged = 0;
                // Subfolders are counted too; a native library below a runtime subfolder is part
                // of the bundle.
                foreach (string path in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    long length = new FileInfo(path).Length;
                    files++;
                    bytes += length;
                    if (length == 0L)
                    {
                        empty++;
                    }
                    if (!IsUsableLibrary(path, length))
                    {
                        damaged++;
                    }
                }
                return new BundleInventory(files, bytes, empty, damaged);
            }
            catch (Exception ex)
            {
                Log?.Warning("BundleExtraction: '{0}' could not be examined: {1}", folder ?? string.Empty, ex.Message);
                return BundleInventory.Unknown;
            }
        }

        /// <summary>
        /// Whether a file below the unpacking folder is a library that could ever be loaded: an image
        /// starts with a valid MZ header whose PE header lies within the file. Every other file only
        /// has to be non-empty.
        /// </summary>
        private static bool IsUsableLibrary(string path, long length)
        {
            string extension = Path.GetExtension(path);
            bool isImage = string.Equals(extension, ".dll", StringComparison.OrdinalIgnoreCase)
                           || string.Equals(extension, ".exe", StringComparison.OrdinalIgnoreCase);
            if (!isImage)
            {
                return length > 0L;
            }
            // An image shorter than the 64-byte DOS header cannot hold a PE offset.
            if (length < 64L)
            {
                return false;
            }
            try
            {
                // The file is shared for read, write and delete, because the running process may
                // hold it open.
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite | FileShare.Delete))
                {
                    byte[] header = new byte[64];
                    int read = stream.Read(header, 0, header.Length);
                    if (read != header.Length)
                    {
                        return false;
                    }
                    if (header[0] != (byte)'M' || header[1] != (byte)'Z')
                    {
                        return false;
                    }
                    // The little-endian value at 0x3C is the PE header offset. It must lie past
                    // the DOS header and leave room for the four signature bytes: for a length of
                    // 1000, offsets 64 to 996 are accepted.
                    int offset = header[0x3c] | (header[0x3d] << 8) | (header[0x3e] << 16) | (header[0x3f] << 24);
                    if (offset < 0x40 || offset > length - 4L)
                    {
                        return false;
                    }
                    stream.Position = offset;
                    byte[] signature = new byte[4];
                    if (stream.Read(signature, 0, 4) != 4)
                    {
                        return false;
                    }
                    return signature[0] == (byte)'P' && signature[1] == (byte)'E'
                        && signature[2] == 0 && signature[3] == 0;
                }
            }
            catch (Exception ex)
            {
                Log?.Warning("BundleExtraction: '{0}' could not be read: {1}", path, ex.Message);
                // An unreadable image counts as damaged, which may start a repair.
                return false;
            }
        }

        /// <summary>
        /// Removes the damaged folder that a repair has left behind, and the repair fallback folder
        /// when this process no longer runs from it.
        /// </summary>
        private static void CleanUpAfterRepair(string currentFolder)
        {
            BundleExtractionState state = ReadState(StateFilePath);
            // A folder from the note is trusted; one merely named by the environment variable must look
            // like one of this application's own unpacking folders.
            string pending = state.Pending;
            // The note takes precedence; the repair variable is only a fallback when the note
            // could not be written or read.
            bool fromOwnNote = !string.IsNullOrEmpty(pending);
            if (!fromOwnNote)
            {
                pending = Environment.GetEnvironmentVariable(RepairVariable) ?? string.Empty;
            }
            if (!string.IsNullOrEmpty(pending) && IsSafeToRemove(pending, currentFolder, fromOwnNote)
                && TryDeleteTree(pending, 10, 300))
            {
                Log?.Info("BundleExtraction: the damaged unpacked folder '{0}' has been removed", pending);
                // Pending is cleared only after a successful deletion, so a failed one is retried
                // at the next start.
                state.Pending = string.Empty;
                WriteState(StateFilePath, state);
            }

            string fallback = RepairBaseFolder;
            // The fallback base is removed when this process does not run from below it and no other
            // instance of the program is running, which includes the normal start after a repaired one.
            if (Directory.Exists(fallback) &&
                (currentFolder == null || !IsInside(Normalise(currentFolder), Normalise(fallback))) &&
                !AnotherInstanceRuns())
            {
                // A single quiet attempt, because a fallback folder still in use by another
                // process is expected here.
                TryDeleteTree(fallback, 1, 0, true);
            }
        }

        /// <summary>
        /// Whether an exception is a file loading failure that names a file below the unpacking folder.
        /// </summary>
        public static bool LooksLikeExtractionFailure(Exception exception)
        {
            string folder = Folder;
            return folder != null && LooksLikeExtractionFailure(exception, folder);
        }

        /// <summary>Testable seam: the folder is an argument instead of an environment.</summary>
        public static bool LooksLikeExtractionFailure(Exception exception, string folder)
        {
            if (exception == null || string.IsNullOrEmpty(folder))
            {
                return false;
            }
            string normalised = Normalise(folder);
            bool loadFailure = false;
            foreach (Exception node in Unwrap(exception))
            {
                if (node is System.IO.FileLoadException || node is FileNotFoundException
                    || node is BadImageFormatException)
                {
                    string fileName = FileNameOf(node);
                    // An exception counts only when the failing file lies directly in the
                    // unpacking folder; a file in one of its subfolders does not match here.
                    if (fileName.Length > 0
                        && SamePath(Normalise(SafeDirectoryName(fileName)), normalised))
                    {
                        return true;
                    }
                }
                // A native library is named in quotes in the message.
                if (node is DllNotFoundException && ComesFromTheUnpackedFolder(node.Message, normalised))
                {
                    return true;
                }
                // Any message that quotes the folder path counts, whatever the exception type.
                if (!string.IsNullOrEmpty(node.Message)
                    && node.Message.IndexOf(normalised, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
                loadFailure |= IsALoadFailure(node);
            }

            // A load failure that names no file of the folder still counts when the folder itself is
            // incomplete.
            if (loadFailure)
            {
                string detail;
                // Without a note, only files that are not usable libraries make the folder
                // incomplete here.
                return IsIncomplete(TakeInventory(folder), null, false, out detail);
            }
            return false;
        }

        /// <summary>Failures that can mean a file of this very application could not be loaded.</summary>
        private static bool IsALoadFailure(Exception node)
        {
            return node is BadImageFormatException || node is DllNotFoundException
                || node is EntryPointNotFoundException || node is TypeInitializationException
                || node is TypeLoadException || node is System.IO.FileLoadException
                || node is FileNotFoundException || node is System.Runtime.InteropServices.SEHException
                || node is System.Runtime.InteropServices.COMException;
        }

        /// <summary>Depth first, aggregates expanded, bounded to 32 exceptions.</summary>
        private static IEnumerable<Exception> Unwrap(Exception exception)
        {
            Stack<Exception> pending = new Stack<Exception>();
            pending.Push(exception);
            int seen = 0;
            // The bound of 32 stops a cyclic or very wide exception graph from running without
            // end.
            while (pending.Count > 0 && seen++ < 32)
            {
                Exception node = pending.Pop();
                yield return node;
                if (node is AggregateException aggregate)
                {
                    foreach (Exception inner in aggregate.InnerExceptions)
                    {
                        if (inner != null)
                        {
                            pending.Push(inner);
                        }
                    }
                    // An aggregate's own inner exception is its first inner one, so it is not
                    // pushed a second time.
                    continue;
                }
                if (node is System.Reflection.ReflectionTypeLoadException typeLoad
                    && typeLoad.LoaderExceptions != null)
                {
                    foreach (Exception inner in typeLoad.LoaderExceptions)
                    {
                        if (inner != null)
                        {
                            pending.Push(inner);
                        }
                    }
                    continue;
                }
                if (node.InnerException != null)
                {
                    pending.Push(node.InnerException);
                }
            }
        }

        /// <summary>
        /// Whether a message names, in quotes, a file inside the unpacking folder. Only files that
        /// really exist there count.
        /// </summary>
        private static bool ComesFromTheUnpackedFolder(string message, string folder)
        {
            if (string.IsNullOrEmpty(message) || !Directory.Exists(folder))
            {
                return false;
            }
            int open = message.IndexOf('\'');
            if (open < 0)
            {
                return false;
            }
            int close = message.IndexOf('\'', open + 1);
            // Empty quotes or a missing closing quote give no file name.
            if (close <= open + 1)
            {
                return false;
            }
            string name = message.Substring(open + 1, close - open - 1).Trim();
            // A name holding a path separator or other invalid character is rejected, so the
            // lookup cannot leave the folder.
            if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return false;
            }
            try
            {
                // A native library is often named without its extension, hence the second try with
                // ".dll".
                return File.Exists(Path.Combine(folder, name))
                    || File.Exists(Path.Combine(folder, name + ".dll"));
            }
            catch
            {
                return false;
            }
        }

        private static string FileNameOf(Exception exception)
        {
            switch (exception)
            {
                case System.IO.FileLoadException fileLoad:
                    return fileLoad.FileName ?? string.Empty;
                case FileNotFoundException notFound:
                    return notFound.FileName ?? string.Empty;
                case BadImageFormatException badImage:
                    return badImage.FileName ?? string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Starts a fresh process with its own unpacking folder. The caller must then stop
        /// immediately. Returns false when the repair could not be done.
        /// </summary>
        public static bool Repair(string reason, IEnumerable<string> args)
        {
            string folder = Folder;
            // Only a folder that sits under a known root is repaired; anything else could lead to
            // a foreign folder being deleted.
            if (folder == null || !IsPlausibleExtractionFolder(folder))
            {
                Log?.Info("BundleExtraction: no repair - '{0}' is not an unpacked folder of this application", folder ?? "(unknown)");
                return false;
            }
            // The repaired start carries this variable, so a failure in it is reported rather than
            // looping into restarts.
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable(RepairVariable)))
            {
                // The repaired start itself failed: repeating would only repeat it.
                Log?.Warning("BundleExtraction: no repair - this process already is the repaired start");
                return false;
            }
            BundleExtractionState state = ReadState(StateFilePath);
            // The cooldown also stops a chain of repairs across separate starts, for example when
            // the damage is caused from outside.
            if (state.Repaired.HasValue
                && DateTime.UtcNow - state.Repaired.Value < RepairCooldown)
            {
                Log?.Warning("BundleExtraction: no repair - the last one was at {0} and did not help",
                    state.Repaired.Value.ToString("u", CultureInfo.InvariantCulture));
                return false;
            }
            string program = Product.ExecutablePath;
            if (string.IsNullOrEmpty(program) || !File.Exists(program))
            {
                Log?.Error("BundleExtraction: no repair - the running program file could not be determined");
                return false;
            }
            string fallback = RepairBaseFolder;
            try
            {
                Directory.CreateDirectory(fallback);
            }
            catch (Exception ex)
            {
                Log?.Error("BundleExtraction: the fallback folder '" + fallback + "' could not be created", ex);
                return false;
            }

            ProcessStartInfo start = new ProcessStartInfo(program)
            {
                UseShellExecute = false,
                WorkingDirectory = SafeDirectoryName(program)
            };
            if (args != null)
            {
                foreach (string argument in args)
                {
                    // Empty arguments are dropped; ArgumentList passes the rest with their own
                    // quoting.
                    if (!string.IsNullOrEmpty(argument))
                    {
                        start.ArgumentList.Add(argument);
                    }
                }
            }
            // The child unpacks below the fallback, away from the damaged folder, which stays open
            // in this process until it exits.
            start.Environment[HostBaseVariable] = fallback;
            start.Environment[RepairVariable] = folder;

            // Remember everything before the second process starts: it removes the damaged folder.
            state.Repaired = DateTime.UtcNow;
            // Folder and counts are cleared so the repaired start records a new baseline instead
            // of comparing itself with the damaged folder.
            state.Pending = folder;
            state.Folder = string.Empty;
            state.Files = -1;
            state.Bytes = -1L;
            // If this write fails the child still finds the damaged folder through the repair
            // variable.
            WriteState(StateFilePath, state);

            try
            {
                // The handle is disposed at once; the child runs independently and is not waited
                // for.
                using (Process started = Process.Start(start))
                {
                    if (started == null)
                    {
                        Log?.Error("BundleExtraction: the repaired start did not come up");
                        // The Repaired timestamp stays, so the cooldown still applies after a
                        // launch that failed.
                        return WithdrawPendingRemoval(state);
                    }
                }
            }
            catch (Exception ex)
            {
                Log?.Error("BundleExtraction: the repaired start could not be launched", ex);
                return WithdrawPendingRemoval(state);
            }

            Log?.Info("BundleExtraction: restarting with a fresh unpacked folder below '{0}' ({1}); '{2}' will be removed",
                fallback, reason, folder);
            return true;
        }

        private static bool AnotherInstanceRuns()
        {
            try
            {
                string name = Path.GetFileNameWithoutExtension(Product.ExecutablePath);
                if (string.IsNullOrEmpty(name))
                {
                    return true;
                }
                int own;
                using (Process self = Process.GetCurrentProcess())
                {
                    own = self.Id;
                }
                bool found = false;
                foreach (Process other in Process.GetProcessesByName(name))
                {
                    found |= other.Id != own;
                    other.Dispose();
                }
                return found;
            }
            catch
            {
                return true;
            }
        }

        private static bool WithdrawPendingRemoval(BundleExtractionState state)
        {
            state.Pending = string.Empty;
            WriteState(StateFilePath, state);
            return false;
        }

        private static bool TryDeleteTree(string folder, int attempts, int delayMilliseconds, bool quiet = false)
        {
            for (int attempt = 1; attempt <= attempts; attempt++)
            {
                try
                {
                    if (!Directory.Exists(folder))
                    {
                        return true;
                    }
                    // Read-only files would make the recursive delete fail.
                    ClearReadOnly(new DirectoryInfo(folder));
                    Directory.Delete(folder, recursive: true);
                    return true;
                }
                catch (Exception ex)
                {
                    if (attempt >= attempts)
                    {
                        if (!quiet)
                        {
                            Log?.Warning("BundleExtraction: '{0}' could not be removed ({1}); it is tried again at the next start",
                                folder, ex.Message);
                        }
                        return false;
                    }
                    if (delayMilliseconds > 0)
                    {
                        System.Threading.Thread.Sleep(delayMilliseconds);
                    }
                }
            }
            return false;
        }

        private static void ClearReadOnly(DirectoryInfo directory)
        {
            foreach (FileInfo file in directory.GetFiles("*", SearchOption.AllDirectories))
            {
                try
                {
                    if ((file.Attributes & FileAttributes.ReadOnly) != 0)
                    {
                        file.Attributes &= ~FileAttributes.ReadOnly;
                    }
                }
                catch
                {
                    // Best effort: a file that cannot be made writable is tried again at the next start.
                }
            }
        }

        private static void AddRoot(List<string> roots, string candidate)
        {
            string normalised = Normalise(candidate);
            if (normalised.Length == 0)
            {
                return;
            }
            foreach (string existing in roots)
            {
                if (SamePath(existing, normalised))
                {
                    return;
                }
            }
            roots.Add(normalised);
        }

        private static string Normalise(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }
            try
            {
                // Trailing separators are trimmed so that "C:\a\" and "C:\a" compare equal.
                return Path.GetFullPath(path).TrimEnd(Separators);
            }
            catch
            {
                // A bogus path must not decide anything.
                return string.Empty;
            }
        }

        private static bool SamePath(string left, string right)
        {
            if (string.IsNullOrEmpty(left) || string.IsNullOrEmpty(right))
            {
                return false;
            }
            // The comparison ignores case, matching the file system on Windows.
            return string.Equals(Normalise(left), Normalise(right), StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsInside(string folder, string root)
        {
            if (folder.Length == 0 || root.Length == 0)
            {
                return false;
            }
            // A separator must follow the root, so "C:\T\.netx" does not count as inside
            // "C:\T\.net", and the root itself is not inside itself.
            return folder.Length > root.Length
                && folder.StartsWith(root, StringComparison.OrdinalIgnoreCase)
                && Array.IndexOf(Separators, folder[root.Length]) >= 0;
        }

        private static string SafeDirectoryName(string path)
        {
            try
            {
                return string.IsNullOrWhiteSpace(path) ? string.Empty : (Path.GetDirectoryName(path) ?? string.Empty);
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string SafeCombine(string left, string right)
        {
            try
            {
                return Path.Combine(left, right);
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string SafeTempPath()
        {
            try
            {
                return Path.GetTempPath();
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string SafeLoadDirectory()
        {
            try
            {
                return AppContext.BaseDirectory;
            }
            catch
            {
                return string.Empty;
            }
        }

        private static IEnumerable<string> LoadedModulePaths()
        {
            List<string> modules = new List<string>();
            try
            {
                // Listing modules may throw for lack of access; an empty list then leaves only the
                // load directory as evidence.
                using (Process self = Process.GetCurrentProcess())
                {
                    foreach (ProcessModule module in self.Modules)
                    {
                        try
                        {
                            string path = module.FileName;
                            if (!string.IsNullOrEmpty(path))
                            {
                                modules.Add(path);
                            }
                        }
                        catch
                        {
                            // A module without a readable path is of no use.
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log?.Debug("BundleExtraction: the loaded modules could not be listed: {0}", ex.Message);
            }
            return modules;
        }
    }
}
