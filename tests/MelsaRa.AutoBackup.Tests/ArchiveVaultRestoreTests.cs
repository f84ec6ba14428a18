/*
 * End-to-end tests of the engine on real temp folders: versioned archives, the version pruner,
 * restores, encrypted vault pairs, free-space handling, the recovery kit and backup jobs. Each
 * test instance first redirects AppConfig to its own temp folder, then creates a fresh left
 * (source) and right (destination) folder and swaps in a resource getter for the run log. Most
 * tests build a pair with Pair and run it through Run, which fails the test unless RunSync returns
 * true. Dispose undoes the setup: it deletes the folders, drops the config redirect and puts the
 * old resource getter back.
 */
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using MelsaRa.AutoBackup.LibEngine.Logic;
using Mode = MelsaRa.AutoBackup.LibEngine.BusinessLogic.SyncPair.SyncModeEnum;
using Outcome = MelsaRa.AutoBackup.LibEngine.BusinessLogic.SyncPair.LastRunOutcomeEnum;
using static MelsaRa.AutoBackup.Tests.TestFiles;

namespace MelsaRa.AutoBackup.Tests;

/// <summary>Versioned archive, free space, encrypted vault pairs, restore and the recovery kit, through the engine's own calls.</summary>
public sealed class ArchiveVaultRestoreTests : IDisposable
{
    /// <summary>
    /// Field initialisers run before the constructor body, so the configuration is already
    /// redirected before anything else in the test touches AppConfig.
    /// </summary>
    private readonly AppConfigRedirect _cfg = AppConfigRedirect.Apply();
    /// <summary>
    /// A new name for each instance, so tests never share left, right or restore folders.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "archvault-" + Guid.NewGuid().ToString("N"));
    private readonly string _left;
    private readonly string _right;
    /// <summary>
    /// Keeps the getter that was in place before the constructor replaces it, so Dispose can put it
    /// back.
    /// </summary>
    private readonly Func<string, string>? _resource = LogLocalized.GetResource;

    public ArchiveVaultRestoreTests()
    {
        // The app sets the run log's texts from its resources; a restore writes its log with them.
        LogLocalized.GetResource = key => key + " {0}";
        // Left is the source replica and right is the destination in every pair built here.
        _left = Path.Combine(_dir, "left");
        _right = Path.Combine(_dir, "right");
        Directory.CreateDirectory(_left);
        Directory.CreateDirectory(_right);
    }

    public void Dispose()
    {
        // A folder that cannot be deleted is left behind rather than failing the test at teardown.
        try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        _cfg.Dispose();
        LogLocalized.GetResource = _resource;
    }

    /// <summary>
    /// The name follows the mode, for example "pair-Echo". Deletions default to the versioned
    /// archive, and no recovery app copy is requested.
    /// </summary>
    private SyncPair Pair(Mode mode, SyncPair.DeletionDisposalEnum disposal = SyncPair.DeletionDisposalEnum.VersionedArchive) =>
        new("pair-" + mode, _left, _right, mode) { DeletionDisposal = disposal, RecoveryAppCopy = SyncPair.RecoveryAppCopyEnum.None };

    /// <summary>
    /// The setup callback runs before SetParameter, so engine properties such as VaultKeySource are
    /// already set when the pair is bound. The engine is returned so that callers can inspect
    /// Issues and RunResult.
    /// </summary>
    private static SyncEngine Run(SyncPair pair, Action<SyncEngine>? setup = null)
    {
        var engine = new SyncEngine();
        setup?.Invoke(engine);
        engine.SetParameter(pair);
        Assert.True(engine.RunSync());
        return engine;
    }

    // ---- Versioned archive ----

    [Fact]
    public void Versioned_archive_keeps_overwritten_and_deleted_files_as_versions()
    {
        Write(_left, "a.txt", "one");
        Write(_left, "b.txt", "bee");
        var pair = Pair(Mode.Echo);
        // The first run copies both files to the right side.
        Run(pair);

        // a.txt gets new content of a different length and an explicit time, and b.txt is deleted.
        // The second run has to keep the earlier contents of both as versions.
        Write(_left, "a.txt", "two!", DateTime.UtcNow.AddMinutes(-1));
        File.Delete(Path.Combine(_left, "b.txt"));
        Run(pair);

        Assert.Equal(Outcome.Success, pair.LastRunOutcome);
        Assert.Equal("two!", Read(_right, "a.txt"));
        Assert.Null(Read(_right, "b.txt"));
        // Versions are the right-side files whose names TryParseArtifact accepts. Their names
        // start with the original name's stem followed by "_[".
        string[] versions = Files(_right).Where(f => PairArchiveReader.TryParseArtifact(f, out _, out _)).ToArray();
        Assert.Equal(2, versions.Length);
        Assert.Equal("one", File.ReadAllText(Path.Combine(_right, versions.Single(v => v.StartsWith("a_[")))));
        Assert.Equal("bee", File.ReadAllText(Path.Combine(_right, versions.Single(v => v.StartsWith("b_[")))));
    }

