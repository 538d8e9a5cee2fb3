/*
 * Loads the game data files under the configured root folder into shared static tables and the
 * window's list views, then turns editing controls on or off by the outcome. Open asks before
 * discarding unsaved work, clears every table, pending list and control, and then loads the files
 * in a fixed order. After each successful load it registers the file under a key in
 * CurrentSaveManager with NeedsSaving reset. Team.bin must load before UniColor.bin, whose entries
 * look their names up in Teams, and Competition.bin must load before CompetitionEntry.bin. The
 * parsers cut the decoded bytes into fixed-size records and read fields at fixed offsets; they
 * throw when the file reader returns null, and Open catches that as a failed load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Wintellect.PowerCollections;

namespace Kit_Studio_2021
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reloads every data file and rebuilds the UI state; on any load failure it returns the
        /// window to the same empty state as before a first open.
        /// </summary>
        private void Open()
        {
            // Defaults to Yes, so the load goes ahead without asking when the work is saved, on
            // the first opening, or when no registered file has NeedsSaving set.
            MessageBoxResult mbr = MessageBoxResult.Yes;

            if (!isSaved && !firstOpening)
            {
                // The warning appears only if at least one registered file entry is marked
                // NeedsSaving; answering No skips the whole reload and leaves the current data
                // untouched.
                if (CurrentSaveManager.FileEntries.Any(x => x.Value.NeedsSaving))
                    mbr = MessageBox.Show("You haven't saved your changes yet. Clicking YES at this point would discard all your unsaved work.\n\nDo you wish to proceed?", "WARNING", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            }

            if (mbr == MessageBoxResult.Yes)
            {
                // Collects failures from all loads below; each load still runs after an earlier
                // one fails, and only this flag decides the final state.
                bool errorHappened = false;

                // Every shared table is emptied before loading, because the loaders add to these
                // maps and reloading on top of old data would mix both sets of entries.
                StaticStructures.Teams.Clear();
                StaticStructures.UnicolorEntries.Clear();
                StaticStructures.RefcolorEntries.Clear();
                StaticStructures.TeamcolorEntries.Clear();
                StaticStructures.BadgeDataEntries.Clear();
                TeamEntries.Clear();
                StaticStructures.Competitionentry_LeagueEntries.Clear(); // c-c-c-combo breaker
                StaticStructures.Competitions_Full.Clear();
                StaticStructures.Competitions.Clear();

                // Pending selections (teams to license, kits to delete and so on) refer to the old
                // data, so they are dropped together with it.
                TeamsToLicense.Clear();
                TeamsToUnlicense.Clear();
                TeamsToSyncKitRefs.Clear();
                EditModeKitsToDelete.Clear();
                AllEditModeKits.Clear();
                // Rebinds the team lists to filtered views of the now-empty color map: keys
                // strictly below maskUnlicensedRegular go to the licensed list and keys strictly
                // above it go to the unlicensed list.
                lvLicensedTeams.ItemsSource = StaticStructures.UnicolorEntries.Where(item => item.Key < maskUnlicensedRegular);
                lvUnlicensedTeams.ItemsSource = StaticStructures.UnicolorEntries.Where(item => item.Key > maskUnlicensedRegular);

                // Detail lists are unbound so that no stale rows stay visible while the files
                // load.
                lvLicensedKits.ItemsSource = null;
                lvRefs.ItemsSource = null;
                lvRefsKits.ItemsSource = null;
                lvTeamColors.ItemsSource = null;
                lvTeamColors_Colors.ItemsSource = null;
                lvBadgeData.ItemsSource = null;
                lvBadgeData_Badges.ItemsSource = null;

                CompetitionsToLicense.Clear();
                CompetitionsToUnlicense.Clear();
                // Every action control starts disabled; the success branch at the end turns a
                // subset back on, while selection-driven buttons such as license or delete stay
                // off until something is selected.
                btnDeleteUniColorEntry.IsEnabled = false;
                btnLicenseTeams.IsEnabled = false;
                btnSyncWithEDIT.IsEnabled = false;
                btnDeleteEditModeKits.IsEnabled = false;
                chkLicenseInTeamBinToo.IsEnabled = false;
                txtAddTeamId.IsEnabled = false;
                btnAddUniColorEntry.IsEnabled = false;
                txtAddTeamColor_TeamId.IsEnabled = false;
                btnAddTeamColorEntry.IsEnabled = false;
                btnDeleteUnknownTeamColorEntries.IsEnabled = false;
                txtAddBadgeData_TeamId.IsEnabled = false;
                btnAddBadgeDataEntry.IsEnabled = false;
                cbBadgeData_LeagueFilter.IsEnabled = false;
                btnBadgeData_LicenceCompetition.IsEnabled = false;
                btnBadgeData_UnlicenceCompetition.IsEnabled = false;
                cbBadgeData_BadgePositionEDIT.IsEnabled = false;
                btnAssignBadgeToEntireLeague.IsEnabled = false;
                udBadgeID_EntireLeague.IsEnabled = false;
                btnDeleteAllEditModeKits.IsEnabled = false;
                btnSyncAllKitsWithEDIT.IsEnabled = false;
                txtLicFilter.IsEnabled = false;
                txtUnlicFilter.IsEnabled = false;
                txtTeamColorFilter.IsEnabled = false;
                txtBadgeDataFilter.IsEnabled = false;
                btnExportAllKitConfigs.IsEnabled = false;
                chkIncludeFtexToo.IsEnabled = false;
                btnChangeEditVersion.IsEnabled = false;
                btnImportAllKitConfigs.IsEnabled = false;

                //Team.bin
                string teamBinFilePath = Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, PathRoots.team_bins_root, "Team.bin");
                // Each file block follows the same pattern: parse, then add a CurrentSaveManager
                // entry keyed by a fixed tag, or on a reload clear NeedsSaving on the existing
                // entry.
                try
                {
                    LoadTeamFile(teamBinFilePath);

                    // CurrentSaveManager
                    if (!CurrentSaveManager.FileEntries.ContainsKey("TEAM"))
                        CurrentSaveManager.FileEntries.Add("TEAM", new SaveManager.FileEntry(Path.GetFileName(teamBinFilePath)));
                    else
                        CurrentSaveManager.FileEntries["TEAM"].NeedsSaving = false;
                }
                catch (Exception)
                {
                    // The dialog result overwrites mbr, but that value is no longer read; the
                    // failure counts only through errorHappened.
                    mbr = MessageBox.Show("Team.bin cannot be loaded/found.\n\nAborting.", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                    errorHappened = true;
                }

                //UniColors
                string uniColorBinFilePath = Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, PathRoots.unicolor_root, "UniColor.bin");
                try
                {
                    // Runs after Team.bin because each color entry takes its display name from
                    // StaticStructures.Teams.
                    LoadUniColorEntries(uniColorBinFilePath);

                    // CurrentSaveManager
                    if (!CurrentSaveManager.FileEntries.ContainsKey("UNICOLOR"))
                        CurrentSaveManager.FileEntries.Add("UNICOLOR", new SaveManager.FileEntry(Path.GetFileName(uniColorBinFilePath)));
                    else
                        CurrentSaveManager.FileEntries["UNICOLOR"].NeedsSaving = false;
                }
                catch (Exception)
                {
                    mbr = MessageBox.Show("UniColor.bin cannot be loaded/found.\n\nAborting.", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                    errorHappened = true;
                }

                //UniParam
                string uniParamBinFilePath = Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, PathRoots.uniparam_root, "UniformParameter.bin");
                try
                {
                    // Parsing of this file is handed to UniformParameter.LoadUniformParameterFile;
                    // any exception it throws is treated as a failed load.
                    LoadUniParam(uniParamBinFilePath);

                    // CurrentSaveManager
                    if (!CurrentSaveManager.FileEntries.ContainsKey("UNIPARAM"))
                        CurrentSaveManager.FileEntries.Add("UNIPARAM", new SaveManager.FileEntry(Path.GetFileName(uniParamBinFilePath)));
                    else
                        CurrentSaveManager.FileEntries["UNIPARAM"].NeedsSaving = false;
                }
                catch (Exception)
                {
                    mbr = MessageBox.Show("UniformParameter.bin cannot be loaded/found.\n\nAborting.", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                    errorHappened = true;
                }

                //Competition
                string compBinFilePath = Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, PathRoots.comp_root, "Competition.bin");
                try
                {
                    // Fills Competitions, which the competition entry filter and the league filter
                    // combo box both read later.
                    LoadCompetitions(compBinFilePath);

                    // CurrentSaveManager
                    if (!CurrentSaveManager.FileEntries.ContainsKey("COMPETITION"))
                        CurrentSaveManager.FileEntries.Add("COMPETITION", new SaveManager.FileEntry(Path.GetFileName(compBinFilePath)));
                    else
                        CurrentSaveManager.FileEntries["COMPETITION"].NeedsSaving = false;
                }
                catch (Exception)
                {
                    mbr = MessageBox.Show("Competition.bin cannot be loaded/found.\n\nAborting.", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                    errorHappened = true;
                }

                //CompetitionEntry
                string compEntryBinFilePath = Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, PathRoots.compentry_root, "CompetitionEntry.bin");
                try
                {
                    // Competition.bin is loaded first, so its league filter checks the leagues
                    // that LoadCompetitions put into Competitions.
                    LoadCompEntry(compEntryBinFilePath);

                    // CurrentSaveManager
                    if (!CurrentSaveManager.FileEntries.ContainsKey("COMPENTRY"))
                        CurrentSaveManager.FileEntries.Add("COMPENTRY", new SaveManager.FileEntry(Path.GetFileName(compEntryBinFilePath)));
                    else
                        CurrentSaveManager.FileEntries["COMPENTRY"].NeedsSaving = false;
                }
                catch (Exception)
                {
                    mbr = MessageBox.Show("CompetitionEntry.bin cannot be loaded/found.\n\nAborting.", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                    errorHappened = true;
                }

                //RefColors
                string refColorBinFilePath = Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, PathRoots.refcolor_root, "RefereeColor.bin");
                try
                {
                    // Referee colors use the same 85-byte record layout as uniform colors.
                    LoadRefColorEntries(refColorBinFilePath);

                    // CurrentSaveManager
                    if (!CurrentSaveManager.FileEntries.ContainsKey("REFCOLOR"))
                        CurrentSaveManager.FileEntries.Add("REFCOLOR", new SaveManager.FileEntry(Path.GetFileName(refColorBinFilePath)));
                    else
                        CurrentSaveManager.FileEntries["REFCOLOR"].NeedsSaving = false;
                }
                catch (Exception)
                {
                    mbr = MessageBox.Show("RefereeColor.bin cannot be loaded/found.\n\nAborting.", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                    errorHappened = true;
                }

                //TeamColors
                string teamColorBinFilePath = Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, PathRoots.teamcolor_root, "TeamColor.bin");
                try
                {
                    // TeamColor.bin is read by LoadTeamColorEntries into TeamcolorEntries, which
                    // was cleared above.
                    LoadTeamColorEntries(teamColorBinFilePath);

                    // CurrentSaveManager
                    if (!CurrentSaveManager.FileEntries.ContainsKey("TEAMCOLOR"))
                        CurrentSaveManager.FileEntries.Add("TEAMCOLOR", new SaveManager.FileEntry(Path.GetFileName(teamColorBinFilePath)));
                    else
                        CurrentSaveManager.FileEntries["TEAMCOLOR"].NeedsSaving = false;
                }
                catch (Exception)
                {
                    mbr = MessageBox.Show("TeamColor.bin cannot be loaded/found.\n\nAborting.", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                    errorHappened = true;
                }

                //Competition Regulation
                string competitionRegulationBinFilePath = Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, PathRoots.compreg_root, "CompetitionRegulation.bin");
                try
                {
                    // CompetitionRegulation.bin is not parsed here; it is only registered for
                    // saving when it exists, and a missing file is not an error.
                    if (File.Exists(competitionRegulationBinFilePath))
                    {
                        // CurrentSaveManager
                        if (!CurrentSaveManager.FileEntries.ContainsKey("COMPREG"))
                            CurrentSaveManager.FileEntries.Add("COMPREG", new SaveManager.FileEntry(Path.GetFileName(competitionRegulationBinFilePath)));
                        else
                            CurrentSaveManager.FileEntries["COMPREG"].NeedsSaving = false;
                    }
                }
                catch (Exception)
                {
                    mbr = MessageBox.Show("CompetitionRegulation.bin cannot be loaded/found.\n\nAborting.", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                    errorHappened = true;
                }


                //EDIT00000000
                string edit_path = Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, "EDIT00000000");
                try
                {
                    // The EDIT00000000 file is decrypted once, and the same byte buffer is passed
                    // to all four parsers below; a throw from any of them fails the whole EDIT
                    // load.
                    byte[] edit_data = ReadEncryptedFile(edit_path);
                    LoadEdit00000000KitRefEntries(edit_data);
                    LoadEdit00000000EditModeKits(edit_data);
                    CheckEdit00000000Versions(edit_data);

                    // When the loadLeagueNamesFromEdit setting is true, competition names are read
                    // from the CompetitionRegulation.bin path first, and then the EDIT parser on
                    // the next line runs in both cases.
                    if (Kit_Studio_2021.Properties.Settings.Default.loadLeagueNamesFromEdit)
                    {
                        // Load names from CompReg
                        LoadCompRegCompetitionNames(competitionRegulationBinFilePath);
                    }
                    LoadEdit00000000CompetitionNamesAndBadgeSettings(edit_data);

                    // CurrentSaveManager
                    if (!CurrentSaveManager.FileEntries.ContainsKey("EDIT"))
                        CurrentSaveManager.FileEntries.Add("EDIT", new SaveManager.FileEntry(Path.GetFileName(edit_path)));
                    else
                        CurrentSaveManager.FileEntries["EDIT"].NeedsSaving = false;
                }
                catch (Exception)
                {
                    mbr = MessageBox.Show("EDIT00000000 cannot be loaded/found.\n\nAborting.", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                    errorHappened = true;
                }

                //BadgeData
                string badgeDataBinFilePath = Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, PathRoots.badge_root, "BadgeData.bin");
                try
                {
                    // BadgeData.bin is loaded last, after the teams and competitions it is shown
                    // alongside.
                    LoadBadgeDataEntries(badgeDataBinFilePath);

                    // CurrentSaveManager
                    if (!CurrentSaveManager.FileEntries.ContainsKey("BADGEDATA"))
                        CurrentSaveManager.FileEntries.Add("BADGEDATA", new SaveManager.FileEntry(Path.GetFileName(badgeDataBinFilePath)));
                    else
                        CurrentSaveManager.FileEntries["BADGEDATA"].NeedsSaving = false;
                }
                catch (Exception)
                {
                    mbr = MessageBox.Show("BadgeData.bin cannot be loaded/found.\n\nAborting.", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                    errorHappened = true;
                }

                // Success clears firstOpening, so the next Open will prompt about unsaved changes
                // whenever isSaved is false.
                if (!errorHappened)
                {
                    firstOpening = false;
                    changesMade = false;

                    miExportCsv.IsEnabled = true;
                    miPartialImportCsv.IsEnabled = true;
                    miFullImportCsv.IsEnabled = true;

                    // Later saves default to the same root folder the files were loaded from.
                    initialSavePath = Kit_Studio_2021.Properties.Settings.Default.globalRoot;

                    txtAddTeamId.IsEnabled = true;
                    btnAddUniColorEntry.IsEnabled = true;
                    txtAddTeamColor_TeamId.IsEnabled = true;
                    btnAddTeamColorEntry.IsEnabled = true;

                    txtAddBadgeData_TeamId.IsEnabled = true;
                    btnAddBadgeDataEntry.IsEnabled = true;
                    cbBadgeData_LeagueFilter.IsEnabled = true;
                    // Puts an "All" choice with key -1 ahead of the competitions; Concat yields
                    // key/value pairs in the same shape as the Competitions entries.
                    cbBadgeData_LeagueFilter.ItemsSource = new SortedDictionary<int, string> { { -1, "All" } }.Concat(StaticStructures.Competitions);
                    cbBadgeData_BadgePositionEDIT.ItemsSource = StaticStructures.BadgePositionsEDIT;

                    btnDeleteUnknownTeamColorEntries.IsEnabled = true;
                    btnDeleteAllEditModeKits.IsEnabled = true;
                    btnSyncAllKitsWithEDIT.IsEnabled = true;

                    txtLicFilter.IsEnabled = true;
                    txtUnlicFilter.IsEnabled = true;
                    txtTeamColorFilter.IsEnabled = true;
                    txtBadgeDataFilter.IsEnabled = true;

                    btnExportAllKitConfigs.IsEnabled = true;
                    chkIncludeFtexToo.IsEnabled = true;
                    btnChangeEditVersion.IsEnabled = true;
                    btnImportAllKitConfigs.IsEnabled = true;
                }
                else
                {
                    // The failure path clears everything again, because files that loaded before
                    // or after the failing one have already filled their tables.
                    TeamsToLicense.Clear();
                    TeamsToUnlicense.Clear();
                    TeamsToSyncKitRefs.Clear();
                    EditModeKitsToDelete.Clear();
                    AllEditModeKits.Clear();

                    StaticStructures.Teams.Clear();
                    StaticStructures.UnicolorEntries.Clear();
                    StaticStructures.RefcolorEntries.Clear();
                    StaticStructures.TeamcolorEntries.Clear();
                    StaticStructures.BadgeDataEntries.Clear();

                    CompetitionsToLicense.Clear();
                    CompetitionsToUnlicense.Clear();
                    TeamEntries.Clear();
                    StaticStructures.Competitionentry_LeagueEntries.Clear(); // c-c-c-combo breaker
                    StaticStructures.Competitions_Full.Clear();

                    lvLicensedTeams.ItemsSource = StaticStructures.UnicolorEntries.Where(item => item.Key < maskUnlicensedRegular);
                    lvUnlicensedTeams.ItemsSource = StaticStructures.UnicolorEntries.Where(item => item.Key > maskUnlicensedRegular);

                    lvLicensedKits.ItemsSource = null;
                    lvRefs.ItemsSource = null;
                    lvRefsKits.ItemsSource = null;
                    lvTeamColors.ItemsSource = null;
                    lvTeamColors_Colors.ItemsSource = null;
                    lvBadgeData.ItemsSource = null;
                    lvBadgeData_Badges.ItemsSource = null;

                    txtLicFilter.IsEnabled = false;
                    txtUnlicFilter.IsEnabled = false;
                    txtTeamColorFilter.IsEnabled = false;
                    txtBadgeDataFilter.IsEnabled = false;

                    isSaved = false;
                    changesMade = false;

                    miExportCsv.IsEnabled = false;
                    miPartialImportCsv.IsEnabled = false;
                    miFullImportCsv.IsEnabled = false;
                    // Setting firstOpening back to true makes the next Open skip the
                    // unsaved-changes prompt.
                    firstOpening = true;
                }
            }
        }
        /// <summary>
        /// Parses Team.bin into StaticStructures.Teams, one 1532-byte record per team; a null read
        /// throws so that Open reports the file as failed.
        /// </summary>
        private void LoadTeamFile(string fName)
        {
            // Fixed file length from now on!
            byte[] data = ReadCompressedFile(fName);

            if (data != null)
            {
                // Trailing bytes that do not make a whole record are ignored: for example, 3100
                // bytes give 3100 / 1532 = 2 records, and the last 36 bytes are skipped.
                int struct_size = 1532;

                for (int i = 0, numEntries = (data.Length / struct_size); i < numEntries; i++)
                {
                    /*
                    struct TeamData
                    {
                        uint32_t TeamId1; -> Start: 8
                        char TeamNameShort[32]; -> Start: 368
                    };*/

                    byte[] class_data = data.Slice(i * struct_size, struct_size);

                    // The team id is the 4 bytes at offset 8, read in the machine's byte order.
                    int id = BitConverter.ToInt32(class_data.Slice(8, 4), 0);
                    byte[] teamNameBuffer = class_data.Slice(368, 70);
                    // The name is cut at the first zero byte of the 70-byte field at offset 368;
                    // with no zero byte, all 70 bytes are decoded as UTF-8.
                    int realNameSize = teamNameBuffer.TakeWhile(b => b != 0).Count();
                    string teamName = Encoding.UTF8.GetString(teamNameBuffer, 0, realNameSize).Replace("\0", "");

                    byte leagueInfo1 = class_data.Slice(83, 1)[0];
                    byte leagueInfoFlag1 = 0b10000000;
                    // The top bit of byte 83 marks a national team: 0x80 gives "NT", and a byte
                    // with that bit clear gives an empty string.
                    string nationalTeam = (leagueInfo1 & leagueInfoFlag1) >> 7 == 1 ? "NT" : "";

                    byte leagueInfo2 = class_data.Slice(79, 1)[0];
                    byte leagueInfoFlag2 = 0b01110000;
                    // Bits 4 to 6 of byte 79 give a classification from 0 to 7 as text; for
                    // example 0b01010000 gives "5".
                    string leagueClassification = ((leagueInfo2 & leagueInfoFlag2) >> 4).ToString();

                    // Starting now, we apply the "one-team-bin-per-classification rule"
                    string filename = Path.GetFileName(fName);
                    // Open passes only Team.bin, so the first test sets "(REGULAR)"; the other
                    // file-name branches apply only to other team files.
                    string teamType = "";
                    if (filename.EndsWith("Team.bin"))
                        teamType = "(REGULAR)";
                    // An id above maskACL is labelled ACL whatever the file name, and it overrides
                    // the "(REGULAR)" set just before.
                    if (id > maskACL)
                        teamType = "(ACL)";
                    else if (filename.EndsWith("Team1.bin"))
                        teamType = "(LIBERTADORES)";
                    else if (filename.EndsWith("Team4.bin"))
                        teamType = "(ACL)";
                    else if (filename.EndsWith("Team5.bin"))
                        teamType = "(SUDAMERICANA 2015)";
                    else if (filename.EndsWith("Team6.bin"))
                        teamType = "(SUDAMERICANA 2016)";

                    // Each team is stored under its id with its type label and a three-element
                    // array of name, national-team marker and classification; the color loader
                    // reads element 0 as the name.
                    StaticStructures.Teams.Add(id, new KeyValuePair<string, string[]>(teamType, new string[] { teamName, nationalTeam, leagueClassification }));
                }
            }
            else
                throw new Exception();
        }
        /// <summary>
        /// Builds the map from team id to league from CompetitionEntry.bin's 12-byte records; a
        /// null read throws.
        /// </summary>
        private void LoadCompEntry(string fName)
        {
            byte[] data = ReadCompressedFile(fName);

            if (data != null)
            {
                int struct_size = 12;

                for (int i = 0, numEntries = (data.Length / struct_size); i < numEntries; i++)
                {
                    /*
                    struct CompetitionEntryStruct
                    {
                        uint32_t TeamId2;
                        uint32_t unk1;
                        uint8_t LeagueId;
                        uint8_t unk2;
                        uint16_t unk3;
                    };*/

                    byte[] class_data = data.Slice(i * struct_size, struct_size);

                    // The team id comes from bytes 0 to 3 and the league from byte 8; the other
                    // record fields are not read.
                    int id = BitConverter.ToInt32(class_data.Slice(0, 4), 0);
                    byte league = class_data.Slice(8, 1)[0];

                    // Entries whose league byte is not a known competition are skipped. Because of
                    // this, Competition.bin data must already be in Competitions for entries to be
                    // kept. That map is filled by LoadCompetitions, which Open calls before
                    // this method. A team keeps its first entry.
                    if (StaticStructures.Competitions.ContainsKey(league) && !StaticStructures.Competitionentry_LeagueEntries.ContainsKey(id))
                        StaticStructures.Competitionentry_LeagueEntries.Add(id, new CompetitionEntryEntry(id, league, StaticStructures.Competitions[league]));
                }
            }
            else
                throw new Exception();
        }
        /// <summary>
        /// Delegates entirely to UniformParameter; this method adds nothing beyond that call.
        /// </summary>
        private void LoadUniParam(string fName)
        {
            UniformParameter.LoadUniformParameterFile(fName);
        }
        /// <summary>
        /// Parses UniColor.bin into UnicolorEntries keyed by the raw id, with each entry holding
        /// exactly ten kit slots.
        /// </summary>
        private void LoadUniColorEntries(string fName)
        {
            byte[] data = ReadCompressedFile(fName);

            if (data != null)
            {
                // 85 bytes = 4-byte id + 1-byte kit count + 10 kits × 8 bytes; the 80 bytes at
                // offset 5 hold the kit slots.
                int struct_size = 85;
                int numEntries = (data.Length / struct_size);
                int kitstruct_size = 8;

                for (int i = 0; i < numEntries; i++)
                {
                    /*
                    struct UniColorStruct
                    {
                        uint32_t TeamId3;
                        uint8_t NumKits;
                        UniKit Kit1;
                        /* ... * /
                        UniKit Kit10;
                    };*/

                    byte[] class_data = data.Slice(i * struct_size, struct_size);

                    int id = BitConverter.ToInt32(class_data.Slice(0, 4), 0);
                    // Keeps the low 14 bits (0 to 16383) as the team number; the bits above them
                    // encode the category tested below.
                    int realId = id & 0b0011111111111111;
                    int mappedId = realId;

                    byte numKits = class_data.Slice(4, 1)[0];
                    byte[] kitData = class_data.Slice(5, 80);

                    string teamType = "(REGULAR)";

                    // Each test holds when the raw id equals the 14-bit number plus that mask; the
                    // first matching branch wins, and an id that matches none stays "(REGULAR)".
                    if (id - maskLibertadores == realId)
                    {
                        teamType = "(LIBERTADORES)";
                    }
                    else if (id - maskACL == realId)
                    {
                        // For ACL ids the Teams lookup key becomes the number plus maskACL,
                        // matching how LoadTeamFile keys ACL teams, while mappedId keeps the
                        // 14-bit number.
                        realId += maskACL;
                        teamType = "(ACL)";
                    }
                    else if (id - maskSudamOld == realId)
                    {
                        teamType = "(SUDAMERICANA 2015)";
                    }
                    else if (id - maskSudamNew == realId)
                    {
                        teamType = "(SUDAMERICANA 2016)";
                    }
                    else if (id - maskUnlicensedRegular == realId)
                    {
                        teamType = "(REGULAR)";
                    }
                    else if (id - maskUnLicensedACL == realId)
                    {
                        teamType = "(ACL)";
                        // For unlicensed ACL ids, mappedId carries the maskACL offset, while the
                        // Teams lookup below keeps the 14-bit number.
                        mappedId = realId + maskACL;
                    }

                    // Picks, from the entries stored under that id, the one whose type label
                    // matches; if none matches, the default pair has a null Value and the name is
                    // null.
                    string mappedName = StaticStructures.Teams[realId].Where(pair => pair.Key == teamType).ElementAtOrDefault(0).Value?.ElementAtOrDefault(0);
                    // If the team is not a regular one, the UniColorEntry's name is appended with the teamType
                    if (teamType != "(REGULAR)")
                        mappedName = mappedName + " " + teamType;

                    UniColorEntry uce = new UniColorEntry(id, mappedId, numKits, mappedName, new List<KitEntry>(10));
                    // All ten slots are always read, so KitEntries has ten items whatever the kit
                    // count says.
                    for (int j = 0; j < 10; j++)
                    {
                        byte[] singlekitData = kitData.Slice(j * kitstruct_size, kitstruct_size);

                        /*
                        struct UniKit
                        {
                            uint8_t KitId;
                            uint8_t isFTEXgenerated;
                            uint8_t Colors[3];
                            uint8_t unk1;
                            uint8_t Colors_Load[3];
                            uint8_t unk2;
                        };*/

                        byte kitId = singlekitData.Slice(0, 1)[0];
                        // Slots at or beyond the kit count get kitId 0xFF; with a kit count of 3,
                        // slots 0 to 2 keep their ids and slots 3 to 9 become 0xFF, but their
                        // colors are still read.
                        if (j >= numKits) { kitId = 0xFF; }
                        byte isFTEXgenerated = singlekitData.Slice(1, 1)[0];
                        byte[] colors = singlekitData.Slice(2, 3);
                        Color colorValues = new Color();
                        colorValues.R = colors[0];
                        colorValues.G = colors[1];
                        colorValues.B = colors[2];
                        // Alpha is forced to opaque because the file stores only RGB; bytes 2 to 4
                        // give the kit colors and bytes 5 to 7 give the second color set.
                        colorValues.A = 255;
                        byte[] colors_Load = singlekitData.Slice(5, 3);
                        Color colors_LoadValues = new Color();
                        colors_LoadValues.R = colors_Load[0];
                        colors_LoadValues.G = colors_Load[1];
                        colors_LoadValues.B = colors_Load[2];
                        colors_LoadValues.A = 255;

                        KitEntry ke = new KitEntry(kitId, isFTEXgenerated, colorValues, colors_LoadValues);

                        uce.KitEntries.Add(ke);
                    }

                    StaticStructures.UnicolorEntries.Add(id, uce);
                }

                // Rebinds the lists to the filled map using the same key split as Open.
                lvLicensedTeams.ItemsSource = StaticStructures.UnicolorEntries.Where(item => item.Key < maskUnlicensedRegular);
                lvUnlicensedTeams.ItemsSource = StaticStructures.UnicolorEntries.Where(item => item.Key > maskUnlicensedRegular);
            }
            else
                throw new Exception();
        }
        /// <summary>
        /// Parses RefereeColor.bin into RefcolorEntries, keyed by the masked id, and binds it to
        /// the referee list.
        /// </summary>
        private void LoadRefColorEntries(string fName)
        {
            byte[] data = ReadCompressedFile(fName);

            if (data != null)
            {
                int struct_size = 85;
                int numEntries = (data.Length / struct_size);
                int kitstruct_size = 8;

                for (int i = 0; i < numEntries; i++)
                {
                    /*
                    struct Edit00000000_RefkitInclusionEntry
                    {
                        uint32_t TeamId4;
                        uint8_t NumKits;
                        RefKit Kit1;
                        /* ... * /
                        RefKit Kit10;
                    };*/

                    byte[] class_data = data.Slice(i * struct_size, struct_size);

                    // Unlike the uniform colors, the id is masked to 14 bits before it is used as
                    // the key, so the category bits play no part here.
                    int id = BitConverter.ToInt32(class_data.Slice(0, 4), 0) & 0b0011111111111111;
                    byte numKits = class_data.Slice(4, 1)[0];
                    byte[] kitData = class_data.Slice(5, 80);

                    string comment = "UNKNOWN";
                    // Only ids 0, 4 and 7 receive a label; every other id is labelled "UNKNOWN".
                    switch (id)
                    {
                        case 0:
                            comment = "DEFAULT"; break;
                        case 4:
                            comment = "ACL"; break;
                        case 7:
                            comment = "EU"; break;
                    }

                    RefColorEntry rce = new RefColorEntry(id, numKits, comment, new List<RefKitEntry>(10));
                    for (int j = 0; j < 10; j++)
                    {
                        byte[] singlekitData = kitData.Slice(j * kitstruct_size, kitstruct_size);

                        /*
                        struct RefKit
                        {
                            uint8_t KitId2;
                            uint8_t isFTEXgenerated;
                            uint8_t Colors2[3];
                            uint8_t unk1;
                            uint8_t Colors2_Load[3];
                            uint8_t unk2;
                        };*/

                        byte kitId = singlekitData.Slice(0, 1)[0];
                        // As for uniform kits, slots past the kit count get kitId 0xFF, while all
                        // ten slots are still added.
                        if (j >= numKits) { kitId = 0xFF; }
                        byte isFTEXgenerated = singlekitData.Slice(1, 1)[0];
                        byte[] colors = singlekitData.Slice(2, 3);
                        Color colorValues = new Color();
                        colorValues.R = colors[0];
                        colorValues.G = colors[1];
                        colorValues.B = colors[2];
                        colorValues.A = 255;
                        byte[] colors_Load = singlekitData.Slice(5, 3);
                        Color colors_LoadValues = new Color();
                        colors_LoadValues.R = colors_Load[0];
                        colors_LoadValues.G = colors_Load[1];
                        colors_LoadValues.B = colors_Load[2];
                        colors_LoadValues.A = 255;

                        RefKitEntry rke = new RefKitEntry(kitId, isFTEXgenerated, colorValues, colors_LoadValues);

                        rce.KitEntries.Add(rke);
                    }

                    StaticStructures.RefcolorEntries.Add(id, rce);
                }

                // The referee list is bound to the whole map, with no filtering by id.
                lvRefs.ItemsSource = StaticStructures.RefcolorEntries;
            }
            else
                throw new Exception();
        }
    }
}
