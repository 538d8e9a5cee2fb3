using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Kit_Studio_2021
{
    public partial class KitConfigWindow : Window
    {
        // The eight sleeve badge positions of a preset: LeftShortX, LeftShortY, RightShortX,
        // RightShortY, LeftLongX, LeftLongY, RightLongX, RightLongY.
        private static readonly List<KeyValuePair<string, byte[]>> sleeveBadgePresetValues = new List<KeyValuePair<string, byte[]>>
        {
            new KeyValuePair<string, byte[]>("All 0", new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 }),
            new KeyValuePair<string, byte[]>("All X 16, Y 16", new byte[] { 16, 16, 16, 16, 16, 16, 16, 16 }),
            new KeyValuePair<string, byte[]>("All X 16, Y 8", new byte[] { 16, 8, 16, 8, 16, 8, 16, 8 }),
            new KeyValuePair<string, byte[]>("All X 16, Y 24", new byte[] { 16, 24, 16, 24, 16, 24, 16, 24 }),
        };

        // Arc angle of the name preview for NameShape 0 straight, 1 light, 2 medium, 3 extreme curve.
        private static readonly double[] nameShapeArcAngles = { 0, 30, 60, 90 };

        // Preview key → what it shows now (texture name, and the shape for the name font).
        private readonly Dictionary<string, string> shownPreviews = new Dictionary<string, string>();

        public void LoadKitConfig(byte[] data)
        {
            KCS.ReadBytes(data);
            ShowKitConfig();
        }

        public void ReadKitConfigFile(string path)
        {
            try
            {
                LoadKitConfig(File.ReadAllBytes(path));
            }
            catch (Exception ex) when (IsLoaded && (ex is ArgumentException || ex is IOException))
            {
                // A file picked in the shown window that is no kit config; other callers get the exception.
                MessageBox.Show(this, String.Format("Could not import {0}.\n\n{1}", path, ex.Message), "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Applies a config.txt over the configuration in BinFilePath, else the loaded
        /// UniformParameter.bin entry of BinFileName, else the blank one, never over the state the
        /// window held before.
        /// </summary>
        private void ReadKitTxtConfigFile(string path)
        {
            KitConfigStruct kcs = new KitConfigStruct();
            try
            {
                byte[] loaded;
                kcs.ReadBytes(File.Exists(BinFilePath) ? File.ReadAllBytes(BinFilePath) : UniformParameter.Entries.TryGetValue(BinFileName, out loaded) ? loaded : Properties.Resources.dummy_realUni);
                kcs.ReadTxt(File.ReadAllText(path, Encoding.UTF8));
                // Fails on texture names longer than 15 bytes now rather than on Save.
                kcs.ToBytes();
            }
            catch (Exception ex) when (IsLoaded && (ex is FormatException || ex is ArgumentException || ex is IOException))
            {
                // Only the shown window reports here; the batch import lets its caller skip the kit.
                MessageBox.Show(this, String.Format("Could not import {0}.\n\n{1}", path, ex.Message), "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            KCS = kcs;
            ShowKitConfig();
        }

        private void WriteKitConfigFile()
        {
            // Losing focus makes the up-down boxes show their typed values as taken (limits applied).
            if (IsLoaded)
            {
                Keyboard.ClearFocus();
            }
            byte[] data = KCS.ToBytes();
            Directory.CreateDirectory(Path.GetDirectoryName(BinFilePath));
            File.WriteAllBytes(BinFilePath, data);
        }

        /// <summary>
        /// Writes the config.txt of the kit config file at binFilePath, with the kit's UniColor
        /// colours, into toDir or (toDir empty) into the team's kit folder in the GDB. With batch,
        /// problems give false without a message.
        /// </summary>
        public static bool ExportKitConfigToTxt(String binFilePath, bool batch, SortedDictionary<int, UniColorEntry> uniColorEntries, bool exportFtex, String toDir)
        {
            try
            {
                if (!File.Exists(binFilePath))
                {
                    return ExportProblem(batch, String.Format("Kit config file {0} does not exist. Save the configuration first.", binFilePath));
                }

                // <path id>_<TAG>_<kind><ordinal>_realUni.bin: find the tag's team id and the kit type
                // whose file name is this one.
                String fileName = Path.GetFileName(binFilePath);
                String[] parts = fileName.Split('_');
                int pathId;
                if (parts.Length != 4 || !Int32.TryParse(parts[0], out pathId))
                {
                    return ExportProblem(batch, String.Format("{0} is not a kit config file name.", fileName));
                }
                int teamId = parts[1].Equals("ACL", StringComparison.OrdinalIgnoreCase) ? pathId + 65536 : pathId;
                byte[] kitTypes = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 16, 17 };
                int kitTypeIndex = Array.FindIndex(kitTypes, kt => fileName.Equals(pathId + "_" + StaticStructures.getKitConfigFileTypePrefix(pathId, teamId, kt) + "_"
                    + StaticStructures.getKitConfigFileGkOrPlayer(kt) + StaticStructures.getKitConfigFileNumber(kt) + "_realUni.bin", StringComparison.OrdinalIgnoreCase));
                if (kitTypeIndex < 0)
                {
                    return ExportProblem(batch, String.Format("{0} is not a kit config file name.", fileName));
                }
                byte kitType = kitTypes[kitTypeIndex];

                UniColorEntry team;
                if (!uniColorEntries.TryGetValue(teamId, out team))
                {
                    return ExportProblem(batch, String.Format("Team {0} has no UniColor entry.", teamId));
                }
                KitEntry kit = team.KitEntries.FirstOrDefault(k => k.KitType == kitType);
                if (kit == null)
                {
                    return ExportProblem(batch, String.Format("Team {0} has no UniColor kit for {1}.", teamId, fileName));
                }

                KitConfigStruct kcs = new KitConfigStruct();
                kcs.ReadBytes(File.ReadAllBytes(binFilePath));
                kcs.UniColor_Color1 = System.Drawing.Color.FromArgb(kit.Color1.R, kit.Color1.G, kit.Color1.B);
                kcs.UniColor_Color2 = System.Drawing.Color.FromArgb(kit.Color2.R, kit.Color2.G, kit.Color2.B);

                String kitDir;
                if (!String.IsNullOrEmpty(toDir))
                {
                    kitDir = toDir;
                }
                else
                {
                    kitDir = GetGdbKitFolder(team, teamId, pathId, kitType);
                }
                Directory.CreateDirectory(kitDir);

                if (exportFtex)
                {
                    String texturesDir = Path.Combine(Properties.Settings.Default.globalRoot, PathRoots.kit_textures_root);
                    foreach (String name in new String[] { kcs.KitFile, kcs.BackNumbersFile, kcs.ChestNumbersFile, kcs.LegNumbersFile, kcs.NameFontFile })
                    {
                        String texture = Path.Combine(texturesDir, name + ".ftex");
                        if (name.Length > 0 && File.Exists(texture))
                        {
                            File.Copy(texture, Path.Combine(kitDir, name + ".ftex"), true);
                        }
                    }
                }

                File.WriteAllText(Path.Combine(kitDir, "config.txt"), kcs.ToTxt(), new UTF8Encoding(false));
                return true;
            }
            catch (Exception ex)
            {
                return ExportProblem(batch, String.Format("Could not export {0}.\n\n{1}", binFilePath, ex.Message));
            }
        }

        private static bool ExportProblem(bool batch, String message)
        {
            if (!batch)
            {
                MessageBox.Show(message, "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return false;
        }

        /// <summary>
        /// The kit's folder in the GDB (created): the team's folder from map.txt, or a new
        /// "league\team" folder added to map.txt; the kit folder is listed in order.ini or gk_order.ini.
        /// </summary>
        private static String GetGdbKitFolder(UniColorEntry team, int teamId, int pathId, byte kitType)
        {
            String gdbRoot = Path.GetFullPath(Properties.Settings.Default.gdbRoot);
            String mapFile = Path.Combine(gdbRoot, "map.txt");
            if (!File.Exists(mapFile))
            {
                Directory.CreateDirectory(gdbRoot);
                File.WriteAllText(mapFile, "");
            }

            String teamFolder = ReadMapFile().Where(entry => entry.Key == teamId).Select(entry => entry.Value).FirstOrDefault();
            if (teamFolder == null)
            {
                // League entries are keyed by the team id without the ACL bit.
                CompetitionEntryEntry league;
                String leagueName = "Other";
                if (StaticStructures.Competitionentry_LeagueEntries.TryGetValue(pathId, out league) || StaticStructures.Competitionentry_LeagueEntries.TryGetValue(teamId, out league))
                {
                    leagueName = CustomLeagueName(league.CompName);
                }
                teamFolder = SafeFolderName(leagueName) + "\\" + SafeFolderName(team.TeamName ?? teamId.ToString());
                AppendLine(mapFile, String.Format("{0},\"{1}\"", teamId, teamFolder));
            }

            String teamDir = Path.Combine(gdbRoot, teamFolder);
            // The inverse of GetRealUniBinFileDataFromGDBName: p1 … p9 for 0 … 8, g1, g2 for 16, 17.
            bool goalkeeper = kitType >= 16;
            String kitFolder = goalkeeper ? "g" + (kitType - 15) : "p" + (kitType + 1);
            String kitDir = Path.Combine(teamDir, kitFolder);
            Directory.CreateDirectory(kitDir);

            String orderFile = Path.Combine(teamDir, goalkeeper ? "gk_order.ini" : "order.ini");
            if (!File.Exists(orderFile) || !File.ReadAllLines(orderFile, Encoding.UTF8).Any(line => line.Trim().Equals(kitFolder, StringComparison.OrdinalIgnoreCase)))
            {
                AppendLine(orderFile, kitFolder);
            }
            return kitDir;
        }

        // The GDB settings' custom names stand in for the leagues named PEU, PLA and PAS.
        private static String CustomLeagueName(String name)
        {
            String custom = null;
            if (name == "PEU")
            {
                custom = Properties.Settings.Default.peuCustomName;
            }
            else if (name == "PLA")
            {
                custom = Properties.Settings.Default.plaCustomName;
            }
            else if (name == "PAS")
            {
                custom = Properties.Settings.Default.pasCustomName;
            }
            return String.IsNullOrEmpty(custom) ? name : custom;
        }

        // Also replaces ',' and '#', which ReadMapFile reads as the separator and a comment.
        private static String SafeFolderName(String name)
        {
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new char[] { ',', '#' }).ToArray();
            String safe = new String(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
            return safe.Length > 0 ? safe : "_";
        }

        private static void AppendLine(String path, String line)
        {
            String text = File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : "";
            String prefix = (text.Length > 0 && !text.EndsWith("\n")) ? "\r\n" : "";
            File.AppendAllText(path, prefix + line + "\r\n", new UTF8Encoding(false));
        }

        private void PopulateSleeveBadgePresets(ComboBox box)
        {
            box.DisplayMemberPath = "Key";
            box.ItemsSource = sleeveBadgePresetValues;
        }

        private void sleeveBadgePresets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sleeveBadgePresets.SelectedItem == null)
            {
                return;
            }
            byte[] p = ((KeyValuePair<string, byte[]>)sleeveBadgePresets.SelectedItem).Value;
            // The boxes write the values into KCS through their bindings.
            iudLeftShortX.Value = p[0];
            iudLeftShortY.Value = p[1];
            iudRightShortX.Value = p[2];
            iudRightShortY.Value = p[3];
            iudLeftLongX.Value = p[4];
            iudLeftLongY.Value = p[5];
            iudRightLongX.Value = p[6];
            iudRightLongY.Value = p[7];
            changesMade = true;
            // Cleared so that the same preset can be chosen again.
            sleeveBadgePresets.SelectedIndex = -1;
        }

        /// <summary>
        /// Shows KCS in the view. The bindings' writes during this (limits coercing values) are
        /// not the user's edits.
        /// </summary>
        private void ShowKitConfig()
        {
            initialPopulation = true;
            iudCollar.Maximum = Properties.Settings.Default.maxCollar;
            iudWinterCollar.Maximum = Properties.Settings.Default.maxWinterCollar;
            iudShortsModel.Maximum = Properties.Settings.Default.maxShortsModel;
            DataContext = null;
            DataContext = KCS;
            initialPopulation = false;
            RefreshPreviews();
        }

        private void View_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (initialPopulation)
            {
                return;
            }
            changesMade = true;
            if (e.TargetObject == cbNameShape)
            {
                RefreshPreviews();
            }
        }

        private void TextureName_LostFocus(object sender, RoutedEventArgs e)
        {
            RefreshPreviews();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            expandedWidth = ActualWidth;
            collapsedWidth = ActualWidth - previewPanel.ActualWidth;
            // From here the width is set by the preview toggle; the height still follows the content.
            SizeToContent = SizeToContent.Height;
            RefreshPreviews();
        }

        private void tbPreviews_Click(object sender, RoutedEventArgs e)
        {
            bool expand = tbPreviews.IsChecked == true;
            previewPanel.Visibility = expand ? Visibility.Visible : Visibility.Collapsed;
            Width = expand ? expandedWidth : collapsedWidth;
            RefreshPreviews();
        }

        /// <summary>
        /// Loads the previews whose texture (or name shape) changed. Only in the shown window with
        /// the panel expanded: the batch import's hidden window never converts textures.
        /// </summary>
        private void RefreshPreviews()
        {
            if (!IsLoaded || previewPanel.Visibility != Visibility.Visible)
            {
                return;
            }
            ShowPreview("kit", KCS.KitFile, "", imgKit, f => f.DrawImage(true));
            ShowPreview("back", KCS.BackNumbersFile, "", imgBackNumbers, f => f.DeactivateAlpha().DrawImage(true));
            ShowPreview("chest", KCS.ChestNumbersFile, "", imgChestNumbers, f => f.DeactivateAlpha().DrawImage(true));
            ShowPreview("leg", KCS.LegNumbersFile, "", imgLegNumbers, f => f.DeactivateAlpha().DrawImage(true));
            double arcAngle = nameShapeArcAngles[KCS.NameShape & 3];
            ShowPreview("name", KCS.NameFontFile, KCS.NameShape.ToString(), imgNameFont, f => f.BendImage(arcAngle).DrawImage(true));
        }

        private void ShowPreview(string key, string name, string variant, Image image, Action<FtexFile> draw)
        {
            string state = name + "|" + variant;
            string shown;
            if (shownPreviews.TryGetValue(key, out shown) && shown == state)
            {
                return;
            }
            shownPreviews[key] = state;
            image.Source = null;

            if (String.IsNullOrEmpty(name))
            {
                return;
            }
            try
            {
                if (!File.Exists(Path.Combine(Properties.Settings.Default.globalRoot, PathRoots.kit_textures_root, name + ".ftex")))
                {
                    return;
                }
                ftexManager.AddFtexFile(key, name, image, PathRoots.kit_textures_root);
                draw(ftexManager[key]);
            }
            catch (Exception)
            {
                // A texture that cannot be converted or drawn is left without a preview.
                image.Source = null;
            }
        }
    }

    /// <summary>
    /// System.Drawing.Color (KitConfigStruct) ⇄ System.Windows.Media.Color? (ColorPicker).
    /// </summary>
    public class DrawingColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            System.Drawing.Color c = (System.Drawing.Color)value;
            return System.Windows.Media.Color.FromRgb(c.R, c.G, c.B);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Binding.DoNothing;
            }
            System.Windows.Media.Color c = (System.Windows.Media.Color)value;
            return System.Drawing.Color.FromArgb(c.R, c.G, c.B);
        }
    }
}
