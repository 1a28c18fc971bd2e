/*
 * Holds one driving-behavior record as a flat set of settable properties, each already filled with
 * a starting value when the object is built. Many numeric parameters come as a family that shares
 * a name prefix: the working value, hard _Min/_Max limits, a _Default equal to the starting value,
 * a narrower _RangeMin/_RangeMax band and a _Description text. The class has no logic that ties
 * these together, so nothing here clamps a value or checks it against its band or limits. Every
 * string property starts from StringTable.Lookup, so each new instance calls it once per string
 * property.
 */
using System.Collections.Generic;

namespace VHelper
{
    /// <summary>
    /// A class to store VISSIM driving behaviors
    /// </summary>
    public class VISSIMDrivingBehavior
    {
        /// <summary>
        /// Name, ID and Capacity are the three values that ToString formats, and they start as a
        /// table string, 3 and 0.
        /// </summary>
        public string Name { get; set; } = StringTable.Lookup(114460120);

        public int ID { get; set; } = 3;

        public int Capacity { get; set; } = 0;

        public string lnChgRule { get; set; } = StringTable.Lookup(114295742);

        /// <summary>
        /// Decelerations in this class are held as negatives, so a _Max of 0.0 is the gentlest
        /// bound and a _Min of -10.0 the hardest. The band -4.572..-3.6576 lies inside those limits
        /// and contains the default -4.0.
        /// </summary>
        public double maxDecelOwn { get; set; } = -4.0;

        public double maxDecelOwn_Min { get; set; } = -10.0;

        public double maxDecelOwn_Max { get; set; } = 0.0;

        public double maxDecelOwn_Default { get; set; } = -4.0;

        public double maxDecelOwn_RangeMin { get; set; } = -4.572;

        public double maxDecelOwn_RangeMax { get; set; } = -3.6576;

        public string maxDecelOwn_Description { get; set; } = StringTable.Lookup(114459908);

        /// <summary>
        /// Same layout as maxDecelOwn, with the default -3.0 inside the band -3.6576..-2.4384.
        /// </summary>
        public double maxDecelTrail { get; set; } = -3.0;

        public double maxDecelTrail_Min { get; set; } = -10.0;

        public double maxDecelTrail_Max { get; set; } = 0.0;

        public double maxDecelTrail_Default { get; set; } = -3.0;

        public double maxDecelTrail_RangeMin { get; set; } = -3.6576;

        public double maxDecelTrail_RangeMax { get; set; } = -2.4384;

        public string maxDecelTrail_Description { get; set; } = StringTable.Lookup(114459929);

        /// <summary>
        /// The default -1.0 falls inside the band -3.6576..-0.762, which is itself within the
        /// -10.0..0.0 limits.
        /// </summary>
        public double accDecelOwn { get; set; } = -1.0;

        public double accDecelOwn_Min { get; set; } = -10.0;

        public double accDecelOwn_Max { get; set; } = 0.0;

        public double accDecelOwn_Default { get; set; } = -1.0;

        public double accDecelOwn_RangeMin { get; set; } = -3.6576;

        public double accDecelOwn_RangeMax { get; set; } = -0.762;

        public string accDecelOwn_Description { get; set; } = StringTable.Lookup(114460025);

        /// <summary>
        /// The default -0.5 sits just inside the band's upper end of -0.4572, a margin of only
        /// about 0.04, so a small change to either value can put the default outside its own band.
        /// </summary>
        public double accDecelTrail { get; set; } = -0.5;

        public double accDecelTrail_Min { get; set; } = -10.0;

        public double accDecelTrail_Max { get; set; } = 0.0;

        public double accDecelTrail_Default { get; set; } = -0.5;

        public double accDecelTrail_RangeMin { get; set; } = -3.6576;

        public double accDecelTrail_RangeMax { get; set; } = -0.4572;

        public string accDecelTrail_Description { get; set; } = StringTable.Lookup(114459993);

        /// <summary>
        /// The Own and Trail reduction-distance families carry identical numbers (limits 0..300,
        /// band 100..250, default 200), but they are separate properties, so changing one leaves
        /// the other as it is.
        /// </summary>
        public double decelRedDistOwn { get; set; } = 200.0;

        public double decelRedDistOwn_Min { get; set; } = 0.0;

        public double decelRedDistOwn_Max { get; set; } = 300.0;

