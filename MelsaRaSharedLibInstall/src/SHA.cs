using System.Security.Cryptography;

namespace MelsaRa.Shared.Lib.Install;

/// <summary>File hashing for package verification.</summary>
public static class SHA
{
    /// <summary>The file's SHA-256 as lowercase hex.</summary>
    public static string ComputeFileSha256Hash(string path)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        return Convert.ToHexStringLower(SHA256.HashData(stream));
    }
}
