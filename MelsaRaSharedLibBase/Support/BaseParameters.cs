namespace MelsaRa.Shared.Lib.Base.Support
{
    /// <summary>Command-line switch helpers for "/SWITCH" and "/NAME:value" arguments.</summary>
    public class BaseParameters
    {
        /// <summary>True when the argument is the switch itself, ignoring case.</summary>
        public static bool GetArgument(string arg, string parameter)
        {
            if (arg == null || parameter == null)
                return false;
            return string.Equals(arg.Trim(), parameter, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the argument starts with the prefix (e.g. "/SYNC:"), ignoring case; value gets
        /// the text after the prefix.
        /// </summary>
        public static bool GetArgument(string arg, string parameterPrefix, ref string value)
        {
            if (arg == null || parameterPrefix == null)
                return false;
            var trimmed = arg.Trim();
            if (!trimmed.StartsWith(parameterPrefix, StringComparison.OrdinalIgnoreCase))
                return false;
            value = trimmed.Substring(parameterPrefix.Length);
            return true;
        }

        /// <summary>Appends a switch to an argument line, separated by a blank.</summary>
        public static string AddParameter(string existing, string parameter)
        {
            if (string.IsNullOrWhiteSpace(existing))
                return parameter;
            return existing.TrimEnd() + " " + parameter;
        }
    }
}
