/*
 * Loads and saves the game-data tables this window edits. The team colour, badge and competition
 * loaders decode fixed-size records from ReadCompressedFile into StaticStructures, and the first
 * two bind the result to list views. The EDIT file is decrypted by an external tool into a byte
 * buffer, which feeds the kit reference table and the version labels. Edits are staged in
 * TeamEntries, TeamsToSyncKitRefs, editFileVersions and Competitions_Full, and the "EDIT" entry is
 * flagged NeedsSaving. On save, the Write/Change/Update helpers patch that same buffer in place
 * and return it, and WriteEncryptedFile stores and re-encrypts it.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Windows;

using System.Windows.Media;
using System.Windows.Controls;
using System.IO;
using Wintellect.PowerCollections;

using System.Text;

using System.Diagnostics;

using Color = System.Windows.Media.Color;

using Path = System.IO.Path;

namespace Kit_Studio_2021
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Decodes 16-byte team colour records into TeamcolorEntries and binds that collection to
        /// lvTeamColors; when ReadCompressedFile returns null, a bare Exception is thrown instead.
        /// </summary>
        private void LoadTeamColorEntries(string fName)
        {


            byte[] body = ReadCompressedFile(fName);

            if (body != null)
            {

                int entrySize = 0x10;
                // Integer division drops a partial trailing record, so a 50-byte body gives 3
                // entries and its last 2 bytes are ignored.
                int numEntries = body.Length / entrySize;

                for (int i = 0; i < numEntries; i++)
                {

                    byte[] slice = body.Slice(i * entrySize, entrySize);
                    // Only the first two bytes form the team id; bytes 2 and 3 of the record are
                    // skipped, and the colours start at offset 4.
                    int teamId = BitConverter.ToInt16(slice.Slice(0, 2), 0);

                    int numColors = 4;
                    // Four RGB triples at offsets 4, 7, 10 and 13 fill the record exactly to its
                    // 16th byte; alpha is always set to opaque 255.
                    byte[] colorBytes_1 = slice.Slice(0x04, 0x03);
                    byte[] colorBytes_2 = slice.Slice(0x07, 0x03);
                    byte[] colorBytes_3 = slice.Slice(0x0A, 0x03);
                    byte[] colorBytes_4 = slice.Slice(0x0D, 0x03);

                    var wpfColor_1 = new Color { R = colorBytes_1[0], G = colorBytes_1[1], B = colorBytes_1[2], A = 255 };
                    var wpfColor_2 = new Color { R = colorBytes_2[0], G = colorBytes_2[1], B = colorBytes_2[2], A = 255 };
                    var wpfColor_3 = new Color { R = colorBytes_3[0], G = colorBytes_3[1], B = colorBytes_3[2], A = 255 };
                    var wpfColor_4 = new Color { R = colorBytes_4[0], G = colorBytes_4[1], B = colorBytes_4[2], A = 255 };

                    List<TeamColors> teamColors = new List<TeamColors>();
                    // UnicolorEntries must already be loaded, otherwise getUniColorEntry finds
                    // nothing and TeamUce is null for every team.
                    var uce = getUniColorEntry(teamId);
                    teamColors.Add(new TeamColors { Color1 = wpfColor_1, Color2 = wpfColor_2, Color3 = wpfColor_3, Color4 = wpfColor_4, TeamUce = uce });

                    // The name stays empty when Teams has neither the plain id nor the id plus
                    // maskACL.
                    string full_team_name = "";
                    if (StaticStructures.Teams.ContainsKey(teamId) || StaticStructures.Teams.ContainsKey(teamId + maskACL))
                    {
                        // The "(REGULAR)" lookup indexes Teams by teamId itself; if no such pair
                        // exists, the default pair has a null Value, the result is null, and the
                        // ACL branch is tried.
                        full_team_name = StaticStructures.Teams[teamId].Where(pair => pair.Key == "(REGULAR)").ElementAtOrDefault(0).Value?.ElementAtOrDefault(0);
                        if (full_team_name == null)
                        {
                            // The ACL name lives under teamId + maskACL and gets " (ACL)" appended
                            // so both variants can be told apart in the list.
                            full_team_name = StaticStructures.Teams[teamId + maskACL].Where(pair => pair.Key == "(ACL)").ElementAtOrDefault(0).Value?.ElementAtOrDefault(0);
                            if (full_team_name != null)
                                full_team_name += " (ACL)";
                        }
                    }

                    TeamColorEntry tce = new TeamColorEntry(teamId, full_team_name, numColors, teamColors);
                    StaticStructures.TeamcolorEntries.Add(teamId, tce);

                }

                lvTeamColors.ItemsSource = StaticStructures.TeamcolorEntries;
            }
            else
                throw new Exception();
        }

        /// <summary>
        /// Decodes 8-byte badge records into BadgeDataEntries, naming each team the same way as the
        /// colour loader and tagging it with a league name, then binds to lvBadgeData.
        /// </summary>
        private void LoadBadgeDataEntries(string fName)
        {
            byte[] body = ReadCompressedFile(fName);
            if (body != null)
            {
                int entrySize = 0x8;
                int numEntries = body.Length / entrySize;
                for (int i = 0; i < numEntries; i++)
                {
                    byte[] slice = body.Slice(i * entrySize, entrySize);
                    // Unlike the colour records, the team id here is a full 32-bit value in bytes
                    // 0 to 3.
                    int teamId = BitConverter.ToInt32(slice.Slice(0, 4), 0);
                    byte badgeIdHome = slice.Slice(4, 1)[0];
                    byte badgeIdAway = slice.Slice(5, 1)[0];
                    byte badgeIdNtUnk = slice.Slice(6, 1)[0];
                    // Byte 7 is read but never passed on to the BadgeEntry.
                    byte filler = slice.Slice(7, 1)[0];

                    List<BadgeEntry> badgesList = new List<BadgeEntry>();
                    badgesList.Add(new BadgeEntry { TeamId = teamId, BadgeIDHome = badgeIdHome, BadgeIDAway = badgeIdAway, BadgeIDNTUnk = badgeIdNtUnk });

                    string full_team_name = "";
                    if (StaticStructures.Teams.ContainsKey(teamId) || StaticStructures.Teams.ContainsKey(teamId + maskACL))
                    {
                        full_team_name = StaticStructures.Teams[teamId].Where(pair => pair.Key == "(REGULAR)").ElementAtOrDefault(0).Value?.ElementAtOrDefault(0);
                        if (full_team_name == null)
                        {
                            full_team_name = StaticStructures.Teams[teamId + maskACL].Where(pair => pair.Key == "(ACL)").ElementAtOrDefault(0).Value?.ElementAtOrDefault(0);
                            if (full_team_name != null)
                                full_team_name += " (ACL)";
                        }
                    }

                    string firstLeagueFound = "";
                    // The league name comes from Competitionentry_LeagueEntries keyed by team id
                    // and is left empty when the team has none.
                    if (StaticStructures.Competitionentry_LeagueEntries.ContainsKey(teamId))
                    {
                        firstLeagueFound = StaticStructures.Competitionentry_LeagueEntries[teamId].CompName;
                    }

                    BadgeDataEntry badgeDataEntry = new BadgeDataEntry(teamId, full_team_name, firstLeagueFound, badgesList);
                    StaticStructures.BadgeDataEntries.Add(teamId, badgeDataEntry);
                }

                lvBadgeData.ItemsSource = StaticStructures.BadgeDataEntries;
            }
            else
                throw new Exception();
        }

        /// <summary>
        /// Decodes 36-byte competition records into both Competitions_Full and Competitions under
        /// the same byte id; the sleeve-badge writer only handles ids present in both.
        /// </summary>
        private void LoadCompetitions(string fName)
        {
            byte[] body = ReadCompressedFile(fName);
            if (body != null)
            {
                int entrySize = 0x24;
                int numEntries = body.Length / entrySize;
                for (int i = 0; i < numEntries; i++)
                {
                    byte[] slice = body.Slice(i * entrySize, entrySize);
                    byte compId = slice.Slice(5, 1)[0];
                    // The 28-byte name field runs from offset 8 to the end of the record.
                    byte[] namePart = slice.Slice(8, 28);
                    // The name ends at the first zero byte, so bytes after the terminator are
                    // never decoded.
                    int length = namePart.TakeWhile(b => b != 0).Count();
                    string competitionName = Encoding.UTF8.GetString(namePart, 0, length).Replace("\0", "");
                    byte flags1 = slice.Slice(6, 1)[0];
                    byte bitToCheck = 0x20;
                    // Bit 5 of the byte at offset 6 is the licence bit.
                    bool isLicensed = (flags1 & bitToCheck) >> 5 == 1;

                    // Only id, name and licence come from the file here; the remaining constructor
                    // values start as defaults.
                    StaticStructures.Competitions_Full.Add(compId, new CompetitionEntry(compId, competitionName, isLicensed, "", 0, false, false));
                    StaticStructures.Competitions.Add(compId, competitionName);
                }
            }
            else
                throw new Exception();
        }

        /// <summary>
        /// Finds a team's uniform colours by trying the plain id, then id + maskACL, then id +
        /// maskUnlicensedRegular, returning the first match or null.
        /// </summary>
        private UniColorEntry getUniColorEntry(int teamID)
        {
            if (StaticStructures.UnicolorEntries.ContainsKey(teamID))
                return StaticStructures.UnicolorEntries[teamID];
            if (StaticStructures.UnicolorEntries.ContainsKey(teamID + maskACL))
                return StaticStructures.UnicolorEntries[teamID + maskACL];
            if (StaticStructures.UnicolorEntries.ContainsKey(teamID + maskUnlicensedRegular))
                return StaticStructures.UnicolorEntries[teamID + maskUnlicensedRegular];

            return null;
        }

        /// <summary>
        /// Fills TeamEntries from the kit reference table of the decrypted EDIT buffer, which
        /// WriteKitRefEntriesToEDIT00000000 later patches using the same layout.
        /// </summary>
        private void LoadEdit00000000KitRefEntries(byte[] decrypted_body_buff)
        {
            int entrySize = 0x24C;
            int startIndex = 0x8ED2FC;
            int endIndex = 0x958DA4;
            int stopTeamID = 0x3FFFF;

            // (0x958DA4 - 0x8ED2FC) is 441000 bytes, which divided by 588 gives exactly 750 record
            // slots.
            int totalEntries = (endIndex - startIndex) / entrySize;

            int idSize = 4;
            int startRefs = 0x30;
            int numRefs = 10;

            byte[] edit00000000Bytes = decrypted_body_buff.Slice(startIndex, endIndex - startIndex);
            for (int i = 0; i < totalEntries; i++)
            {
                byte[] slice = edit00000000Bytes.Slice(i * entrySize, entrySize);
                int id = BitConverter.ToInt32(slice.Slice(0, 4), 0);

                // An id of 0x3FFFF marks the end of used records, so later slots are not read.
                if (id == stopTeamID)
                    break;

                // Ten 32-bit references sit from offset 0x30 to 0x57 of each record.
                byte[] refs = slice.Slice(startRefs, idSize * numRefs);
                TeamEntry te = new TeamEntry(id, new List<KitRef>(numRefs));
                for (int j = 0; j < numRefs; j++)
                {
                    KitRef kr = new KitRef(BitConverter.ToUInt32(refs.Slice(j * idSize, idSize), 0), "999");
                    te.KitRefEntries.Add(kr);
                }
                // TeamEntries gets one entry per team id read before the end marker.
                TeamEntries.Add(id, te);
            }
        }

        /// <summary>
        /// Decrypts fName into .\EDIT\data.dat with the external decrypter and returns that file's
        /// bytes.
        /// </summary>
        private byte[] ReadEncryptedFile(string fName)
        {
            // create decrypted folder
            if (Directory.Exists("EDIT"))
            {
                // The folder is deleted and recreated so a data.dat from an earlier run cannot be
                // read back by mistake.
                Directory.Delete("EDIT", true);
                Directory.CreateDirectory("EDIT");
            }
            else
                Directory.CreateDirectory("EDIT");

            if (File.Exists("EDIT00000000_encrypted"))
                File.Delete("EDIT00000000_encrypted");

            // The working directory is .\dll, so the relative argument ..\EDIT resolves to the
            // EDIT folder created above; fName is quoted to survive spaces.
            ProcessStartInfo start = new ProcessStartInfo
            {
                WorkingDirectory = "." + @"\dll",
                FileName = "." + @"\dll\decrypter21.exe",
                UseShellExecute = false,
                Arguments = "\"" + fName + "\"" + " " + @"..\EDIT",
                CreateNoWindow = true
            };

            try
            {
                using (Process proc = Process.Start(start))
                {
                    // Blocking until the decrypter exits ensures data.dat is fully written before
                    // it is read.
                    proc.WaitForExit();
                }
            }
            catch (Exception e)
            {
                // A start failure is only reported, not rethrown, so ReadDataDat still runs
                // afterwards.
                MessageBox.Show("Could not start decrypter21.exe \n\n" + e.Message, "ERROR", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }

            return ReadDataDat(@".\EDIT\data.dat");
        }

        /// <summary>
        /// Reads the whole file into an array sized from the stream length in one Read call.
        /// </summary>
        private byte[] ReadDataDat(string fPath)
        {
            byte[] bytes;
            using (var fs = new FileStream(fPath, FileMode.Open))
            {
                bytes = new byte[fs.Length];
                fs.Read(bytes, 0, (int)fs.Length);

            }
            return bytes;
        }

        /// <summary>
        /// Rebuilds kit references for every licensed team, meaning UnicolorEntries keys below
        /// maskUnlicensedRegular, and queues them for writing on the next save.
        /// </summary>
        private void btnSyncAllKitsWithEDIT_Click(object sender, RoutedEventArgs e)
        {
            // Clearing first means only this bulk pass decides which teams are written.
            TeamsToSyncKitRefs.Clear();

            var howManyTeamsToSync = 0;
            foreach (var uce in StaticStructures.UnicolorEntries.Where(item => item.Key < maskUnlicensedRegular))
            {
                UniColorEntry team = uce.Value;
                int id = team.TeamId;
                TeamEntry te = new TeamEntry(id, new List<KitRef>(10));
                foreach (KitEntry ke in team.KitEntries)
                {
                    // Each kit's reference id is derived from team id and kit type by
                    // CalculateKitRefId.
                    KitRef kr = new KitRef(CalculateKitRefId(id, ke), "999");
                    // Value[2] of the matching kitTypeNamePairs entry gives the slot order used to
                    // sort the references.
                    kr.KitRefIDOrder = StaticStructures.kitTypeNamePairs.FirstOrDefault(x => x.Value[0] == ke.KitTypeName).Value[2];
                    te.KitRefEntries.Add(kr);
                }
                // Sorting puts the references in the slot order that the writer copies them in,
                // index 0 to 9.
                te.KitRefEntries = te.KitRefEntries.OrderBy(x => x.KitRefIDOrder).ToList();
                // The indexer replaces any TeamEntry loaded from the file, so the rebuilt list
                // wins on save.
                TeamEntries[id] = te;



                if (!TeamsToSyncKitRefs.Any(x => x == team.TeamId))
                    TeamsToSyncKitRefs.Add(team.TeamId);
                // This counts every team visited, so the warning below only appears when no
                // licensed team exists.
                howManyTeamsToSync++;
            }

            if (howManyTeamsToSync > 0)
            {
                // mark file to be saved
                CurrentSaveManager.FileEntries["EDIT"].NeedsSaving = true;
                MessageBox.Show("Kit references for ALL LICENSED TEAMS are marked for updating in EDIT file.\n\nDon't forget to save the actual changes via 'File > Save ...'", "Updated Kit References", MessageBoxButton.OK, MessageBoxImage.Information);
                lblStatus.Content = "Kit references for ALL LICENSED TEAMS marked for updating in EDIT000000000";

            }
            else
                MessageBox.Show("Failed to find any team for syncing!", "Updating Kit References", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Rebuilds kit references for the team selected in lvLicensedTeams only. Unlike the bulk
        /// version, the sync list is not cleared, so earlier selections stay queued.
        /// </summary>
        private void btnSyncWithEDIT_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem must be a KeyValuePair<int, UniColorEntry>; the cast fails on anything
            // else, including no selection.
            UniColorEntry team = ((KeyValuePair<int, UniColorEntry>)lvLicensedTeams.SelectedItem).Value;
            int id = team.TeamId;
            TeamEntry te = new TeamEntry(id, new List<KitRef>(10));
            foreach (KitEntry ke in team.KitEntries)
            {
                KitRef kr = new KitRef(CalculateKitRefId(id, ke), "999");
                kr.KitRefIDOrder = StaticStructures.kitTypeNamePairs.FirstOrDefault(x => x.Value[0] == ke.KitTypeName).Value[2];
                te.KitRefEntries.Add(kr);
            }
            te.KitRefEntries = te.KitRefEntries.OrderBy(x => x.KitRefIDOrder).ToList();
            TeamEntries[id] = te;

            // The Any check keeps each team id in the list once even if the button is pressed
            // repeatedly.
            if (!TeamsToSyncKitRefs.Any(x => x == team.TeamId))
                TeamsToSyncKitRefs.Add(team.TeamId);

            // mark file to be saved
            CurrentSaveManager.FileEntries["EDIT"].NeedsSaving = true;

            MessageBox.Show($"Kit references for {team.TeamName} marked for updating in EDIT file.\n\nDon't forget to save the actual changes via 'File > Save ...'", "Updated Kit References", MessageBoxButton.OK, MessageBoxImage.Information);
            lblStatus.Content = $"Kit references for {team.TeamName} marked for updating in EDIT000000000";
        }

        /// <summary>
        /// Copies the ten staged references of each listed team into the table slots of the
        /// decrypted buffer and returns the same, now modified, array. The list parameter, not the
        /// field of the same name, decides which teams are written.
        /// </summary>
        private byte[] WriteKitRefEntriesToEDIT00000000(List<int> TeamsToSyncKitRefs, byte[] decrypted_body_buff)
        {
            int entrySize = 0x24C;
            var startIndex = 0x8ED2FC;
            var endIndex = 0x958DA4;
            int stopTeamID = 0x3FFFF;
            int totalEntries = (endIndex - startIndex) / entrySize;

            int idSize = 4;
            int startRefs = 0x30;
            int numRefs = 10;

            byte[] edit00000000Bytes = decrypted_body_buff.Slice(startIndex, endIndex - startIndex);
            for (int i = 0; i < totalEntries; i++)
            {
                // Ids are read from a sliced copy, but writes below go to decrypted_body_buff at
                // absolute offsets.
                byte[] slice = edit00000000Bytes.Slice(i * entrySize, entrySize);
                int id = BitConverter.ToInt32(slice.Slice(0, 4), 0);
                if (id == stopTeamID)
                    break;
                if (TeamsToSyncKitRefs.Contains(id))
                {
                    for (int j = 0; j < numRefs; j++)
                    {
                        // Each listed team's KitRefEntries must hold at least ten items, because j
                        // runs from 0 to 9.
                        KitRef kr = TeamEntries[id].KitRefEntries[j];
                        byte[] refBytes = BitConverter.GetBytes(kr.KitRefID);
                        // The target is startIndex + i*588 + 0x30 + j*4; for record 2, reference 3
                        // that is 0x8ED2FC + 0x498 + 0x30 + 0xC = 0x8ED7D0.
                        Buffer.BlockCopy(refBytes, 0, decrypted_body_buff, startIndex + i * entrySize + startRefs + j * idSize, refBytes.Length);
                    }
                }
            }
            return decrypted_body_buff;
        }

        /// <summary>
        /// Writes the buffer to .\EDIT\data.dat, then runs the external encrypter on that folder to
        /// produce fName. It returns false only when the process cannot be started.
        /// </summary>
        private bool WriteEncryptedFile(string fName, byte[] decrypted_body_buff)
        {
            using (FileStream fs = new FileStream(@".\EDIT\data.dat", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                fs.Write(decrypted_body_buff, 0, decrypted_body_buff.Length);

            // encrypt edited file

            ProcessStartInfo start = new ProcessStartInfo
            {
                WorkingDirectory = "." + @"\dll",
                FileName = "." + @"\dll\encrypter21.exe",
                UseShellExecute = false,
                Arguments = @"..\EDIT" + " " + "\"" + fName + "\"",
                CreateNoWindow = true
            };

            try
            {
                using (Process proc = Process.Start(start))
                {
                    proc.WaitForExit();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not start encrypter21.exe \n\n" + e.Message, "ERROR", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return false;
            }

            lblStatus.Content = Path.GetFileName(fName) + " file encrypted and saved!";
            return true;
        }

        /// <summary>
        /// Maps a kit type to a 32-bit reference: teamID*0x4000 plus a kit index, plus 0x80 for
        /// goalkeeper kits and 0x200 for away kits. Types outside the known ranges give 0xFFFFC000.
        /// </summary>
        private uint CalculateKitRefId(int teamID, KitEntry ke)
        {

            var kit = 0;
            bool homeKit = false, awayKit = false, gkKit = false;
            bool nonRegularKit = true;

            // The type is looked up by kit name and written back into ke.KitType as a side effect;
            // an unmatched name yields key 0, the first home kit.
            byte type = StaticStructures.kitTypeNamePairs.FirstOrDefault(x => x.Value[0] == ke.KitTypeName).Key;
            ke.KitType = type;

            // Types 0 to 8 and 16 to 17 count as home kits; 16 to 17 are also goalkeeper kits
            // through the next check.
            if (ke.KitType >= 0 && ke.KitType <= 8 || ke.KitType >= 16 && ke.KitType <= 17)
            {
                homeKit = true;
                nonRegularKit = false;
            }

            if ((ke.KitType >= 16 && ke.KitType <= 17) || ke.KitType == 48)
            {
                gkKit = true;
                nonRegularKit = false;
            }

            // Types 32 to 48 count as away, and 48 is also the away goalkeeper kit.
            if ((ke.KitType >= 32 && ke.KitType <= 48))
            {
                awayKit = true;
                nonRegularKit = false;
            }

            if (homeKit && !gkKit) kit = ke.KitType;

            if (homeKit && gkKit)
                kit = ke.KitType - 16;

            if (awayKit && !gkKit)
                kit = ke.KitType - 32;

            // Type 48 minus 48 gives index 0, so there is only one away goalkeeper slot.
            if (awayKit && gkKit)
                kit = ke.KitType - 48;


            uint kitRefId = 0xFFFFC000;
            if (!nonRegularKit)
            {
                // For team 5: type 33 gives 0x14000 + 1 + 0x200 = 0x14201; type 17 gives 0x14000 +
                // 1 + 0x80 = 0x14081; type 48 gives 0x14280.
                kitRefId = (uint)(teamID * 0x4000 + kit);
                if (gkKit)
                    kitRefId += 0x0080;
                if (awayKit)
                    kitRefId += 0x0200;
            }
            return kitRefId;
        }

        /// <summary>
        /// Reads the Exe and DP version numbers of the decrypted EDIT buffer into editFileVersions
        /// and shows them in the labels, with the change button enabled only when both labels have
        /// text.
        /// </summary>
        private void CheckEdit00000000Versions(byte[] decrypted_body_buff)
        {
            try
            {
                int offsetEditExe = 0xC;
                // Both versions are 32-bit values stored at 0xC and 0x10 and kept as decimal
                // strings.
                uint editExeVersion = BitConverter.ToUInt32(decrypted_body_buff.Slice(offsetEditExe, 4), 0);
                editFileVersions.ExeVer = editExeVersion.ToString();
                lblEditVerExe.Content = "Exe: " + DotsBetweenTwoDigits(editExeVersion.ToString());

                int offsetEditDp = 0x10;
                uint editDpVersion = BitConverter.ToUInt32(decrypted_body_buff.Slice(offsetEditDp, 4), 0);
                editFileVersions.DpVer = editDpVersion.ToString();
                lblEditVerDP.Content = "DP: " + DotsBetweenTwoDigits(editDpVersion.ToString());

                btnChangeEditVersion.IsEnabled = true;
            }
            finally
            {
                // The finally block runs even when a read throws, disabling the button if a label
                // was left empty; the exception itself still propagates.
                if (lblEditVerExe.Content.ToString() == "" || lblEditVerDP.Content.ToString() == "")
                    btnChangeEditVersion.IsEnabled = false;
            }

        }

        /// <summary>
        /// Inserts a dot after every two digits counted from the right; "12345" is reversed to
        /// "54321", built as "54.32.1", and reversed back to "1.23.45".
        /// </summary>
        private string DotsBetweenTwoDigits(string num)
        {
            int dotSeparator = 0;
            string holder = "";
            foreach (char n in num.Reverse())
            {
                dotSeparator++;
                holder += n;
                if (dotSeparator % 2 == 0)
                    holder += ".";
            }
            return new string(holder.Reverse().ToArray());
        }

        private void btnChangeEditVersion_Click(object sender, RoutedEventArgs e)
        {
            // The old label texts are saved so that only a real change marks the file for saving.
            var oldExeVer = lblEditVerExe.Content.ToString();
            var oldDpVer = lblEditVerDP.Content.ToString();

            EditVersionsWindow evw = new EditVersionsWindow(editFileVersions);
            evw.ShowDialog();
            // The dialog's EditFileVersions is taken back whether or not the user changed
            // anything; the label comparison decides.
            editFileVersions = evw.EditFileVersions;
            lblEditVerExe.Content = "Exe: " + DotsBetweenTwoDigits(editFileVersions.ExeVer.ToString());
            lblEditVerDP.Content = "DP: " + DotsBetweenTwoDigits(editFileVersions.DpVer.ToString());
            if (oldExeVer != lblEditVerExe.Content.ToString() || oldDpVer != lblEditVerDP.Content.ToString())
            {
                // mark file to be saved
                CurrentSaveManager.FileEntries["EDIT"].NeedsSaving = true;
                lblStatus.Content = "EDIT00000000 file version numbers changed. Don't forget to save files.";
            }
        }

        // Writes editable DP and Exe versions
        private byte[] ChangeEditFileVersions(EditFileVersions efv, byte[] decrypted_body_buff)
        {
            // The Exe version is written to two offsets and the DP version to three, all in
            // BitConverter byte order; only 0xC and 0x10 are read back by
            // CheckEdit00000000Versions.
            int[] exeVersions = { 0xC, 0x54 };
            int[] dpVersions = { 0x10, 0x14, 0x58 };

            foreach (var offset in exeVersions)
                Array.Copy(BitConverter.GetBytes(uint.Parse(efv.ExeVer)), 0, decrypted_body_buff, offset, 4);

            foreach (var offset in dpVersions)
                Array.Copy(BitConverter.GetBytes(uint.Parse(efv.DpVer)), 0, decrypted_body_buff, offset, 4);

            return decrypted_body_buff;
        }

        #region Writing sleeveComp
        /// <summary>
        /// Writes each competition's sleeve badge value and its edited flag into the matching
        /// records of the decrypted buffer and returns the same array.
        /// </summary>
        private byte[] UpdateEDIT00000000SleeveBadgesData(byte[] decrypted_body_buff)
        {
            int entrySize = 0x2F8;
            var startIndex = 0x974C84;
            var endIndex = 0x980D7C;
            // (0x980D7C - 0x974C84) is 49400 bytes, which is exactly 65 records of 760 bytes.
            int totalEntries = (endIndex - startIndex) / entrySize;
            int byteTerminator = 0x0;
            int byteCompIdEnd = 0xFF;

            byte byteSleeveCompMask = Convert.ToByte("00110000", 2);
            int byteSleeveCompDefaultPos = 0X1F;
            int byteSleeveCompEditedBit = Convert.ToInt32("10000000", 2);
            int byteSleeveCompEditedPos = 0X20;

            var edit00000000Bytes = decrypted_body_buff.Slice(startIndex, endIndex - startIndex);

            for (int i = 0; i < totalEntries; i++)
            {
                byte[] slice = edit00000000Bytes.Slice(i * entrySize, entrySize);
                byte enabled = slice.Slice(0, 1)[0];
                byte compFromSlice = slice.Slice(24, 1)[0];
                // A record with byte 0 equal to 0 and competition id 0xFF ends the table.
                if (enabled == byteTerminator && compFromSlice == byteCompIdEnd)
                    break;

                // Competitions whose id is missing from either dictionary are left untouched.
                if (StaticStructures.Competitions_Full.ContainsKey(compFromSlice) && StaticStructures.Competitions.ContainsKey(compFromSlice))
                {


                    var byteSleeveCompValueForFile = (byte)(StaticStructures.Competitions_Full[compFromSlice].SleeveBadgeValueFromEdit << 4); // 1 + 4 zeros
                    // The mask 0x30 XOR 0xFF is 0xCF and keeps every other bit; with original byte
                    // 0x97 and value 2 the result is (0x97 & 0xCF) | 0x20 = 0xA7.
                    byteSleeveCompValueForFile = (byte)((slice[byteSleeveCompDefaultPos] & (byteSleeveCompMask ^ 0xFF)) | byteSleeveCompValueForFile); // keep the original rest of bits and save sleevecomp value in the right bits

                    decrypted_body_buff[startIndex + i * entrySize + byteSleeveCompDefaultPos] = byteSleeveCompValueForFile;

                    // Converting the bool to 1 or 0 and shifting by 7 gives 0x80 or 0x00 for the
                    // flag bit.
                    byte byteSleeveCompEditedBitFile = (byte)(Convert.ToInt16(StaticStructures.Competitions_Full[compFromSlice].SleeveBadgeValueFromEdit_Edited) << 7);
                    // Masking with 0x7F clears only bit 7 of byte 0x20 before the flag is ORed in,
                    // keeping the other seven bits.
                    byteSleeveCompEditedBitFile = (byte)((slice[byteSleeveCompEditedPos] & (byteSleeveCompEditedBit ^ 0xFF)) | byteSleeveCompEditedBitFile); // save sleevecomp edited bit in the right bits, keep the rest of bits

                    decrypted_body_buff[startIndex + i * entrySize + byteSleeveCompEditedPos] = byteSleeveCompEditedBitFile;


                }


            }

            return decrypted_body_buff;
        }

        #endregion
    }
}
