using MelsaRa.AutoBackup.LibEngine.Sync;
using MelsaRa.Shared.Lib.UI.MVVM;

namespace MelsaRa.AutoBackup.WinApp.ViewModels
{
    /// <summary>
    /// One row of the sync preview: the action glyph/colour, the target path and its file
    /// size. Thin wrapper over <see cref="SyncAction"/> so the view stays declarative.
    /// </summary>
    public class SyncOperationViewModel : ObservableObject
    {
        private readonly SyncAction _action;

        public SyncOperationViewModel(SyncAction action)
        {
            _action = action;
        }

        /// <summary>Human text for the proposed operation (Create / Overwrite / Delete…).</summary>
        public string ActionText
        {
            get
            {
                // Any op not listed here, including ones added to SyncOp later, falls back to the
                // Skip text instead of throwing.
                return _action.Op switch
                {
                    SyncOp.Copy => Properties.Resources.SyncPreview_Action_Create,
                    SyncOp.Overwrite => Properties.Resources.SyncPreview_Action_Overwrite,
                    SyncOp.VersionCopy => Properties.Resources.SyncPreview_Action_Version,
                    SyncOp.Delete or SyncOp.DeleteFolder => Properties.Resources.SyncPreview_Action_Delete,
                    SyncOp.Conflict => Properties.Resources.SyncPreview_Action_Conflict,
                    SyncOp.Move => Properties.Resources.SyncPreview_Action_Move,
                    _ => Properties.Resources.SyncPreview_Action_Skip,
                };
            }
        }

        /// <summary>
        /// Direction of the transfer drawn as an arrow: → towards the right side,
        /// ← towards the left side, empty otherwise.
        /// </summary>
        public string DirectionGlyph
        {
            get
            {
                // Only Right and Left get an arrow; any other direction value renders as an empty
                // glyph, so the column stays blank.
                return _action.Direction switch
                {
                    SyncSide.LeftToRight => "→",
                    SyncSide.RightToLeft => "←",
                    _ => string.Empty,
                };
            }
        }

        /// <summary>Relative path shown to the user.</summary>
        public string PathText
        {
            get { return _action.RelativePath; }
        }

        /// <summary>File size in bytes (for the info overlay).</summary>
        public long Bytes
        {
            get { return _action.Bytes; }
        }

        /// <summary>
        /// Colour for the action: green = create, blue = overwrite/version/conflict,
        /// red = delete, grey = move/skip.
        /// </summary>
        public System.Windows.Media.Brush ActionBrush
        {
            get
            {
                // Move and any unlisted op share the dark grey key, so both render alike unless
                // the resource dictionary changes.
                var key = _action.Op switch
                {
                    SyncOp.Copy => "AutoBackup_Green_Brush",
                    SyncOp.Overwrite or SyncOp.VersionCopy or SyncOp.Conflict => "AutoBackup_Blue_Brush",
                    SyncOp.Move => "AutoBackup_DarkGrey_Brush",
                    SyncOp.Delete or SyncOp.DeleteFolder => "CheckedRedBrush",
                    _ => "AutoBackup_DarkGrey_Brush",
                };
                // Application.Current can be null outside a running WPF app, and the key may be
                // missing or map to a non-brush; both cases yield null here.
                var brush = System.Windows.Application.Current?.TryFindResource(key) as System.Windows.Media.Brush;
                // A fixed grey fallback means this getter never returns null to the binding.
                return brush ?? System.Windows.Media.Brushes.Gray;
            }
        }
    }
}