        public double decelRedDistOwn_Default { get; set; } = 200.0;

        public double decelRedDistOwn_RangeMin { get; set; } = 100.0;

        public double decelRedDistOwn_RangeMax { get; set; } = 250.0;

        public string decelRedDistOwn_Description { get; set; } = StringTable.Lookup(114460292);

        public double decelRedDistTrail { get; set; } = 200.0;

        public double decelRedDistTrail_Min { get; set; } = 0.0;

        public double decelRedDistTrail_Max { get; set; } = 300.0;

        public double decelRedDistTrail_Default { get; set; } = 200.0;

        public double decelRedDistTrail_RangeMin { get; set; } = 100.0;

        public double decelRedDistTrail_RangeMax { get; set; } = 250.0;

        public string decelRedDistTrail_Description { get; set; } = StringTable.Lookup(114460395);

        /// <summary>
        /// This parameter has only a value, a default and a description, with no limits or band;
        /// freeDrivTm below has no description either.
        /// </summary>
        public double diffusTm { get; set; } = 60.0;

        public double diffusTm_Default { get; set; } = 60.0;

        public string diffusTm_Description { get; set; } = StringTable.Lookup(114295300);

        public double minHdwy { get; set; } = 0.5;

        public double minHdwy_Min { get; set; } = 0.0;

        public double minHdwy_Max { get; set; } = 2.0;

        public double minHdwy_Default { get; set; } = 0.5;

        /// <summary>
        /// The band's lower end is written as a product: 0.25 * 1.8288 evaluates to 0.4572. That
        /// gives a band of 0.4572..0.6096 with the default 0.5 inside, while the hard limits 0..2.0
        /// are far wider.
        /// </summary>
        public double minHdwy_RangeMin { get; set; } = 0.25 * 1.8288;

        public double minHdwy_RangeMax { get; set; } = 0.6096;

        public string minHdwy_Description { get; set; } = StringTable.Lookup(114460381);

        public double freeDrivTm { get; set; } = 11.0;

        public double freeDrivTm_Default { get; set; } = 11.0;

        /// <summary>
        /// Here the band's upper end 1.0 equals _Max, so the top of the band and the hard limit
        /// coincide.
        /// </summary>
        public double safDistFactLnChg { get; set; } = 0.6;

        public double safDistFactLnChg_Min { get; set; } = 0.0;

        public double safDistFactLnChg_Max { get; set; } = 1.0;

        public double safDistFactLnChg_Default { get; set; } = 0.6;

        public double safDistFactLnChg_RangeMin { get; set; } = 0.1;

        public double safDistFactLnChg_RangeMax { get; set; } = 1.0;

        public string safDistFactLnChg_Description { get; set; } = StringTable.Lookup(114295702);

        /// <summary>
        /// The default -3.0 lies inside the band -6.096..-2.4384.
        /// </summary>
        public double coopDecel { get; set; } = -3.0;

        public double coopDecel_Min { get; set; } = -10.0;

        public double coopDecel_Max { get; set; } = 0.0;

        public double coopDecel_Default { get; set; } = -3.0;

        public double coopDecel_RangeMin { get; set; } = -6.096;

        public double coopDecel_RangeMax { get; set; } = -2.4384;

        public string coopDecel_Description { get; set; } = StringTable.Lookup(114295807);

        /// <summary>
        /// coopLnChg is a plain bool with no default companion, while the two tuning values after
        /// it carry defaults but no limits, band or description.
        /// </summary>
        public bool coopLnChg { get; set; } = false;

        public double coopLnChgCollTm { get; set; } = 10.0;

        public double coopLnChgCollTm_Default { get; set; } = 10.0;

        public double coopLnChgSpeedDiff { get; set; } = 10.8;

        public double coopLnChgSpeedDiff_Default { get; set; } = 10.8;

        /// <summary>
        /// The three zipper properties are nullable and have no initializer, so, unlike every other
        /// property here, they start as null and any reader must handle a missing value.
        /// </summary>
        public bool? zipper { get; set; }

        public double? zipperMinSpeed { get; set; }

        public int? zipperOvtTmDistr { get; set; }

        /// <summary>
        /// These boolean parameters pair only with _Default and _Description, since a bool has no
        /// limits or band.
        /// </summary>
        public bool ovtRedSpeedAreas { get; set; } = false;

