/*
 * Sets up the application's main WPF window: its field state, a title built from the assembly's
 * metadata, and the item lists for its combo boxes. The constructor builds three lists and
 * registers them as window resources under the keys "ktcbp", "rktcbp" and "itcbp", so markup can
 * find them by those keys. The Open command is enabled only once the globalRoot setting is not an
 * empty string, and its handler hands straight off to Open(). The fields hold work that is queued
 * up between loading and saving: team and uniform-colour entries, team and competition lists for
 * licensing changes, and edit-mode kits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Reflection;

using Microsoft.Win32;

using ICSharpCode.SharpZipLib.Zip;


namespace Kit_Studio_2021
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Both flags start false for each new window.
        /// </summary>
        bool isSaved = false;
        bool changesMade = false;

        //PesX's .DLL files requires 'cdecl' call convention.
        [DllImport("dll\\libpesXdecrypter.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void decrypt_ex(string pathIn, string pathOut);
        /// <summary>
        /// Same cdecl entry convention as decrypt_ex. It takes an input path and an output path and
        /// returns nothing, so a failure shows up only in the output file.
        /// </summary>
        [DllImport("dll\\libpesXdecrypter.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void encrypt_ex(string pathIn, string pathOut);

        /// <summary>
        /// SortedDictionary keeps entries in ascending ID order, so enumerating these gives teams
        /// and colours sorted by ID no matter what order they were added in.
        /// </summary>
        SortedDictionary<int, UniColorEntry> CsvUnicolorEntries = new SortedDictionary<int, UniColorEntry>();
        SortedDictionary<int, TeamEntry> TeamEntries = new SortedDictionary<int, TeamEntry>();
        List<int> TeamsToLicense = new List<int>();
        List<int> TeamsToUnlicense = new List<int>();
        List<int> TeamsToSyncKitRefs = new List<int>();
        List<KitRef> EditModeKitsToDelete = new List<KitRef>();
        List<EditModeKit> AllEditModeKits = new List<EditModeKit>();

        /// <summary>
        /// Keyed by int, so each key appears at most once in each of these collections; Add with an
        /// existing key throws, unlike the List fields above.
        /// </summary>
        private Dictionary<int, CompetitionEntry> CompetitionsToLicense = new Dictionary<int, CompetitionEntry>();
        private Dictionary<int, CompetitionEntry> CompetitionsToUnlicense = new Dictionary<int, CompetitionEntry>();

        int maskLibertadores = 16384;
        int maskACL = 65536;
        int maskSudamOld = 81920;
        int maskSudamNew = 98304;

        int maskUnlicensedRegular = 262144;

        int maskUnLicensedACL = 327680;

        bool firstOpening = true;
        string initialSavePath = "";
        string teamBinPath = "";
        /// <summary>
        /// Semicolon-separated header with ten columns, in this order: ID, name, kit type, icon,
        /// then the R, G and B values for two colours. Every field is a constant string, so the
        /// result is a fixed literal.
        /// </summary>
        string csvHeader = $"{"TeamID"};{"TeamName"};{"KitType (Hex)"};{"KitIcon"};{"Color1_R (Hex)"};{"Color1_G (Hex)"};{"Color1_B (Hex)"};{"Color2_R (Hex)"};{"Color2_G (Hex)"};{"Color2_B (Hex)"}";
        /// <summary>
        /// A bare file name with no directory.
        /// </summary>
        string csvLogFileName = "csvimporterrors_log.txt";
        EditFileVersions editFileVersions = new EditFileVersions("000", "00000");

        public MainWindow()
        {
            InitializeComponent();

            // Only Major, Minor and Build go into the title below; Revision is dropped.
            Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;
            var attribute = Assembly.GetExecutingAssembly()
                                            .GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false)
                                            .OfType<AssemblyDescriptionAttribute>()
                                            .FirstOrDefault();
            // Without an AssemblyDescriptionAttribute the title starts empty. For version 1.2.3,
            // that gives a title of " - v1.2.3".
            this.Title = attribute?.Description ?? "";
            this.Title = this.Title + $" - v{appVersion.Major}.{appVersion.Minor}.{appVersion.Build}";

            // Each label's two-digit prefix is the stored value written in hex. For example, 16
            // shows as "10" and 17 as "11", which matches the "KitType (Hex)" CSV column. Value
            // 255 stands for an unused slot.
            List<KitTypeComboBoxPairs> kitTypeComboBoxPairs = new List<KitTypeComboBoxPairs>
            {
                new KitTypeComboBoxPairs(255, "Unused"),
                new KitTypeComboBoxPairs(0, "00 - Def. Player 1st"),
                new KitTypeComboBoxPairs(1, "01 - Def. Player 2nd"),
                new KitTypeComboBoxPairs(2, "02 - Def. Player 3rd"),
                new KitTypeComboBoxPairs(3, "03 - Def. Player 4th"),
                new KitTypeComboBoxPairs(4, "04 - Def. Player 5th"),
                new KitTypeComboBoxPairs(5, "05 - Def. Player 6th"),
                new KitTypeComboBoxPairs(6, "06 - Def. Player 7th"),
                new KitTypeComboBoxPairs(7, "07 - Def. Player 8th"),
                new KitTypeComboBoxPairs(8, "08 - Def. Player 9th"),
                new KitTypeComboBoxPairs(16, "10 - Def. Goalkeeper 1st"),
                new KitTypeComboBoxPairs(17, "11 - Def. Goalkeeper 2nd")
            };

            // Same rule as the player list: 32 through 41 are labelled "20" through "29" in hex.
            // Here 9 is also valid, which the player list lacks.
            List<KitTypeComboBoxPairs> refereeKitTypeComboBoxPairs = new List<KitTypeComboBoxPairs>
            {
                new KitTypeComboBoxPairs(255, "Unused"),
                new KitTypeComboBoxPairs(0, "00 - Referee 1st"),
                new KitTypeComboBoxPairs(1, "01 - Referee 2nd"),
                new KitTypeComboBoxPairs(2, "02 - Referee 3rd"),
                new KitTypeComboBoxPairs(3, "03 - Referee 4th"),
                new KitTypeComboBoxPairs(4, "04 - Referee 5th"),
                new KitTypeComboBoxPairs(5, "05 - Referee 6th"),
                new KitTypeComboBoxPairs(6, "06 - Referee 7th"),
                new KitTypeComboBoxPairs(7, "07 - Referee 8th"),
                new KitTypeComboBoxPairs(8, "08 - Referee 9th"),
                new KitTypeComboBoxPairs(9, "09 - Referee 10th"),
                new KitTypeComboBoxPairs(32, "20 - EURO Referee 1st"),
                new KitTypeComboBoxPairs(33, "21 - EURO Referee 2nd"),
                new KitTypeComboBoxPairs(34, "22 - EURO Referee 3rd"),
                new KitTypeComboBoxPairs(35, "23 - EURO Referee 4th"),
                new KitTypeComboBoxPairs(36, "24 - EURO Referee 5th"),
                new KitTypeComboBoxPairs(37, "25 - EURO Referee 6th"),
                new KitTypeComboBoxPairs(38, "26 - EURO Referee 7th"),
                new KitTypeComboBoxPairs(39, "27 - EURO Referee 8th"),
                new KitTypeComboBoxPairs(40, "28 - EURO Referee 9th"),
                new KitTypeComboBoxPairs(41, "29 - EURO Referee 10th"),
            };

            // Resources.Add throws if the key already exists, so each key may be registered only
            // once per window.
            this.Resources.Add("ktcbp", kitTypeComboBoxPairs);
            this.Resources.Add("rktcbp", refereeKitTypeComboBoxPairs);

            // There are 24 entries, 0 through 23, and each one's value matches its label.
            List<IconTypeComboBoxPairs> iconTypeComboBoxPairs = new List<IconTypeComboBoxPairs>
            {
                new IconTypeComboBoxPairs( 0,  0),
                new IconTypeComboBoxPairs( 1,  1),
                new IconTypeComboBoxPairs( 2,  2),
                new IconTypeComboBoxPairs( 3,  3),
                new IconTypeComboBoxPairs( 4,  4),
                new IconTypeComboBoxPairs( 5,  5),
                new IconTypeComboBoxPairs( 6,  6),
                new IconTypeComboBoxPairs( 7,  7),
                new IconTypeComboBoxPairs( 8,  8),
                new IconTypeComboBoxPairs( 9,  9),
                new IconTypeComboBoxPairs(10, 10),
                new IconTypeComboBoxPairs(11, 11),
                new IconTypeComboBoxPairs(12, 12),
                new IconTypeComboBoxPairs(13, 13),
                new IconTypeComboBoxPairs(14, 14),
                new IconTypeComboBoxPairs(15, 15),
                new IconTypeComboBoxPairs(16, 16),
                new IconTypeComboBoxPairs(17, 17),
                new IconTypeComboBoxPairs(18, 18),
                new IconTypeComboBoxPairs(19, 19),
                new IconTypeComboBoxPairs(20, 20),
                new IconTypeComboBoxPairs(21, 21),
                new IconTypeComboBoxPairs(22, 22),
                new IconTypeComboBoxPairs(23, 23),
            };
            // Registered under its own key, next to the two kit-type lists.
            this.Resources.Add("itcbp", iconTypeComboBoxPairs);
        }
        private void OpenCommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The menu or shortcut bound to Open ends up here. All the real work is done in
            // Open().
            Open();
        }

        private void OpenCommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // WPF checks this result to decide whether controls bound to Open are enabled. While
            // the root setting equals an empty string, Open cannot be invoked.
            e.CanExecute = Kit_Studio_2021.Properties.Settings.Default.globalRoot != "";
        }
    }
}
