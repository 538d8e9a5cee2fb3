/*
 * Adds licensed UniColor entries, filters four list views as the user types, and exports or
 * imports one team's TeamColor or UniColor record, all over the shared StaticStructures
 * dictionaries. Adding checks a typed team ID against the competition mask ranges, the existing
 * UniColor entries and the loaded Teams. It then inserts an all-white placeholder entry, rebinds
 * the licensed list and flags UNICOLOR for saving. Filtering swaps a list's ItemsSource for a
 * case-insensitive query and clears the selection and detail pane when the old row drops out.
 * Export and import reach the right-clicked row through the context menu, and an import also flags
 * its file for saving.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.SharpZipLib.Zip;
using Kit_Studio_2021.Properties;
using Wintellect.PowerCollections;
using System.Security.Cryptography;

namespace Kit_Studio_2021
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds a licensed UniColor entry from the ID typed in txtAddTeamId. The ID is split into
        /// a competition suffix and a realId, checked in a fixed order, and added only if every
        /// check passes; each failed check shows a warning and changes nothing.
        /// </summary>
        private void btnAddUniColorEntry_Click(object sender, RoutedEventArgs e)
        {
            // An empty box or text that is not a number gives -1, which falls into the first range
            // below and is rejected right after the ranges are worked out.
            int newTeamId = int.TryParse(txtAddTeamId.Text, out int parsedTeamId) ? parsedTeamId : -1;
            string competitionType = "";
            int realId;
            // The branches are tested in order, so each range runs from one mask up to the next.
            // For example, an ID of maskACL + 5 gives realId 5 and the suffix " (ACL)", while any
            // ID below maskLibertadores is used unchanged.
            if (newTeamId < maskLibertadores)
            {
                realId = newTeamId;
                competitionType = "";
            }
            else if (newTeamId < maskACL)
            {
                competitionType = " (LIBERTADORES)";
                realId = newTeamId - maskLibertadores;
            }
            else if (newTeamId < maskSudamOld)
            {
                competitionType = " (ACL)";
                realId = newTeamId - maskACL;
            }
            else if (newTeamId < maskSudamNew)
            {
                competitionType = " (SUDAMERICANA 2015)";
                realId = newTeamId - maskSudamOld;
            }
            else if (newTeamId < maskUnlicensedRegular)
            {
                competitionType = " (SUDAMERICANA 2016)";
                realId = newTeamId - maskSudamNew;
            }
            else
            {
                competitionType = "";
                realId = newTeamId; // Will not be used due to condition below
            }

            // The range split runs before validation so that realId and competitionType are ready
            // for the "does not exist" message further down.
            if (newTeamId == -1)
            {
                MessageBox.Show("Please enter valid team ID", "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // IDs from maskUnlicensedRegular up are the unlicensed range, so the largest accepted
            // ID is maskUnlicensedRegular - 1.
            if (newTeamId >= maskUnlicensedRegular)
            {
                MessageBox.Show(string.Format("Largest Team ID allowed is {0}", (maskUnlicensedRegular - 1).ToString()), "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // This check looks at the TeamId stored in each value but reads the name by dictionary
            // key, so it relies on entries being keyed by their own TeamId.
            if (StaticStructures.UnicolorEntries.Any(pair => pair.Value.TeamId == newTeamId))
            {
                MessageBox.Show(string.Format("Cannot add this entry because entry for team with ID {0} ({1}) already exists in UniColor.bin",
                    newTeamId.ToString(),
                    StaticStructures.UnicolorEntries[newTeamId].TeamName),
                    "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Catches a team that is already in the unlicensed range under this ID as its RealId.
            // The name and fake ID shown are read from key newTeamId + maskUnlicensedRegular.
            if (StaticStructures.UnicolorEntries.Any(pair => pair.Value.RealId == newTeamId))
            {
                MessageBox.Show(string.Format("Cannot add this entry because unlicensed entry for team with ID {0} ({1}, Fake ID: {2}) already exists in UniColor.bin" + 
                    "\n\nYou might want to convert existing entry to licensed.",
                    newTeamId.ToString(),
                    StaticStructures.UnicolorEntries[newTeamId + maskUnlicensedRegular].TeamName,
                    StaticStructures.UnicolorEntries[newTeamId + maskUnlicensedRegular].TeamId),
                    "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The team must be in Teams under the typed ID itself or under the ID minus any one
            // competition mask. For example, maskLibertadores + 7 passes if Teams has key 7 or key
            // maskLibertadores + 7.
            if (!StaticStructures.Teams.Any(pair => 
                (pair.Key == newTeamId) || 
                (pair.Key == newTeamId - maskACL) ||
                (pair.Key == newTeamId - maskLibertadores) ||
                (pair.Key == newTeamId - maskSudamOld) ||
                (pair.Key == newTeamId - maskSudamNew)
            ))
            {
                MessageBox.Show(string.Format("Cannot add this entry because team with Real ID {1} (your ID: {0}, Competition type: {2}) does not exist in your Team.bin through Team6.bin files." +
                    "\n\nAdd new teams to Team files first using other external tools, then reopen Kit Studio to add this entry.",
                    newTeamId.ToString(),
                    realId.ToString(),
                    competitionType.Trim()),
                    "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Every kit of the new entry starts with opaque white as both of its colors.
            Color fakeColor = new Color();
            fakeColor.A = 255;
            fakeColor.R = 255;
            fakeColor.G = 255;
            fakeColor.B = 255;

            // Stays empty for Libertadores and Sudamericana IDs, so their entry name and status
            // message carry only the suffix, or nothing.
            string teamName = "";

            // A name is looked up only for plain IDs and ACL IDs. Other competition ranges keep an
            // empty name, so the entry shows just the competition suffix. The ACL branch indexes
            // Teams by the full ID, or by realId when only that one is in Teams.
            if (newTeamId < maskLibertadores)
            {
                teamName = StaticStructures.Teams[realId].ElementAt(0).Value == null ? null : StaticStructures.Teams[realId].ElementAt(0).Value.ElementAt(0).ToString();
            }
            else if (newTeamId >= maskACL && newTeamId < maskSudamOld)
            {
                int aclTeamKey = StaticStructures.Teams.ContainsKey(newTeamId) ? newTeamId : realId;
                teamName = StaticStructures.Teams[aclTeamKey].ElementAtOrDefault(0).Value == null ? null : StaticStructures.Teams[aclTeamKey].ElementAt(0).Value.ElementAt(0).ToString();
            }

            // The placeholder entry has ten kit slots. The first three get the codes 0, 1 and 16,
            // the other seven get 255, and all are white.
            UniColorEntry newEntry = new UniColorEntry(newTeamId, realId, 3, teamName + competitionType, new List<KitEntry>(10) {
                new KitEntry(0, 0, fakeColor, fakeColor),
                new KitEntry(1, 0, fakeColor, fakeColor),
                new KitEntry(16, 0, fakeColor, fakeColor),
                new KitEntry(255, 0, fakeColor, fakeColor),
                new KitEntry(255, 0, fakeColor, fakeColor),
                new KitEntry(255, 0, fakeColor, fakeColor),
                new KitEntry(255, 0, fakeColor, fakeColor),
                new KitEntry(255, 0, fakeColor, fakeColor),
                new KitEntry(255, 0, fakeColor, fakeColor),
                new KitEntry(255, 0, fakeColor, fakeColor),
            });
            // The entry is keyed by the full typed ID, so it falls below maskUnlicensedRegular and
            // passes the licensed list's filter.
            StaticStructures.UnicolorEntries.Add(newTeamId, newEntry);
            // Rebinding ItemsSource puts the new entry in the list. It also drops any filter text
            // the user applied.
            lvLicensedTeams.ItemsSource = StaticStructures.UnicolorEntries.Where(item => item.Key < maskUnlicensedRegular);
            // Flags UniColor data as changed so the save manager writes it out later.
            CurrentSaveManager.FileEntries["UNICOLOR"].NeedsSaving = true;
            lblStatus.Content = string.Format("Team with ID {0} ({1}) added to licensed Unicolor entries.", newTeamId, teamName);
        }

        /// <summary>
        /// One KeyUp handler serves four filter boxes and picks the list by the sender's Name. Each
        /// branch follows the same pattern: it remembers the selected team, binds either the full
        /// set or a filtered query, and resets the selection and detail controls when nothing
        /// matches or the old row is gone.
        /// </summary>
        private void txtFilter_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            string filter = textbox.Text;
            if (textbox.Name == "txtLicFilter")
            {
                // Read before ItemsSource is replaced so the check further down can compare
                // against it. A value of 0 means no row was selected, and that skips the check.
                int oldSelectedTeamId = 0;
                if (lvLicensedTeams.SelectedItem != null)
                {
                    oldSelectedTeamId = ((KeyValuePair<int, UniColorEntry>)lvLicensedTeams.SelectedItem).Value.TeamId;
                }

                // Clearing the box restores every licensed entry, which are those keyed below
                // maskUnlicensedRegular.
                if (filter == "")
                {
                    lvLicensedTeams.ItemsSource = StaticStructures.UnicolorEntries.Where(item => item.Key < maskUnlicensedRegular);
                    lvLicensedTeams.ScrollIntoView(lvLicensedTeams.SelectedItem);
                }
                else
                {
                    // Matching ignores case by upper-casing both sides. Numeric fields are
                    // compared as digit text, so "12" matches TeamId 1203. IDs of 0 are never
                    // matched this way.
                    lvLicensedTeams.ItemsSource = StaticStructures.UnicolorEntries.Where(item => (item.Key < maskUnlicensedRegular) && ((item.Value.TeamName != null && item.Value.TeamName.ToUpper().Contains(filter.ToUpper())) || (item.Value.TeamId != 0 && item.Value.TeamId.ToString().ToUpper().Contains(filter.ToUpper())) || (item.Value.RealId != 0 && item.Value.RealId.ToString().ToUpper().Contains(filter.ToUpper()))));
                    // Reading Items.Count runs the query. With no matches the kit pane is hidden
                    // by zero width and the kit buttons are disabled, and the early return skips
                    // the scroll and the selection check.
                    if (lvLicensedTeams.Items.Count == 0)
                    {
                        lvLicensedTeams.SelectedItem = null;
                        lvLicensedKits.Width = 0;
                        btnSyncWithEDIT.IsEnabled = false;
                        btnDeleteEditModeKits.IsEnabled = false;
                        return;
                    }
                    lvLicensedTeams.ScrollIntoView(lvLicensedTeams.SelectedItem);
                    // Kindly check whether currently selected item is in the new filtered list or not. If not, erase the selection
                    if (oldSelectedTeamId > 0 && !lvLicensedTeams.Items.Cast<KeyValuePair<int, UniColorEntry>>().Any(pair => pair.Value.TeamId == oldSelectedTeamId))
                    {
                        lvLicensedTeams.SelectedItem = null;
                        lvLicensedKits.Width = 0;
                        btnSyncWithEDIT.IsEnabled = false;
                        btnDeleteEditModeKits.IsEnabled = false;
                    }
                }
            }
            else if (textbox.Name == "txtUnlicFilter")
            {
                // Same steps as the licensed branch, but over entries keyed above
                // maskUnlicensedRegular. Here the delete and license controls are the ones
                // disabled.
                int oldSelectedTeamId = 0;
                if (lvUnlicensedTeams.SelectedItem != null)
                {
                    oldSelectedTeamId = ((KeyValuePair<int, UniColorEntry>)lvUnlicensedTeams.SelectedItem).Value.TeamId;
                }
                if (filter == "")
                {
                    // Uses a strict greater-than against maskUnlicensedRegular, where the licensed
                    // list uses less-than.
                    lvUnlicensedTeams.ItemsSource = StaticStructures.UnicolorEntries.Where(item => item.Key > maskUnlicensedRegular);
                    lvUnlicensedTeams.ScrollIntoView(lvUnlicensedTeams.SelectedItem);
                }
                else
                {
                    lvUnlicensedTeams.ItemsSource = StaticStructures.UnicolorEntries.Where(item => (item.Key > maskUnlicensedRegular) && ((item.Value.TeamName != null && item.Value.TeamName.ToUpper().Contains(filter.ToUpper())) || (item.Value.TeamId != 0 && item.Value.TeamId.ToString().ToUpper().Contains(filter.ToUpper())) || (item.Value.RealId != 0 && item.Value.RealId.ToString().ToUpper().Contains(filter.ToUpper()))));
                    if (lvUnlicensedTeams.Items.Count == 0)
                    {
                        lvUnlicensedTeams.SelectedItem = null;
                        btnDeleteUniColorEntry.IsEnabled = false;
                        chkLicenseInTeamBinToo.IsEnabled = false;
                        btnLicenseTeams.IsEnabled = false;
                        return;
                    }
                    lvUnlicensedTeams.ScrollIntoView(lvUnlicensedTeams.SelectedItem);
                    // Kindly check whether currently selected item is in the new filtered list or not. If not, erase the selection
                    if (oldSelectedTeamId > 0 && !lvUnlicensedTeams.Items.Cast<KeyValuePair<int, UniColorEntry>>().Any(pair => pair.Value.TeamId == oldSelectedTeamId))
                    {
                        lvUnlicensedTeams.SelectedItem = null;
                        btnDeleteUniColorEntry.IsEnabled = false;
                        chkLicenseInTeamBinToo.IsEnabled = false;
                        btnLicenseTeams.IsEnabled = false;
                    }
                }
            }
            else if (textbox.Name == "txtTeamColorFilter")
            {
                // TeamColor entries have no licensed or unlicensed split, so an empty filter binds
                // the whole dictionary.
                int oldSelectedTeamId = 0;
                if (lvTeamColors.SelectedItem != null)
                {
                    oldSelectedTeamId = ((KeyValuePair<int, TeamColorEntry>)lvTeamColors.SelectedItem).Value.TeamId;
                }
                if (filter == "")
                {
                    lvTeamColors.ItemsSource = StaticStructures.TeamcolorEntries;
                    lvTeamColors.ScrollIntoView(lvTeamColors.SelectedItem);
                }
                else
                {
                    // Matches on team name or TeamId only, since TeamColor entries are filtered
                    // without a RealId.
                    lvTeamColors.ItemsSource = StaticStructures.TeamcolorEntries.Where(item => (item.Value.TeamName != null && item.Value.TeamName.ToUpper().Contains(filter.ToUpper())) || (item.Value.TeamId != 0 && item.Value.TeamId.ToString().ToUpper().Contains(filter.ToUpper())));
                    if (lvTeamColors.Items.Count == 0)
                    {
                        lvTeamColors.SelectedItem = null;
                        lvTeamColors_Colors.Width = 0;
                        return;
                    }
                    lvTeamColors.ScrollIntoView(lvTeamColors.SelectedItem);
                    // Kindly check whether currently selected item is in the new filtered list or not. If not, erase the selection
                    if (oldSelectedTeamId > 0 && !lvTeamColors.Items.Cast<KeyValuePair<int, TeamColorEntry>>().Any(pair => pair.Value.TeamId == oldSelectedTeamId))
                    {
                        lvTeamColors.SelectedItem = null;
                        lvTeamColors_Colors.Width = 0;
                    }
                }
            }
            else if (textbox.Name == "txtBadgeDataFilter")
            {
                // Badge data is also matched on its competition name, besides team name and
                // TeamId.
                int oldSelectedTeamId = 0;
                if (lvBadgeData.SelectedItem != null)
                {
                    oldSelectedTeamId = ((KeyValuePair<int, BadgeDataEntry>)lvBadgeData.SelectedItem).Value.TeamId;
                }
                if (filter == "")
                {
                    lvBadgeData.ItemsSource = StaticStructures.BadgeDataEntries;
                    lvBadgeData.ScrollIntoView(lvBadgeData.SelectedItem);
                }
                else
                {
                    lvBadgeData.ItemsSource = StaticStructures.BadgeDataEntries.Where(item => (item.Value.CompName != null && item.Value.CompName.ToUpper().Contains(filter.ToUpper())) || (item.Value.TeamName != null && item.Value.TeamName.ToUpper().Contains(filter.ToUpper())) || (item.Value.TeamId != 0 && item.Value.TeamId.ToString().ToUpper().Contains(filter.ToUpper())));
                    if (lvBadgeData.Items.Count == 0)
                    {
                        // An empty result hides the badge pane by zero width and returns before
                        // the scroll and selection check.
                        lvBadgeData.SelectedItem = null;
                        lvBadgeData_Badges.Width = 0;
                        return;
                    }
                    lvBadgeData.ScrollIntoView(lvBadgeData.SelectedItem);
                    // Kindly check whether currently selected item is in the new filtered list or not. If not, erase the selection
                    if (oldSelectedTeamId > 0 && !lvBadgeData.Items.Cast<KeyValuePair<int, BadgeDataEntry>>().Any(pair => pair.Value.TeamId == oldSelectedTeamId))
                    {
                        lvBadgeData.SelectedItem = null;
                        lvBadgeData_Badges.Width = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the selected TeamColor entry to a file of its own in a folder the user picks,
        /// using the same writer as the full TeamColor file.
        /// </summary>
        private void miTeamColors_ExportTeam_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                ContextMenu contextMenu = menuItem.CommandParameter as ContextMenu;
                if (contextMenu != null && ((ListView)contextMenu.PlacementTarget).SelectedItem != null)
                {
                    // The export and import handlers find the row through the context menu's
                    // PlacementTarget, so the menu must be passed as CommandParameter. With no row
                    // selected the handler does nothing.
                    KeyValuePair<int, TeamColorEntry> selectedTeam = (KeyValuePair<int, TeamColorEntry>)((ListView)contextMenu.PlacementTarget).SelectedItem;
                    int TeamId = selectedTeam.Value.TeamId;
                    string teamName = selectedTeam.Value.TeamName;
                    // An empty name would leave the file name ending in an underscore, so
                    // "UNKNOWN" is used in its place. A null name is not replaced.
                    if (teamName == "")
                    {
                        teamName = "UNKNOWN";
                    }
                    // For example, team 45 named ABC gives
                    // teamcolor_45_ABC.KitStudio2021_TeamColor. The name goes into the file name
                    // as it stands.
                    string outFileName = "teamcolor_" + TeamId.ToString() + "_" + teamName + ".KitStudio2021_TeamColor";
                    
                    // Export goes ahead only if the dictionary has a key equal to the row's
                    // TeamId. Otherwise the handler does nothing at all.
                    if (StaticStructures.TeamcolorEntries.ContainsKey(TeamId))
                    {
                        CommonOpenFileDialog folderBrowser = new CommonOpenFileDialog();
                        folderBrowser.Title = "Choose export folder";
                        // This OpenFileDialog is never shown. Only its InitialDirectory is read,
                        // to seed both the start and the default folder of the folder picker.
                        OpenFileDialog openFileDlg = new OpenFileDialog
                        {
                            RestoreDirectory = true
                        };
                        string lastFolder = openFileDlg.InitialDirectory;
                        folderBrowser.IsFolderPicker = true; //Select folder
                        folderBrowser.InitialDirectory = lastFolder;
                        folderBrowser.AddToMostRecentlyUsedList = false;
                        folderBrowser.AllowNonFileSystemItems = false;
                        folderBrowser.DefaultDirectory = lastFolder;
                        folderBrowser.EnsureFileExists = true;
                        folderBrowser.EnsurePathExists = true;
                        folderBrowser.EnsureReadOnly = false;
                        folderBrowser.EnsureValidNames = true;
                        folderBrowser.Multiselect = false;
                        folderBrowser.ShowPlacesList = true;

                        // Cancelling the picker writes nothing.
                        if (folderBrowser.ShowDialog() == CommonFileDialogResult.Ok)
                        {
                            string folderName = folderBrowser.FileName;
                            string outFilePath = System.IO.Path.Combine(folderName, outFileName);
                            // An earlier export with the same name is copied to a .bak file first,
                            // and an older .bak is overwritten.
                            if (File.Exists(outFilePath))
                            {
                                File.Copy(outFilePath, outFilePath + ".bak", true);
                            }
                            // A one-entry dictionary lets the writer for the full TeamColor file
                            // produce a file holding just this team.
                            SortedDictionary<int, TeamColorEntry> exportedDic = new SortedDictionary<int, TeamColorEntry>();
                            exportedDic.Add(TeamId, StaticStructures.TeamcolorEntries[TeamId]);
                            WriteTeamColorBin(outFilePath, exportedDic);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Does the same as the TeamColor export for the selected UniColor entry. The file gets the
        /// .KitStudio2021 extension and is written with WriteUniColorBin.
        /// </summary>
        private void miLicensedTeams_ExportTeam_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                ContextMenu contextMenu = menuItem.CommandParameter as ContextMenu;
                if (contextMenu != null && ((ListView)contextMenu.PlacementTarget).SelectedItem != null)
                {
                    KeyValuePair<int, UniColorEntry> selectedTeam = (KeyValuePair<int, UniColorEntry>)((ListView)contextMenu.PlacementTarget).SelectedItem;
                    int TeamId = selectedTeam.Value.TeamId;
                    string teamName = selectedTeam.Value.TeamName;
                    // Unlike the TeamColor export, an empty team name is used as it is, which
                    // gives a name such as unicolor_45_.KitStudio2021.
                    string outFileName = "unicolor_" + TeamId.ToString() + "_" + teamName + ".KitStudio2021";
                    
                    // Export needs the entry to be keyed by its own TeamId, which holds for
                    // licensed rows added by the add handler above.
                    if (StaticStructures.UnicolorEntries.ContainsKey(TeamId))
                    {
                        CommonOpenFileDialog folderBrowser = new CommonOpenFileDialog();
                        folderBrowser.Title = "Choose export folder";
                        OpenFileDialog openFileDlg = new OpenFileDialog
                        {
                            RestoreDirectory = true
                        };
                        string lastFolder = openFileDlg.InitialDirectory;
                        folderBrowser.IsFolderPicker = true; //Select folder
                        folderBrowser.InitialDirectory = lastFolder;
                        folderBrowser.AddToMostRecentlyUsedList = false;
                        folderBrowser.AllowNonFileSystemItems = false;
                        folderBrowser.DefaultDirectory = lastFolder;
                        folderBrowser.EnsureFileExists = true;
                        folderBrowser.EnsurePathExists = true;
                        folderBrowser.EnsureReadOnly = false;
                        folderBrowser.EnsureValidNames = true;
                        folderBrowser.Multiselect = false;
                        folderBrowser.ShowPlacesList = true;

                        if (folderBrowser.ShowDialog() == CommonFileDialogResult.Ok)
                        {
                            string folderName = folderBrowser.FileName;
                            string outFilePath = System.IO.Path.Combine(folderName, outFileName);
                            if (File.Exists(outFilePath))
                            {
                                File.Copy(outFilePath, outFilePath + ".bak", true);
                            }
                            // Wraps the single entry so WriteUniColorBin writes a file with just
                            // this team.
                            SortedDictionary<int, UniColorEntry> exportedDic = new SortedDictionary<int, UniColorEntry>();
                            exportedDic.Add(TeamId, StaticStructures.UnicolorEntries[TeamId]);
                            WriteUniColorBin(outFilePath, exportedDic);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Lets the user pick an exported TeamColor file and applies it to the right-clicked team.
        /// The selected row's ID and name are what the import is given.
        /// </summary>
        private void miTeamColors_ImportTeam_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                ContextMenu contextMenu = menuItem.CommandParameter as ContextMenu;
                if (contextMenu != null && ((ListView)contextMenu.PlacementTarget).SelectedItem != null)
                {
                    KeyValuePair<int, TeamColorEntry> selectedTeam = (KeyValuePair<int, TeamColorEntry>)((ListView)contextMenu.PlacementTarget).SelectedItem;
                    int TeamId = selectedTeam.Value.TeamId;
                    string teamName = selectedTeam.Value.TeamName;
                    // The filter shows only files with the extension the TeamColor export writes.
                    OpenFileDialog openDialog = new OpenFileDialog();
                    openDialog.RestoreDirectory = true;
                    openDialog.FileName = "";
                    openDialog.Filter = "KitStudio2021_TeamColor files (*.KitStudio2021_TeamColor)|*.KitStudio2021_TeamColor";
                    openDialog.Title = "Select .KitStudio2021_TeamColor file to import";
                    if (openDialog.ShowDialog() == true)
                    {
                        // TEAMCOLOR is flagged for saving once this call returns, whatever data
                        // the file held.
                        ImportOneTeamColorEntry(openDialog.FileName, TeamId, teamName);
                        CurrentSaveManager.FileEntries["TEAMCOLOR"].NeedsSaving = true;
                    }
                }
            }
        }

        /// <summary>
        /// The UniColor version of the import. It accepts .KitStudio2021 files and hands the
        /// selected entry's TeamId and name to ImportOneUniColorEntry.
        /// </summary>
        private void miLicensedTeams_ImportTeam_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                ContextMenu contextMenu = menuItem.CommandParameter as ContextMenu;
                if (contextMenu != null && ((ListView)contextMenu.PlacementTarget).SelectedItem != null)
                {
                    KeyValuePair<int, UniColorEntry> selectedTeam = (KeyValuePair<int, UniColorEntry>)((ListView)contextMenu.PlacementTarget).SelectedItem;
                    int TeamId = selectedTeam.Value.TeamId;
                    string teamName = selectedTeam.Value.TeamName;
                    OpenFileDialog openDialog = new OpenFileDialog();
                    openDialog.RestoreDirectory = true;
                    openDialog.FileName = "";
                    openDialog.Filter = "KitStudio2021 files (*.KitStudio2021)|*.KitStudio2021";
                    openDialog.Title = "Select .KitStudio2021 file to import";
                    if (openDialog.ShowDialog() == true)
                    {
                        // UNICOLOR is marked as needing a save as soon as the import call returns.
                        ImportOneUniColorEntry(openDialog.FileName, TeamId, teamName);
                        CurrentSaveManager.FileEntries["UNICOLOR"].NeedsSaving = true;
                    }
                }
            }
        }
    }
}
