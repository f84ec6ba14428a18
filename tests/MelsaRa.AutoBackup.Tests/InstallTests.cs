/*
 * Tests for ToolManifest parsing and for package verification by ToolManifestClient. Manifest
 * builds the JSON of a manifest with schema 1, a version, a packaging style, a changelog link and
 * a package array. By default it has one x64 package named tool.exe, so each test changes only the
 * field it probes. Parse returns a manifest or throws ToolManifestException, whose Error names the
 * rule that failed. VerifyPackage throws ToolPackageVerificationException naming the first failed
 * check, and IsPackageValid gives the same verdict as a boolean.
 */
using System.Security.Cryptography;
using System.Text;
using MelsaRa.Shared.Lib.Install;

namespace MelsaRa.AutoBackup.Tests;

public sealed class InstallTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "installtests-" + Guid.NewGuid().ToString("N"));

    public InstallTests() => Directory.CreateDirectory(_dir);

    public void Dispose()
    {
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }

    /// <summary>
    /// The default hash is 64 hex characters in upper case; Parse_ValidManifest shows it stored in
    /// lower case.
    /// </summary>
    private static string Manifest(string version = "1.2.3.4", string style = "portable", string packages = null) =>
        "{\"schema\":1,\"version\":\"" + version + "\",\"style\":\"" + style + "\",\"changelog\":\"https://www.vendor.example/log\",\"packages\":"
        + (packages ?? "[{\"arch\":\"x64\",\"file\":\"tool.exe\",\"size\":10,\"sha256\":\"" + new string('A', 64) + "\"}]") + "}";

    [Fact]
    public void Parse_ValidManifest()
    {
        var manifest = ToolManifest.Parse(Manifest());

        Assert.Equal(new Version(1, 2, 3, 4), manifest.Version);
        Assert.Equal(ToolPackagingStyle.Portable, manifest.Style);
        var package = Assert.Single(manifest.Packages);
        Assert.Equal(ToolArchitecture.X64, package.Architecture);
        Assert.Equal("tool.exe", package.FileName);
        Assert.Equal(10, package.Size);
        // The hash is kept in lower case.
        Assert.Equal(new string('a', 64), package.Sha256);
        // IsNewerThan is strict: an equal version does not count as newer.
        Assert.True(manifest.IsNewerThan(new Version(1, 2, 3, 3)));
        Assert.False(manifest.IsNewerThan(new Version(1, 2, 3, 4)));
    }

    /// <summary>
    /// Each row breaks one rule. The rules broken are a three-part version, an unknown style, an
    /// empty package list, a file name that climbs to the parent folder, and two packages whose
    /// arch differs only in case, which counts as a duplicate. The last three rows use msi, so that
    /// style passes the style check.
    /// </summary>
    [Theory]
    [InlineData("1.2.3", "portable", null, ToolManifestError.InvalidVersion)]
    [InlineData("1.2.3.4", "1", null, ToolManifestError.UnsupportedStyle)]
    [InlineData("1.2.3.4", "msi", "[]", ToolManifestError.NoPackages)]
    [InlineData("1.2.3.4", "msi", "[{\"arch\":\"x64\",\"file\":\"../evil.exe\",\"size\":1,\"sha256\":\"" + "0000000000000000000000000000000000000000000000000000000000000000" + "\"}]", ToolManifestError.InvalidPackage)]
    [InlineData("1.2.3.4", "msi", "[{\"arch\":\"x64\",\"file\":\"a.msi\",\"size\":1,\"sha256\":\"" + "0000000000000000000000000000000000000000000000000000000000000000" + "\"},{\"arch\":\"X64\",\"file\":\"b.msi\",\"size\":1,\"sha256\":\"" + "0000000000000000000000000000000000000000000000000000000000000000" + "\"}]", ToolManifestError.DuplicateArchitecture)]
    public void Parse_RejectsBadManifest(string version, string style, string packages, ToolManifestError expected)
    {
        var ex = Assert.Throws<ToolManifestException>(() => ToolManifest.Parse(Manifest(version, style, packages)));
        Assert.Equal(expected, ex.Error);
    }

    [Fact]
    public void Parse_RejectsBrokenJsonWithInnerException()
    {
        // Truncated JSON is reported as InvalidJson, with the parser's exception kept as
        // InnerException.
        var ex = Assert.Throws<ToolManifestException>(() => ToolManifest.Parse("{\"schema\":1,"));
        Assert.Equal(ToolManifestError.InvalidJson, ex.Error);
        Assert.NotNull(ex.InnerException);
    }

    [Fact]
    public void VerifyPackage_ChecksSizeHashAndSignatureInTurn()
    {
        var content = Encoding.ASCII.GetBytes("not a signed tool");
        var file = Path.Combine(_dir, "tool.exe");
        File.WriteAllBytes(file, content);
        // The file's real hash, so later cases can pass the hash check and fail on a different
        // check.
        var sha = Convert.ToHexString(SHA256.HashData(content));

        // Asserts that the exception carries the checked path and that IsPackageValid agrees, then
        // returns which check failed.
        ToolPackageVerificationFailure FailureFor(string packageJson, string path)
        {
            var manifest = ToolManifest.Parse(Manifest(packages: packageJson));
            var ex = Assert.Throws<ToolPackageVerificationException>(() => ToolManifestClient.VerifyPackage(path, manifest, manifest.Packages[0]));
            Assert.Equal(path, ex.FilePath);
            Assert.False(ToolManifestClient.IsPackageValid(path, manifest, manifest.Packages[0]));
            return ex.Failure;
        }
        string Package(long size, string hash) =>
            "[{\"arch\":\"x64\",\"file\":\"tool.exe\",\"size\":" + size + ",\"sha256\":\"" + hash + "\"}]";

        // A missing file is reported as Missing even when size and hash in the manifest are
        // correct.
        Assert.Equal(ToolPackageVerificationFailure.Missing, FailureFor(Package(content.Length, sha), Path.Combine(_dir, "absent.exe")));
        // One byte too large fails on Size, though the hash is right.
        Assert.Equal(ToolPackageVerificationFailure.Size, FailureFor(Package(content.Length + 1, sha), file));
        // Right size, wrong hash: the failure is Sha256.
        Assert.Equal(ToolPackageVerificationFailure.Sha256, FailureFor(Package(content.Length, new string('0', 64)), file));
        // Size and hash match (upper-case hex in the manifest), but an unsigned file is never ours.
        Assert.Equal(ToolPackageVerificationFailure.Signature, FailureFor(Package(content.Length, sha), file));
    }
}
