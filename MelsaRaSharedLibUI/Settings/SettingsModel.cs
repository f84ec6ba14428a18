using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.Base.Settings;
using Res = MelsaRa.Shared.Lib.UI.Properties.Resources;

namespace MelsaRa.Shared.Lib.UI.Settings
{
    /// <summary>
    /// The content of a settings dialog: pages of rows, each row reading and writing one value
    /// through its Getter and Setter. A <see cref="SettingsDialog"/> shows it.
    /// </summary>
    /// <remarks>
    /// When the dialog opens every row reads its value. An edit writes through the row's Setter
    /// at once, raises <see cref="Changed"/> and refreshes the dialog. Closing with OK raises
    /// <see cref="Committing"/>; closing otherwise writes the opening values back.
    /// </remarks>
    public class SettingsModel
    {
        public string Title { get; set; } = "";

        /// <summary>The key of the page shown first; the first page when not found.</summary>
        public string InitialPageKey { get; set; } = "";

        public IList<SettingsPage> Pages { get; } = new List<SettingsPage>();

        /// <summary>Raised each time a dialog opens on this model, after the rows read their values.</summary>
        public event EventHandler? Opened;

        /// <summary>Raised after an edit was written through a row's Setter.</summary>
        public event EventHandler<SettingsChangedEventArgs>? Changed;

        /// <summary>Raised when the dialog closes accepted.</summary>
        public event EventHandler? Committing;

        /// <summary>Set by the open dialog: re-evaluates what the rows show.</summary>
        internal event Action? Refreshing;

        /// <summary>Re-evaluates visibility, enabled state, descriptions and notes.</summary>
        public void Refresh() => Refreshing?.Invoke();

        public GeneralSettingsPage AddGeneralPage(IGeneralSettings settings, IEnumerable<string> languages,
            GeneralSettingsPageOptions? options = null)
        {
            var page = new GeneralSettingsPage(settings, languages, options ?? new GeneralSettingsPageOptions());
            Pages.Add(page);
            return page;
        }

        /// <summary>
        /// Adds the log page: log on/off, the diagnostic log (when offered) and its folder.
        /// <paramref name="extra"/>, when given, is shown below those rows.
        /// </summary>
        public SettingsPage AddLogPage(ILogSettings settings, SettingsElement? extra)
        {
            var page = new SettingsPage("log", Res.Settings_Log_Title, "\uE9F9");

            var logRow = new SettingsToggle
            {
                Key = "log.enabled",
                Title = Res.Settings_Log_Enabled,
                Description = Res.Settings_Log_Enabled_Info,
                Getter = () => settings.LogEnabled,
                Setter = value => settings.LogEnabled = value
            };

            var diagnosticRow = new SettingsToggle
            {
                Key = "log.diagnostic",
                Title = Res.Settings_Log_Diagnostic,
                Description = Res.Settings_Log_Diagnostic_Info,
                Getter = () => settings.DiagnosticLogEnabled,
                Setter = value => settings.DiagnosticLogEnabled = value,
                VisibleWhen = () => settings.HasDiagnosticLog
            };

            var locationRow = new SettingsAction
            {
                Key = "log.location",
                Title = Res.Settings_Log_Location,
                Describe = () => settings.DiagnosticLogLocation,
                ButtonText = Res.Settings_Log_Open,
                Invoke = _ => OpenFolder(settings.DiagnosticLogLocation),
                VisibleWhen = () => settings.HasDiagnosticLog
            };

            page.AddGroup(logRow, diagnosticRow, locationRow);
            if (extra != null)
            {
                page.Add(extra);
            }

            Pages.Add(page);
            return page;
        }

