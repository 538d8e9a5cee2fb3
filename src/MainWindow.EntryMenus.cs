/*
 * Implements the main window's per-entry menu actions over the shared StaticStructures
 * dictionaries. These actions import one teamcolor or UniColor entry from a fixed-length binary
 * file, unlicense or delete entries from list-view context menus, and export or import UniColor
 * data as CSV. Unlicensing re-keys an entry to its ID plus maskUnlicensedRegular, and the licensed
 * and unlicensed lists are split by comparing keys with that mask. The unlicense and delete
 * actions flag the matching CurrentSaveManager file entry as NeedsSaving when they change a
 * dictionary, then rebind or refresh the affected ListView and clear its selection. Unlicense,
 * delete and full import ask a Yes/No question first.
 */
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Wintellect.PowerCollections;

namespace Kit_Studio_2021
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Replaces team oldTeamId's teamcolor entry with one read from a 16-byte file. Bytes 0-1
        /// hold the source team ID, byte 2 a color count, byte 3 is not read, and bytes 4-15 hold
        /// four RGB triples. The stored entry always takes oldTeamId and oldTeamName rather than
        /// the ID in the file, so after confirmation colors can be copied onto another team.
        /// </summary>
        private void ImportOneTeamColorEntry(string fName, int oldTeamId, string oldTeamName)
        {
            byte[] readData = ReadCompressedFile(fName);
            // Any other length is rejected before a byte is parsed; an 85-byte UniColor file, for
            // example, fails here.
            int correctEntryLength = 16;

            if (readData.Length != correctEntryLength)
            {
                System.Windows.MessageBox.Show(string.Format("Invalid file {0} selected for import. Import cancelled.", Path.GetFileName(fName)), "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                this.lblStatus.Content = string.Format("Invalid file {0} selected for import. Import cancelled.", Path.GetFileName(fName));
                return;
            }

            // The ID is read as a 16-bit value from the first two bytes, in the machine byte order
            // that BitConverter uses.
            int importedTeamId = BitConverter.ToInt16(readData.Slice(0, 2), 0);

            // A mismatched ID only warns, and answering Yes imports the colors over the selected
            // team anyway.
            if (importedTeamId != oldTeamId)
            {
                MessageBoxResult mbr = System.Windows.MessageBox.Show(string.Format("Data in file {0} was created for a team with ID {1} - you're trying to import this data over a team with ID {2} ({3}).\n\nAre you sure you want to proceed?", Path.GetFileName(fName), importedTeamId, oldTeamId, oldTeamName), "WARNING", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (mbr == MessageBoxResult.No)
                {
                    this.lblStatus.Content = string.Format("Import from file {0} cancelled.", Path.GetFileName(fName));
                    return;
                }
            }

            // Whatever count byte the file holds, 4 is used, matching the four colors that the 12
            // color bytes always carry.
            byte tcCount = readData.Slice(2, 1)[0];
            if (tcCount != 4) tcCount = 4;

            // Each triple is R, G, B in that order, and alpha is forced to 255; color bytes FF 00
            // 80 become an opaque (255, 0, 128).
            byte[] colorBytes = readData.Slice(4, 12);

            // Triples go in file order to color11, color21, color12 and color22, which is also the
            // order the TeamColors constructor receives them.
            byte[] bytes1 = colorBytes.Slice(0, 3);
            Color color11 = new Color() { R = bytes1[0], G = bytes1[1], B = bytes1[2], A = 255 };
            byte[] bytes2 = colorBytes.Slice(3, 3);
            Color color21 = new Color() { R = bytes2[0], G = bytes2[1], B = bytes2[2], A = 255 };
            byte[] bytes3 = colorBytes.Slice(6, 3);
            Color color12 = new Color() { R = bytes3[0], G = bytes3[1], B = bytes3[2], A = 255 };
            byte[] bytes4 = colorBytes.Slice(9, 3);
            Color color22 = new Color() { R = bytes4[0], G = bytes4[1], B = bytes4[2], A = 255 };

            // The same team's UniColor entry is looked up by ID and handed to the new TeamColors
            // along with the four colors.
            UniColorEntry uniColorEntry = getUniColorEntry(oldTeamId);

            // The collection initializer adds one TeamColors object, holding all four colors, to
            // the entry's TeamColors collection; the capacity of 4 only presizes the list.
            TeamColorEntry importedEntry = new TeamColorEntry(oldTeamId, oldTeamName, tcCount, new List<TeamColors>(4))
            {
                TeamColors =
                {
                    new TeamColors(color11, color21, color12, color22, uniColorEntry),
                }
            };
            // Only an existing entry is replaced; if the team has no teamcolor entry, nothing is
            // added and the status reports failure.
            if (StaticStructures.TeamcolorEntries.ContainsKey(oldTeamId))
            {
                StaticStructures.TeamcolorEntries[oldTeamId] = importedEntry;

                // Save the current selection
                int currentIndex = lvTeamColors.SelectedIndex;

                // Refresh and restore the selection
                lvTeamColors.Items.Refresh();
                // Putting the saved index back makes the cast below read the same row as before;
                // it expects a row to have been selected when the import started.
                lvTeamColors.SelectedIndex = currentIndex;

                // Clearing ItemsSource before assigning the imported entry's TeamColors makes the
                // color list rebuild from it, and a Width of NaN lets it auto-size to its content.
                lvTeamColors_Colors.ItemsSource = null;
                lvTeamColors_Colors.ItemsSource = ((KeyValuePair<int, TeamColorEntry>)lvTeamColors.SelectedValue).Value.TeamColors;
                lvTeamColors_Colors.Width = double.NaN;

                this.lblStatus.Content = string.Format("Import from file {0} to team {1} ({2}) succeeded.", Path.GetFileName(fName), oldTeamId, oldTeamName);
            }
            else
            {
                this.lblStatus.Content = string.Format("Import from file {0} to team {1} ({2}) failed.", Path.GetFileName(fName), oldTeamId, oldTeamName);
            }
        }

        /// <summary>
        /// Replaces team oldTeamId's UniColor entry from an 85-byte file: a 4-byte team ID, a
        /// 1-byte kit count and ten 8-byte kit records (4 + 1 + 80 = 85). As with teamcolor import,
        /// the stored entry keeps oldTeamId and oldTeamName, and only a team already in
        /// UnicolorEntries is replaced.
        /// </summary>
        private void ImportOneUniColorEntry(string fName, int oldTeamId, string oldTeamName)
        {
            byte[] readData = ReadCompressedFile(fName);
            int correctEntryLength = 85;

            if (readData.Length != correctEntryLength)
            {
                System.Windows.MessageBox.Show(string.Format("Invalid file {0} selected for import. Import cancelled.", Path.GetFileName(fName)), "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                this.lblStatus.Content = string.Format("Invalid file {0} selected for import. Import cancelled.", Path.GetFileName(fName));
                return;
            }

            int kitEntryLength = 8;

            // Unlike the teamcolor file, the ID here is read as a 32-bit value.
            int importedTeamId = BitConverter.ToInt32(readData.Slice(0, 4), 0);

            if (importedTeamId != oldTeamId)
            {
                MessageBoxResult mbr = System.Windows.MessageBox.Show(string.Format("Data in file {0} was created for a team with ID {1} - you're trying to import this data over a team with ID {2} ({3}).\n\nAre you sure you want to proceed?", Path.GetFileName(fName), importedTeamId, oldTeamId, oldTeamName), "WARNING", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (mbr == MessageBoxResult.No)
                {
                    this.lblStatus.Content = string.Format("Import from file {0} cancelled.", Path.GetFileName(fName));
                    return;
                }
            }

            // The literal keeps only the low 14 bits of the ID. For example, 16389 (0x4005) &
            // 0x3FFF gives 5, while any ID below 16384 passes through unchanged.
            int realId = oldTeamId & 0b0011111111111111;
            byte kitCount = readData.Slice(4, 1)[0];
            byte[] kits = readData.Slice(5, 80);

            UniColorEntry importedEntry = new UniColorEntry(oldTeamId, realId, kitCount, oldTeamName, new List<KitEntry>(10));

            // All ten slots are read and added whatever the kit count says, so KitEntries always
            // ends with exactly ten items.
            for (int kitIndex = 0; kitIndex < 10; kitIndex++)
            {
                // Each 8-byte record is laid out as kit type, icon, primary RGB and secondary RGB.
                byte[] currentKit = kits.Slice(kitIndex * kitEntryLength, kitEntryLength);
                byte kitType = currentKit.Slice(0, 1)[0];
                // Slots at or past the count get type 255 regardless of the stored byte. With
                // kitCount 3, slots 3 to 9 are typed 255 but keep their icon and color bytes.
                if (kitIndex >= kitCount) kitType = 255;


                byte icon = currentKit.Slice(1, 1)[0];
                byte[] bytes1 = currentKit.Slice(2, 3);
                byte[] bytes2 = currentKit.Slice(5, 3);

                Color primary = new Color() { R = bytes1[0], G = bytes1[1], B = bytes1[2], A = 255 };
                Color secondary = new Color() { R = bytes2[0], G = bytes2[1], B = bytes2[2], A = 255 };
                KitEntry ke = new KitEntry(kitType, icon, primary, secondary);
                importedEntry.KitEntries.Add(ke);
            }
            if (StaticStructures.UnicolorEntries.ContainsKey(oldTeamId))
            {
                StaticStructures.UnicolorEntries[oldTeamId] = importedEntry;

                // Save the current selection
                int currentIndex = lvLicensedTeams.SelectedIndex;

                // The licensed list is rebound to a new filtered query (keys below
                // maskUnlicensedRegular) so that it shows the replaced entry.
                lvLicensedTeams.ItemsSource = StaticStructures.UnicolorEntries.Where(item => item.Key < maskUnlicensedRegular);

                // Refresh and restore the selection
                lvLicensedTeams.Items.Refresh();
                // Restoring the index keeps the same team selected, and the cast on the following
                // lines depends on that selection being present.
                lvLicensedTeams.SelectedIndex = currentIndex;

                // Clearing and reassigning ItemsSource rebinds the kit list to the imported kits,
                // and Width NaN makes it auto-size again.
                lvLicensedKits.ItemsSource = null;
                lvLicensedKits.ItemsSource = ((KeyValuePair<int, UniColorEntry>)lvLicensedTeams.SelectedValue).Value.KitEntries;
                lvLicensedKits.Width = double.NaN;

                this.lblStatus.Content = string.Format("Import from file {0} to team {1} ({2}) succeeded.", Path.GetFileName(fName), oldTeamId, oldTeamName);

            }
            else
            {
                this.lblStatus.Content = string.Format("Import from file {0} to team {1} ({2}) failed.", Path.GetFileName(fName), oldTeamId, oldTeamName);
            }
        }

        /// <summary>
        /// Moves the selected licensed team's UniColor entry to key teamId + maskUnlicensedRegular.
        /// When the clicked item's Name is miLicensedTeams_FullUnlicense, it also queues the ID in
        /// TeamsToUnlicense and flags the TEAM file for saving, so this handler can serve both menu
        /// items.
        /// </summary>
        private void miLicensedTeams_Unlicense_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                // The menu item carries its ContextMenu in CommandParameter, and the menu's
                // PlacementTarget is the ListView it was opened on; without a selected row nothing
                // happens.
                ContextMenu cm = mi.CommandParameter as ContextMenu;
                if (cm != null && (cm.PlacementTarget as ListView).SelectedItem != null)
                {
                    var selectedEntry = (KeyValuePair<int, UniColorEntry>)(cm.PlacementTarget as ListView).SelectedItem;
                    int teamId = selectedEntry.Value.TeamId;
                    string teamName = selectedEntry.Value.TeamName;

                    MessageBoxResult mbr = System.Windows.MessageBox.Show(string.Format("Do you really want to unlicense currently licensed entry for team with ID {0} ({1})?", teamId.ToString(), teamName), "WARNING", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);


                    if (mbr == MessageBoxResult.Yes)
                    {
                        // Move the unlicensed kits to a new ID, ones that can be then edited(in Sudamericana maps, right-click and from combobox)
                        if (StaticStructures.UnicolorEntries.ContainsKey(teamId))
                        {
                            // The new entry uses the old ID as its real ID and keeps the same kit
                            // count and name. KitEntries is then assigned by reference, so the
                            // moved entry reuses the original kit list rather than a copy.
                            UniColorEntry newEntry = new UniColorEntry(teamId + maskUnlicensedRegular, teamId, StaticStructures.UnicolorEntries[teamId].KitCount, StaticStructures.UnicolorEntries[teamId].TeamName, new List<KitEntry>(10));
                            newEntry.KitEntries = StaticStructures.UnicolorEntries[teamId].KitEntries;

                            // The old key is removed before adding. If an entry already exists at
                            // the shifted key, that entry is left in place and the moved one is
                            // not stored.
                            StaticStructures.UnicolorEntries.Remove(teamId);
                            if (!StaticStructures.UnicolorEntries.ContainsKey(teamId + maskUnlicensedRegular))
                            {
                                StaticStructures.UnicolorEntries.Add(teamId + maskUnlicensedRegular, newEntry);
                            }
                            // UNICOLOR is flagged for saving only when an entry was actually
                            // moved.
                            CurrentSaveManager.FileEntries["UNICOLOR"].NeedsSaving = true;

                            // The Where/Count test keeps TeamsToUnlicense free of duplicates when
                            // the same team is fully unlicensed more than once.
                            if (mi.Name == "miLicensedTeams_FullUnlicense" && TeamsToUnlicense.Where(id => id == teamId).Count() == 0)
                            {
                                TeamsToUnlicense.Add(teamId);
                                CurrentSaveManager.FileEntries["TEAM"].NeedsSaving = true;
                            }

                        }

                        // Both lists are rebound to new filtered queries, keys above the mask for
                        // unlicensed and below it for licensed, so the moved entry now shows only
                        // in the unlicensed view.
                        lvUnlicensedTeams.ItemsSource = StaticStructures.UnicolorEntries.Where(item => item.Key > maskUnlicensedRegular);
                        lvUnlicensedTeams.SelectedItem = null;

                        lvLicensedTeams.ItemsSource = StaticStructures.UnicolorEntries.Where(item => item.Key < maskUnlicensedRegular);
                        lvLicensedTeams.SelectedItem = null;
                        // With both selections cleared, the kit list is collapsed to zero width
                        // and the two buttons are disabled, so nothing from the moved entry stays
                        // on screen.
                        lvLicensedKits.Width = 0d;

                        btnSyncWithEDIT.IsEnabled = false;
                        btnDeleteEditModeKits.IsEnabled = false;

                        // The wording follows the same Name test that decided whether
                        // TeamsToUnlicense was updated.
                        lblStatus.Content = mi.Name == "miLicensedTeams_FullUnlicense" ? string.Format("Team with ID {0} ({1}) changed to fully unlicensed (both in UniColor.bin and Team.bin).", teamId.ToString(), teamName) : string.Format("Licensed entry for team with ID {0} ({1}) changed to unlicensed.", teamId.ToString(), teamName);
                    }
                }
            }
        }

        /// <summary>
        /// Relocates the selected entry to teamId + maskUnlicensedRegular in the same way as the
        /// handler above. It neither adds to TeamsToUnlicense nor flags the TEAM file itself, and
        /// it always reports the plain unlicensed message.
        /// </summary>
        private void miLicensedTeams_FullUnlicense_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                ContextMenu cm = mi.CommandParameter as ContextMenu;
                if (cm != null && (cm.PlacementTarget as ListView).SelectedItem != null)
                {
                    var selectedEntry = (KeyValuePair<int, UniColorEntry>)(cm.PlacementTarget as ListView).SelectedItem;
                    int teamId = selectedEntry.Value.TeamId;
                    string teamName = selectedEntry.Value.TeamName;

                    MessageBoxResult mbr = System.Windows.MessageBox.Show(string.Format("Do you really want to unlicense currently licensed entry for team with ID {0} ({1})?", teamId.ToString(), teamName), "WARNING", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

                    if (mbr == MessageBoxResult.Yes)
                    {
                        // Move the unlicensed kits to a new ID, ones that can be then edited(in Sudamericana maps, right-click and from combobox)
                        if (StaticStructures.UnicolorEntries.ContainsKey(teamId))
                        {
                            UniColorEntry newEntry = new UniColorEntry(teamId + maskUnlicensedRegular, teamId, StaticStructures.UnicolorEntries[teamId].KitCount, StaticStructures.UnicolorEntries[teamId].TeamName, new List<KitEntry>(10));
                            newEntry.KitEntries = StaticStructures.UnicolorEntries[teamId].KitEntries;

                            StaticStructures.UnicolorEntries.Remove(teamId);
                            if (!StaticStructures.UnicolorEntries.ContainsKey(teamId + maskUnlicensedRegular))
                            {
                                StaticStructures.UnicolorEntries.Add(teamId + maskUnlicensedRegular, newEntry);
                            }
                            CurrentSaveManager.FileEntries["UNICOLOR"].NeedsSaving = true;
                        }

                        lvUnlicensedTeams.ItemsSource = StaticStructures.UnicolorEntries.Where(item => item.Key > maskUnlicensedRegular);
                        lvUnlicensedTeams.SelectedItem = null;

                        lvLicensedTeams.ItemsSource = StaticStructures.UnicolorEntries.Where(item => item.Key < maskUnlicensedRegular);
                        lvLicensedTeams.SelectedItem = null;
                        lvLicensedKits.Width = 0d;

                        btnSyncWithEDIT.IsEnabled = false;
                        btnDeleteEditModeKits.IsEnabled = false;


                        lblStatus.Content = string.Format("Licensed entry for team with ID {0} ({1}) changed to unlicensed.", teamId.ToString(), teamName);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the selected team's teamcolor entry after a Yes/No confirmation, then clears the
        /// selection and hides the color list.
        /// </summary>
        private void miTeamColors_Delete_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                ContextMenu cm = mi.CommandParameter as ContextMenu;
                if (cm != null && (cm.PlacementTarget as ListView).SelectedItem != null)
                {
                    var selectedEntry = (KeyValuePair<int, TeamColorEntry>)(cm.PlacementTarget as ListView).SelectedItem;
                    int teamId = selectedEntry.Value.TeamId;
                    string teamName = selectedEntry.Value.TeamName;
                    // An empty name is shown as (UNKNOWN) only in the question and the status
                    // line; the entry itself is not changed.
                    if (teamName == "")
                    {
                        teamName = "(UNKNOWN)";
                    }

                    MessageBoxResult mbr = System.Windows.MessageBox.Show(string.Format("Do you really want to delete teamcolor entry for team with ID {0} ({1})?", teamId.ToString(), teamName), "WARNING", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

                    if (mbr == MessageBoxResult.Yes)
                    {
                        // The ContainsKey guard means a missing entry leaves TEAMCOLOR unflagged,
                        // although the status line still reports a deletion.
                        if (StaticStructures.TeamcolorEntries.ContainsKey(teamId))
                        {
                            StaticStructures.TeamcolorEntries.Remove(teamId);
                            CurrentSaveManager.FileEntries["TEAMCOLOR"].NeedsSaving = true;
                        }

                        // Items.Refresh re-reads the list's current source instead of rebinding
                        // it, so the removed pair drops out of the view.
                        lvTeamColors.Items.Refresh();

                        lvTeamColors.SelectedItem = null;
                        lvTeamColors_Colors.Width = 0d;

                        lblStatus.Content = string.Format("Teamcolor entry for team with ID {0} ({1}) deleted.", teamId.ToString(), teamName);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the selected team's BadgeData entry using the same confirm, remove, flag and
        /// refresh sequence as the teamcolor delete, flagging BADGEDATA for saving.
        /// </summary>
        private void miBadgeData_Delete_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                ContextMenu cm = mi.CommandParameter as ContextMenu;
                if (cm != null && (cm.PlacementTarget as ListView).SelectedItem != null)
                {
                    var selectedEntry = (KeyValuePair<int, BadgeDataEntry>)(cm.PlacementTarget as ListView).SelectedItem;
                    int teamId = selectedEntry.Value.TeamId;
                    string teamName = selectedEntry.Value.TeamName;
                    if (teamName == "")
                    {
                        teamName = "(UNKNOWN)";
                    }

                    MessageBoxResult mbr = System.Windows.MessageBox.Show(string.Format("Do you really want to delete BadgeData entry for team with ID {0} ({1})?", teamId.ToString(), teamName), "WARNING", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

                    if (mbr == MessageBoxResult.Yes)
                    {
                        if (StaticStructures.BadgeDataEntries.ContainsKey(teamId))
                        {
                            StaticStructures.BadgeDataEntries.Remove(teamId);
                            CurrentSaveManager.FileEntries["BADGEDATA"].NeedsSaving = true;
                        }

                        lvBadgeData.Items.Refresh();

                        lvBadgeData.SelectedItem = null;
                        lvBadgeData_Badges.Width = 0d;

                        lblStatus.Content = string.Format("BadgeData entry for team with ID {0} ({1}) deleted.", teamId.ToString(), teamName);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the selected licensed UniColor entry outright; unlike unlicensing, no copy is
        /// kept under a shifted key.
        /// </summary>
        private void miLicensedTeams_Delete_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                ContextMenu cm = mi.CommandParameter as ContextMenu;
                if (cm != null && (cm.PlacementTarget as ListView).SelectedItem != null)
                {
                    var selectedEntry = (KeyValuePair<int, UniColorEntry>)(cm.PlacementTarget as ListView).SelectedItem;
                    int teamId = selectedEntry.Value.TeamId;
                    string teamName = selectedEntry.Value.TeamName;

                    MessageBoxResult mbr = System.Windows.MessageBox.Show(string.Format("Do you really want to delete licensed entry for team with ID {0} ({1})?", teamId.ToString(), teamName), "WARNING", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

                    if (mbr == MessageBoxResult.Yes)
                    {
                        // Remove the entry completely
                        if (StaticStructures.UnicolorEntries.ContainsKey(teamId))
                        {
                            StaticStructures.UnicolorEntries.Remove(teamId);
                            CurrentSaveManager.FileEntries["UNICOLOR"].NeedsSaving = true;
                        }

                        // Rebinding to a new filtered query (keys below maskUnlicensedRegular)
                        // drops the removed entry from the licensed list.
                        lvLicensedTeams.ItemsSource = StaticStructures.UnicolorEntries.Where(item => item.Key < maskUnlicensedRegular);
                        lvLicensedTeams.SelectedItem = null;
                        lvLicensedKits.Width = 0d;

                        btnSyncWithEDIT.IsEnabled = false;
                        btnDeleteEditModeKits.IsEnabled = false;

                        lblStatus.Content = string.Format("Licensed entry for team with ID {0} ({1}) deleted.", teamId.ToString(), teamName);
                    }
                }
            }
        }

        /// <summary>
        /// Writes every UniColor entry to a semicolon-separated CSV after the csvHeader line, one
        /// line per kit. Entries are sorted by dictionary key, and within an entry kits are sorted
        /// by the order value that kitTypeNamePairs gives their type name.
        /// </summary>
        private void miExportCsv_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.RestoreDirectory = true;
            sfd.InitialDirectory = initialSavePath;
            sfd.ValidateNames = true;
            sfd.FileName = "export_UniColor.csv";
            sfd.DefaultExt = ".csv";
            sfd.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
            sfd.Title = "Export UniColor.bin to CSV ...";

            if (sfd.ShowDialog() == true)
            {
                string filePath = sfd.FileName;
                // An existing file at the chosen path is first copied to path + ".bak",
                // overwriting any older backup.
                if (File.Exists(filePath))
                    File.Copy(filePath, filePath + ".bak", true);

                // Passing false for append truncates the file, which is then rewritten as UTF-8.
                using (StreamWriter writer = new StreamWriter(filePath, false, Encoding.UTF8))
                {
                    writer.WriteLine(csvHeader);

                    foreach (KeyValuePair<int, UniColorEntry> uniEntry in StaticStructures.UnicolorEntries.OrderBy(key => key.Key))
                    {
                        UniColorEntry uce = uniEntry.Value;
                        int tId = uce.TeamId;
                        int rId = uce.RealId;

                        // The type is decided in two passes. First, a type is picked when adding
                        // its mask to RealId gives TeamId. Then, if RealId itself is above a mask,
                        // that mask is subtracted and its type overrides the first choice.
                        string teamType = "(REGULAR)";

                        if (tId - maskLibertadores == rId)
                        {
                            teamType = "(LIBERTADORES)";
                        }
                        else if (tId - maskACL == rId)
                        {
                            teamType = "(ACL)";
                        }
                        else if (tId - maskSudamOld == rId)
                        {
                            teamType = "(SUDAMERICANA 2015)";
                        }
                        else if (tId - maskSudamNew == rId)
                        {
                            teamType = "(SUDAMERICANA 2016)";
                        }
                        else if (tId - maskUnlicensedRegular == rId)
                        {
                            teamType = "(REGULAR)";
                        }

                        // This pass checks from maskSudamNew down to maskLibertadores, so the
                        // first mask that RealId exceeds decides both the subtraction and the
                        // label.
                        if (rId > maskSudamNew)
                        {
                            rId = rId - maskSudamNew;
                            teamType = "(SUDAMERICANA 2016)";
                        }
                        else if (rId > maskSudamOld)
                        {
                            rId = rId - maskSudamOld;
                            teamType = "(SUDAMERICANA 2015)";
                        }
                        else if (rId > maskACL)
                        {
                            rId = rId - maskACL;
                            teamType = "(ACL)";
                        }
                        else if (rId > maskLibertadores)
                        {
                            rId = rId - maskLibertadores;
                            teamType = "(LIBERTADORES)";
                        }

                        string teamName = "";
                        // Only IDs below maskLibertadores or at or above maskUnlicensedRegular
                        // (looked up by real ID), and IDs from maskACL up to maskSudamOld (looked
                        // up by full ID), get a name. Each lookup takes the first name of the
                        // first pair whose key equals teamType, or null when there is none.
                        if ((tId < maskLibertadores) || (tId >= maskUnlicensedRegular))   // Regular team
                        {
                            teamName = StaticStructures.Teams[rId].Where(pair => pair.Key == teamType).ElementAtOrDefault(0).Value == null ? null : StaticStructures.Teams[rId].Where(pair => pair.Key == teamType).ElementAtOrDefault(0).Value.ElementAtOrDefault(0);
                        }
                        else if ((tId >= maskACL) && (tId < maskSudamOld))  // ACL
                        {
                            teamName = StaticStructures.Teams[tId].Where(pair => pair.Key == teamType).ElementAtOrDefault(0).Value == null ? null : StaticStructures.Teams[tId].Where(pair => pair.Key == teamType).ElementAtOrDefault(0).Value.ElementAtOrDefault(0);
                        }
                        // Non-regular types get their label appended; a null or empty name yields
                        // just a leading space and the label, such as " (ACL)".
                        if (teamType != "(REGULAR)")
                        {
                            teamName = teamName + " " + teamType;
                        }

                        // The new list copies only references, so the KitTypeOrder values set
                        // below are written into the entries still held in UnicolorEntries.
                        List<KitEntry> kitEntries = new List<KitEntry>(uce.KitEntries);
                        foreach (KitEntry ke in kitEntries)
                        {
                            // Every kit's type name is expected to appear in kitTypeNamePairs,
                            // whose values hold the name at index 0 and the sort order at index 1.
                            ke.KitTypeOrder = StaticStructures.kitTypeNamePairs.FirstOrDefault(x => x.Value[0] == ke.KitTypeName).Value[1];
                        }

                        foreach (KitEntry ke in kitEntries.OrderBy(x => x.KitTypeOrder))
                        {
                            string kitTypeName = ke.KitTypeName;
                            // Reverse lookup from type name to the byte key, which is written as
                            // the kit type column.
                            byte kitTypeValue = StaticStructures.kitTypeNamePairs.FirstOrDefault(x => x.Value[0] == kitTypeName).Key;
                            byte iconValue = ke.IconType;
                            System.Windows.Media.Color primColor = ke.Color1;
                            System.Windows.Media.Color secColor = ke.Color2;

                            // Columns are team ID in decimal, display name, kit type as two hex
                            // digits, icon in decimal, then primary and secondary R, G, B as two
                            // hex digits each; kit type 10 with primary (255, 0, 128) writes 0A,
                            // then the icon, then FF;00;80.
                            writer.WriteLine(tId.ToString() + ";" + teamName + ";" + kitTypeValue.ToString("X2") + ";" + iconValue.ToString() + ";" + primColor.R.ToString("X2") + ";" + primColor.G.ToString("X2") + ";" + primColor.B.ToString("X2") + ";" + secColor.R.ToString("X2") + ";" + secColor.G.ToString("X2") + ";" + secColor.B.ToString("X2"));
                        }

                    }

                }
                lblStatus.Content = "UniColor entries exported to " + Path.GetFileName(filePath) + " file!";

            }
        }

        /// <summary>
        /// Asks first with No as the default button, and calls ImportCsv(false) only on Yes; the
        /// question describes this path as emptying UniColor data before importing the CSV.
        /// </summary>
        private void miFullImportCsv_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult mbr = System.Windows.MessageBox.Show("Full import deletes everything in the current UniColor.bin file and imports CSV data to an empty UniColor.bin file.\n\nDo you want to proceed?", "WARNING", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No);

            if (mbr == MessageBoxResult.Yes)
            {
                ImportCsv(false);
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Calls ImportCsv(true) at once, without any confirmation.
        /// </summary>
        private void miPartialImportCsv_Click(object sender, RoutedEventArgs e)
        {
            ImportCsv(true);
        }
    }
}
