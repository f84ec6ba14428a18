// Stand-in for the licence client (MelsaRa.License.ClientLib.ClientLicense), which can't be had.
// There is no licence server here, so it always refuses: no licence is valid, no key is accepted,
// no trial is granted. It contacts nothing and never throws.
using MelsaRa.License.SharedLib.Data;

namespace MelsaRa.License.ClientLib;

public abstract class ClientLicense
{
    private const string UnavailableMessage = "Licensing not available";

    protected ClientLicense(Guid productId, bool allowEditions, bool levelWithoutProduct)
    {
        ProductId = productId;
        AllowEditions = allowEditions;
        LevelWithoutProduct = levelWithoutProduct;
    }

    protected Guid ProductId { get; }

    protected bool AllowEditions { get; }

    protected bool LevelWithoutProduct { get; }

    /// <summary>Stores the encrypted licence text where the program keeps it.</summary>
    protected abstract void SaveEncryptedLicense(string license);

    /// <summary>Reads the encrypted licence text from where the program keeps it.</summary>
    protected abstract string LoadEncryptedLicense();

    public void RevokeLicense()
        => SaveEncryptedLicense("");

    public OOLicenseResult.LicenseValidityEnum GetLicenseValidity()
        => OOLicenseResult.LicenseValidityEnum.NotLicensed;

    public DateTime? GetLicenseEndTimeUtc()
        => null;

    public string GetSerialNoWithDashes()
        => "";

    public OOUpdateInformationV2? GetUpdateInformationV2()
        => null;

    public void ValidateLicense()
    {
    }

    public OOLicenseResult GetLicenseResult()
        => Refused();

    public OOLicenseResult CheckLicenseEntered(string license)
        => Refused();

    /// <summary>No key is accepted, so nothing is registered or stored.</summary>
    public void RegisterLicenseEntered(string license, string? email)
    {
    }

    private static OOLicenseResult Refused()
        => new() { Validity = OOLicenseResult.LicenseValidityEnum.NotLicensed, Message = UnavailableMessage };
}
