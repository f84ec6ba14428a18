using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.Shared.Lib.Base;
using NativeMethodsPublic = MelsaRa.Shared.Lib.Base.NativeMethodsPublic;
using MelsaRa.Shared.Lib.Base.FileEx;
using MelsaRa.Shared.Lib.Base.Logging;
using Logging = MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic
{

    /// <summary>
    /// A FileObject represents a file or folder in the file tree.
    /// </summary>
    [Serializable()]
    public class FileObject : TreeNode<FileObject>
    {
        private string _TargetName = null;

        /// <summary>
        /// Gets the target path.
        /// </summary>
        /// <value>
        /// The target path.
        /// </value>
        [XmlIgnore]
        public string BackupPath { get; set; } = string.Empty;

        /// <summary>
        /// Gets a value indicating whether this instance is folder.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is folder; otherwise, <c>false</c>.
        /// </value>

        public bool IsFolder { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is file.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is file; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsFile { get { return !IsFolder; } }     //Note: Root is Folder, but not File

        /// <summary>
        /// Gets a value indicating whether this instance is root.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is root; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsRoot { get { return Parent == null; } }
      
        /// <summary>
        /// Gets a value indicating whether this instance is folder or root.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is folder or root; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsFolderOrRoot { get { return (IsFolder || IsRoot); } }

        private string _Name = "";
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get { return _Name; }
            // FullPath is rebuilt eagerly on rename so lookups by FullPath see the new name at
            // once.
            set { if (value != _Name) { _Name = value; UpdateFullPath(); } }
        }

        /// <summary>
        /// Gets or sets the name of the target.
        /// </summary>
        /// <value>
        /// The name of the target.
        /// </value>
        public string TargetName { get { return _TargetName ?? Name; } set { if (value != _TargetName) { _TargetName = value; } } }

        private FileObject _Parent = null;
        /// <summary>
        /// Gets the parent item.
        /// </summary>
        /// <value>
        /// The parent item.
        /// </value>
        [XmlIgnore]
        public override FileObject Parent 
        { 
            get { return _Parent; } 
            // The setter refreshes FullPath, but Path itself is rebuilt lazily on its next read
            // through the parent check.
            set { if (!object.ReferenceEquals(_Parent, value)) { _Parent = value; UpdateFullPath(); } }
        }

        private FileObject _LastParent = null;
        private string _Path = "";
        /// <summary>
        /// Gets the path of this instance.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string Path
        {
            get
            {
                // The cached path is rebuilt only when the parent reference changes; renaming an
                // ancestor does not refresh it here.
                if (!object.ReferenceEquals(_LastParent, Parent))
                {
                    //the parent of this instance has changed
                    _LastParent = Parent;
                    //re-create the path string
                    _Path = "";
                    // Walks up to the root, prepending each ancestor name, so the root name comes
                    // first, e.g. "C:" then "Data" gives "C:\Data".
                    for (FileObject node = Parent; node != null; node = node.Parent)
                        _Path = System.IO.Path.Combine(node.Name, _Path);
                    // FullPath depends on Path, so it is refreshed together with the cached path.
                    UpdateFullPath();
                }
                return _Path;
            }
        }


        /// <summary>
        /// Gets the value of the most recent write time of this instance or of any of its children.
        /// </summary>
        /// <value>
        /// The children max last write time.
        /// </value>
        [XmlIgnore]
        public DateTime ChildrenMaxLastWriteTime
        {
            get
            {
                //start evaluation with this instance
                DateTime latest = LastWriteTime;

                //we only consider folders
                if ((IsFolderOrRoot) && (base.Children != null) && (base.Children.Count > 0))
                {
                    foreach (FileObject fo in base.Children.ToArray())
                    {
                        if (fo != null) //Never heard of this, but it happened in a failed release build
                        {
                            if (fo.IsFolderOrRoot)
                            {
                                //go down the tree and compare value
                                DateTime childLatest = fo.ChildrenMaxLastWriteTime;
                                if (childLatest > latest)
                                {
                                    latest = childLatest;
                                }
                            }
                            else
                            {
                                //compare to value from file system
                                if (fo.LastWriteTime > latest)
                                {
                                    latest = fo.LastWriteTime;
                                }
                            }
                        }
                    }
                }

                //return result
                return latest;
            }
        }

        /// <summary>
        /// Gets the number of files that are in the file tree from this point on downwards.
        /// </summary>
        /// <value>
        /// The children count.
        /// </value>
        [XmlIgnore]
        public long ChildrenCount
        {
            get
            {
                //start with 0
                long count = 0;

                //we only consider folders
                if ((IsFolderOrRoot) && (base.Children != null) && (base.Children.Count > 0))
                {
                    foreach (FileObject fo in base.Children.ToArray())
                    {
                        if (fo != null)
                        {
                            if (fo.IsFolderOrRoot)
                            {
                                //go down the tree and create files count
                                count += fo.ChildrenCount;
                            }
                            else
                            {
                                //increase counter
                                count++;
                            }
                        }
                    }
                }

                //return result
                return count;
            }
        }

        /// <summary>
        /// Gets the number of files that are in the file tree from this point on downwards and are enabled.
        /// </summary>
        /// <value>
        /// The children count.
        /// </value>
        [XmlIgnore]
        public long ChildrenCountEnabled
        {
            get
            {
                //start with 0
                long count = 0;

                //we only consider folders
                if ((IsFolderOrRoot) && (base.Children != null) && (base.Children.Count > 0))
                {
                    foreach (FileObject fo in base.Children.ToArray())
                    {
                        if (fo != null)
                        {
                            if (fo.IsFolderOrRoot)
                            {
                                //go down the tree and create folder count
                                count += fo.ChildrenCountEnabled;
                            }
                            else if (fo._IsEnabled) //check for enabled here
                            {
                                //increase counter
                                count++;
                            }
                        }
                    }
                }

                //return result
                return count;
            }
        }

        /// <summary>
        /// Gets the number of folders that are in the file tree from this point on downwards.
        /// </summary>
        /// <value>
        /// The children count.
        /// </value>
        [XmlIgnore]
        public long ChildrenFoldersCount
        {
            get
            {
                //start with 0
                long count = 0;

                //we only consider folders
                if ((IsFolderOrRoot) && (base.Children != null) && (base.Children.Count > 0))
                {
                    foreach (FileObject fo in base.Children.ToArray())
                    {
                        if ((fo != null) && (fo.IsFolderOrRoot))
                        {
                            // A nested root is not counted as a folder itself, though its
                            // subfolders are.
                            if (!fo.IsRoot)
                            {
                                //increase counter
                                count++;
                            }

                            //go down the tree and create folder count
                            count += fo.ChildrenFoldersCount;
                        }
                    }
                }

                //return result
                return count;
            }
        }

        /// <summary>
        /// Gets the number of folders that are in the file tree from this point on downwards and are enabled.
        /// </summary>
        /// <value>
        /// The children count.
        /// </value>
        [XmlIgnore]
        public long ChildrenFoldersCountEnabled
        {
            get
            {
                //start with 0
                long count = 0;

                //we only consider folders
                if ((IsFolderOrRoot) && (base.Children != null) && (base.Children.Count > 0))
                {
                    foreach (FileObject fo in base.Children.ToArray())
                    {
                        if ((fo != null) && (fo.IsFolderOrRoot))
                        {
                            // A disabled folder is not counted, but its enabled subfolders still
                            // are.
                            if ((!fo.IsRoot) && (fo._IsEnabled)) //check for enabled here
                            {
                                //increase counter
                                count++;
                            }

                            //go down the tree and create folder count
                            count += fo.ChildrenFoldersCountEnabled;
                        }
                    }
                }

                //return result
                return count;
            }
        }

        /// <summary>
        /// Gets the total files length in bytes.
        /// </summary>
        /// <value>
        /// The total length.
        /// </value>
        [XmlIgnore]
        public long ChildrenLength
        {
            get
            {
                //start with this instance
                long length = Length;

                //we only consider folders
                if ((IsFolderOrRoot) && (base.Children != null) && (base.Children.Count > 0))
                {
                    foreach (FileObject fo in base.Children.ToArray())
                    {
                        if (fo != null)
                        {
                            if (fo.IsFolderOrRoot)
                            {
                                //go down the tree and create length sum as well
                                length += fo.ChildrenLength;
                            }
                            else
                            {
                                //count the file
                                length += fo.Length;
                            }
                        }
                    }
                }

                //return result
                return length;
            }
        }

        /// <summary>
        /// Gets the total enabled files length in bytes.
        /// </summary>
        /// <value>
        /// The total length.
        /// </value>
        [XmlIgnore]
        public long ChildrenLengthEnabled
        {
            get
            {
                //start with 0
                long length = 0;

                //we only consider folders
                if ((IsFolderOrRoot) && (base.Children != null) && (base.Children.Count > 0))
                {
                    foreach (FileObject fo in base.Children.ToArray())
                    {
                        if (fo != null)
                        {
                            if (fo.IsFolderOrRoot)
                            {
                                //go down the tree and create length sum as well
                                length += fo.ChildrenLengthEnabled;
                            }
                            else if (fo._IsEnabled) //check for enabled here
                            {
                                //count the file
                                length += fo.Length;
                            }
                        }
                    }
                }

                //return result
                return length;
            }
        }

        /// <summary>
        /// Gets the length in bytes of this instance.
        /// </summary>
        /// <value>
        /// The length.
        /// </value>
        public long Length { get; set; }

        /// <summary>
        /// Gets the last write time of this instance.
        /// </summary>
        /// <value>
        /// The last write time.
        /// </value>
        public DateTime LastWriteTime { get; set; }

        /// <summary>
        /// The restore target is remembered between runs so an overwrite run reuses the copy this
        /// instance wrote before, instead of making another versioned copy.
        /// </summary>
        [NonSerialized()]
        private string _RestoreTargetInProgress = null;
        /// <summary>
        /// Note this instance must not be marked NonSerialized as it is used within clone operations
        /// </summary>
        [XmlIgnore]
        public CopyResult Result { get; set; }

        private string _FullPath = null;
        /// <summary>
        /// Gets the full path.
        /// </summary>
        /// <value>
        /// The full path.
        /// </value>
        [XmlIgnore]
        public string FullPath
        {
            get
            {
                // FullPath is built on first read when nothing has set it yet.
                if (_FullPath == null)
                {
                    UpdateFullPath();
                }
                return _FullPath; 
            }
        }

        private void UpdateFullPath()
        {
            // Null Path or Name are treated as empty so the combine never receives null.
            this._FullPath = FileOps.PathCombine(this.Path ?? "", this.Name ?? "");
        }

        private bool _IsEnabled = true;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsEnabled 
        { 
            get { return _IsEnabled; }
            set 
            {
                //enable/disable all children
                if ((IsFolder) && (base.Children != null) && (base.Children.Count > 0))
                {
                    foreach (FileObject fo in base.Children.ToArray())
                    {
                        fo.IsEnabled = value;
                    }
                }
                //set our own status
                _IsEnabled = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileObject"/> class.
        /// </summary>
        public FileObject()
        {
            Init();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileObject"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public FileObject(string name)
        {
            Init(name);
        }

        private void Init(string name = "")
        {
            //result
            Result = CopyResult.None;
            Name = name;

            //info
            UpdateFileInfo();
        }

        /// <summary>
        /// Finds the identical child.
        /// </summary>
        /// <param name="fileObject">The file object.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">fileObject</exception>
        public bool FindIdenticalChild(FileObject fileObject)
        {
            if (fileObject == null) throw new ArgumentNullException("fileObject");
            // Folders never match; only files are compared by identity.
            if (fileObject.IsFolder) return false;

            if ((base.Children != null) && (base.Children.Count > 0))
            {
                foreach (FileObject child in base.Children.ToArray())
                {
                    if (child.IsFolder)
                    {
                        //FOLDER level
                        if (child.FindIdenticalChild(fileObject))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        //FILE level
                        if (child.CheckIdentity(fileObject))
                        {
                            //file with an identical signature found
                            return true;
                        }
                    }
                }
            }

            //no matching file found
            return false;
        }

        /// <summary>
        /// Finds the identical child.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public bool FindIdenticalChild(string filePath)
        {
            if ((base.Children != null) && (base.Children.Count > 0))
            {
                foreach (FileObject child in base.Children.ToArray())
                {
                    if (child.IsFolder)
                    {
                        //FOLDER level
                        if (child.FindIdenticalChild(filePath))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        //FILE level
                        if (child.FullPath == filePath)
                        {
                            //identical file found
                            return true;
                        }
                    }
                }
            }

            //no matching file found
            return false;
        }

        /// <summary>
        /// Removes the identical child.
        /// </summary>
        /// <param name="fileObject">The file object.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">fileObject</exception>
        public bool RemoveIdenticalChild(FileObject fileObject)
        {
            if (fileObject == null) throw new ArgumentNullException("fileObject");
            if (fileObject.IsFolder) return false;

            if ((base.Children != null) && (base.Children.Count > 0))
            {
                foreach (FileObject child in base.Children.ToArray())
                {
                    if (child.IsFolder)
                    {
                        //FOLDER level
                        if (child.RemoveIdenticalChild(fileObject))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        //FILE level
                        if (child.CheckIdentity(fileObject))
                        {
                            //remove file
                            base.Children.Remove(child);
                            return true;
                        }
                    }
                }
            }

            //no matching file found
            return false;
        }

        /// <summary>
        /// Gets the file path of this instance using the given restore target path as base.
        /// If the FullPath contains a ':' it is replaced by '_'.
        /// </summary>
        /// <param name="restoreTargetPath">The restore target path.</param>
        public string RestoreTargetFilename(string restoreTargetPath)
        {
            // The colon is removed so a drive letter becomes an ordinary folder name under the
            // restore target.
            return FileOps.PathCombine(restoreTargetPath, FileOps.RemoveColonFromPath(FullPath));
        }

        /// <summary>
        /// Restores this instance to the given path.
        /// </summary>
        /// <param name="restoreTargetPath">The restore target path.</param>
        /// <param name="restoreStartTime">The restore start time.</param>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        /// <param name="copyFileCallback">The copy file callback.</param>
        /// <param name="archive">When set and remote, encrypted or obfuscated, the file content is read from the archive;
        /// otherwise the file is copied from this instance inside its backup path.</param>
        internal void Restore(string restoreTargetPath, DateTime restoreStartTime, bool overwrite, NativeMethodsPublic.CopyFileCallback copyFileCallback, ArchiveSource archive = null)
        {

            var sourcePathFile = FileOps.PathCombine(BackupPath, this.TargetName);
            //targetpath will be created preserving folder hierarchy but cannot contain ':'
            string targetPathFile = this.RestoreTargetFilename(restoreTargetPath);

            // Only an overwrite run may reuse the earlier copy; otherwise a fresh target name is
            // worked out.
            string existingRestoreCopy = overwrite ? _RestoreTargetInProgress : null;
            // Cleared before any early return so a skipped or failed file never points a later run
            // at a stale path.
            _RestoreTargetInProgress = null; //Reset this value for next run after copy-process (even if this file was skipped)

            try
            {
                // Folders only get a directory at the target when empty folders are configured;
                // files always need their parent directory.
                if (IsFile || AppConfig.Settings.CreateEmptyFolders)
                {
                    var directoryname = IsFile ? FileOps.GetDirectoryName(targetPathFile) : targetPathFile;
                    if (!FileOps.DirectoryExists(directoryname))
                    {
                        FileOps.CreateDirectory(directoryname);
                        Logging.Internals.Log?.Debug("{0}: folder created", directoryname);
                    }
                }
                if (IsFile)
                {
                    if (existingRestoreCopy != null)
                    {
                        //overwrite the copy this instance restored in the previous run
                        targetPathFile = existingRestoreCopy;
                    }
                    else if (FileOps.Exists(targetPathFile))
                    {
                        // A matching copy at the target means nothing is copied and the existing
                        // file is left untouched.
                        if (RestoredCopyIsAlreadyThere(targetPathFile))
                        {
                            //this instance was already restored here - nothing to do
                            Logging.Internals.Log?.Debug("{0}: not copied - exists at {1}", FullPath, targetPathFile); //one info line is enough!
                            Result = FileObject.CopyResult.FileAlreadyExists;
                            return;
                        }

                        //rename this instance while adding a restore timestamp
                        targetPathFile = GetNewFilename(targetPathFile, restoreStartTime);
                        // Null means every version name up to the limit is taken; the file is
                        // reported as an error rather than overwritten.
                        if (targetPathFile == null)
                        {
                            Result = FileObject.CopyResult.Error;
                            return;
                        }
                    }
                    // Recorded before the copy so a rerun with overwrite reaches this same file
                    // even if this copy fails.
                    _RestoreTargetInProgress = targetPathFile;

                    if (archive != null && (archive.IsRemote || archive.IsEncrypted || archive.IsObfuscated))
                    {
                        CopyFromArchive(archive, sourcePathFile, targetPathFile, copyFileCallback);
                    }
                    else
                    {
                        // Overwrite is allowed only when reusing this instance's own earlier copy;
                        // any other existing file was renamed around above.
                        FileOps.Copy(sourcePathFile, targetPathFile, (existingRestoreCopy != null), copyFileCallback);
                    }
                }

                Result = FileObject.CopyResult.Success;
            }


            catch (Exception e)
            {
                Result = FileObject.CopyResult.Error;
                Logging.Internals.Log?.Debug(e);
                // The result is set before rethrowing so callers that catch the exception still
                // see the error on this item.
                throw;
            }
        }

        /// <summary>
        /// Backs up this instance to the given target path.
        /// </summary>
        /// <param name="rootPath">The root path.</param>
        /// <param name="targetPath">The target path.</param>
        /// <param name="backupStartTime">The backup start time.</param>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        /// <param name="copyFileCallback">The copy file callback.</param>
        internal void Backup(string rootPath, string targetPath, DateTime backupStartTime, bool overwrite, NativeMethodsPublic.CopyFileCallback copyFileCallback)
        {
            var sourcePathFile = FullPath;
            //targetpath will be created preserving folder hierarchy but cannot contain ':'
            string targetPathFile = FileOps.PathCombine(targetPath, FileOps.ConvertPathInFilename(sourcePathFile, rootPath));

            var directoryname = FileOps.GetDirectoryName(targetPathFile);
           
            try
            {
                if (IsFile || AppConfig.Settings.CreateEmptyFolders)
                {
                    var targetfolder = IsFile ? directoryname : targetPathFile;
                    // A file needs its parent folder, a folder needs the target path itself to be
                    // created.
                    if (!FileOps.DirectoryExists(targetfolder)) //very important difference between FILE and FOLDER ...
                    {
                        FileOps.CreateDirectory(targetfolder);
                        Logging.Internals.Log?.Debug("{0}: folder created", targetfolder);
                    }
                }
                if (IsFile)
                {
                    if (!overwrite)
                    {
                        if (FileOps.Exists(targetPathFile))
                        {
                            // Compares the live source file with the target on disk; equal length
                            // and write time count as already backed up.
                            if (CheckIdentity(targetPathFile))
                            {
                                //define message
                                Logging.Internals.Log?.Debug("{0}: not copied - exists at {1}", sourcePathFile, targetPathFile); //one info line is enough!
                                Result = FileObject.CopyResult.FileAlreadyExists;
                                return;
                            }
                            else
                            {
                                //with renaming potential versions get the timestamp of the current backup task
                                targetPathFile = GetNewFilename(targetPathFile, backupStartTime);
                                if (targetPathFile == null)
                                {
                                    //stop with error
                                    Result = FileObject.CopyResult.Error;
                                    return;
                                }
                                //take over new target name for view
                                this.TargetName = System.IO.Path.GetFileName(targetPathFile);
                            }
                        }
                    }
                    //if (!overwrite) forwarding below is safe as it leads to no copy or the same copy at second check within copy function
                    FileOps.Copy(sourcePathFile, targetPathFile, overwrite, copyFileCallback);
                }

                //no exception - report success
                Result = FileObject.CopyResult.Success;
            }
            catch (Exception e)
            {
                Result = FileObject.CopyResult.Error;
                Logging.Internals.Log?.Debug(e);
                throw;
            }

        }

        // Streams an entry from a non-local archive, driving the same progress callback the regular copy path uses so the GUI keeps working
        private void CopyFromArchive(ArchiveSource archive, string archivePath, string targetPath, NativeMethodsPublic.CopyFileCallback copyFileCallback)
        {
            var total     = Length;
            var copied    = 0L;
            var cancelled = false;
            try
            {
                using (var source = archive.OpenRead(archivePath))
                using (var target = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var buffer = new byte[256 * 1024];
                    while (true)
                    {
                        var read = source.Read(buffer, 0, buffer.Length);
                        if (read == 0) break;
                        target.Write(buffer, 0, read);
                        copied += read;
                        if (copyFileCallback != null)
                        {
                            // With an unknown length the copied count is passed as total so
                            // progress reads as complete rather than dividing by zero.
                            var cbResult = copyFileCallback(null, null, null, total > 0 ? total : copied, copied);
                            // Cancel stops the loop but the half file is only removed after the
                            // streams are closed below.
                            if (cbResult == NativeMethodsPublic.CopyFileCallbackAction.Cancel) { cancelled = true; break; }
                        }
                    }
                }
            }
            catch
            {
                //do not leave a half-written file behind
                TryDeletePartial(targetPath);
                throw;
            }

            // Deletion happens outside the using block because the target stream must be closed
            // before the file can be removed.
            if (cancelled)
            {
                //the copy was cancelled - never report a half-written file as restored
                TryDeletePartial(targetPath);
                throw new OperationCanceledException();
            }

            // MinValue marks an entry without a stored time; the file then keeps the time of the
            // restore.
            if (this.LastWriteTime != DateTime.MinValue)
            {
                try { File.SetLastWriteTime(targetPath, this.LastWriteTime); }
                catch (Exception e) { Logging.Internals.Log?.Debug("Applying the restored file's timestamp failed: {0}", e.Message); }
            }
        }

        private static void TryDeletePartial(string path)
        {
            try { if (File.Exists(path)) File.Delete(path); }
            catch (Exception e) { Logging.Internals.Log?.Debug("Removing the partially restored file failed: {0}", e.Message); }
        }

        public void Delete()
        {
            try
            {   //base iof possibly empty properties
                // With no backup path there is nothing on disk to locate, so delete does nothing.
                if (String.IsNullOrEmpty(BackupPath)) return;
                if (IsFile)
                {
                    FileOps.Delete(FileOps.PathCombine(BackupPath, this.TargetName));
                }
                else if (IsFolder) // also IsFolderOrRoot
                {
                    var targetDirectory = IsRoot ? this.BackupPath : FileOps.PathCombine(BackupPath, FileOps.RemoveColonFromPath(this.TargetName));
                    //not root and empty dir?
                    if (Directory.Exists(targetDirectory) && Directory.GetFileSystemEntries(targetDirectory).Length == 0)
                    {
                        Directory.Delete(targetDirectory);
                    }
                }

            }
            catch (Exception e)
            {
                //log
                Logging.Internals.Log?.Debug(e);
            }
        }

        /// <summary>
        /// Upper bound on the version suffix for one timestamp, so the name search cannot loop for
        /// ever.
        /// </summary>
        private const int MAX_VERSIONCOUNT = 9999;

        /// <summary>
        /// Returns a version of the specified <paramref name="filename"/> that does not exist in its directory.
        /// Built-in algorithm: It starts with the current time and adds a version digit for multiple hits on using the current time
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="restoreStartTime">The restore start time.</param>
        /// <param name="versioncount">internal used version count.</param>
        /// <returns></returns>
        private string GetNewFilename(string filename,DateTime restoreStartTime, int versioncount = 0)
        {
            var nowstring = restoreStartTime.ToString("yyyyMMdd_HHmmss");
            // The first try has no suffix; later tries append "_1", "_2" and so on after the
            // timestamp.
            if (versioncount > 0) nowstring += $"_{versioncount}";
            var newFilename = String.Format("{0}_[{1}]{2}", System.IO.Path.GetFileNameWithoutExtension(filename), nowstring, System.IO.Path.GetExtension(filename));
            newFilename = FileOps.PathCombine(FileOps.GetDirectoryName(filename), newFilename);
            // Each clash recurses with the next count, up to MAX_VERSIONCOUNT calls deep.
            if (FileOps.Exists(newFilename))
            {
                if (versioncount < MAX_VERSIONCOUNT)
                {
                    //add versioncount to timestamp
                    return GetNewFilename(filename,restoreStartTime, versioncount + 1);
                }
                else
                {
                    //unlikely, to get more than MAX_VERSIONCOUNT for the same restore time => abort and return null
                    return null;
                }
            }
            return newFilename;
        }

        /// <summary>
        /// Renames the file to a new name including a timestamp
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="restoreStartTime">The restore start time.</param>
        /// <returns></returns>
        private bool RenameFile(string filename, DateTime restoreStartTime)
        {
            string newFilename = GetNewFilename(filename, restoreStartTime);
            if (newFilename != null)
            {
                FileOps.Move(filename, newFilename);
                Logging.Internals.Log?.Debug("{0}: renamed - new name: {1}", filename, newFilename);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Checks the identity to the specified file following this procedure:
        /// 1. Length must be identical, 2. LastWriteTime must be identical, 3. FullPath must be identical
        /// </summary>
        /// <param name="otherFile">The other file.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">otherFile</exception>
        public bool CheckIdentity(FileObject otherFile)
        {
            if (otherFile == null) throw new ArgumentNullException("otherFile");

            if (this.Length != otherFile.Length)
                return false;
            if (this.LastWriteTime != otherFile.LastWriteTime)
                return false;
            // Length and time are checked first as cheap tests; FullPath is compared last.
            if (this.FullPath != otherFile.FullPath)
                return false;
            return true;
        }

        /// <summary>
        /// True when the file already present at the restore target is a copy of this instance
        /// (same length and last write time - a tolerance of 2 seconds covers the common filetime truncation) - FULLY or it is considred different and renamed before copying
        /// </summary>
        private bool RestoredCopyIsAlreadyThere(string targetFile)
        {
            // A missing timestamp cannot prove a match, so the existing file is treated as
            // different and the restore is renamed.
            if (this.LastWriteTime == DateTime.MinValue) return false; //archive without timestamps - cannot be verified
            try
            {
                var existing = new FileInfo(targetFile);
                if (!existing.Exists) return false;
                if (this.Length != existing.Length) return false;
                // Two seconds of slack absorbs timestamp rounding, e.g. 10:00:01 against 10:00:00
                // still counts as the same file.
                return Math.Abs((this.LastWriteTime - existing.LastWriteTime).TotalSeconds) <= 2;
            }
            catch (Exception e)
            {
                Logging.Internals.Log?.Debug("Comparing the restored file with '{0}' failed: {1}", targetFile, e.Message);
                return false;
            }
        }

        // To get precise decision for CheckIdentity
        private bool CheckIdentity(string targetFile)
        {
            var filea = new FileInfo(this.FullPath);
            var fileb = new FileInfo(targetFile);

            if (filea.Length != fileb.Length)
                return false;
            // Unlike the restore check, backup requires exact write times with no tolerance.
            if (filea.LastWriteTime != fileb.LastWriteTime)
                return false;
            return true;
        }

        /// <summary>
        /// Updates the length and last write time.
        /// </summary>
        private void UpdateFileInfo()
        {
            // Objects built without a real path or for missing files keep zero length and a
            // default time.
            if (!String.IsNullOrEmpty(FullPath) && FileOps.Exists(FullPath))
            {
                FileInfo fi = new FileInfo(FullPath);
                this.Length = fi.Length;
                this.LastWriteTime = fi.LastWriteTime;
            }
        }

        /// <summary>
        /// Describes the result of the copy operation
        /// </summary>
        public enum CopyResult
        {
            None = 0,
            Success = 1,
            FileAlreadyExists = 2,
            FileWasDeleted = 3,
            FileIsLocked = 4,
            Error = 5
        }

    }
}
