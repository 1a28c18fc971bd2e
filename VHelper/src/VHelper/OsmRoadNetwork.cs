/*
 * Holds the editable records for the network's parking lots, priority rules, route end markers and
 * signal equipment, plus a private route-search entry. Each located item exposes its ID, name,
 * link, position and lane through explicit interface members, so shared code can handle every kind
 * the same way while the public properties keep their own names. Display properties build grid
 * text from the raw fields on each read. CloneForEdit methods give copies that can be changed and
 * then kept or dropped. Demand volumes are fetched on demand through a DemandNetwork back
 * reference that network code sets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VHelper
{
    public partial class VISSIMNetwork
    {
        /// <summary>
        /// One entry of the route search, holding a node, its Cost2, Heuristic2 and Rank2 values,
        /// the segments taken and a tag set; it has no behaviour, and being private only
        /// VISSIMNetwork code can use it.
        /// </summary>
        private sealed class RouteState
        {
            public LocationDistance Node2 { get; set; }
            public double Cost2 { get; set; }
            public double Heuristic2 { get; set; }
            public int Rank2 { get; set; }
            /// <summary>
            /// Segments2 and Tags2 start as null, so whoever creates an entry must assign them
            /// before use.
            /// </summary>
            public List<Segment> Segments2 { get; set; }
            public HashSet<string> Tags2 { get; set; }
        }
    }

    public class VISSIMParkingLot : INumberedItem, ILaneReference, ILinkPosition, AlternateScalarSource
    {
        /// <summary>
        /// Create an 'empty' parking lot
        /// </summary>
        public VISSIMParkingLot() { }

        #region Explicit interface implementations

        /// <summary>
        /// Number and Name are read-only mirrors of ID and Name.
        /// </summary>
        long INumberedItem.Number { get { return ID; } }
        string INumberedItem.Name { get { return Name; } }

        /// <summary>
        /// The link, position, lane and length interface members write straight through to the
        /// public properties, so a change made through either path is the same change.
        /// </summary>
        long ILinkPosition.LinkID { get { return LinkID; } set { LinkID = value; } }
        double ILinkPosition.Position { get { return Position; } set { Position = value; } }

        int ILaneReference.LaneID { get { return LaneID; } set { LaneID = value; } }

        double AlternateScalarSource.Length { get { return Length; } set { Length = value; } }

        #endregion



        public long ID { get; set; }
        public long ZoneID { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// New lots default to zone connectors on lane 0, which LaneDisplay shows as no lane at
        /// all.
        /// </summary>
        public ParkingLotType LotType { get; set; } = ParkingLotType.ZONECONNECTOR;
        public int LaneID { get; set; } = 0;
        public double Position { get; set; }
        public double Length { get; set; }
        public double LengthPerSpace { get; set; }
        public long LinkID { get; set; }
        public double RelativeFlow { get; set; } = 0d;
        public int Capacity { get; set; }

        public int DestinationGroup { get; set; }
        public int InitialOccupancy { get; set; }
        public int InitialOccupancyComposition { get; set; }
        public int DefaultDesiredSpeed { get; set; }
        public int BlockingTimeDistribution { get; set; }
        public int DirectionChangeDistribution { get; set; }

        public double RoutingDecisionDistance { get; set; } = 50d;
        public string ParkingDirection { get; set; } = string.Empty;
        public double OpenFrom { get; set; } = 0d;
        public double MinGapTimeMajorFlow { get; set; } = 5d;
        public double SpeedForward { get; set; } = 5d;
        public double SpeedReverse { get; set; } = 5d;
        /// <summary>
        /// OpenUntil and MaxParkingTime default to 99999, far beyond OpenFrom's default of 0.
        /// </summary>
        public double OpenUntil { get; set; } = 99999d;
        public double MaxParkingTime { get; set; } = 99999d;

        public double Attraction { get; set; }
        public double AttractionLast { get; set; }
        public double ParkingFeeFlat { get; set; }
        public double ParkingFeePerHour { get; set; }

        #region Display

        /// <summary>
        /// The lane suffix appears only for a positive lane: LinkID 12 with LaneID 0 gives "12",
        /// with LaneID 2 gives "12_2"; digits use the current culture.
        /// </summary>
        public string LaneDisplay => LinkID.ToString(CultureInfo.CurrentCulture) + (LaneID > 0 ? "_" + LaneID.ToString(CultureInfo.CurrentCulture) : string.Empty);
        public string LotTypeDisplay => TypeName(LotType);

        /// <summary>
        /// REALPARKINGSPACE is tested first; any other value whose byte cast is 0 is named "Zone
        /// Connector" and everything else "Virtual".
        /// </summary>
        public static string TypeName(ParkingLotType type) => type == ParkingLotType.REALPARKINGSPACE ? "Real Parking Space" : type == 0 ? "Zone Connector" : "Virtual";

        /// <summary>
        /// Floors length over per-space length, adding 1e-9 so a quotient such as 5.9999999999 from
        /// rounding still counts as 6; for example 30 over 6 gives 5. A zero or negative per-space
        /// length returns 0 instead of dividing.
        /// </summary>
        public static int SpacesIn(double length, double lengthPerSpace) => lengthPerSpace > 0 ? (int)Math.Floor(length / lengthPerSpace + 1e-9) : 0;

        /// <summary>
        /// Shallow copy: every field is a value or a string except DemandNetwork, which the copy
        /// shares with the original.
        /// </summary>
        public VISSIMParkingLot CloneForEdit() => (VISSIMParkingLot)MemberwiseClone();

        /// <summary>
        /// When there is no DemandNetwork or it has no Demand, a new empty VehicleVolumes is
        /// returned, so a binding never receives null.
        /// </summary>
        public VehicleVolumes DemandVolumeByVehicleType => DemandNetwork?.Demand?.GetParkingLotVolume(this) ?? new VehicleVolumes();

        internal VISSIMNetwork DemandNetwork { get; set; }

        #endregion
    }

    public class VISSIMPriorityRule : INumberedItem, ILaneReference, ILinkPosition
    {
        #region Explicit interface implementations

        long INumberedItem.Number { get { return ID; } }
        string INumberedItem.Name { get { return Name; } }

        long ILinkPosition.LinkID { get { return LinkID; } set { LinkID = value; } }
        double ILinkPosition.Position { get { return Position; } set { Position = value; } }

        int ILaneReference.LaneID { get { return LaneID; } set { LaneID = value; } }

        #endregion


        public long ID { get; set; }
        public string Name { get; set; } = string.Empty;
        public long LinkID { get; set; }
        public double Position { get; set; }
        /// <summary>
        /// Lane defaults to 1 here, unlike the parking lot's 0, because LaneDisplay always prints a
        /// lane unless AllLanes is set.
        /// </summary>
        public int LaneID { get; set; } = 1;
        public bool AllLanes { get; set; }
        public bool AllVehicleTypes { get; set; } = true;
        public List<int> VehicleClasses { get; set; } = new List<int>();

        public long SignalControllerID { get; set; }
        public long SignalGroupID { get; set; }
        public string SignalState { get; set; } = string.Empty;
        public string AffectDrivingDirection { get; set; } = string.Empty;
        public List<VISSIMConflictMarker> ConflictMarkers { get; set; } = new List<VISSIMConflictMarker>();

        /// <summary>
        /// Link 7 with AllLanes gives "7 All"; otherwise lane 2 gives "7_2".
        /// </summary>
        public string LaneDisplay => LinkID.ToString(CultureInfo.CurrentCulture) + (AllLanes ? " All" : "_" + LaneID.ToString(CultureInfo.CurrentCulture));
        /// <summary>
        /// Classes are listed in ascending order without changing the stored list: [30, 10, 20]
        /// shows as "10,20,30".
        /// </summary>
        public string VehicleClassesDisplay => string.Join(",", VehicleClasses.OrderBy(type => type));
        /// <summary>
        /// A SignalControllerID of 0 means the rule has no signal condition, so nothing is shown;
        /// controller 3, group 5 and state "RED" give "3_5 = Red".
        /// </summary>
        public string SignalConditionDisplay => SignalControllerID == 0 ? string.Empty : SignalControllerID.ToString(CultureInfo.CurrentCulture) + "_" + SignalGroupID.ToString(CultureInfo.CurrentCulture) + " = " + Direction(SignalState);
        public int ConflictMarkerCount => ConflictMarkers.Count;
        public string AffectDrivingDirectionDisplay => Direction(AffectDrivingDirection);
        /// <summary>
        /// Keeps the first character and lower-cases the rest with invariant rules: "RED" becomes
        /// "Red", "R" stays "R", and null or empty gives an empty string.
        /// </summary>
        internal static string Direction(string direction) => string.IsNullOrEmpty(direction) ? string.Empty : direction.Substring(0, 1) + direction.Substring(1).ToLowerInvariant();
    }

    public class VISSIMRouteEndMarker
    {
        public double Distance { get; set; }
        public long LinkID { get; set; }
        public RoutingEnums.ZoneType RoutingType { get; set; } = RoutingEnums.ZoneType.Static;

        public long RouteDecisionID { get; set; }
        public long RouteID { get; set; }

        /// <summary>
        /// Falls back to a new empty VehicleVolumes in the same way as the parking lot's demand
        /// volumes.
        /// </summary>
        public VehicleVolumes AvailableVolumebyVT => DemandNetwork?.Demand?.GetRouteEndVolume(this) ?? new VehicleVolumes();
        internal VISSIMNetwork DemandNetwork { get; set; }
    }

    public class VISSIMSignalController : System.ComponentModel.INotifyPropertyChanged
    {
        private bool hasLoadedTiming;

        /// <summary>
        /// Groups are keyed by a long; nothing here checks that a key matches the group's own ID.
        /// </summary>
        public System.Collections.Generic.Dictionary<long, VISSIMSignalGroup> SignalGroups { get; set; } = new System.Collections.Generic.Dictionary<long, VISSIMSignalGroup>();

        public VISSIMSignalControllerType SignalType { get; set; } = VISSIMSignalControllerType.Unknown;

        public long ID { get; set; }
        public string Name { get; set; }
        public string SupplyFile1 { get; set; }
        public string SupplyFile2 { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only this setter raises PropertyChanged, once for each of the three timing displays and
        /// once for itself, on every set even when the value is unchanged. CycleLength, OffSet and
        /// IsCoordinated raise nothing, so they should be set before this flag for views to read
        /// the final values.
        /// </summary>
        public bool HasLoadedTiming { get => hasLoadedTiming;
            internal set
            {
                hasLoadedTiming=value;
                foreach (string name in new[] { nameof(CycleLengthDisplay), nameof(OffsetDisplay), nameof(CoordinatedDisplay), nameof(HasLoadedTiming) })
                    PropertyChanged?.Invoke(this,new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        public double CycleLength { get; set; }
        public double OffSet { get; set; }
        public bool IsCoordinated { get; set; }
        /// <summary>
        /// Before timing is loaded the displays show a dash; after, "0.#" gives at most one
        /// decimal, so 60 shows as "60" and 90.5 as "90.5", with the current culture's separator.
        /// </summary>
        public string CycleLengthDisplay => HasLoadedTiming ? CycleLength.ToString("0.#") : "—";
        public string OffsetDisplay => HasLoadedTiming ? OffSet.ToString("0.#") : "—";
        public string CoordinatedDisplay => HasLoadedTiming ? (IsCoordinated ? "C" : "NC") : "—";
    }

    public class VISSIMSignalGroup
    {
        public System.Collections.Generic.List<VISSIMSignalHead> SignalHeads { get; set; } = new System.Collections.Generic.List<VISSIMSignalHead>();

        public long ID { get; set; }
        public string Name { get; set; }
    }

    public class VISSIMSignalHead : INumberedItem, ILaneReference, ILinkPosition
    {
        #region Explicit interface implementations

        long INumberedItem.Number { get { return ID; } }
        string INumberedItem.Name { get { return Name; } }

        /// <summary>
        /// The head's LinkConnectorID and Distance appear to interface code as LinkID and Position.
        /// </summary>
        long ILinkPosition.LinkID { get { return LinkConnectorID; } set { LinkConnectorID = value; } }
        double ILinkPosition.Position { get { return Distance; } set { Distance = value; } }

        int ILaneReference.LaneID { get { return LaneID; } set { LaneID = value; } }

        #endregion

        public string SecondaryGroupType { get; set; } = "ORSG";

        public long ID { get; set; }
        public long LinkConnectorID { get; set; }
        public int LaneID { get; set; }
        public double Distance { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// SignalGroup and OrSignalGroup hold a controller number and a group number separated by
        /// spaces, such as "4 2", which GroupPart and GroupDisplay split apart.
        /// </summary>
        public string SignalGroup { get; set; }
        public string OrSignalGroup { get; set; }
        public string Type { get; set; } = "STANDARD";
        public double ComplianceRate { get; set; } = 1d;
        public bool DischargeRecordActive { get; set; }
        public bool IsBlockSignal { get; set; }
        public bool AllVehicleTypes { get; set; } = true;
        public System.Collections.Generic.List<int> VehicleClasses { get; set; } = new System.Collections.Generic.List<int>();
        public double AmberSpeed { get; set; }

        #region Display

        /// <summary>
        /// For "4 2" ControllerID is 4 and SignalGroupID is 2; a blank, malformed or non-numeric
        /// part gives 0.
        /// </summary>
        public long ControllerID => GroupPart(SignalGroup, 0);
        public long SignalGroupID => GroupPart(SignalGroup, 1);
        public string LaneDisplay => LinkConnectorID.ToString(CultureInfo.CurrentCulture) + "_" + LaneID.ToString(CultureInfo.CurrentCulture);
        public string SignalGroupDisplay => GroupDisplay(SignalGroup);
        /// <summary>
        /// The setters of SignalGroupKey and TypeKey ignore the value, so writing either key never
        /// changes SignalGroup or Type.
        /// </summary>
        public string SignalGroupKey { get => SignalGroupDisplay; set { } }
        /// <summary>
        /// A blank OrSignalGroup shows nothing; otherwise the prefix is "FYA " only for the
        /// flashing yellow arrow type and "OR " for any other, so "4 3" shows as "OR 4_3" by
        /// default.
        /// </summary>
        public string SecondaryGroupDisplay => string.IsNullOrWhiteSpace(OrSignalGroup) ? string.Empty : (SecondaryGroupType == "FLASHINGYELLOWARROWSG" ? "FYA " : "OR ") + GroupDisplay(OrSignalGroup);
        public string TypeDisplay => TypeName(Type);
        public string TypeKey { get => Type; set { } }

        public const string OrSignalGroupType = "ORSG";
        public const string FlashingYellowArrowType = "FLASHINGYELLOWARROWSG";

        public static readonly string[] Types = { OrSignalGroupType, FlashingYellowArrowType, "BUSTRAM" };

        /// <summary>
        /// Known codes map to labels; any other code, such as the default "STANDARD", is returned
        /// unchanged, and null gives an empty string.
        /// </summary>
        public static string TypeName(string type)
        {
            switch (type)
            {
                case OrSignalGroupType: return "Or Signal Group";
                case FlashingYellowArrowType: return "Flashing Yellow Arrow";
                case "BUSTRAM": return "BUSTRAM";
                default: return type ?? string.Empty;
            }
        }

        /// <summary>
        /// Empty entries are dropped, so "4  3" with two spaces still gives "4_3"; anything other
        /// than exactly two parts gives an empty string. Unlike GroupPart, the parts are not
        /// checked to be numbers.
        /// </summary>
        private static string GroupDisplay(string group)
        {
            string[] parts = (group ?? string.Empty).Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            return parts.Length == 2 ? parts[0] + "_" + parts[1] : string.Empty;
        }

        /// <summary>
        /// Only the requested part is parsed, as an invariant-culture integer: for "4 x", index 0
        /// gives 4 and index 1 gives 0.
        /// </summary>
        private static long GroupPart(string group, int index)
        {
            string[] parts = (group ?? string.Empty).Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            return parts.Length == 2 && long.TryParse(parts[index], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long value) ? value : 0L;
        }

        /// <summary>
        /// The vehicle class list is copied so that editing the copy's classes leaves the
        /// original's untouched; the other members are values or strings.
        /// </summary>
        public VISSIMSignalHead CloneForEdit()
        {
            VISSIMSignalHead copy = (VISSIMSignalHead)MemberwiseClone();
            copy.VehicleClasses = VehicleClasses.ToList();
            return copy;
        }

        #endregion
    }
}
