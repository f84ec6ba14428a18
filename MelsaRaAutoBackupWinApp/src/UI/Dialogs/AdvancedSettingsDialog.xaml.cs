/*
 * Shows the current advanced sync settings in checkboxes, combo boxes and radio buttons, and hides
 * the panels that do not apply to the given sync mode. The public properties are written only in
 * OK_Click, which reads every control back and sets DialogResult to true. Close sets it to false
 * and leaves the properties at their initial values. Combo items carry their value in Tag, so
 * items are selected and read back by matching tags rather than by position.
 */
using System.Windows;
using System.Windows.Controls;
using static MelsaRa.AutoBackup.LibEngine.BusinessLogic.SyncPair;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.Shared.Lib.UI.Converter;

namespace MelsaRa.AutoBackup.WinApp.UI.Dialogs;

public partial class AdvancedSettingsDialog {
    public bool SkipHidden { get; private set; }
    public bool SkipSystem { get; private set; }
    public bool SkipReadOnly { get; private set; }
    public bool UseHash { get; private set; }
    public bool DetectRenames { get; private set; }
    public OnlineFileHandlingEnum OnlineHandling { get; private set; }
    public ConflictPolicyEnum Conflict { get; private set; }
    public long MinFileSize { get; private set; }
    public long MaxFileSize { get; private set; }
    /// <summary>
    /// The true defaults are what a caller sees if the dialog is closed without OK.
    /// </summary>
    public bool UseRecordedDestinationState { get; private set; } = true;
    public bool ConfirmDeletions { get; private set; } = true;
    public DeletionDisposalEnum Disposal { get; private set; }
    public bool SaveAsDefaults { get; private set; }
    /// <summary>
    /// These two fields are captured right after SelectDisposal, so OK_Click can tell whether the
    /// user touched the disposal combo.
    /// </summary>
    private readonly DeletionDisposalEnum _initialDisposal;
    private readonly object? _initialDisposalItem;

    private const long KByte = 1024;
    /// <summary>
    /// The steps are in ascending order, which SelectFileSize relies on. 0 means no limit, and 100
    /// * KByte is 102400 bytes.
    /// </summary>
    private static readonly long[] FileSizeSteps = [0, 100 * KByte, 500 * KByte, 1024 * KByte, 2 * 1024 * KByte, 10 * 1024 * KByte, 100 * 1024 * KByte];

