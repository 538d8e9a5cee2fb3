/*
 * Plain data classes for the records of the opened game files; the window lists bind to them. Only
 * KitEntry reports changes: it derives its type name from a lookup table, and RefKitEntry reuses
 * it with the referee table through a virtual property. The remaining classes are
 * constructor-filled holders; none checks its values.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace Kit_Studio_2021
{
    /// <summary>
    /// One team record of UniColor.bin: the key id, the team id without the competition bits, and
    /// its ten kit slots.
    /// </summary>
    public class UniColorEntry
    {
        public int TeamId { get; set; }
        public int RealId { get; set; }
        /// <summary>
        /// KitCount is stored apart from KitEntries, and nothing in this class keeps it equal to
        /// KitEntries.Count.
        /// </summary>
        public byte KitCount { get; set; }
        public string TeamName { get; set; }
        public List<KitEntry> KitEntries { get; set; }

        public UniColorEntry(int teamId, int realId, byte kitCount, string teamName, List<KitEntry> kitEntries)
        {
            TeamId = teamId;
            RealId = realId;
            KitCount = kitCount;
            TeamName = teamName;
            KitEntries = kitEntries;
        }
    }

    /// <summary>
    /// One kit slot. The type name is the name of the type in kitTypeNamePairs, and setting the
    /// name sets the type; the view is told of every change.
    /// </summary>
    public class KitEntry : INotifyPropertyChanged
    {
        byte kitType;
        byte iconType;
        Color color1;
        Color color2;
        /// <summary>
        /// The constructor does not set kitTypeOrder, so it stays null until KitTypeOrder is
        /// assigned.
        /// </summary>
        string kitTypeOrder;

        public event PropertyChangedEventHandler PropertyChanged;

        public KitEntry(byte kitType, byte iconType, Color color1, Color color2)
        {
            this.kitType = kitType;
            this.iconType = iconType;
            this.color1 = color1;
            this.color2 = color2;
        }

        /// <summary>
        /// The table is read on every get, so a derived class can change which names a kit type
        /// maps to by overriding this property alone.
        /// </summary>
        protected virtual SortedDictionary<byte, string[]> TypeNamePairs { get { return StaticStructures.kitTypeNamePairs; } }

        /// <summary>
        /// KitTypeName is derived from the type, so a type change also notifies KitTypeName.
        /// Notifications fire even when the value is unchanged.
        /// </summary>
        public byte KitType { get { return kitType; } set { kitType = value; Changed("KitType"); Changed("KitTypeName"); } }
        /// <summary>
        /// The getter throws KeyNotFoundException for a type missing from the table. The setter
        /// goes through KitType, so both notifications fire; it throws InvalidOperationException
        /// when no name matches. Example: "11 - Def. Goalkeeper 2nd" sets KitType to 17.
        /// </summary>
        public string KitTypeName { get { return TypeNamePairs[kitType][0]; } set { KitType = TypeNamePairs.First(x => x.Value[0] == value).Key; } }
        public string KitTypeOrder { get { return kitTypeOrder; } set { kitTypeOrder = value; Changed("KitTypeOrder"); } }
        public byte IconType { get { return iconType; } set { iconType = value; Changed("IconType"); } }
        public Color Color1 { get { return color1; } set { color1 = value; Changed("Color1"); } }
        public Color Color2 { get { return color2; } set { color2 = value; Changed("Color2"); } }

        void Changed(string name)
        {
            // With no subscriber the event is null and the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// One referee set of RefereeColor.bin, in the same layout as a UniColor record.
    /// </summary>
    public class RefColorEntry
    {
        public int CompId { get; set; }
        public byte KitCount { get; set; }
        public string Comment { get; set; }
        public List<RefKitEntry> KitEntries { get; set; }

        public RefColorEntry(int compId, byte kitCount, string comment, List<RefKitEntry> kitEntries)
        {
            CompId = compId;
            KitCount = kitCount;
            Comment = comment;
            KitEntries = kitEntries;
        }
    }

    /// <summary>
    /// A referee kit slot, named after refkitTypeNamePairs.
    /// </summary>
    public class RefKitEntry : KitEntry
    {
        public RefKitEntry(byte kitType, byte iconType, Color color1, Color color2) : base(kitType, iconType, color1, color2)
        {
        }

        /// <summary>
        /// Type 32, for example, is named "20 - EURO Referee 1st" here. The player table has no key
        /// 32, so the base getter would throw for it.
        /// </summary>
        protected override SortedDictionary<byte, string[]> TypeNamePairs { get { return StaticStructures.refkitTypeNamePairs; } }
    }

    public class TeamColorEntry
    {
        public int TeamId { get; set; }
        public string TeamName { get; set; }
        /// <summary>
        /// NumColors is kept apart from the TeamColors list and is not checked against its count.
        /// </summary>
        public int NumColors { get; set; }
        public List<TeamColors> TeamColors { get; set; }

        public TeamColorEntry(int teamId, string teamName, int numColors, List<TeamColors> teamColors)
        {
            TeamId = teamId;
            TeamName = teamName;
            NumColors = numColors;
            TeamColors = teamColors;
        }
    }

    /// <summary>
    /// The four team colours, with the team's UniColor entry so the view can show its first kit.
    /// </summary>
    public class TeamColors
    {
        public Color Color1 { get; set; }
        public Color Color2 { get; set; }
        public Color Color3 { get; set; }
        public Color Color4 { get; set; }
        public UniColorEntry TeamUce { get; set; }

        /// <summary>
        /// Leaves every colour at default(Color), with all four channels at zero, and TeamUce at
        /// null.
        /// </summary>
        public TeamColors()
        {
        }

        public TeamColors(Color color1, Color color2, Color color3, Color color4, UniColorEntry teamUce)
        {
            Color1 = color1;
            Color2 = color2;
            Color3 = color3;
            Color4 = color4;
            TeamUce = teamUce;
        }
    }

    public class BadgeDataEntry
    {
        public int TeamId { get; set; }
        public string TeamName { get; set; }
        public string CompName { get; set; }
        /// <summary>
        /// The property has the same name as the BadgeEntry type and holds a list of it.
        /// </summary>
        public List<BadgeEntry> BadgeEntry { get; set; }

        public BadgeDataEntry(int teamId, string teamName, string compName, List<BadgeEntry> badgeEntry)
        {
            TeamId = teamId;
            TeamName = teamName;
            CompName = compName;
            BadgeEntry = badgeEntry;
        }
    }

    public class BadgeEntry
    {
        public int TeamId { get; set; }
        /// <summary>
        /// Badge ids are bytes, so each is limited to 0 to 255.
        /// </summary>
        public byte BadgeIDHome { get; set; }
        public byte BadgeIDAway { get; set; }
        public byte BadgeIDNTUnk { get; set; }

        public BadgeEntry()
        {
        }

        public BadgeEntry(int teamId, byte badgeIDHome, byte badgeIDAway, byte badgeIDNTUnk)
        {
            TeamId = teamId;
            BadgeIDHome = badgeIDHome;
            BadgeIDAway = badgeIDAway;
            BadgeIDNTUnk = badgeIDNTUnk;
        }
    }

    /// <summary>
    /// A competition of Competition.bin with what EDIT00000000 says of it.
    /// </summary>
    public class CompetitionEntry
    {
        public int CompId { get; set; }
        public string CompName { get; set; }
        public bool IsLicensed { get; set; }
        public string CompNameFromEdit { get; set; }
        public byte SleeveBadgeValueFromEdit { get; set; }
        public bool SleeveBadgeValueFromEdit_Edited { get; set; }
        public bool CompExistsInEDIT { get; set; }

        public CompetitionEntry(int compId, string compName, bool isLicensed, string compNameFromEdit, byte sleeveBadgeValueFromEdit, bool sleeveBadgeValueFromEdit_Edited, bool compExistsInEDIT)
        {
            CompId = compId;
            CompName = compName;
            IsLicensed = isLicensed;
            CompNameFromEdit = compNameFromEdit;
            SleeveBadgeValueFromEdit = sleeveBadgeValueFromEdit;
            SleeveBadgeValueFromEdit_Edited = sleeveBadgeValueFromEdit_Edited;
            CompExistsInEDIT = compExistsInEDIT;
        }
    }

    /// <summary>
    /// A team's league, from CompetitionEntry.bin.
    /// </summary>
    public class CompetitionEntryEntry
    {
        public int TeamId { get; set; }
        /// <summary>
        /// CompId is a byte here, while CompetitionEntry uses an int for its CompId.
        /// </summary>
        public byte CompId { get; set; }
        public string CompName { get; set; }

        public CompetitionEntryEntry(int teamId, byte compId, string compName)
        {
            TeamId = teamId;
            CompId = compId;
            CompName = compName;
        }
    }

    /// <summary>
    /// A team's ten kit references in EDIT00000000.
    /// </summary>
    public class TeamEntry
    {
        public int TeamId { get; set; }
        public List<KitRef> KitRefEntries { get; set; }

        public TeamEntry(int teamId, List<KitRef> kitRefEntries)
        {
            TeamId = teamId;
            KitRefEntries = kitRefEntries;
        }
    }

    public class KitRef
    {
        public uint KitRefID { get; set; }
        public string KitRefIDOrder { get; set; }

        public KitRef(uint kitRefID, string kitRefIDOrder)
        {
            KitRefID = kitRefID;
            KitRefIDOrder = kitRefIDOrder;
        }
    }

    /// <summary>
    /// One edit mode kit of EDIT00000000: its kit reference and the whole 132-byte entry.
    /// </summary>
    public class EditModeKit
    {
        public uint KitRefID { get; set; }
        /// <summary>
        /// The array passed in is kept as given, so later writes to it show through this property.
        /// </summary>
        public byte[] KitData { get; set; }

        public EditModeKit(uint kitRefID, byte[] kitData)
        {
            KitRefID = kitRefID;
            KitData = kitData;
        }
    }

    public class EditFileVersions
    {
        public string ExeVer { get; set; }
        public string DpVer { get; set; }

        public EditFileVersions(string exeVer, string dpVer)
        {
            ExeVer = exeVer;
            DpVer = dpVer;
        }
    }

    public class KitTypeComboBoxPairs
    {
        public byte _Key { get; set; }
        public string _Value { get; set; }

        public KitTypeComboBoxPairs(byte key, string value)
        {
            _Key = key;
            _Value = value;
        }
    }

    public class IconTypeComboBoxPairs
    {
        public byte _Key { get; set; }
        public byte _Value { get; set; }

        public IconTypeComboBoxPairs(byte key, byte value)
        {
            _Key = key;
            _Value = value;
        }
    }
}
