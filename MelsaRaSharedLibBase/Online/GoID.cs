using MelsaRa.Shared.Lib.Base.Config;

namespace MelsaRa.Shared.Lib.Base.Online
{
    /// <summary>Builds the redirect links that point to the vendor's web pages by link id.</summary>
    public static class GoID
    {
        private const string RedirectBase = "https://go.vendor.example/";

        /// <summary>The redirect link for an id; with withVersion the product version is appended.</summary>
        public static string GetURILegacy(int id, bool withVersion) =>
            withVersion
                ? $"{RedirectBase}{id}?v={Uri.EscapeDataString(Product.VersionString)}"
                : $"{RedirectBase}{id}";
    }
}
