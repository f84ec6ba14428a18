/*
 * Creates an encryption vault for one backup pair in two steps inside one window. On the password
 * step, each keystroke rescores the password, recolours a four-segment meter and enables Next only
 * when the password is long enough and matches its repeat. Next calls Vault.Create, which returns
 * the vault, its descriptor and the recovery key text. The window then switches to the key step,
 * where the key can be copied, saved or printed as a sheet. Finish closes with true once the
 * confirmation box is ticked; Cancel disposes any created vault and closes with false.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using static MelsaRa.Shared.Lib.Base.Logging.Internals;

namespace MelsaRa.AutoBackup.WinApp.UI.Dialogs;

/// <summary>
/// Creates a new encryption vault for one backup pair: the user chooses a password and is then shown the
/// one-time recovery key, which must be saved or printed before the vault is ready to use.
/// </summary>
public partial class VaultSetupDialog : Window
{
    /// <summary>
    /// The live validation, the strength score and the Next check all use this limit, and the
    /// too-short message shows its value.
    /// </summary>
    private const int MinimumPasswordLength = 8;

    private readonly string _pairId;
    private readonly string _destinationRoot;
    /// <summary>
    /// Stays empty until Vault.Create fills it. The copy, save and print actions read it.
    /// </summary>
    private string _recoveryKeyText = string.Empty;

    public VaultSetupDialog(string pairId, string destinationRoot)
    {
        InitializeComponent();
        // Null arguments become empty strings.
        _pairId = pairId ?? string.Empty;
        _destinationRoot = destinationRoot ?? string.Empty;
    }

    /// <summary>The created vault after a successful run.</summary>
    public Vault? CreatedVault { get; private set; }

    /// <summary>The descriptor of the created vault after a successful run.</summary>
    public VaultDescriptor? Descriptor { get; private set; }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        Vault_PasswordBox.Focus();
    }

    private void Password_Changed(object sender, RoutedEventArgs e)
    {
        string password = this.Vault_PasswordBox.Password ?? string.Empty;
        string repeated = this.Vault_PasswordRepeatBox.Password ?? string.Empty;

        UpdateStrengthMeter();

        bool tooShort = password.Length < MinimumPasswordLength;
        bool matching = string.Equals(password, repeated, StringComparison.Ordinal);

        // The mismatch message waits until something is typed in the repeat box. A too-short
        // password shows no message here; it only keeps Next disabled.
        if (repeated.Length > 0 && !matching)
        {
            ShowError(Properties.Resources.Vault_Setup_Mismatch);
        }
        else
        {
            this.Vault_Error.Visibility = Visibility.Collapsed;
        }

        this.Vault_Next.IsEnabled = !tooShort && matching;
    }

    /// <summary>
    /// Estimates the password strength (0 = too short to score, 1 = weak ... 4 = strong). A heuristic - a long
    /// random-looking password scores high; a short one with few character classes scores low.
    /// </summary>
    private static int ScorePassword(string password)
    {
        if (string.IsNullOrEmpty(password))
        {
            return 0;
        }

        int length = password.Length;
        // Any non-empty password below the minimum rates weak, whatever its content.
        if (length < MinimumPasswordLength)
        {
            return 1;
        }

        bool lower = false;
        bool upper = false;
        bool digit = false;
        bool other = false;
        foreach (char c in password)
        {
            // Spaces, punctuation and letters without case, as in many non-Latin scripts, all
            // count as "other".
            if (char.IsLower(c)) { lower = true; }
            else if (char.IsUpper(c)) { upper = true; }
            else if (char.IsDigit(c)) { digit = true; }
            else { other = true; }
        }
        int classes = (lower ? 1 : 0) + (upper ? 1 : 0) + (digit ? 1 : 0) + (other ? 1 : 0);

        // A long passphrase of mixed words scores high on its own.
        if (length >= 20 && classes >= 2)
        {
            // For example, a 20-character lowercase phrase with spaces has two classes, because
            // the space counts as "other", and rates 4 at once.
            return 4;
        }

        int score = 0;
        if (length >= 10) { score++; }
        if (length >= 14) { score++; }
        if (length >= 18) { score++; }
        if (classes >= 3) { score++; }
        if (classes == 4) { score++; }

        // A raw score of 0 or 1 maps to 2, 2 or 3 maps to 3, and 4 or 5 maps to 4, so any password
        // of minimum length rates at least fair. Example: 15 characters of lower, upper and digits
        // earn 2 length points plus 1 for three classes, raw 3, rating 3.
        return score > 1 ? (score > 3 ? 4 : 3) : 2;
    }

    private void UpdateStrengthMeter()
    {
        int score = ScorePassword(this.Vault_PasswordBox.Password ?? string.Empty);

        string brushKey = score switch
        {
            1 => "StatusErrorBrush",
            2 => "StatusWarningBrush",
            3 => "MelsaRaBlueBrush",
            4 => "StatusSuccessBrush",
            _ => "CardDividerBrush"
        };

        Border[] segments = [this.Vault_Strength1, this.Vault_Strength2, this.Vault_Strength3, this.Vault_Strength4];
        for (int i = 0; i < 4; i++)
        {
            // The first score segments take the rating's colour and the rest the neutral brush. A
            // score of 0 leaves all four neutral. Resource references keep the segments following
            // theme brush changes.
            segments[i].SetResourceReference(Border.BackgroundProperty,
                i < score ? brushKey : "CardDividerBrush");
        }

        this.Vault_StrengthText.Text = score switch
        {
            1 => Properties.Resources.Vault_Strength_Weak,
            2 => Properties.Resources.Vault_Strength_Fair,
            3 => Properties.Resources.Vault_Strength_Good,
            4 => Properties.Resources.Vault_Strength_Strong,
            _ => string.Empty
        };
        // An empty password scores 0, which hides the panel and leaves the label text empty.
        this.Vault_StrengthPanel.Visibility = score > 0 ? Visibility.Visible : Visibility.Collapsed;
        if (score > 0)
        {
            this.Vault_StrengthText.SetResourceReference(TextBlock.ForegroundProperty, brushKey);
        }
    }

    private void Next_Click(object sender, RoutedEventArgs e)
    {
        string password = this.Vault_PasswordBox.Password ?? string.Empty;
        // The checks that gate the button run again here. This path adds the formatted message
        // naming the minimum length and puts focus back on the repeat box after a mismatch.
        if (password.Length < MinimumPasswordLength)
        {
            ShowError(string.Format(CultureInfo.CurrentCulture, Properties.Resources.Vault_Setup_TooShort, MinimumPasswordLength));
            return;
        }

        if (!string.Equals(password, this.Vault_PasswordRepeatBox.Password, StringComparison.Ordinal))
        {
            ShowError(Properties.Resources.Vault_Setup_Mismatch);
            this.Vault_PasswordRepeatBox.SelectAll();
            this.Vault_PasswordRepeatBox.Focus();
            return;
        }

        // The wait cursor and disabled button cover the synchronous Vault.Create call on the UI
        // thread.
        Cursor previous = this.Cursor;
        this.Cursor = Cursors.Wait;
        this.Vault_Next.IsEnabled = false;
        try
        {
            this.CreatedVault = Vault.Create(_pairId, password, out VaultDescriptor descriptor, out _recoveryKeyText);
            this.Descriptor = descriptor;
        }
        catch (Exception ex)
        {
            // On failure the dialog stays on the password step. The finally block still restores
            // the cursor and re-enables Next.
            Log.Error("Creating the vault failed", ex);
            ShowError(Properties.Resources.Vault_Setup_Failed);
            return;
        }
        finally
        {
            this.Cursor = previous;
            this.Vault_Next.IsEnabled = true;
        }

        // Reached only on success. It shows the key step and swaps Next for Finish, whose enabled
        // state follows the confirmation check box.
        this.Vault_RecoveryKeyText.Text = _recoveryKeyText;
        this.Step_Password.Visibility = Visibility.Collapsed;
        this.Step_RecoveryKey.Visibility = Visibility.Visible;
        this.Vault_Next.Visibility = Visibility.Collapsed;
        this.Vault_Finish.Visibility = Visibility.Visible;
    }

    private void Recovery_Confirmed_Changed(object sender, RoutedEventArgs e)
    {
        this.Vault_Finish.IsEnabled = this.Vault_Recovery_Confirmed.IsChecked == true;
    }

    private void Copy_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // A clipboard failure is only logged at debug level; the user sees no message.
            Clipboard.SetText(_recoveryKeyText);
        }
        catch (Exception ex)
        {
            Log.Debug("Copying the recovery key failed: {0}", ex.Message);
        }
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        SaveFileDialog dialog = new()
        {
            FileName = "FenviLio-Recovery-Key.txt",
            DefaultExt = ".txt",
            Filter = "Text (*.txt)|*.txt"
        };

        // A cancelled dialog returns false or null; only an explicit true goes on to write.
        if (dialog.ShowDialog(this) != true)
        {
            return;
        }

        try
        {
            // Writes the same sheet text that printing uses.
            File.WriteAllText(dialog.FileName, BuildKeySheet());
        }
        catch (Exception ex)
        {
            Log.Error("Saving the recovery key failed", ex);
            MessageBox.Show(this, Properties.Resources.Vault_Recovery_SaveFailed, Properties.Resources.ApplicationName,
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void Print_Click(object sender, RoutedEventArgs e)
    {
        PrintDialog printing = new();
        if (printing.ShowDialog() != true)
        {
            return;
        }

        try
        {
            Paragraph paragraph = new(new Run(BuildKeySheet()))
            {
                // The key prints in a monospaced font with fixed padding. The page width is set to
                // the printer's printable area so lines wrap within it.
                FontFamily = new FontFamily("Consolas"),
                FontSize = 14
            };
            FlowDocument document = new(paragraph)
            {
                PageWidth = printing.PrintableAreaWidth,
                PagePadding = new Thickness(50)
            };
            // The header resource also serves as the print job's description.
            printing.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, Properties.Resources.Vault_Recovery_Header);
        }
        catch (Exception ex)
        {
            // Print errors are only logged; unlike a failed save, they show no message box.
            Log.Error("Printing the recovery key failed", ex);
        }
    }

    private string BuildKeySheet()
    {
        // If the descriptor is missing, the vault id line stays blank.
        string vaultId = this.Descriptor?.ShortId ?? string.Empty;
        // Layout: header, a 40-character '=' rule, a blank line, the key, a blank line, then vault
        // id, destination, the local time the sheet is built (yyyy-MM-dd HH:mm) and the
        // explanation.
        return Properties.Resources.Vault_Recovery_Header + Environment.NewLine +
               new string('=', 40) + Environment.NewLine + Environment.NewLine +
               _recoveryKeyText + Environment.NewLine + Environment.NewLine +
               Properties.Resources.Vault_Recovery_SheetVaultId + " " + vaultId + Environment.NewLine +
               Properties.Resources.Vault_Recovery_SheetDestination + " " + _destinationRoot + Environment.NewLine +
               Properties.Resources.Vault_Recovery_SheetCreated + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.CurrentCulture) + Environment.NewLine + Environment.NewLine +
               Properties.Resources.Vault_Recovery_SheetExplanation + Environment.NewLine;
    }

    private void Finish_Click(object sender, RoutedEventArgs e)
    {
        // Finish closes with true only when both the vault and its descriptor exist.
        if (this.CreatedVault == null || this.Descriptor == null)
        {
            return;
        }

        this.DialogResult = true;
        this.Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // Cancelling after creation disposes the vault and clears both outputs, so the caller sees
        // nulls together with a false result.
        this.CreatedVault?.Dispose();
        this.CreatedVault = null;
        this.Descriptor = null;
        this.DialogResult = false;
        this.Close();
    }

    private void ShowError(string message)
    {
        this.Vault_Error.Text = message;
        this.Vault_Error.Visibility = Visibility.Visible;
    }
}
