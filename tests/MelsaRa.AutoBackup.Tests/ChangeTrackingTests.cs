/*
 * Tests for ChangeTracker: a replica's state is committed to a baseline file, the tracker is
 * reopened on that file, and DetectChanges compares a new FolderSnapshot with it. Scan builds
 * snapshots from real files under a temp folder and captures their file-system identities. Entry
 * builds synthetic entries with one fixed timestamp, so a test controls length, hash and identity
 * exactly. Describe flattens a result into sorted strings such as "Moved a -> b", so the expected
 * set is compared without depending on the order the tracker returns.
 */
using MelsaRa.Sync.ChangeTracking;

namespace MelsaRa.AutoBackup.Tests;

public sealed class ChangeTrackingTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "ct-" + Guid.NewGuid().ToString("N"));
    private readonly string _root;
    private readonly string _db;

    public ChangeTrackingTests()
    {
        _root = Path.Combine(_dir, "left");
        Directory.CreateDirectory(_root);
        // The baseline lives in a pair subfolder that this constructor does not create; the
        // tracker is handed that path as it stands.
        _db = Path.Combine(_dir, "pair", "baseline.db");
    }

    /// <summary>
    /// No exception is caught here, so a file still held open fails the test during cleanup.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Only files are listed, not folders. Each file has its path relative to the root and an
    /// identity from FileIdentityProbe, so renames can be paired as moves.
    /// </summary>
    private FolderSnapshot Scan() => new(_root, new DirectoryInfo(_root).EnumerateFiles("*", SearchOption.AllDirectories)
        .Select(f => new TrackedFile(Path.GetRelativePath(_root, f.FullName), false, f.Length, f.LastWriteTimeUtc)
        {
            Identity = FileIdentityProbe.TryCapture(f.FullName),
        }));

    private void Write(string name, string text) => File.WriteAllText(Path.Combine(_root, name), text);

    /// <summary>
    /// Each entry becomes its Kind plus an optional "from -&gt; " part and the path. Ordinal
    /// ordering makes the comparison independent of the tracker's output order.
    /// </summary>
    private static string[] Describe(ReplicaChanges changes)
        => changes.Items.Select(e => e.Kind + " " + (e.MoveFromRelativePath == null ? "" : e.MoveFromRelativePath + " -> ") + e.RelativePath)
            .Order(StringComparer.Ordinal).ToArray();

    /// <summary>
    /// All entries share one UTC timestamp, so only length, hash and identity tell them apart.
    /// </summary>
    private static TrackedFile Entry(string path, long length, string hash = null, FileIdentity? id = null)
        => new(path, false, length, new DateTime(2024, 1, 1, 10, 0, 0, DateTimeKind.Utc)) { ContentHash = hash, Identity = id };

    [Fact]
    public void DetectChanges_between_two_scans_finds_created_modified_deleted_and_moved_files()
    {
        Write("keep.txt", "same");
        Write("edit.txt", "before");
        Write("gone.txt", "bye");
        Write("old-name.txt", "moving");
        var options = new ChangeTrackerOptions { DetectMoves = true };
        // The tracker is disposed before it is reopened, so detection reads the baseline back from
        // the file.
        using (var tracker = new ChangeTracker(_db, options))
            tracker.CommitState("left", Scan());

        Write("new.txt", "hello");
        // The new text is longer, so the change shows in the length alone.
        Write("edit.txt", "after, longer");
        File.Delete(Path.Combine(_root, "gone.txt"));
        // A rename in the same folder keeps the file's identity, which lets the tracker report a
        // move instead of a delete plus a create.
        File.Move(Path.Combine(_root, "old-name.txt"), Path.Combine(_root, "new-name.txt"));

        using var reopened = new ChangeTracker(_db, options);
        ReplicaChanges changes = reopened.DetectChanges("left", Scan());

        Assert.True(changes.HadHistory);
        // keep.txt is absent because nothing about it changed.
        Assert.Equal(new[] { "Created new.txt", "Deleted gone.txt", "Modified edit.txt", "Moved old-name.txt -> new-name.txt" }, Describe(changes));
    }

    [Fact]
    public void Baseline_reads_back_what_was_committed_and_updated_per_replica()
    {
        var id = new FileIdentity(7, 42);
        using (var tracker = new ChangeTracker(_db, new ChangeTrackerOptions()))
        {
            // Two replicas share one baseline file. UpdateEntries adds Docs\c.txt and replaces
            // b.txt's length 4 with 9, and leaves Docs\a.txt as committed. That gives left three
            // files.
            tracker.CommitState("left", new FolderSnapshot(_root, new[] { Entry("Docs\\a.txt", 3, "AB", id), Entry("b.txt", 4) }));
            tracker.CommitState("right", new FolderSnapshot("elsewhere", new[] { Entry("r.txt", 1) }));
            tracker.UpdateEntries("left", new[] { Entry("Docs\\c.txt", 5), Entry("b.txt", 9) });
        }

        using var reopened = new ChangeTracker(_db, new ChangeTrackerOptions());
        FolderSnapshot left = reopened.TryGetCommittedState("left", _root);
        Assert.Equal(_root, left.Root);
        Assert.Equal(3, left.Files.Count);
        // Lookups ignore case and the separator, as the engine asks with its own keys.
        Assert.True(left.TryGet("DOCS/A.TXT", out TrackedFile a));
        // Hash, identity and the UTC kind of the timestamp all survive the write and read back.
        Assert.Equal(("AB", (FileIdentity?)id, DateTimeKind.Utc), (a.ContentHash, a.Identity, a.LastWriteTimeUtc.Kind));
        Assert.True(left.TryGet("b.txt", out TrackedFile b));
        Assert.Equal(9, b.Length);
        Assert.True(left.Contains("Docs\\c.txt"));
        // The right replica keeps its own single entry, unaffected by left's update.
        Assert.Single(reopened.TryGetCommittedState("right", "elsewhere").Files);

        // A state committed empty counts as no record at all.
        reopened.CommitState("right", new FolderSnapshot("elsewhere", Array.Empty<TrackedFile>()));
        Assert.Null(reopened.TryGetCommittedState("right", "elsewhere"));
        Assert.False(reopened.HasHistory("right"));
        Assert.True(reopened.HasHistory("left"));
        // Detection against exactly the committed files reports no items.
        Assert.Empty(reopened.DetectChanges("left", new FolderSnapshot(_root, left.Files)).Items);
    }

    [Fact]
    public void First_detection_without_history_lists_every_file_as_created_and_pairs_no_moves()
    {
        using (var tracker = new ChangeTracker(_db, new ChangeTrackerOptions { DetectMoves = true }))
            tracker.CommitState("left", new FolderSnapshot(_root, new[] { Entry("old.txt", 5, id: new FileIdentity(1, 9)) }));

        // The baseline is torn: an unreadable file counts as no history.
        File.WriteAllText(_db, "{ not json");
        // The unreadable baseline is read without throwing, and left has no history.
        using var reopened = new ChangeTracker(_db, new ChangeTrackerOptions { DetectMoves = true });
        Assert.False(reopened.HasHistory("left"));
        // new.txt has the same identity and length old.txt had, yet with no readable history there
        // is nothing to pair it with, so it is only Created.
        ReplicaChanges changes = reopened.DetectChanges("left", new FolderSnapshot(_root, new[] { Entry("new.txt", 5, id: new FileIdentity(1, 9)) }));

        Assert.False(changes.HadHistory);
        Assert.Equal(new[] { "Created new.txt" }, Describe(changes));
    }

    [Fact]
    public void Moves_need_matching_content_and_a_one_to_one_pairing()
    {
        // Moves are paired by identity and, failing that, by content hash.
        var options = new ChangeTrackerOptions { DetectMoves = true, UseContentHashFallback = true };
        using var tracker = new ChangeTracker(_db, options);
        tracker.CommitState("left", new FolderSnapshot(_root, new[]
        {
            Entry("same-id-other-size.txt", 5, id: new FileIdentity(1, 100)),
            Entry("by-hash.txt", 8, "H1"),
            Entry("twin.txt", 6, "H2"),
        }));

        // Expected: the same identity with size 5 before and 6 after is no move. H1 with equal
        // size 8 pairs one-to-one, so it is a move. H2 occurs once before and twice after, so
        // neither twin is paired, and twin.txt counts as deleted.
        ReplicaChanges changes = tracker.DetectChanges("left", new FolderSnapshot(_root, new[]
        {
            Entry("renamed-but-rewritten.txt", 6, id: new FileIdentity(1, 100)),
            Entry("found-by-hash.txt", 8, "H1"),
            Entry("twin-1.txt", 6, "H2"),
            Entry("twin-2.txt", 6, "H2"),
        }));

        Assert.Equal(new[]
        {
            "Created renamed-but-rewritten.txt", "Created twin-1.txt", "Created twin-2.txt",
            "Deleted same-id-other-size.txt", "Deleted twin.txt",
            "Moved by-hash.txt -> found-by-hash.txt",
        }, Describe(changes));
    }
}