    [Fact]
    public void Pruner_drops_versions_past_the_count_and_age_limits()
    {
        // A fixed "now" keeps the artifact names and the age limit deterministic.
        DateTime now = new(2024, 6, 1, 12, 0, 0);
        Write(_right, "a.txt", "current");
        foreach (int daysAgo in new[] { 1, 2, 3, 40 })
            Write(_right, PairArchiveReader.MakeArtifactName("a.txt", now.AddDays(-daysAgo)), "old" + daysAgo);
        Write(_right, PairArchiveReader.MakeArtifactName("gone.txt", now.AddDays(-40)), "gone");

        using var archive = ArchiveSource.Local(_right);
        // Only the age and count limits are exercised here. Five versions are found. The count
        // limit of 2 keeps the 1-day and 2-day versions of a.txt, the 3-day and 40-day ones go,
        // and gone.txt's 40-day version falls to the 30-day age limit. That gives 3 deletions.
        var result = VersionPruner.Prune(_right, now, 0, null, () => false, maxAgeDays: 30, maxVersions: 2, archive, null, null);

        Assert.Equal(5, result.FoundVersions);
        Assert.Equal(3, result.Deleted);
        // What is left is the current file plus the two newest versions, compared in ordinal
        // order.
        Assert.Equal(new[] { "a.txt", PairArchiveReader.MakeArtifactName("a.txt", now.AddDays(-1)), PairArchiveReader.MakeArtifactName("a.txt", now.AddDays(-2)) }
            .Order(StringComparer.Ordinal), Files(_right));
    }

    [Fact]
    public void Pruner_frees_space_from_the_oldest_unprotected_versions_only()
    {
        DateTime now = new(2024, 6, 1, 12, 0, 0);
        Write(_right, PairArchiveReader.MakeArtifactName("a.txt", now.AddDays(-5)), "12345");
        Write(_right, PairArchiveReader.MakeArtifactName("a.txt", now.AddHours(-2)), "12345");
        Write(_right, PairArchiveReader.MakeArtifactName("a.txt", now.AddHours(-1)), "12345");
        // Zero free bytes, so the whole requested amount counts as missing.
        long free = 0;

        using var archive = ArchiveSource.Local(_right);
        // Each version holds 5 bytes and 4 bytes are requested. The two newest versions are
        // protected, so only the 5-day version can go, and removing it covers the 4 bytes.
        var result = VersionPruner.Prune(_right, now, 4, () => free, () => false, 0, 0, archive, null, null);
        Assert.True(result.ReclaimNeeded);
        Assert.Equal(1, result.ReclaimDeleted);
        Assert.Equal(2, result.ReclaimProtected); // the newest and the recent one
        Assert.DoesNotContain(PairArchiveReader.MakeArtifactName("a.txt", now.AddDays(-5)), Files(_right));

        // More missing than all unprotected versions hold: nothing is removed for space.
        var skipped = VersionPruner.Prune(_right, now, 1000, () => free, () => false, 0, 0, archive, null, null);
        // After the first call only protected versions remain, so no version can be removed for
        // the 1000 bytes. The request is reported as skipped and both files stay.
        Assert.True(skipped.ReclaimSkipped);
        Assert.Equal(0, skipped.Deleted);
        Assert.Equal(2, Files(_right).Length);
    }

    [Fact]
    public void Pair_run_prunes_versions_beyond_the_pairs_count_limit()
    {
        // Three runs with rising timestamps each archive the previous content. With a limit of one
        // version per file, only the newest archived version survives.
        Write(_left, "a.txt", "v0", DateTime.UtcNow.AddMinutes(-30));
        var pair = Pair(Mode.Echo);
        pair.MaxVersionsPerFile = 1;
        Run(pair);
        Write(_left, "a.txt", "v1-", DateTime.UtcNow.AddMinutes(-20));
        Run(pair);
        Write(_left, "a.txt", "v2--", DateTime.UtcNow.AddMinutes(-10));
        Run(pair);

        Assert.Equal("v2--", Read(_right, "a.txt"));
        Assert.Single(Files(_right), f => PairArchiveReader.TryParseArtifact(f, out _, out _));
    }

