/*
 * Menu and button handlers around kit config files. The game root is picked and saved in the user
 * settings, and the GDB and kit config dialogs are opened. A kit config file name and path are
 * built from a team and a kit type. One kit's config is opened from disk or from the
 * UniformParameter.bin data. All kit configs are exported to, or imported from, the GDB folder.
 * Badge edits flag BADGEDATA for saving.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Kit_Studio_2021
{
    public partial class MainWindow : Window
    {
        private void miSettings_Click(object sender, RoutedEventArgs e)
        {
            string localRoot = Properties.Settings.Default.globalRoot;
            var dlg = new CommonOpenFileDialog()
            {
                Title = "Choose the game root folder (the folder of EDIT00000000 and common)",
                IsFolderPicker = true,
                InitialDirectory = localRoot,
                DefaultDirectory = localRoot,
                EnsurePathExists = true
            };

            // On cancel the stored root is kept; on OK it is written and saved at once.
            if (dlg.ShowDialog(this) == CommonFileDialogResult.Ok)
            {
                Properties.Settings.Default.globalRoot = dlg.FileName;
                Properties.Settings.Default.Save();
                lblStatus.Content = "Game root folder set to " + dlg.FileName;
            }
        }

        private void miGdbSettings_Click(object sender, RoutedEventArgs e)
        {
            new GdbSettings() { Owner = this }.ShowDialog();
        }

        private void miKitConfigSettings_Click(object sender, RoutedEventArgs e)
        {
            new KitConfigSettings() { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// The kit config file's name and full path, built as cbKitType_SelectionChanged builds them.
        /// </summary>
        private string[] GetKitConfigFileNameAndPath(UniColorEntry team, byte kitType)
        {
            // Example: RealId 123 and kit type 16, with a TeamId whose bits 14 to 16 are not 4,
            // give "123_DEF_GK1st_realUni.bin"; kit type 2 gives "123_DEF_3rd_realUni.bin".
            string name = team.RealId.ToString() + "_" + StaticStructures.getKitConfigFileTypePrefix(team.RealId, team.TeamId, kitType) +
                "_" + StaticStructures.getKitConfigFileGkOrPlayer(kitType) + StaticStructures.getKitConfigFileNumber(kitType) + "_realUni.bin";
            // Element 0 is the bare name and element 1 is the absolute path under the team's
            // RealId folder. If globalRoot is empty, GetFullPath resolves the relative path
            // against the current directory.
            return new string[] { name, Path.GetFullPath(Path.Combine(Properties.Settings.Default.globalRoot, PathRoots.kit_configs_root, team.RealId.ToString(), name)) };
        }

        private void btnKitConfig_Click(object sender, RoutedEventArgs e)
        {
            // The button sits in a kit row, so its DataContext is that row's KitEntry.
            KitEntry kit = (KitEntry)((Button)sender).DataContext;
            UniColorEntry team = ((KeyValuePair<int, UniColorEntry>)lvLicensedTeams.SelectedValue).Value;
            string[] kitConfigFile = GetKitConfigFileNameAndPath(team, kit.KitType);

            // The file comes first; a kit that has none yet is read from the loaded UniformParameter.bin.
            byte[] data = null;
            // A file on disk takes precedence. The UniformParameter lookup uses only the bare file
            // name as its key.
            if (File.Exists(kitConfigFile[1]))
                data = File.ReadAllBytes(kitConfigFile[1]);
            else if (UniformParameter.Entries.ContainsKey(kitConfigFile[0]))
                data = UniformParameter.Entries[kitConfigFile[0]];
            if (data == null)
            {
                MessageBox.Show(string.Format("Kit config {0} exists neither as a file nor in UniformParameter.bin.", kitConfigFile[0]), "INFO", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // A team without a name is passed as "", so the window never receives null.
            KitConfigWindow kitConfigWindow = new KitConfigWindow(kitConfigFile[0], kitConfigFile[1], team.TeamId, team.TeamName ?? "") { Owner = this };
            // The data is loaded before ShowDialog because ShowDialog blocks until the window
            // closes.
            kitConfigWindow.LoadKitConfig(data);
            kitConfigWindow.ShowDialog();
        }

        private bool IsGdbRootSet()
        {
            // Only checks that the setting is not empty; it does not check whether the folder
            // exists.
            if (Properties.Settings.Default.gdbRoot.Length > 0)
                return true;
            MessageBox.Show("Choose the GDB folder first in 'Settings > GDB settings'.", "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        private void btnExportAllKitConfigs_Click(object sender, RoutedEventArgs e)
        {
            if (!IsGdbRootSet())
                return;
            // Only entries whose key is below maskUnlicensedRegular are exported. The filtered
            // copy is also passed to each export call.
            SortedDictionary<int, UniColorEntry> uniColorEntries = new SortedDictionary<int, UniColorEntry>(StaticStructures.UnicolorEntries.Where(item => item.Key < maskUnlicensedRegular).ToDictionary(item => item.Key, item => item.Value));

            int exported = 0;
            foreach (UniColorEntry team in uniColorEntries.Values)
            {
                foreach (KitEntry kit in team.KitEntries)
                {
                    string binFilePath = GetKitConfigFileNameAndPath(team, kit.KitType)[1];
                    // The && short-circuits, so export is not attempted for a kit without a file.
                    // The count grows only when the export returns true.
                    if (File.Exists(binFilePath) && KitConfigWindow.ExportKitConfigToTxt(binFilePath, true, uniColorEntries, chkIncludeFtexToo.IsChecked == true, ""))
                        exported++;
                }
            }

            lblStatus.Content = string.Format("{0} kit configs exported to GDB.", exported);
            MessageBox.Show(string.Format("{0} kit configs exported to GDB folder {1}.", exported, Properties.Settings.Default.gdbRoot), "INFO", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnImportAllKitConfigs_Click(object sender, RoutedEventArgs e)
        {
            if (!IsGdbRootSet())
                return;
            string mapFile = Path.Combine(Properties.Settings.Default.gdbRoot, "map.txt");
            if (!File.Exists(mapFile))
            {
                MessageBox.Show("map.txt not found in the GDB folder.", "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The import counts about one step per team of map.txt.
            pbImportAllKitConfigs.Value = 0;
            // Blank lines and lines starting with "#" are not counted. The test is on the
            // untrimmed line, so an indented "#" line is counted. Math.Max keeps the range at
            // least 1 for an empty map.
            pbImportAllKitConfigs.Maximum = Math.Max(1, File.ReadLines(mapFile).Count(line => line.Trim() != "" && !line.StartsWith("#")));
            KitConfigWindow.ImportAllKitConfigsFromTxt(pbImportAllKitConfigs);

            lblStatus.Content = "Kit configs imported from GDB.";
            MessageBox.Show("Kit configs imported from GDB.\n\nDon't forget to save the actual changes via 'File > Save ...'", "INFO", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void udBadgeID_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Filling a new row changes the value from null; only later changes are the user's edits.
            if (e.OldValue != null && !e.OldValue.Equals(e.NewValue))
            {
                // Marks BADGEDATA so the next save writes the badge file.
                CurrentSaveManager.FileEntries["BADGEDATA"].NeedsSaving = true;
            }
        }
    }
}
