/*
 * Holds evaluation settings as a mutable bag of values: each public property reads or writes
 * exactly one private field, with no validation, conversion or cross-field logic. Settings fall
 * into groups that share a name prefix. Most groups carry a start time, end time, interval and
 * enabled flag. Others carry a start time, end time and write-to-file flag, and a few queue and
 * node values are nullable numbers or a nullable flag. A new instance starts with every int at 0,
 * every bool false, every nullable value null, an empty output directory and two empty class
 * lists. No call order is required: setters can run in any sequence and simply overwrite what was
 * there.
 */
using System.Collections.Generic;
using System.Diagnostics;


namespace VHelper
{
    /// <summary>
    /// A plain data holder with no constructor body, methods or events. Every field is per instance
    /// and none is static, so two instances never share state, except for a class list that a
    /// caller hands to both. The class overrides no equality members, so two objects with identical
    /// settings compare equal only when they are the same reference.
    /// </summary>
    public class VISSIMEval
    {
        /// <summary>
        /// Every backing field carries DebuggerBrowsable Never, so debugger variable windows show
        /// only the public property and not a second copy of each value; the attribute has no
        /// effect at run time. This field starts as an empty string rather than null, so reading
        /// OutputDirectory on a fresh instance yields a usable string.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string outputDirectory = string.Empty;

        /// <summary>
        /// Null means the limit was never set, which is distinct from an explicit 0. The name
        /// states meters, but nothing here converts the value or checks its unit or sign.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double? queueMaxLengthMeters;

        /// <summary>
        /// Independent of queueMaxLengthMeters: setting one never fills or clears the other, and a
        /// negative value is kept exactly as given.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double? queueMaxClearanceMeters;

        /// <summary>
        /// Nullable, so an unset value stays null rather than 0. It is tied to no enabled flag, so
        /// nodeEvalEnabled being false neither clears it nor stops it from being set.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double? nodeDelaySegmentStartMeters;

        /// <summary>
        /// Nullable speed named in km/h. No ordering against queueEndSpeedKmh is checked, so a
        /// begin speed of 10 and an end speed of 5 are both stored unchanged.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double? queueBeginSpeedKmh;

        /// <summary>
        /// Reads back as null until assigned. Because it is a Nullable&lt;double&gt;, a lifted
        /// comparison such as QueueEndSpeedKmh &lt; 5 evaluates to false while the value is null,
        /// rather than treating it as 0.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double? queueEndSpeedKmh;

        /// <summary>
        /// A three-state flag in which null (unset), true and false are all distinct. A test
        /// written as == true treats null the same as false, while HasValue separates an unset
        /// value from an explicit false.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool? queueConsiderAdjacentLanes;

        /// <summary>
        /// The raw-data window groups hold a start, an end and a write-to-file flag, with no
        /// interval or enabled flag. Both times default to 0, so an untouched window reads as 0 to
        /// 0.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int areaMeasRawDataStartTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int areaMeasRawDataEndTime;

        /// <summary>
        /// Defaults to false, so a new instance holds false for this flag until a caller sets it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool areaMeasRawDataWrite2File;

        /// <summary>
        /// Stands alone: unlike the other write-to-file flags, it has no start or end time beside
        /// it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool convergenceWrite2File;

        /// <summary>
        /// Kept apart from dataCollectionStartTime. Writing DataCollRawDataStartTime leaves the
        /// periodic data collection window untouched, and the reverse also holds.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int dataCollRawDataStartTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int dataCollRawDataEndTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool dataCollRawDataWrite2File;

        /// <summary>
        /// Has the same start, end and write-to-file shape as the raw-data groups. Start and end
        /// are plain ints with no ordering check, so a start of 3600 with an end of 600 is held
        /// exactly as written, not swapped.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int dischargeRecordStartTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int dischargeRecordEndTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool dischargeRecordWrite2File;

        /// <summary>
        /// Like every other time field, this accepts any int, including negative values. No check
        /// ties it to the simulation windows of the other groups.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int greenTimeDistStartTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int greenTimeDistEndTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool greenTimeDistWrite2File;

        /// <summary>
        /// Initialized to an empty list, so the getter returns a non-null list on a fresh instance.
        /// Only passing null to the setter can make it null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<int> vehicleClasses = new List<int>();

        /// <summary>
        /// A separate list object from vehicleClasses, so adding to one never affects the other.
        /// Duplicate and negative entries are kept, because List&lt;int&gt; allows both and nothing
        /// here filters them.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<int> pedClasses = new List<int>();