    public AdvancedSettingsDialog(bool skipHidden, bool skipSystem, bool skipReadOnly, bool useHash, bool detectRenames, OnlineFileHandlingEnum online, ConflictPolicyEnum conflict, SyncModeEnum mode, long minFileSize, long maxFileSize, bool useRecordedDestinationState, bool confirmDeletions, DeletionDisposalEnum disposal = DeletionDisposalEnum.RecycleBin) {
        this.InitializeComponent();
        Adv_SkipHidden.IsChecked = skipHidden;
        Adv_SkipSystem.IsChecked = skipSystem;
        Adv_SkipReadOnly.IsChecked = skipReadOnly;
        Adv_UseHash.IsChecked = useHash;
        Adv_DetectRenames.IsChecked = detectRenames;
        SelectOnlineHandling(online);
        InitFileSizeCombos(minFileSize, maxFileSize);
        Adv_UseRecordedState.IsChecked = useRecordedDestinationState;
        // The recorded-state option is offered only in Backup mode, while the disposal panel below
        // is shown in every other mode.
        Adv_RecordedStatePanel.Visibility = mode == SyncModeEnum.Backup ? Visibility.Visible : Visibility.Collapsed;
        Adv_ConfirmDeletions.IsChecked = confirmDeletions;
        // The confirmation option appears only for Echo and Synchronize, the modes ModeCanDelete
        // treats as deleting.
        Adv_ConfirmDeletionsPanel.Visibility = ModeCanDelete(mode) ? Visibility.Visible : Visibility.Collapsed;
        SelectDisposal(disposal);
        _initialDisposal = disposal;
        _initialDisposalItem = Adv_Disposal.SelectedItem;
        Adv_DisposalPanel.Visibility = mode == SyncModeEnum.Backup ? Visibility.Collapsed : Visibility.Visible;
        // Any conflict value not listed here, including NewestWins, checks the Newest radio
        // button.
        switch (conflict) {
            case ConflictPolicyEnum.KeepBoth: Adv_Conflict_KeepBoth.IsChecked = true; break;
            case ConflictPolicyEnum.LeftWins: Adv_Conflict_Left.IsChecked = true; break;
            case ConflictPolicyEnum.RightWins: Adv_Conflict_Right.IsChecked = true; break;
            case ConflictPolicyEnum.Skip: Adv_Conflict_Skip.IsChecked = true; break;
            default: Adv_Conflict_Newest.IsChecked = true; break;
        }
        bool showConflict = mode is SyncModeEnum.Merge or SyncModeEnum.Synchronize;
        Adv_ConflictPanel.Visibility = showConflict ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OK_Click(object sender, RoutedEventArgs e) {
        SkipHidden = Adv_SkipHidden.IsChecked == true;
        SkipSystem = Adv_SkipSystem.IsChecked == true;
        SkipReadOnly = Adv_SkipReadOnly.IsChecked == true;
        UseHash = Adv_UseHash.IsChecked == true;
        DetectRenames = Adv_DetectRenames.IsChecked == true;
        OnlineHandling = SelectedOnlineHandling();
        Conflict = SelectedConflict();
        MinFileSize = SelectedFileSize(Adv_MinFileSize);
        MaxFileSize = SelectedFileSize(Adv_MaxFileSize);
        UseRecordedDestinationState = Adv_UseRecordedState.IsChecked == true;
        ConfirmDeletions = Adv_ConfirmDeletions.IsChecked == true;
        // If the originally selected item is still selected, the passed-in value is returned as
        // is. This matters because SelectedDisposal can only produce PermanentDelete or
        // RecycleBin.
        Disposal = ReferenceEquals(Adv_Disposal.SelectedItem, _initialDisposalItem)
            ? _initialDisposal
            : SelectedDisposal();
        SaveAsDefaults = Adv_SaveAsDefaults.IsChecked == true;
        DialogResult = true;
    }

    private static bool ModeCanDelete(SyncModeEnum mode) {
        return mode is SyncModeEnum.Echo or SyncModeEnum.Synchronize;
    }

    private void SelectDisposal(DeletionDisposalEnum disposal) {
        // Any value other than PermanentDelete maps to the RecycleBin tag. Tags are compared
        // ordinally, so case matters, and if nothing matches, the first item is selected.
        string wanted = disposal == DeletionDisposalEnum.PermanentDelete ? "PermanentDelete" : "RecycleBin";
        foreach (object? item in Adv_Disposal.Items) {
            if (item is not ComboBoxItem c) continue;
            if (string.Equals(c.Tag as string, wanted, System.StringComparison.Ordinal)) {
                Adv_Disposal.SelectedItem = c;
                return;
            }
        }
        Adv_Disposal.SelectedIndex = 0;
    }

    private DeletionDisposalEnum SelectedDisposal() {
        if (Adv_Disposal.SelectedItem is ComboBoxItem { Tag: string s } && string.Equals(s, "PermanentDelete", System.StringComparison.Ordinal)) return DeletionDisposalEnum.PermanentDelete;
        return DeletionDisposalEnum.RecycleBin;
    }

    private void InitFileSizeCombos(long min, long max) {
        foreach (long step in FileSizeSteps) {
            // Step 0 shows the resource text for "not defined", and the other steps are formatted
            // by ConvertBytes. A null label becomes an empty string.
            string label = (step == 0 ? Properties.Resources.Settings_FileSize_NotDefined : Converter.ConvertBytes((ulong)step, 2, true)) ?? string.Empty;
            Adv_MinFileSize.Items.Add(new ComboBoxItem { Content = label, Tag = step });
            Adv_MaxFileSize.Items.Add(new ComboBoxItem { Content = label, Tag = step });
        }
        SelectFileSize(Adv_MinFileSize, min);
        SelectFileSize(Adv_MaxFileSize, max);
    }

    /// <summary>
    /// Picks the largest step that does not exceed the value. For example, 716800 bytes selects the
    /// 500 KB step at index 2, a negative value selects index 0, and anything above 100 MB selects
    /// the last item.
    /// </summary>
    private static void SelectFileSize(ComboBox combo, long value) {
        int selected = 0;
        for (int i = 0; i < combo.Items.Count; i++) {
            if (combo.Items[i] is not ComboBoxItem c) continue;
            if (c.Tag is not long step) continue;
            if (step <= value) selected = i;
        }
        combo.SelectedIndex = selected;
    }

    private static long SelectedFileSize(ComboBox combo) {
        // If nothing is selected or the tag is not a long, the result is 0, which means no limit.
        if (combo.SelectedItem is ComboBoxItem { Tag: long step }) return step;
        return 0;
    }

    private void Adv_MinFileSize_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        long minSize = SelectedFileSize(Adv_MinFileSize);
        long maxSize = SelectedFileSize(Adv_MaxFileSize);
        // Acts only when both limits are set and the minimum is not below the maximum.
        if (minSize <= 0 || maxSize <= 0 || minSize < maxSize) return;
        // Both combos hold the same steps, so the minimum's index is valid in the maximum's list.
        // For example, with the maximum at 500 KB (index 2), picking a 1 MB minimum (index 3)
        // moves the maximum to 2 MB (index 4). A 100 MB minimum has no larger step, so the maximum
        // resets to no limit.
        if (Adv_MinFileSize.SelectedIndex >= Adv_MaxFileSize.Items.Count - 1) {
            Adv_MaxFileSize.SelectedIndex = 0;
            return;
        }
        Adv_MaxFileSize.SelectedIndex = Adv_MinFileSize.SelectedIndex + 1;
    }

