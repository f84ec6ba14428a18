// Stand-in for the registration wizard's settings (MelsaRa.License.ClientLib.Logic.RegWizardInfo),
// which can't be had.
namespace MelsaRa.License.ClientLib.Logic;

public class RegWizardInfo
{
    public RegWizardInfo(ClientLicense license)
    {
        License = license;
    }

    public ClientLicense License { get; }

    public Action? BuyNowCallback { get; set; }

    public Action? OpenHomePageCallback { get; set; }

    /// <summary>Pack URI of the product icon.</summary>
    public string ProductIcon { get; set; } = "";

    public string ProductName { get; set; } = "";

    public string ProductVersion { get; set; } = "";

    public bool AllowOverdueTrial { get; set; }
}
