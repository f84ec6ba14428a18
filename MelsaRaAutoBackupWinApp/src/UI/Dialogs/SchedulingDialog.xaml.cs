/*
 * The dialog edits a Scheduling object: either the one held in the public Scheduling property
 * (parameterless constructor) or a clone of a SyncPair's schedule (pair constructor). On Loaded,
 * Init copies that Scheduling into the controls. It builds the cadence list, fills the weekday,
 * month-day and hour combos, sets the continuous-watching boxes and, for backup pairs, the
 * retention section. Checkbox and cadence changes call UpdateControls, which shows only the rows
 * the chosen cadence uses. OK writes the controls back through UpdateScheduling and, in pair mode,
 * assigns the schedule and retention values to the pair. Cancel only sets DialogResult to false
 * and closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Engines;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.Shared.Lib.UI;
using MelsaRa.Shared.Lib.UI.Support;

namespace MelsaRa.AutoBackup.WinApp.UI.Dialogs
{
    public partial class SchedulingDialog : Window
    {
        /// <summary>
        /// Cadences as the combo offers them. Every15 has no RecurrencePattern of its own: it is
        /// stored as Hourly with IntervalMinutes 15.
        /// </summary>
        private enum CadenceChoice
        {
            Daily,
            Weekly,
            Monthly,
            Hourly,
            Every15,
            Continuous
        }

        /// <summary>
        /// Null means the dialog edits the Scheduling property alone. It is set only by the pair
        /// constructor.
        /// </summary>
        private readonly SyncPair? _pair;
        /// <summary>
        /// Entry i is the cadence behind combo item i. PopulateCadenceChoices rebuilds this list
        /// and the combo items together so the indices stay aligned.
        /// </summary>
        private readonly List<CadenceChoice> _choices = new List<CadenceChoice>();

        public Scheduling Scheduling { get; set; } = new Scheduling();

        /// <summary>
        /// Lets the compiler treat _pair as non-null inside any branch where PerPair was checked
        /// true.
        /// </summary>
        [MemberNotNullWhen(true, nameof(_pair))]
        private bool PerPair => _pair != null;

        /// <summary>
        /// When true, the dialog offers the simpler cadence set (continuous / every 15 min / hourly / daily)
        /// instead of the full one. The pair constructor turns it on for backup pairs.
        /// </summary>
        public bool SimpleCadence { get; set; }

        /// <summary>
        /// An index of -1 (nothing selected, or before the combo is filled) or one past the list
        /// reads as Daily.
        /// </summary>
        private CadenceChoice SelectedChoice =>
            (Settings_Schedule_RunEvery_Combo.SelectedIndex >= 0 && Settings_Schedule_RunEvery_Combo.SelectedIndex < _choices.Count)
                ? _choices[Settings_Schedule_RunEvery_Combo.SelectedIndex]
                : CadenceChoice.Daily;

        /// <summary>
        /// An indeterminate (null) checkbox counts as unchecked.
        /// </summary>
        public bool IsSchedulerEnabled => ConvertToBool(Settings_ScheduleBackups.IsChecked);

        /// <summary>
        /// Edit the schedule of a specific backup or sync pair. OK writes the edited schedule back to the pair
        /// and (in backup mode) the managed-retention settings; Cancel discards everything.
        /// </summary>
        public SchedulingDialog(SyncPair pair)
            : this()
        {
            _pair = pair;
            // Calling this() first means InitializeComponent has run, so ApplyPairWording can
            // touch the labels. The dialog edits the object Clone returns, not the pair's own
            // Schedule. The pair's Schedule is only replaced in OK_Click, so Cancel leaves it as
            // it was.
            Scheduling = pair?.Schedule?.Clone() as Scheduling ?? new Scheduling();
            // A backup pair gets the simpler cadence set.
            SimpleCadence = pair?.IsBackupMode ?? false;
            ApplyPairWording();
        }

        /// <summary>
        /// A per-pair (sync) schedule isn't a backup schedule, so swap the backup-centric wording of the
        /// title and labels for the sync equivalents. A backup pair keeps the global wording.
        /// </summary>
        private void ApplyPairWording()
        {
            // Global schedules and backup pairs keep the XAML wording.
            if (_pair == null || _pair.IsBackupMode)
            {
                return;
            }

            Title = Properties.Resources.SchedulingDialog_Title_Sync;
            Settings_ScheduleLabel.Text = Properties.Resources.Settings_ScheduleSync;
            Settings_ScheduleLabel_Short.Text = Properties.Resources.Settings_ScheduleSync_Short;
            Settings_Schedule_Continuous_Info.Text = Properties.Resources.Settings_Schedule_Continuous_Info_Sync;
        }

        public SchedulingDialog()
        {
            this.InitializeComponent();

            try
            {
                // SingleOrDefault throws when more than one window is active, and the lookup fails
                // if there is no current Application. Either failure falls back to MainWindow and,
                // failing that, to no owner.
                this.Owner = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
            }
            catch
            {
                try
                {
                    this.Owner = Application.Current.MainWindow;
                }
                catch
                {
                    // do not set the owner of this dialog
                }
            }
        }

        #region Window/Control Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The wait cursor stays up only while the controls are filled.
            using (new WaitCursor())
            {
                Init();
            }
        }

        #endregion Window/Control Events

        #region Private Methods

        private void Init()
        {
            Settings_ScheduleBackups.IsChecked = Scheduling.Enabled;
            // Options are enabled here directly, since the checkbox change may not raise its
            // handler before the combos exist.
            Settings_Schedule_Options.IsEnabled = this.IsSchedulerEnabled;

            InitScheduleCombos();
        }

        #endregion Private Methods

        #region Private Methods / Selection Changed Handling

        private static bool ConvertToBool(bool? value)
        {
            return value.GetValueOrDefault();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;

            // Writes into Scheduling, which in pair mode is still the clone and not yet attached
            // to the pair.
            UpdateScheduling();

            if (PerPair)
            {
                // Enabled is written back only in pair mode. Without a pair, the checkbox state is
                // available through IsSchedulerEnabled.
                Scheduling.Enabled = this.IsSchedulerEnabled;
                _pair.Schedule = Scheduling;

                // Retention is only meaningful when the pair writes versions into a Backups folder.
                if (_pair.IsBackupMode)
                {
                    // Both retention inputs get CommitEdit before their Value is read below.
                    Settings_Retention_MaxAgeDays.CommitEdit();
                    Settings_Retention_MaxVersions.CommitEdit();

                    _pair.ManagedRetention = Settings_Retention_Managed.IsChecked.GetValueOrDefault();
                    _pair.MaxVersionAgeDays = Settings_Retention_MaxAgeDays.Value;
                    _pair.MaxVersionsPerFile = Settings_Retention_MaxVersions.Value;
                }
            }

            this.Close();
        }

        /// <summary>Parses a numeric text box as "non-negative integer, 0 when empty/invalid" (the Scheduling property semantics).</summary>
        private static int ParseNonNegative(string? text)
        {
            // A value is kept only if it parses and is above zero. "42" gives 42, while "0", "-5",
            // "abc", null and an overflowing "99999999999" all give 0. "1,000" also gives 0,
            // because NumberStyles.Integer does not allow thousands separators.
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) && value > 0 ? value : 0;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        #endregion Private Methods / Selection Changed Handling

        #region Private Methods / Handle Controls

        /// <summary>
        /// The cadences offered by the combo, in order: the simpler set (continuous, every 15 min, hourly, daily)
        /// when SimpleCadence is on, otherwise the full set (daily, weekly, monthly, hourly, continuous).
        /// </summary>
        private void PopulateCadenceChoices()
        {
            // Clearing first keeps a repeated call from adding duplicate choices.
            _choices.Clear();

            if (SimpleCadence)
            {
                _choices.Add(CadenceChoice.Continuous);
                _choices.Add(CadenceChoice.Every15);
                _choices.Add(CadenceChoice.Hourly);
                _choices.Add(CadenceChoice.Daily);
            }
            else
            {
                _choices.Add(CadenceChoice.Daily);
                _choices.Add(CadenceChoice.Weekly);
                _choices.Add(CadenceChoice.Monthly);
                _choices.Add(CadenceChoice.Hourly);
                _choices.Add(CadenceChoice.Continuous);
            }

            // Combo items are rebuilt from _choices in the same order, so item index equals list
            // index.
            Settings_Schedule_RunEvery_Combo.Items.Clear();
            foreach (var choice in _choices)
            {
                Settings_Schedule_RunEvery_Combo.Items.Add(new ComboBoxItem { Content = ChoiceLabel(choice) });
            }
        }

        /// <summary>
        /// Daily is the default arm, so any value not listed gets the daily label.
        /// </summary>
        private static string ChoiceLabel(CadenceChoice choice) => choice switch
        {
            CadenceChoice.Weekly => Properties.Resources.Settings_Schedule_Run_Weekly,
            CadenceChoice.Monthly => Properties.Resources.Settings_Schedule_Run_Monthly,
            CadenceChoice.Hourly => Properties.Resources.Settings_Schedule_Run_Hourly,
            CadenceChoice.Every15 => Properties.Resources.Settings_Schedule_Run_Every15,
            CadenceChoice.Continuous => Properties.Resources.Settings_Schedule_Run_Continuous,
            _ => Properties.Resources.Settings_Schedule_Run_Daily
        };

        /// <summary>
        /// The cadence choice matching the current Scheduling. An interval of 15 minutes maps to "every 15 min",
        /// any other interval to "hourly"; a choice the combo does not offer falls back to Daily (or the first offered).
        /// </summary>
        private CadenceChoice ChoiceFromScheduling()
        {
            // An Hourly pattern maps to Every15 only at exactly 15 minutes. At 30 minutes it shows
            // as Hourly, and saving then rewrites IntervalMinutes to 60.
            var choice = Scheduling.Recurrence switch
            {
                Scheduling.RecurrencePattern.Weekly => CadenceChoice.Weekly,
                Scheduling.RecurrencePattern.Monthly => CadenceChoice.Monthly,
                Scheduling.RecurrencePattern.Hourly => Scheduling.IntervalMinutes == 15 ? CadenceChoice.Every15 : CadenceChoice.Hourly,
                Scheduling.RecurrencePattern.Continuous => CadenceChoice.Continuous,
                _ => CadenceChoice.Daily
            };

            // With SimpleCadence on, a Weekly or Monthly schedule is not offered and shows as
            // Daily. The full set lacks Every15, so a 15-minute schedule also shows as Daily. Both
            // sets contain Daily, so _choices[0] is reached only if a list without Daily is ever
            // built.
            return _choices.Contains(choice) ? choice : _choices.Contains(CadenceChoice.Daily) ? CadenceChoice.Daily : _choices[0];
        }

        private void InitScheduleCombos()
        {
            // the run-every combobox
            PopulateCadenceChoices();
            // IndexOf always finds the choice, because ChoiceFromScheduling only returns members
            // of _choices.
            Settings_Schedule_RunEvery_Combo.SelectedIndex = _choices.IndexOf(ChoiceFromScheduling());

            // Fill combobox with items
            Settings_Schedule_RunEvery_WeekDay_Combo.Items.Add(Properties.Resources.Settings_Schedule_WeekDay_Monday);
            // Items go in Monday to Sunday order, so in weekly mode Day 0 is Monday and Day 6 is
            // Sunday.
            Settings_Schedule_RunEvery_WeekDay_Combo.Items.Add(Properties.Resources.Settings_Schedule_WeekDay_Tuesday);
            Settings_Schedule_RunEvery_WeekDay_Combo.Items.Add(Properties.Resources.Settings_Schedule_WeekDay_Wednesday);
            Settings_Schedule_RunEvery_WeekDay_Combo.Items.Add(Properties.Resources.Settings_Schedule_WeekDay_Thursday);
            Settings_Schedule_RunEvery_WeekDay_Combo.Items.Add(Properties.Resources.Settings_Schedule_WeekDay_Friday);
            Settings_Schedule_RunEvery_WeekDay_Combo.Items.Add(Properties.Resources.Settings_Schedule_WeekDay_Saturday);
            Settings_Schedule_RunEvery_WeekDay_Combo.Items.Add(Properties.Resources.Settings_Schedule_WeekDay_Sunday);

            // the run-on combobox
            for (int i = 0; i < 31; i++)
            {
                // Item 0 reads "1", so in monthly mode Day holds the day of the month minus one
                // (the 15th is stored as 14).
                Settings_Schedule_RunEvery_MonthDay_Combo.Items.Add($"{i + 1}");
            }

            // weekly or monthly
            if (Scheduling.Recurrence == Scheduling.RecurrencePattern.Weekly)
            {
                // A Day outside 0–6 falls back to Monday. The month-day combo gets index 0 so it
                // has a valid value if the user switches to Monthly.
                Settings_Schedule_RunEvery_WeekDay_Combo.SelectedIndex = (Scheduling.Day >= 0 && Scheduling.Day < 7) ? Scheduling.Day : 0;
                Settings_Schedule_RunEvery_MonthDay_Combo.SelectedIndex = 0;
            }
            else if (Scheduling.Recurrence == Scheduling.RecurrencePattern.Monthly)
            {
                Settings_Schedule_RunEvery_WeekDay_Combo.SelectedIndex = 0;
                // Day is the 0-based index into the month-day combo
                Settings_Schedule_RunEvery_MonthDay_Combo.SelectedIndex = Scheduling.Day;
            }
            else
            {
                // Non-calendar cadences start both day combos on their first item.
                Settings_Schedule_RunEvery_MonthDay_Combo.SelectedIndex = 0;
                Settings_Schedule_RunEvery_WeekDay_Combo.SelectedIndex = 0;
            }

            // the run-at combobox
            for (int i = 0; i < 24; i++)
            {
                // Each label is that hour of today in the current culture's short time format.
                // Item index equals the hour, which is why Hour doubles as the index below.
                var dt = DateTime.Now.Date + new TimeSpan(i, 0, 0);
                Settings_Schedule_RunEvery_Hour_Combo.Items.Add(dt.ToString("t"));
            }
            Settings_Schedule_RunEvery_Hour_Combo.SelectedIndex = Scheduling.Hour;

            // continuous-watching options
            Settings_Schedule_DebounceSeconds.Text = ((int)ScheduleCalculator.EffectiveDebounce(Scheduling, _pair?.IsTwoWay ?? false).TotalSeconds).ToString(CultureInfo.InvariantCulture);
            // The debounce box set just above shows the effective debounce from
            // ScheduleCalculator, which also depends on whether the pair is two-way, rather than
            // the raw DebounceSeconds. Saving a Continuous schedule stores whatever that box
            // holds.
            Settings_Schedule_MaxDeferrals.Text = Scheduling.MaxDebounceDeferrals.ToString(CultureInfo.InvariantCulture);

            // Runs after the schedule combos are filled, so the retention section is set before
            // the first UpdateControls.
            InitRetention();

            // Called once every combo has its items and selection, so the visible rows match the
            // initial cadence.
            UpdateControls();
        }

        /// <summary>
        /// Backup pairs show the version-retention section and manage ManagedRetention/MaxVersion*; every other case hides it.
        /// </summary>
        private void InitRetention()
        {
            // Global schedules and sync pairs hide retention entirely. OK_Click likewise only
            // writes retention for backup pairs.
            if (!PerPair || !_pair.IsBackupMode)
            {
                Settings_Retention_Section.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            Settings_Retention_Section.Visibility = System.Windows.Visibility.Visible;
            Settings_Retention_Managed.IsChecked = _pair.ManagedRetention;
            Settings_Retention_MaxAgeDays.Value = _pair.MaxVersionAgeDays;
            Settings_Retention_MaxVersions.Value = _pair.MaxVersionsPerFile;

            // The limit inputs are usable only while managed retention is on; the Changed handler
            // keeps them in step afterwards.
            Settings_Retention_Limits.IsEnabled = _pair.ManagedRetention;
        }

        private void Settings_Retention_Managed_Changed(object sender, RoutedEventArgs e)
        {
            // Guards against the handler running before the named element is assigned, as can
            // happen while the XAML is still loading.
            if (Settings_Retention_Limits != null)
            {
                Settings_Retention_Limits.IsEnabled = Settings_Retention_Managed.IsChecked.GetValueOrDefault();
            }
        }

        private void Settings_Schedule_RunEveryCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateControls();
        }

        private void Settings_ScheduleBackups_CheckBoxChanged(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        private void UpdateControls()
        {
            var choice = SelectedChoice;
            bool isWeekly = choice == CadenceChoice.Weekly;
            bool isMonthly = choice == CadenceChoice.Monthly;
            // Daily, Weekly and Monthly run at a clock hour, so they share the time row. Weekly
            // and Monthly each add their own day row.
            bool isCalendar = choice == CadenceChoice.Daily || isWeekly || isMonthly;
            // Hourly and Every15 show only the interval info row. Continuous shows the watching
            // options instead.
            bool isInterval = choice == CadenceChoice.Hourly || choice == CadenceChoice.Every15;

            Row_Weekday.Visibility = isWeekly ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            Row_Monthday.Visibility = isMonthly ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            Row_Time.Visibility = isCalendar ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            Row_IntervalInfo.Visibility = isInterval ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            Settings_Schedule_Continuous_Options.Visibility = choice == CadenceChoice.Continuous ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // The whole options area follows the enable checkbox, whatever cadence is chosen.
            Settings_Schedule_Options.IsEnabled = this.IsSchedulerEnabled;
        }

        private void UpdateScheduling()
        {
            // Each case writes only the fields its cadence uses. Switching from Weekly to Hourly,
            // for example, leaves IntervalMinutes at 60 and the old Day untouched.
            switch (SelectedChoice)
            {
                case CadenceChoice.Daily:
                    Scheduling.Recurrence = Scheduling.RecurrencePattern.Daily;
                    // Daily runs every day, so Day is reset to 0 rather than keeping a weekday or
                    // month-day from earlier.
                    Scheduling.Day = 0;
                    break;

                case CadenceChoice.Weekly:
                    Scheduling.Recurrence = Scheduling.RecurrencePattern.Weekly;
                    Scheduling.Day = Settings_Schedule_RunEvery_WeekDay_Combo.SelectedIndex;
                    break;

                case CadenceChoice.Monthly:
                    Scheduling.Recurrence = Scheduling.RecurrencePattern.Monthly;
                    Scheduling.Day = Settings_Schedule_RunEvery_MonthDay_Combo.SelectedIndex;
                    break;

                case CadenceChoice.Hourly:
                    Scheduling.Recurrence = Scheduling.RecurrencePattern.Hourly;
                    // Hourly always stores 60, replacing any other interval the schedule had.
                    Scheduling.IntervalMinutes = 60;
                    break;

                case CadenceChoice.Every15:
                    Scheduling.Recurrence = Scheduling.RecurrencePattern.Hourly;
                    Scheduling.IntervalMinutes = 15;
                    break;

                case CadenceChoice.Continuous:
                    Scheduling.Recurrence = Scheduling.RecurrencePattern.Continuous;
                    // Blank or invalid text stores 0 for either value.
                    Scheduling.DebounceSeconds = ParseNonNegative(Settings_Schedule_DebounceSeconds.Text);
                    Scheduling.MaxDebounceDeferrals = ParseNonNegative(Settings_Schedule_MaxDeferrals.Text);
                    break;
            }

            // the hour is stored for every cadence
            Scheduling.Hour = Settings_Schedule_RunEvery_Hour_Combo.SelectedIndex;
        }

        #endregion Private Methods / Handle Controls
    }
}
