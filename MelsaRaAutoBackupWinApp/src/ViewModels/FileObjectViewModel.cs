/*
 * Adapts a FileObject for a file tree or list, passing through its name, paths and type flags. It
 * derives a tri-state check value, a nullable date, child counts or sizes, and a shell icon. A row
 * marked IsSpecialGoParent always reads indeterminate and ignores writes. Every property reads
 * FileObject directly, so FileObject must be set before any binding reads it.
 */
using System;
using System.Windows.Media;
using MelsaRa.Shared.Lib.UI.MVVM;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.Shared.Lib.UI.Support.Icons;

namespace MelsaRa.AutoBackup.WinApp.ViewModels
{
    public class FileObjectViewModel : ObservableObject
    {
        #region Properties

        public FileObject FileObject { get; set; }
        public bool IsSpecialGoParent { get; set; } // z.B Alle auswählen

        public bool IsRoot => FileObject.IsRoot;
        public bool IsFolder => FileObject.IsFolder;
        public bool IsFile => FileObject.IsFile;

        /// <summary>
        /// Files and empty folders report their own flag. Folders with children derive the value:
        /// all enabled gives true, none gives false, otherwise null. Example: five children with
        /// two enabled reads null.
        /// </summary>
        public bool? IsEnabled
        {
            get
            {
                if (IsSpecialGoParent)
                {
                    return null;
                }
                else
                {
                    if (IsFile)
                    {
                        return FileObject.IsEnabled;
                    }
                    else
                    {
                        if (FileObject.ChildrenCount == 0)
                        {
                            return FileObject.IsEnabled;
                        }
                        else
                        {
                            if (FileObject.ChildrenCount == FileObject.ChildrenCountEnabled)
                            {
                                return true;
                            }
                            else
                            {
                                if (FileObject.ChildrenCountEnabled == 0)
                                {
                                    return false;
                                }
                                else
                                {
                                    return null;
                                }
                            }
                        }
                    }
                }
            }

            set
            {
                if (!IsSpecialGoParent)
                {
                    // Compares against the derived value, so writing true to a folder already
                    // reading true does nothing, even if its own flag is false. Writing null to a
                    // partial folder is also skipped; in any other case null is stored as false.
                    if (IsEnabled != value)
                    {
                        FileObject.IsEnabled = value == true;
                        RaisePropertyChanged(nameof(IsEnabled));
                    }
                }
            }
        }

        public string Name => FileObject.Name;
        public string Path => FileObject.Path;
        public string FullPath => FileObject.FullPath;

        public DateTime? LastWriteTime
        {
            get
            {
                DateTime dateTime;
                // Roots show the newest write time among their children. DateTime.MinValue is
                // treated as having no date and comes back as null.
                if (FileObject.IsRoot)
                {
                    dateTime = FileObject.ChildrenMaxLastWriteTime;
                }
                else
                {
                    dateTime = FileObject.LastWriteTime;
                }
                if (dateTime == DateTime.MinValue)
                {
                    return null;
                }
                else
                {
                    return dateTime;
                }
            }
        }

        public long? ChildrenCount
        {
            get
            {
                // Files return null, so the child-count column stays blank for them.
                if (FileObject.IsFolder)
                {
                    return FileObject.ChildrenCount;
                }
                else
                {
                    return null;
                }
            }
        }

        public long? ChildrenLength
        {
            get
            {
                // Folders report the total size of their children and files their own length, so
                // this value is never null.
                if (FileObject.IsFolder)
                {
                    return FileObject.ChildrenLength;
                }
                else
                {
                    return FileObject.Length;
                }
            }
        }

        public ImageSource IconPath
        {
            get
            {
                if (IsFile)
                {
                    return IconHelper.FindIconForFilename(FileObject.FullPath, IconReader.IconSize.Small);
                }
                else
                {
                    if (IsFolder)
                    {
                        return IconHelper.FindIconForFolder(FileObject.FullPath, IconReader.IconSize.Small, false);
                    }
                }
                // Objects that are neither file nor folder get no icon.
                return null;
            }
        }

        #endregion
    }
}
