/*
 * Wraps a ClientLicense subclass that stores its encrypted license text in AppConfig.License.Data,
 * and exposes that license's queries to the rest of the app. Every public member forwards to the
 * single private license instance. The constructor body sets CryptoClient.PK from PK, and by
 * language rules it runs after the _license field initializer has already created the license
 * object.
 */
using MelsaRa.License.ClientLib;
using MelsaRa.License.ClientLib.Crypto;
using MelsaRa.License.SharedLib;
using MelsaRa.License.SharedLib.Data;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.Shared.Lib.Base.Logging;

using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace MelsaRa.AutoBackup.WinApp.Licensing
{
    /// <summary>
    /// Wrapper for <see cref="License.ClientLib.ClientLicense"/>.
    /// </summary>
    public class LicenseWrapper
    {
        /// <summary>
        /// An RSA key in the XML RSAKeyValue form, holding only a modulus and an exponent.
        /// </summary>
        public const string PK = @"<RSAKeyValue><Modulus>uA9+MGzwIEOb4QNb4yjBu51ls7Tlm+idZr2c1C/IyYu4QYKB030Tw/t9+Z7pSy5aadlQc+h+N5QjWUJJ32Qa6hx+N1Kl20a3d41AqISYJFkqa27xaCaEBMnT25/q/vJl28lc1i1h8o7HiRjCn5xrzARc7dw6wWnPMIW5nxVeXTPGL5m0VPZ3sh0aMBxhF9zgbXt83bsLNPUWaYNDGOvOq5LedgTy2tw01dw9gkLTr55eOrHr/rz75MJ6J+MyYbwJF4eV1zksWDsA3kQK+L7aUrPEv/XehJPxjVKo+F9Yt7JnMUxdeC9QFxuQ8PaRiwkAk9BUDqvxN78K0mqDFOnVxxjZAP4OgzRVmV6xS5f1QoEyE2mWVHwuTaCZIi54Du/ZwziA4BAo4lEa25HwXOg5cEFRGLQ/4SHZvFTP0Z7v+YHsAA7cK5XnXw2k7OtMaAdh0uxBwCZ8Y4rY6XlRRJM+0vldgvllNq9jYhVR2cc6JVz4MzEcpn0mG/i43oYJR0VNvZsN4Jma1LZh3vtrwq6aHmUJ6M3Ba/9JTzqM9KmbS6n1T5vlz6xHtcvGiwn9ex0oE8L+tMzWao9iGGcerXOpf/m+yN7ubSSs1uatSD/c9CBUkV6CLq28DtasQrEVY7CT9MmfYRAL4LG37t7L22gvkW3ZN9a5dmpypI06cb2tjCE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Exposes the same instance typed as its base class, the type RegWizardWrapper's
        /// constructor takes.
        /// </summary>
        internal ClientLicense ClientLicense => _license;

        readonly DRADENIXClientLicense _license = new();

        private static readonly Guid DRADENIX_ProductID = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Sends the base class's encrypted-license storage to AppConfig.License.Data, the same
        /// value StoredLicenseData reads. Editions are disallowed and levelWithoutProduct is off.
        /// </summary>
        private sealed class DRADENIXClientLicense
            : ClientLicense
        {
            public DRADENIXClientLicense()
                : base(DRADENIX_ProductID, allowEditions: false, levelWithoutProduct: false)
            {
            }

            protected override void SaveEncryptedLicense(string license)
            {
                AppConfig.License.Data = license;
            }

            protected override string LoadEncryptedLicense()
            {
                return AppConfig.License.Data;
            }
        }

        public LicenseWrapper()
        {
            // PK is optional with the standard client / server
            CryptoClient.PK = PK;
        }

        public void RevokeLicense()
            => _license.RevokeLicense();

        /// <summary>
        /// This is a property despite its Get prefix, and each read calls the license again.
        /// GetSerialNoWithDashes below works the same way.
        /// </summary>
        public OOLicenseResult.LicenseValidityEnum GetLicenseValidity
            => _license.GetLicenseValidity();

        /// <summary>
        /// Get End of license universal time.
        /// </summary>
        public DateTime? GetLicenseEndTimeUtc
            => _license.GetLicenseEndTimeUtc();

        #region Internal information for us

        public string GetSerialNoWithDashes
            => _license.GetSerialNoWithDashes();

        public OOUpdateInformationV2? GetUpdateInformationV2()
            => _license.GetUpdateInformationV2();

        /// <summary>
        /// Reads the stored encrypted text directly, without going through the license object.
        /// </summary>
        internal string? StoredLicenseData
            => AppConfig.License.Data;

        #endregion

        public OOLicenseResult ValidateLicense()
        {
            // Validates first, then returns the result object the license holds afterwards.
            _license.ValidateLicense();

            return _license.GetLicenseResult();
        }

        public OOLicenseResult CheckLicenseEntered(string license)
            => _license.CheckLicenseEntered(license);

        public void RegisterLicenseEntered(string license, string? email)
            => _license.RegisterLicenseEntered(license, email);

    }
}
