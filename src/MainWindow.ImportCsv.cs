/*
 * Lets the user pick a semicolon-separated file and checks every data row against the loaded team
 * list and the kit type table. Valid rows are grouped by team into 8-byte slots. If any check
 * fails, all messages go to a log file and the loaded entries stay untouched. Otherwise the teams
 * become binary records in a temporary file, which LoadUniColorEntries loads after all entries, or
 * only the imported teams, are removed. The window then drops its kit selection and flags UNICOLOR
 * for saving.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace Kit_Studio_2021
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Imports UniColor entries from a CSV file by the rules of the CSV F.A.Q.: every line is
        /// checked first, and any irregularity cancels the whole import and is written to the log.
        /// A full import replaces all entries; a partial one replaces or adds the teams of the file.
        /// </summary>
        private void ImportCsv(bool partial)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.RestoreDirectory = true;
            ofd.InitialDirectory = initialSavePath;
            ofd.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
            ofd.Title = partial ? "Partial import of UniColor.bin from CSV ..." : "Full import of UniColor.bin from CSV ...";
            // ShowDialog returns a nullable bool, so comparing with true covers both cancel
            // (false) and no result (null).
            if (ofd.ShowDialog() != true)
                return;

            string[] lines = File.ReadAllLines(ofd.FileName, Encoding.UTF8);
            List<string> errors = new List<string>();
            // Team id → its kits as 8-byte slots, in file order.
            SortedDictionary<int, List<byte[]>> teams = new SortedDictionary<int, List<byte[]>>();
            // A team id is accepted when subtracting any one of these offsets gives a key of
            // Teams; the 0 entry accepts plain ids as they are.
            int[] masks = { 0, maskLibertadores, maskACL, maskSudamOld, maskSudamNew, maskUnlicensedRegular };

            // An empty file fails here with its only error, so the error count is above zero and
            // nothing is imported.
            if (lines.Length == 0 || lines[0].Trim() != csvHeader)
                errors.Add("Line 1: the header line must be: " + csvHeader);

            for (int i = 1; i < lines.Length; i++)
            {
                // Blank lines are skipped without an error and do not count as kits.
                if (lines[i].Trim() == "")
                    continue;
                string lineError = string.Format("Line {0}: ", i + 1);
                // A plain split: a trailing semicolon gives 11 columns and is rejected. Column 1
                // (cols[1]) is never read, so any text there is accepted.
                string[] cols = lines[i].Split(';');
                if (cols.Length != 10)
                {
                    errors.Add(lineError + "10 columns separated by ; expected, found " + cols.Length);
                    continue;
                }

                int teamId;
                byte kitType, icon;
                byte[] slot = new byte[8];
                // The existence check is in an else branch, so an id that fails to parse gives one
                // message, not two.
                if (!int.TryParse(cols[0].Trim(), out teamId) || teamId < 0)
                    errors.Add(lineError + "TeamID must be a decimal number, found " + cols[0]);
                else if (!masks.Any(mask => StaticStructures.Teams.ContainsKey(teamId - mask)))
                    errors.Add(lineError + string.Format("team with ID {0} does not exist in your Team files", teamId));
                // The kit type is hex and must be a key of kitTypeNamePairs: "10" gives 16
                // (goalkeeper 1st) and is accepted; "FF" gives 255 (Unused) and is accepted too.
                if (!byte.TryParse(cols[2].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out kitType) || !StaticStructures.kitTypeNamePairs.ContainsKey(kitType))
                    errors.Add(lineError + "unknown KitType (hex), found " + cols[2]);
                // Decimal here, unlike the hex columns; a byte parse already rejects negatives and
                // values above 255.
                if (!byte.TryParse(cols[3].Trim(), out icon) || icon > 23)
                    errors.Add(lineError + "KitIcon must be a decimal number from 0 to 23, found " + cols[3]);
                for (int c = 4; c < 10; c++)
                {
                    // Columns 4 to 9 fill slot[2] to slot[7], and the message uses c + 1 as the
                    // 1-based column. For example, cols[4] = "1A" puts 26 into slot[2]. The column
                    // number in the file is 5.
                    if (!byte.TryParse(cols[c].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out slot[c - 2]))
                        errors.Add(lineError + string.Format("colour value in column {0} must be hex from 00 to FF, found {1}", c + 1, cols[c]));
                }
                if (errors.Any(error => error.StartsWith(lineError)))
                    continue;

                slot[0] = kitType;
                slot[1] = icon;
                if (!teams.ContainsKey(teamId))
                    teams.Add(teamId, new List<byte[]>());
                teams[teamId].Add(slot);
                // Only the eleventh kit triggers this, so a team with 13 rows still gets one
                // message.
                if (teams[teamId].Count == 11)
                    errors.Add(lineError + string.Format("team with ID {0} has more than 10 kits", teamId));
            }

            // The log goes to the program folder under csvLogFileName, replacing any earlier log;
            // the data in memory has not been changed at this point.
            if (errors.Count > 0)
            {
                File.WriteAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, csvLogFileName), errors, Encoding.UTF8);
                MessageBox.Show(string.Format("Import is cancelled because CSV file contains invalid data.\n\n{0} irregularities are listed in {1}.", errors.Count, csvLogFileName), "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                lblStatus.Content = "CSV import cancelled.";
                return;
            }

            // The rows become UniColor.bin records, which LoadUniColorEntries reads as it reads the file.
            MemoryStream records = new MemoryStream();
            // The SortedDictionary yields teams in ascending id order, so the records are written
            // sorted.
            foreach (var team in teams)
            {
                // Unused slots (type 0xFF) are dropped. The count byte counts only used kits, and
                // the used kits keep their file order at the front.
                List<byte[]> kits = team.Value.Where(slot => slot[0] != 0xFF).ToList();
                // The id goes in as 4 bytes from BitConverter, in the machine's byte order.
                records.Write(BitConverter.GetBytes(team.Key), 0, 4);
                records.WriteByte((byte)kits.Count);
                // Every record is padded to ten slots, 4 + 1 + 80 = 85 bytes. For example, 3 used
                // rows and 1 Unused row give count 3, those 3 slots, then 7 filler slots.
                while (kits.Count < 10)
                    kits.Add(new byte[] { 0xFF, 0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF });
                foreach (byte[] kit in kits)
                    records.Write(kit, 0, kit.Length);
            }

            // Removal comes before loading, so each imported team ends up with only the records
            // from the file.
            if (!partial)
                StaticStructures.UnicolorEntries.Clear();
            foreach (int teamId in teams.Keys)
                StaticStructures.UnicolorEntries.Remove(teamId);

            // The finally block deletes the temporary file even if loading throws.
            string recordsFile = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(recordsFile, records.ToArray());
                LoadUniColorEntries(recordsFile);
            }
            finally
            {
                File.Delete(recordsFile);
            }

            // The old selection may point at entries that were just removed, so the selection and
            // the kit list are cleared.
            lvLicensedTeams.SelectedItem = null;
            lvLicensedKits.ItemsSource = null;
            btnSyncWithEDIT.IsEnabled = false;
            btnDeleteEditModeKits.IsEnabled = false;
            CurrentSaveManager.FileEntries["UNICOLOR"].NeedsSaving = true;
            // teams.Count includes teams whose rows were all Unused; they are written with a kit
            // count of 0.
            lblStatus.Content = string.Format("{0} teams imported from {1} ({2} import).", teams.Count, Path.GetFileName(ofd.FileName), partial ? "partial" : "full");
        }
    }
}
