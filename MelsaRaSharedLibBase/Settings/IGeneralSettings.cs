namespace MelsaRa.Shared.Lib.Base.Settings
{
    /// <summary>The general settings a settings page shows and changes.</summary>
    public interface IGeneralSettings
    {
        SettingsBase.AppViewModeEnum AppViewMode { get; set; }

        /// <summary>The language code ("" for the system language).</summary>
        string Language { get; set; }
    }
}
