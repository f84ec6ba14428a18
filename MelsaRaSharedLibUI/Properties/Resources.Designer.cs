#nullable enable annotations
using System.Globalization;
using System.Resources;

namespace MelsaRa.Shared.Lib.UI.Properties
{
    /// <summary>The library's strings (Properties/Resources.resx).</summary>
    public static class Resources
    {
        private static ResourceManager? _resourceManager;

        public static ResourceManager ResourceManager
            => _resourceManager ??= new ResourceManager("MelsaRa.Shared.Lib.UI.Properties.Resources", typeof(Resources).Assembly);

        public static CultureInfo? Culture { get; set; }

        public static string Button_Files => ResourceManager.GetString("Button_Files", Culture) ?? "";

        public static string Button_Log => ResourceManager.GetString("Button_Log", Culture) ?? "";

        public static string Button_RemoveBackupSet => ResourceManager.GetString("Button_RemoveBackupSet", Culture) ?? "";

        public static string Button_Previous => ResourceManager.GetString("Button_Previous", Culture) ?? "";

        public static string Button_Next => ResourceManager.GetString("Button_Next", Culture) ?? "";

        public static string Button_Finish => ResourceManager.GetString("Button_Finish", Culture) ?? "";

        public static string Msg_RestartAsAdmin => ResourceManager.GetString("Msg_RestartAsAdmin", Culture) ?? "";

        public static string Msg_RestartAsAdmin_Title => ResourceManager.GetString("Msg_RestartAsAdmin_Title", Culture) ?? "";

        public static string EULADialog_Title => ResourceManager.GetString("EULADialog_Title", Culture) ?? "";

        public static string EULADialog_Prompt => ResourceManager.GetString("EULADialog_Prompt", Culture) ?? "";

        public static string EULADialog_Accept => ResourceManager.GetString("EULADialog_Accept", Culture) ?? "";

        public static string EULADialog_Decline => ResourceManager.GetString("EULADialog_Decline", Culture) ?? "";

        public static string EULADialog_TextMissing => ResourceManager.GetString("EULADialog_TextMissing", Culture) ?? "";

        public static string FilterControl_Placeholder => ResourceManager.GetString("FilterControl_Placeholder", Culture) ?? "";

        public static string Settings_Button_OK => ResourceManager.GetString("Settings_Button_OK", Culture) ?? "";

        public static string Settings_Button_Cancel => ResourceManager.GetString("Settings_Button_Cancel", Culture) ?? "";

        public static string Settings_General_Title => ResourceManager.GetString("Settings_General_Title", Culture) ?? "";

        public static string Settings_General_ViewMode => ResourceManager.GetString("Settings_General_ViewMode", Culture) ?? "";

        public static string Settings_General_ViewMode_Info => ResourceManager.GetString("Settings_General_ViewMode_Info", Culture) ?? "";

        public static string Settings_General_ViewMode_System => ResourceManager.GetString("Settings_General_ViewMode_System", Culture) ?? "";

        public static string Settings_General_ViewMode_Light => ResourceManager.GetString("Settings_General_ViewMode_Light", Culture) ?? "";

        public static string Settings_General_ViewMode_Dark => ResourceManager.GetString("Settings_General_ViewMode_Dark", Culture) ?? "";

        public static string Settings_General_Language => ResourceManager.GetString("Settings_General_Language", Culture) ?? "";

        public static string Settings_General_Language_Info => ResourceManager.GetString("Settings_General_Language_Info", Culture) ?? "";

        public static string Settings_General_Language_System => ResourceManager.GetString("Settings_General_Language_System", Culture) ?? "";

        public static string Settings_Log_Title => ResourceManager.GetString("Settings_Log_Title", Culture) ?? "";

        public static string Settings_Log_Enabled => ResourceManager.GetString("Settings_Log_Enabled", Culture) ?? "";

        public static string Settings_Log_Enabled_Info => ResourceManager.GetString("Settings_Log_Enabled_Info", Culture) ?? "";

        public static string Settings_Log_Diagnostic => ResourceManager.GetString("Settings_Log_Diagnostic", Culture) ?? "";

        public static string Settings_Log_Diagnostic_Info => ResourceManager.GetString("Settings_Log_Diagnostic_Info", Culture) ?? "";

        public static string Settings_Log_Location => ResourceManager.GetString("Settings_Log_Location", Culture) ?? "";

        public static string Settings_Log_Open => ResourceManager.GetString("Settings_Log_Open", Culture) ?? "";
    }
}
