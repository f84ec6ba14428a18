/*
 * Displays one drive's volume label, root name, free space and an icon chosen by drive type. Every
 * field is written by UpdateDiskDrive, which runs only when the DiskDrive property is set to a
 * value different from the current one, so assigning the same value again does not refresh the
 * display.
 */
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.Shared.Lib.UI.Converter;
using System.Windows.Controls;

namespace MelsaRa.AutoBackup.WinApp.UI.Controls
{
    /// <summary>
    /// Interaction logic for DriveDeviceControl.xaml
    /// </summary>
    public partial class DriveDeviceControl : UserControl
    {
        private DiskDrive _DiskDrive;
        public DiskDrive DiskDrive
        {
            get { return _DiskDrive; }
            set
            {
                if (value != _DiskDrive)
                {
                    _DiskDrive = value;
                    UpdateDiskDrive();
                }
            }
        }


        public DriveDeviceControl()
        {
            InitializeComponent();
        }

        private void UpdateDiskDrive()
        {
            VolumeLabel.Text = DiskDrive.VolumeLabel;
            Root.Text = DiskDrive.Name;
            AvailableFreeSpace.Text = Converter.ConvertBytes((ulong)DiskDrive.AvailableFreeSpace, 2, true);
            // Fixed and removable drives both show the hard-disk icon and network drives show the
            // network icon; any other drive type, such as a CD-ROM, leaves both icons collapsed.
            DeviceHarddisk.Visibility = (DiskDrive.DriveType == System.IO.DriveType.Fixed || DiskDrive.DriveType == System.IO.DriveType.Removable) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            DeviceNetwork.Visibility = DiskDrive.DriveType == System.IO.DriveType.Network ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

    }
}
