using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Kit_Studio_2021
{
    /// <summary>
    /// Shows the EDIT file's exe and DP version numbers and lets the user change them. Cancel gives
    /// back the versions it was given.
    /// </summary>
    public partial class EditVersionsWindow : Window
    {
        public EditFileVersions EditFileVersions { get; private set; }

        public EditVersionsWindow(EditFileVersions editFileVersions)
        {
            InitializeComponent();
            EditFileVersions = editFileVersions;
            txtExeVer.Text = editFileVersions.ExeVer;
            txtDpVer.Text = editFileVersions.DpVer;
        }

        private void txtVersion_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !e.Text.All(char.IsDigit);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // ChangeEditFileVersions writes each version with uint.Parse.
            uint exeVer, dpVer;
            if (!uint.TryParse(txtExeVer.Text, out exeVer) || !uint.TryParse(txtDpVer.Text, out dpVer))
            {
                MessageBox.Show(this, "Versions must be whole numbers.", "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            EditFileVersions = new EditFileVersions(exeVer.ToString(), dpVer.ToString());
            DialogResult = true;
        }
    }
}
