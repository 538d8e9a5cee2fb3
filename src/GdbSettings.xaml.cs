/*
 * Dialog that loads the GDB export folder, three custom names and the league-name checkbox from
 * the application settings into its controls. The folder is chosen with a folder picker and saved
 * at once. The names and checkbox are written only when OK is pressed, and Cancel or Esc closes
 * the window without writing them. All values live in Properties.Settings.Default and persist
 * through Save.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Kit_Studio_2021
{
    /// <summary>
    /// Interaction logic for GdbSettings.xaml
    /// </summary>
    public partial class GdbSettings : Window
    {
        public GdbSettings()
        {
            InitializeComponent();
            // PreviewKeyDown sees Esc before any focused control does, so Esc closes the window
            // wherever the focus is.
            this.PreviewKeyDown += new KeyEventHandler(HandleEsc);
            txtGDBExportFolder.Text = Properties.Settings.Default.gdbRoot;
            txtPEUCustomName.Text = Properties.Settings.Default.peuCustomName;
            txtPLACustomName.Text = Properties.Settings.Default.plaCustomName;
            txtPASCustomName.Text = Properties.Settings.Default.pasCustomName;
            chkLoadLeagueNamesFromEdit.IsChecked = Properties.Settings.Default.loadLeagueNamesFromEdit;
        }
        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Saves everything except the folder, which the picker has already saved. The folder text
        /// box is not read here.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.peuCustomName = txtPEUCustomName.Text;
            Properties.Settings.Default.plaCustomName = txtPLACustomName.Text;
            Properties.Settings.Default.pasCustomName = txtPASCustomName.Text;
            Properties.Settings.Default.loadLeagueNamesFromEdit = (bool)chkLoadLeagueNamesFromEdit.IsChecked;
            Properties.Settings.Default.Save();
            Close();
        }

        private void btnChooseGDBExportFolder_Click(object sender, RoutedEventArgs e)
        {
            string localRoot = Properties.Settings.Default.gdbRoot;
            // Starts in the current gdbRoot and allows picking only one existing file-system
            // folder.
            var dlg = new CommonOpenFileDialog()
            {
                Title = "Choose GDB root folder for kit exports",
                IsFolderPicker = true,
                InitialDirectory = localRoot,

                AddToMostRecentlyUsedList = false,
                AllowNonFileSystemItems = false,
                DefaultDirectory = localRoot,
                EnsurePathExists = true,
                EnsureReadOnly = true,
                EnsureValidNames = true,
                Multiselect = false,
                ShowPlacesList = true
            };

            // On OK the choice is saved at once, so it is kept even if the window is cancelled
            // afterwards. Cancelling the picker changes nothing.
            if (dlg.ShowDialog(this) == CommonFileDialogResult.Ok)
            {
                var folder = dlg.FileName;
                Properties.Settings.Default.gdbRoot = folder;
                Properties.Settings.Default.Save();
                txtGDBExportFolder.Text = Properties.Settings.Default.gdbRoot;
            }
        }
    }
}
