/*
 * Configures the shared registration wizard for this app. It builds a RegWizardInfo from the given
 * license, with buy-now and home-page callbacks that open product URIs in the browser. A refresh
 * callback forwards to the caller's main-window update delegate, and overdue trials are allowed.
 */
using MelsaRa.License.ClientLib;
using MelsaRa.License.ClientLib.Logic;
using MelsaRa.License.RegWizardLib.Logic;
using MelsaRa.Shared.Lib.Base.Config;
using MelsaRa.Shared.Lib.Base.Online;
namespace MelsaRa.AutoBackup.WinApp.Licensing
{
    internal class RegWizardWrapper
        : RegWizard
    {
        /// <param name="updateLicenseInMainWindow">
        /// Delegate to update License info in MainWindow.
        /// </param>
        public RegWizardWrapper(Func<bool>? updateLicenseInMainWindow, ClientLicense license)
            : base(new RegWizardInfo(license)
            {
                BuyNowCallback = OpenBuyNow,
                OpenHomePageCallback = OpenHomePage,
                ProductIcon = "pack://application:,,,/Resources/appicon.ico",
                ProductName = "Northwind AutoBackup",
                ProductVersion = Product.VersionWithoutRevision,
                AllowOverdueTrial = true,
            },
                refreshCallback: () => updateLicenseInMainWindow?.Invoke())
        {
        }

        static void OpenBuyNow()
        {
            Browser.OpenURI(ProductURI.BuyNowURI);
        }

        static void OpenHomePage()
        {
            Browser.OpenURI(ProductURI.HomeURI);
        }
    }
}