    // ---- Restore ----

    internal static RestoreEngine Restore(FileObject tree, DateTime pointInTime, string target, ArchiveSource? archive, string from)
    {
        // The archive supplies the stored content. InitRestoreFromPairArchive picks the tree's
        // files as of pointInTime from the given root.
        var engine = new RestoreEngine { Archive = archive! };
        engine.InitRestoreFromPairArchive(tree, pointInTime, from);
        engine.SetTargetPath(target);
        Assert.True(engine.RunSync());
        return engine;
    }

    /// <summary>
    /// Flattens a tree into slash-joined relative names in ordinal order; for example, folder "sub"
    /// holding "b.txt" gives "sub/b.txt".
    /// </summary>
    private static string[] Names(FileObject tree) =>
        tree.Children.SelectMany(c => c.IsFolder ? Names(c).Select(n => c.Name + "/" + n) : [c.Name]).Order(StringComparer.Ordinal).ToArray();

    [Fact]
    public void Restore_from_a_pair_archive_gives_the_files_as_they_were_at_the_chosen_time()
    {
        Write(_left, "a.txt", "one");
        Write(_left, Path.Combine("sub", "b.txt"), "bee");
        var pair = Pair(Mode.Echo);
        Run(pair);
        Write(_left, "a.txt", "two!", DateTime.UtcNow.AddMinutes(-1));
        Directory.Delete(Path.Combine(_left, "sub"), true);
        Run(pair);

        // The overwrite of a.txt and the deletion of sub both happen in the second run, so the
        // archive holds a single version stamp.
        DateTime stamp = Assert.Single(PairArchiveReader.EnumerateVersionStamps(_right));
        // The default tree shows the current state, where sub is already gone.
        Assert.Equal(new[] { "a.txt" }, Names(PairArchiveReader.BuildTree(_right)));

        // One second before the stamp selects the state before the second run: a.txt as "one" and
        // sub/b.txt still present.
        DateTime before = stamp.AddSeconds(-1);
        FileObject tree = PairArchiveReader.BuildTree(_right, before, out List<DateTime> stamps);
        Assert.Equal(new[] { stamp }, stamps);
        string target = Path.Combine(_dir, "restored");
        using var archive = ArchiveSource.For(_right);
        var engine = Restore(tree, before, target, archive, _right);

        Assert.False(engine.Issues.HasAny);
        Assert.Equal("one", Read(target, "a.txt"));
        Assert.Equal("bee", Read(target, Path.Combine("sub", "b.txt")));
    }

    // ---- Encrypted vault pair ----

    internal sealed class NewVaultKeySource(string password) : IVaultKeySource
    {
        /// <summary>
        /// Set only when Open creates a new vault, so that the test can unlock with the recovery
        /// key afterwards.
        /// </summary>
        public string? RecoveryKey { get; private set; }
        /// <summary>
        /// Counts how often the engine asks for the vault during runs.
        /// </summary>
        public int Calls { get; private set; }

        public VaultAccess Open(SyncPair pair, string destinationRoot, VaultDescriptor? descriptor)
        {
            Calls++;
            // With an existing descriptor, the password has to unlock it; if it does not, None is
            // returned.
            if (descriptor is not null)
                return Vault.TryUnlock(descriptor, password) is Vault open ? VaultAccess.Existing(open, descriptor) : VaultAccess.None;
            // Low-cost KDF parameters for the vault this source creates.
            var kdf = new KdfParameters { MemoryKiB = 8192, Iterations = 1, Parallelism = 1, Salt = Convert.ToBase64String(new byte[16]) };
            // The vault is created under the pair's ID, and its descriptor and recovery key come
            // back through the out parameters.
            Vault vault = Vault.Create(pair.ID.ToString(), password, out VaultDescriptor created, out string recovery, kdf: kdf);
            RecoveryKey = recovery;
            return VaultAccess.Created(vault, created);
        }
    }

