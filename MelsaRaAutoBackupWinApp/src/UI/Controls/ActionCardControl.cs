/*
 * Defines a templated card control whose footer switches between a scan-progress element and a
 * statistics panel, and which runs a bound command when clicked. The three footer properties share
 * one change callback that funnels into UpdateFooter. That method works on the template parts
 * cached by OnApplyTemplate, so changes made before the template exists are picked up when
 * OnApplyTemplate runs. The remaining properties carry content and the click command for the
 * template and for OnMouseLeftButtonUp.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelsaRa.AutoBackup.WinApp.UI.Controls
{
    /// <summary>
    /// These names must match the elements in the control template: the scan and stats parts are
    /// needed for footer updates, while the secondary part may be absent.
    /// </summary>
    [TemplatePart(Name = "PART_ScanProgress", Type = typeof(UIElement))]
    [TemplatePart(Name = "PART_StatsPanel", Type = typeof(UIElement))]
    [TemplatePart(Name = "PART_StatsSecondary", Type = typeof(UIElement))]
    public class ActionCardControl : Control
    {
        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register(
            nameof(IconSource),
            typeof(System.Windows.Media.ImageSource),
            typeof(ActionCardControl));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title),
            typeof(string),
            typeof(ActionCardControl));

        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
            nameof(Description),
            typeof(string),
            typeof(ActionCardControl));

        public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register(
            nameof(ButtonText),
            typeof(string),
            typeof(ActionCardControl));

        /// <summary>
        /// Registered without a change callback, so setting it never alters footer visibility.
        /// </summary>
        public static readonly DependencyProperty IsPrimaryProperty = DependencyProperty.Register(
            nameof(IsPrimary),
            typeof(bool),
            typeof(ActionCardControl),
            new PropertyMetadata(false));

        public static readonly DependencyProperty ActionCommandProperty = DependencyProperty.Register(
            nameof(ActionCommand),
            typeof(ICommand),
            typeof(ActionCardControl));

        public static readonly DependencyProperty ActionCommandParameterProperty = DependencyProperty.Register(
            nameof(ActionCommandParameter),
            typeof(object),
            typeof(ActionCardControl));

        /// <summary>
        /// IsScanning, StatsPrimary and StatsSecondary all route to OnFooterChanged, so any one of
        /// them changing recomputes the whole footer from all three values.
        /// </summary>
        public static readonly DependencyProperty IsScanningProperty = DependencyProperty.Register(
            nameof(IsScanning),
            typeof(bool),
            typeof(ActionCardControl),
            new PropertyMetadata(false, OnFooterChanged));

        public static readonly DependencyProperty StatsPrimaryProperty = DependencyProperty.Register(
            nameof(StatsPrimary),
            typeof(string),
            typeof(ActionCardControl),
            new PropertyMetadata(null, OnFooterChanged));

        public static readonly DependencyProperty StatsSecondaryProperty = DependencyProperty.Register(
            nameof(StatsSecondary),
            typeof(string),
            typeof(ActionCardControl),
            new PropertyMetadata(null, OnFooterChanged));

        /// <summary>
        /// Cached template parts; null until OnApplyTemplate finds them, or if the template lacks
        /// them.
        /// </summary>
        private UIElement? _scanProgress;
        private UIElement? _statsPanel;
        private UIElement? _statsSecondary;

        public System.Windows.Media.ImageSource? IconSource
        {
            get => (System.Windows.Media.ImageSource?)GetValue(IconSourceProperty);
            set => SetValue(IconSourceProperty, value);
        }

        public string? Title
        {
            get => (string?)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string? Description
        {
            get => (string?)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        public string? ButtonText
        {
            get => (string?)GetValue(ButtonTextProperty);
            set => SetValue(ButtonTextProperty, value);
        }

        public bool IsPrimary
        {
            get => (bool)GetValue(IsPrimaryProperty);
            set => SetValue(IsPrimaryProperty, value);
        }

        public ICommand? ActionCommand
        {
            get => (ICommand?)GetValue(ActionCommandProperty);
            set => SetValue(ActionCommandProperty, value);
        }

        public object? ActionCommandParameter
        {
            get => GetValue(ActionCommandParameterProperty);
            set => SetValue(ActionCommandParameterProperty, value);
        }

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public string? StatsPrimary
        {
            get => (string?)GetValue(StatsPrimaryProperty);
            set => SetValue(StatsPrimaryProperty, value);
        }

        public string? StatsSecondary
        {
            get => (string?)GetValue(StatsSecondaryProperty);
            set => SetValue(StatsSecondaryProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The 'as' casts leave a field null rather than throwing when a part is missing or is
            // not a UIElement.
            _scanProgress = GetTemplateChild("PART_ScanProgress") as UIElement;
            _statsPanel = GetTemplateChild("PART_StatsPanel") as UIElement;
            _statsSecondary = GetTemplateChild("PART_StatsSecondary") as UIElement;
            // Applies the current property values, which may have been set before the template was
            // loaded and so skipped by UpdateFooter at that time.
            UpdateFooter();
        }

        /// <summary>
        /// Static because dependency property callbacks are static; it forwards to the instance
        /// that changed.
        /// </summary>
        private static void OnFooterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ActionCardControl)?.UpdateFooter();
        }

        private void UpdateFooter()
        {
            // Without both required parts there is nothing to toggle, so the method quietly
            // returns; this is the normal case before the template is applied.
            if (_scanProgress is null || _statsPanel is null)
            {
                return;
            }

            bool scanning = IsScanning;
            // An empty StatsPrimary counts as no stats, the same as null.
            bool hasStats = !string.IsNullOrEmpty(StatsPrimary);
            _scanProgress.Visibility = scanning ? Visibility.Visible : Visibility.Collapsed;
            // Scanning hides the stats. For example, IsScanning false with StatsPrimary "12 files"
            // shows the stats and collapses the progress, while IsScanning true collapses the
            // stats whatever they hold.
            _statsPanel.Visibility = !scanning && hasStats ? Visibility.Visible : Visibility.Collapsed;
            if (_statsSecondary is not null)
            {
                // The secondary line needs both stats strings to be non-empty and no scan in
                // progress; with StatsSecondary empty, only the primary stats show.
                _statsSecondary.Visibility =
                    !scanning && hasStats && !string.IsNullOrEmpty(StatsSecondary) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // The command runs on any left-button release over the card, but only when the control
            // is enabled and CanExecute accepts the same parameter that Execute receives.
            if (IsEnabled && ActionCommand is not null && ActionCommand.CanExecute(ActionCommandParameter))
            {
                ActionCommand.Execute(ActionCommandParameter);
            }
        }
    }
}
