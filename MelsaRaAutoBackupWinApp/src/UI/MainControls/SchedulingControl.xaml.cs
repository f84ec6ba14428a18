/*
 * A WPF user control that shows and edits the backup schedule kept in
 * Configuration.AppConfig.Settings.Scheduling. On load it copies the stored values into a checkbox
 * and two combo boxes. The UpdatingSettings flag stops the change events raised by that filling
 * from writing anything back. After loading, each change saves the configuration at once, enables
 * or disables the options panel, refreshes the last and next run texts, and notifies the parent.
 * Cancel only hands control back to the parent, so edits already saved by change events stay
 * saved.
 */
using System;
using Configuration = MelsaRa.AutoBackup.LibEngine.Configuration;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MelsaRa.AutoBackup.LibEngine;
using MelsaRa.Shared.Lib.UI.Support;

namespace MelsaRa.AutoBackup.WinApp.UI.MainControls
{

    public partial class SchedulingControl : UserControl
    {
        /// <summary>
        /// True only while LoadSettings fills the controls, so UpdateSettingsControls ignores the
        /// change events that filling raises.
        /// </summary>
        private bool UpdatingSettings;

        // Parent..
        public Action? CallAfterFinishedFunction;
        /// <summary>
        /// Invoked at the end of every UpdateScheduledRunsTexts call, including the first one
        /// during loading.
        /// </summary>
        public Action? CallAfterUpdatedFunction;

        #region --- Constructor ---

        public SchedulingControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadSettings();
        }

        private void LoadSettings()
        {
            UpdatingSettings = true;
            Settings_ScheduleBackups.IsChecked = Configuration.AppConfig.Settings.Scheduling.Enabled;
            // The options panel is enabled only when the checkbox is exactly true; a null
            // (indeterminate) state counts as off.
            Settings_Schedule_Options.IsEnabled = (Settings_ScheduleBackups.IsChecked == true);

            InitScheduleCombos();
            UpdateScheduledRunsTexts();
            UpdatingSettings = false;
        }

        private void UpdateSettingsControls()
        {
            // Without this guard, the first item added to a combo during loading would trigger a
            // save while the other controls still hold their defaults.
            if (UpdatingSettings)
            {
                return;
            }
            SaveSettings();
            Settings_Schedule_Options.IsEnabled = (Settings_ScheduleBackups.IsChecked == true);
            UpdateScheduledRunsTexts();
        }

        private void SaveSettings()
        {
            Configuration.AppConfig.Settings.Scheduling.Enabled = (Settings_ScheduleBackups.IsChecked == true);
            // SelectedIndex stays -1 when the stored value matches no list entry. For example, a
            // stored 600 seconds leaves the combo unselected, and the stored value is then kept
            // unchanged.
            if (Settings_Schedule_RunEveryCombo.SelectedIndex >= 0)
            {
                Configuration.AppConfig.Settings.Scheduling.RunEveryNSeconds = RunEveryN[Settings_Schedule_RunEveryCombo.SelectedIndex].IntervallInSeconds;
            }
            if (Settings_Schedule_MinCountCombo.SelectedIndex >= 0)
            {
                Configuration.AppConfig.Settings.Scheduling.MinFilesChanged = MinCountN[Settings_Schedule_MinCountCombo.SelectedIndex];
            }
            Configuration.AppConfig.Save(true);
        }

        #endregion

        #region --- Settings - Scheduling ---

