/*
 * Gathers the product's web addresses: one fixed display address, and several links that
 * GoID.GetURILegacy resolves from a numeric ID each time the property is read.
 */
using MelsaRa.Shared.Lib.Base.Online;

namespace MelsaRa.AutoBackup.WinApp;

public static class ProductURI
{
    public const string HomeDisplayURI = "https://www.vendor.example";
    public static string UpdateURI
        => GoID.GetURILegacy(91454, false);
    public static string HomeURI
        => GoID.GetURILegacy(91456, false);
    public static string ChangeLogURI
        => GoID.GetURILegacy(91455, false);
    public static string ProductPageURI
        => GoID.GetURILegacy(91453, false);
    public static string ProductEULAURI
        => GoID.GetURILegacy(91452, false);
    public static string OnlineHelpURI
        => GoID.GetURILegacy(91451, false);
    public static string BuyNowURI
        => GoID.GetURILegacy(91457, false);
}
