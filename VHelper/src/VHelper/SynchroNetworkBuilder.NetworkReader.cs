/*
 * Parses a tab-separated network text file into a SynchroNetwork. Bracketed header lines that
 * match a known name exactly select the current section, and each later row is handled by that
 * section's rules. Rows in the link section create nodes. Build-phase and movement rows are
 * buffered by their first cell until a closing LA or LOC row, which causes all buffered rows to be
 * read column by column into links or per-turn data. Phase rows go to ReadSynchroPhaseInfo or
 * ReadSynchroTimePlan. The buffers are locals shared across blocks and sections, and once the
 * whole file is read, curve points are paired between opposite links.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;

namespace VHelper
{
    static class SynchroNetworkBuilder
    {
        /// <summary>
        /// Section currently being read; None, the start state and the state after [NETWORK],
        /// ignores rows.
        /// </summary>
        private enum PhaseKind
        {
            None,
            NETLINK,
            BUILDPHASE,
            MOVEMENTINFO,
            PHASEINFO,
            PHASEMOVEMENTINFO
        }

        /// <summary>
        /// Reads one column of a buffered movement row as an int: null when the row is too short or
        /// the cell is blank; otherwise every '#' is removed and the rest parsed with invariant
        /// culture. Example: "#12" gives 12, while a non-numeric cell makes int.Parse throw.
        /// </summary>
        private static int? ReadMovementInt(string[] cells, int index)
        {
            if (index >= cells.Length || string.IsNullOrWhiteSpace(cells[index]))
            {
                return null;
            }

            return int.Parse(cells[index].Replace("#", string.Empty).Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Throws when the path is null, empty or not an existing file. Nodes must come in
        /// [NET_LINK] before [BUILD_PHASE], since AddLink drops links whose endpoints are not yet
        /// nodes, and before the movement and phase sections, which look nodes up by ID.
        /// </summary>
        public static SynchroNetwork BuildNetwork(string path)
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                // Latest row of each kind, kept as the whole line and split only when a closing
                // row arrives; cix and cixpos are written by both BUILD_PHASE and MOVEMENT_INFO
                // rows, so a block that lacks such a row reuses whichever was read last.
                string nix = string.Empty, cix = string.Empty,
                       cixlabel = string.Empty, rix = string.Empty,
                       cixpos = string.Empty, turnSpeed = string.Empty,
                       tix = string.Empty, plo = string.Empty,
                       sharedLane = string.Empty, turnVolume = string.Empty;

                PhaseKind context = PhaseKind.None;
                var network = new SynchroNetwork();
                // Movement-section buffers for the CO, Dn_ID and Lt_ID rows, plus the split CO row
                // of the phase-movement section, whose columns label the phases.
                string curr_nix = string.Empty;
                string curr_intid = string.Empty;
                string curr_lat_ = string.Empty;
                string[] tokens_lat = null;

                using (var reader = new StreamReader(path))
                {
                    while (reader.Peek() >= 0)
                    {
                        // Only spaces are trimmed, not tabs, so empty leading and trailing cells
                        // survive and every column keeps its index.
                        var line = reader.ReadLine().Trim(' ');

                        if (!string.IsNullOrEmpty(line))
                        {
                            string[] tokens = line.Split(["\t"], StringSplitOptions.None);

                            string section = line;

                            // A header must be the entire trimmed line; a bracketed line not
                            // listed here leaves the context unchanged, is itself skipped as a
                            // row, and the rows after it are read under the previous section.
                            switch (section)
                            {
                                case "[NETWORK]": context = PhaseKind.None; break;
                                case "[NET_LINK]": context = PhaseKind.NETLINK; break;
                                case "[BUILD_PHASE]": context = PhaseKind.BUILDPHASE; break;
                                case "[MOVEMENT_INFO]": context = PhaseKind.MOVEMENTINFO; break;
                                case "[PHASE_MOVEMENT_INFO]": context = PhaseKind.PHASEMOVEMENTINFO; break;
                                case "[PHASE_INFO]": context = PhaseKind.PHASEINFO; break;
                            }

                            if (!line.StartsWith("["))
                            {
                                switch (context)
                                {
                                    case PhaseKind.NETLINK:

                                        // Only rows starting with a digit become nodes: column 0
                                        // is the ID, and columns 2 and 3 give the point with Y
                                        // negated. Columns 1, 5 and 6 go to the constructor, with
                                        // a blank column 6 passed as 0, so such a row needs at
                                        // least seven cells.
                                        if (char.IsDigit(line, 0))
                                        {
                                            //Node
                                            network.AddNode(new SynchroNode(Convert.ToInt32(tokens[0]),
                                                                    new Point(Convert.ToDouble(tokens[2], CultureInfo.InvariantCulture),
                                                                    -Convert.ToDouble(tokens[3], CultureInfo.InvariantCulture)),
                                                                    Convert.ToInt32(tokens[1]),
                                                                    tokens[5],
                                                                    string.IsNullOrEmpty(tokens[6]) ? 0 : Convert.ToInt32(tokens[6])));
                                        }

                                        break;

                                    case PhaseKind.BUILDPHASE:

                                        // Rows are buffered under their first cell; an LA row
                                        // closes the block and is read column by column together
                                        // with the rows buffered before it.
                                        switch (tokens[0])
                                        {
                                            case "NI": nix = line; break;
                                            case "ID": cix = line; break;
                                            case "INTLABEL": cixlabel = line; break;
                                            case "RI": rix = line; break;
                                            case "INTPOS": cixpos = line; break;
                                            case "TO": tix = line; break;
                                            case "CRVPOINT": plo = line; break;
                                            case "LA":
                                                var idList = nix.Split(["\t"], StringSplitOptions.None);
                                                var intidList = cix.Split(["\t"], StringSplitOptions.None);
                                                var cixlabelList = cixlabel.Split(["\t"], StringSplitOptions.None);
                                                var rixList = rix.Split(["\t"], StringSplitOptions.None);
                                                var cixposList = cixpos.Split(["\t"], StringSplitOptions.None);
                                                var tixList = tix.Split(["\t"], StringSplitOptions.None);
                                                var plonList = plo.Split(["\t"], StringSplitOptions.None);

                                                // Column 1 of the NI row is read once and passed to
                                                // every link built from this block.
                                                int numLinks = Convert.ToInt32(idList[1]);

                                                // Column i of every buffered row describes the same
                                                // link, so each row needs at least as many columns
                                                // as the NI row; blank NI columns are skipped, and
                                                // '#' is stripped from the ID, RI and TO cells
                                                // before parsing.
                                                for (int i = 2; i < idList.Length; ++i)
                                                {
                                                    if (!string.IsNullOrEmpty(idList[i]))
                                                    {
                                                        var id = intidList[i].Replace("#", string.Empty);
                                                        int targetID = Convert.ToInt32(id);

                                                        var numerator = rixList[i].Replace("#", string.Empty);
                                                        double speed = Convert.ToDouble(numerator, CultureInfo.InvariantCulture);

                                                        var denominator = tixList[i].Replace("#", string.Empty);
                                                        double length = Convert.ToDouble(denominator, CultureInfo.InvariantCulture);

                                                        var link = new SynchroLink(Convert.ToInt32(idList[i]),
                                                                                    numLinks, targetID, speed,
                                                                                    Convert.ToDouble(cixposList[i], CultureInfo.InvariantCulture), length,
                                                                                    cixlabelList[i].Trim());
                                                        // A link is curved only when both its CRVPOINT cell
                                                        // and its LA cell are nonblank; they form
                                                        // CurvePoint1 with the LA value negated as Y, like
                                                        // node coordinates, and CurvePoint2 is filled after
                                                        // the whole file is read.
                                                        if (!string.IsNullOrEmpty(plonList[i]) &&
                                                            !string.IsNullOrEmpty(tokens[i]))
                                                        {
                                                            link.CurvePoint1 = new Point(Convert.ToDouble(plonList[i], CultureInfo.InvariantCulture),
                                                                                        -Convert.ToDouble(tokens[i], CultureInfo.InvariantCulture));
                                                            link.IsCurve = true;
                                                        }
                                                        // Dropped without notice if either endpoint node is
                                                        // unknown or that direction is already stored.
                                                        network.AddLink(link);
                                                    }
                                                }
                                                break;
                                        }
                                        break;

                                    case PhaseKind.MOVEMENTINFO:

                                        // Rows are buffered until LOC, which names the node in
                                        // column 1 and triggers assembly of every movement column;
                                        // the LOC row's own cells are also the first source for
                                        // turn speed.
                                        switch (tokens[0])
                                        {
                                            case "CO":
                                                curr_nix = line;
                                                break;
                                            case "Lt_ID":
                                                curr_lat_ = line;
                                                break;
                                            case "Dn_ID":
                                                curr_intid = line;
                                                break;
                                            case "ID":
                                                cix = line;
                                                break;
                                            case "SHARED":
                                                sharedLane = line;
                                                break;
                                            case "INTPOS":
                                                cixpos = line;
                                                break;
                                            case "VOL":
                                                turnVolume = line;
                                                break;
                                            case "LOC":
                                                turnSpeed = line;
                                                string nodeid = tokens[1];
                                                // Indexes Nodes directly, so a LOC row for a node
                                                // absent from [NET_LINK] throws
                                                // KeyNotFoundException.
                                                SynchroNode node = network.Nodes[Convert.ToInt32(nodeid)];

                                                var curr_latList = curr_lat_.Split(["\t"], StringSplitOptions.None);
                                                var curr_intidList = curr_intid.Split(["\t"], StringSplitOptions.None);
                                                var curr_nixList = curr_nix.Split(["\t"], StringSplitOptions.None);
                                                var sharedLaneList = sharedLane.Split(["\t"], StringSplitOptions.None);
                                                var turnVolumeList = turnVolume.Split(["\t"], StringSplitOptions.None);
                                                var cixposList2 = cixpos.Split(["\t"], StringSplitOptions.None);
                                                var turnSpeedList = turnSpeed.Split(["\t"], StringSplitOptions.None);
                                                var laneConfig = cix.Split(["\t"], StringSplitOptions.None);
                                                // The CO row sets how many columns are read. A
                                                // column is skipped when its Lt_ID or Dn_ID cell is
                                                // missing, not a plain integer (a '#' prefix also
                                                // fails here), or not positive.
                                                for (int i = 2; i < curr_nixList.Length; ++i)
                                                {
                                                    if (i >= curr_latList.Length ||
                                                        i >= curr_intidList.Length ||
                                                        !int.TryParse(curr_latList[i], out int fromNodeId) ||
                                                        fromNodeId <= 0 ||
                                                        !int.TryParse(curr_intidList[i], out int toNodeId) ||
                                                        toNodeId <= 0)
                                                    {
                                                        continue;
                                                    }

                                                    // From node, this node and to node are joined with
                                                    // '_', e.g. "3_5_7" for a turn from 3 through 5 to
                                                    // 7; the same key indexes every per-turn dictionary,
                                                    // and a repeated key overwrites.
                                                    string movementKey = fromNodeId + "_" + nodeid + "_" + toNodeId;

                                                    node.TurnLabel[movementKey] = curr_nixList[i];
                                                    // Missing lane and shared-lane cells become 0.
                                                    node.TurnLane[movementKey] = ReadMovementInt(laneConfig, i) ?? 0;
                                                    node.TurnSharedLane[movementKey] = ReadMovementInt(sharedLaneList, i) ?? 0;

                                                    // Volume is stored only when the cell has a value,
                                                    // so a blank cell leaves the key absent rather than
                                                    // 0.
                                                    var movementVolume = ReadMovementInt(turnVolumeList, i);
                                                    if (movementVolume.HasValue)
                                                    {
                                                        node.TurnVolume[movementKey] = movementVolume.Value;
                                                    }

                                                    // Speed falls back from the LOC cell to the INTPOS
                                                    // cell to 5 and is then raised to at least 1: LOC
                                                    // blank with INTPOS "0" gives 1, and both blank
                                                    // gives 5.
                                                    node.TurnSpeed[movementKey] = Math.Max(1, ReadMovementInt(turnSpeedList, i) ?? ReadMovementInt(cixposList2, i) ?? 5);
                                                }
                                                break;
                                        }

                                        break;

                                    case PhaseKind.PHASEMOVEMENTINFO:

                                        // PM rows are ignored, a CO row replaces the column
                                        // labels, and every other row is a field row for
                                        // ReadSynchroPhaseInfo, which needs a CO row earlier in
                                        // the file.
                                        switch (tokens[0])
                                        {
                                            case "PM":
                                                break;
                                            case "CO":
                                                tokens_lat = line.Split(["\t"], StringSplitOptions.None);
                                                break;
                                            default:
                                                ReadSynchroPhaseInfo(network, tokens, tokens_lat);
                                                break;
                                        }

                                        break;
                                    case PhaseKind.PHASEINFO:
                                        switch (tokens[0])
                                        {
                                            case "ST":
                                            // continue moves straight to the next line of the
                                            // file, so ST and CO rows set nothing.
                                            case "CO": continue;
                                            default: ReadSynchroTimePlan(network, tokens); break;
                                        }
                                        break;
                                    case PhaseKind.None:
                                        break;
                                    default: break;
                                }
                            }
                        }
                    }
                }

                // Pairing waits until every link is loaded, since each curved link looks up its
                // opposite direction.
                network.GetCurvePointFromOppositeLink();
                return network;
            }
            else
            {
                throw new Exception("Network file not found.");
            }
        }

        /// <summary>
        /// Sets one timing field of the node named in column 1 from column 2, chosen by the row's
        /// first cell; unknown nodes and unlisted row kinds change nothing, though column 1 must
        /// still parse as Int32.
        /// </summary>
        public static void ReadSynchroTimePlan(SynchroNetwork network, string[] tokens)
        {
            string section = tokens[0];
            int nodeid = Convert.ToInt32(tokens[1]);
            if (network.isNodePresent(nodeid))
            {
                SynchroNode node = network.Nodes[nodeid];
                switch (section)
                {
                    case "CT": node.ControlType = Convert.ToInt32(tokens[2]); break;
                    case "CY": node.CycleLength = Convert.ToSingle(tokens[2]); break;
                    case "COR": node.OffsetReferenceTo = Convert.ToInt32(tokens[2]); break;
                    case "COP": node.OffsetReferencePhase = Convert.ToInt32(tokens[2]); break;
                    case "FO": node.Offset = Convert.ToSingle(tokens[2]); break;
                }
            }
        }

        /// <summary>
        /// Each nonblank cell from column 2 sets one field of the phase named in the same column of
        /// the CO label row. The label loses its first character and the rest is parsed as the
        /// phase number, so a one-letter prefix followed by 4 targets phase 4. The row's first cell
        /// picks the field; for an unlisted kind, the label is still parsed and the phase fetched,
        /// but nothing is set.
        /// </summary>
        public static void ReadSynchroPhaseInfo(SynchroNetwork network, string[] tokens, string[] phaseMovementLabelTokens)
        {
            string section = tokens[0];
            int nodeid = Convert.ToInt32(tokens[1]);
            if (network.isNodePresent(nodeid))
            {
                SynchroNode node = network.Nodes[nodeid];
                for (int i = 2; i < tokens.Length; ++i)
                {
                    if (!string.IsNullOrEmpty(tokens[i]))
                    {
                        var movementLabel = phaseMovementLabelTokens[i].Substring(1);
                        int phaseID = Convert.ToInt32(movementLabel);
                        SignalPhase bphase = node.GetBuildPhase(phaseID);
                        switch (section)
                        {
                            case "BRP":
                                bphase.BRP = tokens[i];
                                break;
                            case "NG":
                                bphase.MinGreen = Convert.ToDouble(tokens[i], CultureInfo.InvariantCulture);
                                break;
                            case "XG":
                                bphase.MaxGreen = Convert.ToDouble(tokens[i], CultureInfo.InvariantCulture);
                                break;
                            case "VExt":
                                bphase.VehExtension = Convert.ToDouble(tokens[i], CultureInfo.InvariantCulture);
                                break;
                            case "Yel":
                                bphase.Yellow = Convert.ToDouble(tokens[i], CultureInfo.InvariantCulture);
                                break;
                            case "Red":
                                bphase.RedClearance = Convert.ToDouble(tokens[i], CultureInfo.InvariantCulture);
                                break;
                            case "Recall":
                                bphase.Recall = Convert.ToInt32(tokens[i]);
                                break;
                            case "WalkTime":
                                {
                                    // HasPedPhase is only set to true here, by a positive WalkTime
                                    // or FlashDWalk value; a zero value never clears it.
                                    bphase.Walk = Convert.ToDouble(tokens[i], CultureInfo.InvariantCulture);
                                    if (bphase.Walk > 0)
                                    {
                                        bphase.HasPedPhase = true;
                                    }

                                    break;
                                }
                            case "FlashDWalk":
                                {
                                    bphase.FDW = Convert.ToDouble(tokens[i], CultureInfo.InvariantCulture);
                                    if (bphase.FDW > 0)
                                    {
                                        bphase.HasPedPhase = true;
                                    }

                                    break;
                                }
                        }
                    }
                }
            }
        }
    }
}
