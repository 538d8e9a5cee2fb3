/*
 * Turns in-memory team colour and badge tables into flat binary records, and sets or clears a
 * licence bit in an existing competition file, passing each buffer to WriteCompressedFile. The
 * rest of the file is WPF event handlers for the main window. They fill the detail lists when a
 * row is picked, reset or create kit configs when a kit type changes, and convert or delete
 * unlicensed UniColor entries. Most handlers set NeedsSaving on an entry of
 * CurrentSaveManager.FileEntries, keyed "UNICOLOR", "REFCOLOR", "TEAMCOLOR" or "TEAM".
 * Window_Closing reads those flags to decide whether to warn before exit.
 */
using System;
using System.Linq;

namespace Kit_Studio_2021
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        // Writers...
        void WriteTeamColorBin(string saveName, System.Collections.Generic.SortedDictionary<int, TeamColorEntry> teamcolorEntries)
        {
            // All records build up in one memory buffer that is written in a single call at the
            // end. A SortedDictionary enumerates in ascending key order, so records come out
            // sorted by key.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            //writing content of each file entry
            foreach (System.Collections.Generic.KeyValuePair<int, TeamColorEntry> item in teamcolorEntries)
            {
                TeamColorEntry entry = item.Value;
                    
                int teamId = entry.TeamId;
                // Only the low 16 bits of the team ID are kept. For example, 0x10005 becomes 5 in
                // the file.
                short shortTeamId = (short)teamId;

                // Each record is a 2-byte team ID, a 2-byte colour count, then 12 bytes for every
                // TeamColors item: four colours of 3 bytes each. BitConverter uses the machine's
                // byte order, which is little-endian on the usual Windows targets.
                ms.Write(System.BitConverter.GetBytes(shortTeamId), 0, 2);//TeamID
                // The count written here comes from NumColors, not from the number of items in
                // TeamColors, which the loop below walks separately.
                ms.Write(System.BitConverter.GetBytes(entry.NumColors), 0, 2);//NumColors

                foreach (TeamColors tc in entry.TeamColors)
                {
                    // Only R, G and B are stored. Alpha is dropped, so each colour takes exactly 3
                    // bytes.
                    ms.WriteByte(tc.Color1.R);//team color1 RGB
                    ms.WriteByte(tc.Color1.G);
                    ms.WriteByte(tc.Color1.B);

                    ms.WriteByte(tc.Color2.R);//team color2 RGB
                    ms.WriteByte(tc.Color2.G);
                    ms.WriteByte(tc.Color2.B);

                    ms.WriteByte(tc.Color3.R);//team color3 RGB
                    ms.WriteByte(tc.Color3.G);
                    ms.WriteByte(tc.Color3.B);

                    ms.WriteByte(tc.Color4.R);//team color4 RGB
                    ms.WriteByte(tc.Color4.G);
                    ms.WriteByte(tc.Color4.B);
                }
            }

            // The whole serialised table replaces the file at saveName. The true flag is passed on
            // as it stands.
            WriteCompressedFile(saveName, ms.ToArray(), true);
        }

        void WriteBadgeDataBin(string saveName, System.Collections.Generic.SortedDictionary<int, BadgeDataEntry> badgeDataEntries)
        {
            // Each badge record is exactly 8 bytes: a 4-byte team ID, three single-byte badge IDs
            // and one zero byte.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            //writing content of each file entry           
            foreach (System.Collections.Generic.KeyValuePair<int, BadgeDataEntry> item in badgeDataEntries)
            {
                BadgeDataEntry entry = item.Value;

                int teamId = entry.TeamId;

                // The team ID is written as a full 4-byte int here, unlike the 2-byte ID in the
                // team colour writer.
                ms.Write(System.BitConverter.GetBytes(teamId), 0, 4);

                // Only the first BadgeEntry element is written, so every entry must have at least
                // one element or the indexer throws. Other elements are ignored.
                short badgeId = (short)entry.BadgeEntry[0].BadgeIDHome;
                // GetBytes on a short gives 2 bytes, and only the first is written. On
                // little-endian this is the low byte, so a value of 300 (0x012C) is stored as
                // 0x2C.
                ms.Write(System.BitConverter.GetBytes(badgeId), 0, 1);//4, Badge_ID_Home
                badgeId = (short)entry.BadgeEntry[0].BadgeIDAway;
                ms.Write(System.BitConverter.GetBytes(badgeId), 0, 1);//5, Badge_ID_Away
                badgeId = (short)entry.BadgeEntry[0].BadgeIDNTUnk;
                ms.Write(System.BitConverter.GetBytes(badgeId), 0, 1);//6, Badge_ID_NT_Unk
                // The trailing zero brings the record to 8 bytes.
                ms.WriteByte(0x00);//7, End of record / Padding
            }

            // The buffer goes out with the flag false, unlike the team colour file.
            WriteCompressedFile(saveName, ms.ToArray(), false);
        }

        void WriteCompetitionBin(string saveName, System.Collections.Generic.Dictionary<int, CompetitionEntry> CompetitionsToLicense, System.Collections.Generic.Dictionary<int, CompetitionEntry> CompetitionsToUnlicense)
        {
            // Rather than being rebuilt, the existing file is read back and patched in place, so
            // every byte this method does not touch keeps its value.
            byte[] allBytes = ReadCompressedFile(saveName);

            // Records are 36 bytes. Integer division drops any trailing bytes shorter than a
            // record: those are not inspected but are written back unchanged. A 100-byte file
            // gives 2 records.
            int recordLength = 36;
            int count = allBytes.Length / recordLength;

            for (int i = 0; i < count; i++)
            {
                // Reads come from the record slice. Every change is written straight into allBytes
                // at the absolute offset i * 36 + 6, so it does not depend on whether the slice is
                // a copy.
                byte[] record_bytes = allBytes.Slice(i * recordLength, recordLength);

                // Byte 5 of a record is looked up as the competition key and byte 6 holds flags.
                // Bit 0x20 is the one that gets set or cleared.
                byte compId = record_bytes.Slice(5, 1)[0];
                byte flags = record_bytes.Slice(6, 1)[0];
                byte LicMask = 0x20;

                // The licence check runs first, so an ID present in both dictionaries is only ever
                // licensed. IDs in neither are left alone.
                if (CompetitionsToLicense.ContainsKey(compId))
                {
                    if ((flags & LicMask) == 0)
                    {
                        // Sets bit 0x20 only when it is clear: flags 0x05 become 0x25.
                        allBytes[i * recordLength + 6] = (byte)(flags | LicMask);
                    }
                }
                else
                {
                    if (CompetitionsToUnlicense.ContainsKey(compId))
                    {
                        if ((flags & LicMask) > 0)
                        {
                            // LicMask ^ 0xff is 0xDF, which clears only bit 0x20: flags 0x25
                            // become 0x05.
                            allBytes[i * recordLength + 6] = (byte)(flags & (LicMask ^ 0xff));
                        }
                    }
                }
            }

            // The patched buffer overwrites the same file it was read from.
            WriteCompressedFile(saveName, allBytes, false);
        }

        // Various Events...
        private void miExit_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // Close raises Window_Closing, which can still cancel the exit if there are unsaved
            // changes.
            this.Close();
        }

        private void lvLicensedTeams_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Acts only when something was selected. A change that only removes items, such as
            // clearing the selection, leaves the kit list and buttons as they are.
            if (e.AddedItems.Count > 0)
            {
                // The list rows are dictionary key/value pairs, so SelectedValue is cast back to
                // the pair and the team's kit list is shown. Setting Width to NaN makes WPF size
                // the list to its new content.
                this.lvLicensedKits.ItemsSource = ((System.Collections.Generic.KeyValuePair<int, UniColorEntry>)this.lvLicensedTeams.SelectedValue).Value.KitEntries;
                this.lvLicensedKits.Width = double.NaN;

                // Both action buttons become usable only once a licensed team is chosen, and their
                // captions name that team.
                this.btnSyncWithEDIT.IsEnabled = true;
                this.btnSyncWithEDIT.Content = new System.Windows.Controls.TextBlock() { Text = string.Format("Sync {0} to EDIT00000000", ((System.Collections.Generic.KeyValuePair<int, UniColorEntry>)this.lvLicensedTeams.SelectedValue).Value.TeamName), TextWrapping = System.Windows.TextWrapping.Wrap, TextAlignment = System.Windows.TextAlignment.Center };
                this.btnDeleteEditModeKits.IsEnabled = true;
                this.btnDeleteEditModeKits.Content = new System.Windows.Controls.TextBlock() { Text = string.Format("Delete {0} Edit mode Kits", ((System.Collections.Generic.KeyValuePair<int, UniColorEntry>)this.lvLicensedTeams.SelectedValue).Value.TeamName), TextWrapping = System.Windows.TextWrapping.Wrap, TextAlignment = System.Windows.TextAlignment.Center };
            }
        }

        private void lvRefs_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Same pattern as the licensed team list: the selected referee entry's kits fill
                // the detail list, which is then auto-sized.
                this.lvRefsKits.ItemsSource = ((System.Collections.Generic.KeyValuePair<int, RefColorEntry>)this.lvRefs.SelectedValue).Value.KitEntries;
                this.lvRefsKits.Width = double.NaN;
            }
        }

        private void lvTeamColors_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Shows the colour sets of the picked team colour entry.
                this.lvTeamColors_Colors.ItemsSource = ((System.Collections.Generic.KeyValuePair<int, TeamColorEntry>)this.lvTeamColors.SelectedValue).Value.TeamColors;
                this.lvTeamColors_Colors.Width = double.NaN;
            }
        }

        private void lvBadgeData_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Shows every badge element of the picked entry, although the badge writer saves
                // only the first.
                this.lvBadgeData_Badges.ItemsSource = ((System.Collections.Generic.KeyValuePair<int, BadgeDataEntry>)this.lvBadgeData.SelectedValue).Value.BadgeEntry;
                this.lvBadgeData_Badges.Width = double.NaN;
            }
        }

        private void cbKitType_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The first selection comes from the binding when the row is shown, not from the user.
            if (e.AddedItems.Count > 0 && e.RemovedItems.Count > 0)
            {
                // Key 0xff marks a kit slot as unused. Keys 0 to 16 may create a config file. The
                // two branches cannot both run.
                KitTypeComboBoxPairs selItem = (sender as System.Windows.Controls.ComboBox).SelectedItem as KitTypeComboBoxPairs;
                if (selItem._Key == 0xff)
                {
                    // The row's DataContext is the KitEntry it shows. It is reset to white
                    // colours, icon 0 and the "Unused" name, with sort order "99".
                    KitEntry obj = ((KitEntry)(sender as System.Windows.Controls.ComboBox).DataContext);
                    System.Windows.Media.Color white = new System.Windows.Media.Color();
                    white.A = 0xff;
                    white.R = 0xff;
                    white.G = 0xff;
                    white.B = 0xff;
                    obj.Color1 = white;
                    obj.Color2 = white;
                    obj.IconType = 0;
                    obj.KitType = 0xff;
                    obj.KitTypeName = "Unused"; 
                    obj.KitTypeOrder = "99";
                }
                // Keys 0–15 are player kits and 16 is the goalkeeper kit, which matches the kitType <
                // 0x10 split below.
                if (selItem._Key >= 0 && selItem._Key <= 16)
                {
                    // The IDs come from the licensed team selected in the list, not from the kit
                    // row itself.
                    var uni_id = ((System.Collections.Generic.KeyValuePair<int, UniColorEntry>)this.lvLicensedTeams.SelectedValue).Value.RealId;
                    var kitType = selItem._Key;
                    var team_id = ((System.Collections.Generic.KeyValuePair<int, UniColorEntry>)this.lvLicensedTeams.SelectedValue).Value.TeamId;

                    // The first string of the kit type's name pair is used only in the prompt
                    // text.
                    string kitName = StaticStructures.kitTypeNamePairs[kitType][0];

                    // File name layout is uni ID, "_", type prefix, "_", GK-or-player part,
                    // number, then "_realUni.bin". The three parts come from StaticStructures
                    // helpers.
                    var kitConfigFileName = uni_id.ToString() + "_" + StaticStructures.getKitConfigFileTypePrefix(uni_id, team_id, kitType) +
                        "_" + StaticStructures.getKitConfigFileGkOrPlayer(kitType) + StaticStructures.getKitConfigFileNumber(kitType) + "_realUni.bin";

                    // Config files live in a folder named after the uni ID, under globalRoot and
                    // kit_configs_root.
                    var path = System.IO.Path.GetFullPath(System.IO.Path.Combine(Properties.Settings.Default.globalRoot, PathRoots.kit_configs_root, uni_id.ToString(), kitConfigFileName));

                    // An existing config file is never touched. Only a missing one leads to a
                    // prompt, and the prompt defaults to No.
                    if (!System.IO.File.Exists(path))
                    {
                        var result = System.Windows.MessageBox.Show(string.Format("Kit config file {0} for kit \"{1}\" does not exist. Would you like to create dummy (blank) config file for this kit?", kitConfigFileName, kitName),
                            "INFO", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No);
                        if (result == System.Windows.MessageBoxResult.Yes)
                        {
                            // A new config starts from the embedded dummy_realUni template bytes.
                            // Five 16-byte name slots in it are then filled.
                            byte[] kitConfigBytes = Kit_Studio_2021.Properties.Resources.dummy_realUni;
                            // The slot offsets are 16 bytes apart, from 0x28 to 0x68. Each name
                            // therefore fills exactly one slot, and a name longer than 16 bytes
                            // makes CopyTo throw.
                            byte[] nameSlot = new byte[16];

                            byte kitFileOffset = 0x28;
                            byte backNumbersFileOffset = 0x38;
                            byte chestNumbersFileOffset = 0x48;
                            byte legNumbersFileOffset = 0x58;
                            byte nameFontFileOffset = 0x68;

                            string prefix = "";
                            // Team IDs above 0x10000 get prefix "a", all others get "u". The uni
                            // ID is then padded to 4 digits. For example, uni_id 12 with kitType 2
                            // gives "u0012p3", and with kitType 16 gives "u0012g1".
                            if (team_id > maskACL) prefix += "a";
                            else prefix += "u";
                            prefix += uni_id.ToString().PadLeft(4, '0');

                            if (kitType < 0x10)
                            {
                                prefix += "p"; prefix += (kitType + 1).ToString();
                            }
                            else
                                prefix += "g1";

                            // The slot is zeroed before each name so a shorter name does not keep
                            // the tail of the previous one. Without it, writing "u0012p3_leg" over
                            // "u0012p3_chest" would leave "st" after the new name.
                            nameSlot.Init(0x00);
                            System.Text.Encoding.UTF8.GetBytes(prefix).CopyTo(nameSlot, 0);
                            nameSlot.CopyTo(kitConfigBytes, kitFileOffset);

                            nameSlot.Init(0x00);
                            System.Text.Encoding.UTF8.GetBytes(prefix + "_back").CopyTo(nameSlot, 0);
                            nameSlot.CopyTo(kitConfigBytes, backNumbersFileOffset);

                            nameSlot.Init(0x00);
                            System.Text.Encoding.UTF8.GetBytes(prefix + "_chest").CopyTo(nameSlot, 0);
                            nameSlot.CopyTo(kitConfigBytes, chestNumbersFileOffset);

                            nameSlot.Init(0x00);
                            System.Text.Encoding.UTF8.GetBytes(prefix + "_leg").CopyTo(nameSlot, 0);
                            nameSlot.CopyTo(kitConfigBytes, legNumbersFileOffset);

                            nameSlot.Init(0x00);
                            System.Text.Encoding.UTF8.GetBytes(prefix + "_name").CopyTo(nameSlot, 0);
                            nameSlot.CopyTo(kitConfigBytes, nameFontFileOffset);

                            // Creates the uni ID folder if it does not exist; an existing folder
                            // is left as is.
                            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                            // FileMode.Create creates the file or truncates it, and no other
                            // process can open it while it is being written.
                            using (var fs = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
                            {
                                fs.Write(kitConfigBytes, 0, kitConfigBytes.Length);
                            }
                        }
                    }
                }

                // Any user-driven kit type change marks UniColor as changed, whichever branch
                // above ran.
                CurrentSaveManager.FileEntries["UNICOLOR"].NeedsSaving = true;
            }
        }

        private void cbRefKitType_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Unlike the player kit handler, this one tests only AddedItems. Any selection that
            // adds an item, including one set through binding, marks RefereeColor as changed.
            if (e.AddedItems.Count > 0)
            {
                var selItem = (sender as System.Windows.Controls.ComboBox).SelectedItem as KitTypeComboBoxPairs;
                if (selItem._Key == 0xff)
                {
                    // Same reset to an unused white kit as for player kits, but on a RefKitEntry.
                    RefKitEntry obj = ((RefKitEntry)(sender as System.Windows.Controls.ComboBox).DataContext);
                    System.Windows.Media.Color white = new System.Windows.Media.Color();
                    white.A = 0xff;
                    white.R = 0xff;
                    white.G = 0xff;
                    white.B = 0xff;
                    obj.Color1 = white;
                    obj.Color2 = white;
                    obj.IconType = 0;
                    obj.KitType = 0xff;
                    obj.KitTypeName = "Unused";
                    obj.KitTypeOrder = "99";
                }
                CurrentSaveManager.FileEntries["REFCOLOR"].NeedsSaving = true;
            }
        }

        private void cbKitIcon_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Any change of a player kit icon marks UniColor as changed.
                CurrentSaveManager.FileEntries["UNICOLOR"].NeedsSaving = true;
            }
        }

        private void cbRefKitIcon_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Any change of a referee kit icon marks RefereeColor as changed.
                CurrentSaveManager.FileEntries["REFCOLOR"].NeedsSaving = true;
            }
        }

        private void cpColor1_SelectedColorChanged(System.Object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            System.Windows.Media.Color? oldColor = e.OldValue;
            System.Windows.Media.Color? newColor = e.NewValue;

            // Counts as a change when exactly one side is null, or when both have values that
            // differ. Null to null and red to red are ignored, while null to red counts. The same
            // test is repeated in every colour handler below.
            if (oldColor.HasValue != newColor.HasValue || (oldColor.HasValue && (oldColor.GetValueOrDefault() != newColor.GetValueOrDefault())))
            {
                // Player kit colour 1 belongs to UniColor.
                CurrentSaveManager.FileEntries["UNICOLOR"].NeedsSaving = true;
            }
        }

        private void cpRefColor1_SelectedColorChanged(System.Object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            System.Windows.Media.Color? oldColor = e.OldValue;
            System.Windows.Media.Color? newColor = e.NewValue;

            if (oldColor.HasValue != newColor.HasValue || (oldColor.HasValue && (oldColor.GetValueOrDefault() != newColor.GetValueOrDefault())))
            {
                // Referee kit colours belong to RefereeColor.
                CurrentSaveManager.FileEntries["REFCOLOR"].NeedsSaving = true;
            }
        }

        private void cpTeamColor1_SelectedColorChanged(System.Object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            System.Windows.Media.Color? oldColor = e.OldValue;
            System.Windows.Media.Color? newColor = e.NewValue;

            if (oldColor.HasValue != newColor.HasValue || (oldColor.HasValue && (oldColor.GetValueOrDefault() != newColor.GetValueOrDefault())))
            {
                // All four team colour pickers mark TeamColor.
                CurrentSaveManager.FileEntries["TEAMCOLOR"].NeedsSaving = true;
            }
        }

        private void cpColor2_SelectedColorChanged(System.Object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            System.Windows.Media.Color? oldColor = e.OldValue;
            System.Windows.Media.Color? newColor = e.NewValue;

            if (oldColor.HasValue != newColor.HasValue || (oldColor.HasValue && (oldColor.GetValueOrDefault() != newColor.GetValueOrDefault())))
            {
                // Player kit colour 2 also belongs to UniColor.
                CurrentSaveManager.FileEntries["UNICOLOR"].NeedsSaving = true;
            }
        }

        private void cpRefColor2_SelectedColorChanged(System.Object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            System.Windows.Media.Color? oldColor = e.OldValue;
            System.Windows.Media.Color? newColor = e.NewValue;

            if (oldColor.HasValue != newColor.HasValue || (oldColor.HasValue && (oldColor.GetValueOrDefault() != newColor.GetValueOrDefault())))
            {
                CurrentSaveManager.FileEntries["REFCOLOR"].NeedsSaving = true;
            }
        }

        private void cpTeamColor2_SelectedColorChanged(System.Object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            System.Windows.Media.Color? oldColor = e.OldValue;
            System.Windows.Media.Color? newColor = e.NewValue;

            if (oldColor.HasValue != newColor.HasValue || (oldColor.HasValue && (oldColor.GetValueOrDefault() != newColor.GetValueOrDefault())))
            {
                // Team colour 2 follows the same rule as team colour 1.
                CurrentSaveManager.FileEntries["TEAMCOLOR"].NeedsSaving = true;
            }
        }

        private void cpTeamColor3_SelectedColorChanged(System.Object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            System.Windows.Media.Color? oldColor = e.OldValue;
            System.Windows.Media.Color? newColor = e.NewValue;

            if (oldColor.HasValue != newColor.HasValue || (oldColor.HasValue && (oldColor.GetValueOrDefault() != newColor.GetValueOrDefault())))
            {
                // Team colour 3 follows the same rule.
                CurrentSaveManager.FileEntries["TEAMCOLOR"].NeedsSaving = true;
            }

        }

        private void cpTeamColor4_SelectedColorChanged(System.Object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            System.Windows.Media.Color? oldColor = e.OldValue;
            System.Windows.Media.Color? newColor = e.NewValue;

            if (oldColor.HasValue != newColor.HasValue || (oldColor.HasValue && (oldColor.GetValueOrDefault() != newColor.GetValueOrDefault())))
            {
                // Team colour 4 follows the same rule.
                CurrentSaveManager.FileEntries["TEAMCOLOR"].NeedsSaving = true;
            }
        }

        private void btnLicenseTeams_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // Counts only entries actually converted. The status line is cleared first so stale
            // text from an earlier action is not left behind.
            var numTeamsLicensed = 0;
            lblStatus.Content = "";

            foreach (System.Collections.Generic.KeyValuePair<int, UniColorEntry> entry in this.lvUnlicensedTeams.SelectedItems)
            {
                // RealId is the licensed ID the entry will be stored under, and TeamId is the
                // unlicensed key it has now.
                int newTeamId = entry.Value.RealId;
                int oldTeamId = entry.Value.TeamId;
                string team_name = entry.Value.TeamName;
                // By default the short ID equals the new ID and the entry is treated as regular.
                int unicolorTeamIDshort = newTeamId;
                string comp = "(REGULAR)";
                // The masks are checked from maskSudamNew down to maskLibertadores, and the ID is
                // classed by the first one it exceeds. That mask is subtracted to give the short
                // ID stored in the entry.
                if (newTeamId > maskSudamNew)
                {
                    unicolorTeamIDshort = newTeamId - maskSudamNew;
                    comp = "(SUDAMERICANA 2016)";
                }
                else
                {
                    if (newTeamId > maskSudamOld)
                    {
                        unicolorTeamIDshort = newTeamId - maskSudamOld;
                        comp = "(SUDAMERICANA 2015)";
                    }
                    else
                    {
                        if (newTeamId > maskACL)
                        {
                            unicolorTeamIDshort = newTeamId - maskACL;
                            comp = "(ACL)";
                        }
                        else
                        {
                            if (newTeamId > maskLibertadores)
                            {
                                unicolorTeamIDshort = newTeamId - maskLibertadores;
                                comp = "(LIBERTADORES)";
                            }
                        }
                    }
                }

                // Converts only when no entry already uses the licensed ID. Otherwise the warning
                // below is shown and nothing changes.
                if (!StaticStructures.UnicolorEntries.ContainsKey(newTeamId))
                {
                    // The new entry copies kit count and name from the old entry under its old
                    // key.
                    UniColorEntry uniColorEntry = new UniColorEntry(newTeamId, unicolorTeamIDshort, StaticStructures.UnicolorEntries[oldTeamId].KitCount,
                        StaticStructures.UnicolorEntries[oldTeamId].TeamName, new System.Collections.Generic.List<KitEntry>(10));

                    // Assigning the list shares the old entry's kit list object with the new entry
                    // instead of building a new one.
                    uniColorEntry.KitEntries = StaticStructures.UnicolorEntries[oldTeamId].KitEntries;

                    numTeamsLicensed++;
                    // The entry is re-keyed by removing the old key and adding the new one, which
                    // moves it from the unlicensed range to the licensed range.
                    StaticStructures.UnicolorEntries.Remove(oldTeamId);
                    StaticStructures.UnicolorEntries.Add(newTeamId, uniColorEntry);
                    CurrentSaveManager.FileEntries["UNICOLOR"].NeedsSaving = true;

                    if (this.chkLicenseInTeamBinToo.IsChecked == true)
                    {
                        // The Team.bin ID is queued only once, even when several selected entries map
                        // to it. An ACL team has its own record in Team.bin, under its ACL ID.
                        int teamBinId = comp == "(ACL)" ? newTeamId : unicolorTeamIDshort;
                        if (!this.TeamsToLicense.Any(id => id == teamBinId))
                        {
                            this.TeamsToLicense.Add(teamBinId);
                            // Only regular and ACL conversions mark Team.bin as changed. Other
                            // competition classes are still added to TeamsToLicense but set no
                            // flag here.
                            switch (comp)
                            {
                                case "(REGULAR)":
                                    {
                                        CurrentSaveManager.FileEntries["TEAM"].NeedsSaving = true;
                                        break;
                                    }

                                case "(ACL)":
                                    {
                                        CurrentSaveManager.FileEntries["TEAM"].NeedsSaving = true;
                                        break;
                                    }
                            }
                        }
                    }

                    // The status text is rewritten on every converted entry. With several
                    // selected, the last write shows the total converted.
                    if (this.lvUnlicensedTeams.SelectedItems.Count == 1)
                    {
                        lblStatus.Content = String.Format("Unlicensed entry for the team with ID {0} ({1}) converted to licensed entry.", oldTeamId, team_name);
                    }
                    else
                    {
                        lblStatus.Content = String.Format("{0} unlicensed entries converted to licensed entries.", numTeamsLicensed);
                    }
                }
                else
                {
                    // The existing licensed entry is left in place and this unlicensed one stays
                    // for the user to delete.
                    System.Windows.MessageBox.Show(string.Format("Unlicensed team {0} (ID {1}) already exists as licensed team. You should rather delete this unlicensed entry.", entry.Value.TeamName, oldTeamId),
                        "WARNING", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                }
            }

            // Both lists are rebuilt from the dictionary: licensed keys are below
            // maskUnlicensedRegular and unlicensed keys above it. A key equal to the mask appears
            // in neither.
            this.lvLicensedTeams.ItemsSource = from item in StaticStructures.UnicolorEntries where item.Key < this.maskUnlicensedRegular select item;
            this.lvUnlicensedTeams.ItemsSource = from item in StaticStructures.UnicolorEntries where item.Key > this.maskUnlicensedRegular select item;
            // The selection is cleared and the unlicensed actions are disabled until the user
            // picks again.
            this.lvUnlicensedTeams.SelectedIndex = -1;

            this.btnDeleteUniColorEntry.IsEnabled = false;
            this.btnLicenseTeams.IsEnabled = false;
            this.chkLicenseInTeamBinToo.IsEnabled = false;
        }

        private void btnDeleteUniColorEntry_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            var numTeamsSelected = lvUnlicensedTeams.SelectedItems.Count;
            if (numTeamsSelected > 0)
            {
                // A single entry is deleted without confirmation. Several entries need a Yes in
                // the dialog first.
                if (numTeamsSelected == 1)
                {
                    System.Collections.Generic.KeyValuePair<int, UniColorEntry> entry = (System.Collections.Generic.KeyValuePair<int, UniColorEntry>)this.lvUnlicensedTeams.SelectedItem;
                    int id = entry.Value.TeamId;
                    string name = entry.Value.TeamName;
                    // The key is checked before removal, so an entry already gone is skipped
                    // quietly.
                    if (StaticStructures.UnicolorEntries.ContainsKey(id))
                    {
                        StaticStructures.UnicolorEntries.Remove(id);
                        CurrentSaveManager.FileEntries["UNICOLOR"].NeedsSaving = true;

                        lblStatus.Content = String.Format("Unlicensed entry for the team with ID {0} ({1}) deleted.", id.ToString(), name);
                    }
                }
                else
                {
                    // The warning defaults to the first button. Answering No leaves every entry in
                    // place but still refreshes the list below.
                    var result = System.Windows.MessageBox.Show(String.Format("You are about to delete {0} items. Do you wish to proceed?", numTeamsSelected),
                        "WARNING", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation);
                    if (result == System.Windows.MessageBoxResult.Yes)
                    {
                        foreach (System.Collections.Generic.KeyValuePair<int, UniColorEntry> entry in this.lvUnlicensedTeams.SelectedItems)
                        {
                            int id = entry.Value.TeamId;
                            if (StaticStructures.UnicolorEntries.ContainsKey(id))
                            {
                                StaticStructures.UnicolorEntries.Remove(id);
                                CurrentSaveManager.FileEntries["UNICOLOR"].NeedsSaving = true;
                            }
                        }

                        // Reports the number selected, which can differ from the number actually
                        // removed when some keys were already missing.
                        lblStatus.Content = String.Format("Deleted {0} unlicensed entries.", numTeamsSelected);
                    }
                }

                // Only the unlicensed list is rebuilt, because deletion affects only keys above
                // maskUnlicensedRegular.
                this.lvUnlicensedTeams.ItemsSource = from item in StaticStructures.UnicolorEntries where item.Key > this.maskUnlicensedRegular select item;
                this.lvUnlicensedTeams.SelectedIndex = -1;

                this.btnDeleteUniColorEntry.IsEnabled = false;
                this.btnLicenseTeams.IsEnabled = false;
                this.chkLicenseInTeamBinToo.IsEnabled = false;
            }
        }

        private void lvUnlicensedTeams_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Selecting enables the unlicensed actions. They are disabled again after
                // licensing or deleting, or by OnTabSelected when nothing is selected.
                this.btnDeleteUniColorEntry.IsEnabled = true;
                this.btnLicenseTeams.IsEnabled = true;
                this.chkLicenseInTeamBinToo.IsEnabled = true;
            }
        }

        private void OnTabSelected(object sender, System.Windows.RoutedEventArgs e)
        {
            var ti = sender as System.Windows.Controls.TabItem;
            if (ti != null)
            {
                // Only the unlicensed tab is handled. Opening it syncs the action buttons with
                // whether anything is selected there.
                switch (ti.Name)
                {
                    case "tabItemUnlicensed":
                        {
                            if (this.lvUnlicensedTeams.SelectedItems.Count > 0)
                            {
                                this.btnDeleteUniColorEntry.IsEnabled = true;
                                this.btnLicenseTeams.IsEnabled = true;
                                this.chkLicenseInTeamBinToo.IsEnabled = true;
                            }
                            else
                            {
                                this.btnDeleteUniColorEntry.IsEnabled = false;
                                this.btnLicenseTeams.IsEnabled = false;
                                this.chkLicenseInTeamBinToo.IsEnabled = false;
                            }

                            break;
                        }
                }
            }
        }

        private void cbKitType_TargetUpdated(System.Object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // A binding update pushed into the player kit type box marks UniColor as changed.
            CurrentSaveManager.FileEntries["UNICOLOR"].NeedsSaving = true;
        }

        private void cbRefKitType_TargetUpdated(System.Object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // A binding update pushed into the referee kit type box marks RefereeColor as changed.
            CurrentSaveManager.FileEntries["REFCOLOR"].NeedsSaving = true;
        }

        private void Window_Closing(System.Object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Starts at Yes so the window closes without a prompt when no file is marked as
            // changed.
            System.Windows.MessageBoxResult result = System.Windows.MessageBoxResult.Yes;
            if (CurrentSaveManager.FileEntries.Any(x => x.Value.NeedsSaving))
            {
                result = System.Windows.MessageBox.Show("You haven't saved your changes. Do you really want to exit?", "WARNING", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation);
            }

            if (result == System.Windows.MessageBoxResult.No)
            {
                // Answering No cancels the close, which also stops miExit_Click from exiting.
                e.Cancel = true;
            }
        }

        private void miInstructions_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // A fixed help text lists the input files the program needs and answers four common
            // questions in one information dialog.
            System.Windows.MessageBox.Show("1) What files are necessary for this program?\r\nThe latest versions of EDIT00000000 and the following PES database files, but only those with size >0, e.g.:\r\n" +
"        - Team.bin\r\n" +
"        - UniColor.bin\r\n" +
"        - UniformParameter.bin\r\n" +
"        - CompetitionEntry.bin\r\n" +
"        - RefereeColor.bin\r\n" +
"        - TeamColor.bin\r\n" +
"        - Competition.bin\r\n" +
"        - CompetitionRegulation.bin\r\n" +
"        - BadgeData.bin\r\n" +
"See also 'File > Settings' for more details.\r\n\r\n" +
"Extract those .bin files from:\r\n" +
"a) Data packs only, if you're editing clean game or\r\n" +
"b) Your current community-made patch and/or Data packs (whichever contains the most recent and actually used versions of these files) - either analyze the loading order of the .cpk files in DpFileList.bin carefully yourself or ask the patch makers where to find the most recent versions.\r\n\r\n" +
"2) Can this program read the necessary files directly from .cpk file(s)?\r\nNo. The files listed in 1) have to be extracted manually.\r\n" +
"                \r\n3) Can this program read both zlibbed and unzlibbed .bin files?\r\nYes.\r\n\r\n" +
"4) Can this program save zlibbed versions of files?\r\nYes, all files saved with this program are zlibbed. It no longer supports unzlibbed saving.", "Help/F.A.Q.", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }
    }
}
