/*
 * Post-processes loaded network data and converts coordinates, as one part of the partial
 * VISSIMNetwork class. ApplyDrivingBehaviorSettings edits every entry of DrivingBehaviorTypes in
 * place. It picks reduction-distance defaults, takes w99cc1 from a time distribution, copies range
 * bounds from application settings, converts length-based values to feet when ShortDistanceUnit is
 * 1, and then appends value, default and range lines to each parameter's description text.
 * CollectNodeEvalResults filters queue-counter records by node and start time.
 * AddVehicleRecordDistance builds per-vehicle distance-over-time tables along a path. LatLongToXY
 * projects latitude and longitude with spherical Mercator and maps the result into network
 * coordinates, using RoundToScale to align the x value with the reference point.
 */
using System;
using System.Collections.Generic;

namespace VHelper
{
    public partial class VISSIMNetwork
    {
        /// <summary>
        /// Changes the behaviors it reads and keeps no record of having run. A second call would
        /// convert the same values to feet again and append the description lines a second time, so
        /// it must run once per loaded set of behaviors. Inside the loop the order matters: w99cc1
        /// is set before its description is built, and the ranges are copied from settings before
        /// the unit conversion, so both show up in the converted numbers and in the text.
        /// </summary>
        private void ApplyDrivingBehaviorSettings()
        {
            // Assigned from behavior before each description update, so it always refers to the
            // same object being edited. The loop flags below are reused for each behavior.
            VISSIMDrivingBehavior entry;
            int distributionNo;
            bool matchesModel, hasDistribution, distributionExists, convertUnits;
            foreach (VISSIMDrivingBehavior behavior in DrivingBehaviorTypes.Values)
            {
                // Compares the car-following model name with a string-table entry, culture-aware
                // and ignoring case. A null carFollowModType does not match, so it falls into the
                // else branch.
                matchesModel = string.Equals(behavior.carFollowModType, StringTable.Lookup(114314610), System.StringComparison.CurrentCultureIgnoreCase);
                if (matchesModel)
                {
                    // Only the defaults of the two reduction distances are set here. A behavior
                    // whose model matches gets 200 for both, and every other behavior gets 100.
                    // The current values decelRedDistOwn and decelRedDistTrail are left as loaded.
                    behavior.decelRedDistOwn_Default = 200d;
                    behavior.decelRedDistTrail_Default = 200d;
                }
                else
                {
                    behavior.decelRedDistOwn_Default = 100d;
                    behavior.decelRedDistTrail_Default = 100d;
                }
                // A w99cc1Distr of -1 means no distribution is linked. Any other number is looked
                // up in TimeDistributions.
                distributionNo = behavior.w99cc1Distr;
                hasDistribution = !(distributionNo == -1);
                if (hasDistribution)
                {
                    distributionExists = TimeDistributions.ContainsKey(distributionNo);
                    // If the number is not a key in TimeDistributions, w99cc1 keeps the value it
                    // was loaded with and no error is raised.
                    if (distributionExists)
                    {
                        // The value returned by the distribution's GetCentralValue replaces
                        // w99cc1. This happens before the w99cc1 description is built below, so
                        // the description shows the new number.
                        behavior.w99cc1 = TimeDistributions[distributionNo].GetCentralValue();
                    }
                }
                // Range bounds come from the application settings and overwrite whatever each
                // behavior held. Every behavior therefore gets identical bounds. For the
                // length-based parameters these bounds are converted below together with the
                // values, so the settings must hold them in meters.
                behavior.w99cc0_RangeMin = VHelper.Properties.Settings.Default.CC0RangeMin;
                behavior.w99cc0_RangeMax = VHelper.Properties.Settings.Default.CC0RangeMax;
                behavior.w99cc1_RangeMin = VHelper.Properties.Settings.Default.CC1RangeMin;
                behavior.w99cc1_RangeMax = VHelper.Properties.Settings.Default.CC1RangeMax;
                behavior.w99cc2_RangeMin = VHelper.Properties.Settings.Default.CC2RangeMin;
                behavior.w99cc2_RangeMax = VHelper.Properties.Settings.Default.CC2RangeMax;
                behavior.w74ax_RangeMin = VHelper.Properties.Settings.Default.w74axRangeMin;
                behavior.w74ax_RangeMax = VHelper.Properties.Settings.Default.w74axRangeMax;
                behavior.w74bxAdd_RangeMin = VHelper.Properties.Settings.Default.w74bxAddRangeMin;
                behavior.w74bxAdd_RangeMax = VHelper.Properties.Settings.Default.w74bxAddRangeMax;
                behavior.w74bxMult_RangeMin = VHelper.Properties.Settings.Default.w74bxMultRangeMin;
                behavior.w74bxMult_RangeMax = VHelper.Properties.Settings.Default.w74bxMultRangeMax;
                behavior.maxDecelOwn_RangeMin = VHelper.Properties.Settings.Default.maxDecelOwnRangeMin;
                behavior.maxDecelOwn_RangeMax = VHelper.Properties.Settings.Default.maxDecelOwnRangeMax;
                behavior.maxDecelTrail_RangeMin = VHelper.Properties.Settings.Default.maxDecelTrailRangeMin;
                behavior.maxDecelTrail_RangeMax = VHelper.Properties.Settings.Default.maxDecelTrailRangeMax;
                behavior.accDecelOwn_RangeMin = VHelper.Properties.Settings.Default.accDecelOwnRangeMin;
                behavior.accDecelOwn_RangeMax = VHelper.Properties.Settings.Default.accDecelOwnRangeMax;
                behavior.accDecelTrail_RangeMin = VHelper.Properties.Settings.Default.accDecelTrailRangeMin;
                behavior.accDecelTrail_RangeMax = VHelper.Properties.Settings.Default.accDecelTrailRangeMax;
                behavior.decelRedDistOwn_RangeMin = VHelper.Properties.Settings.Default.decelRedDistOwnRangeMin;
                behavior.decelRedDistOwn_RangeMax = VHelper.Properties.Settings.Default.decelRedDistOwnRangeMax;
                behavior.decelRedDistTrail_RangeMin = VHelper.Properties.Settings.Default.decelRedDistTrailRangeMin;
                behavior.decelRedDistTrail_RangeMax = VHelper.Properties.Settings.Default.decelRedDistTrailRangeMax;
                behavior.minHdwy_RangeMin = VHelper.Properties.Settings.Default.minHdwyRangeMin;
                behavior.minHdwy_RangeMax = VHelper.Properties.Settings.Default.minHdwyRangeMax;
                behavior.safDistFactLnChg_RangeMin = VHelper.Properties.Settings.Default.safDistFactLnChgRangeMin;
                behavior.safDistFactLnChg_RangeMax = VHelper.Properties.Settings.Default.safDistFactLnChgRangeMax;
                behavior.coopDecel_RangeMin = VHelper.Properties.Settings.Default.coopDecelRangeMin;
                behavior.coopDecel_RangeMax = VHelper.Properties.Settings.Default.coopDecelRangeMax;
                // ShortDistanceUnit equal to 1 selects the conversion branch. Any other value
                // leaves all numbers unconverted, and the eight descriptions inside this branch
                // then get no added lines at all.
                convertUnits = ShortDistanceUnit == 1;
                if (convertUnits)
                {
                    // Each converted parameter has all six related numbers converted in one block:
                    // value, Min, Max, Default, RangeMin and RangeMax. This keeps them in one
                    // unit, so comparisons between a value and its bounds stay meaningful. If one
                    // of the six were left out, that number would stay in meters while the others
                    // were in feet.
                    behavior.w99cc0 = UnitConverter.MetersToFeet(behavior.w99cc0);
                    behavior.w99cc0_Min = UnitConverter.MetersToFeet(behavior.w99cc0_Min);
                    behavior.w99cc0_Max = UnitConverter.MetersToFeet(behavior.w99cc0_Max);
                    behavior.w99cc0_Default = UnitConverter.MetersToFeet(behavior.w99cc0_Default);
                    behavior.w99cc0_RangeMin = UnitConverter.MetersToFeet(behavior.w99cc0_RangeMin);
                    behavior.w99cc0_RangeMax = UnitConverter.MetersToFeet(behavior.w99cc0_RangeMax);
                    entry = behavior;
                    // Appends three lines: the current value, the default, and the range
                    // min-to-max. Each number is passed to FormatPlaceholders with 2, and each
                    // piece of text comes from the string table. The description is built after
                    // the conversion, so the numbers it shows are the converted ones. The w99cc0,
                    // w99cc2, w74ax and minHdwy descriptions use one trailing entry and one range
                    // separator, while the deceleration parameters use a different pair.
                    entry.w99cc0_Description = entry.w99cc0_Description + System.Environment.NewLine + StringTable.Lookup(114320356) + FormatHelpers.FormatPlaceholders(behavior.w99cc0, 2) + StringTable.Lookup(114445623) + System.Environment.NewLine + StringTable.Lookup(114296234) + FormatHelpers.FormatPlaceholders(behavior.w99cc0_Default, 2) + StringTable.Lookup(114445623) + System.Environment.NewLine + StringTable.Lookup(114357296) + FormatHelpers.FormatPlaceholders(behavior.w99cc0_RangeMin, 2) + StringTable.Lookup(114523367) + FormatHelpers.FormatPlaceholders(behavior.w99cc0_RangeMax, 2) + StringTable.Lookup(114445623);
                    behavior.w99cc2 = UnitConverter.MetersToFeet(behavior.w99cc2);
                    behavior.w99cc2_Min = UnitConverter.MetersToFeet(behavior.w99cc2_Min);
                    behavior.w99cc2_Max = UnitConverter.MetersToFeet(behavior.w99cc2_Max);
                    behavior.w99cc2_Default = UnitConverter.MetersToFeet(behavior.w99cc2_Default);
                    behavior.w99cc2_RangeMin = UnitConverter.MetersToFeet(behavior.w99cc2_RangeMin);
                    behavior.w99cc2_RangeMax = UnitConverter.MetersToFeet(behavior.w99cc2_RangeMax);
                    entry = behavior;
                    entry.w99cc2_Description = entry.w99cc2_Description + System.Environment.NewLine + StringTable.Lookup(114320356) + FormatHelpers.FormatPlaceholders(behavior.w99cc2, 2) + StringTable.Lookup(114445623) + System.Environment.NewLine + StringTable.Lookup(114296234) + FormatHelpers.FormatPlaceholders(behavior.w99cc2_Default, 2) + StringTable.Lookup(114445623) + System.Environment.NewLine + StringTable.Lookup(114357296) + FormatHelpers.FormatPlaceholders(behavior.w99cc2_RangeMin, 2) + StringTable.Lookup(114523367) + FormatHelpers.FormatPlaceholders(behavior.w99cc2_RangeMax, 2) + StringTable.Lookup(114445623);
                    behavior.w74ax = UnitConverter.MetersToFeet(behavior.w74ax);
                    behavior.w74ax_Min = UnitConverter.MetersToFeet(behavior.w74ax_Min);
                    behavior.w74ax_Max = UnitConverter.MetersToFeet(behavior.w74ax_Max);
                    behavior.w74ax_Default = UnitConverter.MetersToFeet(behavior.w74ax_Default);
                    behavior.w74ax_RangeMin = UnitConverter.MetersToFeet(behavior.w74ax_RangeMin);
                    behavior.w74ax_RangeMax = UnitConverter.MetersToFeet(behavior.w74ax_RangeMax);
                    entry = behavior;
                    entry.w74ax_Description = entry.w74ax_Description + System.Environment.NewLine + StringTable.Lookup(114320356) + FormatHelpers.FormatPlaceholders(behavior.w74ax, 2) + StringTable.Lookup(114445623) + System.Environment.NewLine + StringTable.Lookup(114296234) + FormatHelpers.FormatPlaceholders(behavior.w74ax_Default, 2) + StringTable.Lookup(114445623) + System.Environment.NewLine + StringTable.Lookup(114357296) + FormatHelpers.FormatPlaceholders(behavior.w74ax_RangeMin, 2) + StringTable.Lookup(114523367) + FormatHelpers.FormatPlaceholders(behavior.w74ax_RangeMax, 2) + StringTable.Lookup(114445623);
                    behavior.maxDecelOwn = UnitConverter.MetersToFeet(behavior.maxDecelOwn);
                    behavior.maxDecelOwn_Min = UnitConverter.MetersToFeet(behavior.maxDecelOwn_Min);
                    behavior.maxDecelOwn_Max = UnitConverter.MetersToFeet(behavior.maxDecelOwn_Max);
                    behavior.maxDecelOwn_Default = UnitConverter.MetersToFeet(behavior.maxDecelOwn_Default);
                    behavior.maxDecelOwn_RangeMin = UnitConverter.MetersToFeet(behavior.maxDecelOwn_RangeMin);
                    behavior.maxDecelOwn_RangeMax = UnitConverter.MetersToFeet(behavior.maxDecelOwn_RangeMax);
                    entry = behavior;
                    // The maxDecelOwn, maxDecelTrail, accDecelOwn, accDecelTrail and coopDecel
                    // descriptions use the entries 114523370 and 114523389 in place of the ones
                    // used for the other converted parameters. Otherwise the text has the same
                    // three-line layout.
                    entry.maxDecelOwn_Description = entry.maxDecelOwn_Description + System.Environment.NewLine + StringTable.Lookup(114320356) + FormatHelpers.FormatPlaceholders(behavior.maxDecelOwn, 2) + StringTable.Lookup(114523370) + System.Environment.NewLine + StringTable.Lookup(114296234) + FormatHelpers.FormatPlaceholders(behavior.maxDecelOwn_Default, 2) + StringTable.Lookup(114523370) + System.Environment.NewLine + StringTable.Lookup(114357296) + FormatHelpers.FormatPlaceholders(behavior.maxDecelOwn_RangeMin, 2) + StringTable.Lookup(114523389) + FormatHelpers.FormatPlaceholders(behavior.maxDecelOwn_RangeMax, 2) + StringTable.Lookup(114523370);
                    behavior.maxDecelTrail = UnitConverter.MetersToFeet(behavior.maxDecelTrail);
                    behavior.maxDecelTrail_Min = UnitConverter.MetersToFeet(behavior.maxDecelTrail_Min);
                    behavior.maxDecelTrail_Max = UnitConverter.MetersToFeet(behavior.maxDecelTrail_Max);
                    behavior.maxDecelTrail_Default = UnitConverter.MetersToFeet(behavior.maxDecelTrail_Default);
                    behavior.maxDecelTrail_RangeMin = UnitConverter.MetersToFeet(behavior.maxDecelTrail_RangeMin);
                    behavior.maxDecelTrail_RangeMax = UnitConverter.MetersToFeet(behavior.maxDecelTrail_RangeMax);
                    entry = behavior;
                    entry.maxDecelTrail_Description = entry.maxDecelTrail_Description + System.Environment.NewLine + StringTable.Lookup(114320356) + FormatHelpers.FormatPlaceholders(behavior.maxDecelTrail, 2) + StringTable.Lookup(114523370) + System.Environment.NewLine + StringTable.Lookup(114296234) + FormatHelpers.FormatPlaceholders(behavior.maxDecelTrail_Default, 2) + StringTable.Lookup(114523370) + System.Environment.NewLine + StringTable.Lookup(114357296) + FormatHelpers.FormatPlaceholders(behavior.maxDecelTrail_RangeMin, 2) + StringTable.Lookup(114523389) + FormatHelpers.FormatPlaceholders(behavior.maxDecelTrail_RangeMax, 2) + StringTable.Lookup(114523370);
                    behavior.accDecelOwn = UnitConverter.MetersToFeet(behavior.accDecelOwn);
                    behavior.accDecelOwn_Min = UnitConverter.MetersToFeet(behavior.accDecelOwn_Min);
                    behavior.accDecelOwn_Max = UnitConverter.MetersToFeet(behavior.accDecelOwn_Max);
                    behavior.accDecelOwn_Default = UnitConverter.MetersToFeet(behavior.accDecelOwn_Default);
                    behavior.accDecelOwn_RangeMin = UnitConverter.MetersToFeet(behavior.accDecelOwn_RangeMin);
                    behavior.accDecelOwn_RangeMax = UnitConverter.MetersToFeet(behavior.accDecelOwn_RangeMax);
                    entry = behavior;
                    entry.accDecelOwn_Description = entry.accDecelOwn_Description + System.Environment.NewLine + StringTable.Lookup(114320356) + FormatHelpers.FormatPlaceholders(behavior.accDecelOwn, 2) + StringTable.Lookup(114523370) + System.Environment.NewLine + StringTable.Lookup(114296234) + FormatHelpers.FormatPlaceholders(behavior.accDecelOwn_Default, 2) + StringTable.Lookup(114523370) + System.Environment.NewLine + StringTable.Lookup(114357296) + FormatHelpers.FormatPlaceholders(behavior.accDecelOwn_RangeMin, 2) + StringTable.Lookup(114523389) + FormatHelpers.FormatPlaceholders(behavior.accDecelOwn_RangeMax, 2) + StringTable.Lookup(114523370);
                    behavior.accDecelTrail = UnitConverter.MetersToFeet(behavior.accDecelTrail);
                    behavior.accDecelTrail_Min = UnitConverter.MetersToFeet(behavior.accDecelTrail_Min);
                    behavior.accDecelTrail_Max = UnitConverter.MetersToFeet(behavior.accDecelTrail_Max);
                    behavior.accDecelTrail_Default = UnitConverter.MetersToFeet(behavior.accDecelTrail_Default);
                    behavior.accDecelTrail_RangeMin = UnitConverter.MetersToFeet(behavior.accDecelTrail_RangeMin);
                    behavior.accDecelTrail_RangeMax = UnitConverter.MetersToFeet(behavior.accDecelTrail_RangeMax);
                    entry = behavior;
                    entry.accDecelTrail_Description = entry.accDecelTrail_Description + System.Environment.NewLine + StringTable.Lookup(114320356) + FormatHelpers.FormatPlaceholders(behavior.accDecelTrail, 2) + StringTable.Lookup(114523370) + System.Environment.NewLine + StringTable.Lookup(114296234) + FormatHelpers.FormatPlaceholders(behavior.accDecelTrail_Default, 2) + StringTable.Lookup(114523370) + System.Environment.NewLine + StringTable.Lookup(114357296) + FormatHelpers.FormatPlaceholders(behavior.accDecelTrail_RangeMin, 2) + StringTable.Lookup(114523389) + FormatHelpers.FormatPlaceholders(behavior.accDecelTrail_RangeMax, 2) + StringTable.Lookup(114523370);
                    behavior.minHdwy = UnitConverter.MetersToFeet(behavior.minHdwy);
                    behavior.minHdwy_Min = UnitConverter.MetersToFeet(behavior.minHdwy_Min);
                    behavior.minHdwy_Max = UnitConverter.MetersToFeet(behavior.minHdwy_Max);
                    behavior.minHdwy_Default = UnitConverter.MetersToFeet(behavior.minHdwy_Default);
                    behavior.minHdwy_RangeMin = UnitConverter.MetersToFeet(behavior.minHdwy_RangeMin);
                    behavior.minHdwy_RangeMax = UnitConverter.MetersToFeet(behavior.minHdwy_RangeMax);
                    entry = behavior;
                    entry.minHdwy_Description = entry.minHdwy_Description + System.Environment.NewLine + StringTable.Lookup(114320356) + FormatHelpers.FormatPlaceholders(behavior.minHdwy, 2) + StringTable.Lookup(114445623) + System.Environment.NewLine + StringTable.Lookup(114296234) + FormatHelpers.FormatPlaceholders(behavior.minHdwy_Default, 2) + StringTable.Lookup(114445623) + System.Environment.NewLine + StringTable.Lookup(114357296) + FormatHelpers.FormatPlaceholders(behavior.minHdwy_RangeMin, 2) + StringTable.Lookup(114523367) + FormatHelpers.FormatPlaceholders(behavior.minHdwy_RangeMax, 2) + StringTable.Lookup(114445623);
                    behavior.coopDecel = UnitConverter.MetersToFeet(behavior.coopDecel);
                    behavior.coopDecel_Min = UnitConverter.MetersToFeet(behavior.coopDecel_Min);
                    behavior.coopDecel_Max = UnitConverter.MetersToFeet(behavior.coopDecel_Max);
                    behavior.coopDecel_Default = UnitConverter.MetersToFeet(behavior.coopDecel_Default);
                    behavior.coopDecel_RangeMin = UnitConverter.MetersToFeet(behavior.coopDecel_RangeMin);
                    behavior.coopDecel_RangeMax = UnitConverter.MetersToFeet(behavior.coopDecel_RangeMax);
                    entry = behavior;
                    entry.coopDecel_Description = entry.coopDecel_Description + System.Environment.NewLine + StringTable.Lookup(114320356) + FormatHelpers.FormatPlaceholders(behavior.coopDecel, 2) + StringTable.Lookup(114523370) + System.Environment.NewLine + StringTable.Lookup(114296234) + FormatHelpers.FormatPlaceholders(behavior.coopDecel_Default, 2) + StringTable.Lookup(114523370) + System.Environment.NewLine + StringTable.Lookup(114357296) + FormatHelpers.FormatPlaceholders(behavior.coopDecel_RangeMin, 2) + StringTable.Lookup(114523389) + FormatHelpers.FormatPlaceholders(behavior.coopDecel_RangeMax, 2) + StringTable.Lookup(114523370);
                }
                // The descriptions from here on are appended whatever the unit setting is. None of
                // these parameters is converted. w99cc1 has its own trailing entry, which is
                // appended after each number.
                entry = behavior;
                entry.w99cc1_Description = entry.w99cc1_Description + System.Environment.NewLine + StringTable.Lookup(114320356) + FormatHelpers.FormatPlaceholders(behavior.w99cc1, 2) + StringTable.Lookup(114295839) + System.Environment.NewLine + StringTable.Lookup(114296234) + FormatHelpers.FormatPlaceholders(behavior.w99cc1_Default, 2) + StringTable.Lookup(114295839) + System.Environment.NewLine + StringTable.Lookup(114357296) + FormatHelpers.FormatPlaceholders(behavior.w99cc1_RangeMin, 2) + StringTable.Lookup(114523341) + FormatHelpers.FormatPlaceholders(behavior.w99cc1_RangeMax, 2) + StringTable.Lookup(114295839);
                entry = behavior;
                // w74bxAdd, w74bxMult, the two reduction distances and safDistFactLnChg get no
                // text after their numbers. Their range separator is the entry 114315807. The
                // reduction-distance defaults shown here are the 100 or 200 chosen at the top of
                // the loop.
                entry.w74bxAdd_Description = entry.w74bxAdd_Description + System.Environment.NewLine + StringTable.Lookup(114320356) + FormatHelpers.FormatPlaceholders(behavior.w74bxAdd, 2) + System.Environment.NewLine + StringTable.Lookup(114296234) + FormatHelpers.FormatPlaceholders(behavior.w74bxAdd_Default, 2) + System.Environment.NewLine + StringTable.Lookup(114357296) + FormatHelpers.FormatPlaceholders(behavior.w74bxAdd_RangeMin, 2) + StringTable.Lookup(114315807) + FormatHelpers.FormatPlaceholders(behavior.w74bxAdd_RangeMax, 2);
                entry = behavior;
                entry.w74bxMult_Description = entry.w74bxMult_Description + System.Environment.NewLine + StringTable.Lookup(114320356) + FormatHelpers.FormatPlaceholders(behavior.w74bxMult, 2) + System.Environment.NewLine + StringTable.Lookup(114296234) + FormatHelpers.FormatPlaceholders(behavior.w74bxMult_Default, 2) + System.Environment.NewLine + StringTable.Lookup(114357296) + FormatHelpers.FormatPlaceholders(behavior.w74bxMult_RangeMin, 2) + StringTable.Lookup(114315807) + FormatHelpers.FormatPlaceholders(behavior.w74bxMult_RangeMax, 2);
                entry = behavior;
                entry.decelRedDistOwn_Description = entry.decelRedDistOwn_Description + System.Environment.NewLine + StringTable.Lookup(114320356) + FormatHelpers.FormatPlaceholders(behavior.decelRedDistOwn, 2) + System.Environment.NewLine + StringTable.Lookup(114296234) + FormatHelpers.FormatPlaceholders(behavior.decelRedDistOwn_Default, 2) + System.Environment.NewLine + StringTable.Lookup(114357296) + FormatHelpers.FormatPlaceholders(behavior.decelRedDistOwn_RangeMin, 2) + StringTable.Lookup(114315807) + FormatHelpers.FormatPlaceholders(behavior.decelRedDistOwn_RangeMax, 2);
                entry = behavior;
                entry.decelRedDistTrail_Description = entry.decelRedDistTrail_Description + System.Environment.NewLine + StringTable.Lookup(114320356) + FormatHelpers.FormatPlaceholders(behavior.decelRedDistTrail, 2) + System.Environment.NewLine + StringTable.Lookup(114296234) + FormatHelpers.FormatPlaceholders(behavior.decelRedDistTrail_Default, 2) + System.Environment.NewLine + StringTable.Lookup(114357296) + FormatHelpers.FormatPlaceholders(behavior.decelRedDistTrail_RangeMin, 2) + StringTable.Lookup(114315807) + FormatHelpers.FormatPlaceholders(behavior.decelRedDistTrail_RangeMax, 2);
                entry = behavior;
                entry.safDistFactLnChg_Description = entry.safDistFactLnChg_Description + System.Environment.NewLine + StringTable.Lookup(114320356) + FormatHelpers.FormatPlaceholders(behavior.safDistFactLnChg, 2) + System.Environment.NewLine + StringTable.Lookup(114296234) + FormatHelpers.FormatPlaceholders(behavior.safDistFactLnChg_Default, 2) + System.Environment.NewLine + StringTable.Lookup(114357296) + FormatHelpers.FormatPlaceholders(behavior.safDistFactLnChg_RangeMin, 2) + StringTable.Lookup(114315807) + FormatHelpers.FormatPlaceholders(behavior.safDistFactLnChg_RangeMax, 2);
            }
        }
        /// <summary>
        /// Returns a new list of the QueueCounterRecord values from GetLinks of each node whose ID
        /// is in nodeIds, keeping only records whose StartTime equals startTime exactly. The order
        /// follows the enumeration of Nodes and then of each node's link records. An empty nodeIds
        /// list, or no record with a matching start time, gives an empty list. A null nodeIds
        /// throws as soon as any node is checked. List.Contains scans linearly, so the cost grows
        /// with the number of nodes times the number of IDs.
        /// </summary>
        private System.Collections.Generic.List<QueueCounterRecord> CollectNodeEvalResults(System.Collections.Generic.List<long> nodeIds, int startTime)
        {
            System.Collections.Generic.List<QueueCounterRecord> results = new System.Collections.Generic.List<QueueCounterRecord>();
            bool isSelected, matches;
            foreach (Intersection node in Nodes.Values)
            {
                isSelected = nodeIds.Contains(node.ID);
                if (isSelected)
                {
                    foreach (QueueCounterRecord result in node.GetLinks().Values)
                    {
                        matches = result.StartTime == startTime;
                        if (matches)
                        {
                            results.Add(result);
                        }
                    }
                }
            }
            {
                // The list is built fresh on each call, but it holds the same record values that
                // the nodes return rather than newly built ones.
                return results;
            }
        }
        /// <summary>Every route of every routing decision (CombinedRoutingDecisions).</summary>
        public System.Collections.Generic.IEnumerable<RouteChoice> Routes => CombinedRoutingDecisions;