        private static void OpenFolder(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !System.IO.Directory.Exists(folder))
            {
                return;
            }

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(folder) { UseShellExecute = true });
        }

        internal IEnumerable<SettingsRow> AllRows
            => Pages.SelectMany(p => p.Elements).SelectMany(e => e switch
            {
                SettingsGroup g => g.Rows,
                SettingsRow r => new[] { r },
                _ => Array.Empty<SettingsRow>()
            });

        /// <summary>Every row reads its value; then <see cref="Opened"/> is raised.</summary>
        internal void Open()
        {
            foreach (SettingsRow row in AllRows)
            {
                row.Load();
            }

            Opened?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>An edit of <paramref name="row"/>: written, reported, refreshed.</summary>
        internal void OnEdited(SettingsRow row)
        {
            row.Apply();
            Changed?.Invoke(this, new SettingsChangedEventArgs(row.Key));
            Refresh();
        }

        internal void Commit() => Committing?.Invoke(this, EventArgs.Empty);

        /// <summary>Writes the opening value back into every row that was edited.</summary>
        internal void Revert()
        {
            foreach (SettingsRow row in AllRows)
            {
                if (row.Revert())
                {
                    Changed?.Invoke(this, new SettingsChangedEventArgs(row.Key));
                }
            }
        }
    }

    public class SettingsChangedEventArgs : EventArgs
    {
        public SettingsChangedEventArgs(string key)
        {
            Key = key;
        }

        /// <summary>The key of the row that changed.</summary>
        public string Key { get; }
    }

    /// <summary>What a row's action can do with the dialog it sits in.</summary>
    public interface ISettingsDialogHost
    {
        /// <summary>Closes the dialog; accepted commits the edits, otherwise they are undone.</summary>
        void Close(bool accepted);

        void Refresh();

        Window Window { get; }
    }

    /// <summary>One page of the dialog, shown in the navigation list.</summary>
    public class SettingsPage
    {
        public SettingsPage(string key, string title, string glyph)
        {
            Key = key;
            Title = title;
            Glyph = glyph;
        }

        public string Key { get; }
        public string Title { get; }

        /// <summary>A Segoe MDL2 Assets character.</summary>
        public string Glyph { get; }

        /// <summary>A control shown as the whole page (instead of <see cref="Elements"/>).</summary>
        public FrameworkElement? Control { get; private set; }

        public IList<SettingsElement> Elements { get; } = new List<SettingsElement>();

        public static SettingsPage ForControl(string key, string title, string glyph, FrameworkElement control)
            => new SettingsPage(key, title, glyph) { Control = control };

        public void AddParagraph(string text) => Elements.Add(new SettingsParagraph(text));

        public void AddGroup(params SettingsRow[] rows) => Elements.Add(new SettingsGroup(rows));

        public void Add(SettingsElement element) => Elements.Add(element);
    }

    public class GeneralSettingsPageOptions
    {
        /// <summary>When the language can be changed; always when null.</summary>
        public Func<bool>? LanguageEnabledWhen { get; set; }

        /// <summary>A remark under the language row; none when null or returning null.</summary>
        public Func<string?>? LanguageHint { get; set; }
    }

    /// <summary>The general page: view mode and language.</summary>
    public class GeneralSettingsPage : SettingsPage
    {
        private readonly IGeneralSettings _settings;
        private SettingsBase.AppViewModeEnum _openedViewMode;
        private string _openedLanguage = "";

        internal GeneralSettingsPage(IGeneralSettings settings, IEnumerable<string> languages, GeneralSettingsPageOptions options)
            : base("general", Res.Settings_General_Title, "\uE713")
        {
            _settings = settings;

            var viewModeRow = new SettingsChoice
            {
                Key = "general.viewmode",
                Title = Res.Settings_General_ViewMode,
                Description = Res.Settings_General_ViewMode_Info,
                FallbackValue = SettingsBase.AppViewModeEnum.system,
                Getter = () =>
                {
                    // The baseline for ViewModeChanged is what the dialog opened with.
                    _openedViewMode = settings.AppViewMode;
                    return _openedViewMode;
                },
                Setter = value =>
                {
                    if (value is SettingsBase.AppViewModeEnum mode)
                    {
                        settings.AppViewMode = mode;
                    }
                }
            };
            viewModeRow.Add(SettingsBase.AppViewModeEnum.system, Res.Settings_General_ViewMode_System);
            viewModeRow.Add(SettingsBase.AppViewModeEnum.light, Res.Settings_General_ViewMode_Light);
            viewModeRow.Add(SettingsBase.AppViewModeEnum.dark, Res.Settings_General_ViewMode_Dark);

            var languageRow = new SettingsChoice
            {
                Key = "general.language",
                Title = Res.Settings_General_Language,
                Description = Res.Settings_General_Language_Info,
                FallbackValue = "",
                Getter = () =>
                {
                    _openedLanguage = settings.Language ?? "";
                    return _openedLanguage;
                },
                Setter = value =>
                {
                    if (value is string language)
                    {
                        settings.Language = language;
                    }
                },
                EnabledWhen = options.LanguageEnabledWhen,
                Explain = options.LanguageHint
            };
            languageRow.Add("", Res.Settings_General_Language_System);
            foreach (string language in languages)
            {
                languageRow.Add(language, LanguageName(language));
            }

            AddGroup(viewModeRow, languageRow);
        }

        /// <summary>Whether the view mode differs from the one the dialog opened with.</summary>
        public bool ViewModeChanged => _settings.AppViewMode != _openedViewMode;

        /// <summary>Whether the language differs from the one the dialog opened with.</summary>
        public bool LanguageChanged => !string.Equals(_settings.Language ?? "", _openedLanguage, StringComparison.OrdinalIgnoreCase);

        private static string LanguageName(string code)
        {
            try
            {
                return CultureInfo.GetCultureInfo(code).NativeName;
            }
            catch (CultureNotFoundException)
            {
                return code;
            }
        }
    }
}
