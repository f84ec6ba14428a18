/*
 * Unit tests for the shared base library: the path helpers in FileOps and its string extensions, a
 * file copy that reports progress and can be cancelled, and token replacement in the resource
 * manager. Each test instance makes its own temp folder named with a fresh GUID and deletes it on
 * Dispose, so tests never share files. The resource test builds an in-memory resource set through
 * a CustomResourceManager subclass. It then installs replacement texts through the static
 * AppResourceManager.SetReplacements before any strings are read.
 */
using System.Collections;
using System.Globalization;
using System.Resources;
using MelsaRa.Shared.Lib.Base;
using MelsaRa.Shared.Lib.Base.FileEx;
using MelsaRa.Shared.Lib.Base.Localization;
using MelsaRa.Shared.Lib.Base.Support;

namespace MelsaRa.AutoBackup.Tests;

public sealed class BaseTests : IDisposable
{
    /// <summary>
    /// A fresh GUID per instance means a folder left over from an earlier run can never collide
    /// with this one.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "basetests-" + Guid.NewGuid().ToString("N"));

    public BaseTests() => Directory.CreateDirectory(_dir);

    public void Dispose()
    {
        // Only IOException is swallowed, so a leftover locked file does not fail a test that
        // passed; other exceptions still surface.
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }

    [Fact]
    public void FileOps_PathRules()
    {
        var root = Path.Combine(_dir, "root");
        // A leading separator of the second part does not replace the first part.
        Assert.Equal(Path.Combine(root, "a", "b") + Path.DirectorySeparatorChar,
            FileOps.PathCombine(root, "\\a\\b\\"));
        // The extension form also drops a leading forward slash, and it adds no trailing separator
        // when the second part has none.
        Assert.Equal(Path.Combine(root, "x"), root.PathCombine("/x"));
        Assert.Equal(@"C\Users\file.txt", @"C:\Users\file.txt".RemoveColonFromPath());
        // The long-path prefix is stripped. For the UNC form, the whole \\?\UNC\ lead becomes a
        // plain \\ before the server name.
        Assert.Equal(@"C:\long\path", @"\\?\C:\long\path".RemoveMaxPathPrefix());
        Assert.Equal(@"\\server\share", @"\\?\UNC\server\share".RemoveMaxPathPrefix());
        // RemoveParent and GetParent both ignore a trailing separator: for /a/b/ the last segment
        // is b, and the parent is /a with no trailing slash.
        Assert.Equal("b", FileOps.RemoveParent("/a/b/"));
        Assert.Equal("/a", FileOps.GetParent("/a/b/"));
        Assert.Equal("/a/", "/a".AddMissingDirectorySeparator());
        Assert.Equal("/a/", "/a/".AddMissingDirectorySeparator());
        // Below the root only the relative part is kept; outside it the whole path without colon.
        Assert.Equal(Path.Combine("sub", "f.txt"), FileOps.ConvertPathInFilename(Path.Combine(root, "sub", "f.txt"), root));
        // A path outside root keeps its drive letter without the colon, so D:\other\f.txt becomes
        // D\other\f.txt.
        Assert.Equal(@"D\other\f.txt", FileOps.ConvertPathInFilename(@"D:\other\f.txt", root));
    }

    [Fact]
    public void FileOps_Copy_ReportsProgressAndStopsOnCancel()
    {
        var source = Path.Combine(_dir, "src.bin");
        var target = Path.Combine(_dir, "dst.bin");
        // 3 MiB plus 17 bytes is odd, so it is not a multiple of any power-of-two chunk size and
        // the last progress step covers a partial chunk.
        var data = new byte[3 * 1024 * 1024 + 17];
        // Seed 1 makes the content the same on every run.
        new Random(1).NextBytes(data);
        File.WriteAllBytes(source, data);
        var reports = new List<(long total, long done)>();

        FileOps.Copy(source, target, false, (s, d, state, total, done) =>
        {
            reports.Add((total, done));
            return NativeMethodsPublic.CopyFileCallbackAction.Continue;
        });

        Assert.Equal(data, File.ReadAllBytes(target));
        // Every report carries the full file size as its total, and the final report has copied
        // all of it.
        Assert.All(reports, r => Assert.Equal(data.Length, r.total));
        Assert.Equal(data.Length, reports[^1].done);
        Assert.True(reports.Count > 2);
        // Without overwrite an existing target is refused.
        Assert.Throws<IOException>(() => FileOps.Copy(source, target, false, null));

        // A cancel from the callback throws UserCanceledException and leaves no partial target.
        var cancelled = Path.Combine(_dir, "cancelled.bin");
        Assert.Throws<UserCanceledException>(() =>
            FileOps.Copy(source, cancelled, true, (s, d, state, total, done) =>
                done > 0 ? NativeMethodsPublic.CopyFileCallbackAction.Cancel : NativeMethodsPublic.CopyFileCallbackAction.Continue));
        Assert.False(File.Exists(cancelled));
    }

    /// <summary>A resource manager over an in-memory resource set, built like the designer ones.</summary>
    private sealed class InMemoryResourceManager : CustomResourceManager
    {
        /// <summary>
        /// Built once in the constructor and returned for every culture, so lookups never look for
        /// satellite assemblies.
        /// </summary>
        private readonly ResourceSet _set;

        /// <summary>
        /// The base name and assembly only satisfy the base constructor; all strings come from
        /// _set.
        /// </summary>
        public InMemoryResourceManager(IDictionary entries) : base("Test.Resources", typeof(BaseTests).Assembly)
        {
            var stream = new MemoryStream();
            using (var writer = new ResourceWriter(stream))
            {
                foreach (DictionaryEntry e in entries)
                    writer.AddResource((string)e.Key, (string?)e.Value);
                writer.Generate();
                // The set reads from its own copy of the generated bytes, so it does not depend on
                // the writer's stream, which is disposed with the writer.
                _set = new ResourceSet(new MemoryStream(stream.ToArray()));
            }
        }

        /// <summary>
        /// Culture and fallback flags are ignored: every request gets the same set.
        /// </summary>
        protected override ResourceSet? InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents) => _set;
    }

    [Fact]
    public void CustomResourceManager_AppliesReplacements()
    {
        var manager = new InMemoryResourceManager(new Hashtable
        {
            ["Title"] = "Welcome to #APPNAME# (#HOMEURI#)",
            ["Plain"] = "No token here",
        });
        // Replacements are collected, then Finish seals the list. After that, AddReplacement
        // throws, as the last assertion checks.
        var texts = new AppResourceManager.ReplacementTexts();
        texts.AddReplacement("#APPNAME#", "Contoso AutoBackup");
        texts.AddReplacement("#HOMEURI#", "https://www.vendor.example");
        texts.Finish();
        AppResourceManager.SetReplacements(texts);

        // Both tokens in one string are replaced, each by its own text.
        Assert.Equal("Welcome to Contoso AutoBackup (https://www.vendor.example)", manager.GetString("Title", CultureInfo.InvariantCulture));
        Assert.Equal("No token here", manager.GetString("Plain"));
        // An unknown key yields null rather than an exception.
        Assert.Null(manager.GetString("Missing", CultureInfo.InvariantCulture));
        Assert.Throws<InvalidOperationException>(() => texts.AddReplacement("#X#", "y"));
    }
}
