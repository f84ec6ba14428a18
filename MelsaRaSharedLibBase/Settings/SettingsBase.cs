using System.Globalization;

namespace MelsaRa.Shared.Lib.Base.Settings
{
    public class SettingsBase
    {
        /// <summary>Light/dark choice; the order matches the engine's Settings.AppViewModeEnum (cast by number).</summary>
        public enum AppViewModeEnum
        {
            system = 0,
            light = 1,
            dark = 2
        }

        /// <summary>
        /// Turns a two-letter language code into a culture name ("de" gives "de-DE"); a full
        /// culture name is returned as it is, an unknown code as "en-US".
        /// </summary>
        public static string ConvertLangCodeToCulture(string langCode)
        {
            if (string.IsNullOrWhiteSpace(langCode))
                return "en-US";
            var code = langCode.Trim();
            try
            {
                if (code.Contains('-'))
                    return CultureInfo.GetCultureInfo(code).Name;
                var specific = CultureInfo.CreateSpecificCulture(code);
                return string.IsNullOrEmpty(specific.Name) ? "en-US" : specific.Name;
            }
            catch (CultureNotFoundException)
            {
                return "en-US";
            }
        }
    }
}