    private SyncPair EncryptedPair(bool obfuscate)
    {
        var pair = Pair(Mode.Backup);
        pair.EncryptDestination = true;
        pair.ObfuscateNames = obfuscate;
        return pair;
    }

    private SyncEngine RunEncrypted(SyncPair pair, IVaultKeySource keys) =>
        Run(pair, e =>
        {
            e.VaultKeySource = keys;
            // The key cache lives under the test folder, away from the user's cache.
            e.VaultCache = new VaultKeyCache(Path.Combine(_dir, "keys"));
        });

    private static void AssertNoPlainText(string root, params string[] texts)
    {
        // Every file at the destination, including descriptor and index files, is read as text and
        // searched for each plain string.
        foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
        {
            string content = File.ReadAllText(file);
            foreach (string text in texts) Assert.DoesNotContain(text, content);
        }
    }

    [Fact]
    public void Vault_pair_writes_ciphertext_and_restores_plain_files_by_password_or_recovery_key()
    {
        Write(_left, "a.txt", "secret alpha");
        Write(_left, Path.Combine("sub", "b.txt"), "secret beta");
        var pair = EncryptedPair(obfuscate: false);
        var keys = new NewVaultKeySource("correct horse");

        RunEncrypted(pair, keys);

        Assert.Equal(Outcome.Success, pair.LastRunOutcome);
        Assert.Contains("a.txt" + VaultFormat.FileSuffix, Files(_right));
        AssertNoPlainText(_right, "secret alpha", "secret beta");

        VaultDescriptor descriptor = VaultStore.TryLoad(_right, null)!;
        Assert.NotNull(descriptor);
        // A wrong password yields null, while both the recovery key and the right password unlock
        // the same descriptor.
        Assert.Null(Vault.TryUnlock(descriptor, "wrong password"));
        using Vault byRecovery = Vault.TryUnlockWithRecoveryKey(descriptor, keys.RecoveryKey!)!;
        Assert.NotNull(byRecovery);
        using Vault vault = Vault.TryUnlock(descriptor, "correct horse")!;
        Assert.NotNull(vault);

        // WithVault lets the archive decrypt while the tree is built and the restore runs.
        using var archive = ArchiveSource.For(_right).WithVault(vault);
        FileObject tree = PairArchiveReader.BuildTree(_right, PairArchiveReader.Latest, archive);
        string target = Path.Combine(_dir, "restored");
        Restore(tree, DateTime.Now, target, archive, _right);
        Assert.Equal("secret alpha", Read(target, "a.txt"));
        Assert.Equal("secret beta", Read(target, Path.Combine("sub", "b.txt")));
    }

    [Fact]
    public void Vault_pair_opens_its_vault_once_per_run_and_a_scheduled_run_uses_the_cached_key()
    {
        Write(_left, "a.txt", "secret alpha");
        var pair = EncryptedPair(obfuscate: false);
        var keys = new NewVaultKeySource("correct horse");
        RunEncrypted(pair, keys);
        // One open per run, even though the run writes files.
        Assert.Equal(1, keys.Calls);

        // The app caches the key once the password was given; the agent's runs open the vault from that cache.
        using (Vault vault = Vault.TryUnlock(VaultStore.TryLoad(_right, null)!, "correct horse")!)
            Assert.True(new VaultKeyCache(AppConfig.VaultKeyCacheDirectory).Store(pair.ID.ToString(), vault));
        Write(_left, "b.txt", "secret beta");
        // The second run gets no password source, only the cached key, and must still succeed.
        Run(pair, e => e.VaultKeySource = new CachedVaultKeySource(new VaultKeyCache(AppConfig.VaultKeyCacheDirectory)));

        Assert.Equal(Outcome.Success, pair.LastRunOutcome);
        Assert.Contains("b.txt" + VaultFormat.FileSuffix, Files(_right));
    }

    [Fact]
    public void Wrong_vault_password_stops_the_pair_before_anything_is_written()
    {
        Write(_left, "a.txt", "secret alpha");
        var pair = EncryptedPair(obfuscate: false);
        RunEncrypted(pair, new NewVaultKeySource("correct horse"));
        Write(_left, "b.txt", "secret beta");

        // A fresh cache folder holds no key from the first run, so the wrong-password source is
        // the one the engine has to use.
        var engine = new SyncEngine { VaultKeySource = new NewVaultKeySource("wrong"), VaultCache = new VaultKeyCache(Path.Combine(_dir, "keys2")) };
        engine.SetParameter(pair);
        // A vault that cannot be opened makes RunSync throw rather than return false.
        Assert.ThrowsAny<InvalidOperationException>(() => engine.RunSync());

        Assert.Equal(Outcome.Failed, pair.LastRunOutcome);
        // b.txt never reaches the destination, so the failure happened before anything was
        // written.
        Assert.DoesNotContain(Files(_right), f => f.StartsWith("b.txt"));
    }

