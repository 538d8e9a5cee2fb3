using System.Collections.Generic;
using Wintellect.PowerCollections;

namespace Kit_Studio_2021
{
    /// <summary>
    /// The data of the opened files, shared by the main window and the kit config window.
    /// </summary>
    public static class StaticStructures
    {
        /// <summary>
        /// Team id → (type such as "(REGULAR)" or "(ACL)", {name, "NT" or "", league classification}).
        /// </summary>
        public static MultiDictionary<int, KeyValuePair<string, string[]>> Teams = new MultiDictionary<int, KeyValuePair<string, string[]>>();
        public static SortedDictionary<int, UniColorEntry> UnicolorEntries = new SortedDictionary<int, UniColorEntry>();
        public static SortedDictionary<int, RefColorEntry> RefcolorEntries = new SortedDictionary<int, RefColorEntry>();
        public static SortedDictionary<int, TeamColorEntry> TeamcolorEntries = new SortedDictionary<int, TeamColorEntry>();
        public static SortedDictionary<int, BadgeDataEntry> BadgeDataEntries = new SortedDictionary<int, BadgeDataEntry>();
        public static SortedDictionary<int, CompetitionEntryEntry> Competitionentry_LeagueEntries = new SortedDictionary<int, CompetitionEntryEntry>();
        /// <summary>
        /// League id → league name.
        /// </summary>
        public static SortedDictionary<int, string> Competitions = new SortedDictionary<int, string>();
        public static SortedDictionary<int, CompetitionEntry> Competitions_Full = new SortedDictionary<int, CompetitionEntry>();

        /// <summary>
        /// The sleeve badge positions of EDIT00000000; the key is the stored value.
        /// </summary>
        public static List<KeyValuePair<int, string>> BadgePositionsEDIT = new List<KeyValuePair<int, string>>
        {
            new KeyValuePair<int, string>(0, "Default"),
            new KeyValuePair<int, string>(1, "Position 1"),
            new KeyValuePair<int, string>(2, "Position 2"),
            new KeyValuePair<int, string>(3, "Position 3"),
        };

        /// <summary>
        /// Kit type → {name as in the kit type combo box, sort order in UniColor.bin, order of the
        /// kit's reference in EDIT00000000}.
        /// </summary>
        public static SortedDictionary<byte, string[]> kitTypeNamePairs = new SortedDictionary<byte, string[]>
        {
            { 0, new string[] { "00 - Def. Player 1st", "00", "00" } },
            { 1, new string[] { "01 - Def. Player 2nd", "01", "01" } },
            { 2, new string[] { "02 - Def. Player 3rd", "02", "02" } },
            { 3, new string[] { "03 - Def. Player 4th", "03", "03" } },
            { 4, new string[] { "04 - Def. Player 5th", "04", "04" } },
            { 5, new string[] { "05 - Def. Player 6th", "05", "05" } },
            { 6, new string[] { "06 - Def. Player 7th", "06", "06" } },
            { 7, new string[] { "07 - Def. Player 8th", "07", "07" } },
            { 8, new string[] { "08 - Def. Player 9th", "08", "08" } },
            { 16, new string[] { "10 - Def. Goalkeeper 1st", "16", "16" } },
            { 17, new string[] { "11 - Def. Goalkeeper 2nd", "17", "17" } },
            { 255, new string[] { "Unused", "99", "99" } },
        };

        public static SortedDictionary<byte, string[]> refkitTypeNamePairs = new SortedDictionary<byte, string[]>
        {
            { 0, new string[] { "00 - Referee 1st", "00", "00" } },
            { 1, new string[] { "01 - Referee 2nd", "01", "01" } },
            { 2, new string[] { "02 - Referee 3rd", "02", "02" } },
            { 3, new string[] { "03 - Referee 4th", "03", "03" } },
            { 4, new string[] { "04 - Referee 5th", "04", "04" } },
            { 5, new string[] { "05 - Referee 6th", "05", "05" } },
            { 6, new string[] { "06 - Referee 7th", "06", "06" } },
            { 7, new string[] { "07 - Referee 8th", "07", "07" } },
            { 8, new string[] { "08 - Referee 9th", "08", "08" } },
            { 9, new string[] { "09 - Referee 10th", "09", "09" } },
            { 32, new string[] { "20 - EURO Referee 1st", "32", "32" } },
            { 33, new string[] { "21 - EURO Referee 2nd", "33", "33" } },
            { 34, new string[] { "22 - EURO Referee 3rd", "34", "34" } },
            { 35, new string[] { "23 - EURO Referee 4th", "35", "35" } },
            { 36, new string[] { "24 - EURO Referee 5th", "36", "36" } },
            { 37, new string[] { "25 - EURO Referee 6th", "37", "37" } },
            { 38, new string[] { "26 - EURO Referee 7th", "38", "38" } },
            { 39, new string[] { "27 - EURO Referee 8th", "39", "39" } },
            { 40, new string[] { "28 - EURO Referee 9th", "40", "40" } },
            { 41, new string[] { "29 - EURO Referee 10th", "41", "41" } },
            { 255, new string[] { "Unused", "99", "99" } },
        };

        /// <summary>
        /// The tag of a kit config file name: bits 14 to 16 of the team id, "ACL" for the ACL range
        /// and "DEF" otherwise.
        /// </summary>
        public static string getKitConfigFileTypePrefix(int gameId, int teamId, byte kitType)
        {
            return ((teamId >> 14) & 7) == 4 ? "ACL" : "DEF";
        }

        public static string getKitConfigFileGkOrPlayer(byte kitType)
        {
            return kitType == 16 || kitType == 17 ? "GK" : "";
        }

        /// <summary>
        /// "1st" to "9th" for player kits 0 to 8, "1st" and "2nd" for goalkeeper kits 16 and 17.
        /// </summary>
        public static string getKitConfigFileNumber(byte kitType)
        {
            string[] ordinals = { "1st", "2nd", "3rd", "4th", "5th", "6th", "7th", "8th", "9th" };
            if (kitType <= 8)
                return ordinals[kitType];
            if (kitType == 16 || kitType == 17)
                return ordinals[kitType - 16];
            return "";
        }
    }
}
