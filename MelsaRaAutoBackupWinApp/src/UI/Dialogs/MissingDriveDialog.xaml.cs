/*
 * Asks the user how to handle a missing drive and returns the choice as a MissingDriveResult.
 * MissingDriveDialogEx.Show sets the text and caption, shows the dialog modally over the main
 * window and reads the chosen button. The dialog copies those values into its title and message
 * only when it loads, so they must be set before it is shown.
 */
using static MelsaRa.AutoBackup.LibEngine.BusinessLogic.Engine;
using MelsaRa.Shared.Lib.UI.Support;
using System.Windows;

namespace MelsaRa.AutoBackup.WinApp.UI.Dialogs
{
	public static class MissingDriveDialogEx
	{
		public static MissingDriveResult Show(string messageBoxText, string caption)
		{
			var dialog = new MissingDriveDialog()
			{
				MessageBoxText = messageBoxText,
				Caption = caption,
				Owner = Application.Current.MainWindow,
			};

			dialog.ShowDialog();
			// Each button sets DialogResult to true. Closing the window any other way leaves it
			// null, which gives None.
			if (dialog.DialogResult != null)
			{
				return dialog.MsgBoxResult;
			}
			return MissingDriveResult.None;
		}
	}

	/// <summary>
	/// Interaction logic for MissingDriveDialog.xaml
	/// </summary>
	public partial class MissingDriveDialog : Window
	{
		public MissingDriveResult MsgBoxResult { get; set; }
		public string MessageBoxText { get; set; } = string.Empty;
		public string Caption { get; set; } = string.Empty;



		public MissingDriveDialog()
		{
			InitializeComponent();
		}

		private void Retry_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			MsgBoxResult = MissingDriveResult.Retry;
			Close();
		}

		private void Ignore_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			MsgBoxResult = MissingDriveResult.Ignore;
			Close();
		}

		private void IgnoreAll_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			MsgBoxResult = MissingDriveResult.IgnoreAll;
			Close();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			InitWindow();
		}

		private void InitWindow()
		{
			Title = Caption;
			TextBlockHelper.SetFormattedText(MessageText, MessageBoxText);
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			MsgBoxResult = MissingDriveResult.Cancel;
			Close();
		}
	}
}
