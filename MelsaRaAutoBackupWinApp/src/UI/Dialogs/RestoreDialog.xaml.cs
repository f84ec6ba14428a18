/*
 * Runs a three-step restore wizard: the user picks a target folder, chooses which backed-up files
 * to restore, then reviews a summary before finishing. The caller must set FilesToRestore and
 * BackupSetSourcePath before the window loads, because loading already computes statistics over
 * the list. Every user action (load, browse, typing in the path, file selection, step navigation)
 * ends in UpdateDialog, which rechecks the target folder and drive, asks UpdateStats for the
 * selected byte total, compares it with free space and then sets the buttons. DialogResult becomes
 * true via OK or Next on the last step, and false via Close.
 */
using System.Windows;

using System.Windows.Controls;

using MelsaRa.AutoBackup.LibEngine;

using MelsaRa.AutoBackup.LibEngine.BusinessLogic;


using MelsaRa.AutoBackup.LibUI.UIElements;

using MelsaRa.AutoBackup.WinApp.Properties;

using MelsaRa.Shared.Lib.Base.FileEx;

using MelsaRa.Shared.Lib.UI.Converter;

using MelsaRa.Shared.Lib.UI.Support;

using System;

using System.Collections.Generic;

using System.IO;





using System.Windows.Controls.Primitives;



using System.Windows.Input;

using Control = System.Windows.Controls.Control;

using Grid = System.Windows.Controls.Grid;

using Point = System.Windows.Point;

using TabControl = System.Windows.Controls.TabControl;

using TextBox = System.Windows.Controls.TextBox;

using ToolTip = System.Windows.Controls.ToolTip;

using Binding = System.Windows.Data.Binding;

using Orientation = System.Windows.Controls.Orientation;

using Path = System.Windows.Shapes.Path;



namespace MelsaRa.AutoBackup.WinApp.UI.Dialogs

{
    /// <summary>

    /// Interaction logic for RestoreDialog.xaml

    /// </summary>

    public partial class RestoreDialog : Window

    {

        /// <summary>
        /// The list whose entries are counted by UpdateStats; only entries with IsFile set count,
        /// and IsEnabled marks an entry as selected for restore.
        /// </summary>
        public List<FileObject>? FilesToRestore { get; set; }

        /// <summary>
        /// Only shown as text in the summary step; nothing else in this dialog reads it.
        /// </summary>
        public string? BackupSetSourcePath { get; set; }



        public RestoreDialog()

        {

            Init();

        }



        /// <summary>
        /// Centres the dialog over the main window when one exists; any exception while setting the
        /// owner is swallowed, so the dialog then opens with default placement.
        /// </summary>
        private void Init()

        {



            InitializeComponent();

            try

            {

                if (System.Windows.Application.Current.MainWindow != null)

                {

                    this.Owner = Application.Current.MainWindow;

                    this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                }

            }

            catch

            {

            }

            

        }



        /// <summary>

        /// The user has clicked OK and desires to close the Dialog

        /// </summary>

        /// <param name="sender"></param>

        /// <param name="e"></param>

        private void OK_Click(object sender, RoutedEventArgs e)

        {

            this.DialogResult = true;

            Close();

        }



        /// <summary>

        /// The user has clicked Close and desires to close the Dialog

        /// </summary>

        /// <param name="sender"></param>

        /// <param name="e"></param>

        private void Close_Click(object sender, RoutedEventArgs e)

        {

            this.DialogResult = false;

            Close();

        }



        /// <summary>

        /// Prepares the wizard when the dialog has been loaded

        /// </summary>

        /// <param name="sender"></param>

        /// <param name="e"></param>

        private void Window_Loaded(object sender, RoutedEventArgs e)

        {

            // Tab headers are hidden so the steps can only be changed through Next and Previous,
            // which keeps WizardLogic in control of the order.
            ControlBase.HideTabControlHeader(Wizard);

            Wizard.SelectedIndex = 0;

            

            // Set the focus on the textbox and place caret at end of text (default removes focus when dialog is opened)

            TargetPath.CaretIndex = TargetPath.Text.Length;

            System.Windows.Input.FocusManager.SetFocusedElement(this, TargetPath);



            // Runs once on load so the buttons, drive info and selection status match the initial
            // path and file list before any user input.
            UpdateDialog();

        }

               

