using System.Globalization;

namespace MelsaRa.Shared.Lib.Base.Localization
{
    public static class UICulture
    {
        /// <summary>
        /// Makes the culture the current (UI) culture of this thread and the default for new
        /// threads; an unknown name leaves the cultures unchanged.
        /// </summary>
        public static void SetCurrentCulture(string cultureName)
        {
            if (string.IsNullOrWhiteSpace(cultureName))
                return;
            CultureInfo culture;
            try
            {
                culture = CultureInfo.GetCultureInfo(cultureName);
            }
            catch (CultureNotFoundException)
            {
                return;
            }
            CultureInfo.CurrentUICulture = culture;
            CultureInfo.CurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
        }
    }
}
