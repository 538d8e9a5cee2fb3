/*
 * Dialog that shows and edits three byte settings, the maximum collar, winter collar and shorts
 * model, through up-down controls. The values are read from Properties.Settings.Default when the
 * window opens. They are written back and saved only when OK is pressed, and Cancel or Esc closes
 * the window without saving.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Kit_Studio_2021
{
    public partial class KitConfigSettings : Window
    {
        public KitConfigSettings()
        {
            InitializeComponent();
            this.PreviewKeyDown += new KeyEventHandler(HandleEsc);
            iudMaxCollar.Text = Properties.Settings.Default.maxCollar.ToString();
            iudMaxWinterCollar.Text = Properties.Settings.Default.maxWinterCollar.ToString();
            iudMaxShortsModel.Text = Properties.Settings.Default.maxShortsModel.ToString();
        }
        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
            // Back and Delete are marked handled in the preview pass, so they never reach the
            // up-down boxes and cannot erase their text.
            if(e.Key == Key.Back || e.Key == Key.Delete)
            {
                e.Handled = true;
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Each value passes through its string form into a byte, so byte.Parse accepts only
            // whole numbers from 0 to 255 and throws on anything else.
            Properties.Settings.Default.maxWinterCollar = byte.Parse(iudMaxWinterCollar.Value.ToString());
            Properties.Settings.Default.maxCollar = byte.Parse(iudMaxCollar.Value.ToString());
            Properties.Settings.Default.maxShortsModel = byte.Parse(iudMaxShortsModel.Value.ToString());
            Properties.Settings.Default.Save();
            Close();
        }

        private void iudMaxWinterCollar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            
        }
        private void iudMaxCollar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            
        }
        private void iudMaxShortsModel_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

        }
    }
}