        private void Target_BrowseForFolderButton_Click(object sender, RoutedEventArgs e)

        {

            // A cancelled browse leaves the current path untouched; the dialog is refreshed either
            // way.
            if (Browse(out string selectedPath))

            {

                TargetPath.Text = selectedPath;

            }



            UpdateDialog();

        }



        private void SelectFiles_Button_Click(object sender, RoutedEventArgs e)

        {

            // The same list instance is handed over, and the refresh after the modal dialog closes
            // recounts whatever selection state the entries now hold.
            FileTreeDialog fileTreeDialog = new(FilesToRestore!) { Owner = this };

            fileTreeDialog.ShowDialog();



            UpdateDialog();

        }



        private bool Browse(out string selectedPath)

        {

            // Open the folder dialog and return the selected path

            selectedPath = FileDialogs.BrowseForFolder("") ?? string.Empty;

            // An empty string stands for a cancelled dialog, so false means "no folder chosen".
            return !string.IsNullOrEmpty(selectedPath);

        }



        /// <summary>
        /// Sums count and size over file entries only, splitting them into selected and not
        /// selected, and returns the selected byte count for the free-space check. Example: files
        /// of 10, 20 and 30 bytes with the first two enabled give 2 selected (30 bytes) and 1 not
        /// selected (30 bytes), so the "Selected" status is used.
        /// </summary>
        private long UpdateStats()

        {

            long filesTotal = 0, filesSelected = 0;

            long lengthTotal = 0, lengthSelected = 0;



            // Get selected/notselected/total bytes and files

            foreach (FileObject fileObject in FilesToRestore!)

            {

                if (fileObject.IsFile)

                {

                    filesTotal++;

                    lengthTotal += fileObject.Length;



                    if (fileObject.IsEnabled)

                    {

                        filesSelected++;

                        lengthSelected += fileObject.Length;

                    }

                }

            }



            // Get status lable

            string selectFilesStatus = string.Empty;



            // This case also covers an empty list or a list of only directories, so the user
            // always sees the "none" text rather than "all 0 files".
            if (filesSelected == 0)

            {

                selectFilesStatus = Properties.Resources.RestoreDialog_SelectFiles_Status_None;

            }

            else if (filesTotal == filesSelected)

            {

                selectFilesStatus = string.Format(Properties.Resources.RestoreDialog_SelectFiles_Status_All,

                    filesTotal, Converter.ConvertBytes(lengthTotal, 2, true));

            }

            else

            {

                selectFilesStatus = string.Format(Properties.Resources.RestoreDialog_SelectFiles_Status_Selected,

                    filesSelected,

                    Converter.ConvertBytes(lengthSelected, 2, true),

                    filesTotal - filesSelected,

                    Converter.ConvertBytes(lengthTotal - lengthSelected, 2, true));

            }



            // Set through TextBlockHelper rather than Text, so the resource string may carry
            // formatting.
            TextBlockHelper.SetFormattedText(RestoreDialog_SelectFiles_Status, selectFilesStatus);



            // Update summary

            RestoreDialog_Summary_Source.Text = BackupSetSourcePath;

            RestoreDialog_Summary_Target.Text = TargetPath.Text;

            RestoreDialog_Summary_SelectedFiles.Text = string.Format(Properties.Resources.RestoreDialog_Summary_SelectedFiles_Template,

                filesSelected,

                Converter.ConvertBytes(lengthSelected, 2, true));



            return lengthSelected;

        }



        /// <summary>
        /// Checks the path first, because free space is only known when the target is usable; the
        /// selection stats are compared against that free space afterwards.
        /// </summary>
        private void UpdateDialog()