    private void Close_Click(object sender, RoutedEventArgs e) {
        DialogResult = false;
    }

    private void SelectOnlineHandling(OnlineFileHandlingEnum value) {
        string wanted = value.ToString();
        foreach (object? item in Adv_OnlineFiles.Items) {
            if (item is not ComboBoxItem c) continue;
            // Matches the enum name against the item's Tag. If no item matches, the first item is
            // selected.
            if ((c.Tag as string) == wanted) {
                Adv_OnlineFiles.SelectedItem = c;
                return;
            }
        }
        Adv_OnlineFiles.SelectedIndex = 0;
    }

    private OnlineFileHandlingEnum SelectedOnlineHandling() {
        // A missing tag or one that does not parse falls back to Smart.
        if (Adv_OnlineFiles.SelectedItem is ComboBoxItem c && c.Tag is string s &&
            System.Enum.TryParse(s, out OnlineFileHandlingEnum result)) {
            return result;
        }
        return OnlineFileHandlingEnum.Smart;
    }

    private ConflictPolicyEnum SelectedConflict() {
        // The first checked button in this order wins. If none is checked, the result is
        // NewestWins, matching the constructor's default branch.
        if (Adv_Conflict_KeepBoth.IsChecked == true) return ConflictPolicyEnum.KeepBoth;
        if (Adv_Conflict_Left.IsChecked == true) return ConflictPolicyEnum.LeftWins;
        if (Adv_Conflict_Right.IsChecked == true) return ConflictPolicyEnum.RightWins;
        if (Adv_Conflict_Skip.IsChecked == true) return ConflictPolicyEnum.Skip;
        return ConflictPolicyEnum.NewestWins;
    }
}
