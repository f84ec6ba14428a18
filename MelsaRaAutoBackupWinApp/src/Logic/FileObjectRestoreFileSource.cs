using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.Shared.Lib.DiskControls.RestoreFiles;

namespace MelsaRa.AutoBackup.WinApp.Logic
{
   /// <summary>
   /// <see cref="IRestoreFileSource"/> backed by an in-memory <see cref="FileObject"/> tree (an
   /// SqlCatalog snapshot or an in-flight index). No disk access - the tree is already loaded,
   /// <see cref="IsAlreadyLoaded"/> is true.
   /// </summary>
   internal sealed class FileObjectRestoreFileSource : IRestoreFileSource
   {
      public FileObjectRestoreFileSource(FileObject root, IEnumerable<FileObject> displayRoots)
      {
         // The display roots become the root node's children, replacing the backend children of
         // root.
         Root = new FileObjectRestoreFileNode(root, displayRoots);
      }

      public IRestoreFileNode Root { get; }
      public bool IsAlreadyLoaded => true;

      public void Build(IProgress<int> progress, CancellationToken token)
      {
         // The tree is already in memory, so progress jumps straight to complete; the token is not
         // consulted.
         progress.Report(100);
      }
   }

   /// <summary>
   /// <see cref="IRestoreFileNode"/> over a <see cref="FileObject"/> plus optional explicit children
   /// (the fixed roots of a read-only catalog, which have no backend parent).
   /// </summary>
   internal sealed class FileObjectRestoreFileNode : IRestoreFileNode
   {
      private readonly FileObject _fileObject;
      private readonly IEnumerable<FileObject> _childrenOverride;

      public FileObjectRestoreFileNode(FileObject fileObject, IEnumerable<FileObject> childrenOverride = null)
      {
         _fileObject = fileObject;
         _childrenOverride = childrenOverride;
      }

      public string Name => _fileObject.Name;
      public string FullPath => _fileObject.FullPath;
      /// <summary>
      /// Folders report 0 here; their size is in ChildrenFilesLength.
      /// </summary>
      public long Length => _fileObject.IsFile ? _fileObject.Length : 0;

      /// <summary>
      /// DateTime.MinValue means no time is known and shows as null, not as year 1.
      /// </summary>
      public DateTime? CreationTime =>
         _fileObject.LastWriteTime == DateTime.MinValue ? null : _fileObject.LastWriteTime;

      public DateTime? ChildrenMaxCreationTime =>
         _fileObject.ChildrenMaxLastWriteTime == DateTime.MinValue ? null : _fileObject.ChildrenMaxLastWriteTime;

      public long ChildrenFilesLength => _fileObject.ChildrenLength;
      public bool IsRoot => _fileObject.IsRoot;
      public bool IsVolume => _fileObject.IsFolder && IsDriveRoot(_fileObject.FullPath);
      public bool IsFolder => _fileObject.IsFolderOrRoot;
      public bool IsFile => _fileObject.IsFile;
      public bool IsSpecialParentFolder => false;   // special folders are excluded at the Retrieve source

      public bool? IsSelected
      {
         get
         {
            // Counts both files and subfolders, so a folder with only subfolders is still treated
            // as a folder.
            long total = _fileObject.ChildrenCount + _fileObject.ChildrenFoldersCount;
            if (_fileObject.IsFolderOrRoot && total > 0)
            {
               // A folder without a decided child (e.g. "Special folders") is NIE -
               // matches FileObject.IsEnabled (folder checkbox is NIE until all files merge F->T).
               long sel = _fileObject.ChildrenCountEnabled + _fileObject.ChildrenFoldersCountEnabled;
               // No selected child gives false even if the folder's own IsEnabled flag is set.
               if (sel == 0)
               {
                  return false;
               }

               // Null is the indeterminate checkbox: some but not all children are selected.
               return sel == total ? true : null;
            }

            // Files and empty folders fall back to their own flag.
            return _fileObject.IsEnabled;
         }
         // Setting indeterminate (null) is treated as unchecking.
         set => SetSubtreeEnabled(_fileObject, value ?? false);
      }

