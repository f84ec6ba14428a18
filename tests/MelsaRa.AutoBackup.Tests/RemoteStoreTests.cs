/*
 * Integration tests that back up to and restore from remote destinations: an S3-compatible host
 * and a WebDAV host, both run as child processes on loopback. RemoteHostsFixture starts both hosts
 * once per test class through xUnit's IClassFixture, waits until each accepts TCP connections,
 * creates buckets on request, and kills the processes on Dispose. Each test redirects the engine's
 * configuration to a temp folder, adds destinations to AppConfig.Settings and writes their
 * credentials to WindowsCredentialStore. It then runs SyncEngine pairs and restores through
 * PairArchiveReader, or calls DestinationEndpointResolver and the stores it yields directly.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Amazon.Runtime;
using Amazon.S3;
using MelsaRa.AutoBackup.LibEngine;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.Shared.Lib.Base.Storage;

namespace MelsaRa.AutoBackup.Tests;

/// <summary>The two test hosts, each started once on a free port of 127.0.0.1 and killed at the end.</summary>
public sealed class RemoteHostsFixture : IDisposable
{
    /// <summary>
    /// Fixed test credentials. The WebDAV host is started with the user pair, and the S3 pair signs
    /// every request to the S3 host.
    /// </summary>
    public const string S3Key = "testkey";
    public const string S3Secret = "testsecret";
    public const string DavUser = "davuser";
    public const string DavPassword = "davpass";

    private readonly Process _moto;
    private readonly Process _dav;

    public int S3Port { get; }
    public int DavPort { get; }
    public string DavFolder { get; } = Path.Combine(Path.GetTempPath(), "davhost-" + Guid.NewGuid().ToString("N"));

    public RemoteHostsFixture()
    {
        S3Port = FreePort();
        _moto = Start("moto_server", $"-H 127.0.0.1 -p {S3Port}");
        WaitUntilAnswering(S3Port);

        Directory.CreateDirectory(DavFolder);
        DavPort = FreePort();
        // The WebDAV host script is found by walking up from the test output folder to the
        // repository root.
        var script = Path.Combine(RepositoryRoot(), "tests", "hosts", "webdav.js");
        // Arguments are port, served folder, user and password; the paths are quoted in case they
        // contain spaces.
        _dav = Start("node", $"\"{script}\" {DavPort} \"{DavFolder}\" {DavUser} {DavPassword}");
        WaitUntilAnswering(DavPort);
    }

    /// <summary>A fresh bucket on the S3 host.</summary>
    public string NewBucket()
    {
        // "b" plus 12 hex characters gives a 13-character, lower-case name starting with a letter,
        // which is a valid bucket name.
        var name = "b" + Guid.NewGuid().ToString("N")[..12];
        using var client = new AmazonS3Client(new BasicAWSCredentials(S3Key, S3Secret),
            new AmazonS3Config { ServiceURL = $"http://127.0.0.1:{S3Port}", ForcePathStyle = true, AuthenticationRegion = "us-east-1" });
        client.PutBucketAsync(name).GetAwaiter().GetResult();
        return name;
    }

    public void Dispose()
    {
        foreach (var process in new[] { _dav, _moto })
        {
            // InvalidOperationException from Kill is ignored, so one host failing to stop does not
            // prevent the other's cleanup or disposal.
            try { process.Kill(entireProcessTree: true); process.WaitForExit(5000); } catch (InvalidOperationException) { }
            process.Dispose();
        }
        try { Directory.Delete(DavFolder, true); } catch (IOException) { }
    }

    /// <summary>
    /// Output and error are redirected, so the hosts' logging stays out of the test runner's
    /// console.
    /// </summary>
    private static Process Start(string file, string arguments)
        => Process.Start(new ProcessStartInfo(file, arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        }) ?? throw new InvalidOperationException("Cannot start " + file);

    private static int FreePort()
    {
        // Port 0 lets the operating system pick a free port. The listener is stopped at once so
        // the host can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static void WaitUntilAnswering(int port)
    {
        // The host is tried every 200 ms for up to 30 seconds; the first successful connect ends
        // the wait.
        var until = DateTime.UtcNow.AddSeconds(30);
        while (DateTime.UtcNow < until)
        {
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, port);
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(200);
            }
        }
        throw new TimeoutException($"The test host on port {port} did not answer.");
    }

    private static string RepositoryRoot()
    {
        // Walks up through parent folders until one holds tests/hosts/webdav.js, and throws once
        // the file-system root is passed.
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "tests", "hosts", "webdav.js")))
                return dir.FullName;
        throw new DirectoryNotFoundException("tests/hosts/webdav.js not found above " + AppContext.BaseDirectory);
    }
}

public sealed class RemoteStoreTests : IClassFixture<RemoteHostsFixture>, IDisposable
{
    private readonly RemoteHostsFixture _hosts;
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "remotetests-" + Guid.NewGuid().ToString("N"));
    // The engine saves the configuration at the end of a run: it goes to a temp folder.
    private readonly AppConfigRedirect _config = AppConfigRedirect.Apply();

    public RemoteStoreTests(RemoteHostsFixture hosts)
    {
        _hosts = hosts;
        Directory.CreateDirectory(_dir);
        // The run log's texts come from the program's resources, which only the program sets up.
        AppConfig.Settings.AppLogEnabled = false;
    }

    public void Dispose()
    {
        // The configuration folder is deleted, while the redirect keeps pointing at it.
        _config.Dispose();
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }

    private string S3Address(string bucket) => $"s3://127.0.0.1:{_hosts.S3Port}/{bucket}";

    private string DavAddress => $"http://127.0.0.1:{_hosts.DavPort}/backups";

    /// <summary>A configured S3 destination with its credentials stored as the destination dialog stores them.</summary>
    private string AddS3Destination(string bucket, string prefix = "")
    {
        string address = S3Address(bucket);
        // UseSsl is off because both test hosts speak plain HTTP.
        AppConfig.Settings.BackupDestinations.Add(new BackupDestinationEntry { Name = "S3", Path = address, Type = "S3", UseSsl = false, Prefix = prefix });
        // S3 credentials are stored under the destination's full address.
        WindowsCredentialStore.Write(address, RemoteHostsFixture.S3Key, RemoteHostsFixture.S3Secret);
        return address;
    }

    private string AddDavDestination()
    {
        // The WebDAV host serves DavFolder, so creating backups on disk makes the destination's
        // collection exist.
        Directory.CreateDirectory(Path.Combine(_hosts.DavFolder, "backups"));
        AppConfig.Settings.BackupDestinations.Add(new BackupDestinationEntry { Name = "WebDAV", Path = DavAddress, Type = "WebDav", UseSsl = false });
        // WebDAV credentials are stored under the webdav scheme, host and port, not under the http
        // address used as the destination path.
        WindowsCredentialStore.Write("webdav://127.0.0.1:" + _hosts.DavPort, RemoteHostsFixture.DavUser, RemoteHostsFixture.DavPassword);
        return DavAddress;
    }

    private string MakeSource()
    {
        var source = Path.Combine(_dir, "source");
        Directory.CreateDirectory(source);
        File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
        File.WriteAllText(Path.Combine(source, "b.txt"), "bravo");
        return source;
    }

    /// <summary>A backup pair to the remote root through SyncEngine, then its files restored from it as the restore step does.</summary>
    private void BackUpAndRestore(string remoteRoot)
    {
        var source = MakeSource();
        var pair = new SyncPair("remote pair", source, remoteRoot);
        // IsPreview false makes the run write files; RunSync returns true on success.
        var engine = new SyncEngine { IsPreview = false };
        engine.SetParameter(pair);
        Assert.True(engine.RunSync());

        using (var store = DestinationStorage.TryOpen(remoteRoot))
        {
            Assert.NotNull(store);
            // Only files are kept, by their path relative to the pair's remote root.
            var files = store!.Enumerate("", recursive: true).Where(e => !e.IsDirectory).Select(e => e.RelativePath).ToList();
            Assert.Contains("a.txt", files);
            Assert.Contains("b.txt", files);
        }
        Assert.Equal("bravo", Restore(remoteRoot));

        // A changed file goes over again on the next run.
        File.WriteAllText(Path.Combine(source, "b.txt"), "bravo, second version");
        // A fresh engine is used for the second run of the same pair.
        engine = new SyncEngine { IsPreview = false };
        engine.SetParameter(pair);
        Assert.True(engine.RunSync());
        Assert.Equal("bravo, second version", Restore(remoteRoot));
    }

    /// <summary>The pair archive's latest files restored to a fresh folder; b.txt's content is returned.</summary>
    private string Restore(string remoteRoot, Vault? vault = null)
    {
        // WithVault with null reads a plain archive; the encrypted test passes its unlocked vault.
        using var archive = ArchiveSource.For(remoteRoot).WithVault(vault);
        Assert.True(archive.IsRemote);
        FileObject tree = PairArchiveReader.BuildTree(remoteRoot, PairArchiveReader.Latest, archive);
        var target = Path.Combine(_dir, "restored-" + Guid.NewGuid().ToString("N"));
        // Restores the latest tree as of now into a fresh folder through the restore helper, and
        // expects no issues.
        Assert.False(ArchiveVaultRestoreTests.Restore(tree, DateTime.Now, target, archive, remoteRoot).Issues.HasAny);
        Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, "a.txt")));
        return File.ReadAllText(Path.Combine(target, "b.txt"));
    }

    [Fact]
    public void S3_BackupPairRunsToBucketAndRestores()
    {
        // The destination has the prefix pc1, and the pair's remote root is the daily folder below
        // it.
        var address = AddS3Destination(_hosts.NewBucket(), prefix: "pc1");
        BackUpAndRestore(address + "/daily");
    }

    [Fact]
    public void S3_EncryptedBackupIsFoundThroughItsStoreAndRestoresPlain()
    {
        var remoteRoot = AddS3Destination(_hosts.NewBucket()) + "/vault";
        var pair = new SyncPair("remote vault", MakeSource(), remoteRoot) { EncryptDestination = true };
        // The vault password is "pw"; keys are cached in a folder under this test's temp
        // directory.
        var engine = new SyncEngine { VaultKeySource = new ArchiveVaultRestoreTests.NewVaultKeySource("pw"), VaultCache = new VaultKeyCache(Path.Combine(_dir, "keys")) };
        engine.SetParameter(pair);
        Assert.True(engine.RunSync());

        // The restore and search pages read the vault through the destination's store; the local disk holds none.
        Assert.Null(VaultStore.TryLoad(remoteRoot, null));
        VaultDescriptor? descriptor;
        using (var archive = ArchiveSource.For(remoteRoot))
            descriptor = archive.TryLoadVaultDescriptor();
        using Vault vault = Vault.TryUnlock(descriptor!, "pw")!;
        Assert.Equal("bravo", Restore(remoteRoot, vault));
    }

    [Fact]
    public void WebDav_BackupPairRunsToServerAndRestores()
    {
        var address = AddDavDestination();
        BackUpAndRestore(address + "/daily");
        // The files land below the server's folder, in the pair's collection.
        Assert.True(File.Exists(Path.Combine(_hosts.DavFolder, "backups", "daily", "b.txt")));
    }

    [Fact]
    public void Resolver_StoredCredentialsGiveWorkingStores()
    {
        var bucket = _hosts.NewBucket();
        AddS3Destination(bucket, prefix: "root");
        AddDavDestination();

        // Backslashes in the pair part are accepted. The prefix joins the destination's root and
        // set\one with forward slashes, giving root/set/one.
        var s3 = DestinationEndpointResolver.Resolve(S3Address(bucket) + @"\set\one");
        Assert.NotNull(s3);
        Assert.Equal(("s3", bucket, "root/set/one", RemoteHostsFixture.S3Key, false), (s3.Kind, s3.BucketName, s3.Prefix, s3.UserName, s3.UseSsl));
        using (var store = FileStoreFactory.Create(s3))
        {
            store.EnsureAvailable();
            // Written with a backslash path and found with a forward-slash one, so the store
            // treats both separators alike; the folder x exists implicitly.
            store.WriteBytes(@"x\y.bin", [1, 2, 3]);
            Assert.True(store.FileExists("x/y.bin"));
            Assert.True(store.DirectoryExists("x"));
            store.Move(@"x\y.bin", @"z\y.bin");
            Assert.False(store.FileExists(@"x\y.bin"));
            using var read = store.OpenRead(@"z\y.bin");
            Assert.Equal(3, read.Length);
            // A non-recursive delete of a folder that still holds a file throws IOException.
            Assert.Throws<IOException>(() => store.DeleteDirectory("z", recursive: false));
            store.DeleteDirectory("z", recursive: true);
            Assert.Empty(store.Enumerate("", recursive: true));
        }

        // The WebDAV pair's collection is created while resolving, below the destination's address.
        var dav = DestinationEndpointResolver.Resolve(DavAddress + "/new set");
        Assert.NotNull(dav);
        // The space in the pair name is percent-encoded in the WebDAV prefix.
        Assert.Equal(("webdav", "new%20set", RemoteHostsFixture.DavUser), (dav.Kind, dav.Prefix, dav.UserName));
        Assert.True(Directory.Exists(Path.Combine(_hosts.DavFolder, "backups", "new set")));
        using (var store = FileStoreFactory.Create(dav))
        {
            store.EnsureAvailable();
            var file = Path.Combine(_dir, "big.bin");
            File.WriteAllBytes(file, new byte[300_000]);
            long reported = 0;
            // The last progress report covers all 300,000 bytes; returning true lets the upload go
            // on.
            store.WriteFile(file, @"deep\er\big.bin", overwrite: true, (done, total) => { reported = done; return true; });
            Assert.Equal(300_000, reported);
            // Without overwrite, an existing target is refused with IOException.
            Assert.Throws<IOException>(() => store.WriteFile(file, @"deep\er\big.bin", overwrite: false));
            // A stop from the progress callback ends the upload as a local copy's does.
            Assert.Throws<MelsaRa.Shared.Lib.Base.Support.UserCanceledException>(
                () => store.WriteFile(file, "stopped.bin", overwrite: true, (_, _) => false));
            // GetEntry sees the uploaded file as a file with its full length.
            var entry = store.GetEntry(@"deep\er\big.bin");
            Assert.Equal((false, 300_000L), (entry!.IsDirectory, entry.Length));
            // Enumeration lists the intermediate folders too, with backslash paths. stopped.bin is
            // filtered out so the assertion does not depend on what the stopped upload left.
            Assert.Equal(new[] { "deep", @"deep\er", @"deep\er\big.bin" },
                store.Enumerate("", recursive: true).Where(e => e.RelativePath != "stopped.bin").Select(e => e.RelativePath).OrderBy(p => p));
            store.DeleteFile(@"deep\er\big.bin");
            Assert.Null(store.GetEntry(@"deep\er\big.bin"));
        }
    }

    [Fact]
    public void Resolver_RefusesBadAddressesAndMissingCredentials()
    {
        // No bucket in the address.
        AppConfig.Settings.BackupDestinations.Add(new BackupDestinationEntry { Name = "no bucket", Path = "s3://nobucket.example", Type = "S3" });
        // An S3 address without a bucket segment resolves to null.
        Assert.Null(DestinationEndpointResolver.Resolve("s3://nobucket.example/set"));

        // A bucket but no stored credentials.
        AppConfig.Settings.BackupDestinations.Add(new BackupDestinationEntry { Name = "no key", Path = S3Address("nokeys"), Type = "S3" });
        // A bucket with no stored credentials also resolves to null.
        Assert.Null(DestinationEndpointResolver.Resolve(S3Address("nokeys") + "/set"));

        // A path that climbs out of its destination.
        var bucket = _hosts.NewBucket();
        AddS3Destination(bucket);
        Assert.NotNull(DestinationEndpointResolver.Resolve(S3Address(bucket) + "/set"));
        // A path climbing above the destination with .. is refused, by the resolver and by TryOpen
        // with backslashes alike.
        Assert.Null(DestinationEndpointResolver.Resolve(S3Address(bucket) + "/set/../../other"));
        Assert.Null(DestinationStorage.TryOpen(S3Address(bucket) + @"\..\other"));

        // Credentials stored but wrong: the store refuses when it is opened.
        var dav = AddDavDestination();
        // The wrong password replaces the stored one. Opening still succeeds, and the refusal only
        // comes when EnsureAvailable contacts the server.
        WindowsCredentialStore.Write("webdav://127.0.0.1:" + _hosts.DavPort, RemoteHostsFixture.DavUser, "wrong");
        using var store = DestinationStorage.TryOpen(dav);
        Assert.NotNull(store);
        Assert.Throws<IOException>(() => store!.EnsureAvailable());
    }
}
