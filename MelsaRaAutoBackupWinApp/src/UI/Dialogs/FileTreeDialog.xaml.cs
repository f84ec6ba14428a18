/*
 * Lets the user browse a tree of FileObject entries one folder level at a time in a data grid and
 * switch their IsEnabled flags. The constructor sorts the list and shows the root entries.
 * Double-clicking a folder with children, or pressing the parent button, calls ListFiles, which
 * rebuilds the grid and re-derives the shared tri-state checkbox. Clicking that checkbox sets
 * every listed entry at once.
 */
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.WinApp.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace MelsaRa.AutoBackup.WinApp.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for FileTreeDialog.xaml
	/// </summary>
	public partial class FileTreeDialog : Window
	{
		/// <summary>
		/// The caller's own list: the constructor sorts it in place, and at top level only entries
		/// with IsRoot are shown.
		/// </summary>
		private List<FileObject> FileList;
		/// <summary>
		/// Folder whose children are listed; null means the top level of root entries.
		/// </summary>
		private FileObject? CurrentFolder;
		/// <summary>
		/// Set only while UpdateButtons writes the checkbox state, so SetAllFileObjects returns
		/// early during that write.
		/// </summary>
		private bool UpdatingIsEnabledButton;



		public FileTreeDialog(List<FileObject> fileList)
		{
			if (fileList == null)
				throw new ArgumentNullException(nameof(fileList));

			Init();

			FileList = fileList;
			// Folders come before files, then entries are ordered by FullPath, and each listed
			// level keeps that order.
			FileList.Sort(new FileObjectComparer());
			// Null starts the view at the root entries.
			ListFiles(null);
		}

		private void Init()
		{
			InitializeComponent();
		}

		private void ListFiles(FileObject? currentFolder)
		{
			CurrentFolder = currentFolder;
			FileTreeDialog_CurrentFolder.Text = CurrentFolder != null ? CurrentFolder.FullPath : "";

			// A fresh collection for each level, and handlers are attached below to these new view
			// models only.
			var list = new System.Collections.ObjectModel.ObservableCollection<FileObjectViewModel>();
			if (currentFolder == null)
			{
				foreach (var fileObject in FileList)
				{
					if (fileObject.IsRoot)
					{
						list.Add(new FileObjectViewModel() { FileObject = fileObject });
					}
				}
			}
			else
			{
				// ToArray takes a snapshot of the children before the view models are built.
				foreach (var fileObject in currentFolder.Children.ToArray())
				{
					list.Add(new FileObjectViewModel() { FileObject = fileObject });
				}
			}

			FileObjectsDataGrid.ItemsSource = list;
			foreach (var viewModel in list)
			{
				viewModel.PropertyChanged += FileObject_ViewModel_PropertyChanged;
			}


			// Re-derives the parent button and the tri-state checkbox for the level just listed.
			UpdateButtons();
		}

		private void FileObject_ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(FileObjectViewModel.IsEnabled))
			{
				UpdateButtons();
			}
		}

		private void FileObjectsDataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (FileObjectsDataGrid.SelectedItem != null)
			{
				var viewModel = FileObjectsDataGrid.SelectedItem as FileObjectViewModel;
				if (viewModel == null) return;

				if (viewModel.IsFolder)
				{
					// Files and folders without children are ignored on double-click.
					if (viewModel.ChildrenCount > 0)
					{
						ListFiles(viewModel.FileObject);
					}
				}
			}
		}

		private void FileObjectsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		}

		private void UpdateNavigationBar()
		{
		}

		private void UpdateButtons()
		{
			// The parent button is off at the top level.
			FileTreeDialog_GoParentFolder.IsEnabled = CurrentFolder != null;

			// Go-parent rows are skipped. The value ends true or false when all listed entries
			// agree, and null when they differ or the list is empty. For example, enabled,
			// enabled, disabled gives null, which shows the checkbox as indeterminate.
			bool? SelectAllEnabled = null;
			foreach (FileObjectViewModel viewModel in FileObjectsDataGrid.Items)
			{
				if (viewModel.IsSpecialGoParent) continue;

				if (SelectAllEnabled == null)
				{
					SelectAllEnabled = viewModel.IsEnabled;
				}

				if (SelectAllEnabled != viewModel.IsEnabled)
				{
					SelectAllEnabled = null;
					break;
				}
			}

			// The flag brackets the write so that SetAllFileObjects leaves the entries unchanged
			// during it.
			UpdatingIsEnabledButton = true;
			FileObjectsDataGrid_IsEnabled.IsChecked = SelectAllEnabled;
			UpdatingIsEnabledButton = false;
		}

		private void SetAllFileObjects(bool enabled)
		{
			if (UpdatingIsEnabledButton) return;

			foreach (FileObjectViewModel viewModel in FileObjectsDataGrid.Items)
			{
				if (viewModel.IsSpecialGoParent) continue;

				viewModel.IsEnabled = enabled;
				if (viewModel.IsFolder)
				{
					foreach (var fileObject in viewModel.FileObject.Children.ToArray())
					{
						if (viewModel.FullPath == fileObject.Path)
						{
							viewModel.IsEnabled = enabled;
						}
					}
				}
			}
		}

		private void FileObjectsDataGrid_IsEnabled_Click(object sender, RoutedEventArgs e)
		{
			var btn = e.Source as CheckBox;
			if (btn == null) return;

			// A null state after the click is applied as unchecked, which disables all listed
			// entries.
			if (btn.IsChecked == null)
			{
				btn.IsChecked = false;
			}
			SetAllFileObjects(btn.IsChecked.Value != false);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{

		}

		private void FileTreeDialog_GoParentFolder_Click(object sender, RoutedEventArgs e)
		{
			if (CurrentFolder != null)
			{
				// If the parent is null, ListFiles shows the root entries again.
				CurrentFolder = CurrentFolder.Parent;
			}
			ListFiles(CurrentFolder);
		}
	}

	public class FileObjectComparer : IComparer<FileObject>
	{
		public int Compare(FileObject? a, FileObject? b)
		{
			if (a == null)
				throw new ArgumentNullException(nameof(a));
			if (b == null)
				throw new ArgumentNullException(nameof(b));

			// Folders sort before files, and entries of the same kind are ordered by FullPath in
			// the invariant culture. For example, a folder at C:\b comes before a file at C:\a.
			if (a.IsFile && b.IsFolder) return 1;
			if (a.IsFolder && b.IsFile) return -1;
			return string.Compare(a.FullPath, b.FullPath, StringComparison.InvariantCulture);
		}
	}
}