        public bool ovtRedSpeedAreas_Default { get; set; } = false;

        public string ovtRedSpeedAreas_Description { get; set; } = StringTable.Lookup(114460219);

        public bool advMerg { get; set; } = true;

        public bool advMerg_Default { get; set; } = true;

        public string advMerg_Description { get; set; } = StringTable.Lookup(114460584);

        public bool vehRoutDecLookAhead { get; set; } = true;

        public bool vehRoutDecLookAhead_Default { get; set; } = true;

        public string vehRoutDecLookAhead_Description { get; set; } = StringTable.Lookup(114460562);

        /// <summary>
        /// From here through useImplicStoch, and for carFollowModType, each property has just its
        /// starting value, with no default, limits, band or description to compare against.
        /// </summary>
        public bool rearCorr { get; set; } = false;

        public double rearCorrMaxSpeed { get; set; } = 3.0;

        public double rearCorrStart { get; set; } = 1.0;

        public double rearCorrEnd { get; set; } = 10.0;

        public double lookAheadDistMin { get; set; } = 0.0;

        public double lookAheadDistMax { get; set; } = 250.0;

        public int numInteractObj { get; set; } = 2;

        public int numInteractVeh { get; set; } = 99;

        public double lookBackDistMin { get; set; } = 0.0;

        public double lookBackDistMax { get; set; } = 150.0;

        public bool recovSlow { get; set; } = false;

        public double recovSpeed { get; set; } = 0.6;

        public double recovAcc { get; set; } = 0.4;

        public double recovSafDist { get; set; } = 1.1;

        public double recovDist { get; set; } = 2000.0;

        public bool jerkLimit { get; set; } = true;

        public double incrsAccel { get; set; } = 1.0;

        public double sleepDur { get; set; } = 0.0;

        public double sleepProb { get; set; } = 0.0;

        public double distractProb { get; set; } = 0.0;

        public bool standDistIsFix { get; set; } = false;

        public double standDist { get; set; } = 0.5;

        public bool enforcAbsBrakDist { get; set; } = false;

        public bool useImplicStoch { get; set; } = true;

        public string carFollowModType { get; set; } = StringTable.Lookup(114314610);
        /// <summary>
        /// A cycle-track behavior: it gets its own defaults and is never matched to a car-following preset.
        /// </summary>
        public bool IsCycleTrackKind { get; set; }

        /// <summary>
        /// Only w74ax and w99cc0 carry a RangeMinExclusive flag, and both start false. The band
        /// 1.0..2.0 has its upper end equal to the default 2.0.
        /// </summary>
        public double w74ax { get; set; } = 2.0;

        public bool w74ax_RangeMinExclusive { get; set; } = false;

        public double w74ax_Min { get; set; } = 0.0;

        public double w74ax_Max { get; set; } = 5.0;

        public double w74ax_Default { get; set; } = 2.0;

        public double w74ax_RangeMin { get; set; } = 1.0;

        public double w74ax_RangeMax { get; set; } = 2.0;

        public string w74ax_Description { get; set; } = StringTable.Lookup(114295287);

        public double w74bxAdd { get; set; } = 2.0;

        public double w74bxAdd_Min { get; set; } = 0.0;

        public double w74bxAdd_Max { get; set; } = 5.0;

        public double w74bxAdd_Default { get; set; } = 2.0;

        /// <summary>
        /// The band 2.0..2.2 starts exactly at the default 2.0, so the default sits on its lower
        /// edge.
        /// </summary>
        public double w74bxAdd_RangeMin { get; set; } = 2.0;

        public double w74bxAdd_RangeMax { get; set; } = 2.2;

        public string w74bxAdd_Description { get; set; } = StringTable.Lookup(114295253);

        public double w74bxMult { get; set; } = 3.0;

        public double w74bxMult_Min { get; set; } = 0.0;

        public double w74bxMult_Max { get; set; } = 5.0;

        public double w74bxMult_Default { get; set; } = 3.0;

        public double w74bxMult_RangeMin { get; set; } = 2.8;

        public double w74bxMult_RangeMax { get; set; } = 3.3;

        public string w74bxMult_Description { get; set; } = StringTable.Lookup(114460630);

