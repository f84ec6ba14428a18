using System.Windows;

namespace MelsaRa.Shared.Lib.UI.Settings
{
    /// <summary>Anything a settings page shows.</summary>
    public abstract class SettingsElement
    {
        /// <summary>When the element is shown; always when null. Evaluated on each refresh.</summary>
        public Func<bool>? VisibleWhen { get; set; }

        public Thickness Margin { get; set; }

        internal bool IsVisible => VisibleWhen?.Invoke() ?? true;
    }

    /// <summary>A plain paragraph of text.</summary>
    internal sealed class SettingsParagraph : SettingsElement
    {
        public SettingsParagraph(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    /// <summary>Rows shown together in one framed block.</summary>
    public class SettingsGroup : SettingsElement
    {
        public SettingsGroup(params SettingsRow[] rows)
        {
            Rows = rows.Where(r => r != null).ToList();
        }

        public IList<SettingsRow> Rows { get; }
    }

    public enum SettingsNoteSeverity
    {
        Info,
        Ok,
        Warn
    }

    /// <summary>The text and severity a note shows.</summary>
    public sealed class SettingsNoteState
    {
        public SettingsNoteState(string text, SettingsNoteSeverity severity)
        {
            Text = text;
            Severity = severity;
        }

        public string Text { get; }
        public SettingsNoteSeverity Severity { get; }

        public static SettingsNoteState Note(string text) => new SettingsNoteState(text, SettingsNoteSeverity.Info);
        public static SettingsNoteState Ok(string text) => new SettingsNoteState(text, SettingsNoteSeverity.Ok);
        public static SettingsNoteState Warn(string text) => new SettingsNoteState(text, SettingsNoteSeverity.Warn);
    }

    /// <summary>
    /// A remark on a page: a fixed text, or one evaluated again on every refresh (after each
    /// edit).
    /// </summary>
    public class SettingsNote : SettingsElement
    {
        private readonly Func<SettingsNoteState>? _evaluate;

        public SettingsNote()
        {
        }

        public SettingsNote(Func<SettingsNoteState> evaluate)
        {
            _evaluate = evaluate;
        }

        public string Text { get; set; } = "";
        public SettingsNoteSeverity Severity { get; set; } = SettingsNoteSeverity.Info;

        internal SettingsNoteState Evaluate() => _evaluate?.Invoke() ?? new SettingsNoteState(Text, Severity);
    }

    /// <summary>One line of a group: a title, a description and an editor.</summary>
    public abstract class SettingsRow : SettingsElement
    {
        /// <summary>Identifies the row in <see cref="SettingsChangedEventArgs"/>.</summary>
        public string Key { get; set; } = "";
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";

        /// <summary>When the editor can be used; always when null. Evaluated on each refresh.</summary>
        public Func<bool>? EnabledWhen { get; set; }

        /// <summary>A text shown under the title, evaluated on each refresh.</summary>
        public Func<string>? Describe { get; set; }

        /// <summary>A remark shown under the row when it returns text, evaluated on each refresh.</summary>
        public Func<string?>? Explain { get; set; }

        internal bool IsEnabled => EnabledWhen?.Invoke() ?? true;

        /// <summary>Reads the value to edit.</summary>
        internal virtual void Load()
        {
        }

        /// <summary>Writes the edited value.</summary>
        internal virtual void Apply()
        {
        }

        /// <summary>Writes the loaded value back if it was edited; true when it was.</summary>
        internal virtual bool Revert() => false;
    }

    /// <summary>An on/off row.</summary>
    public class SettingsToggle : SettingsRow
    {
        private bool _loaded;

        public Func<bool>? Getter { get; set; }
        public Action<bool>? Setter { get; set; }

        /// <summary>The value being edited.</summary>
        public bool Value { get; set; }

        internal override void Load() => _loaded = Value = Getter?.Invoke() ?? false;

        internal override void Apply() => Setter?.Invoke(Value);

        internal override bool Revert()
        {
            if (Value == _loaded)
            {
                return false;
            }

            Value = _loaded;
            Apply();
            return true;
        }
    }

    public class SettingsChoiceOption
    {
        public SettingsChoiceOption(object value, string text)
        {
            Value = value;
            Text = text;
        }

        public object Value { get; }
        public string Text { get; }

        /// <summary>When the option can be picked; always when null.</summary>
        public Func<bool>? EnabledWhen { get; set; }
    }

    /// <summary>A row offering one of several values.</summary>
    public class SettingsChoice : SettingsRow
    {
        private object? _loaded;

        /// <summary>Used when the Getter's value is none of the options.</summary>
        public object? FallbackValue { get; set; }
        public Func<object>? Getter { get; set; }
        public Action<object>? Setter { get; set; }

        /// <summary>The value being edited.</summary>
        public object? Value { get; set; }

        public IList<SettingsChoiceOption> Options { get; } = new List<SettingsChoiceOption>();

        public double ControlMinWidth { get; set; } = 160;

        public void Add(object value, string text) => Options.Add(new SettingsChoiceOption(value, text));

        internal override void Load()
        {
            object? value = Getter?.Invoke();
            if (!Options.Any(o => Equals(o.Value, value)))
            {
                value = FallbackValue;
            }

            _loaded = Value = value;
        }

        internal override void Apply()
        {
            if (Value != null)
            {
                Setter?.Invoke(Value);
            }
        }

        internal override bool Revert()
        {
            if (Equals(Value, _loaded))
            {
                return false;
            }

            Value = _loaded;
            Apply();
            return true;
        }
    }

    /// <summary>A row with a one-line text box.</summary>
    public class SettingsTextBox : SettingsRow
    {
        private string? _loaded;

        /// <summary>Shown greyed in the empty box.</summary>
        public string Placeholder { get; set; } = "";
        public double ControlMinWidth { get; set; } = 160;

        /// <summary>The longest text accepted; no limit when 0.</summary>
        public int MaxLength { get; set; }

        public Func<string>? Getter { get; set; }
        public Action<string>? Setter { get; set; }

        /// <summary>The text being typed.</summary>
        public string? Value { get; set; }

        internal override void Load() => _loaded = Value = Getter?.Invoke() ?? "";

        internal override void Apply() => Setter?.Invoke(Value ?? "");

        internal override bool Revert()
        {
            if (string.Equals(Value, _loaded, StringComparison.Ordinal))
            {
                return false;
            }

            Value = _loaded;
            Apply();
            return true;
        }
    }

    /// <summary>A row with a button that runs <see cref="Invoke"/>.</summary>
    public class SettingsAction : SettingsRow
    {
        /// <summary>A Segoe MDL2 Assets character shown before the texts, if any.</summary>
        public string Glyph { get; set; } = "";
        public string ButtonText { get; set; } = "";

        public Action<ISettingsDialogHost>? Invoke { get; set; }

        /// <summary>When the button is shown; always when null.</summary>
        public Func<bool>? ButtonVisibleWhen { get; set; }
    }

    /// <summary>A row of text with a glyph, no editor.</summary>
    public class SettingsInfo : SettingsRow
    {
        public string Glyph { get; set; } = "";
    }
}
