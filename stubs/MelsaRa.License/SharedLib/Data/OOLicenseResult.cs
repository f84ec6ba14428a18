// Stand-in for the licence library's licence check result (MelsaRa.License.SharedLib.Data.OOLicenseResult),
// which can't be had.
namespace MelsaRa.License.SharedLib.Data;

public class OOLicenseResult
{
    public enum LicenseValidityEnum
    {
        Valid,
        Trial,
        TrialExpired,
        Expired,
        Invalid,
        NotLicensed,
    }

    public LicenseValidityEnum Validity { get; set; } = LicenseValidityEnum.NotLicensed;

    public string Message { get; set; } = "";
}
