/*
 * Drives a WPF window that edits one kit's realUni .bin configuration, imports over it and exports
 * it. Single-kit imports read either a .bin or a kitserver config.txt over the current
 * configuration. Exports write it as text, optionally with ftex data, either with no folder given
 * or to a picked folder. Saving writes the .bin, flags the save manager's UNIPARAM entry and
 * closes a shown window, while closing asks about unsaved changes and deletes temporary DDS files.
 * A static batch path reads map.txt, walks each team's order.ini and gk_order.ini, derives each
 * kit's .bin name and path, and imports and saves each config.txt through one hidden window per
 * team.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Win32;
using System.Windows.Threading;

namespace Kit_Studio_2021
{
    /// <summary>
    /// Interaction logic for KitConfigWindow.xaml
    /// </summary>
    public partial class KitConfigWindow : Window
    {
        /// <summary>
        /// Name of the .bin being configured, shown in the title and status text; the batch import
        /// reassigns it for each kit.
        /// </summary>
        private String BinFileName { get; set; }
        /// <summary>
        /// Full .bin path passed to the text export; the batch import fills it from
        /// GetRealUniBinFileDataFromGDBName.
        /// </summary>
        private String BinFilePath { get; set; }
        private Int32 TeamID { get; set; }
        private String TeamName { get; set; }
        public KitConfigStruct KCS;
        public Boolean initialPopulation = true;
        /// <summary>
        /// Set by Save; together with changesMade it decides whether Window_Closing asks before
        /// closing.
        /// </summary>
        private bool isSaved = false;
        /// <summary>
        /// Set after an accepted import dialog; it enables the Save command and, until isSaved is
        /// set, triggers the close prompt.
        /// </summary>
        private bool changesMade = false;
        FtexManager ftexManager = new FtexManager();
        double collapsedWidth = 0;
        double expandedWidth = 0;

        /// <summary>
        /// All parameters default to empty or zero, which is how the batch import builds its hidden
        /// window before filling the properties per kit.
        /// </summary>
        public KitConfigWindow(String binFileName = "", String binFilePath = "", Int32 teamID = 0, String teamName = "")
        {
            InitializeComponent();
            // PreviewKeyDown sees Escape before any focused control can handle it, so Escape
            // closes the window from anywhere in it.
            this.PreviewKeyDown += new KeyEventHandler(HandleEsc);
            // The text export button is usable only when a gdb root is configured: a null or empty
            // setting disables it.
            splbExportTxt.IsEnabled = (Properties.Settings.Default.gdbRoot != null && Properties.Settings.Default.gdbRoot.Length > 0);
            BinFileName = binFileName;
            BinFilePath = binFilePath;
            TeamID = teamID;
            TeamName = teamName;
            KCS = new KitConfigStruct();
            initialPopulation = true;

            // Only the .bin name set at construction appears here; later property changes by the
            // batch import do not retitle the window.
            this.Title = String.Format("Configuring kit {0} - {1}", this.BinFileName, (teamName.Length > 0 ? teamName : ""));
            PopulateSleeveBadgePresets(sleeveBadgePresets);
        }

        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Defaults to Yes so that a window with no unsaved changes closes without a prompt.
            MessageBoxResult exitConfirmation = MessageBoxResult.Yes;

            if (changesMade && !isSaved)
            {
                exitConfirmation = MessageBox.Show("You haven't saved your changes. Do you really want to exit?", "WARNING", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            }
            if (exitConfirmation == MessageBoxResult.No)
            {
                // Cancelling keeps the window open and also skips the temp DDS cleanup below.
                e.Cancel = true;
            }
            else
            {
                // Runs on every accepted close, including the hidden batch window's Close.
                Helpers.DeleteTempDdsFiles();
            }
        }

        private void SaveCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The Save command, and anything bound to it, stays disabled while changesMade is
            // false.
            e.CanExecute = changesMade;
        }

        private void SaveCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Save();
        }

        private void Save()
        {
            // The .bin is written before the flags change, so if writing throws, isSaved and the
            // UNIPARAM flag stay as they were.
            WriteKitConfigFile();
            this.isSaved = true;
            // The UNIPARAM entry must exist in the current save manager's FileEntries, since the
            // indexer has no fallback here.
            MainWindow.CurrentSaveManager.FileEntries["UNIPARAM"].NeedsSaving = true;

            // The cast or the Owner access fails when the window has no MainWindow owner, as in
            // the batch import, and any such exception is swallowed.
            try
            {
                ((MainWindow)this.Owner).lblStatus.Content = String.Format("Configuration of kit {0} saved ...", this.BinFileName);
            }
            catch
            {
            }
            // Save closes the shown window. The batch import's window is never shown: it stays
            // open for the next kit and is closed once at the end.
            if (IsLoaded)
            {
                Close();
            }
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            Import();
        }

        public void Import()
        {
            OpenFileDialog ofd = new OpenFileDialog();

            ofd.RestoreDirectory = true;
            ofd.FileName = "";
            // The filter shows only .bin files whose names contain realuni.
            ofd.Filter = "Kit config files (*realuni*.bin)|*realuni*.bin";
            ofd.Title = "Select realUni kit config file to import over existing configuration ...";
            ofd.Multiselect = false;

            if (ofd.ShowDialog() == true)
            {
                this.ImportOneConfigFile(ofd.FileName);
                // changesMade is set only when a file was picked, so cancelling the dialog leaves
                // the Save command as it was.
                changesMade = true;
            }
        }

        public void ImportOneConfigFile(String aFileName)
        {
            ReadKitConfigFile(aFileName);
        }

        private void splbExportTxt_Click(object sender, RoutedEventArgs e)
        {
            // An empty folder is passed, as in the ToGDB handler; ExportKitConfigToTxt decides
            // where that goes.
            ExportOneConfigFile("");
            MessageBox.Show(this, "Export finished.", "INFO", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void splbExportTxt_ToGDB_Selected(object sender, RoutedEventArgs e)
        {
            ExportOneConfigFile("");
            MessageBox.Show(this, "Export finished.", "INFO", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void splbExportTxtAndFtex_ToGDB_Selected(object sender, RoutedEventArgs e)
        {
            // Same as the text export to the gdb root, with exportFtex set.
            ExportOneConfigFile("", true);
            MessageBox.Show(this, "Export finished.", "INFO", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void splbExportTxt_Anywhere_Selected(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog cfd = new CommonOpenFileDialog();

            cfd.Title = "Choose export folder";
            // The picker opens in the folder last chosen for a text export, and the new choice is
            // saved to settings before exporting.
            var initialPath = Properties.Settings.Default.lastUsedExportToTxtRoot;

            cfd.IsFolderPicker = true;

            cfd.InitialDirectory = initialPath;

            cfd.AddToMostRecentlyUsedList = false;
            cfd.AllowNonFileSystemItems = false;
            cfd.DefaultDirectory = initialPath;
            cfd.EnsureFileExists = true;
            cfd.EnsurePathExists = true;
            cfd.EnsureReadOnly = false;
            cfd.EnsureValidNames = true;
            cfd.Multiselect = false;
            cfd.ShowPlacesList = true;

            if (cfd.ShowDialog() == CommonFileDialogResult.Ok)
            {
                string aFolderPath = cfd.FileName;
                Properties.Settings.Default.lastUsedExportToTxtRoot = aFolderPath;
                Properties.Settings.Default.Save();

                ExportOneConfigFile(aFolderPath);
                MessageBox.Show(this, "Export finished.", "INFO", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void splbExportTxtAndFtex_Anywhere_Selected(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog cfd = new CommonOpenFileDialog();

            cfd.Title = "Choose export folder";
            var initialPath = Properties.Settings.Default.lastUsedExportToTxtRoot;

            cfd.IsFolderPicker = true;

            cfd.InitialDirectory = initialPath;

            cfd.AddToMostRecentlyUsedList = false;
            cfd.AllowNonFileSystemItems = false;
            cfd.DefaultDirectory = initialPath;
            cfd.EnsureFileExists = true;
            cfd.EnsurePathExists = true;
            cfd.EnsureReadOnly = false;
            cfd.EnsureValidNames = true;
            cfd.Multiselect = false;
            cfd.ShowPlacesList = true;

            if (cfd.ShowDialog() == CommonFileDialogResult.Ok)
            {
                string aFolderPath = cfd.FileName;
                Properties.Settings.Default.lastUsedExportToTxtRoot = aFolderPath;
                Properties.Settings.Default.Save();

                // Identical to the handler above except that exportFtex is true.
                ExportOneConfigFile(aFolderPath, true);
                MessageBox.Show(this, "Export finished.", "INFO", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void splbExportTxt_Opened(object sender, RoutedEventArgs e)
        {
            // Clearing the selection when the drop-down opens lets the same item be chosen again
            // next time, so its Selected handler can run again.
            lbExportTxt.SelectedIndex = -1;
        }

        private void ExportOneConfigFile(String toDir = "", bool exportFtex = false)
        {
            // Only unicolor entries with keys below 0x40000 are passed on, copied into a
            // SortedDictionary ordered by key.
            SortedDictionary<int, UniColorEntry> uniColorEntries = new SortedDictionary<int, UniColorEntry>(StaticStructures.UnicolorEntries.Where(item => item.Key < 0x40000).ToDictionary(item => item.Key, item => item.Value));

            ExportKitConfigToTxt(this.BinFilePath, false, uniColorEntries, exportFtex, toDir);
        }

        private void btnImportTxt_Click(object sender, RoutedEventArgs e)
        {
            ImportTxt();
        }

        public void ImportTxt()
        {
            OpenFileDialog ofd = new OpenFileDialog();

            ofd.RestoreDirectory = true;
            ofd.FileName = "";
            // Only files named exactly config.txt are listed.
            ofd.Filter = "Kitserver config file (config.txt)|config.txt";
            ofd.Title = "Select kitserver kit config file to import over existing .bin configuration ...";
            ofd.Multiselect = false;

            if (ofd.ShowDialog() == true)
            {
                this.ImportOneTxtConfigFile(ofd.FileName);
                changesMade = true;
            }
        }

        public void ImportOneTxtConfigFile(String aFileName)
        {
            ReadKitTxtConfigFile(aFileName);
        }

        public static void ImportAllKitConfigsFromTxt(ProgressBar pb)
        {
            // The map file is read in full first, so an unreadable map.txt throws here before any
            // kit is imported.
            IList<KeyValuePair<Int32, String>> teamFolders = ReadMapFile();

            ParseIniFiles(pb, teamFolders);
            // Cleared after all teams are processed, so the bar shows a definite value again.
            pb.IsIndeterminate = false;
        }

        private static IList<KeyValuePair<Int32, String>> ReadMapFile()
        {
            // Throws if the gdb root setting is null or empty; GetFullPath also resolves a
            // relative root against the current directory.
            String aGdbRoot = Path.GetFullPath(Properties.Settings.Default.gdbRoot);
            String aMapFileName = Path.Combine(aGdbRoot, "map.txt");
            IList<KeyValuePair<Int32, String>> teamFolders = new List<KeyValuePair<Int32, String>>();

            using (StreamReader sr = new StreamReader(aMapFileName, Encoding.UTF8))
            {
                while (sr.Peek() >= 0)
                {
                    String aLine = sr.ReadLine();
                    // Lines beginning with # and empty lines are skipped; any other line must be
                    // "id, folder".
                    if (!aLine.StartsWith("#") && !aLine.StartsWith("\n") && !aLine.StartsWith("\r") && !String.IsNullOrEmpty(aLine))
                    {
                        try
                        {
                            String[] aLineSplit = aLine.Split(',');
                            teamFolders.Add(new KeyValuePair<Int32, String>(Int32.Parse(aLineSplit[0].Trim()), aLineSplit[1].Split('#')[0].Replace("\"", "").Trim()));
                        }
                        catch (Exception)
                        {
                            // A bad line costs one warning box and is left out; reading continues
                            // with the next line.
                            MessageBox.Show(String.Format("Invalid map.txt line {0}.\n\nSkipping ...", aLine), "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
            }
            return teamFolders;
        }

        private static void ParseIniFiles(ProgressBar pb, IList<KeyValuePair<Int32, String>> mapEntries)
        {
            // Built once for the whole batch and used only to look up team names by map id.
            SortedDictionary<int, UniColorEntry> uniColorEntries = new SortedDictionary<int, UniColorEntry>(StaticStructures.UnicolorEntries.Where(item => item.Key < 0x40000).ToDictionary(item => item.Key, item => item.Value));

            // Counts ini files processed without exception across all teams; the bar shows half
            // this count, so a team with both ini files adds 1.
            Int32 progress = 0;
            foreach (KeyValuePair<Int32, String> teamFolder in mapEntries)
            {
                // Save leaves this unshown window open, so it serves every kit of the map entry.
                // The Close at the end still runs Window_Closing, with no confirmation prompt.
                KitConfigWindow kitConfigWindow = new KitConfigWindow("", "", 0, "");

                // Player kits come from order.ini in the team's folder under the gdb root.
                String aTeamKitsFile = Path.GetFullPath(Path.Combine(Properties.Settings.Default.gdbRoot, teamFolder.Value, "order.ini"));
                if (File.Exists(aTeamKitsFile))
                {
                    try
                    {
                        int teamId = teamFolder.Key;
                        // ReadIniFile keeps only folder names the team's unicolor entry enables,
                        // so the rest of the ini file is ignored.
                        foreach (String pkFolder in ReadIniFile(teamId, aTeamKitsFile))
                        {
                            String configPath = Path.Combine(Properties.Settings.Default.gdbRoot, teamFolder.Value, pkFolder, "config.txt");

                            // A null result, for ids that give no positive game id, skips the kit
                            // silently.
                            var fileDetails = GetRealUniBinFileDataFromGDBName(teamId, pkFolder);

                            if(fileDetails != null)
                            {
                                String binFileName = fileDetails[0];
                                String binFilePath = fileDetails[1];
                                // The window's TeamID is the derived game id, while the team name
                                // is looked up by the map id: for map id 65600, TeamID becomes 64
                                // and the name comes from entry 65600.
                                Int32 aTeamID = Int32.Parse(fileDetails[2]);

                                kitConfigWindow.BinFileName = binFileName;
                                kitConfigWindow.BinFilePath = binFilePath;
                                // This indexer throws if the team id is missing from the filtered
                                // unicolor entries. The surrounding catch then reports it and
                                // abandons the rest of this ini file.
                                kitConfigWindow.TeamName = uniColorEntries[teamId].TeamName;
                                kitConfigWindow.TeamID = aTeamID;

                                // The config.txt path is built, not checked, so a listed folder
                                // without config.txt fails inside the import and ends this ini
                                // file through the catch.
                                kitConfigWindow.ImportOneTxtConfigFile(configPath);
                                kitConfigWindow.Save();
                            }

                        }

                        progress++;
                        // Invoke at Background priority runs after pending render work, so the bar
                        // can redraw between files.
                        pb.Dispatcher.Invoke(() => pb.Value = progress / 2f, DispatcherPriority.Background);
                    }
                    catch (Exception ex)
                    {
                        // This catch also skips the progress increment for the file, so the bar
                        // under-counts when a file fails.
                        MessageBox.Show(String.Format("Could not import the kits of {0} in {1}.\n\n{2}\n\nSkipping the rest of this file ...", teamFolder.Value, aTeamKitsFile, ex.Message), "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }

                // Goalkeeper kits follow the same steps from gk_order.ini, reusing the same hidden
                // window.
                String aTeamGKKitsFile = Path.GetFullPath(System.IO.Path.Combine(Properties.Settings.Default.gdbRoot, teamFolder.Value, "gk_order.ini"));
                if (File.Exists(aTeamGKKitsFile))
                {
                    try
                    {
                        int teamId = teamFolder.Key;
                        foreach (String pkFolder in ReadIniFile(teamId, aTeamGKKitsFile))
                        {
                            String configPath = Path.Combine(Properties.Settings.Default.gdbRoot, teamFolder.Value, pkFolder, "config.txt");

                            var fileDetails = GetRealUniBinFileDataFromGDBName(teamId, pkFolder);

                            if (fileDetails != null)
                            {
                                String binFileName = fileDetails[0];
                                String binFilePath = fileDetails[1];
                                Int32 aTeamID = Int32.Parse(fileDetails[2]);

                                kitConfigWindow.BinFileName = binFileName;
                                kitConfigWindow.BinFilePath = binFilePath;
                                // The same lookup as for player kits; a missing team id ends this
                                // ini file through the catch below.
                                kitConfigWindow.TeamName = uniColorEntries[teamId].TeamName;
                                kitConfigWindow.TeamID = aTeamID;

                                kitConfigWindow.ImportOneTxtConfigFile(configPath);
                                kitConfigWindow.Save();
                            }

                        }

                        progress++;
                        pb.Dispatcher.Invoke(() => pb.Value = progress / 2f, DispatcherPriority.Background);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(String.Format("Could not import the kits of {0} in {1}.\n\n{2}\n\nSkipping the rest of this file ...", teamFolder.Value, aTeamGKKitsFile, ex.Message), "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }

                // Closing the never-shown window after both ini files runs the temp DDS cleanup
                // once per map entry.
                kitConfigWindow.Close();
            }
        }

        private static String[] GetRealUniBinFileDataFromGDBName(int teamID, String pkFolder)
        {
            Int32 gameId;
            // Ids from 65536 to 131071 lose 65536, so 65600 gives game id 64; ids of 131072 or
            // more give -1 and ids below 65536 are used as they are.
            if (teamID >= 65536)
            {
                gameId = teamID - 65536;
                if (gameId >= 65536)
                {
                    gameId = -1;
                }
            }
            else
            {
                gameId = teamID;
            }

            // Game id 0, and so team ids 0 and 65536, return null as well as the -1 case.
            if (gameId > 0)
            {
                Byte kitType;
                // These folder names map to the kit types used in unicolor entries: p1 to p9
                // become 0 to 8, and g1 and g2 become 16 and 17. They are the inverse of the names
                // built in GetUnicolorEnabledNames, in any case, and any other name becomes 255.
                switch (pkFolder.ToLower())
                {
                    case "p1":
                        kitType = 0;
                        break;
                    case "p2":
                        kitType = 1;
                        break;
                    case "p3":
                        kitType = 2;
                        break;
                    case "p4":
                        kitType = 3;
                        break;
                    case "p5":
                        kitType = 4;
                        break;
                    case "p6":
                        kitType = 5;
                        break;
                    case "p7":
                        kitType = 6;
                        break;
                    case "p8":
                        kitType = 7;
                        break;
                    case "p9":
                        kitType = 8;
                        break;
                    case "g1":
                        kitType = 16;
                        break;
                    case "g2":
                        kitType = 17;
                        break;
                    default:
                        kitType = 255;
                        break;
                }
                // The name is the game id, a type prefix, a GK-or-player part with a kit number
                // and the suffix _realUni.bin, each part coming from StaticStructures for this
                // game id, team id and kit type.
                string aFileName = gameId + "_" + StaticStructures.getKitConfigFileTypePrefix(gameId, teamID, kitType)
                    + "_" + StaticStructures.getKitConfigFileGkOrPlayer(kitType) + StaticStructures.getKitConfigFileNumber(kitType) + "_realUni.bin";

                // The .bin lives in a folder named after the game id under the kit configs root of
                // the global root.
                var aPath = Path.GetFullPath(Path.Combine(Properties.Settings.Default.globalRoot, PathRoots.kit_configs_root, String.Format("{0}", gameId), aFileName));
                // The game id is returned as text, and ParseIniFiles parses it back with
                // Int32.Parse.
                return new String[] { aFileName, aPath, gameId.ToString()};
            }

            return null;
        }

        private static IList<String> ReadIniFile(int teamId, String iniPath)
        {
            IList<String> aTeamKitPkFolders = new List<String>();

            // A team without a unicolor entry yields no names, so none of its ini lines are kept.
            IList<string> aUnicolorEnabledNames = GetUnicolorEnabledNames(teamId);

            using (StreamReader sr = new StreamReader(iniPath, Encoding.UTF8))
            {
                while (sr.Peek() >= 0)
                {
                    String aLine = sr.ReadLine();
                    // Each line is compared lower-cased but not trimmed, and is kept in its
                    // original casing, in file order, duplicates included.
                    if (aUnicolorEnabledNames.Contains(aLine.ToLower()))
                        aTeamKitPkFolders.Add(aLine);
                }
            }

            return aTeamKitPkFolders;
        }

        private static IList<String> GetUnicolorEnabledNames(int teamId)
        {
            var result = new List<String>();
            // Uses the same below-0x40000 filter as the export and batch import, so teams outside
            // it have no enabled names.
            SortedDictionary<int, UniColorEntry> uniColorEntries = new SortedDictionary<int, UniColorEntry>(StaticStructures.UnicolorEntries.Where(item => item.Key < 0x40000).ToDictionary(item => item.Key, item => item.Value));

            if (uniColorEntries.ContainsKey(teamId))
            {
                var uceTeam = uniColorEntries[teamId];
                foreach (var kitEntry in uceTeam.KitEntries)
                {
                    // Kit type 0 becomes p1 and 8 becomes p9.
                    if (kitEntry.KitType <= 8)
                    {
                        result.Add("p" + (kitEntry.KitType + 1).ToString().ToLower());
                    }
                    else if (kitEntry.KitType == 16 || kitEntry.KitType == 17)
                    {
                        // Kit type 16 becomes g1 and 17 becomes g2; every other kit type adds no
                        // name.
                        result.Add("g" + (kitEntry.KitType - 15).ToString().ToLower());
                    }
                }
            }

            return result;
        }
    }
}