        /// <summary>
        /// Stores one sample of a vehicle's distance along a path at one time. The distance is the
        /// link's start distance on the path, plus the vehicle's position on the link, minus the
        /// link's offset. For example, pathDistances 500, position 30 and offsetted 10 give 520.
        /// The sample is dropped without notice if either lookup is null, if linkId is missing from
        /// either one, or if time is outside startTime to endTime, both ends included.
        /// </summary>
        private void AddVehicleRecordDistance(System.Collections.Generic.Dictionary<long, System.Collections.Generic.Dictionary<float, double>> records,
            System.Collections.Generic.Dictionary<long, double> pathDistances,
            System.Collections.Generic.Dictionary<long, double> linkOffsets,
            long linkId, float time, long vehicleId, double position,
            int startTime, int endTime)
        {
            bool isOnPath = pathDistances != null && linkOffsets != null && pathDistances.ContainsKey(linkId) && linkOffsets.ContainsKey(linkId) && time >= startTime && time <= endTime;
            if (isOnPath)
            {
                // The inner time-to-distance table is created the first time a vehicle is seen.
                // Later samples for that vehicle are added to the same table.
                bool isNew = !records.ContainsKey(vehicleId);
                if (isNew)
                {
                    records.Add(vehicleId, new System.Collections.Generic.Dictionary<float, double>());
                }
                // The indexer assignment overwrites an earlier sample for the same vehicle and
                // time instead of throwing. The last call for a given time wins.
                records[vehicleId][time] = pathDistances[linkId] + position - linkOffsets[linkId];
            }
        }
        /// <summary>Coordinate transformation. Returns position in VISSIM net system coordinates (short distance unit).</summary>
        /// <param name="lat">latitude</param>
        /// <param name="lng">longitude</param>
        /// <param name="refPointMap">map coordinates of reference point</param>
        /// <param name="refPointNet">network coordinates of reference point</param>
        public static System.Windows.Point LatLongToXY(double lat, double lng, System.Windows.Point refPointMap, System.Windows.Point refPointNet)
        {
            double mapX;
            // The scale is read from MercatorViewport at the map reference point. Every map-unit
            // difference below is divided by it to get network units.
            double scaling = MercatorViewport.GetScale(refPointMap);
            // Converts longitude to radians, multiplies by the 6378137 m equatorial radius and
            // divides by 1.001120232. For example, longitude 0 gives mapX 0.
            mapX = lng * 6.378137e+06 * 0.017453292519943295 / 1.001120232;
            // Spherical Mercator northing ln(tan(pi/4 + lat/2)) times the same radius, with the
            // same divisor as x. For example, latitude 0 gives tan(pi/4) = 1, and ln 1 = 0, so
            // mapY is 0. Toward either pole the tangent grows without limit, so the result does
            // too.
            double mapY = System.Math.Log(System.Math.Tan((lat * 3.141592653589793 / 180d + 1.5707963267948966) / 2d)) * 6.378137e+06 / 1.001120232;
            // Only x is shifted, by a whole multiple of CoordinateScale, to lie nearest
            // refPointMap.X. y is used as computed.
            mapX = RoundToScale(mapX, refPointMap.X);
            // Both axes use the same offset-and-scale mapping with no sign flip. For example, mapX
            // 100 beyond the reference, with scaling 2 and refPointNet.X 10, gives netX 60.
            double netX = (mapX - refPointMap.X) / scaling + refPointNet.X;
            double netY = (mapY - refPointMap.Y) / scaling + refPointNet.Y;
            return new System.Windows.Point(netX, netY);
        }
        /// <summary>
        /// Moves value by a whole number of CoordinateScale steps so that it lands as close as
        /// possible to reference. With CoordinateScale at 100, value 10 and reference 260, the
        /// ratio is 2.5. Math.Round by default rounds a midpoint to the even number, so this gives
        /// 2 and a result of 210. A NaN or infinite input in either argument returns value
        /// unchanged.
        /// </summary>
        private static double RoundToScale(double value, double reference)
        {
            double steps;
            bool isInvalid = double.IsNaN(value) || double.IsInfinity(value) || double.IsNaN(reference) || double.IsInfinity(reference);
            double result;
            if (isInvalid)
            {
                result = value;
            }
            else
            {
                // The ratio is rounded to a whole number of steps, so the shift is always an exact
                // multiple of CoordinateScale and never a fraction of one.
                steps = System.Math.Round((reference - value) / CoordinateScale);
                result = value + steps * CoordinateScale;
            }
            return result;
        }
    }
}
