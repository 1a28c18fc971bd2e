internal static partial class DrivingBehaviorPresets
{
    public static readonly System.Collections.Generic.IReadOnlyList<VHelper.DrivingBehaviorAgency> SortedAgencies = System.Array.AsReadOnly<VHelper.DrivingBehaviorAgency>(System.Linq.Enumerable.ToArray<VHelper.DrivingBehaviorAgency>(System.Linq.Enumerable.OrderBy<VHelper.DrivingBehaviorAgency, string>((new VHelper.DrivingBehaviorAgency[]{new VHelper.DrivingBehaviorAgency(StringTable.Lookup(114296430), StringTable.Lookup(114359450), StringTable.Lookup(114359540), StringTable.Lookup(114359327)), new VHelper.DrivingBehaviorAgency(StringTable.Lookup(114296435), StringTable.Lookup(114359720), StringTable.Lookup(114359695), StringTable.Lookup(114359596)), new VHelper.DrivingBehaviorAgency(StringTable.Lookup(114358352), StringTable.Lookup(114359651), StringTable.Lookup(114359666), StringTable.Lookup(114359996)), new VHelper.DrivingBehaviorAgency(StringTable.Lookup(114360024), StringTable.Lookup(114359852), StringTable.Lookup(114359811), StringTable.Lookup(114359901)), new VHelper.DrivingBehaviorAgency(StringTable.Lookup(114296390), StringTable.Lookup(114360215), StringTable.Lookup(114360301), StringTable.Lookup(114360069)), new VHelper.DrivingBehaviorAgency(StringTable.Lookup(114296395), StringTable.Lookup(114356353), StringTable.Lookup(114356380), StringTable.Lookup(114356312)), new VHelper.DrivingBehaviorAgency(StringTable.Lookup(114296400), StringTable.Lookup(114356535), StringTable.Lookup(114356536), StringTable.Lookup(114356594)), new VHelper.DrivingBehaviorAgency(StringTable.Lookup(114356768), StringTable.Lookup(114356785), StringTable.Lookup(114356750), StringTable.Lookup(114357150))}), AgencyKeySelector.Instance.GetSortKey, (System.Collections.Generic.IComparer<string>)System.StringComparer.OrdinalIgnoreCase)));
    public static readonly System.Collections.Generic.IReadOnlyList<RecommendationFormatter> PresetBehaviors = System.Linq.Enumerable.ToArray<RecommendationFormatter>(System.Linq.Enumerable.Where<RecommendationFormatter>(BuildBehaviors(StringTable.Lookup(114296430), false), AgencyKeySelector.Instance.IsPreset));
    public static System.Collections.Generic.IReadOnlyList<RecommendationFormatter> BuildBehaviors(string agency, bool alternative)
    {
        {
            var filter = new AgencyFilter(); filter.AgencyName = agency;
            bool groupTwo;
            bool groupFour;
            double? none;
            bool groupOne, groupTwoMain, groupThree;
            bool unknownAgency = !System.Linq.Enumerable.Any<VHelper.DrivingBehaviorAgency>(SortedAgencies, filter.Matches); if (unknownAgency)
            {
                throw new System.ArgumentException(StringTable.Lookup(114357017), StringTable.Lookup(114357108));
            }
            groupOne = filter.AgencyName == StringTable.Lookup(114296435) || filter.AgencyName == StringTable.Lookup(114296395) || filter.AgencyName == StringTable.Lookup(114296400);
            groupTwoMain = filter.AgencyName == StringTable.Lookup(114296395);
            groupTwo = groupTwoMain || filter.AgencyName == StringTable.Lookup(114296400);
            groupThree = filter.AgencyName == StringTable.Lookup(114296390);
            groupFour = filter.AgencyName == StringTable.Lookup(114358352) || filter.AgencyName == StringTable.Lookup(114360024);
            RecommendationFormatter[] behaviors = new RecommendationFormatter[6];
            RecommendationFormatter[] firstArray = behaviors;
            int firstIndex = 0;
            string firstName = StringTable.Lookup(114296514);
            string firstGroup = StringTable.Lookup(114314460);
            string firstUnit = StringTable.Lookup(114357113);
            bool firstMetric = true;
            double? firstMin = alternative ? 4.92 : groupOne ? 4.0 : 4.5;
            double? firstMax;
            if (!(alternative | groupTwo))
            {
                firstMax = 5.5;
            }
            else
            {
                none = default(double?);
                firstMax = none;
            }
            firstArray[firstIndex] = new RecommendationFormatter(firstName, firstGroup, firstUnit, firstMetric, firstMin, firstMax, alternative | groupTwo, null, null);
            behaviors[1] = new RecommendationFormatter(StringTable.Lookup(114296544), StringTable.Lookup(114314264), StringTable.Lookup(114357067), false, alternative ? groupThree ? 0.8 : 0.9 : groupOne ? 0.7 : 0.85, groupOne ? 3.0 : alternative ? 1.5 : 1.05, false, null, null);
            behaviors[2] = new RecommendationFormatter(StringTable.Lookup(114357085), StringTable.Lookup(114314367), StringTable.Lookup(114357411), true, alternative ? 13.12 : 6.56, alternative ? 39.37 : 22.97, false, null, null);
            var fourthArray = behaviors;
            int fourthIndex = 3;
            string fourthName = StringTable.Lookup(114314559);
            string fourthGroup = StringTable.Lookup(114314559);
            string fourthUnit = StringTable.Lookup(114357429);
            bool fourthMetric = true;
            double? fourthMin;
            if (!groupFour)
            {
                fourthMin = 3.28;
            }
            else
            {
                none = default(double?);
                fourthMin = none;
            }
            double? fourthMax;
            if (!(groupFour | groupTwo))
            {
                fourthMax = filter.AgencyName == StringTable.Lookup(114296435) ? 9.84 : 6.56;
            }
            else
            {
                none = default(double?);
                fourthMax = none;
            }
            fourthArray[fourthIndex] = new RecommendationFormatter(fourthName, fourthGroup, fourthUnit, fourthMetric, fourthMin, fourthMax, groupTwo, null, null);
            var fifthArray = behaviors;
            int fifthIndex = 4;
            string fifthName = StringTable.Lookup(114314499);
            string fifthGroup = StringTable.Lookup(114314499);
            string fifthUnit = StringTable.Lookup(114357432);
            bool fifthMetric = false;
            double? fifthMin;
            if (!groupFour)
            {
                fifthMin = groupOne ? 1.0 : 2.0;
            }
            else
            {
                none = default(double?);
                fifthMin = none;
            }
            double? fifthMax;
            if (!groupFour)
            {
                fifthMax = groupTwo ? 3.5 : filter.AgencyName == StringTable.Lookup(114296435) ? 3.75 : 2.2;
            }
            else
            {
                none = default(double?);
                fifthMax = none;
            }
            fifthArray[fifthIndex] = new RecommendationFormatter(fifthName, fifthGroup, fifthUnit, fifthMetric, fifthMin, fifthMax, false, null, null);
            var sixthArray = behaviors;
            int sixthIndex = 5;
            string sixthName = StringTable.Lookup(114314516);
            string sixthGroup = StringTable.Lookup(114314516);
            string sixthUnit = StringTable.Lookup(114357384);
            bool sixthMetric = false;
            double? sixthMin;
            if (!groupFour)
            {
                sixthMin = groupOne ? 2.0 : 2.8;
            }
            else
            {
                none = default(double?);
                sixthMin = none;
            }
            double? sixthMax;
            if (!groupFour)
            {
                sixthMax = groupTwo ? 4.5 : filter.AgencyName == StringTable.Lookup(114296435) ? 4.75 : 3.3;
            }
            else
            {
                none = default(double?);
                sixthMax = none;
            }
            sixthArray[sixthIndex] = new RecommendationFormatter(sixthName, sixthGroup, sixthUnit, sixthMetric, sixthMin, sixthMax, false, null, null);
            System.Collections.Generic.IReadOnlyList<RecommendationFormatter> result = System.Array.AsReadOnly(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(behaviors, EnumerateBehaviors(filter.AgencyName))));
            return result;
        }
    }
    private static System.Collections.Generic.IEnumerable<RecommendationFormatter> EnumerateBehaviors(string agency)
    {
        {
            System.Collections.Generic.IEnumerable<RecommendationFormatter> behaviors = System.Array.Empty<RecommendationFormatter>();
            if (agency == StringTable.Lookup(114296395) || agency == StringTable.Lookup(114296400))
            {
                behaviors = System.Linq.Enumerable.Concat<RecommendationFormatter>(behaviors, System.Array.AsReadOnly<RecommendationFormatter>(new RecommendationFormatter[]{new RecommendationFormatter(StringTable.Lookup(114296552), StringTable.Lookup(114314312), StringTable.Lookup(114357071), false, 15.75, double.PositiveInfinity, false, StringTable.Lookup(114294441), StringTable.Lookup(114944182)), new RecommendationFormatter(StringTable.Lookup(114296560), StringTable.Lookup(114314321), StringTable.Lookup(114357075), false, 9.84, double.PositiveInfinity, false, StringTable.Lookup(114294330), StringTable.Lookup(114942002)), new RecommendationFormatter(StringTable.Lookup(114296573), StringTable.Lookup(114314343), StringTable.Lookup(114357093), false, double.PositiveInfinity, 0.28, false, StringTable.Lookup(114294350), StringTable.Lookup(114940454))}));
                if (agency == StringTable.Lookup(114296400))
                {
                    return behaviors;
                }
                return System.Linq.Enumerable.Concat<RecommendationFormatter>(behaviors, System.Array.AsReadOnly<RecommendationFormatter>(new RecommendationFormatter[]{new RecommendationFormatter(StringTable.Lookup(114296581), StringTable.Lookup(114314375), StringTable.Lookup(114357097), false, 4.92, double.PositiveInfinity, false, StringTable.Lookup(114293234), StringTable.Lookup(114941485)), new RecommendationFormatter(StringTable.Lookup(114312369), StringTable.Lookup(114312378), StringTable.Lookup(114312390), false, double.PositiveInfinity, 19.69, false, StringTable.Lookup(114294759), StringTable.Lookup(114941912))}));
            }
            if (agency == StringTable.Lookup(114356353) || agency == StringTable.Lookup(114356535) || agency == StringTable.Lookup(114356768) || agency == StringTable.Lookup(114357150))
            {
                return System.Array.AsReadOnly(new RecommendationFormatter[]{CreateFromFeet(StringTable.Lookup(114356788), StringTable.Lookup(114357171), 3.28), CreateFromFeet(StringTable.Lookup(114356795), StringTable.Lookup(114357179), 6.56), CreateFromFeet(StringTable.Lookup(114356803), StringTable.Lookup(114357185), 13.12), CreateFromFeet(StringTable.Lookup(114356811), StringTable.Lookup(114357192), 19.69), CreateFromFeet(StringTable.Lookup(114356820), StringTable.Lookup(114357200), 26.25), CreateFromFeet(StringTable.Lookup(114356829), StringTable.Lookup(114357206), 32.81), CreateFromFeet(StringTable.Lookup(114356835), StringTable.Lookup(114357212), 39.37), CreateFromFeet(StringTable.Lookup(114356840), StringTable.Lookup(114357219), 45.93), CreateFromFeet(StringTable.Lookup(114356845), StringTable.Lookup(114357226), 52.49), CreateFromFeet(StringTable.Lookup(114356849), StringTable.Lookup(114357233), 57.41), CreateFromFeet(StringTable.Lookup(114356853), StringTable.Lookup(114357240), 59.06), CreateFromFeet(StringTable.Lookup(114356858), StringTable.Lookup(114357248), 64.96), CreateFromFeet(StringTable.Lookup(114356863), StringTable.Lookup(114357256), 66.27), CreateFromFeet(StringTable.Lookup(114356867), StringTable.Lookup(114357263), 72.18), CreateFromFeet(StringTable.Lookup(114356871), StringTable.Lookup(114357272), 73.49), CreateFromFeet(StringTable.Lookup(114356875), StringTable.Lookup(114357279), 75.13), CreateFromFeet(StringTable.Lookup(114356879), StringTable.Lookup(114357287), 78.74), CreateFromFeet(StringTable.Lookup(114356883), StringTable.Lookup(114357296), 82.02), CreateFromFeet(StringTable.Lookup(114356888), StringTable.Lookup(114357306), 97.79), CreateFromFeet(StringTable.Lookup(114356892), StringTable.Lookup(114357318), 101.38), CreateFromFeet(StringTable.Lookup(114356896), StringTable.Lookup(114357324), 120.67), CreateFromFeet(StringTable.Lookup(114356899), StringTable.Lookup(114357331), 170.60), CreateFromFeet(StringTable.Lookup(114356902), StringTable.Lookup(114357337), 180.45), CreateFromFeet(StringTable.Lookup(114356905), StringTable.Lookup(114357345), 184.71)});
            }
            if (agency == StringTable.Lookup(114356594) || agency == StringTable.Lookup(114357385))
            {
                return System.Array.AsReadOnly(new RecommendationFormatter[]{CreateBehavior(StringTable.Lookup(114944255), StringTable.Lookup(114357412), false, 10.0, 64.0, false, StringTable.Lookup(114294971), StringTable.Lookup(114943325)), CreateBehavior(StringTable.Lookup(114944072), StringTable.Lookup(114357424), true, 20.0, 72.0, false, StringTable.Lookup(114295176), StringTable.Lookup(114940555))});
            }
            if (agency == StringTable.Lookup(114360301) || agency == StringTable.Lookup(114360069))
            {
                return System.Linq.Enumerable.Concat<RecommendationFormatter>(behaviors, System.Array.AsReadOnly<RecommendationFormatter>(new RecommendationFormatter[]{new RecommendationFormatter(StringTable.Lookup(114360423), StringTable.Lookup(114360439), StringTable.Lookup(114360456), false, 16.4, double.PositiveInfinity, false, StringTable.Lookup(114295195), gk.tsm(5420, StringTable.Lookup(114942723))), new RecommendationFormatter(StringTable.Lookup(114360505), StringTable.Lookup(114360521), StringTable.Lookup(114360531), false, 16.4, double.PositiveInfinity, false, StringTable.Lookup(114295195), gk.tsm(5586, StringTable.Lookup(114942731))), new RecommendationFormatter(StringTable.Lookup(114360565), StringTable.Lookup(114360588), StringTable.Lookup(114360597), false, 13.12, double.PositiveInfinity, false, StringTable.Lookup(114295195), gk.tsm(3545, StringTable.Lookup(114942735)) + System.Environment.NewLine + gk.tsm(3749, StringTable.Lookup(114942739))), new RecommendationFormatter(StringTable.Lookup(114360636), StringTable.Lookup(114360657), StringTable.Lookup(114360664), true, 13.12, double.PositiveInfinity, true, StringTable.Lookup(114294318), StringTable.Lookup(114942811)), new RecommendationFormatter(StringTable.Lookup(114360704), StringTable.Lookup(114360722), StringTable.Lookup(114360736), false, 13.12, double.PositiveInfinity, false, StringTable.Lookup(114295195), gk.tsm(3974, StringTable.Lookup(114942769)) + System.Environment.NewLine + gk.tsm(4150, StringTable.Lookup(114942773)) + System.Environment.NewLine + gk.tsm(3890, StringTable.Lookup(114942777)))}));
            }
            if (agency == StringTable.Lookup(114296544) || agency == StringTable.Lookup(114296552) || agency == StringTable.Lookup(114296560) || agency == StringTable.Lookup(114296573) || agency == StringTable.Lookup(114296581) || agency == StringTable.Lookup(114312369) || agency == StringTable.Lookup(114296390) || agency == StringTable.Lookup(114356312) || agency == StringTable.Lookup(114360215))
            {
                return System.Array.Empty<RecommendationFormatter>();
            }
            throw new System.ArgumentException(StringTable.Lookup(114356235), StringTable.Lookup(114357108));
        }
    }
    private static RecommendationFormatter CreateFromFeet(string name, string unit, double feet)
    {
        return new RecommendationFormatter(name, name, unit, true, default(double?), default(double?), false, StringTable.Lookup(114294909), StringTable.Lookup(114357479) + RecommendationFormatter.FormatNumber(feet * 0.3048) + StringTable.Lookup(114357486) + RecommendationFormatter.FormatNumber(feet) + StringTable.Lookup(114357502));
    }
    private static RecommendationFormatter CreateBehavior(string name, string unit, bool noRange, double min, double max, bool metric, string title, string description)
    {
        string behaviorName = name; string behaviorGroup = name; string behaviorUnit = unit; bool isMetric = metric; double? none, minimum; if (!noRange)
        {
            minimum = min;
        }
        else
        {
            none = default(double?);
            minimum = none;
        }
        double? maximum; if (!noRange)
        {
            maximum = max;
        }
        else
        {
            none = default(double?);
            maximum = none;
        } return new RecommendationFormatter(behaviorName, behaviorGroup, behaviorUnit, isMetric, minimum, maximum, false, title, description);
    }
    private static RecommendationFormatter CreateNamed(string unit, string description)
    {
        return new RecommendationFormatter(null, null, unit, false, default(double?), default(double?), false, null, description ?? StringTable.Lookup(114296566));
    }
    public static void SaveBehaviors(VHelper.Properties.Settings settings, string agency, bool alternative)
    {
        foreach (RecommendationFormatter behavior in BuildBehaviors(agency, alternative))
        {
            bool skip = behavior.GetName() == null || !behavior.GetMinMeters().HasValue; if (skip)
            {
                continue;
            }
            settings[behavior.GetName() + StringTable.Lookup(114312716)] = behavior.GetMinMeters().Value;
            bool hasMax = behavior.GetMaxMeters().HasValue; if (hasMax)
            {
                settings[behavior.GetName() + StringTable.Lookup(114312733)] = behavior.GetMaxMeters().Value;
            }
            bool switchable = behavior.GetName() == StringTable.Lookup(114296514) || behavior.GetName() == StringTable.Lookup(114314559); if (switchable)
            {
                settings[behavior.GetName() + StringTable.Lookup(114296520)] = !behavior.GetMaxMeters().HasValue;
                settings[behavior.GetName() + StringTable.Lookup(114312814)] = behavior.HasAlternate();
            }
        }
    }
    public static void ApplyToNetwork(VHelper.VISSIMNetwork network)
    {
        bool missing = network == null; if (missing)
        {
            return;
        }
        VHelper.Properties.Settings settings = VHelper.Properties.Settings.Default;
        string suffix, note;
        bool setAlternate;
        foreach (VHelper.VISSIMDrivingBehavior behaviorType in network.DrivingBehaviorTypes.Values)
        {
            foreach (RecommendationFormatter preset in PresetBehaviors)
            {
                bool switchable = preset.GetName() == StringTable.Lookup(114296514) || preset.GetName() == StringTable.Lookup(114314559);
                bool unlimited = switchable && (bool)settings[preset.GetName() + StringTable.Lookup(114296520)]; bool alternate = switchable && (bool)settings[preset.GetName() + StringTable.Lookup(114312814)]; double factor = preset.IsMetric() && network.ShortDistanceUnit == 1 ? UnitConverter.gml(1) : 1;
                double minimum = (double)settings[preset.GetName() + StringTable.Lookup(114312716)] * factor;
                double maximum = unlimited ? double.PositiveInfinity : (double)settings[preset.GetName() + StringTable.Lookup(114312733)] * factor;
                var type = typeof(VHelper.VISSIMDrivingBehavior);
                type.GetProperty(preset.GetGroup() + StringTable.Lookup(114312562)).SetValue(behaviorType, minimum);
                type.GetProperty(preset.GetGroup() + StringTable.Lookup(114312514)).SetValue(behaviorType, maximum);
                setAlternate = switchable;
                if (setAlternate)
                {
                    type.GetProperty(preset.GetGroup() + StringTable.Lookup(114312475)).SetValue(behaviorType, alternate);
                }
                suffix = preset.GetUnitSuffix().Length == 0 ? string.Empty : StringTable.Lookup(114327192) + (preset.IsMetric() && network.ShortDistanceUnit == 1 ? preset.GetUnitSuffix().Replace(StringTable.Lookup(114314372), StringTable.Lookup(114296352)) : preset.GetUnitSuffix());
                var noteProperty = type.GetProperty(preset.GetGroup() + StringTable.Lookup(114312872));
                note = System.Text.RegularExpressions.Regex.Replace((string)noteProperty.GetValue(behaviorType) ?? string.Empty, StringTable.Lookup(114357458), string.Empty);
                noteProperty.SetValue(behaviorType, note + System.Environment.NewLine + StringTable.Lookup(114357296) + RecommendationFormatter.FormatValueText(minimum, unlimited ? default(double?) : maximum, alternate) + suffix);
            }
        }
    }
    [System.Serializable]
    private sealed partial class AgencyKeySelector
    {
        public static readonly DrivingBehaviorPresets.AgencyKeySelector Instance = new DrivingBehaviorPresets.AgencyKeySelector();
        public AgencyKeySelector()
        {
        }
    }
    private sealed partial class AgencyFilter
    {
        public string AgencyName;
        public AgencyFilter()
        {
        }
    }
}
public sealed class SignalIndexBuffers : ComponentBase
{
    private int[] starts;
    private int[] ends;
    private int[] durations;
    private int[] index;
    public SignalIndexBuffers()
    {
        starts = new int[16];
        ends = new int[16];
        durations = new int[16];
        index = new int[16];
    }
    public int[] Starts()
    {
        return starts;
    }
    internal void Starts(int[] value)
    {
        starts = value;
    }
    public int[] Ends()
    {
        return ends;
    }
    internal void Ends(int[] value)
    {
        ends = value;
    }
    public int[] Durations()
    {
        return durations;
    }
    internal void Durations(int[] value)
    {
        durations = value;
    }
    public int[] Index
    {
        get
        {
            return index;
        }
        internal set
        {
            index = value;
        }
    }
    internal override void Initialize()
    {
        System.Array.Clear(starts, 0, starts.Length);
        System.Array.Clear(ends, 0, ends.Length);
        System.Array.Clear(durations, 0, durations.Length);
        System.Array.Clear(index, 0, index.Length);
    }
}
/// <summary>
/// The names another version of the polygon drawer gave its members; they forward to the ones in
/// PolygonDrawer.cs.
/// </summary>
internal sealed partial class PolygonDrawer
{
    internal System.Collections.Generic.List<System.Windows.Point> GetPoints() => GetVertices();

    internal bool IsActive() => IsDrawing();

    internal void AddPoint(System.Windows.Point point) => AddVertex(point);

    internal void RemoveLastPoint() => UndoVertex();

    internal string BuildPolygonString() => ExportPolygons();

    internal static string ValidatePoints(System.Collections.Generic.IList<System.Windows.Point> points) => ValidateRing(points);
}
internal sealed partial class SignalPhase
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string sgName;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int brpPosition;
    public string SGName
    {
        get
        {
            return sgName;
        }
        set
        {
            sgName = value;
        }
    }
    public int BRPPosition
    {
        get
        {
            return brpPosition;
        }
        set
        {
            brpPosition = value;
        }
    }
}
