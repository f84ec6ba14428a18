using System;
using MelsaRa.Shared.Lib.UI.MVVM;

namespace MelsaRa.AutoBackup.WinApp.ViewModels
{
    /// <summary>
    /// One row in the operation-progress detail area: a caption, the current
    /// value, and an optional click-through action. A row hides itself while
    /// its value is empty.
    /// </summary>
    public class OperationDetailRow : ObservableObject
    {
        public OperationDetailRow()
        {
        }

        /// <summary>
        /// Visibility is passed in and not derived from the value; only Set keeps them in line.
        /// </summary>
        public OperationDetailRow(string label, string value = "", bool isVisible = false)
        {
            _label = label;
            _value = value;
            _isVisible = isVisible;
        }

        private string _label = string.Empty;
        private string _value = string.Empty;
        private bool _isVisible;
        private string _linkTooltip = string.Empty;

        public string Label
        {
            get => _label;
            set { _label = value; RaisePropertyChanged(nameof(Label)); }
        }

        public string Value
        {
            get => _value;
            set { _value = value; RaisePropertyChanged(nameof(Value)); }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set { _isVisible = value; RaisePropertyChanged(nameof(IsVisible)); }
        }

        private System.Action _linkAction;

        /// <summary>Action run when the row's link is clicked; null makes the link inert.</summary>
        public System.Action LinkAction
        {
            get => _linkAction;
            // HasLink and HasNoLink are raised here because both are derived from LinkAction.
            set { _linkAction = value; RaisePropertyChanged(nameof(LinkAction)); RaisePropertyChanged(nameof(HasLink)); RaisePropertyChanged(nameof(HasNoLink)); }
        }

        public string LinkTooltip
        {
            get => _linkTooltip;
            set { _linkTooltip = value; RaisePropertyChanged(nameof(LinkTooltip)); }
        }

        /// <summary>True while the row is a live link.</summary>
        public bool HasLink => LinkAction != null;

        /// <summary>Opposite of HasLink.</summary>
        public bool HasNoLink => LinkAction == null;

        /// <summary>Makes the row a link that runs <paramref name="action"/>, with an optional tooltip.</summary>
        public void SetLink(System.Action action, string tooltip = null)
        {
            // The tooltip is set before the action so it is in place when the link turns live.
            LinkTooltip = tooltip ?? string.Empty;
            LinkAction = action;
        }

        /// <summary>
        /// Sets the value and shows the row only when the value is not empty.
        /// </summary>
        public void Set(string value)
        {
            Value = value ?? string.Empty;
            // Null becomes an empty value, which hides the row.
            IsVisible = !string.IsNullOrEmpty(Value);
        }
    }
}
