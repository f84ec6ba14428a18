/*
 * Drives the home dashboard: it wraps the embedded OverviewPairList, relays that list's events
 * outward, and keeps the header, footer, My Files card, notification banner and background-run
 * note in line with configuration. RefreshCardStats is the central refresh: it looks up the My
 * Files pair, picks the home title and subline, republishes the heading, re-evaluates the
 * background-run note and redoes the layout. The heading has two sources. A pair-view title set
 * through the list's heading events wins while it is non-empty; otherwise the home title is used.
 * Clicks leave as bubbling routed events or as plain Action events for the host.
 */
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.WinApp.Logic;
using MelsaRa.AutoBackup.WinApp.UI.Main;
using MelsaRa.AutoBackup.WinApp.UI.MainControls;
using Resources = MelsaRa.AutoBackup.WinApp.Properties.Resources;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelsaRa.AutoBackup.WinApp.UI.Controls
{
    /// <summary>
    /// Interaction logic for DashboardInfoControl.xaml
    /// </summary>
    public partial class DashboardInfoControl : UserControl
    {
        /// <summary>
        /// Registering with DashboardInfoControl as owner gives RoutedEvent objects that are
        /// distinct from CreatePairControl's events of the same names, so a handler attached for
        /// one never fires for the other.
        /// </summary>
        public static readonly RoutedEvent MyFilesClickEvent = EventManager.RegisterRoutedEvent("MyFilesClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DashboardInfoControl));
        public static readonly RoutedEvent AddBackupClickEvent = EventManager.RegisterRoutedEvent("AddBackupClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DashboardInfoControl));
        public static readonly RoutedEvent AddSyncClickEvent = EventManager.RegisterRoutedEvent("AddSyncClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DashboardInfoControl));
        public static readonly RoutedEvent CreateCustomClickEvent = EventManager.RegisterRoutedEvent("CreateCustomClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DashboardInfoControl));
        public static readonly RoutedEvent AddRestoreClickEvent = EventManager.RegisterRoutedEvent("AddRestoreClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DashboardInfoControl));
        public static readonly RoutedEvent AddScheduleBackupClickEvent = EventManager.RegisterRoutedEvent("AddScheduleBackupClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DashboardInfoControl));

        public event RoutedEventHandler MyFilesClick
        {
            add { AddHandler(MyFilesClickEvent, value); }
            remove { RemoveHandler(MyFilesClickEvent, value); }
        }

        /// <summary>
        /// Shared by the card's mouse handler and the get-started button, so both reach listeners
        /// as the same MyFilesClick.
        /// </summary>
        private void RaiseMyFilesClickEvent()
        {
            RaiseEvent(new RoutedEventArgs(MyFilesClickEvent));
        }

        public event RoutedEventHandler AddBackupClick
        {
            add { AddHandler(AddBackupClickEvent, value); }
            remove { RemoveHandler(AddBackupClickEvent, value); }
        }

        public event RoutedEventHandler AddSyncClick
        {
            add { AddHandler(AddSyncClickEvent, value); }
            remove { RemoveHandler(AddSyncClickEvent, value); }
        }

        public event RoutedEventHandler CreateCustomClick
        {
            add { AddHandler(CreateCustomClickEvent, value); }
            remove { RemoveHandler(CreateCustomClickEvent, value); }
        }

        private void Card_CreateCustom_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CreateCustomClickEvent));
        }

        private void Home_RestoreExisting_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(AddRestoreClickEvent));
        }

        public event RoutedEventHandler AddRestoreClick
        {
            add { AddHandler(AddRestoreClickEvent, value); }
            remove { RemoveHandler(AddRestoreClickEvent, value); }
        }

        public event RoutedEventHandler AddScheduleBackupClick
        {
            add { AddHandler(AddScheduleBackupClickEvent, value); }
            remove { RemoveHandler(AddScheduleBackupClickEvent, value); }
        }

        /// <summary>
        /// Unlike the routed events these do not bubble, so the host must subscribe on this
        /// instance directly. The only invocation of EditPairRequested in this file passes true as
        /// the bool.
        /// </summary>
        public event Action<SyncPair> RestorePairRequested;
        public event Action<SyncPair, bool> EditPairRequested;
        public event Action<string, string> PageHeadingChanged;
        public event Action PairsChanged;
        public event Action ShowProgramLocationSettingsRequested;
        public event Action FixBackgroundRunRequested;

        /// <summary>
        /// Heading last published by the pair list; null or empty means the home list is showing,
        /// which IsShowingHomeList and ApplyPageHeading both rely on.
        /// </summary>
        private string _pairViewTitle;
        private string _pairViewSubline;
        /// <summary>
        /// These start as the unprotected defaults and are swapped by RefreshCardStats once a My
        /// Files pair is found.
        /// </summary>
        private string _homeTitle = Properties.Resources.Home_Headline;
        private string _homeSubline = Properties.Resources.Home_Intro;
        /// <summary>
        /// Remembers the last list/detail state so RefreshCardStats can rerun RefreshHomeLayout
        /// without the list resending it.
        /// </summary>
        private bool _homeIsListView = true;
        /// <summary>
        /// Result of the last HomeBackupLocator.FindMyFilesPair call; null shows the My Files card
        /// and keeps the default home heading.
        /// </summary>
        private SyncPair _myFilesPair;

        /// <summary>
        /// Chooses which outward event the background-run note's change button fires.
        /// </summary>
        private enum BackgroundRunFix
        {
            Prompt,
            ProgramLocation
        }

        private BackgroundRunFix _backgroundRunFix;

        public DashboardInfoControl()
        {
            InitializeComponent();

            // The PairsChanged subscriptions run in the order they are added, so card stats
            // refresh before outside listeners hear of the change. Both add requests map to
            // CreateCustomClick.
            if (OverviewPairList != null)
            {
                OverviewPairList.EditPairRequested += pair => EditPairRequested?.Invoke(pair, true);
                OverviewPairList.PairsChanged += RefreshCardStats;
                OverviewPairList.PairsChanged += () => PairsChanged?.Invoke();
                OverviewPairList.PageHeadingChanged += OnPairListHeadingChanged;
                OverviewPairList.AddPairRequested += () => RaiseEvent(new RoutedEventArgs(CreateCustomClickEvent));
                OverviewPairList.AddSyncRequested += () => RaiseEvent(new RoutedEventArgs(CreateCustomClickEvent));
                OverviewPairList.ListViewShownChanged += OnPairListViewChanged;
                OverviewPairList.RestorePairRequested += pair => RestorePairRequested?.Invoke(pair);
                OverviewPairList.MyFilesDetailClosed += SelectMyFilesCard;
            }

            // Sets the heading, My Files card and layout from the current configuration. No host
            // can have subscribed to PageHeadingChanged yet, so the host gets the heading by
            // calling ApplyPageHeading later.
            RefreshCardStats();
        }

        /// <summary>
        /// These forwarders do nothing if the named list element is absent.
        /// </summary>
        public void ShowPairDetail(SyncPair pair)
        {
            OverviewPairList?.ShowPairDetail(pair);
        }

        public void ShowPairList()
        {
            OverviewPairList?.ShowListRoot();
        }

        public void CollapsePairSelectionOnOutsideClick(object originalSource)
        {
            OverviewPairList?.CollapseSelectionOnOutsideClick(originalSource);
        }

        public void RunPair(SyncPair pair)
        {
            OverviewPairList?.RunPair(pair);
        }

        public void RefreshList()
        {
            // The list reloads first, then stats and layout are recomputed from the same
            // configuration.
            OverviewPairList?.RefreshList();
            RefreshCardStats();
        }

        public bool IsShowingHomeList
        {
            // True whenever the pair list last reported a null or empty title.
            get { return string.IsNullOrEmpty(_pairViewTitle); }
        }

        /// <summary>
        /// Re-publishes the last title/subline so the MainWindow header
        /// reflects the current navigation state.
        /// </summary>
        public void ApplyPageHeading()
        {
            // Example: the list reports ("Docs", "sub") and that pair's heading is published; it
            // then reports (null, null) and the home title and subline return.
            if (!string.IsNullOrEmpty(_pairViewTitle))
            {
                PageHeadingChanged?.Invoke(_pairViewTitle, _pairViewSubline);
            }
            else
            {
                PageHeadingChanged?.Invoke(_homeTitle, _homeSubline);
            }
        }

        private void OnPairListHeadingChanged(string title, string subline)
        {
            _pairViewTitle = title;
            _pairViewSubline = subline;
            ApplyPageHeading();
        }

        private void OnPairListViewChanged(bool isListView)
        {
            RefreshHomeLayout(isListView);
        }

        /// <summary>
        /// The header and footer show only in list view. The My Files card depends solely on
        /// whether a My Files pair exists, in either view.
        /// </summary>
        private void RefreshHomeLayout(bool isListView)
        {
            _homeIsListView = isListView;

            Visibility chromeVisibility = isListView ? Visibility.Visible : Visibility.Collapsed;
            if (HomeHeader != null)
                HomeHeader.Visibility = chromeVisibility;
            if (HomeFooter != null)
                HomeFooter.Visibility = chromeVisibility;
            if (Card_MyFiles != null)
                Card_MyFiles.Visibility = _myFilesPair == null ? Visibility.Visible : Visibility.Collapsed;

            // Detail view always shows the list. List view shows it only if the configuration
            // holds a non-null pair; with none, the list collapses and its row shrinks to Auto.
            bool showPairList = !isListView || HasAnyPairs();
            if (OverviewPairList != null)
            {
                OverviewPairList.Visibility = showPairList ? Visibility.Visible : Visibility.Collapsed;
                OverviewPairList.Margin = isListView ? new Thickness(0, 4, 0, 0) : new Thickness(0);
            }

            if (PairListRow != null)
            {
                PairListRow.Height = showPairList ? new GridLength(1, GridUnitType.Star) : GridLength.Auto;
            }

            // The notification is recomputed only in list view; detail view always hides it.
            if (DashboardItem_Notification != null)
            {
                if (isListView)
                {
                    UpdateNotification();
                }
                else
                {
                    DashboardItem_Notification.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Returns false for null Settings or Pairs, and skips null entries, so a collection
        /// holding only nulls counts as empty.
        /// </summary>
        private static bool HasAnyPairs()
        {
            SyncPairCollection pairs = MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings?.Pairs;
            if (pairs == null)
            {
                return false;
            }

            foreach (SyncPair item in pairs)
            {
                if (item != null)
                {
                    return true;
                }
            }

            return false;
        }

        public void UpdateScheduledRunsTexts()
        {
            UpdateNotification();
            RefreshCardStats();
        }

        /// <summary>
        /// Unlike UpdateScheduledRunsTexts, this also reloads the pair list.
        /// </summary>
        public void UpdateInfoTexts()
        {
            UpdateNotification();
            OverviewPairList?.RefreshList();
            RefreshCardStats();
        }

        /// <summary>
        /// A notice appears only if the target path is valid, the last backup copied more than zero
        /// items, a last backup time exists, and more than 7 days have passed. Example: 9.6 days
        /// gives TotalDays 9.6, and the cast truncates it to 9; exactly 7.0 days shows nothing.
        /// </summary>
        private void UpdateNotification()
        {
            string notification = null;

            if (MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.IsTargetPathValid)
            {
                if (MelsaRa.AutoBackup.LibEngine.Configuration.Statistics.LastBackupItemCount > 0)
                {
                    if (MelsaRa.AutoBackup.LibEngine.Configuration.Statistics.LastBackupTime != null)
                    {
                        TimeSpan timeSinceLastBackup = DateTime.Now - MelsaRa.AutoBackup.LibEngine.Configuration.Statistics.LastBackupTime.Value;
                        if (timeSinceLastBackup.TotalDays > 7)
                        {
                            notification = string.Format(Properties.Resources.MainWindow_Notification_NoBackupsForMoreThanXDays, (long)timeSinceLastBackup.TotalDays);
                        }
                    }
                }
            }

            DashboardItem_Notification.Visibility = notification != null ? Visibility.Visible : Visibility.Collapsed;

            // When hidden, the previous notification text is left in place.
            if (notification != null)
            {
                DashboardItem_Notification.Notification = notification;
            }
        }

        private void RefreshCardStats()
        {
            _myFilesPair = HomeBackupLocator.FindMyFilesPair();
            bool hasMyFiles = _myFilesPair != null;

            _homeTitle = hasMyFiles ? Properties.Resources.Home_MyFiles_Protected : Properties.Resources.Home_Headline;
            _homeSubline = hasMyFiles ? Properties.Resources.Home_Intro_Protected : Properties.Resources.Home_Intro;
            ApplyPageHeading();

            // When a My Files pair exists, MyFiles_Sub is not touched here.
            if (!hasMyFiles)
            {
                MyFiles_Sub.Text = Properties.Resources.Home_MyFiles_Ready;
            }

            // Layout runs last because it reads the _myFilesPair that was just refreshed.
            RefreshBackgroundRunState();
            RefreshHomeLayout(_homeIsListView);
        }

        private void RefreshBackgroundRunState()
        {
            // Resetting to hidden and Prompt first means every return path that skips
            // ShowBackgroundRunNote leaves the note hidden.
            BackgroundRun_Note.Visibility = Visibility.Collapsed;
            _backgroundRunFix = BackgroundRunFix.Prompt;

            if (!MainWindow.HasEnabledScheduledPair())
            {
                return;
            }

            var mode = MelsaRa.AutoBackup.LibEngine.Windows.AutostartManager.GetCurrentAutostartMode();
            bool stayResident = MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings.StayResidentInTray;
            // Background running counts as set only when autostart is not Disabled and the tray
            // option is on.
            bool backgroundRunIsSet = mode != MelsaRa.AutoBackup.LibEngine.Windows.AutostartMode.Disabled && stayResident;

            if (backgroundRunIsSet)
            {
                // With background running set, a warning appears only when the program runs from a
                // volatile location, and its button then opens the program-location settings.
                bool volatileLocation = MelsaRa.AutoBackup.LibEngine.Windows.ProgramLocation.RunsFromVolatileLocation;
                if (volatileLocation)
                {
                    ShowBackgroundRunNote(Properties.Resources.Home_MyFiles_ProgramLocation_Volatile, BackgroundRunFix.ProgramLocation);
                }

                return;
            }

            // Reaching here means autostart is Disabled or the tray option is off. Tray on
            // therefore implies autostart off, while tray off picks the no-tray text whatever the
            // autostart mode.
            string noteText = stayResident
                ? Properties.Resources.Home_MyFiles_Autostart_Off
                : Properties.Resources.Home_MyFiles_Autostart_NoTray;

            ShowBackgroundRunNote(noteText, BackgroundRunFix.Prompt);
        }

        private void ShowBackgroundRunNote(string text, BackgroundRunFix fix)
        {
            _backgroundRunFix = fix;
            BackgroundRun_NoteText.Text = text;
            BackgroundRun_NoteText.ToolTip = text;
            // TryFindResource yields null when the key is missing, and the as cast then leaves the
            // template null rather than throwing.
            BackgroundRun_NoteIcon.ContentTemplate = TryFindResource("Status.Warning") as DataTemplate;
            BackgroundRun_NoteIcon.Content = string.Empty;
            BackgroundRun_Note.Visibility = Visibility.Visible;
        }

        private void BackgroundRun_Change_Click(object sender, RoutedEventArgs e)
        {
            if (e != null)
            {
                // Marking the click handled stops it from bubbling further up the tree.
                e.Handled = true;
            }

            if (_backgroundRunFix == BackgroundRunFix.ProgramLocation)
            {
                ShowProgramLocationSettingsRequested?.Invoke();
                return;
            }

            FixBackgroundRunRequested?.Invoke();
        }

        private void Card_MyFiles_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            RaiseMyFilesClickEvent();
        }

        private void MyFiles_GetStarted_Click(object sender, RoutedEventArgs e)
        {
            // Marks the button click handled so it stops bubbling to ancestors before MyFilesClick
            // is raised.
            e.Handled = true;
            RaiseMyFilesClickEvent();
        }

        /// <summary>
        /// Called when the list's My Files detail closes; reselects that pair by ID, and does
        /// nothing if no My Files pair exists.
        /// </summary>
        private void SelectMyFilesCard()
        {
            if (_myFilesPair != null)
            {
                OverviewPairList?.TryReselectPair(_myFilesPair.ID);
            }
        }
    }
}