    [Fact]
    public void A_vault_that_cannot_be_opened_when_a_previewed_run_is_applied_fails_the_pair()
    {
        Write(_left, "a.txt", "secret alpha");
        var pair = EncryptedPair(obfuscate: false);
        RunEncrypted(pair, new NewVaultKeySource("correct horse"));
        Write(_left, "b.txt", "secret beta");

        // The preview runs with the right password.
        var engine = new SyncEngine { IsPreview = true, VaultKeySource = new NewVaultKeySource("correct horse"), VaultCache = new VaultKeyCache(Path.Combine(_dir, "keys2")) };
        engine.SetParameter(pair);
        Assert.True(engine.RunSync());
        // Applying the previewed run opens the vault again, and this time the only source gives a
        // wrong password.
        engine.IsPreview = false;
        engine.VaultKeySource = new NewVaultKeySource("wrong");
        Assert.ThrowsAny<InvalidOperationException>(() => engine.RunSync());

        Assert.Equal(Outcome.Failed, pair.LastRunOutcome);
    }

    [Fact]
    public void Obfuscated_pair_hides_names_and_its_lost_index_is_repaired()
    {
        Write(_left, "a.txt", "secret alpha");
        Write(_left, Path.Combine("sub", "b.txt"), "secret beta");
        var pair = EncryptedPair(obfuscate: true);
        RunEncrypted(pair, new NewVaultKeySource("correct horse"));

        Assert.Equal(Outcome.Success, pair.LastRunOutcome);
        // No destination path shows a source file name or the sub folder.
        Assert.DoesNotContain(Files(_right), f => f.Contains("a.txt") || f.Contains("b.txt") || f.StartsWith("sub/"));
        AssertNoPlainText(_right, "secret alpha", "secret beta");
        Assert.True(ArchiveIndexStore.Exists(_right));

        using Vault vault = Vault.TryUnlock(VaultStore.TryLoad(_right, null)!, "correct horse")!;
        // Deleting the index and then repairing it with the vault must rebuild both entries from
        // the encrypted files alone.
        File.Delete(ArchiveIndexStore.PathIn(_right));
        var repaired = ObfuscatedArchive.Repair(_right, vault, pair.ID.ToString());
        Assert.Equal(2, repaired.Recovered);
        Assert.Equal(0, repaired.Unreadable);
        Assert.True(ArchiveIndexStore.Exists(_right));

        using var archive = ArchiveSource.For(_right).WithVault(vault);
        Assert.True(archive.IsObfuscated);
        FileObject tree = PairArchiveReader.BuildTree(_right, PairArchiveReader.Latest, archive);
        string target = Path.Combine(_dir, "restored");
        Restore(tree, DateTime.Now, target, archive, _right);
        Assert.Equal("secret alpha", Read(target, "a.txt"));
        Assert.Equal("secret beta", Read(target, Path.Combine("sub", "b.txt")));
    }

    // ---- Free space ----

    /// <summary>Runs only where a small tmpfs volume can be mounted (root on Linux): the engine reads a full destination from the copy's own failure.</summary>
    public sealed class SmallVolumeFactAttribute : FactAttribute
    {
        public SmallVolumeFactAttribute()
        {
            // Mounting tmpfs needs root on Linux; everywhere else the test is skipped.
            if (!OperatingSystem.IsLinux() || Environment.UserName != "root")
                Skip = "needs a small volume: root on Linux mounts a tmpfs";
        }
    }

    private static void Shell(string file, string args)
    {
        using var p = System.Diagnostics.Process.Start(file, args);
        // The command must finish and exit with 0, otherwise the test fails at this point.
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
    }

