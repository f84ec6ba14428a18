/*
 * Maps backup points in time onto a snapping slider whose whole-number value is an index into a
 * sorted list of distinct times. SetPoints rebuilds that list and moves the slider to the newest
 * point. While it does so, _settingPoints is set, so its own slider move triggers no report. Each
 * user move updates the caption at once and restarts a 400 ms timer. PointSelected therefore fires
 * once, with the point under the slider, after the user has paused for that long.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Res = MelsaRa.Shared.Lib.DiskControls.Properties.Resources;

namespace MelsaRa.Shared.Lib.DiskControls.RestoreFiles
{
    /// <summary>
    /// A slider over the backup points in time of an archive. Moving it selects a point, and
    /// after a short pause <see cref="PointSelected"/> reports it.
    /// </summary>
    public class RestoreTimelineControl : UserControl
    {
        /// <summary>
        /// Minimum and Maximum of 0 with a tick per step keep the value on whole indexes. Before
        /// SetPoints, the only index 0 finds no point.
        /// </summary>
        private readonly Slider _slider = new() { Minimum = 0, Maximum = 0, IsSnapToTickEnabled = true, TickFrequency = 1, TickPlacement = System.Windows.Controls.Primitives.TickPlacement.BottomRight };
        private readonly TextBlock _caption = new() { Margin = new Thickness(0, 2, 0, 0) };
        private readonly TextBlock _oldest = new() { Opacity = 0.75 };
        private readonly DispatcherTimer _settle = new() { Interval = TimeSpan.FromMilliseconds(400) };
        /// <summary>
        /// Ascending and without duplicates; slider index i shows _points[i].
        /// </summary>
        private List<DateTime> _points = new();
        private bool _settingPoints;

        /// <summary>The user chose this point in time.</summary>
        public event Action<DateTime>? PointSelected;

        public RestoreTimelineControl()
        {
            var root = new StackPanel();
            root.Children.Add(new TextBlock { Text = Res.RestoreTimeline_Title, FontWeight = FontWeights.SemiBold });

            var row = new DockPanel();
            var today = new TextBlock { Text = Res.RestoreTimeline_Today, Opacity = 0.75, Margin = new Thickness(8, 0, 0, 0) };
            _oldest.Margin = new Thickness(0, 0, 8, 0);
            DockPanel.SetDock(_oldest, Dock.Left);
            DockPanel.SetDock(today, Dock.Right);
            _oldest.Text = Res.RestoreTimeline_Oldest;
            row.Children.Add(_oldest);
            row.Children.Add(today);
            row.Children.Add(_slider);
            root.Children.Add(row);
            root.Children.Add(_caption);
            Content = root;

            _slider.ValueChanged += (_, _) =>
            {
                UpdateCaption();
                if (_settingPoints) return;
                // Stop followed by Start restarts the interval, so a drag that keeps moving delays
                // the report until it pauses.
                _settle.Stop();
                _settle.Start();
            };
            _settle.Tick += (_, _) =>
            {
                // Stopped on its first tick, so the timer acts as a one-shot delay.
                _settle.Stop();
                DateTime? point = Current;
                if (point != null) PointSelected?.Invoke(point.Value);
            };
        }

        /// <summary>
        /// Shows the points <paramref name="stamps"/> (any order) with the newest selected.
        /// <paramref name="newestChange"/> and <paramref name="firstBackup"/> name the ends.
        /// </summary>
        public void SetPoints(List<DateTime> stamps, DateTime? newestChange, DateTime? firstBackup)
        {
            _settingPoints = true;
            try
            {
                // Drops a report still pending from an earlier move, which would otherwise name a
                // point from the new list.
                _settle.Stop();
                // A version stamped T holds the content from before T, so the state before the
                // first stamp is reached through the first backup time and the current state
                // through the newest change. DateTime.MinValue means unknown.
                newestChange = newestChange == DateTime.MinValue ? null : newestChange;
                firstBackup = firstBackup == DateTime.MinValue ? null : firstBackup;
                // Example: stamps 10:00, 08:00, 10:00 become 08:00, 10:00. With firstBackup 07:00
                // and newestChange 12:00 the list becomes 07:00, 08:00, 10:00, 12:00, and slider
                // maximum 3 with value 3 selects 12:00. An end is added only when it lies outside
                // the stamps.
                _points = (stamps ?? new List<DateTime>()).Distinct().OrderBy(d => d).ToList();
                if (firstBackup != null && (_points.Count == 0 || firstBackup.Value < _points[0])) _points.Insert(0, firstBackup.Value);
                if (newestChange != null && (_points.Count == 0 || newestChange.Value > _points[_points.Count - 1])) _points.Add(newestChange.Value);
                // The first-backup time labels the left end even when it was not inserted. Without
                // it, the earliest point does.
                DateTime? oldest = firstBackup ?? (_points.Count > 0 ? _points[0] : null);
                _oldest.Text = oldest != null
                    ? string.Format(CultureInfo.CurrentCulture, Res.RestoreTimeline_AsOf_Oldest, oldest.Value.ToString("d", CultureInfo.CurrentCulture))
                    : Res.RestoreTimeline_Oldest;
                _slider.Maximum = Math.Max(0, _points.Count - 1);
                _slider.Value = _slider.Maximum;
                // With zero or one points there is nothing to choose. With none, value 0 has no
                // point and the caption stays empty.
                _slider.IsEnabled = _points.Count > 1;
                UpdateCaption();
            }
            finally
            {
                _settingPoints = false;
            }
        }

        private DateTime? Current
        {
            get
            {
                // Rounding guards against a non-integer slider value, and an out-of-range index
                // gives null.
                int index = (int)Math.Round(_slider.Value);
                return index >= 0 && index < _points.Count ? _points[index] : null;
            }
        }

        private void UpdateCaption()
        {
            DateTime? point = Current;
            _caption.Text = point == null
                ? string.Empty
                : string.Format(CultureInfo.CurrentCulture, Res.RestoreTimeline_AsOf, DescribeDay(point.Value), point.Value.ToString("t", CultureInfo.CurrentCulture));
        }

        private static string DescribeDay(DateTime point)
        {
            DateTime today = DateTime.Today;
            // Compared against the local date, so today and yesterday get words and older points
            // get the culture's short date.
            if (point.Date == today) return Res.RestoreTimeline_Today;
            if (point.Date == today.AddDays(-1)) return Res.RestoreTimeline_Yesterday;
            return point.ToString("d", CultureInfo.CurrentCulture);
        }
    }
}
