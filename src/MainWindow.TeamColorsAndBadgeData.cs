/*
 * Handles the team colour and badge data editor controls of the main window, plus a help box for
 * CSV import and export. Team ID boxes accept only digits up to a fixed length, whether typed or
 * pasted. The add and delete buttons change the shared dictionaries in StaticStructures. Each
 * change sets NeedsSaving on the matching CurrentSaveManager file entry, so the edit is written on
 * the next save. The league filter combo sets which badge entries are listed and which league-wide
 * controls are enabled; the licence buttons and the EDIT badge position combo then act on the
 * competition selected there.
 */
namespace Kit_Studio_2021 {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class MainWindow : Window {

        /// <summary>
        /// Shows fixed help text on the CSV export and import rules for UniColor data; it only
        /// displays the text and changes no state.
        /// </summary>
        private void miCsvFaq_Click(object sender, RoutedEventArgs e) {
            MessageBox.Show(@"Data import rules, in case you want to edit exported csv contents by yourself before importing it to another UniColor file:
1. If you want to change Team IDs or add new lines with completely new Team IDs, make sure that teams with changed/new IDs already exist in your Team.bin-Team6.bin files. It is not allowed to import unicolor entries for non-existing teams (a.k.a. Ghosts).
2. Certain data must be written in hex (see header line) - kit type and RGB color codes. Other data is either required as text (team names) or decimal numbers (everything else).
3. Team names in csv are completely irrelevant when importing - they are displayed in csv only as a convenience and are ignored during import. Accurate Team IDs are important.
4. You cannot have more than 10 entries per team (limitation imposed by Konami).
5. It is allowed to have less than 10 entries per team in csv when importing - import routines will automatically generate missing entries as 'Unused' slots with white kits
6. To avoid data corruption in UniColor.bin, contents of csv file are being thoroughly validated before any actual import takes place - any irregularity in your csv will result in cancelled import. Log file with all identified irregularities will be generated. You need to fix all irregularities before trying to import again.
7. Csv files must use semi-colon character ( ; ) as a separator - sorry Yanks, I won't support other characters, Notepad is your friend - CTRL+H -> Replace All instances of , with ; and save using UTF-8 encoding.
8. Always save csv file using UTF-8 text encoding.
9. Csv export/import is limited to UniColor.bin file only. It is not possible to export/import UniformParameter.bin or Team .bin's via Csv.

Re- Ghost team entries: Konami sometimes leaves so-called ghost team entries in default UniColor.bin – e.g. team with fake ID 262385 (real ID 241) in PES 2016, which exists only in UniColor.bin file, but it does not exist in Team.bin. It is advisable to delete such entries by yourself – either before exporting to csv or later in exported csv file. Trying to import csv data that contains references to such teams may cause failures during import – so you’ll end-up deleting them in csv file sooner or later anyways.
                
Q: How does the Export feature work?
A: Simple - you choose the file name and full contents of your UniColor.bin will be exported to a single .csv file

Q: Is it possible to perform partial export?
A: No. Full export only. Use any spreadsheet software capable of csv editing to delete or filter-out unwanted entries from the exported csv file.

Q: IMPORTANT: What's the difference between Full and Partial import?
A: 
- Full import deletes (drops) all the current contents of your UniColor.bin and effectively performs import from a csv file into a blank UniColor.bin - you'll end-up with UniColor.bin having only entries from the csv file you used for import. Use with caution!
- Partial import doesn't discard existing contents of your UniColor.bin file - it uses existing UniColor content as a baseline to:
a) update team entries with data from csv - for the teams that already exist in your UniColor.bin, or
b) add new team entries with data from csv - for the teams that do not exist in your UniColor.bin yet (but they MUST exist in your Team.bin-Team6.bin files)

Q: Is there a GUI option to select which teams are going to be imported during Partial import?
A: No. The partiality of import is governed by the csv content. Import routines (either Partial or Full) always import entire contents of selected csv file - it is up to you to decide how many teams you want to keep in csv file used for importing.

Q: So, how do I import csv data for just a few teams?
A: Use the spreadsheet editing software to create new csv file that contains only entries for the teams you wish to update. Then perform Partial import using your new csv file. 

Q: I keep getting the message box saying that 'Import is cancelled because CSV file contains invalid data.' What should I do?
A: Inspect thoroughly the csvimporterrors_log.txt file that will be created alongside Kit Studio.exe. You must fix all the errors reported in the log file to be able to import from your csv.",
            @"CSV Export/Import F.A.Q.",
            MessageBoxButton.OK,
            MessageBoxImage.Asterisk);
        }

        #region TeamColor Editor controls

        /// <summary>
        /// PreviewTextInput runs before the text is inserted, and setting Handled to true drops it.
        /// A keystroke is refused if it is not all digits or if the box already holds 6 characters.
        /// The length test uses the current text, so "12345" still accepts a sixth digit, while
        /// "123456" refuses any further digit.
        /// </summary>
        private void txtAddTeamId_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            var box = sender as TextBox;
            e.Handled = !IsTextAllowed(e.Text) || !(box.Text.Length < 6);
        }

        /// <summary>
        /// Same filter as the six-digit team ID box, but the box is capped at 4 characters, so
        /// "1234" refuses a fifth digit.
        /// </summary>
        private void txtAddTeamColor_TeamId_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            var box = sender as TextBox;
            e.Handled = !IsTeamColorTextAllowed(e.Text) || !(box.Text.Length < 4);
        }

        /// <summary>
        /// Badge data twin of the team colour filter: digits only, and at most 4 characters already
        /// in the box.
        /// </summary>
        private void txtAddBadgeData_TeamId_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            var box = sender as TextBox;
            e.Handled = !IsBadgeDataTextAllowed(e.Text) || !(box.Text.Length < 4);
        }

        /// <summary>
        /// Matches zero to six digits and nothing else, so an empty string passes. Pasted text must
        /// match as a whole: "1234567" or "12a" fails. A new Regex is built on each call.
        /// </summary>
        private bool IsTextAllowed(string text) {
            Regex regex = new Regex("^[0-9]{0,6}$");  // regex that matches allowed text
            return regex.IsMatch(text);
        }

        /// <summary>
        /// Zero to four digits; the team colour typing and paste handlers use this check.
        /// </summary>
        private bool IsTeamColorTextAllowed(string text) {
            Regex regex = new Regex("^[0-9]{0,4}$");  // regex that matches allowed text
            return regex.IsMatch(text);
        }

        /// <summary>
        /// Same four-digit pattern as the team colour check, kept as a separate method for the
        /// badge data box.
        /// </summary>
        private bool IsBadgeDataTextAllowed(string text) {
            Regex regex = new Regex("^[0-9]{0,4}$");  // regex that matches allowed text
            return regex.IsMatch(text);
        }

        /// <summary>
        /// Cancels a paste unless the clipboard holds a string of at most 4 digits. A valid paste
        /// first empties the box, so the pasted digits replace the old text instead of joining it.
        /// Without this, "12" pasted into "345" could give five digits and get past the typing
        /// limit.
        /// </summary>
        private void txtAddTeamColor_TeamId_DataPasting(object sender, DataObjectPastingEventArgs e) {
            if (e.DataObject.GetDataPresent(typeof(string))) {
                string text = (string)e.DataObject.GetData(typeof(string));
                if (!IsTeamColorTextAllowed(text)) { e.CancelCommand(); return; }
                (sender as TextBox).Text = "";
            }
            else { e.CancelCommand(); return; }
        }

        /// <summary>
        /// Paste counterpart of the six-digit filter. Non-string data or text failing the pattern
        /// cancels the paste; otherwise the box is cleared so the paste replaces its content.
        /// </summary>
        private void txtAddTeamId_DataPasting(object sender, DataObjectPastingEventArgs e) {
            if (e.DataObject.GetDataPresent(typeof(string))) {
                string text = (string)e.DataObject.GetData(typeof(string));
                if (!IsTextAllowed(text)) { e.CancelCommand(); return; }
                (sender as TextBox).Text = "";
            }
            else { e.CancelCommand(); return; }
        }

        /// <summary>
        /// Paste counterpart of the badge data filter, following the same clear-then-paste rule
        /// with the four-digit pattern.
        /// </summary>
        private void txtAddBadgeData_TeamId_DataPasting(object sender, DataObjectPastingEventArgs e) {
            if (e.DataObject.GetDataPresent(typeof(string))) {
                string text = (string)e.DataObject.GetData(typeof(string));
                if (!IsBadgeDataTextAllowed(text)) { e.CancelCommand(); return; }
                (sender as TextBox).Text = "";
            }
            else { e.CancelCommand(); return; }
        }

        /// <summary>
        /// Removes every team colour entry whose TeamName is exactly the empty string; an entry
        /// with a null name is not matched. The Any test comes first, so the confirmation prompt
        /// appears only when there is something to delete.
        /// </summary>
        private void btnDeleteUnknownTeamColorEntries_Click(object sender, RoutedEventArgs e) {
            if (StaticStructures.TeamcolorEntries.Any(pair => pair.Value.TeamName == "")) {
                if (MessageBox.Show("Do you really want to delete all unknown entries?", "WARNING", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                    int numberOfDeletedEntries = 0;
                    // Iterates over a ToList snapshot because removing keys from a Dictionary
                    // while enumerating it directly throws InvalidOperationException.
                    foreach (var pair in StaticStructures.TeamcolorEntries.ToList()) {
                        if (pair.Value.TeamName == "") {
                            StaticStructures.TeamcolorEntries.Remove(pair.Key);
                            numberOfDeletedEntries++;
                        }
                    }
                    // If the selected entry was among those removed, SelectedItem is null and the
                    // colour detail list is emptied; otherwise the list scrolls back to the
                    // surviving selection.
                    lvTeamColors.Items.Refresh();
                    if (null == lvTeamColors.SelectedItem) { lvTeamColors_Colors.ItemsSource = null; }
                    else { lvTeamColors.ScrollIntoView(lvTeamColors.SelectedItem); }

                    // Marks the team colour file as changed so the deletions are written on save.
                    CurrentSaveManager.FileEntries["TEAMCOLOR"].NeedsSaving = true;

                    MessageBox.Show(string.Format("{0} unknown TeamColor entries deleted", numberOfDeletedEntries.ToString()), "INFO", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.lblStatus.Content = string.Format("{0} unknown TeamColor entries deleted", numberOfDeletedEntries.ToString());
                }
            }
            else { MessageBox.Show("Unknown TeamColor entries not found - nothing to delete", "INFO", MessageBoxButton.OK, MessageBoxImage.Asterisk); }
        }

        private void btnAddTeamColorEntry_Click(object sender, RoutedEventArgs e) {
            // An empty box, or text that is no number (a typed space passes the digit filter),
            // maps to -1 and is rejected just below.
            int newTeamId = int.TryParse(txtAddTeamColor_TeamId.Text, out int parsedTeamId) ? parsedTeamId : -1;

            if (-1 == newTeamId) {
                MessageBox.Show("Please enter valid team ID", "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The team must exist in Teams under its plain ID or under ID + maskACL. For example,
            // typing 101 passes if Teams has key 101 or key 101 + maskACL.
            if (!StaticStructures.Teams.Any(pair => pair.Key == newTeamId || pair.Key == newTeamId + maskACL)) {
                MessageBox.Show(string.Format("Cannot add this entry because team with ID {0} does not exist in your Team.bin file.\n\nAdd new teams to Team files first using other external tools, then reopen Kit Studio to add this entry.", newTeamId.ToString()), "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Duplicate IDs are refused, so the Add call below cannot throw on an existing key.
            if (StaticStructures.TeamcolorEntries.ContainsKey(newTeamId)) {
                MessageBox.Show(string.Format("Cannot add this entry because team with ID {0} already exists in your TeamColor.bin file", newTeamId.ToString()), "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Fully opaque white; all four colours of the new entry start with it.
            Color white = new Color() { A = 255, R = 255, G = 255, B = 255 };

            // The name is the first element of the first value stored for this team, turned into a
            // string. It becomes null when that first value is null, and it stays "" when the team
            // exists only under its ACL key.
            string teamName = "";
            if (StaticStructures.Teams.ContainsKey(newTeamId)) {
                teamName = StaticStructures.Teams[newTeamId].ElementAt(0).Value == null ? null : StaticStructures.Teams[newTeamId].ElementAt(0).Value.ElementAt(0).ToString();
            }
            // Falls back to the ACL key when no name was found. Example: no name under 101 but "X"
            // under 101 + maskACL gives "X (ACL)". The check at 146 ensures one of the two keys
            // exists.
            if (teamName == null || teamName == "") {
                if (StaticStructures.Teams.ContainsKey(newTeamId + maskACL)) {
                    teamName = StaticStructures.Teams[newTeamId + maskACL].ElementAt(0).Value == null ? null : StaticStructures.Teams[newTeamId + maskACL].ElementAt(0).Value.ElementAt(0).ToString();
                    if (teamName != null) { teamName += " (ACL)"; }
                }
            }

            // The new entry holds exactly one TeamColors set: four white colours plus whatever
            // getUniColorEntry returns for this ID.
            TeamColorEntry newTeamEntry = new TeamColorEntry(
                newTeamId,
                teamName,
                4,
                new System.Collections.Generic.List<TeamColors>(1)
                    {
                        new TeamColors(white, white, white, white, getUniColorEntry(newTeamId))
                    }
            );

            // Refreshing the list after Add is needed because the ListView is bound to the
            // dictionary directly and does not notice the new key by itself.
            StaticStructures.TeamcolorEntries.Add(newTeamId, newTeamEntry);
            lvTeamColors.Items.Refresh();

            // Marks the team colour file for saving; the status bar and message box then repeat
            // the new ID and resolved name.
            CurrentSaveManager.FileEntries["TEAMCOLOR"].NeedsSaving = true;

            this.lblStatus.Content = string.Format("Team with ID {0} ({1}) added to Teamcolor entries.", newTeamId, teamName);
            MessageBox.Show(string.Format("Team with ID {0} ({1}) added to Teamcolor entries.", newTeamId, teamName), "INFO", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Follows the same path as adding a team colour entry: parse, check that the team exists,
        /// refuse duplicates, resolve the name. It then adds a competition name and a single
        /// default badge entry.
        /// </summary>
        private void btnAddBadgeDataEntry_Click(object sender, RoutedEventArgs e) {
            // Same rule as for team colours: -1 stands for no input or text that is no number.
            int newTeamId = int.TryParse(txtAddBadgeData_TeamId.Text, out int parsedTeamId) ? parsedTeamId : -1;

            if (-1 == newTeamId) {
                MessageBox.Show("Please enter valid team ID", "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Same existence rule as for team colours: the plain ID or ID + maskACL must be a key
            // in Teams.
            if (!StaticStructures.Teams.Any(pair => pair.Key == newTeamId || pair.Key == newTeamId + maskACL)) {
                MessageBox.Show(string.Format("Cannot add this entry because team with ID {0} does not exist in your Team.bin file.\n\nAdd new teams to Team files first using other external tools, then reopen Kit Studio to add this entry.", newTeamId.ToString()), "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Checks BadgeDataEntries, not TeamcolorEntries, so a team can be added here even if
            // it already has a colour entry.
            if (StaticStructures.BadgeDataEntries.ContainsKey(newTeamId)) {
                MessageBox.Show(string.Format("Cannot add this entry because team with ID {0} already exists in your BadgeData.bin file", newTeamId.ToString()), "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }


            // Name lookup is the same as for team colours, including the " (ACL)" suffix on
            // fallback.
            string teamName = "";
            if (StaticStructures.Teams.ContainsKey(newTeamId)) {
                teamName = StaticStructures.Teams[newTeamId].ElementAt(0).Value == null ? null : StaticStructures.Teams[newTeamId].ElementAt(0).Value.ElementAt(0).ToString();
            }
            if (teamName == null || teamName == "") {
                if (StaticStructures.Teams.ContainsKey(newTeamId + maskACL)) {
                    teamName = StaticStructures.Teams[newTeamId + maskACL].ElementAt(0).Value == null ? null : StaticStructures.Teams[newTeamId + maskACL].ElementAt(0).Value.ElementAt(0).ToString();
                    if (teamName != null) { teamName += " (ACL)"; }
                }
            }

            // Competitionentry_LeagueEntries is keyed by team ID here; a team without an entry
            // gets "". The league filter matches on CompName, so this value decides under which
            // league the new entry is listed.
            string compName = "";
            if (StaticStructures.Competitionentry_LeagueEntries.ContainsKey(newTeamId)) { compName = StaticStructures.Competitionentry_LeagueEntries[newTeamId].CompName; }

            // Created with one BadgeEntry built from the team ID and three zero values.
            BadgeDataEntry newTeamEntry = new BadgeDataEntry(
                newTeamId,
                teamName,
                compName,
                new System.Collections.Generic.List<BadgeEntry>(1)
                    {
                        new BadgeEntry(newTeamId, 0, 0,0)
                    }
            );

            StaticStructures.BadgeDataEntries.Add(newTeamId, newTeamEntry);
            lvBadgeData.Items.Refresh();

            // Marks the badge data file for saving after the list shows the new row.
            CurrentSaveManager.FileEntries["BADGEDATA"].NeedsSaving = true;

            this.lblStatus.Content = string.Format("Team with ID {0} ({1}) added to BadgeData entries.", newTeamId, teamName);
            MessageBox.Show(string.Format("Team with ID {0} ({1}) added to BadgeData entries.", newTeamId, teamName), "INFO", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        #endregion

        #region BadgeData controls

        /// <summary>
        /// Casting SelectedItem to KeyValuePair assumes a league row is selected. A league missing
        /// from Competitions_Full is left untouched and gets no message.
        /// </summary>
        private void btnBadgeData_LicenceCompetition_Click(object sender, RoutedEventArgs e) {
            int compId = ((KeyValuePair<int, string>)cbBadgeData_LeagueFilter.SelectedItem).Key;
            string compName = ((KeyValuePair<int, string>)cbBadgeData_LeagueFilter.SelectedItem).Value;

            if (StaticStructures.Competitions_Full.ContainsKey(compId)) {
                StaticStructures.Competitions_Full[((KeyValuePair<int, string>)cbBadgeData_LeagueFilter.SelectedItem).Key].IsLicensed = true;

                this.btnBadgeData_LicenceCompetition.IsEnabled = false;
                this.btnBadgeData_UnlicenceCompetition.IsEnabled = true;
                // Adds the league to the licence list and removes it from the unlicence list, so a
                // league sits in at most one pending list. The last click decides, e.g. licence
                // then unlicence leaves it only in CompetitionsToUnlicense.
                if (!CompetitionsToLicense.ContainsKey(compId)) { CompetitionsToLicense.Add(compId, StaticStructures.Competitions_Full[compId]); }
                if (CompetitionsToUnlicense.ContainsKey(compId)) { CompetitionsToUnlicense.Remove(compId); }
                CurrentSaveManager.FileEntries["COMPETITION"].NeedsSaving = true;

                this.lblStatus.Content = string.Format("League with ID {0} ({1}) is marked for licensing in Competition.bin.", compId, compName);
                MessageBox.Show(string.Format("League with ID {0} ({1}) is marked for licensing in Competition.bin.", compId, compName), "INFO", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Mirror of the licence handler: clears IsLicensed and swaps which button is enabled.
        /// </summary>
        private void btnBadgeData_UnlicenceCompetition_Click(object sender, RoutedEventArgs e) {
            int compId = ((KeyValuePair<int, string>)cbBadgeData_LeagueFilter.SelectedItem).Key;
            string compName = ((KeyValuePair<int, string>)cbBadgeData_LeagueFilter.SelectedItem).Value;

            if (StaticStructures.Competitions_Full.ContainsKey(compId)) {
                StaticStructures.Competitions_Full[((KeyValuePair<int, string>)cbBadgeData_LeagueFilter.SelectedItem).Key].IsLicensed = false;

                this.btnBadgeData_LicenceCompetition.IsEnabled = true;
                this.btnBadgeData_UnlicenceCompetition.IsEnabled = false;
                // Keeps the two pending lists exclusive the other way round: the league goes into
                // the unlicence list and out of the licence list.
                if (!CompetitionsToUnlicense.ContainsKey(compId)) { CompetitionsToUnlicense.Add(compId, StaticStructures.Competitions_Full[compId]); }
                if (CompetitionsToLicense.ContainsKey(compId)) { CompetitionsToLicense.Remove(compId); }
                CurrentSaveManager.FileEntries["COMPETITION"].NeedsSaving = true;

                this.lblStatus.Content = string.Format("League with ID {0} ({1}) is marked for unlicensing in Competition.bin.", compId, compName);
                MessageBox.Show(string.Format("League with ID {0} ({1}) is marked for unlicensing in Competition.bin.", compId, compName), "INFO", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// For every badge entry whose CompName equals the selected league's name, sets home and
        /// away badge IDs on the first BadgeEntry only; any further BadgeEntry items keep their
        /// values.
        /// </summary>
        private void btnAssignBadgeToEntireLeague_Click(object sender, RoutedEventArgs e) {
            foreach (var pair in StaticStructures.BadgeDataEntries.Where(item => item.Value.CompName == ((KeyValuePair<int, string>)cbBadgeData_LeagueFilter.SelectedItem).Value)) {
                BadgeDataEntry entry = pair.Value;
                // The spinner value goes through ToString and byte.Parse, so it must be a whole
                // number from 0 to 255; e.g. 12 becomes byte 12, while 300 makes byte.Parse throw.
                entry.BadgeEntry[0].BadgeIDHome = byte.Parse(udBadgeID_EntireLeague.Value.ToString());
                entry.BadgeEntry[0].BadgeIDAway = byte.Parse(udBadgeID_EntireLeague.Value.ToString());
            }

            // Refreshes the badge detail list, since the edited objects do not cause it to redraw
            // by themselves.
            lvBadgeData_Badges.Items.Refresh();

            CurrentSaveManager.FileEntries["BADGEDATA"].NeedsSaving = true;
        }

        /// <summary>
        /// Stores the chosen sleeve badge position for the selected league in Competitions_Full. It
        /// runs only when a real league (key above -1) and a position item are both selected. When
        /// the league filter sets this combo's index to -1, SelectedItem is null, so that path
        /// passes the guard without writing anything.
        /// </summary>
        private void cbBadgeData_BadgePositionEDIT_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (((KeyValuePair<int, string>)cbBadgeData_LeagueFilter.SelectedItem).Key > -1 && cbBadgeData_BadgePositionEDIT.SelectedItem != null) {
                KeyValuePair<int, string> kvPair = (KeyValuePair<int, string>)cbBadgeData_BadgePositionEDIT.SelectedItem;
                int compID = ((KeyValuePair<int, string>)cbBadgeData_LeagueFilter.SelectedItem).Key;
                if (StaticStructures.Competitions_Full.ContainsKey(compID)) {
                    // The position key is cast to byte and saved. The Edited flag is true for any
                    // nonzero key, so choosing key 0 clears it.
                    StaticStructures.Competitions_Full[compID].SleeveBadgeValueFromEdit = (byte)kvPair.Key;
                    StaticStructures.Competitions_Full[compID].SleeveBadgeValueFromEdit_Edited = kvPair.Key != 0;

                    // Sleeve badge positions are saved to the EDIT file, not to Competition.bin or
                    // BadgeData.bin.
                    CurrentSaveManager.FileEntries["EDIT"].NeedsSaving = true;
                }
            }
        }

        private void cbBadgeData_LeagueFilter_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // A new Open replaces the league list, which clears its selection.
            if (null == cbBadgeData_LeagueFilter.SelectedItem) { return; }

            // Remembers the selected team ID before ItemsSource changes, so it can be checked
            // later against the filtered list; 0 means no selection.
            var oldSelectedTeamId = 0;

            if (null != lvBadgeData.SelectedItem) {
                oldSelectedTeamId = ((KeyValuePair<int, BadgeDataEntry>)lvBadgeData.SelectedItem).Value.TeamId;
            }

            // Key -1 is the no-league row. It shows every badge entry, disables all league-wide
            // controls, and re-enables the text filter after clearing it.
            if (-1 == ((KeyValuePair<int, string>)cbBadgeData_LeagueFilter.SelectedItem).Key) { //no league is selected
                this.udBadgeID_EntireLeague.IsEnabled = false;
                this.udBadgeID_EntireLeague.Value = 0;
                this.btnBadgeData_LicenceCompetition.IsEnabled = false;
                this.btnBadgeData_UnlicenceCompetition.IsEnabled = false;
                this.lvBadgeData.ItemsSource = StaticStructures.BadgeDataEntries;
                this.btnAssignBadgeToEntireLeague.IsEnabled = false;
                this.cbBadgeData_BadgePositionEDIT.SelectedIndex = -1;
                this.cbBadgeData_BadgePositionEDIT.IsEnabled = false;
                this.cbBadgeData_BadgePositionEDIT.ToolTip = "";
                this.txtBadgeDataFilter.Text = "";
                this.txtBadgeDataFilter.IsEnabled = true;

            } else {
                // The Where query is lazy, and its lambda reads the combo's SelectedItem each time
                // the list is enumerated, not the value at the time of assignment.
                this.lvBadgeData.ItemsSource = StaticStructures.BadgeDataEntries.Where(item => item.Value.CompName == ((KeyValuePair<int, string>)cbBadgeData_LeagueFilter.SelectedItem).Value);
                this.udBadgeID_EntireLeague.IsEnabled = true;
                this.btnAssignBadgeToEntireLeague.IsEnabled = true;
                // Free-text filtering is switched off while a league filter is active.
                this.txtBadgeDataFilter.IsEnabled = false;

                // League controls are updated only for leagues present in Competitions_Full. The
                // EDIT position combo is enabled only for leagues with EDIT data, and its index is
                // set from the stored sleeve badge value.
                if (StaticStructures.Competitions_Full.ContainsKey(((KeyValuePair<int, string>)cbBadgeData_LeagueFilter.SelectedItem).Key)) {
                    if (StaticStructures.Competitions_Full[((KeyValuePair<int, string>)cbBadgeData_LeagueFilter.SelectedItem).Key].CompExistsInEDIT) {
                        this.cbBadgeData_BadgePositionEDIT.IsEnabled = true;
                        this.cbBadgeData_BadgePositionEDIT.SelectedIndex = StaticStructures.Competitions_Full[((KeyValuePair<int, string>)cbBadgeData_LeagueFilter.SelectedItem).Key].SleeveBadgeValueFromEdit;
                        this.cbBadgeData_BadgePositionEDIT.ToolTip = "";
                    } else {
                        this.cbBadgeData_BadgePositionEDIT.SelectedIndex = -1;
                        this.cbBadgeData_BadgePositionEDIT.IsEnabled = false;
                        this.cbBadgeData_BadgePositionEDIT.ToolTip = "League has no data in EDIT00000000.";
                    }
                    // Exactly one licence button is enabled: the one that would change the
                    // league's current IsLicensed state.
                    if (StaticStructures.Competitions_Full[((KeyValuePair<int, string>)cbBadgeData_LeagueFilter.SelectedItem).Key].IsLicensed) {
                        this.btnBadgeData_LicenceCompetition.IsEnabled = false;
                        this.btnBadgeData_UnlicenceCompetition.IsEnabled = true;
                    } else {
                        this.btnBadgeData_LicenceCompetition.IsEnabled = true;
                        this.btnBadgeData_UnlicenceCompetition.IsEnabled = false;
                    }
                }
            }

            // An empty list hides the badge detail list by setting its width to 0 and clears the
            // selection.
            if (0 == lvBadgeData.Items.Count) {
                lvBadgeData.SelectedItem = null;
                lvBadgeData_Badges.Width = 0;
            } else {
                lvBadgeData.ScrollIntoView(lvBadgeData.SelectedItem);

                // A previous selection (ID above 0) that is not among the filtered rows is cleared
                // and the detail list is hidden. Example: team 101 selected, then a league without
                // 101 is chosen, so the selection becomes null and the width becomes 0.
                if (oldSelectedTeamId > 0 &&
                    !lvBadgeData.Items.Cast<KeyValuePair<int, BadgeDataEntry>>().Any(pair => pair.Value.TeamId == oldSelectedTeamId)) {
                    lvBadgeData.SelectedItem = null;
                    lvBadgeData_Badges.Width = 0;
                }
            }
        }
        #endregion
    }
}
