using System;
using System.Collections.Generic;
using System.Threading;

namespace MelsaRa.Shared.Lib.DiskControls.RestoreFiles
{
    /// <summary>The file tree a restore chooses from.</summary>
    public interface IRestoreFileSource
    {
        IRestoreFileNode Root { get; }

        /// <summary>True when <see cref="Build"/> has nothing left to load.</summary>
        bool IsAlreadyLoaded { get; }

        /// <summary>Loads the tree, reporting progress in percent; may be cancelled.</summary>
        void Build(IProgress<int> progress, CancellationToken token);
    }

    /// <summary>A file or folder of the restore tree with its selection state.</summary>
    public interface IRestoreFileNode
    {
        string Name { get; }
        string FullPath { get; }
        long Length { get; }
        DateTime? CreationTime { get; }
        DateTime? ChildrenMaxCreationTime { get; }
        long ChildrenFilesLength { get; }
        long ChildrenFilesLengthEnabled { get; }
        long ChildrenCount { get; }
        bool IsRoot { get; }
        bool IsVolume { get; }
        bool IsFolder { get; }
        bool IsFile { get; }
        bool IsSpecialParentFolder { get; }

        /// <summary>Null when only part of a folder is selected.</summary>
        bool? IsSelected { get; set; }

        IEnumerable<IRestoreFileNode> Children { get; }
        bool AtLeastOneChildSelected { get; }
        IReadOnlyList<IRestoreFileNode> AllSelectedChildren { get; }
    }
}
