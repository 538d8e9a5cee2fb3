/*
 * Reads and writes the game's binary data files for the main window: competition names and sleeve
 * badge settings, edit mode kits, and the compressed or encrypted files that make up a save. The
 * loaders copy fixed-size records from a decrypted EDIT00000000 body or from compressed files into
 * StaticStructures and AllEditModeKits. The delete buttons only queue kit ids in
 * EditModeKitsToDelete and set the EDIT entry of CurrentSaveManager to need saving. Save then
 * backs up and rewrites each flagged file; for EDIT it reloads the body, applies kit ref syncs and
 * then queued deletions, updates versions and sleeve badges, and encrypts the result. Compressed
 * files share a 16-byte header that WriteCompressedFile writes and isInflated recognises.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows.Media;
using System.Windows.Controls;

namespace Kit_Studio_2021
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Walks the fixed competition table of the decrypted EDIT body, skipping disabled slots
        /// and slots whose id byte is 0xFF. For each remaining slot it takes the name and two badge
        /// bit fields and copies them into Competitions, Competitions_Full and the league entries
        /// that share the competition id.
        /// </summary>
        void LoadEdit00000000CompetitionNamesAndBadgeSettings(byte[] decrypted_body_buff)
        {
            int entrySize = 760;
            int competitionNamesStart = 9915524;
            int competitionNamesEnd = 9964924;
            // The table spans 49400 bytes, so 49400 / 760 gives 65 slots.
            int competitionNameEntries = (competitionNamesEnd - competitionNamesStart) / entrySize;

            byte[] competitionNameEntryBuff = decrypted_body_buff.Slice(competitionNamesStart, (competitionNamesEnd - competitionNamesStart));

            for (int i = 0; i < competitionNameEntries; i++)
            {
                byte[] entryBuff = competitionNameEntryBuff.Slice(i * entrySize, entrySize);
                byte enabled = entryBuff.Slice(0, 1)[0];
                byte compId = entryBuff.Slice(24, 1)[0];

                if (enabled == 0x00 || compId == 0xFF) continue;

                byte[] nameBuff = entryBuff.Slice(34, 115); // 0x22 -> 0x94 (34 -> 148)
                // The name ends at the first zero byte, so a full 115-byte field with no zero
                // gives rawLen = 115 and only that many bytes are decoded.
                int rawLen = nameBuff.TakeWhile(b => b != 0x00).Count();
                string compName = Encoding.UTF8.GetString(nameBuff, 0, rawLen).Replace("\0", "");

                int badgeSettingSleeveSlice1Length = 1;
                byte badgeSettingSleeveSlice1Mask = Convert.ToByte("00110000", 2); // Mask for 0000_0000 = 00, 0001_0000 = 01, 0010_0000 = 10, 0011_0000 = 11
                byte badgeSettingSleeveSlice1MaskOffset = 4; // 2 bit mask shifted 4 bits to right
                int badgeSettingSleeveSlice1Seek = 31;

                // Keeps bits 4 and 5 of byte 31 as a value from 0 to 3; for example 0x2A & 0x30 =
                // 0x20, and shifting right by 4 gives 2.
                byte badgeSettingSleeveSlice1 = (byte)((entryBuff.Slice(badgeSettingSleeveSlice1Seek, badgeSettingSleeveSlice1Length)[0] & badgeSettingSleeveSlice1Mask) >> badgeSettingSleeveSlice1MaskOffset);

                int badgeSettingSleeveSliceEditedLength = 1;
                int badgeSettingSleeveSliceEditedMask = Convert.ToInt32("10000000", 2); // Mask for 0000_0000 = not edited, 1000_0000 = edited
                int badgeSettingSleeveSliceEditedSeek = 32;
                // Bit 7 of byte 32 becomes 1 or 0; for example 0x85 & 0x80 = 0x80, and shifting
                // right by 7 gives 1.
                byte badgeSettingSleeveSliceEdited = (byte)((entryBuff.Slice(badgeSettingSleeveSliceEditedSeek, badgeSettingSleeveSliceEditedLength)[0] & badgeSettingSleeveSliceEditedMask) >> 7);

                if (StaticStructures.Competitions.ContainsKey(compId))
                {
                    // Names are only replaced when the loadLeagueNamesFromEdit setting is on;
                    // otherwise the names already in the dictionaries stay.
                    if (Kit_Studio_2021.Properties.Settings.Default.loadLeagueNamesFromEdit)
                    {
                        StaticStructures.Competitions[compId] = compName;
                    }
                }
                if (StaticStructures.Competitions_Full.ContainsKey(compId))
                {
                    if (Kit_Studio_2021.Properties.Settings.Default.loadLeagueNamesFromEdit)
                    {
                        StaticStructures.Competitions_Full[compId].CompNameFromEdit = compName;
                    }

                    // The badge values and the exists flag are stored whether or not the name
                    // setting is on, but only for ids already present in Competitions_Full.
                    StaticStructures.Competitions_Full[compId].SleeveBadgeValueFromEdit = badgeSettingSleeveSlice1;
                    StaticStructures.Competitions_Full[compId].SleeveBadgeValueFromEdit_Edited = badgeSettingSleeveSliceEdited == 1;
                    StaticStructures.Competitions_Full[compId].CompExistsInEDIT = true;
                }
                if (Kit_Studio_2021.Properties.Settings.Default.loadLeagueNamesFromEdit)
                {
                    // Each league entry with this competition id gets the name read back from
                    // Competitions, not compName itself.
                    foreach (var comp in StaticStructures.Competitionentry_LeagueEntries)
                    {
                        int key = comp.Key;
                        if (comp.Value.CompId == compId)
                            StaticStructures.Competitionentry_LeagueEntries[key].CompName = StaticStructures.Competitions[compId];
                    }
                }
            }
        }

        /// <summary>
        /// Loads competition names from a compressed registration file and applies them to
        /// Competitions, Competitions_Full and the league entries. Unlike the EDIT loader, this
        /// does not depend on the loadLeagueNamesFromEdit setting.
        /// </summary>
        private void LoadCompRegCompetitionNames(string fName)
        {
            byte[] comp_reg_buff = ReadCompressedFile(fName);
            if (comp_reg_buff != null)
            {
                int compRegSize = 2352;
                // Integer division drops any trailing bytes that do not fill a whole 2352-byte
                // record.
                int compRegEntries = comp_reg_buff.Length / compRegSize;
                List<byte> processedComps = new List<byte>();
                List<byte> processedComps_Full = new List<byte>();
                for (int i = 0; i < compRegEntries; i++)
                {
                    byte[] compData = comp_reg_buff.Slice(i * compRegSize, compRegSize);
                    byte compPeriod = compData.Slice(2, 1)[0];
                    byte compId = compData.Slice(8, 1)[0];
                    byte[] nameBuff = compData.Slice(480, 115);
                    int rawLen = nameBuff.TakeWhile(b => b != 0x00).Count();
                    string compName = Encoding.UTF8.GetString(nameBuff, 0, rawLen).Replace("\0", "");

                    // Only the first record for a given id sets the name; later records with the
                    // same id are skipped through the processed lists.
                    if (StaticStructures.Competitions.ContainsKey(compId) && !processedComps.Contains(compId))
                    {
                        processedComps.Add(compId);
                        StaticStructures.Competitions[compId] = compName;
                    }
                    if (StaticStructures.Competitions_Full.ContainsKey(compId) && !processedComps_Full.Contains(compId))
                    {
                        processedComps_Full.Add(compId);
                        StaticStructures.Competitions_Full[compId].CompNameFromEdit = compName;
                    }

                    // This runs for every record, even duplicates, but it always copies whatever
                    // name Competitions already holds for the id.
                    foreach (var comp in StaticStructures.Competitionentry_LeagueEntries)
                    {
                        int key = comp.Key;
                        if (comp.Value.CompId == compId)
                            StaticStructures.Competitionentry_LeagueEntries[key].CompName = StaticStructures.Competitions[compId];
                    }
                }
                return;
            }
            else
            {
                // ReadCompressedFile returns null for an empty file, and that case ends here with
                // an exception instead of leaving the names unchanged.
                throw new Exception();
            }
        }
        /// <summary>
        /// Turns each 132-byte slot of the edit mode kit table into an EditModeKit and appends it
        /// to AllEditModeKits. The list is not cleared here, so kits from an earlier load remain
        /// unless the caller clears it first.
        /// </summary>
        void LoadEdit00000000EditModeKits(byte[] decrypted_body_buff)
        {
            int entrySize = 132;
            int editModeStart = 9977144;
            int editModeEnd = 10307144;
            // 330000 bytes / 132 bytes per slot gives 2500 slots, the count that
            // DeleteEditModeKitsInEDIT00000000 later writes back.
            int editModeEntries = (editModeEnd - editModeStart) / entrySize;

            byte[] editModeEntryBuff = decrypted_body_buff.Slice(editModeStart, (editModeEnd - editModeStart));

            for (int i = 0; i < editModeEntries; i++)
            {
                byte[] entryBuff = editModeEntryBuff.Slice(i * entrySize, entrySize);

                // The first four bytes of a slot, read with BitConverter, form the kit ref id that
                // the delete handlers match against.
                uint kitRefId = BitConverter.ToUInt32(entryBuff.Slice(0, 4), 0);

                AllEditModeKits.Add(new EditModeKit(kitRefId, entryBuff));
            }
        }

        /// <summary>
        /// Queues every edit mode kit for deletion, apart from the blank slots. Nothing is written
        /// until Save runs.
        /// </summary>
        private void btnDeleteAllEditModeKits_Click(object sender, RoutedEventArgs e)
        {
            // The same id that DeleteEditModeKitsInEDIT00000000 uses for blank slots, so empty
            // slots are not queued.
            uint nullKitRefIdToToggle = 4294950912;
            // Clearing first rebuilds the queue from scratch, so earlier per-team selections are
            // not counted twice in the total.
            EditModeKitsToDelete.Clear();

            foreach (var kit in AllEditModeKits)
            {
                if (kit.KitRefID != nullKitRefIdToToggle)
                {
                    EditModeKitsToDelete.Add(new KitRef(kit.KitRefID, "999"));
                }
            }

            // Marks EDIT as unsaved, which makes Save rebuild the file and makes the Save command
            // available.
            CurrentSaveManager.FileEntries["EDIT"].NeedsSaving = true;

            MessageBox.Show(String.Format("All edit mode kits (total: {0}) in EDIT file marked for deletion.\n\nDon't forget to save the actual changes via 'File > Save ...'", EditModeKitsToDelete.Count),
                    "All Edit mode kits deleted",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

            lblStatus.Content = "All edit mode kits in EDIT000000000 marked for deletion.";
        }


        /// <summary>
        /// Finds the edit mode kits of the team selected in lvLicensedTeams and, after the user
        /// confirms, adds them to EditModeKitsToDelete.
        /// </summary>
        private void btnDeleteEditModeKits_Click(object sender, RoutedEventArgs e)
        {
            // The list view holds KeyValuePair<int, UniColorEntry> items, and only the TeamId and
            // TeamName of the value are used.
            var selectedKey = (KeyValuePair<int, UniColorEntry>)lvLicensedTeams.SelectedItem;
            var selectedEntry = selectedKey.Value;

            var teamId = selectedEntry.TeamId;
            var teamName = selectedEntry.TeamName;

            
            var kitRefsToRemoveCount = 0;

            var kitRefsToRemove = new List<KitRef>();
            // Kit ids for a team are found by ranges above teamId * 16384. For teamId 5 the base
            // is 81920, and the matched ids are 81920 to 81928, 82048 to 82049, 82432 to 82440 and
            // 82560, which is at most 21 ids.
            foreach (var kit in AllEditModeKits)
            {
                // Single Team Kit (Home, Away, 3rd ...)
                if ((kit.KitRefID >= teamId * 16384 && kit.KitRefID <= teamId * 16384 + 8) ||
                    (kit.KitRefID >= teamId * 16384 + 128 && kit.KitRefID <= teamId * 16384 + 128 + 1) ||
                    (kit.KitRefID >= teamId * 16384 + 512 && kit.KitRefID <= teamId * 16384 + 512 + 8) ||
                    (kit.KitRefID == teamId * 16384 + 512 + 128))
                {
                    // Kits that are already queued are neither counted nor offered again, so the
                    // prompt shows only new ones.
                    if (!EditModeKitsToDelete.Any(id => id.KitRefID == kit.KitRefID))
                    {
                        kitRefsToRemove.Add(new KitRef(kit.KitRefID, "999"));
                        kitRefsToRemoveCount++;
                    }
                }

            }
            // A count of zero means the team has no kits, or all of its kits are already queued,
            // and gives the not-found message.
            if (kitRefsToRemoveCount > 0)
            {
                if (MessageBox.Show(String.Format("{0} edit mode kits found for {1}. Would you like to delete them all?", kitRefsToRemoveCount, teamName ?? ""),
                    "Edit Mode kits found ...",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    foreach (var kitRef in kitRefsToRemove)
                    {
                        // The queue is checked again at the moment of adding, so each kit ref id
                        // is added only once.
                        if (!EditModeKitsToDelete.Any(id => id.KitRefID == kitRef.KitRefID))
                        {
                            EditModeKitsToDelete.Add(new KitRef(kitRef.KitRefID, "999"));
                        }
                    }

                    // Queued deletions only reach the file when Save runs with the EDIT flag set.
                    CurrentSaveManager.FileEntries["EDIT"].NeedsSaving = true;

                    MessageBox.Show(String.Format("Edit mode kits for {0} marked for deletion in EDIT file.\n\nDon't forget to save the actual changes via 'File > Save ...'", teamName ?? ""),
                        "Edit mode kits deleted",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    lblStatus.Content = String.Format("Edit mode kits for {0} marked for deletion in EDIT000000000", teamName ?? "");
                }
            }
            else
            {
                MessageBox.Show(String.Format("No edit mode kits found for {0}. ", teamName ?? ""),
                    "Edit Mode kits not found ...",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            
        }

        /// <summary>
        /// Removes each queued kit id from AllEditModeKits, pads the list with blank slots, and
        /// writes every kit back over the edit mode table of the body. The body array is changed in
        /// place and returned.
        /// </summary>
        byte [] DeleteEditModeKitsInEDIT00000000(List<KitRef> EditModeKitsToDelete, byte[] decrypted_body_buff)
        {
            int entrySize = 132;
            int editModeStart = 9977144;
            int editModeEnd = 10307144;
            int editModeEntries = (editModeEnd - editModeStart) / entrySize;
            // The id given to the blank slots that replace removed kits.
            uint nullKitRefId = 4294950912;
            // The blank entry is all zeros except its first four bytes, 00 C0 FF FF, which read
            // little-endian give 0xFFFFC000 = 4294950912, the same id as nullKitRefId.
            byte[] delEntry = new byte[entrySize];
            delEntry.Init(0);
            delEntry[0] = 0x00;
            delEntry[1] = 0xC0;
            delEntry[2] = 0xFF;
            delEntry[3] = 0xFF;

            byte[] editModeEntryBuff = decrypted_body_buff.Slice(editModeStart, (editModeEnd - editModeStart));

            // RemoveAll drops every kit with the queued id, so duplicates of one id are all
            // removed on the first match and later matches find zero.
            foreach (var kitRef in EditModeKitsToDelete)
            {
                // A blank entry is appended for each kit removed, so the table size stays at 2500
                // entries.
                var kitRefsFound = AllEditModeKits.RemoveAll(kit => kit.KitRefID == kitRef.KitRefID);
                for (int found = 0; found < kitRefsFound; found++)
                {
                    AllEditModeKits.Add(new EditModeKit(nullKitRefId, delEntry));
                }
            }

            // Kits are written back to back from editModeStart in list order, so the list must
            // still hold exactly as many kits as the table has slots; blanks added at the end move
            // every remaining kit forward.
            int streamCounter = 0;
            foreach (var editModeKit in AllEditModeKits)
            {
                // Copies exactly entrySize bytes from each KitData into slot streamCounter of the
                // table.
                Buffer.BlockCopy(editModeKit.KitData, 0, decrypted_body_buff, editModeStart + (entrySize * streamCounter), entrySize);
                streamCounter++;
            }
            return decrypted_body_buff;
        }

        /// <summary>
        /// Returns false when the 16-byte header matches the layout that WriteCompressedFile
        /// produces: the int at offset 8 equals the stream length minus 16, and bytes 3 to 7 equal
        /// the five bytes written there. Any other header counts as data that can be used without
        /// inflating.
        /// </summary>
        private bool isInflated(byte[] header, long streamLen)
        {
            if (BitConverter.ToInt32(header.Slice(8, 4), 0) == streamLen - 16 &&
                new byte[] { 0x57, 0x45, 0x53, 0x59, 0x53 }.SequenceEqual(header.Slice(3, 5)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Splits a file into its 16-byte header and the rest. It returns the inflated body for
        /// files with the compressed header, and the whole file unchanged otherwise.
        /// </summary>
        private byte[] ReadCompressedFile(string fName)
        {
            using (FileStream fs = new FileStream(fName, FileMode.Open))
            {
                byte[] sectionOneData;
                byte[] sectionTwoData;
                // An empty file returns null, which the callers must handle.
                if (fs.Length > 0)
                {
                    sectionOneData = new byte[16];
                    fs.Read(sectionOneData, 0, sectionOneData.Length);

                    sectionTwoData = new byte[fs.Length - 16];
                    fs.Read(sectionTwoData, 0, sectionTwoData.Length);

                    //Check if section two data needs decompressing or not - don't need to decompress EDIT000000000
                    if (!isInflated(sectionOneData, fs.Length))
                    {
                        // Only the body after the header is inflated, so the header is not part of
                        // the returned array.
                        return ZlibDecompress(sectionTwoData);
                    }
                    else
                    {
                        // An uncompressed file is returned whole, including its first 16 bytes.
                        byte[] bytes = new byte[sectionOneData.Length + sectionTwoData.Length];
                        sectionOneData.CopyTo(bytes, 0);
                        sectionTwoData.CopyTo(bytes, sectionOneData.Length);
                        return bytes;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Inflates a zlib stream with SharpZipLib in 1024-byte steps until the Inflater reports
        /// that it has finished.
        /// </summary>
        static byte[] ZlibDecompress(byte[] compressed_buff)
        {
            //Decompress file to byte array
            Inflater inflator = new Inflater();
            inflator.SetInput(compressed_buff);

            // The starting capacity is just the compressed size, and the MemoryStream grows as
            // output is written.
            MemoryStream decompressed = new MemoryStream(compressed_buff.Length);

            try
            {
                byte[] readBuffer = new byte[1024];
                while (!inflator.IsFinished)
                {
                    int read = inflator.Inflate(readBuffer);
                    // A truncated or damaged stream stops giving output before its end.
                    if (read == 0 && !inflator.IsFinished)
                        throw new InvalidDataException("The compressed data is truncated or damaged.");
                    decompressed.Write(readBuffer, 0, read);
                }

                return decompressed.ToArray();
            }
            finally
            {
                decompressed.Close();
            }
        }

        /// <summary>
        /// Writes a body to disk either raw, when dontCompress is true, or as a 16-byte header
        /// followed by the compressed body. Either path sets the status label to the saved file
        /// name.
        /// </summary>
        void WriteCompressedFile(string fName, byte[] uncompressed_body_buff, bool dontCompress=false)
        {
            if(dontCompress)
            {
                using (FileStream write = new FileStream(fName, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    try
                    {
                        write.Write(uncompressed_body_buff, 0, uncompressed_body_buff.Length);
                        write.Flush();
                        return;
                    }
                    finally
                    {
                        lblStatus.Content = Path.GetFileName(fName) + " file saved!";
                    }
                }
            }

            using (FileStream write = new FileStream(fName, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                // Offsets 8 and 12 start as zero and are filled in below; bytes 3 to 7 are the
                // ones isInflated checks when reading.
                byte[] compressedFileHeader = { 0x00, 0x10, 0x81, 0x57, 0x45, 0x53, 0x59, 0x53,
                                                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00}; //16 bytes

                // Offset 12 holds the uncompressed length before compression, for example 1000 for
                // a 1000-byte body.
                BitConverter.GetBytes(uncompressed_body_buff.Length).CopyTo(compressedFileHeader, 12);
                write.Write(compressedFileHeader, 0, compressedFileHeader.Length);

                //get compressed buffer
                byte[] compressed_buff = ZlibCompress(uncompressed_body_buff);
                write.Write(compressed_buff, 0, compressed_buff.Length);

                //update header with compressed size
                int compressedSize = compressed_buff.Length;
                // The header is read back and patched at offset 8 with the compressed size, then
                // rewritten in place. A 1000-byte body that compresses to 300 bytes gives a
                // 316-byte file with 300 at offset 8, which is the file length minus 16 that
                // isInflated expects.
                write.Seek(0, SeekOrigin.Begin);
                write.Read(compressedFileHeader, 0, compressedFileHeader.Length);
                BitConverter.GetBytes(compressedSize).CopyTo(compressedFileHeader, 8);
                write.Seek(0, SeekOrigin.Begin);
                write.Write(compressedFileHeader, 0, compressedFileHeader.Length);

                lblStatus.Content = Path.GetFileName(fName) + " file saved!";
            }
        }

        /// <summary>
        /// Deflates the whole buffer at the best compression level and collects the output in
        /// 1024-byte pieces.
        /// </summary>
        static byte[] ZlibCompress(byte[] uncompressed_buff)
        {
            //Compress uncompressed buffer
            Deflater deflater = new Deflater();
            deflater.SetLevel(Deflater.BEST_COMPRESSION);

            MemoryStream compressed = new MemoryStream(uncompressed_buff.Length);

            try
            {

                //Compress buffer in 1024 chunks
                byte[] readBuffer = new byte[1024];
                deflater.SetInput(uncompressed_buff);
                // Calling Finish before the loop makes Deflate keep producing output until the
                // stream is complete, after which IsFinished becomes true.
                deflater.Finish();

                while (!deflater.IsFinished)
                {
                    int count = deflater.Deflate(readBuffer);
                    compressed.Write(readBuffer, 0, count);
                }

                return compressed.ToArray();
            }
            finally
            {
                compressed.Close();
            }
        }

        private void SaveCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The Save command is only enabled while CurrentSaveManager reports at least one file
            // still unsaved.
            e.CanExecute = !CurrentSaveManager.IsEverythingSaved();
        }
        private void SaveCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Writes every file whose NeedsSaving flag is set, making a backup copy of each existing
        /// file before it is overwritten. EDIT is handled last, and only a failed EDIT encryption
        /// stops the run before the final message.
        /// </summary>
        private void Save()
        {
            if (CurrentSaveManager.FileEntries.Any(x => x.Value.NeedsSaving))
            {
                if (CurrentSaveManager.FileEntries["TEAM"].NeedsSaving)
                {
                    // TEAM and COMPETITION are only written, and their flags only cleared, when
                    // their license lists have entries; otherwise the flag stays set.
                    if (TeamsToLicense.Count > 0 || TeamsToUnlicense.Count > 0)
                    {
                        //Team.bin file save
                        string fileName = System.IO.Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, PathRoots.team_bins_root, "Team.bin");
                        string saveBackupName = System.IO.Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, PathRoots.team_bins_root, "Team.bin.bak");
                        if (File.Exists(fileName))
                        {
                            File.Copy(fileName, saveBackupName, true);
                        }
                        teamBinPath = System.IO.Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, PathRoots.team_bins_root, "Team.bin");
                        // The same path is passed as source and target, so Team.bin is read and
                        // then overwritten.
                        LicenseTeamsInTeamBin(teamBinPath, fileName, TeamsToLicense, TeamsToUnlicense);
                        CurrentSaveManager.FileEntries["TEAM"].NeedsSaving = false;
                    }
                }

                if (CurrentSaveManager.FileEntries["UNICOLOR"].NeedsSaving)
                {
                    string saveName = System.IO.Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, PathRoots.unicolor_root, "UniColor.bin");
                    if (File.Exists(saveName))
                    {
                        File.Copy(saveName, saveName + ".bak", true);
                    }
                    WriteUniColorBin(saveName, StaticStructures.UnicolorEntries);
                    CurrentSaveManager.FileEntries["UNICOLOR"].NeedsSaving = false;
                }

                // UniformParameter.bin is backed up and rebuilt on every save that has anything
                // pending, whether or not its own flag is set.
                string uniparamfileName = System.IO.Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, PathRoots.uniparam_root, "UniformParameter.bin");
                string uniparamsaveBackupName = System.IO.Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, PathRoots.uniparam_root, "UniformParameter.bin.bak");
                if (File.Exists(uniparamfileName))
                {
                    File.Copy(uniparamfileName, uniparamsaveBackupName, true);
                }
                UniformParameter.Rebuild_Uniparam(uniparamfileName);
                CurrentSaveManager.FileEntries["UNIPARAM"].NeedsSaving = false;
                lblStatus.Content = Path.GetFileName(uniparamfileName) + " file saved!";

                if (CurrentSaveManager.FileEntries["REFCOLOR"].NeedsSaving)
                {
                    string saveName = System.IO.Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, PathRoots.refcolor_root, "RefereeColor.bin");
                    if (File.Exists(saveName))
                    {
                        File.Copy(saveName, saveName + ".bak", true);
                    }
                    WriteRefColorBin(saveName, StaticStructures.RefcolorEntries);
                    CurrentSaveManager.FileEntries["REFCOLOR"].NeedsSaving = false;
                }

                if (CurrentSaveManager.FileEntries["TEAMCOLOR"].NeedsSaving)
                {
                    string saveName = System.IO.Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, PathRoots.teamcolor_root, "TeamColor.bin");
                    if (File.Exists(saveName))
                    {
                        File.Copy(saveName, saveName + ".bak", true);
                    }

                    WriteTeamColorBin(saveName, StaticStructures.TeamcolorEntries);
                    CurrentSaveManager.FileEntries["TEAMCOLOR"].NeedsSaving = false;
                }

                if (CurrentSaveManager.FileEntries["BADGEDATA"].NeedsSaving)
                {
                    string saveName = System.IO.Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, PathRoots.badge_root, "BadgeData.bin");
                    if (File.Exists(saveName))
                    {
                        File.Copy(saveName, saveName + ".bak", true);
                    }
                    WriteBadgeDataBin(saveName, StaticStructures.BadgeDataEntries);
                    CurrentSaveManager.FileEntries["BADGEDATA"].NeedsSaving = false;
                }

                if (CurrentSaveManager.FileEntries["COMPETITION"].NeedsSaving)
                {
                    if (CompetitionsToLicense.Count > 0 || CompetitionsToUnlicense.Count > 0)
                    {
                        //Competition.bin file save
                        string saveName = System.IO.Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, PathRoots.comp_root, "Competition.bin");
                        if (File.Exists(saveName))
                        {
                            File.Copy(saveName, saveName + ".bak", true);
                        }
                        WriteCompetitionBin(saveName, CompetitionsToLicense, CompetitionsToUnlicense);
                        CurrentSaveManager.FileEntries["COMPETITION"].NeedsSaving = false;
                    }
                }

                //EDIT00000000 save - team_id, league_id etc ..
                if (CurrentSaveManager.FileEntries["EDIT"].NeedsSaving)
                {
                    // The EDIT body is taken from ReadDataDat on a path relative to the working
                    // directory, not from globalRoot.
                    byte[] decrypted_body_buff = ReadDataDat(".\\EDIT\\data.dat");
                    string saveName = System.IO.Path.Combine(Kit_Studio_2021.Properties.Settings.Default.globalRoot, "EDIT00000000");
                    if (File.Exists(saveName))
                    {
                        var dirName = Path.GetDirectoryName(saveName);
                        // The backup gets a backup_ prefix in the same folder, unlike the .bak
                        // suffix used for the other files.
                        File.Copy(saveName, Path.Combine(dirName, "backup_" + Path.GetFileName(saveName)), true);
                    }

                    // Kit ref syncing runs before deletions, so deletions are applied to the body
                    // that already holds the synced refs.
                    if (TeamsToSyncKitRefs.Count > 0 || EditModeKitsToDelete.Count > 0)
                    {
                        if (TeamsToSyncKitRefs.Count > 0)
                        {
                            decrypted_body_buff = WriteKitRefEntriesToEDIT00000000(TeamsToSyncKitRefs, decrypted_body_buff);
                        }
                        if (EditModeKitsToDelete.Count > 0)
                        {
                            decrypted_body_buff = DeleteEditModeKitsInEDIT00000000(EditModeKitsToDelete, decrypted_body_buff);
                        }
                    }
                    
                    // Version and sleeve badge updates are applied on every EDIT save, even when
                    // no kits changed.
                    decrypted_body_buff = ChangeEditFileVersions(editFileVersions, decrypted_body_buff);

                    decrypted_body_buff = UpdateEDIT00000000SleeveBadgesData(decrypted_body_buff);

                    // A failed encryption leaves EDIT00000000 unsaved, and no success is reported.
                    if (!WriteEncryptedFile(saveName, decrypted_body_buff))
                    {
                        isSaved = false;
                        return;
                    }
                    CurrentSaveManager.FileEntries["EDIT"].NeedsSaving = false;
                }
                // isSaved follows the manager, so any flag left set above keeps it false even
                // though the message below still appears.
                isSaved = CurrentSaveManager.IsEverythingSaved();

                MessageBox.Show(String.Format("All files saved."),
                    "Save changes",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show(String.Format("Nothing to save."),
                    "Save changes",
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Sets or clears the license bit of each listed team in Team.bin, reading from fileName
        /// and writing the result compressed to saveName.
        /// </summary>
        void LicenseTeamsInTeamBin(string fileName, string saveName, List<int> TeamsToLicense, List<int> TeamsToUnlicense)
        {
            byte[] team_buff = ReadCompressedFile(fileName);
            
            int entrySize = 1532;
            // Records are 1532 bytes each; a trailing partial record is ignored.
            int teamEntries = team_buff.Length / entrySize;
            for (int i = 0; i < teamEntries; i++)
            {
                byte[] teamData = team_buff.Slice(i * entrySize, entrySize);

                int teamId = BitConverter.ToInt32(teamData.Slice(8, 4), 0);

                // Bit 0x08 of byte 84 is the license flag; for example, 0x03 becomes 0x0B when
                // licensing.
                byte licenseByte = teamData.Slice(84, 1)[0];
                byte licenceFlag = 0x08;

                // A team that appears in both lists is only licensed, because the unlicense branch
                // is an else.
                if (TeamsToLicense.Contains(teamId))
                {
                    if ((licenseByte & licenceFlag) == 0x00)
                    {
                        team_buff[i * entrySize + 84] = (byte)(licenseByte | licenceFlag);
                    }
                }
                else if (TeamsToUnlicense.Contains(teamId))
                {
                    if ((licenseByte & licenceFlag) > 0x00)
                    {
                        // Masking with 0xF7 clears only bit 0x08, so 0x0B becomes 0x03 and the
                        // other bits stay as they were.
                        team_buff[i * entrySize + 84] = (byte)(licenseByte & (licenceFlag ^ 0xFF));
                    }
                }
            }
            WriteCompressedFile(saveName, team_buff);
        }

        /// <summary>
        /// Serialises the kit colour entries in ascending team id order, which a SortedDictionary
        /// gives by itself, and writes them through WriteCompressedFile. Each team record is a
        /// 4-byte team id, a count byte, and 8 bytes per written kit, so three kits give 5 + 24 =
        /// 29 bytes.
        /// </summary>
        private void WriteUniColorBin(string saveName, SortedDictionary<int, UniColorEntry> unicolorEntries)
        {
            unicolorEntries.OrderBy(key => key.Key);

            var memoryStream = new MemoryStream();
            foreach (var entries in unicolorEntries)
            {
                var entry = entries.Value;

                var teamId = entry.TeamId;

                memoryStream.Write(BitConverter.GetBytes(teamId), 0, 4);
                // Kit order is taken from element 1 of the matching kitTypeNamePairs value and
                // stored on each KitEntry before sorting.
                var kitEntries = new List<KitEntry>(entry.KitEntries);
                foreach (var k in kitEntries)
                {
                    var pair = StaticStructures.kitTypeNamePairs.FirstOrDefault(x => x.Value[0] == k.KitTypeName);
                    k.KitTypeOrder = pair.Value[1];
                }
                // The count byte includes only kits whose type name is not Unused, while the loop
                // below writes each entry in kitEntries.
                var KitCount = (byte)kitEntries.Count(kit => kit.KitTypeName != "Unused");
                memoryStream.WriteByte(KitCount);
                // Kits are written in KitTypeOrder order, not in the order they are stored.
                foreach (var kitEntry in kitEntries.OrderBy(x => x.KitTypeOrder))
                {
                    var kitTypeName = kitEntry.KitTypeName;
                    var kitTypeIndex = StaticStructures.kitTypeNamePairs.FirstOrDefault(x => x.Value[0] == kitTypeName).Key;
                    // A type index of 255 is written as 0.
                    if (kitTypeIndex == 255)
                    {
                        kitTypeIndex = 0;
                    }

                    // Each kit takes 8 bytes: type index, icon type, then the RGB of Color1 and
                    // the RGB of Color2; alpha is not written.
                    memoryStream.WriteByte(kitTypeIndex);

                    var iconType = kitEntry.IconType;
                    memoryStream.WriteByte(iconType);

                    Color color1 = kitEntry.Color1;
                    memoryStream.WriteByte(color1.R);
                    memoryStream.WriteByte(color1.G);
                    memoryStream.WriteByte(color1.B);

                    Color color2 = kitEntry.Color2;
                    memoryStream.WriteByte(color2.R);
                    memoryStream.WriteByte(color2.G);
                    memoryStream.WriteByte(color2.B);
                }
            }

            WriteCompressedFile(saveName, memoryStream.ToArray());
        }

        /// <summary>
        /// Same layout as WriteUniColorBin, but keyed by competition id and using
        /// refkitTypeNamePairs for type index and order.
        /// </summary>
        private void WriteRefColorBin(string saveName, SortedDictionary<int, RefColorEntry> refcolorEntries)
        {
            refcolorEntries.OrderBy(key => key.Key);

            var memoryStream = new MemoryStream();
            foreach (var entries in refcolorEntries)
            {
                var entry = entries.Value;

                var CompId = entry.CompId;

                // The first four bytes of BitConverter.GetBytes(CompId) form the record's leading
                // id.
                memoryStream.Write(BitConverter.GetBytes(CompId), 0, 4);
                var kitEntries = new List<RefKitEntry>(entry.KitEntries);
                foreach (var k in kitEntries)
                {
                    var pair = StaticStructures.refkitTypeNamePairs.FirstOrDefault(x => x.Value[0] == k.KitTypeName);
                    k.KitTypeOrder = pair.Value[1];
                }
                // As for team kits, the count skips Unused kits, the loop writes each entry in
                // KitTypeOrder order, and an index of 255 is stored as 0.
                var KitCount = (byte)kitEntries.Count(kit => kit.KitTypeName != "Unused");
                memoryStream.WriteByte(KitCount);
                foreach (var kitEntry in kitEntries.OrderBy(x => x.KitTypeOrder))
                {
                    var kitTypeName = kitEntry.KitTypeName;
                    var kitTypeIndex = StaticStructures.refkitTypeNamePairs.FirstOrDefault(x => x.Value[0] == kitTypeName).Key;
                    if (kitTypeIndex == 255)
                    {
                        kitTypeIndex = 0;
                    }

                    memoryStream.WriteByte(kitTypeIndex);

                    var iconType = kitEntry.IconType;
                    memoryStream.WriteByte(iconType);

                    Color color1 = kitEntry.Color1;
                    memoryStream.WriteByte(color1.R);
                    memoryStream.WriteByte(color1.G);
                    memoryStream.WriteByte(color1.B);

                    Color color2 = kitEntry.Color2;
                    memoryStream.WriteByte(color2.R);
                    memoryStream.WriteByte(color2.G);
                    memoryStream.WriteByte(color2.B);
                }
            }

            WriteCompressedFile(saveName, memoryStream.ToArray());
        }
    }
}
