/*
 * A modal dialog that unlocks a vault from the stored descriptor with a recovery key or a
 * password, then hands back the vault and the remember choice.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;

namespace MelsaRa.AutoBackup.WinApp.UI.Dialogs;

public partial class VaultUnlockDialog : Window
{
    private readonly VaultDescriptor _descriptor;

    public VaultUnlockDialog(VaultDescriptor descriptor, string destinationRoot)
    {
        InitializeComponent();
        _descriptor = descriptor;
        Vault_Unlock_Destination.Text = destinationRoot;
    }

    public Vault? UnlockedVault { get; private set; }
    /// <summary>
    /// Reads the checkbox live, so the caller should check it after the dialog closes.
    /// </summary>
    public bool RememberOnThisMachine => Vault_Remember.IsChecked == true;

    private void Window_Loaded(object sender, RoutedEventArgs e) => Vault_PasswordBox.Focus();

    private void Vault_PasswordBox_KeyDown(object sender, KeyEventArgs e)
    {
        // Pressing Enter in the password box runs the same path as the OK button.
        if (e.Key == Key.Enter) Ok_Click(sender, e);
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        string recoveryKey = Vault_RecoveryKeyBox.Text ?? string.Empty;
        // A recovery key that is not blank takes precedence; the password box is used only when
        // the key field is empty or whitespace.
        Vault? vault = !string.IsNullOrWhiteSpace(recoveryKey)
            ? Vault.TryUnlockWithRecoveryKey(_descriptor, recoveryKey)
            : Vault.TryUnlock(_descriptor, Vault_PasswordBox.Password);

        // On failure the dialog stays open, shows the error, and selects the password so the user
        // can retype it.
        if (vault == null)
        {
            Vault_Error.Text = Properties.Resources.Vault_Unlock_Failed;
            Vault_Error.Visibility = Visibility.Visible;
            Vault_PasswordBox.SelectAll();
            Vault_PasswordBox.Focus();
            return;
        }

        // UnlockedVault is set only here, so it stays null when the dialog is cancelled.
        UnlockedVault = vault;
        DialogResult = true;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
