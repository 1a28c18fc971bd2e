/*
 * Serializes a loaded traffic network back to text through a TextWriter, one object at a time:
 * links and connectors with their lanes and polylines, static routing decisions with routes and
 * vehicle-class filters, vehicle compositions, travel time measurements, nodes and sections. Every
 * line is built from StringTable.Lookup fragments and the object's values, and the network's
 * NetworkVersion decides which attributes are emitted and, for links and routing decisions, the
 * order of child blocks. Objects with children get a head line with one terminating fragment, then
 * their child lines, then a closing line. Objects without children get a single line with a
 * different terminator. Booleans are written as lowercase "true"/"false".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using VHelper;

internal static partial class NetworkLoader
{
    #region Link Writer

    /// <summary>
    /// Builds one head line for the link by concatenating attribute fragments, then writes the
    /// child blocks and a closing line. Each attribute is gated by version: at version 600, the
    /// &gt;=201 and &gt;=600 attributes are included, while the &gt;=1000, &gt;=1300 and &lt;=101
    /// ones are replaced by empty strings. The lane-change distribution ID also needs a positive
    /// value, and the uql() fragment is skipped when its value is null or empty.
    /// </summary>
    static void WriteLinkRecord(VISSIMNetwork networkdata, LinkConnector link, TextWriter writer)
    {
        // The version is read once and drives every gate in the concatenation below.
        int networkversion = networkdata.NetworkVersion;

        //write link
        string output = StringTable.Lookup(114497760) +
            (networkversion >= 1300 ? StringTable.Lookup(114497777) + link.uoo().ToString().ToLower() + StringTable.Lookup(114500078) : string.Empty) +
            FormatHelper.bus(networkversion, StringTable.Lookup(114497741), link.uon(), 201, true) +
            (networkversion >= 600 ? StringTable.Lookup(114497573) + link.gwg().ToString().ToLower() + StringTable.Lookup(114500078) : string.Empty) +
            FormatHelper.bus(networkversion, StringTable.Lookup(114497597), (double)link.uoq(), 0, true) +
            (networkversion >= 600 ? StringTable.Lookup(114497547) + FormatHelper.bus(link.uqa(), 2) + StringTable.Lookup(114500078) : string.Empty) +
            StringTable.Lookup(114497638) + link.upx() +
            StringTable.Lookup(114497652) + link.DisplayTypeID.ToString() +
            FormatHelper.bus(networkversion, StringTable.Lookup(114497614), link.gvy(), 0, true) +
            (networkversion >= 1000 ? StringTable.Lookup(114497958) + link.gwj().ToString().ToLower() + StringTable.Lookup(114500078) : string.Empty) +
            StringTable.Lookup(114497971) + FormatHelper.bus(link.Gradient, 6) + StringTable.Lookup(114500078) +
            (networkversion >= 201 ? StringTable.Lookup(114497922) + link.urg().ToString().ToLower() + StringTable.Lookup(114500078) : string.Empty) +
            StringTable.Lookup(114497937) + link.gwb().ToString().ToLower() +
            (string.IsNullOrEmpty(link.uql()) ? string.Empty : StringTable.Lookup(114498031) + link.uql()) +
            StringTable.Lookup(114498047) + link.LinkBehaviorTypeID.ToString() +
            StringTable.Lookup(114498007) + link.IsEvaluated.ToString().ToLower() +
            FormatHelper.bus(networkversion, StringTable.Lookup(114497825), link.gvz(), 0, true) +
            FormatHelper.bus(networkversion, StringTable.Lookup(114497848), link.LaneChangeDistance, 0, true) +
            (networkversion >= 700 && link.LaneChangeDistanceDistributionID > 0 ? StringTable.Lookup(114497814) + link.LaneChangeDistanceDistributionID.ToString() + StringTable.Lookup(114500078) : string.Empty) +
            StringTable.Lookup(114497900) + link.IsLaneChangeDistancePerLane.ToString().ToLower() +
            StringTable.Lookup(114497859) + link.url().ToString().ToLower() + StringTable.Lookup(114500078) +
            FormatHelper.bus(networkversion, StringTable.Lookup(114497884), link.urw(), 201, true) +
            FormatHelper.bus(networkversion, StringTable.Lookup(114498227), link.urx(), 201, true) +
            FormatHelper.bus(networkversion, StringTable.Lookup(114498187), link.ury(), 201, true) +
            (networkversion >= 201 ? StringTable.Lookup(114498201) + link.uqy() + StringTable.Lookup(114500078) : string.Empty) +
            StringTable.Lookup(114498290) + FormatHelper.buu(link.Name) + StringTable.Lookup(114500078) +
            (networkversion >= 600 ? StringTable.Lookup(114498245) + link.gwh().ToString().ToLower() + StringTable.Lookup(114500078) : string.Empty) +
            StringTable.Lookup(114498270) + link.ID.ToString() + StringTable.Lookup(114500078) +
            (networkversion <= 101 ? StringTable.Lookup(114498083) + link.gwa().ToString().ToLower() + StringTable.Lookup(114500078) : string.Empty) +
            (networkversion >= 201 ? StringTable.Lookup(114498096) + link.gwk().ToString().ToLower() + StringTable.Lookup(114500078) : string.Empty) +
            FormatHelper.bus(networkversion, StringTable.Lookup(114498062), link.urz(), 201, true) +
            (networkversion >= 1000 ? StringTable.Lookup(114498073) + link.gwi().ToString().ToLower() + StringTable.Lookup(114500078) : string.Empty) +
            StringTable.Lookup(114498153) + link.gwe().ToString().ToLower() + StringTable.Lookup(114500078) +
            (networkversion >= 201 ? StringTable.Lookup(114498114) + link.gwl().ToString().ToLower() + StringTable.Lookup(114500078) : string.Empty) +
            StringTable.Lookup(114498142) + link.gwf().ToString().ToLower() + StringTable.Lookup(114500078) +
            FormatHelper.bus(networkversion, StringTable.Lookup(114498478), (double)link.urn(), 0, true) +
            FormatHelper.bus(networkversion, StringTable.Lookup(114498495), (double)link.urq(), 0, true) +
            FormatHelper.bus(networkversion, StringTable.Lookup(114498432), link.usa(), 0, true) +
            (networkversion >= 600 ? StringTable.Lookup(114498462) + FormatHelper.bus(link.uqi(), 3) + StringTable.Lookup(114500078) : string.Empty) +
            StringTable.Lookup(114498539) + link.urp().ToString().ToLower() +
            StringTable.Lookup(114498553);

        // The head line must be written before any child block so that the children nest inside
        // it.
        writer.WriteLine(output);

        // Versions from 201 up write eight child sections in this order. Older versions write six
        // in a different order, starting with lanes, and never emit custom attributes or connector
        // distributions.
        if (networkversion >= 201)
        {
            WriteLinkAttributes(link, writer);
            WriteLinkVehicleTypes(link, writer);
            WriteConnectorHeader(networkdata, link, writer);
            WriteLinkPolyline(networkdata, link, writer);
            WriteLinkBehaviorFlags(networkdata, link, writer);
            WriteLaneDetails(networkdata, link, writer);
            WriteConnectorDistributions(networkdata, link, writer);
            WriteConnectorLaneChangeDistances(networkdata, link, writer);
        }
        else
        {
            WriteLaneDetails(networkdata, link, writer);
            WriteLinkVehicleTypes(link, writer);
            WriteConnectorHeader(networkdata, link, writer);
            WriteConnectorLaneChangeDistances(networkdata, link, writer);
            WriteLinkPolyline(networkdata, link, writer);
            WriteLinkBehaviorFlags(networkdata, link, writer);
        }

        // end
        writer.WriteLine(StringTable.Lookup(114498496));
    }

    /// <summary>
    /// Writes one line per entry of link.gvs, placing the key and then the value between fixed
    /// fragments. A null or empty value leaves nothing between its fragments; any other value is
    /// passed through FormatHelper.buu first.
    /// </summary>
    static void WriteLinkAttributes(LinkConnector link, TextWriter writer)
    {
        if (link.gvs.Count > 0)
        {
            foreach (KeyValuePair<string, string> customprop in link.gvs)
            {
                writer.WriteLine(StringTable.Lookup(114498512) + customprop.Key + StringTable.Lookup(114498348) +
                    (string.IsNullOrEmpty(customprop.Value) ? string.Empty : FormatHelper.buu(customprop.Value)) +
                    StringTable.Lookup(114498364));
            }
        }
    }

    /// <summary>
    /// Wraps the IDs from link.uop() in an opening and a closing line, one line per ID. An empty
    /// list writes nothing at all, not even the wrapper.
    /// </summary>
    static void WriteLinkVehicleTypes(LinkConnector link, TextWriter writer)
    {
        if (link.uop().Count > 0)
        {
            writer.WriteLine(StringTable.Lookup(114498306));

            foreach (int ele in link.uop())
            {
                writer.WriteLine(StringTable.Lookup(114498412) + ele.ToString() + StringTable.Lookup(114498364));
            }

            writer.WriteLine(StringTable.Lookup(114498382));
        }
    }

    /// <summary>
    /// Writes the lane list, visiting lane indices 0 to NumofLanes-1. The per-lane arrays are
    /// indexed from 0, while the dictionaries and the hgk/utx lookups are keyed by the 1-based lane
    /// number, so index 0 looks up key 1. Each lane becomes either a single line or a head line
    /// with nested blocks and a closing line.
    /// </summary>
    static void WriteLaneDetails(VISSIMNetwork networkdata, LinkConnector link, TextWriter writer)
    {
        writer.WriteLine(StringTable.Lookup(114499251));

        int OuterCounter = 0;

        // True only for connectors at version 1300 or later. It forces every lane of such a
        // connector into the nested form, so the link-side and source-side reference blocks can be
        // written.
        bool flg = (networkdata.NetworkVersion >= 1300 && networkdata.IsConnector(link.ID));

        while (OuterCounter < link.NumofLanes)
        {
            // Before version 1300, a connector lane is omitted entirely when either its uqd() or
            // its uqj() value at this index is 0. The counter must be advanced before continue, or
            // the loop would never end.
            if (networkdata.NetworkVersion < 1300 && networkdata.IsConnector(link.ID) && (link.uqd()[OuterCounter] == 0 || link.uqj()[OuterCounter] == 0))
            {
                OuterCounter++;
                continue;
            }

            string output_lane = StringTable.Lookup(114499202);

            // Optional fragments filled through string.Format, added only when the dictionary has
            // an entry for this 1-based lane.
            if (link.upd().ContainsKey(OuterCounter + 1))
                output_lane = output_lane + string.Format(StringTable.Lookup(114499218), link.upd()[OuterCounter + 1]);

            if (link.upz().ContainsKey(OuterCounter + 1))
                output_lane = output_lane + string.Format(StringTable.Lookup(114499305), link.upz()[OuterCounter + 1]);

            // This gate reads the version from link.upi() rather than networkdata, and only a
            // positive value is written.
            if (link.upi().NetworkVersion >= 1000 && link.uqx()[OuterCounter] > 0)
            {
                output_lane = output_lane + StringTable.Lookup(114499278) + link.uqx()[OuterCounter].ToString() + StringTable.Lookup(114320374);
            }

            // Only plain links carry this per-lane value; connectors skip it.
            if (networkdata.IsLink(link.ID))
            {
                // Uses 2 decimals for versions 301 to 599 and 6 otherwise. That figure is then
                // capped by AppUtilities.GetDecimalPlaces for the value, so at version 800 a value
                // for which that call returns 3 is written with 3 decimals.
                int dec = link.upi().NetworkVersion >= 301 && link.upi().NetworkVersion < 600 ? 2 : 6;
                dec = Math.Min(dec, AppUtilities.GetDecimalPlaces((double)link.upf()[OuterCounter]));

                output_lane = output_lane + StringTable.Lookup(114499289) + FormatHelper.bus(link.upf()[OuterCounter], dec) +
                StringTable.Lookup(114320374);
            }

            // ContainsKey guards the indexer, so a lane missing from either dictionary counts as
            // false instead of throwing.
            bool noLeftForAll = link.NoLeftLaneChangeForALLVehTypes.ContainsKey(OuterCounter + 1) && link.NoLeftLaneChangeForALLVehTypes[OuterCounter + 1];
            bool noRightForAll = link.NoRightLaneChangeForALLVehTypes.ContainsKey(OuterCounter + 1) && link.NoRightLaneChangeForALLVehTypes[OuterCounter + 1];

            // True when this lane has any nested content to write. That means closures, left or
            // right restrictions, per-class restriction lists, or a connector at version 1300 or
            // later.
            bool isNoNeed = flg || link.LaneClosuresClass.hgk(OuterCounter + 1)
                || noLeftForAll
                || noRightForAll
                || link.NoLeftLaneChangeVehicleClassbyLane.hgk(OuterCounter + 1)
                || link.NoRightLaneChangeVehicleClassbyLane.hgk(OuterCounter + 1);

            // The nested form ends the head line with the opening terminator. Its blocks are
            // written in this order: closures, the link-side reference, left restrictions, right
            // restrictions, the source-side reference, and then the lane closing line.
            if (isNoNeed)
            {
                writer.WriteLine(output_lane + StringTable.Lookup(114473152));

                if (link.LaneClosuresClass.hgk(OuterCounter + 1))
                {
                    writer.WriteLine(StringTable.Lookup(114499114));

                    // The closure list is fetched by the same 1-based lane number that hgk tested.
                    List<int> laneclosures = link.LaneClosuresClass.utx(OuterCounter + 1);
                    foreach (int ele in laneclosures)
                    {
                        writer.WriteLine(StringTable.Lookup(114499083) + ele.ToString() + StringTable.Lookup(114498364));
                    }

                    writer.WriteLine(StringTable.Lookup(114499179));
                }

                if (flg)
                {
                    // The dictionary lookup relies on flg, which is true only when IsConnector
                    // returned true for this ID.
                    RoadSegment conn = networkdata.Connectors[link.ID];

                    // The link-side reference is written only when the connector's uqd() value for
                    // this lane is positive, pairing GetLinkId() with that value.
                    if (conn.uqd()[OuterCounter] > 0)
                    {
                        writer.WriteLine(StringTable.Lookup(114499147));
                        writer.WriteLine(StringTable.Lookup(114499492) + conn.GetLinkId().ToString() + StringTable.Lookup(114327192) +
                            conn.uqd()[OuterCounter].ToString() + StringTable.Lookup(114498364));
                        writer.WriteLine(StringTable.Lookup(114499463));
                    }
                }

                // The attribute value is noLeftForAll. When a per-class list exists, the line
                // opens a nested class list with its own closing lines; otherwise the line is
                // closed at once.
                if (noLeftForAll || link.NoLeftLaneChangeVehicleClassbyLane.hgk(OuterCounter + 1))
                {
                    string vehclasses = StringTable.Lookup(114499487) + noLeftForAll.ToString().ToLower() + StringTable.Lookup(114320374);

                    if (link.NoLeftLaneChangeVehicleClassbyLane.hgk(OuterCounter + 1))
                    {
                        writer.WriteLine(vehclasses + StringTable.Lookup(114473152));
                        writer.WriteLine(StringTable.Lookup(114499581));

                        foreach (int item in link.NoLeftLaneChangeVehicleClassbyLane.utx(OuterCounter + 1))
                            writer.WriteLine(StringTable.Lookup(114499540) + item.ToString() + StringTable.Lookup(114498364));

                        writer.WriteLine(StringTable.Lookup(114499379));
                        writer.WriteLine(StringTable.Lookup(114499337));
                    }
                    else
                        writer.WriteLine(vehclasses + StringTable.Lookup(114503652));
                }

                // Mirrors the left-side block, but uses a different final closing fragment, so the
                // two blocks stay distinguishable.
                if (noRightForAll || link.NoRightLaneChangeVehicleClassbyLane.hgk(OuterCounter + 1))
                {
                    string vehclasses = StringTable.Lookup(114499427) + noRightForAll.ToString().ToLower() + StringTable.Lookup(114320374);

                    if (link.NoRightLaneChangeVehicleClassbyLane.hgk(OuterCounter + 1))
                    {
                        writer.WriteLine(vehclasses + StringTable.Lookup(114473152));
                        writer.WriteLine(StringTable.Lookup(114499581));

                        foreach (int item in link.NoRightLaneChangeVehicleClassbyLane.utx(OuterCounter + 1))
                            writer.WriteLine(StringTable.Lookup(114499540) + item.ToString() + StringTable.Lookup(114498364));

                        writer.WriteLine(StringTable.Lookup(114499379));
                        writer.WriteLine(StringTable.Lookup(114499393));
                    }
                    else
                        writer.WriteLine(vehclasses + StringTable.Lookup(114503652));
                }

                // The source-side counterpart of the earlier connector block uses GetSourceId()
                // and uqj(). It comes after the lane-change restrictions in the output.
                if (flg)
                {
                    RoadSegment conn = networkdata.Connectors[link.ID];

                    if (conn.uqj()[OuterCounter] > 0)
                    {
                        writer.WriteLine(StringTable.Lookup(114499419));
                        writer.WriteLine(StringTable.Lookup(114499492) + conn.GetSourceId().ToString() + StringTable.Lookup(114327192) +
                            conn.uqj()[OuterCounter].ToString() + StringTable.Lookup(114498364));
                        writer.WriteLine(StringTable.Lookup(114495670));
                    }
                }

                writer.WriteLine(StringTable.Lookup(114495616));
            }
            else
            {
                // A lane with no nested content becomes a single line ending in the single-line
                // terminator.
                writer.WriteLine(output_lane + StringTable.Lookup(114503652));
            }
            // Reached only for lanes that were written; skipped lanes advance the counter
            // themselves.
            OuterCounter++;
        }

        // end
        writer.WriteLine(StringTable.Lookup(114495646));

    }
    /// <summary>
    /// Writes a three-line block only when gwc() is false or either urr() or uru() is nonzero. A
    /// link with true, 0 and 0 produces no block. Only the second number is trimmed before the
    /// terminator.
    /// </summary>
    static void WriteLinkBehaviorFlags(VISSIMNetwork networkdata, LinkConnector link, TextWriter writer)
    {
        int networkversion = networkdata.NetworkVersion;

        if (!link.gwc() || link.urr() != 0d || link.uru() != 0d)
        {
            writer.WriteLine(StringTable.Lookup(114499054) + link.gwc().ToString().ToLower() + StringTable.Lookup(114498553));
            writer.WriteLine(StringTable.Lookup(114499010) + FormatHelper.bus(networkversion, string.Empty, link.urr(), 0, true) +
                StringTable.Lookup(114498986) + FormatHelper.bus(networkversion, string.Empty, link.uru(), 0, true).Trim() +
                StringTable.Lookup(114503652));
            writer.WriteLine(StringTable.Lookup(114499033));
        }
    }
    /// <summary>
    /// Connectors only. Writes one line per GetLaneSpeeds entry inside a wrapper, placing the value
    /// before the key. An empty dictionary writes nothing.
    /// </summary>
    static void WriteConnectorDistributions(VISSIMNetwork networkdata, LinkConnector link, TextWriter writer)
    {
        if (networkdata.IsConnector(link.ID))
        {
            RoadSegment conn = networkdata.Connectors[link.ID];
            var dict = conn.GetLaneSpeeds();

            if (dict.Count > 0)
            {
                string output = StringTable.Lookup(114498871);
                writer.WriteLine(output);

                foreach (KeyValuePair<int, int> item in dict)
                {
                    writer.WriteLine(StringTable.Lookup(114498828) + item.Value.ToString() + StringTable.Lookup(114498882) + item.Key.ToString() +
                    StringTable.Lookup(114498364));
                }
                writer.WriteLine(StringTable.Lookup(114498911));
            }

        }
    }

    /// <summary>
    /// Connectors only. From version 1300 the line holds the link ID and the position. Older
    /// versions also insert uqd()[0], clamped to at least 1, so a value of 0 is written as 1.
    /// </summary>
    static void WriteConnectorHeader(VISSIMNetwork networkdata, LinkConnector link, TextWriter writer)
    {
        if (networkdata.IsConnector(link.ID))
        {
            RoadSegment conn = networkdata.Connectors[link.ID];

            if (networkdata.NetworkVersion >= 1300)
            {
                writer.WriteLine(StringTable.Lookup(114498743) + conn.GetLinkId().ToString() + StringTable.Lookup(114498696) +
                    FormatHelper.bus(networkdata.NetworkVersion, string.Empty, conn.GetPosition(), 0, true).Trim() +
                    StringTable.Lookup(114503652));
            }
            else
            {
                writer.WriteLine(StringTable.Lookup(114498714) + conn.GetLinkId().ToString() + StringTable.Lookup(114327192) +
                    Math.Max(conn.uqd()[0], 1).ToString() + StringTable.Lookup(114498696) + FormatHelper.bus(networkdata.NetworkVersion, string.Empty, conn.GetPosition(), 0, true).Trim() +
                    StringTable.Lookup(114503652));
            }
        }

    }

    /// <summary>
    /// Writes the polyline points inside a wrapper whose tag names depend on the version. Below 600
    /// one pair of fragments is used, from 600 another. Each point can carry heading and tags from
    /// version 1000, followed by X, Y and Z.
    /// </summary>
    static void WriteLinkPolyline(VISSIMNetwork networkdata, LinkConnector link, TextWriter writer)
    {
        int networkversion = networkdata.NetworkVersion;

        writer.WriteLine(StringTable.Lookup(114498811));

        string polypointName = StringTable.Lookup(114498775);
        string common = StringTable.Lookup(114498776);

        if (networkversion >= 600)
        {
            polypointName = StringTable.Lookup(114498602);
            common = StringTable.Lookup(114498616);
        }

        writer.WriteLine(StringTable.Lookup(114498580) + polypointName + StringTable.Lookup(114473152));
        foreach (SurveyPoint item in link.uoh())
        {
            // When gvt() is true the stored X and Y are written as they are. Otherwise they are
            // transformed by CoordinateConverter.lcm using the network's reference point and
            // bounds. Z is never transformed.
            Point pt = link.gvt() ? new Point(item.X, item.GetY()) : CoordinateConverter.lcm(item.X, item.GetY(), networkdata.OriginalVISSIMRefPointNet, networkdata.Bounds);

            // The heading is written only at version 1000 or later and only when it is greater
            // than 0. The start and end tags are written at version 1000 or later regardless of
            // their values.
            writer.WriteLine(StringTable.Lookup(114498584) + common +
                ((networkversion >= 1000 && item.GetHeading() > 0d) ?
                    StringTable.Lookup(114498667) + item.GetHeading().ToString(StringTable.Lookup(114305826), CultureInfo.InvariantCulture) + StringTable.Lookup(114320374) : string.Empty) +
                (networkversion >= 1000 ? StringTable.Lookup(114498686) + item.GetStartTag() + StringTable.Lookup(114320374) : string.Empty) +
                (networkversion >= 1000 ? StringTable.Lookup(114498632) + item.GetEndTag() + StringTable.Lookup(114320374) : string.Empty) +
                StringTable.Lookup(114498981) + FormatHelper.bus(networkdata.NetworkVersion, string.Empty, pt.X, 0, true) + StringTable.Lookup(114498986) +
                FormatHelper.bus(networkdata.NetworkVersion, string.Empty, pt.Y, 0, true) + StringTable.Lookup(114498992) +
                FormatHelper.bus(networkdata.NetworkVersion, string.Empty, item.GetZ(), 0, true).Trim() +
                StringTable.Lookup(114503652));
        }

        // Closes the point list with the same version-chosen name used to open it, then closes the
        // polyline.
        writer.WriteLine(StringTable.Lookup(114498944) + polypointName + StringTable.Lookup(114473152));

        // end
        writer.WriteLine(StringTable.Lookup(114498963));
    }

    /// <summary>
    /// The source-side counterpart of WriteConnectorHeader, using GetSourceId() and GetSpeed().
    /// Before version 1300 it inserts uqj()[0], clamped to at least 1.
    /// </summary>
    static void WriteConnectorLaneChangeDistances(VISSIMNetwork networkdata, LinkConnector link, TextWriter writer)
    {
        if (networkdata.IsConnector(link.ID))
        {
            RoadSegment conn = networkdata.Connectors[link.ID];

            if (networkdata.NetworkVersion >= 1300)
            {
                writer.WriteLine(StringTable.Lookup(114495724) + conn.GetSourceId().ToString() + StringTable.Lookup(114498696) +
                    FormatHelper.bus(networkdata.NetworkVersion, string.Empty, conn.GetSpeed(), 0, true).Trim() +
                    StringTable.Lookup(114503652));
            }
            else
            {
                writer.WriteLine(StringTable.Lookup(114495695) + conn.GetSourceId().ToString() + StringTable.Lookup(114327192) +
                    Math.Max(conn.uqj()[0], 1).ToString() + StringTable.Lookup(114498696) +
                    FormatHelper.bus(networkdata.NetworkVersion, string.Empty, conn.GetSpeed(), 0, true).Trim() +
                    StringTable.Lookup(114503652));
            }
        }
    }
    #endregion

    #region Routing Decision Writer
    /// <summary>
    /// Writes every static routing decision. Its first attribute is whether VehicleClass contains
    /// one particular string-table entry. Version 101 or later adds the bty() flag, and version 600
    /// or later adds two more attributes; the second is dropped when tsz() is null or empty.
    /// </summary>
    static void WriteStaticRoutingDecisions(VISSIMNetwork networkdata, TextWriter writer)
    {
        foreach (KeyValuePair<long, RoutingDecision> area in networkdata.StaticRoutingDecisions)
        {
            string output = StringTable.Lookup(114495522) +
            area.Value.VehicleClass.Contains(StringTable.Lookup(114327287)).ToString().ToLower() +
            StringTable.Lookup(114495518) + area.Value.tsr().ToString().ToLower() +
            (networkdata.NetworkVersion >= 101 ? StringTable.Lookup(114495596) + area.Value.bty().ToString().ToLower() : string.Empty) +
            StringTable.Lookup(114495552) + area.Value.StartLinkID.ToString() +
            StringTable.Lookup(114495569) +
            (!string.IsNullOrEmpty(area.Value.Name) ? FormatHelper.buu(area.Value.Name) : string.Empty) +
            StringTable.Lookup(114495906) + area.Value.ID.ToString() +
            StringTable.Lookup(114498696) + FormatHelper.bus(networkdata.NetworkVersion, string.Empty, area.Value.StartDistance, 0, false) +
            (networkdata.NetworkVersion >= 600 ? StringTable.Lookup(114495925) + area.Value.l1lilliIililI + StringTable.Lookup(114320374) : string.Empty) +
            (networkdata.NetworkVersion >= 600 && !string.IsNullOrEmpty(area.Value?.tsz()) ? StringTable.Lookup(114495884) + area.Value.tsz() + StringTable.Lookup(114320374) : string.Empty);

            // Uses the single-line form only when there are no routes, CollectionHelper.blm
            // returns false for the class list, and btz() is false. Any one of these forces the
            // nested form.
            if (!area.Value.Routes.Any() && !CollectionHelper.blm<string>(area.Value.VehicleClass) && !area.Value.btz())
            {
                writer.WriteLine(output + StringTable.Lookup(114503652));
            }
            else
            {
                writer.WriteLine(output + StringTable.Lookup(114473152));

                // As with links, version 201 or later writes the filters before the routes, and
                // older versions write them after.
                if (networkdata.NetworkVersion >= 201)
                {
                    WriteVehicleClassFilters(area, writer);
                    WriteRouteDecisions(networkdata, writer, area);
                }
                else
                {
                    WriteRouteDecisions(networkdata, writer, area);
                    WriteVehicleClassFilters(area, writer);
                }

                // This block has the same layout as the link behavior block, with btz(), tss() and
                // tsy() in place of gwc(), urr() and uru(). It is written only when btz() is true.
                if (area.Value.btz())
                {
                    writer.WriteLine(StringTable.Lookup(114499054) + area.Value.btz().ToString().ToLower() + StringTable.Lookup(114498553));
                    writer.WriteLine(StringTable.Lookup(114499010) + FormatHelper.bus(networkdata.NetworkVersion, string.Empty, area.Value.tss(), 0, true) +
                        StringTable.Lookup(114498986) + FormatHelper.bus(networkdata.NetworkVersion, string.Empty, area.Value.tsy(), 0, true).Trim() +
                        StringTable.Lookup(114503652));
                    writer.WriteLine(StringTable.Lookup(114499033));
                }

                writer.WriteLine(StringTable.Lookup(114495902));
            }
        }
    }

    /// <summary>
    /// Returns early when CollectionHelper.blm returns false. Writes the list only if there is at
    /// least one class besides the special entry. For example, a list holding just that entry
    /// writes nothing, while that entry plus one other class writes only the other one.
    /// </summary>
    static void WriteVehicleClassFilters(KeyValuePair<long, RoutingDecision> conflictarea, TextWriter writer)
    {
        if (!CollectionHelper.blm<string>(conflictarea.Value.VehicleClass))
            return;

        if ((conflictarea.Value.VehicleClass.Contains(StringTable.Lookup(114327287)) && conflictarea.Value.VehicleClass.Count > 1) ||
            (!conflictarea.Value.VehicleClass.Contains(StringTable.Lookup(114327287)) && conflictarea.Value.VehicleClass.Count > 0))
        {
            writer.WriteLine(StringTable.Lookup(114495942));

            foreach (string vehclass in conflictarea.Value.VehicleClass)
            {
                // The special entry is skipped using a case-insensitive comparison under the
                // current culture.
                if (!string.Equals(vehclass, StringTable.Lookup(114327287), StringComparison.CurrentCultureIgnoreCase))
                    writer.WriteLine(StringTable.Lookup(114498412) + vehclass + StringTable.Lookup(114498364));

            }
            writer.WriteLine(StringTable.Lookup(114495952));
        }
    }

    /// <summary>
    /// Writes the route list sorted by key through OrderComparer&lt;long&gt;. Each route line ends
    /// with its fractions, joined as pairs of key times 1000 and value with 6 decimals, so key 3
    /// with value 0.25 becomes 3000 paired with 0.25 formatted by FormatHelper.bus. An empty Routes
    /// collection writes nothing.
    /// </summary>
    static void WriteRouteDecisions(VISSIMNetwork networkdata, TextWriter writer, KeyValuePair<long, RoutingDecision> conflictarea)
    {
        if (!conflictarea.Value.Routes.Any())
            return;

        writer.WriteLine(StringTable.Lookup(114495785));

        SortedDictionary<long, RouteSegment> sd = new SortedDictionary<long, RouteSegment>(conflictarea.Value.Routes, new OrderComparer<long>());

        foreach (KeyValuePair<long, RouteSegment> info in sd)
        {
            string output_fractions = string.Empty;

            if (info.Value.Fractions.Count > 0)
            {
                foreach (KeyValuePair<int, double> fractions in info.Value.Fractions)
                {
                    output_fractions = output_fractions + StringTable.Lookup(114495747) + Convert.ToInt32(fractions.Key * 1000).ToString()
                            + StringTable.Lookup(114352750) + FormatHelper.bus(fractions.Value, 6) + StringTable.Lookup(114315561);
                }

                // After trimming, the final character is cut when the text ends with the separator
                // fragment, so the list has no trailing separator.
                output_fractions = output_fractions.Trim();

                if (output_fractions.Trim().EndsWith(StringTable.Lookup(114321879)))
                    output_fractions = output_fractions.Substring(0, output_fractions.Length - 1);
            }

            // The fragment before the end distance depends on whether the version is at least 101.
            // The formula attribute appears only from version 600, and it is empty when the
            // formula is null or empty.
            string output = StringTable.Lookup(114495754) + info.Value.EndLinkID.ToString() +
                (networkdata.NetworkVersion >= 101 ? StringTable.Lookup(114495827) : StringTable.Lookup(114495857)) +
                FormatHelper.bus(networkdata.NetworkVersion, string.Empty, info.Value.EndDistance, 0, true) +
                (networkdata.NetworkVersion >= 600 ? StringTable.Lookup(114496161) + (string.IsNullOrEmpty(info.Value.Formula) ? string.Empty : FormatHelper.buu(info.Value.Formula)) + StringTable.Lookup(114500078) : string.Empty) +
                StringTable.Lookup(114498290) + (string.IsNullOrEmpty(info.Value.Name) ? string.Empty : FormatHelper.buu(info.Value.Name)) +
                StringTable.Lookup(114495906) + info.Value.ID.ToString() + StringTable.Lookup(114496177) + output_fractions +
                StringTable.Lookup(114320374);

            // A route whose component list makes CollectionHelper.blm return true gets a nested
            // block of component IDs, closed by two lines. Other routes stay on one line.
            if (!CollectionHelper.blm<long>(info.Value.ComponentLinkConnector))
            {
                writer.WriteLine(output + StringTable.Lookup(114503652));
            }
            else
            {
                writer.WriteLine(output + StringTable.Lookup(114473152));

                writer.WriteLine(StringTable.Lookup(114496143));

                foreach (long comp in info.Value.ComponentLinkConnector)
                {
                    writer.WriteLine(StringTable.Lookup(114499083) + comp.ToString() + StringTable.Lookup(114498364));
                }

                writer.WriteLine(StringTable.Lookup(114496154));
                writer.WriteLine(StringTable.Lookup(114496244));

            }
        }

        // Closes the route list once, after every route has been written.
        writer.WriteLine(StringTable.Lookup(114496212));
    }
    #endregion

    #region VehicleCompsition

    /// <summary>
    /// For each composition, writes an opening line with name and ID, then one line per FloatValues
    /// entry, then two closing lines. ID and veclass are declared outside the loop but reassigned
    /// on every pass.
    /// </summary>
    static void WriteVehicleCompositions(VISSIMNetwork networkdata, TextWriter writer)
    {
        int ID;
        string openingTag, veclass;

        foreach (KeyValuePair<int, SignalPlanEntry> item in networkdata.VehicleCompositions)
        {
            openingTag = StringTable.Lookup(114496045) + FormatHelper.buu(item.Value.Name) + StringTable.Lookup(114495906) + item.Value.ID.ToString() + StringTable.Lookup(114498553);
            writer.WriteLine(openingTag);

            // now write the veh types
            writer.WriteLine(StringTable.Lookup(114496010));

            foreach (KeyValuePair<int, float> item2 in item.Value.FloatValues())
            {
                // Starts from a default fragment and replaces it with the IntValues entry for the
                // same key when one exists, so keys without a match keep the default.
                veclass = StringTable.Lookup(114496111);

                if (item.Value.IntValues().ContainsKey(Convert.ToInt32(item2.Key)))
                {
                    ID = item.Value.IntValues()[Convert.ToInt32(item2.Key)];
                    veclass = ID.ToString();
                }

                // The relative flow is formatted with 6 decimals, and the key follows it on the
                // line.
                string relflow = FormatHelper.bus(item2.Value, 6);

                writer.WriteLine(StringTable.Lookup(114496119) + veclass +
                    StringTable.Lookup(114496177) + relflow +
                    StringTable.Lookup(114496429) + item2.Key.ToString() + StringTable.Lookup(114498364));
            }
            writer.WriteLine(StringTable.Lookup(114496443));
            writer.WriteLine(StringTable.Lookup(114496415));
        }
    }
    #endregion

    #region Measurement

    /// <summary>
    /// Returns at once when there are no measurements. Each measurement writes an opening line, the
    /// end link and position, the start link and position, and a closing line. The end is written
    /// before the start.
    /// </summary>
    static void WriteTravelTimeMeasurements(VISSIMNetwork networkdata, TextWriter writer)
    {
        if (!networkdata.TravelTimeMeasurements.Any())
            return;

        foreach (RouteSegment2 item in networkdata.TravelTimeMeasurements.Values)
        {
            string openingTag = StringTable.Lookup(114496497) + FormatHelper.buu(item.Name) + StringTable.Lookup(114495906) +
                item.ID.ToString() + StringTable.Lookup(114498553);

            writer.WriteLine(openingTag);

            writer.WriteLine(StringTable.Lookup(114496292) + item.EndLinkID.ToString() + StringTable.Lookup(114498696) +
                FormatHelper.bus(networkdata.NetworkVersion, string.Empty, item.EndLinkPos, 0, false) + StringTable.Lookup(114503652));

            writer.WriteLine(StringTable.Lookup(114496319) + item.StartLinkID.ToString() + StringTable.Lookup(114498696) +
                FormatHelper.bus(networkdata.NetworkVersion, string.Empty, item.StartLinkPos, 0, false) + StringTable.Lookup(114503652));

            writer.WriteLine(StringTable.Lookup(114496264));
        }
    }
    #endregion

    #region Node and Section Writer
    /// <summary>
    /// For each node, BuildAttributeTag merges three common attributes (name, with null written as
    /// empty; the ID in invariant culture; and the lowercase active flag) with the node's link
    /// pairs. WritePolygonPoints then writes its points, passing iig(), and a closing line follows.
    /// </summary>
    static void WriteNodes(VISSIMNetwork networkdata, TextWriter writer)
    {
        foreach (NodeTurnData item in networkdata.Nodes.Values)
        {
            var common = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(StringTable.Lookup(114425282), item.Name ?? string.Empty),
                new KeyValuePair<string, string>(StringTable.Lookup(114446825), item.NodeId.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>(StringTable.Lookup(114505849), item.GetIsActive().ToString().ToLowerInvariant())
            };

            writer.WriteLine(StringTable.Lookup(114496368) + BuildAttributeTag(StringTable.Lookup(114496327), item.GetLinkPairs(), common));

            WritePolygonPoints(networkdata, writer, item.GetPoints(), item.iig());

            // end
            writer.WriteLine(StringTable.Lookup(114496332));
        }
    }

    /// <summary>
    /// Same pattern as WriteNodes, but with four common attributes (level, index, name and ID) and
    /// the section's own attributes. Unlike the other writers here it is internal, so it can be
    /// called from outside this class.
    /// </summary>
    internal static void WriteSections(VISSIMNetwork networkdata, TextWriter writer)
    {
        foreach (NetworkShape item2 in networkdata.Sections.Values)
        {
            var common = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(StringTable.Lookup(114506217), item2.GetLevel().ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>(StringTable.Lookup(114312154), item2.GetIndex().ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>(StringTable.Lookup(114425282), item2.Name ?? string.Empty),
                new KeyValuePair<string, string>(StringTable.Lookup(114446825), item2.ID.ToString(CultureInfo.InvariantCulture))
            };

            writer.WriteLine(StringTable.Lookup(114496368) + BuildAttributeTag(StringTable.Lookup(114496348), item2.GetAttributes(), common));

            // IsVisible() is passed where WriteNodes passes iig().
            WritePolygonPoints(networkdata, writer, item2.GetVertices(), item2.IsVisible());

            // end
            writer.WriteLine(StringTable.Lookup(114496686));
        }
    }
    #endregion
}