        /// <summary>
        /// Each periodic evaluation group has a start time, end time, interval and enabled flag,
        /// defaulting to 0, 0, 0 and false. The enabled flag neither zeroes nor locks the other
        /// three, so they keep their values while the group is disabled.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int areaMeasureStartTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int areaMeasureEndTime;

        /// <summary>
        /// An interval of 0 or below is stored without complaint. Nothing here derives a count of
        /// periods from it, so code that divides a window by the interval has to guard against 0
        /// itself.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int areaMeasureInterval;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool areaMeasureEnabled;

        /// <summary>
        /// A separate group from the areaMeasure fields, sharing no field with them. Enabling one
        /// group therefore leaves the other's flag at false.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int areaStartTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int areaEndTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int areaInterval;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool areaEnabled;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int dataCollectionStartTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int dataCollectionEndTime;

        /// <summary>
        /// With start 0, end 3600 and interval 900 set, this class holds exactly those three
        /// numbers. It computes no derived value such as the 4 periods they span, leaving that to
        /// whatever reads them.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int dataCollectionInterval;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool dataCollectionEnabled;

        /// <summary>
        /// The delay window follows the same four-field pattern and is independent of the node
        /// evaluation and queue windows. Each group's times are set and read separately.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int delayStartTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int delayEndTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int delayInterval;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool delayEnabled;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int linkEvalStartTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int linkEvalEndTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int linkEvalInterval;

        /// <summary>
        /// Only the link evaluation group has this flag. It is read and written independently of
        /// linkEvalEnabled, so it can be true while the group is disabled.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool linkEvalResultsIsPerLane;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool linkEvalEnabled;

        /// <summary>
        /// Same four-field pattern as the other periodic groups. Defaults of 0 remain until set, so
        /// a reader cannot tell an explicit 0 from an untouched field.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int mesoEdgeStartTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int mesoEdgeEndTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int mesoEdgeInterval;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool mesoEdgeEnabled;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int nodeEvalStartTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int nodeEvalEndTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int nodeEvalInterval;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool nodeEvalEnabled;

        /// <summary>
        /// The fields are spelled odPair while the properties are spelled ODPair. The difference is
        /// only in casing; each property still maps to the field of the same meaning.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int odPairStartTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int odPairEndTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int odPairInterval;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool odPairEnabled;

        /// <summary>
        /// The pedestrian groups keep their own windows and do not read pedClasses or link to it.
        /// Filling that list does not enable any of them.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int pedGridStartTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int pedGridEndTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int pedGridInterval;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool pedGridEnabled;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int pedPerformanceStartTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int pedPerformanceEndTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int pedPerformanceInterval;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool pedPerformanceEnabled;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int pedTravelTimeStartTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int pedTravelTimeEndTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int pedTravelTimeInterval;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool pedTravelTimeEnabled;