      public long ChildrenCount => ChildObjects.Count;

      public IEnumerable<IRestoreFileNode> Children =>
         ChildObjects.Select(child => new FileObjectRestoreFileNode(child));

      // FileObject.IsEnabled/AllChildrenSelected are STRICT ("every file selected"), so for a
      // FOLDER the criterion is "at least ONE child is selected" (independent checkboxes; a partial
      // folder still counts). A FILE stays a strict own check.
      public bool AtLeastOneChildSelected => _fileObject.IsFile
         ? _fileObject.IsEnabled
         : (_fileObject.ChildrenCountEnabled > 0 || _fileObject.ChildrenFoldersCountEnabled > 0);

      // Mirrors LinuxNode.GetAllSelectedChildren and FileSystemObject.GetAllSelectedChildren
      // (backup/restore wizards) but recurses only the loaded FileObject tree (Restore/Retrieve seed/source sets).
      public IReadOnlyList<IRestoreFileNode> AllSelectedChildren
      {
         get
         {
            var list = new List<IRestoreFileNode>();
            // Walks the backend children, not _childrenOverride, so the display roots of the top
            // node are not searched.
            CollectSelected(_fileObject, list);
            return list;
         }
      }

      public long ChildrenFilesLengthEnabled => _fileObject.ChildrenLengthEnabled;

      private IReadOnlyList<FileObject> ChildObjects
      {
         get
         {
            // The override wins over the backend children; a missing child list gives an empty
            // list rather than null.
            IEnumerable<FileObject> childObjects = _childrenOverride ?? ((TreeNode<FileObject>)_fileObject).Children ?? Enumerable.Empty<FileObject>();
            return childObjects.Where(child => child is not null).ToList();
         }
      }

      /// <summary>
      /// Check/uncheck a node. A folder toggles its own whole subtree; the fixed
      /// top-level root (Restore screen) has no backend parent, so cascade to its
      /// children (its real top-level folders/files) and then set the root itself.
      /// </summary>
      private static void SetSubtreeEnabled(FileObject fileObject, bool enabled)
      {
         // A folder's own IsEnabled setter is relied on to cascade to its subtree, so no recursion
         // happens here.
         if (fileObject.IsFolder)
         {
            fileObject.IsEnabled = enabled;
            return;
         }

         // A root without children falls through and only sets its own flag.
         if (fileObject.IsRoot && ((TreeNode<FileObject>)fileObject).Children != null && ((TreeNode<FileObject>)fileObject).Children.Count > 0)
         {
            foreach (FileObject child in ((TreeNode<FileObject>)fileObject).Children)
            {
               SetSubtreeEnabled(child, enabled);
            }

            // The root is set last, after its children have taken the new value.
            fileObject.IsEnabled = enabled;
            return;
         }

         fileObject.IsEnabled = enabled;
      }

      /// <summary>
      /// Recursively collects the selected files and the selected non-root folders below <paramref name="node"/>.
      /// </summary>
      private static void CollectSelected(FileObject node, List<IRestoreFileNode> selected)
      {
         if (((TreeNode<FileObject>)node).Children is null)
         {
            return;
         }

         foreach (FileObject child in ((TreeNode<FileObject>)node).Children)
         {
            if (child is null)
            {
               continue;
            }

            if (child.IsFile)
            {
               if (child.IsEnabled)
               {
                  selected.Add(new FileObjectRestoreFileNode(child));
               }

               continue;
            }

            // Roots are walked but never added themselves; only real folders and files are
            // returned.
            if (!child.IsRoot && child.IsEnabled)
            {
               selected.Add(new FileObjectRestoreFileNode(child));
            }

            // Recurses even under unselected folders, since a selected file can sit below an
            // unselected folder.
            CollectSelected(child, selected);
         }
      }

      private static bool IsDriveRoot(string path)
      {
         // Example: "D:\" and "D:" both match root "D:\" after trimming, while "D:\Data" does not.
         string pathRoot = Path.GetPathRoot(path);
         return !string.IsNullOrEmpty(pathRoot) &&
                string.Equals(pathRoot.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
      }
   }
}
