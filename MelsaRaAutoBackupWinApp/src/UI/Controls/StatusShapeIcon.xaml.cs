/*
 * Draws a status glyph for one flow: Kind picks which of two shapes is shown, and Health picks a
 * themed brush exposed as GlyphBrush. Each property's change callback re-runs its own update
 * method. The constructor calls both methods once after InitializeComponent so the defaults
 * (Backup, Healthy) are applied, since callbacks do not fire for values left at their defaults.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelsaRa.AutoBackup.WinApp.UI.Controls
{
    /// <summary>
    /// Per-flow status icon (backup vs. sync). This control owns the two-shape visibility split
    /// and the colour mapping for each <see cref="PairHealth"/> state.
    /// </summary>
    public partial class StatusShapeIcon : UserControl
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(
                nameof(Kind),
                typeof(PairKind),
                typeof(StatusShapeIcon),
                new FrameworkPropertyMetadata(
                    PairKind.Backup,
                    OnKindChanged));

        public static readonly DependencyProperty HealthProperty =
            DependencyProperty.Register(
                nameof(Health),
                typeof(PairHealth),
                typeof(StatusShapeIcon),
                new FrameworkPropertyMetadata(
                    PairHealth.Healthy,
                    OnHealthChanged));

        /// <summary>
        /// Gray is only the registered default; UpdateGlyphBrush replaces it with a resource
        /// reference during construction and on every Health change.
        /// </summary>
        public static readonly DependencyProperty GlyphBrushProperty =
            DependencyProperty.Register(
                nameof(GlyphBrush),
                typeof(Brush),
                typeof(StatusShapeIcon),
                new FrameworkPropertyMetadata(Brushes.Gray));

        public StatusShapeIcon()
        {
            InitializeComponent();
            UpdateKind();
            UpdateGlyphBrush();
        }

        public PairKind Kind
        {
            get { return (PairKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        public PairHealth Health
        {
            get { return (PairHealth)GetValue(HealthProperty); }
            set { SetValue(HealthProperty, value); }
        }

        /// <summary>
        /// Brush applied to the currently visible shape. Driven by <see cref="Health"/>.
        /// </summary>
        public Brush GlyphBrush
        {
            get { return (Brush)GetValue(GlyphBrushProperty); }
            set { SetValue(GlyphBrushProperty, value); }
        }

        private static void OnKindChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((StatusShapeIcon)d).UpdateKind();
        }

        private static void OnHealthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((StatusShapeIcon)d).UpdateGlyphBrush();
        }

        private void UpdateKind()
        {
            // Any kind other than Backup shows the sync shape, so exactly one shape is visible
            // when both exist.
            bool isBackup = Kind == PairKind.Backup;

            // Each shape is updated only when it is non-null; a null shape is skipped and the
            // other is still set.
            if (BackupShape != null)
            {
                BackupShape.Visibility = isBackup ? Visibility.Visible : Visibility.Collapsed;
            }

            if (SyncShape != null)
            {
                SyncShape.Visibility = isBackup ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void UpdateGlyphBrush()
        {
            string brushKey;
            // Healthy and any unlisted value fall through to the green brush; for example, Health
            // = Error resolves the CheckedRedBrush key.
            switch (Health)
            {
                case PairHealth.Disabled:
                    brushKey = "AutoBackup_DarkGrey_Brush";
                    break;
                case PairHealth.Running:
                    brushKey = "AutoBackup_Blue_Brush";
                    break;
                case PairHealth.Waiting:
                    brushKey = "TextMutedBrush";
                    break;
                case PairHealth.Error:
                    brushKey = "CheckedRedBrush";
                    break;
                case PairHealth.Overdue:
                    brushKey = "StatusWarningBrush";
                    break;
                default:
                    brushKey = "AutoBackup_Green_Brush";
                    break;
            }

            // Sets a resource reference rather than a fixed brush, so GlyphBrush is looked up by
            // key through the element's resources and follows later changes to that resource; each
            // call replaces the previous reference.
            SetResourceReference(GlyphBrushProperty, brushKey);
        }
    }
}