    [SmallVolumeFact]
    public void Destination_too_small_gives_destination_full_issues_and_the_run_goes_on()
    {
        string small = Path.Combine(_dir, "small");
        Directory.CreateDirectory(small);
        // A 256 KiB tmpfs cannot hold the 1 MiB big.bin but does hold small.txt.
        Shell("mount", $"-t tmpfs -o size=256k tmpfs {small}");
        try
        {
            Write(_left, "big.bin", new string('x', 1024 * 1024));
            Write(_left, "small.txt", "fits");
            var pair = new SyncPair("small volume", _left, small, Mode.Backup) { RecoveryAppCopy = SyncPair.RecoveryAppCopyEnum.None };

            var engine = Run(pair);

            Assert.Equal("fits", Read(small, "small.txt"));
            Assert.False(File.Exists(Path.Combine(small, "big.bin")));
            // Exactly one DestinationFull issue is expected, for big.bin, and it records more
            // required bytes than were free.
            var full = Assert.Single(engine.Issues.Items, i => i.Reason == LibEngine.Sync.RunIssueReason.DestinationFull);
            Assert.Equal("big.bin", full.RelativePath);
            Assert.True(full.RequiredBytes > full.FreeBytes);
            // The run goes on past the full destination but ends as CompletedWithErrors, and the
            // shortfall is kept on the pair.
            Assert.Equal(Outcome.CompletedWithErrors, pair.LastRunOutcome);
            Assert.Equal(LibEngine.Sync.RunIssueReason.DestinationFull, pair.LastRunErrorReason);
            Assert.True(pair.LastRunDestinationShortfall > 0);
            // The retention reserve is worked out from the used bytes, not the volume's size.
            var volume = new DriveInfo(small);
            using var archive = ArchiveSource.Local(small);
            // RetentionCapacity gives (used, free) for the volume, with used worked out as total
            // size minus free space.
            Assert.Equal((volume.TotalSize - volume.AvailableFreeSpace, volume.AvailableFreeSpace), SyncEngine.RetentionCapacity(archive));
        }
        finally
        {
            Shell("umount", small);
        }
    }

    [Fact]
    public void Destination_short_of_its_reserve_gets_old_versions_removed_after_the_run()
    {
        DateTime old = DateTime.Now.AddDays(-5);
        Write(_left, "a.txt", "current");
        Write(_right, PairArchiveReader.MakeArtifactName("a.txt", old), "oldest");
        Write(_right, PairArchiveReader.MakeArtifactName("a.txt", old.AddDays(1)), "older");
        var pair = Pair(Mode.Echo);
        // With 33 GiB used the reserve is 1 GiB, and free is set to 1 GiB minus 3, so the deficit
        // is 3 bytes.
        const long used = 33L << 30; // a reserve of 1 GiB

        // The override stands in for the volume query, so no real disk needs to be that full.
        var engine = Run(pair, e => e.RetentionCapacityOverride = _ => (used, (1L << 30) - 3));

        var notice = Assert.Single(engine.RunResult.SpaceReclaims);
        Assert.Equal(3, notice.DeficitBytes);
        // Removing the oldest version (6 bytes) covers the 3-byte deficit, so the newer version
        // stays.
        Assert.Equal(1, notice.Deleted);
        Assert.False(notice.Skipped);
        Assert.DoesNotContain(PairArchiveReader.MakeArtifactName("a.txt", old), Files(_right));
        Assert.Contains(PairArchiveReader.MakeArtifactName("a.txt", old.AddDays(1)), Files(_right));
        Assert.Equal(Outcome.Success, pair.LastRunOutcome);
    }

    // ---- Recovery kit ----

    [Fact]
    public void Backup_run_places_the_recovery_launch_config_and_readme_at_the_destination()
    {
        Write(_left, "a.txt", "alpha");
        var pair = Pair(Mode.Backup);

        Run(pair);

        // A plain Backup run writes a launch config that names the pair and is not marked
        // encrypted, together with the readme.
        RecoveryLaunchConfig? config = RecoveryLaunchConfig.TryLoad(_right);
        Assert.NotNull(config);
        Assert.Equal(pair.Name, config!.PairName);
        Assert.False(config.Encrypted);
        Assert.True(File.Exists(Path.Combine(_right, RecoveryDeployment.ReadmeFileName)));
    }

