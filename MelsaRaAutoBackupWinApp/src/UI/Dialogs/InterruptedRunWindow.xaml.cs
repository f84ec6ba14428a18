using System.Windows;
using System.Windows.Controls;
using MelsaRa.AutoBackup.WinApp.Logic;

namespace MelsaRa.AutoBackup.WinApp.UI.Dialogs
{
	/// <summary>
	/// Nichtmodales Prompt-Fenster unten rechts, das auf einen unterbrochenen Backup-Lauf hinweist
	/// und den Nutzer fortsetzen oder zurückstellen lässt.
	/// </summary>
	public partial class InterruptedRunWindow : Window
	{
		// Nur eine Instanz zu einer Zeit.
		private static InterruptedRunWindow? _current;



		/// <summary>Öffnet (oder aktualisiert) das Fenster passend zum aktuellen Zustand.</summary>
		public static void ShowFor(InterruptedRun interrupted)
		{
			// A missing run or one that is no longer interrupted opens nothing.
			if (interrupted == null || !interrupted.IsInterrupted)
				return;

			// schon offen? Nur nach vorne holen und neu positionieren.
			if (_current != null)
			{
				// Only one prompt exists at a time. A repeat call just brings the open one to the
				// front and moves it back into the corner.
				try
				{
					_current.Topmost = true;
					_current.PositionBottomRight();
				}
				catch { }
				return;
			}

			try
			{
				_current = new InterruptedRunWindow();
				_current.Show();
			}
			catch (Exception ex)
			{
				MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Error("Showing the interrupted-run prompt", ex);
				// Clearing the reference lets a later call try to create the window again.
				_current = null;
			}
		}

		/// <summary>Schließt das aktuell offene Fenster, falls vorhanden.</summary>
		public static void CloseCurrent()
		{
			try
			{
				_current?.Close();
			}
			catch { }
		}



		public InterruptedRunWindow()
		{
			InitializeComponent();
			DataContext = InterruptedRun.Instance;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			PositionBottomRight();
			// Subscribing to the shared instance ties this window to it until it closes.
			// Window_Closed removes the handler again.
			InterruptedRun.Instance.PropertyChanged += Interrupted_PropertyChanged;
		}

		private void Window_Closed(object? sender, EventArgs e)
		{
			InterruptedRun.Instance.PropertyChanged -= Interrupted_PropertyChanged;
			// Only the window that is still registered clears the static reference.
			if (ReferenceEquals(_current, this))
				_current = null;
		}

		private void Interrupted_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName != nameof(InterruptedRun.IsInterrupted))
				return;

			// Lauf ist nicht mehr unterbrochen - das Fenster schließt sich.
			if (!InterruptedRun.Instance.IsInterrupted)
				Close();
		}

		private void PositionBottomRight()
		{
			try
			{
				// Uses the work area, so the prompt stays above the taskbar. Height comes from
				// ActualHeight because the window sizes itself to its content.
				Rect area = SystemParameters.WorkArea;
				Left = area.Right - Width;
				Top = area.Bottom - ActualHeight;
			}
			catch
			{
			}
		}

		private void Continue_Click(object sender, RoutedEventArgs e)
		{
			InterruptedRun.Instance.Continue();
			Close();
		}

		private void Postpone_Click(object sender, RoutedEventArgs e)
		{
			InterruptedRun.Instance.Postpone();
			Close();
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			// ein gehaltener pausierter Lauf wird beim Schließen zurückgestellt, sonst bliebe er pausiert
			if (InterruptedRun.Instance.HoldsAPausedRun)
				InterruptedRun.Instance.Postpone();

			Close();
		}
	}
}