        {

            // Adjust GUI depending on target path

            bool DirectoryExists = FileOps.DirectoryExists(TargetPath.Text);

            bool canDirectoryBeCreated = FileOps.CanDirectoryBeCreated(TargetPath.Text);

            // Stays 0 whenever the drive cannot be determined, which makes any non-empty selection
            // count as too large below.
            long targetPath_AvailableFreeSpace = 0;



            if (canDirectoryBeCreated)

            {

                DriveInfo? driveInfo = FileOps.GetDriveInfo(TargetPath.Text);

                if (driveInfo != null)

                {

                    targetPath_AvailableFreeSpace = driveInfo.AvailableFreeSpace;

                    string driveName = FileOps.RemoveLastDirectorySeparator(driveInfo.RootDirectory.ToString());



                    RestoreDialog_Target_DriveInfo.Text = string.Format(Properties.Resources.RestoreDialog_Target_DriveInfo_Template,

                        driveName, Converter.ConvertBytes(targetPath_AvailableFreeSpace, 2, true));

                }

                else

                {

                    // Without drive information the target is treated as unusable, which hides the
                    // drive line and disables Next.
                    canDirectoryBeCreated = false;

                }

            }



            // Assign visibility

            RestoreDialog_Target_FolderWillBeCreated.Visibility = canDirectoryBeCreated && !DirectoryExists ? Visibility.Visible : Visibility.Collapsed;

            // When hidden, the drive text keeps its value from an earlier call, since it is only
            // rewritten when drive info is found.
            RestoreDialog_Target_DriveInfo.Visibility = canDirectoryBeCreated ? Visibility.Visible : Visibility.Collapsed;



            // Select Files stage - Get the stats and validate if there is enough space and files are selected

            long total_LengthSelected = UpdateStats();

            // Example: with an unusable path the free space is 0, so selecting even 1 byte shows
            // the warning; with nothing selected 0 > 0 is false and the warning stays hidden.
            bool isBackupDriveTooSmall = total_LengthSelected > targetPath_AvailableFreeSpace;

            RestoreDialog_SelectFiles_NotEnoughDiskSpace.Visibility = isBackupDriveTooSmall ? Visibility.Visible : Visibility.Collapsed;



            // The second flag requires at least one selected byte that fits on the drive;
            // UpdateButtons applies it only on the file-selection step.
            UpdateButtons(canDirectoryBeCreated, !isBackupDriveTooSmall && total_LengthSelected > 0);

        }



        private void TargetPath_TextChanged(object sender, TextChangedEventArgs e)

        {

            UpdateDialog();

        }



        /// <summary>
        /// Collapses every tab item container of the wizard, which hides the headers while the tab
        /// contents stay usable.
        /// </summary>
        private void HideTabControlHeader()

        {

            Style ItemContainerStyle = new();

            ItemContainerStyle.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));

            Wizard.ItemContainerStyle = ItemContainerStyle;

        }



        private void Next_Click(object sender, RoutedEventArgs e)

        {

            WizardLogic(+1);

        }



        private void Previous_Click(object sender, RoutedEventArgs e)

        {

            WizardLogic(-1);

        }



        /// <summary>
        /// Moves one step by selecting the neighbouring tab: Previous on the first step does
        /// nothing, and Next on the last step closes the dialog with a true result. The refresh at
        /// the end keeps the buttons in line with the new step.
        /// </summary>
        private void WizardLogic(int increment)

        {

            if (increment == -1)

            {

                if (Step3.IsSelected == true)

                {

                    Step2.IsSelected = true;

                }

                else if (Step2.IsSelected == true)

                {

                    Step1.IsSelected = true;

                }

            }

            else

            {

                if (Step1.IsSelected == true)

                {

                    Step2.IsSelected = true;

                }

                else if (Step2.IsSelected == true)

                {

                    Step3.IsSelected = true;

                }

                else if (Step3.IsSelected == true)

                {

                    DialogResult = true;

                    Close();

                }

            }

            UpdateDialog();

        }



        /// <summary>
        /// On the file-selection step Next needs both a usable target and a valid selection; on the
        /// other steps only the target matters. Any exception here is swallowed, which leaves the
        /// buttons in their previous state.
        /// </summary>
        private void UpdateButtons(bool nextEnabled, bool nextEnabled_Step2)

        {

            try

            {

                // Wizard.SelectedIndex 0 is the first step, so Previous is disabled only there.
                Previous.IsEnabled = Wizard.SelectedIndex > 0;



                if (Step2.IsSelected == true)

                {

                    Next.IsEnabled = nextEnabled && nextEnabled_Step2;

                }

                else

                {

                    Next.IsEnabled = nextEnabled;

                }



                if (Step3.IsSelected == true)

                {

                    // On the last step the Next button acts as Finish, matching WizardLogic
                    // closing the dialog on that step.
                    Next.Content = Properties.Resources.Wizard_Finish;

                }

                else

                {

                    Next.Content = Properties.Resources.Wizard_Next;

                }

            }

            catch

            {

            }

        }

    }

}