        /// <summary>
        /// The band's upper end 10.0 equals _Max, so the band reaches the hard limit. The lower end
        /// 1.3716 is above the default 1.5 minus 0.2.
        /// </summary>
        public double w99cc0 { get; set; } = 1.5;

        public bool w99cc0_RangeMinExclusive { get; set; } = false;

        public double w99cc0_Min { get; set; } = 0.0;

        public double w99cc0_Max { get; set; } = 10.0;

        public double w99cc0_Default { get; set; } = 1.5;

        public double w99cc0_RangeMin { get; set; } = 1.3716;

        public double w99cc0_RangeMax { get; set; } = 10.0;

        public string w99cc0_Description { get; set; } = StringTable.Lookup(114460473);

        /// <summary>
        /// w99cc1Distr is an int kept apart from the double w99cc1, and it starts at -1.
        /// </summary>
        public int w99cc1Distr { get; set; } = -1;

        public double w99cc1 { get; set; } = 0.9;

        public double w99cc1_Min { get; set; } = 0.0;

        public double w99cc1_Max { get; set; } = 5.0;

        public double w99cc1_Default { get; set; } = 0.9;

        public double w99cc1_RangeMin { get; set; } = 0.8;

        public double w99cc1_RangeMax { get; set; } = 1.5;

        public string w99cc1_Description { get; set; } = StringTable.Lookup(114460522);

        public double w99cc2 { get; set; } = 4.0;

        public double w99cc2_Min { get; set; } = 0.0;

        public double w99cc2_Max { get; set; } = 18.00;

        public double w99cc2_Default { get; set; } = 4.0;

        public double w99cc2_RangeMin { get; set; } = 2.0;

        public double w99cc2_RangeMax { get; set; } = 12.0;

        public string w99cc2_Description { get; set; } = StringTable.Lookup(114460502);

        public double w99cc3 { get; set; } = -8.0;

        public double w99cc3_Default { get; set; } = -8.0;

        public string w99cc3_Description { get; set; } = StringTable.Lookup(114522295);

        /// <summary>
        /// w99cc4 has limits of -1..0 but no band. Its default -0.35 is the negative of w99cc5's
        /// default 0.35, yet the two are stored independently.
        /// </summary>
        public double w99cc4 { get; set; } = -0.35;

        public double w99cc4_Default { get; set; } = -0.35;

        public double w99cc4_Min { get; set; } = -1;

        public double w99cc4_Max { get; set; } = 0;

        public string w99cc4_Description { get; set; } = StringTable.Lookup(114522270);

        public double w99cc5 { get; set; } = 0.35;

        public double w99cc5_Default { get; set; } = 0.35;

        public string w99cc5_Description { get; set; } = StringTable.Lookup(114522308);

        public double w99cc6 { get; set; } = 11.44;

        public double w99cc6_Default { get; set; } = 11.44;

        public string w99cc6_Description { get; set; } = StringTable.Lookup(114522154);

        public double w99cc7 { get; set; } = 0.25;

        public double w99cc7_Default { get; set; } = 0.25;

        public string w99cc7_Description { get; set; } = StringTable.Lookup(114522133);

        public double w99cc8 { get; set; } = 3.50;

        public double w99cc8_Default { get; set; } = 3.50;

        public string w99cc8_Description { get; set; } = StringTable.Lookup(114522230);

        public double w99cc9 { get; set; } = 1.5;

        public double w99cc9_Default { get; set; } = 1.5;

        public string w99cc9_Description { get; set; } = StringTable.Lookup(114522192);

        /// <summary>
        /// Each instance gets its own empty list, so entries can be added at once. The public
        /// setter can still replace the list, including with null.
        /// </summary>
        public List<VISSIMVehClassFollowingBehavior> VehClassFollowing { get; set; } = new List<VISSIMVehClassFollowingBehavior>();

        /// <summary>
        /// This ignores instance state and returns the same StringTable entry for every object.
        /// </summary>
        public string ToTitleString() => StringTable.Lookup(114522557);

        public override string ToString()
        {
            // string.Format gets ID, Name and Capacity as arguments 0, 1 and 2, and the looked-up
            // format string decides where each appears. A placeholder index above 2 in that string
            // would make string.Format throw FormatException. A fresh instance passes 3, its table
            // name and 0.
            return string.Format(StringTable.Lookup(114522518), ID, Name, Capacity);
        }
    }
}