    [Fact]
    public void Recovery_kit_of_an_encrypted_backup_names_its_vault()
    {
        // The vault is created only to get a descriptor and is disposed straight away.
        Vault.Create("pair", "pw", out VaultDescriptor descriptor, out _,
            kdf: new KdfParameters { MemoryKiB = 8192, Iterations = 1, Parallelism = 1, Salt = Convert.ToBase64String(new byte[16]) }).Dispose();

        RecoveryDeployment.Deploy(_right, null!, descriptor, "secret pair", SyncPair.RecoveryAppCopyEnum.None, obfuscatedNames: true);

        RecoveryLaunchConfig config = RecoveryLaunchConfig.TryLoad(_right)!;
        Assert.True(config.Encrypted);
        Assert.True(config.ObfuscatedNames);
        Assert.Equal(descriptor.ShortId, config.VaultId);
        // The readme names the vault and the index file the archive really keeps.
        string readme = File.ReadAllText(Path.Combine(_right, RecoveryDeployment.ReadmeFileName));
        Assert.Contains(descriptor.ShortId, readme);
        Assert.Contains(ArchiveIndexStore.FileName, readme);
    }

    [Fact]
    public void Backup_job_scan_covers_a_subfolder_again_once_the_job_that_held_it_is_disabled()
    {
        Write(_left, "a.txt", "alpha");
        Write(_left, Path.Combine("sub", "b.txt"), "beta");
        var job = new BackupJob(_left);
        var inner = new BackupJob(Path.Combine(_left, "sub"));
        // The jobs go into the global settings, which the redirect made fresh for this test, so
        // the outer scan sees the inner job.
        LibEngine.Configuration.AppConfig.Settings.BackupJobs.AddRange(new[] { job, inner });
        job.ScanForChangedItems();
        // While the inner job is enabled it holds sub, so the outer scan counts only a.txt.
        Assert.Equal(1, job.ChangedFilesCount);

        inner.Enabled = false;
        job.ScanForChangedItems();
        // Once the inner job is disabled, sub/b.txt is counted by the outer job again.
        Assert.Equal(2, job.ChangedFilesCount);
    }

    [Fact]
    public void Restore_from_a_backup_set_list_puts_the_backed_up_files_at_the_chosen_target()
    {
        // A backup job's run as the engine records it: the job's scan, each file copied under the location by its
        // source path, the set file written by BackupSetList.Write into the location's set folder.
        Write(_left, "a.txt", "alpha");
        Write(_left, Path.Combine("sub", "b.txt"), "beta");
        // The backup location is the right folder.
        LibEngine.Configuration.AppConfig.Settings.Target.Path = _right;
        var job = new BackupJob(_left);
        job.ScanForChangedItems();
        // Maps a full source path under root with colons removed; for example, "C:\x\a.txt"
        // becomes root combined with "C\x\a.txt".
        string Under(string root, string path) => Shared.Lib.Base.FileEx.FileOps.PathCombine(root, path.Replace(":", ""));
        // Copies each scanned file to its mapped place, folder by folder, and marks it Success as
        // an engine run would.
        void Copy(FileObject folder)
        {
            foreach (FileObject item in folder.Children)
            {
                if (item.IsFolder) { Copy(item); continue; }
                Directory.CreateDirectory(Path.GetDirectoryName(Under(_right, item.FullPath))!);
                File.Copy(item.FullPath, Under(_right, item.FullPath));
                item.Result = FileObject.CopyResult.Success;
            }
        }
        Copy(job.ChangedItems!.Root);
        var backupSet = new BackupSet(job.ID, _right, _right) { BackupJob = job, CreationTime = DateTime.Now };
        backupSet.BackupFolderList.Add(job.ChangedItems);
        // The set file goes into the location's app-data subfolder, where GetBackupSet reads it
        // back.
        string setFolder = Directory.CreateDirectory(Path.Combine(_right, LibEngine.DataStructures.FilesAndFolders.BackupSetSubfolderForAppData)).FullName;
        new BackupSetList { backupSet }.Write(setFolder);

        // As the restore wizard does: read the sets at the chosen location, restore the picked one to the target.
        LibEngine.Configuration.AppConfig.AllBackupSetsList.Reset();
        var found = new BackupSetList();
        found.GetBackupSet(_right, null);
        var engine = new RestoreEngine();
        engine.InitRestore(new BackupSetList { Assert.Single(found) });
        string target = Path.Combine(_dir, "restored");
        engine.SetTargetPath(target);
        Assert.True(engine.RunSync());

        Assert.False(engine.Issues.HasAny);
        // Files come back under the target at the mapped form of their original full path.
        Assert.Equal("alpha", Read(Under(target, _left), "a.txt"));
        Assert.Equal("beta", Read(Under(target, _left), Path.Combine("sub", "b.txt")));
    }
}
