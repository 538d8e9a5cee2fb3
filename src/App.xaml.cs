using System;
using System.IO;
using System.Windows;

namespace Kit_Studio_2021
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Start(object sender, StartupEventArgs e)
        {
            // The EDIT, dll and temp paths are relative to the program's folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Helpers.DeleteTempDdsFiles needs the temp folder even before any texture was converted.
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp"));
        }
    }
}
