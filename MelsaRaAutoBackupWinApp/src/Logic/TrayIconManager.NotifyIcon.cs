/*
 * Keeps a notification-area icon in step with the application's run state and shows balloon
 * messages over it. The constructor builds the icon, its context menu and click handlers,
 * subscribes to the property changes of five status singletons, then calls Refresh once and only
 * then makes the icon visible. Every state change ends in Refresh on the WPF dispatcher thread,
 * which rewrites the tooltip and swaps the icon only when the tray state differs from the one last
 * shown. Badged icons are drawn once per state and cached, and Dispose drops the same five
 * subscriptions before hiding and releasing the icon and its menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using MelsaRa.AutoBackup.WinApp.UI.Main;
using AppResources = MelsaRa.AutoBackup.WinApp.Properties.Resources;
using static MelsaRa.Shared.Lib.Base.Logging.Internals;

namespace MelsaRa.AutoBackup.WinApp.Logic
{
    /// <summary>
    /// The tray icon: the state <see cref="TrayStatus"/> reads (badge and tooltip), the balloons of
    /// <see cref="TrayMessage"/>s the <see cref="TrayNotificationPolicy"/> lets through, where a click on
    /// one leads (<see cref="TrayToastHistory"/>), and a menu.
    /// </summary>
    internal sealed class TrayIconManager : IDisposable
    {
        /// <summary>
        /// Milliseconds handed to ShowBalloonTip for each balloon.
        /// </summary>
        private const int BalloonTimeout = 10000;

        private readonly System.Windows.Forms.NotifyIcon _icon;
        private readonly System.Drawing.Icon _baseIcon;
        /// <summary>
        /// Filled by IconFor, one entry per badged state; entries are never removed or disposed in
        /// this class.
        /// </summary>
        private readonly Dictionary<TrayState, System.Drawing.Icon> _badgedIcons = new();
        private readonly TrayToastHistory _toasts = new();
        private readonly ICommand _showWindow = new ShowWindowCommand();
        private readonly Action<NotifyTarget> _navigate;
        private readonly System.Windows.Forms.ToolStripMenuItem _statusItem;
        private readonly System.Windows.Forms.ToolStripMenuItem _cancelItem;
        /// <summary>
        /// Null until the first Refresh, so that first call always assigns an icon; afterwards it
        /// is compared with the current state to skip needless icon swaps.
        /// </summary>
        private TrayState? _shownState;

        /// <param name="navigate">Opens what a message or menu entry leads to.</param>
        /// <param name="createBackupNow">Runs the backup pairs now.</param>
        /// <param name="exit">Leaves the program.</param>
        public TrayIconManager(Action<NotifyTarget> navigate, Action createBackupNow, Action exit)
        {
            _navigate = navigate;
            _baseIcon = LoadAppIcon();

            _statusItem = new System.Windows.Forms.ToolStripMenuItem { Enabled = false };
            // Text and visibility of this entry are set each time the menu opens (UpdateMenu); a
            // click asks BackupStatus to cancel.
            _cancelItem = new System.Windows.Forms.ToolStripMenuItem(string.Empty, null, (s, e) => BackupStatus.Instance.RequestCancel());
            var menu = new System.Windows.Forms.ContextMenuStrip();
            menu.Items.Add(new System.Windows.Forms.ToolStripMenuItem(AppResources.Menu_OpenApp, null, (s, e) => _navigate(NotifyTarget.Home)));
            menu.Items.Add(_statusItem);
            menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            menu.Items.Add(new System.Windows.Forms.ToolStripMenuItem(AppResources.Menu_CreateBackupNow, null, (s, e) => createBackupNow()));
            menu.Items.Add(_cancelItem);
            menu.Items.Add(new System.Windows.Forms.ToolStripMenuItem(AppResources.Menu_ShowAllBackups, null, (s, e) => _navigate(NotifyTarget.Home)));
            menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            menu.Items.Add(new System.Windows.Forms.ToolStripMenuItem(AppResources.Menu_Exit, null, (s, e) => exit()));
            // Filling the status and cancel entries on opening keeps them current without tracking
            // their changes while the menu is closed.
            menu.Opening += (s, e) => UpdateMenu();

            _icon = new System.Windows.Forms.NotifyIcon { Icon = _baseIcon, ContextMenuStrip = menu };
            // A double-click opens the window through the command, and only when the command
            // reports that it can execute.
            _icon.DoubleClick += (s, e) =>
            {
                if (_showWindow.CanExecute(null))
                {
                    _showWindow.Execute(null);
                }
            };
            // ShowBalloon records each balloon's target in the history; a click takes the target
            // to navigate to from Clicked, and a close is reported to the same history.
            _icon.BalloonTipClicked += (s, e) => _navigate(_toasts.Clicked());
            _icon.BalloonTipClosed += (s, e) => _toasts.Closed();

            // Each subscription here is removed again in Dispose; left in place, the singletons
            // would keep referencing this instance and call Refresh on a disposed icon.
            BackupStatus.Instance.PropertyChanged += OnStateChanged;
            PendingRun.Instance.PropertyChanged += OnStateChanged;
            PowerPause.Instance.PropertyChanged += OnStateChanged;
            IdleWait.Instance.PropertyChanged += OnStateChanged;
            InterruptedRun.Instance.PropertyChanged += OnStateChanged;

            // Refreshing before the icon becomes visible lets it appear with the current tooltip
            // and badge from the start.
            Refresh();
            _icon.Visible = true;
        }

        /// <summary>
        /// A message for the tray (<see cref="TrayNotifyHandler"/>): shown as a balloon when the
        /// notification setting allows its kind; a click on it leads to <paramref name="target"/>.
        /// </summary>
        public void Notify(string title, string text, NotifyLevel level, NotifyKind kind, NotifyTarget? target = null)
        {
            // Empty text or a kind the policy rejects drops the message entirely: no balloon and
            // no refresh.
            if (string.IsNullOrEmpty(text) || !TrayNotificationPolicy.Allows(kind))
            {
                return;
            }

            ShowBalloon(title, text, level, target);
            Refresh();
        }

        /// <summary>A notice of the window itself (closing to the tray), which the user asked for by closing.</summary>
        public void ShowNotice(string title, string text) => ShowBalloon(title, text, NotifyLevel.Info, NotifyTarget.Home);

        private void ShowBalloon(string title, string text, NotifyLevel level, NotifyTarget? target)
        {
            // The target is recorded before the balloon appears, so a click always finds one; a
            // null target falls back to Home.
            _toasts.Shown(target ?? NotifyTarget.Home);
            // An empty title becomes the application name; any level other than Error or Warning
            // shows the info symbol.
            _icon.ShowBalloonTip(BalloonTimeout,
                string.IsNullOrEmpty(title) ? AppResources.ApplicationName : title,
                text,
                level switch
                {
                    NotifyLevel.Error => System.Windows.Forms.ToolTipIcon.Error,
                    NotifyLevel.Warning => System.Windows.Forms.ToolTipIcon.Warning,
                    _ => System.Windows.Forms.ToolTipIcon.Info,
                });
        }

        /// <summary>Shows the current state: the tooltip and the badge on the icon.</summary>
        public void Refresh()
        {
            TrayState state = TrayStatus.Current;
            // A 200-character tooltip, for example, keeps only its first 127 characters below.
            string tooltip = TrayStatus.CurrentTooltip;
            // The tray refuses tooltips longer than 127 characters.
            _icon.Text = tooltip.Length > 127 ? tooltip.Substring(0, 127) : tooltip;

            // Setting the icon only on a state change avoids reassigning the same icon on each
            // property change.
            if (_shownState != state)
            {
                _shownState = state;
                _icon.Icon = IconFor(state);
            }
        }

        private void UpdateMenu()
        {
            // The entry is hidden when the current state has no status text.
            _statusItem.Text = TrayStatus.TextFor(TrayStatus.Current);
            _statusItem.Visible = !string.IsNullOrEmpty(_statusItem.Text);
            _cancelItem.Text = BackupStatus.Instance.CancelActionText;
            _cancelItem.Visible = BackupStatus.Instance.CanCancel;
        }

        private void OnStateChanged(object? sender, PropertyChangedEventArgs e)
        {
            var dispatcher = Application.Current?.Dispatcher;
            // With no WPF application or already on its thread, Refresh runs at once; from another
            // thread it is queued with BeginInvoke, so the thread raising the event is not
            // blocked.
            if (dispatcher is null || dispatcher.CheckAccess())
            {
                Refresh();
            }
            else
            {
                dispatcher.BeginInvoke(new Action(Refresh));
            }
        }

        /// <summary>The application icon with the state's badge drawn in its lower right corner.</summary>
        private System.Drawing.Icon IconFor(TrayState state)
        {
            // States without a badge use the plain application icon and put nothing into the
            // cache.
            Uri? badge = TrayStatus.BadgeFor(state);
            if (badge is null)
            {
                return _baseIcon;
            }

            if (_badgedIcons.TryGetValue(state, out System.Drawing.Icon? cached))
            {
                return cached;
            }

            try
            {
                var info = Application.GetResourceStream(badge);
                // A missing resource yields the plain icon without caching it, so the next change
                // of that state tries again.
                if (info is null)
                {
                    return _baseIcon;
                }

                using (info.Stream)
                using (var overlay = new System.Drawing.Bitmap(info.Stream))
                using (var bitmap = _baseIcon.ToBitmap())
                {
                    using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                    {
                        // The badge takes half the width and height in the lower right corner: on
                        // a 32×32 bitmap it is drawn 16×16 at (16,16).
                        int size = bitmap.Width / 2;
                        graphics.DrawImage(overlay, bitmap.Width - size, bitmap.Height - size, size, size);
                    }

                    // One icon per state is kept for the program's lifetime.
                    var icon = System.Drawing.Icon.FromHandle(bitmap.GetHicon());
                    // The icon wraps a handle from GetHicon, so it stays usable after the bitmap
                    // is disposed; it lives in the cache from now on.
                    _badgedIcons[state] = icon;
                    return icon;
                }
            }
            catch (Exception ex)
            {
                // A drawing failure also returns the plain icon uncached, so the badge is tried
                // again on the next change to that state.
                Log?.Debug("The tray badge could not be drawn: {0}", ex.Message);
                return _baseIcon;
            }
        }

        /// <summary>
        /// Three sources in order: the packed application resource, the icon associated with the
        /// running process file, and the stock application icon.
        /// </summary>
        private static System.Drawing.Icon LoadAppIcon()
        {
            try
            {
                var info = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/appicon.ico"));
                if (info is not null)
                {
                    using (info.Stream)
                    {
                        return new System.Drawing.Icon(info.Stream);
                    }
                }
            }
            catch (Exception ex)
            {
                Log?.Debug("The application icon could not be loaded: {0}", ex.Message);
            }

            try
            {
                string? exe = Environment.ProcessPath;
                if (!string.IsNullOrEmpty(exe))
                {
                    var icon = System.Drawing.Icon.ExtractAssociatedIcon(exe);
                    if (icon is not null)
                    {
                        return icon;
                    }
                }
            }
            catch
            {
                // the stock icon below
            }

            // Reached when neither the resource nor the process file gave an icon.
            return System.Drawing.SystemIcons.Application;
        }

        public void Dispose()
        {
            BackupStatus.Instance.PropertyChanged -= OnStateChanged;
            PendingRun.Instance.PropertyChanged -= OnStateChanged;
            PowerPause.Instance.PropertyChanged -= OnStateChanged;
            IdleWait.Instance.PropertyChanged -= OnStateChanged;
            InterruptedRun.Instance.PropertyChanged -= OnStateChanged;

            // Hiding first takes the icon out of the notification area before its menu and the
            // icon are released.
            _icon.Visible = false;
            _icon.ContextMenuStrip?.Dispose();
            _icon.Dispose();
        }
    }
}