        /// <summary>
        /// Turns the minute counts below into seconds. For example, 15 minutes is 15 * 60 = 900 and
        /// 4 weeks is 4*7*24*60*60 = 2,419,200. It must stay declared above RunEveryN, because
        /// static initializers run in textual order.
        /// </summary>
        public static long RunEveryN_Factor = 60; // 60 = 1 Minute-Base, 1 = 1 Second-Base, nn = nn Second-Base
        public static List<ScheduleMap> RunEveryN = [
            new(Properties.Resources.Settings_Schedule_RunEvery_15Minutes, 15 * RunEveryN_Factor),
            new(Properties.Resources.Settings_Schedule_RunEvery_1Hour, 1 * 60 * RunEveryN_Factor),
            new(Properties.Resources.Settings_Schedule_RunEvery_4Hours, 4 * 60 * RunEveryN_Factor),
            new(Properties.Resources.Settings_Schedule_RunEvery_1Day, 24 * 60 * RunEveryN_Factor),
            new(Properties.Resources.Settings_Schedule_RunEvery_2Days, 48 * 60 * RunEveryN_Factor),
            new(Properties.Resources.Settings_Schedule_RunEvery_1Week, 7 * 24 * 60 * RunEveryN_Factor),
            new(Properties.Resources.Settings_Schedule_RunEvery_4Weeks, 4 * 7 * 24 * 60 * RunEveryN_Factor),
            ];
        public class ScheduleMap(string text, long intervallInSeconds)
        {
            public string Text { get; set; } = text;
            public long IntervallInSeconds { get; set; } = intervallInSeconds;
        }

        /// <summary>
        /// Combo indexes map directly onto this list, so its order fixes which value SaveSettings
        /// stores.
        /// </summary>
        public static List<int> MinCountN = [1, 5, 10, 25, 50, 100, 500, 1000, 10000];

        #endregion

        #region --- Settings - ScheduleRun ---

        private void InitScheduleCombos()
        {
            // Run every N
            Settings_Schedule_RunEveryCombo.Items.Clear();
            // Runner keeps each combo index equal to its list index, which SaveSettings relies on.
            // An item is selected right after it is added, so the index is always valid.
            int Runner = 0;
            foreach (ScheduleMap Mapper in RunEveryN)
            {
                Settings_Schedule_RunEveryCombo.Items.Add(Mapper.Text);
                if (Configuration.AppConfig.Settings.Scheduling.RunEveryNSeconds == Mapper.IntervallInSeconds)
                {
                    Settings_Schedule_RunEveryCombo.SelectedIndex = Runner;
                }
                Runner++;
            }
            // Min Count
            Settings_Schedule_MinCountCombo.Items.Clear();
            Runner = 0;
            foreach (int Mapper in MinCountN)
            {
                // N0 adds culture-specific group separators, so 10000 shows as "10,000" under an
                // English culture.
                Settings_Schedule_MinCountCombo.Items.Add(string.Format("{0:N0}", Mapper));
                if (Configuration.AppConfig.Settings.Scheduling.MinFilesChanged == Mapper)
                {
                    Settings_Schedule_MinCountCombo.SelectedIndex = Runner;
                }
                Runner++;
            }
        }

        // Display texts
        private void UpdateScheduledRunsTexts()
        {
            // "g" gives the current culture's short date and time. A null LastRun shows the
            // resource "never" text instead.
            TextBlockHelper.SetFormattedText(Settings_LastRun, string.Format(Properties.Resources.Settings_LastRun_Template
                , Configuration.AppConfig.Settings.Scheduling.LastRun == null
                    ? Properties.Resources.Settings_LastRun_Never
                    : Configuration.AppConfig.Settings.Scheduling.LastRun?.ToString("g")
                ));
            TextBlockHelper.SetFormattedText(Settings_NextRun, string.Format(Properties.Resources.Settings_NextRun_Template
                , Configuration.AppConfig.Settings.Scheduling.NextRun == null
                    ? Properties.Resources.Settings_NextRun_NotPlanned
                    : Configuration.AppConfig.Settings.Scheduling.NextRun?.ToString("g")
                ));
            CallAfterUpdatedFunction?.Invoke();
        }

        #endregion

        #region --- Events ---

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Saves again even though change events have already saved, so the current control
            // state is stored before the parent takes over.
            SaveSettings();
            CallAfterFinishedFunction?.Invoke();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            CallAfterFinishedFunction?.Invoke();
        }

        private void SettingsChanged(object sender, RoutedEventArgs e)
        {
            // Shared by the checkbox events; it behaves the same as the combo handlers.
            UpdateSettingsControls();
        }

        private void Settings_Schedule_RunEveryCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSettingsControls();
        }

        private void Settings_Schedule_MinCountCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSettingsControls();
        }


        #endregion
    }
}
