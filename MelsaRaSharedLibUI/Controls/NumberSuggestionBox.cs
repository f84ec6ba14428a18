using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelsaRa.Shared.Lib.UI.Controls
{
    /// <summary>
    /// An editable drop-down for a whole number: the user types a number or picks one of the
    /// suggestions. <see cref="CommitEdit"/> takes the typed text into <see cref="Value"/>.
    /// </summary>
    public class NumberSuggestionBox : ComboBox
    {
        private int _value;

        public NumberSuggestionBox()
        {
            IsEditable = true;
            foreach (int suggestion in new[] { 0, 1, 3, 5, 7, 10, 14, 30, 60, 90, 180, 365 })
            {
                Items.Add(suggestion.ToString(CultureInfo.CurrentCulture));
            }

            PreviewTextInput += (_, e) => e.Handled = !e.Text.All(char.IsDigit);
            LostKeyboardFocus += (_, _) => CommitEdit();
            KeyDown += (_, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    CommitEdit();
                }
            };
        }

        /// <summary>The number; setting it shows it in the box.</summary>
        public int Value
        {
            get => _value;
            set
            {
                _value = value;
                Text = value.ToString(CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Takes the typed text into <see cref="Value"/>. Text that is not a non-negative whole
        /// number is replaced by the last value.
        /// </summary>
        public void CommitEdit()
        {
            if (int.TryParse(Text?.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out int parsed) && parsed >= 0)
            {
                Value = parsed;
            }
            else
            {
                Value = _value;
            }
        }
    }
}
