/*
 * Shows the entries of one log file in a grid and lets the user delete that file. The grid is
 * filled from the file once the window has loaded. After the window closes, LogWasDeleted tells
 * the caller whether the delete went through.
 */
using MelsaRa.AutoBackup.WinApp.ViewModels;
using MelsaRa.Shared.Lib.UI.Dialogs;
using System.IO;
using System.Windows;

using MelsaRa.AutoBackup.WinApp.Properties;

namespace MelsaRa.AutoBackup.WinApp.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for LogDialog.xaml
	/// </summary>
	public partial class LogDialog : Window
	{
		/// <summary>
		/// True only when File.Delete returned without throwing.
		/// </summary>
		public bool LogWasDeleted { get; private set; }
		private readonly string LogFilename = "";
		private readonly LogEntryViewModelCollection LogEntryList_ViewModel = new LogEntryViewModelCollection();



		public LogDialog(string logFilename)
		{
			LogFilename = logFilename;
			InitializeComponent();
		}

		private void Log_Init()
		{
			MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Debug("Initialize log view");
			LogEntryList_ViewModel.InitListView(LogDataGrid, LogFilename);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Log_Init();
		}

		private void LogDialog_Clear_Click(object sender, RoutedEventArgs e)
		{
			if (MessageBoxEx.Show(MelsaRa.AutoBackup.WinApp.Properties.Resources.Settings_Log_Clear_Message, MelsaRa.AutoBackup.WinApp.Properties.Resources.Settings_Log_Clear_Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
			{
				try
				{
					File.Delete(LogFilename);
					LogWasDeleted = true;
				}
				catch
				{
				}
				finally
				{
					// After a confirmed clear, the dialog closes whether or not the delete worked.
					Close();
				}
			}
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

	}
}