        /// <summary>
        /// Queue window fields sit apart from the nullable queue limits and speeds at the top of
        /// the class. Changing these times leaves those values untouched.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int queueStartTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int queueEndTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int queueInterval;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool queueEnabled;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int travelTimeStartTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int travelTimeEndTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int travelTimeInterval;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool travelTimeEnabled;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int vehPerformanceStartTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int vehPerformanceEndTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int vehPerformanceInterval;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool vehPerformanceEnabled;
        /// <summary>
        /// Returns the stored string as it is. The setter accepts null, empty or any text without
        /// trimming it or checking that a directory exists.
        /// </summary>
        public string OutputDirectory
        {
            get
            {
                return this.outputDirectory;
            }
            set
            {
                this.outputDirectory = value;
            }
        }
        /// <summary>
        /// Get and set pass the nullable value straight through. Assigning null clears a previously
        /// set limit back to unset.
        /// </summary>
        public double? QueueMaxLengthMeters
        {
            get
            {
                return this.queueMaxLengthMeters;
            }
            set
            {
                this.queueMaxLengthMeters = value;
            }
        }
        /// <summary>
        /// No relation to QueueMaxLengthMeters is enforced, so a clearance larger than the length
        /// is stored as given.
        /// </summary>
        public double? QueueMaxClearanceMeters
        {
            get
            {
                return this.queueMaxClearanceMeters;
            }
            set
            {
                this.queueMaxClearanceMeters = value;
            }
        }
        public double? NodeDelaySegmentStartMeters
        {
            get
            {
                return this.nodeDelaySegmentStartMeters;
            }
            set
            {
                this.nodeDelaySegmentStartMeters = value;
            }
        }
        public double? QueueBeginSpeedKmh
        {
            get
            {
                return this.queueBeginSpeedKmh;
            }
            set
            {
                this.queueBeginSpeedKmh = value;
            }
        }
        public double? QueueEndSpeedKmh
        {
            get
            {
                return this.queueEndSpeedKmh;
            }
            set
            {
                this.queueEndSpeedKmh = value;
            }
        }
        /// <summary>
        /// The getter returns bool?, which cannot be used directly as an if condition. A caller
        /// must convert it, for example with == true or GetValueOrDefault(), and both treat null as
        /// false.
        /// </summary>
        public bool? QueueConsiderAdjacentLanes
        {
            get
            {
                return this.queueConsiderAdjacentLanes;
            }
            set
            {
                this.queueConsiderAdjacentLanes = value;
            }
        }
        /// <summary>
        /// Ints are copied by value in both accessors, and no range check applies. A negative start
        /// time or one beyond the end time is accepted.
        /// </summary>
        public int AreaMeasRawDataStartTime
        {
            get
            {
                return this.areaMeasRawDataStartTime;
            }
            set
            {
                this.areaMeasRawDataStartTime = value;
            }
        }
        public int AreaMeasRawDataEndTime
        {
            get
            {
                return this.areaMeasRawDataEndTime;
            }
            set
            {
                this.areaMeasRawDataEndTime = value;
            }
        }
        /// <summary>
        /// Setting this true does not set any start or end time. A caller that sets only the flag
        /// leaves the window at its default of 0 to 0.
        /// </summary>
        public bool AreaMeasRawDataWrite2File
        {
            get
            {
                return this.areaMeasRawDataWrite2File;
            }
            set
            {
                this.areaMeasRawDataWrite2File = value;
            }
        }
        /// <summary>
        /// The only member of its group. Its default of false holds until a caller sets it.
        /// </summary>
        public bool ConvergenceWrite2File
        {
            get
            {
                return this.convergenceWrite2File;
            }
            set
            {
                this.convergenceWrite2File = value;
            }
        }
        public int DataCollRawDataStartTime
        {
            get
            {
                return this.dataCollRawDataStartTime;
            }
            set
            {
                this.dataCollRawDataStartTime = value;
            }
        }
        public int DataCollRawDataEndTime
        {
            get
            {
                return this.dataCollRawDataEndTime;
            }
            set
            {
                this.dataCollRawDataEndTime = value;
            }
        }
        public bool DataCollRawDataWrite2File
        {
            get
            {
                return this.dataCollRawDataWrite2File;
            }
            set
            {
                this.dataCollRawDataWrite2File = value;
            }
        }
        public int DischargeRecordStartTime
        {
            get
            {
                return this.dischargeRecordStartTime;
            }
            set
            {
                this.dischargeRecordStartTime = value;
            }
        }
        public int DischargeRecordEndTime
        {
            get
            {
                return this.dischargeRecordEndTime;
            }
            set
            {
                this.dischargeRecordEndTime = value;
            }
        }
        public bool DischargeRecordWrite2File
        {
            get
            {
                return this.dischargeRecordWrite2File;
            }
            set
            {
                this.dischargeRecordWrite2File = value;
            }
        }
        public int GreenTimeDistStartTime
        {
            get
            {
                return this.greenTimeDistStartTime;
            }
            set
            {
                this.greenTimeDistStartTime = value;
            }
        }
        public int GreenTimeDistEndTime
        {
            get
            {
                return this.greenTimeDistEndTime;
            }
            set
            {
                this.greenTimeDistEndTime = value;
            }
        }
        public bool GreenTimeDistWrite2File
        {
            get
            {
                return this.greenTimeDistWrite2File;
            }
            set
            {
                this.greenTimeDistWrite2File = value;
            }
        }
        /// <summary>
        /// The getter hands out the stored list itself, not a copy. Calling Add or Clear through
        /// VehicleClasses changes this object's state directly.
        /// </summary>
        public List<int> VehicleClasses
        {
            get
            {
                return this.vehicleClasses;
            }
            // Stores the caller's list reference, so later changes the caller makes to that list
            // show through the getter. Assigning null makes the getter return null instead of an
            // empty list.
            set
            {
                this.vehicleClasses = value;
            }
        }
        /// <summary>
        /// Behaves like VehicleClasses: the returned list is the live stored object, so edits
        /// through it persist in this instance.
        /// </summary>
        public List<int> PedClasses
        {
            get
            {
                return this.pedClasses;
            }
            // If the same list object is passed to both PedClasses and VehicleClasses, both
            // properties return one shared list, and an edit through either shows in both.
            set
            {
                this.pedClasses = value;
            }
        }
        /// <summary>
        /// AreaMeasure and Area properties are backed by different fields. Setting
        /// AreaMeasureStartTime to 600 leaves AreaStartTime at whatever it held, which is 0 on a
        /// fresh instance.
        /// </summary>
        public int AreaMeasureStartTime
        {
            get
            {
                return this.areaMeasureStartTime;
            }
            set
            {
                this.areaMeasureStartTime = value;
            }
        }
        public int AreaMeasureEndTime
        {
            get
            {
                return this.areaMeasureEndTime;
            }
            set
            {
                this.areaMeasureEndTime = value;
            }
        }
        public int AreaMeasureInterval
        {
            get
            {
                return this.areaMeasureInterval;
            }
            set
            {
                this.areaMeasureInterval = value;
            }
        }
        /// <summary>
        /// Turning the flag off leaves the start, end and interval as they were. Turning it back on
        /// therefore restores the previous window without any reset.
        /// </summary>
        public bool AreaMeasureEnabled
        {
            get
            {
                return this.areaMeasureEnabled;
            }
            set
            {
                this.areaMeasureEnabled = value;
            }
        }
        public int AreaStartTime
        {
            get
            {
                return this.areaStartTime;
            }
            set
            {
                this.areaStartTime = value;
            }
        }
        public int AreaEndTime
        {
            get
            {
                return this.areaEndTime;
            }
            set
            {
                this.areaEndTime = value;
            }
        }
        public int AreaInterval
        {
            get
            {
                return this.areaInterval;
            }
            set
            {
                this.areaInterval = value;
            }
        }
        public bool AreaEnabled
        {
            get
            {
                return this.areaEnabled;
            }
            set
            {
                this.areaEnabled = value;
            }
        }
        /// <summary>
        /// These properties belong to the periodic data collection group, not to the
        /// DataCollRawData window above. The two groups can hold different times at once.
        /// </summary>
        public int DataCollectionStartTime
        {
            get
            {
                return this.dataCollectionStartTime;
            }
            set
            {
                this.dataCollectionStartTime = value;
            }
        }
        public int DataCollectionEndTime
        {
            get
            {
                return this.dataCollectionEndTime;
            }
            set
            {
                this.dataCollectionEndTime = value;
            }
        }
        public int DataCollectionInterval
        {
            get
            {
                return this.dataCollectionInterval;
            }
            set
            {
                this.dataCollectionInterval = value;
            }
        }
        public bool DataCollectionEnabled
        {
            get
            {
                return this.dataCollectionEnabled;
            }
            set
            {
                this.dataCollectionEnabled = value;
            }
        }
        /// <summary>
        /// Reading DelayStartTime right after setting it returns the same int. No rounding or
        /// clamping happens in either accessor.
        /// </summary>
        public int DelayStartTime
        {
            get
            {
                return this.delayStartTime;
            }
            set
            {
                this.delayStartTime = value;
            }
        }
        public int DelayEndTime
        {
            get
            {
                return this.delayEndTime;
            }
            set
            {
                this.delayEndTime = value;
            }
        }
        public int DelayInterval
        {
            get
            {
                return this.delayInterval;
            }
            set
            {
                this.delayInterval = value;
            }
        }
        public bool DelayEnabled
        {
            get
            {
                return this.delayEnabled;
            }
            set
            {
                this.delayEnabled = value;
            }
        }
        /// <summary>
        /// Link evaluation times behave like every other group's, with no validation. An end time
        /// of 0 left at its default is stored and returned as 0.
        /// </summary>
        public int LinkEvalStartTime
        {
            get
            {
                return this.linkEvalStartTime;
            }
            set
            {
                this.linkEvalStartTime = value;
            }
        }
        public int LinkEvalEndTime
        {
            get
            {
                return this.linkEvalEndTime;
            }
            set
            {
                this.linkEvalEndTime = value;
            }
        }
        public int LinkEvalInterval
        {
            get
            {
                return this.linkEvalInterval;
            }
            set
            {
                this.linkEvalInterval = value;
            }
        }
        /// <summary>
        /// Setting this true does not set LinkEvalEnabled. Each of the two flags must be set on its
        /// own.
        /// </summary>
        public bool LinkEvalResultsIsPerLane
        {
            get
            {
                return this.linkEvalResultsIsPerLane;
            }
            set
            {
                this.linkEvalResultsIsPerLane = value;
            }
        }
        public bool LinkEvalEnabled
        {
            get
            {
                return this.linkEvalEnabled;
            }
            set
            {
                this.linkEvalEnabled = value;
            }
        }
        /// <summary>
        /// Mesoscopic edge times are plain storage. No consumer is notified when they change,
        /// because the class raises no events.
        /// </summary>
        public int MesoEdgeStartTime
        {
            get
            {
                return this.mesoEdgeStartTime;
            }
            set
            {
                this.mesoEdgeStartTime = value;
            }
        }
        public int MesoEdgeEndTime
        {
            get
            {
                return this.mesoEdgeEndTime;
            }
            set
            {
                this.mesoEdgeEndTime = value;
            }
        }
        public int MesoEdgeInterval
        {
            get
            {
                return this.mesoEdgeInterval;
            }
            set
            {
                this.mesoEdgeInterval = value;
            }
        }
        public bool MesoEdgeEnabled
        {
            get
            {
                return this.mesoEdgeEnabled;
            }
            set
            {
                this.mesoEdgeEnabled = value;
            }
        }
        /// <summary>
        /// The node evaluation window does not read NodeDelaySegmentStartMeters. Setting either one
        /// leaves the other untouched.
        /// </summary>
        public int NodeEvalStartTime
        {
            get
            {
                return this.nodeEvalStartTime;
            }
            set
            {
                this.nodeEvalStartTime = value;
            }
        }
        public int NodeEvalEndTime
        {
            get
            {
                return this.nodeEvalEndTime;
            }
            set
            {
                this.nodeEvalEndTime = value;
            }
        }
        public int NodeEvalInterval
        {
            get
            {
                return this.nodeEvalInterval;
            }
            set
            {
                this.nodeEvalInterval = value;
            }
        }
        public bool NodeEvalEnabled
        {
            get
            {
                return this.nodeEvalEnabled;
            }
            set
            {
                this.nodeEvalEnabled = value;
            }
        }
        /// <summary>
        /// Backed by odPairStartTime. The property's casing differs from the field's, but the value
        /// passes through unchanged.
        /// </summary>
        public int ODPairStartTime
        {
            get
            {
                return this.odPairStartTime;
            }
            set
            {
                this.odPairStartTime = value;
            }
        }
        public int ODPairEndTime
        {
            get
            {
                return this.odPairEndTime;
            }
            set
            {
                this.odPairEndTime = value;
            }
        }
        public int ODPairInterval
        {
            get
            {
                return this.odPairInterval;
            }
            set
            {
                this.odPairInterval = value;
            }
        }
        public bool ODPairEnabled
        {
            get
            {
                return this.odPairEnabled;
            }
            set
            {
                this.odPairEnabled = value;
            }
        }
        /// <summary>
        /// Pedestrian grid times are independent of PedClasses. An empty class list does not stop
        /// these values from being set or read.
        /// </summary>
        public int PedGridStartTime
        {
            get
            {
                return this.pedGridStartTime;
            }
            set
            {
                this.pedGridStartTime = value;
            }
        }
        public int PedGridEndTime
        {
            get
            {
                return this.pedGridEndTime;
            }
            set
            {
                this.pedGridEndTime = value;
            }
        }
        public int PedGridInterval
        {
            get
            {
                return this.pedGridInterval;
            }
            set
            {
                this.pedGridInterval = value;
            }
        }
        public bool PedGridEnabled
        {
            get
            {
                return this.pedGridEnabled;
            }
            set
            {
                this.pedGridEnabled = value;
            }
        }
        /// <summary>
        /// Stored like the other start times. Setting PedPerformanceStartTime has no effect on
        /// PedTravelTimeStartTime or on any vehicle group.
        /// </summary>
        public int PedPerformanceStartTime
        {
            get
            {
                return this.pedPerformanceStartTime;
            }
            set
            {
                this.pedPerformanceStartTime = value;
            }
        }
        public int PedPerformanceEndTime
        {
            get
            {
                return this.pedPerformanceEndTime;
            }
            set
            {
                this.pedPerformanceEndTime = value;
            }
        }
        public int PedPerformanceInterval
        {
            get
            {
                return this.pedPerformanceInterval;
            }
            set
            {
                this.pedPerformanceInterval = value;
            }
        }
        public bool PedPerformanceEnabled
        {
            get
            {
                return this.pedPerformanceEnabled;
            }
            set
            {
                this.pedPerformanceEnabled = value;
            }
        }
        /// <summary>
        /// Pedestrian travel time window, separate from the vehicle TravelTime group further down.
        /// Each group keeps its own four fields.
        /// </summary>
        public int PedTravelTimeStartTime
        {
            get
            {
                return this.pedTravelTimeStartTime;
            }
            set
            {
                this.pedTravelTimeStartTime = value;
            }
        }
        public int PedTravelTimeEndTime
        {
            get
            {
                return this.pedTravelTimeEndTime;
            }
            set
            {
                this.pedTravelTimeEndTime = value;
            }
        }
        public int PedTravelTimeInterval
        {
            get
            {
                return this.pedTravelTimeInterval;
            }
            set
            {
                this.pedTravelTimeInterval = value;
            }
        }
        public bool PedTravelTimeEnabled
        {
            get
            {
                return this.pedTravelTimeEnabled;
            }
            set
            {
                this.pedTravelTimeEnabled = value;
            }
        }
        /// <summary>
        /// Queue window start. It has no link to QueueMaxLengthMeters or the queue speeds, which
        /// stay null unless set separately.
        /// </summary>
        public int QueueStartTime
        {
            get
            {
                return this.queueStartTime;
            }
            set
            {
                this.queueStartTime = value;
            }
        }
        public int QueueEndTime
        {
            get
            {
                return this.queueEndTime;
            }
            set
            {
                this.queueEndTime = value;
            }
        }
        /// <summary>
        /// As with every interval here, 0 is both the default and an accepted value. A reader
        /// cannot tell whether the interval was ever set.
        /// </summary>
        public int QueueInterval
        {
            get
            {
                return this.queueInterval;
            }
            set
            {
                this.queueInterval = value;
            }
        }
        /// <summary>
        /// The nullable queue limits, speeds and adjacent-lane flag are not tied to this flag. They
        /// can hold values while it is false, and setting it true fills none of them.
        /// </summary>
        public bool QueueEnabled
        {
            get
            {
                return this.queueEnabled;
            }
            set
            {
                this.queueEnabled = value;
            }
        }
        /// <summary>
        /// Vehicle travel time window, distinct from the pedestrian travel time group. It follows
        /// the same start, end, interval and enabled pattern.
        /// </summary>
        public int TravelTimeStartTime
        {
            get
            {
                return this.travelTimeStartTime;
            }
            set
            {
                this.travelTimeStartTime = value;
            }
        }
        public int TravelTimeEndTime
        {
            get
            {
                return this.travelTimeEndTime;
            }
            set
            {
                this.travelTimeEndTime = value;
            }
        }
        public int TravelTimeInterval
        {
            get
            {
                return this.travelTimeInterval;
            }
            set
            {
                this.travelTimeInterval = value;
            }
        }
        public bool TravelTimeEnabled
        {
            get
            {
                return this.travelTimeEnabled;
            }
            set
            {
                this.travelTimeEnabled = value;
            }
        }
        /// <summary>
        /// Vehicle performance start time, stored as given. It is not checked against
        /// VehPerformanceEndTime or VehPerformanceInterval.
        /// </summary>
        public int VehPerformanceStartTime
        {
            get
            {
                return this.vehPerformanceStartTime;
            }
            set
            {
                this.vehPerformanceStartTime = value;
            }
        }
        public int VehPerformanceEndTime
        {
            get
            {
                return this.vehPerformanceEndTime;
            }
            set
            {
                this.vehPerformanceEndTime = value;
            }
        }
        /// <summary>
        /// Holds whatever int is assigned, including 0 or a value larger than the window. For
        /// example, an interval of 7200 with a window from 0 to 3600 is kept as is.
        /// </summary>
        public int VehPerformanceInterval
        {
            get
            {
                return this.vehPerformanceInterval;
            }
            set
            {
                this.vehPerformanceInterval = value;
            }
        }
        /// <summary>
        /// Like the rest of the enable flags, it defaults to false. A fresh instance therefore
        /// reports every periodic group as disabled until each is switched on.
        /// </summary>
        public bool VehPerformanceEnabled
        {
            get
            {
                return this.vehPerformanceEnabled;
            }
            set
            {
                this.vehPerformanceEnabled = value;
            }
        }
    }
}
