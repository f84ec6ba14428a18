// Stand-in for the licence client's crypto settings (MelsaRa.License.ClientLib.Crypto.CryptoClient),
// which can't be had. It only holds the public key; nothing is verified with it.
namespace MelsaRa.License.ClientLib.Crypto;

public static class CryptoClient
{
    /// <summary>Public RSA key in XML form.</summary>
    public static string PK { get; set; } = "";
}
