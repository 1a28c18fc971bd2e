/*
 * Reads an exported network file in one pass and builds a SynchroNetwork from it. Each trimmed,
 * non-blank line is split on a separator. Whole-line markers switch the current section. Every
 * non-comment line is then handled according to that section. Node rows become nodes at once. Link
 * and movement rows are kept as whole lines and used only when a later trigger row arrives: the
 * movement-phase row builds links and the first turn-label row writes per-turn data, so a trigger
 * must follow the rows it reads. When the file ends, curve points are filled in from opposite
 * links, and LoadForProject then adds flow calculations.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;

namespace VHelper
{
    internal static class SynchroNetworkBuilder
    {
        /// <summary>
        /// Tracks which block of the file the loop is in. A marker line sets it, and it stays the
        /// same until another marker line changes it.
        /// </summary>
        private enum SectionReading
        {
            /// <summary>
            /// While in this state, rows are read but nothing is built from them.
            /// </summary>
            None,
            NodeBlock,
            LinkBlock,
            MovementsBlock,
            FooterInfoBlock,
            PhaseInfoBlock
        }

        /// <summary>
        /// Returns null when the column is past the end of the row or the cell is blank, so callers
        /// can fall back with ?? or GetValueOrDefault. Otherwise it removes the separator constant,
        /// trims the cell and parses it with the invariant culture. A cell such as "12.5" throws
        /// FormatException rather than returning null.
        /// </summary>
        private static int? ReadMovementInt(string[] cells, int index)
        {
            if (index >= cells.Length || string.IsNullOrWhiteSpace(cells[index])) return null;
            return int.Parse(cells[index].Replace(VissimLikeSUMO_utils.CHINESE_COMMA_SEPARATOR, string.Empty).Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Throws the bad-location exception when the path is empty or the file does not exist.
        /// Conversion errors from malformed cells are not caught here and reach the caller.
        /// </summary>
        public static SynchroNetwork BuildNetwork(string path)
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                // Each buffer holds the last whole line read of one row kind. The buffers are
                // never cleared, so if a later node's block has no row of some kind, the earlier
                // node's line is used again.
                string curLinks, curLinkAngles, curLinkDistances, curTurnVolumes, curTurnLabels, curTurnLanes, curTurnSpeed, curTurnClearTime, curTurnGreenTime, curPhaseLine, curPhaseMovementLabel, curHourStart, curHourEnd;
                curLinks = curLinkAngles = curLinkDistances = curTurnVolumes = curTurnLabels = curTurnLanes = curTurnSpeed = curTurnClearTime = curTurnGreenTime = curPhaseLine = curPhaseMovementLabel = curHourStart = curHourEnd = string.Empty;
                SectionReading sectionReading = SectionReading.None;
                SynchroNetwork network = new SynchroNetwork();
                // phaseHeader stays null until the label row of the phase-info block has been
                // read. arr is the current line split into cells.
                string[] phaseHeader = null, arr;
                // StringSplitOptions.None keeps empty cells, so column j means the same thing in
                // every buffered row. The loops below depend on this when they read index j from
                // several rows at once.
                string[] separator = new[] { VissimLikeSUMO_utils.NNO_SEPARATOR };
                int periodStart, periodEnd;
                using (var reader = new StreamReader(path))
                {
                    while (reader.Peek() >= 0)
                    {
                        // The line is trimmed so that blank lines can be detected and marker lines
                        // can match their constants exactly.
                        string text = reader.ReadLine().Trim(' ');
                        if (!string.IsNullOrEmpty(text)) // file's line is not blank
                        {
                            arr = text.Split(separator, StringSplitOptions.None);
                            // Markers are compared against the whole trimmed line. The marker line
                            // itself then goes through the comment test and section dispatch below
                            // like any other row of the new section.
                            switch (text)
                            {
                                case VissimLikeSUMO_utils.BEGIN_NODE_BLOCK_MARKER:
                                    {
                                        // Rows between this marker and the node marker are ignored
                                        // because the section is None.
                                        sectionReading = SectionReading.None;
                                        break;
                                    }
                                case VissimLikeSUMO_utils.NODE_BLOCK_MARKER:
                                    {
                                        sectionReading = SectionReading.NodeBlock;
                                        break;
                                    }
                                case VissimLikeSUMO_utils.BEGIN_LINK_BLOCK_MARKER:
                                    {
                                        sectionReading = SectionReading.LinkBlock;
                                        break;
                                    }
                                case VissimLikeSUMO_utils.MOVEMENTS_BLOCK_MARKER:
                                    {
                                        sectionReading = SectionReading.MovementsBlock;
                                        break;
                                    }
                                case VissimLikeSUMO_utils.FOOTER_INFO_BLOCK_MARKER:
                                    {
                                        sectionReading = SectionReading.FooterInfoBlock;
                                        break;
                                    }
                                case VissimLikeSUMO_utils.PHASE_INFO_BLOCK_MARKER:
                                    {
                                        sectionReading = SectionReading.PhaseInfoBlock;
                                        break;
                                    }
                            }
                            // The section switch above runs before this test, so a marker line
                            // still changes the section even when it starts with the comment
                            // marker.
                            if (!text.StartsWith(VissimLikeSUMO_utils.COMMENTS_MARKER)) // file's line is not a comment
                            {
                                switch (sectionReading)
                                {
                                    case SectionReading.NodeBlock:
                                        {
                                            // Only rows whose first character is a digit are
                                            // nodes, which skips header rows. The columns used are
                                            // 0 id, 1 type, 2 x, 3 y, 5 description and 6 CBD;
                                            // column 4 is not read. Y is stored negated, so a file
                                            // value of 100 becomes -100, and an empty column 6
                                            // gives CBD 0.
                                            if (char.IsDigit(text, 0))
                                            {
                                                network.AddNode(new SynchroNode(Convert.ToInt32(arr[0]), 
                                                    new Point(Convert.ToDouble(arr[2], CultureInfo.InvariantCulture), -Convert.ToDouble(arr[3], CultureInfo.InvariantCulture)), 
                                                    Convert.ToInt32(arr[1]), 
                                                    arr[5], 
                                                    string.IsNullOrEmpty(arr[6]) ? 0 : Convert.ToInt32(arr[6])));
                                            }
                                            break;
                                        }
                                    case SectionReading.LinkBlock:
                                        {
                                            // The listed row kinds are only buffered. Links are
                                            // built when the movement-phase row arrives, using the
                                            // buffers as they stand at that moment.
                                            switch (arr[0])
                                            {
                                                case VissimLikeSUMO_utils.LINK_BLOCK_MARKER:
                                                    {
                                                        curLinks = text;
                                                        break;
                                                    }
                                                case VissimLikeSUMO_utils.LINK_ANGLE_BLOCK_MARKER:
                                                    {
                                                        curLinkAngles = text;
                                                        break;
                                                    }
                                                case VissimLikeSUMO_utils.TURN_LABEL_BLOCK_MARKER:
                                                    {
                                                        curTurnLabels = text;
                                                        break;
                                                    }
                                                case VissimLikeSUMO_utils.LINK_DISTANCE_BLOCK_MARKER:
                                                    {
                                                        curLinkDistances = text;
                                                        break;
                                                    }
                                                case VissimLikeSUMO_utils.TURN_VOLUME_BLOCK_MARKER:
                                                    {
                                                        curTurnVolumes = text;
                                                        break;
                                                    }
                                                case VissimLikeSUMO_utils.TURN_SPEED_BLOCK_MARKER:
                                                    {
                                                        curTurnSpeed = text;
                                                        break;
                                                    }
                                                case VissimLikeSUMO_utils.TURN_LANE_BLOCK_MARKER:
                                                    {
                                                        curTurnLanes = text;
                                                        break;
                                                    }
                                                case VissimLikeSUMO_utils.MOVEMENT_PHASE_BLOCK_MARKER:
                                                    {
                                                        // In every buffered row, cell 1 is the node and
                                                        // cells from index 2 are one column per link. For
                                                        // example, column 3 of the link, angle, distance,
                                                        // volume, label, lane and speed rows all describe
                                                        // the same link.
                                                        string[] idT1 = curLinks.Split(separator, StringSplitOptions.None);
                                                        string[] tT1 = curLinkAngles.Split(separator, StringSplitOptions.None);
                                                        string[] phaseT1 = curLinkDistances.Split(separator, StringSplitOptions.None);
                                                        string[] volumeT1 = curTurnVolumes.Split(separator, StringSplitOptions.None);
                                                        string[] labelT1 = curTurnLabels.Split(separator, StringSplitOptions.None);
                                                        string[] laneT1 = curTurnLanes.Split(separator, StringSplitOptions.None);
                                                        string[] speedT1 = curTurnSpeed.Split(separator, StringSplitOptions.None);
                                                        int currentNode = Convert.ToInt32(idT1[1]);

                                                        // A column with an empty link-id cell is skipped, so
                                                        // gaps in the link row produce no link.
                                                        for (int j = 2; j < idT1.Length; j++)
                                                        {
                                                            if (!string.IsNullOrEmpty(idT1[j]))
                                                            {
                                                                // The separator constant is removed from the angle,
                                                                // distance and speed cells before conversion. The
                                                                // angle becomes an int, and distance and speed
                                                                // become doubles; the volume cell is converted
                                                                // without removing the separator.
                                                                string taT1 = tT1[j].Replace(VissimLikeSUMO_utils.CHINESE_COMMA_SEPARATOR, string.Empty);
                                                                int ta = Convert.ToInt32(taT1);
                                                                string distA = phaseT1[j].Replace(VissimLikeSUMO_utils.CHINESE_COMMA_SEPARATOR, string.Empty);
                                                                double dist = Convert.ToDouble(distA, CultureInfo.InvariantCulture);
                                                                string speedA = speedT1[j].Replace(VissimLikeSUMO_utils.CHINESE_COMMA_SEPARATOR, string.Empty);
                                                                double speed = Convert.ToDouble(speedA, CultureInfo.InvariantCulture);
                                                                var bLink = new SynchroLink(Convert.ToInt32(idT1[j]),
                                                                    currentNode, ta, dist, Convert.ToDouble(volumeT1[j], CultureInfo.InvariantCulture), speed, labelT1[j].Trim());
                                                                // A curve point is set only when both the lane row
                                                                // and the current movement-phase row have a value in
                                                                // column j. X comes from the lane row and y is the
                                                                // negated value from the current row.
                                                                if (!string.IsNullOrEmpty(laneT1[j]) && !string.IsNullOrEmpty(arr[j]))
                                                                {
                                                                    bLink.CurvePoint1 = new Point(Convert.ToDouble(laneT1[j], CultureInfo.InvariantCulture), -Convert.ToDouble(arr[j], CultureInfo.InvariantCulture));
                                                                    bLink.IsCurve = true;
                                                                }
                                                                network.AddLink(bLink);
                                                            }
                                                        }
                                                        break;
                                                    }
                                            }
                                            break;
                                        }
                                    case SectionReading.MovementsBlock:
                                        {
                                            // Movement rows are also buffered. Phase rows are
                                            // applied at once against the stored label row, and
                                            // the first turn-label row writes the per-turn
                                            // dictionaries for its node.
                                            switch (arr[0])
                                            {
                                                case VissimLikeSUMO_utils.VISSIM_MOVEMENT_LABEL_TITLE:
                                                    {
                                                        curPhaseMovementLabel = text;
                                                        break;
                                                    }
                                                case VissimLikeSUMO_utils.HEADER_TIME_1:
                                                    {
                                                        curHourStart = text;
                                                        break;
                                                    }
                                                case VissimLikeSUMO_utils.HEADER_TIME_2:
                                                    {
                                                        curHourEnd = text;
                                                        break;
                                                    }
                                                // The angle-marker row is buffered into the same
                                                // field the link block uses. Below it is split on
                                                // the separator and read as lane counts.
                                                case VissimLikeSUMO_utils.LINK_ANGLE_BLOCK_MARKER:
                                                    {
                                                        curLinkAngles = text;
                                                        break;
                                                    }
                                                case VissimLikeSUMO_utils.HEADER_TURN_CLE_TIME:
                                                    {
                                                        curTurnClearTime = text;
                                                        break;
                                                    }
                                                case VissimLikeSUMO_utils.TURN_VOLUME_BLOCK_MARKER:
                                                    {
                                                        curTurnVolumes = text;
                                                        break;
                                                    }
                                                case VissimLikeSUMO_utils.HEADER_TURN_GREEN_TIME:
                                                    {
                                                        curTurnGreenTime = text;
                                                        break;
                                                    }
                                                case VissimLikeSUMO_utils.HEADER_MOVEMENT_PHASE_1:
                                                case VissimLikeSUMO_utils.HEADER_MOVEMENT_PHASE_2:
                                                case VissimLikeSUMO_utils.HEADER_MOVEMENT_PHASE_3:
                                                case VissimLikeSUMO_utils.HEADER_MOVEMENT_PHASE_4:
                                                case VissimLikeSUMO_utils.HEADER_MOVEMENT_PHASE_5:
                                                case VissimLikeSUMO_utils.HEADER_MOVEMENT_PHASE_6:
                                                case VissimLikeSUMO_utils.HEADER_MOVEMENT_PHASE_7:
                                                case VissimLikeSUMO_utils.HEADER_MOVEMENT_PHASE_8:
                                                case VissimLikeSUMO_utils.HEADER_MOVEMENT_PHASE_9:
                                                case VissimLikeSUMO_utils.HEADER_MOVEMENT_PHASE_10:
                                                case VissimLikeSUMO_utils.HEADER_MOVEMENT_PHASE_11:
                                                case VissimLikeSUMO_utils.HEADER_MOVEMENT_PHASE_12:
                                                    {
                                                        // Uses the label row most recently read. If none has
                                                        // been read yet, ReadMovementPhases returns without
                                                        // changing anything.
                                                        ReadMovementPhases(network, arr, curPhaseMovementLabel);
                                                        break;
                                                    }
                                                case VissimLikeSUMO_utils.HEADER_TURN_LABEL_1:
                                                    {
                                                        curPhaseLine = text;
                                                        string cur = arr[1];
                                                        // Cell 1 of the turn-label row names the node whose
                                                        // dictionaries are filled in.
                                                        SynchroNode cn = network.Nodes[Convert.ToInt32(cur)];
                                                        string[] tPhase1 = curHourStart.Split(separator, StringSplitOptions.None);
                                                        string[] tPhase2 = curHourEnd.Split(separator, StringSplitOptions.None);
                                                        string[] tPhase3 = curPhaseMovementLabel.Split(separator, StringSplitOptions.None);
                                                        string[] tPhase4 = curTurnClearTime.Split(separator, StringSplitOptions.None);
                                                        string[] tPhase5 = curTurnGreenTime.Split(separator, StringSplitOptions.None);
                                                        string[] tPhase6 = curTurnVolumes.Split(separator, StringSplitOptions.None);
                                                        string[] tPhase7 = curPhaseLine.Split(separator, StringSplitOptions.None);
                                                        // Like the other buffers, the angle row is split on
                                                        // the separator.
                                                        string[] tPhaseLanes = curLinkAngles.Split(separator, StringSplitOptions.None);

                                                        // Walks the columns of the movement-label row from
                                                        // index 2. Column i of each buffered row gives one
                                                        // value for the same movement.
                                                        for (int i = 2; i < tPhase3.Length; i++)
                                                        {
                                                            // the beginning and end time must also be greater than zero
                                                            if (!(i < tPhase1.Length && i < tPhase2.Length && int.TryParse(tPhase1[i], out periodStart) && periodStart > 0 && int.TryParse(tPhase2[i], out periodEnd) && periodEnd > 0))
                                                            {
                                                                // Skips columns whose start or end hour is missing,
                                                                // is not an integer, or is not positive.
                                                                continue;
                                                            }
                                                            // The key has the form start-node-end; for example,
                                                            // start 7, node 12 and end 8 give "7-12-8". Columns
                                                            // that produce the same key overwrite each other's
                                                            // values.
                                                            string label = string.Format("{0}-{1}-{2}", periodStart, cur, periodEnd);
                                                            cn.TurnLabel[label] = tPhase3[i];
                                                            // Lane count comes from the angle row and shared
                                                            // lane from the clear-time row. A missing cell
                                                            // becomes 0.
                                                            cn.TurnLane[label] = ReadMovementInt(tPhaseLanes, i).GetValueOrDefault();
                                                            cn.TurnSharedLane[label] = ReadMovementInt(tPhase4, i).GetValueOrDefault();
                                                            // Volume is read from the green-time row and is
                                                            // stored only when present. An absent key is
                                                            // therefore different from a volume of 0, which
                                                            // IsTurnAllowed relies on.
                                                            int? volume = ReadMovementInt(tPhase5, i);

                                                            if (volume.HasValue) cn.TurnVolume[label] = volume.Value;
                                                            // Speed is taken from the turn-label row, then from
                                                            // the volume row, and otherwise is 5; it is raised
                                                            // to at least 1. For example, a cell of "0" stores
                                                            // 1, and blanks in both rows store 5.
                                                            cn.TurnSpeed[label] = Math.Max(1, ReadMovementInt(tPhase7, i) ?? ReadMovementInt(tPhase6, i) ?? 5);
                                                        }
                                                        break;
                                                    }
                                            }
                                            break;
                                        }
                                    case SectionReading.PhaseInfoBlock:
                                        {
                                            // The header row is ignored and the label row becomes
                                            // phaseHeader. Every other row is passed with that
                                            // header, which is still null if the label row has not
                                            // been read yet.
                                            switch (arr[0])
                                            {
                                                case VissimLikeSUMO_utils.HEADER_PHASE_INFO:
                                                    {
                                                        break;
                                                    }
                                                case VissimLikeSUMO_utils.VISSIM_MOVEMENT_LABEL_TITLE:
                                                    {
                                                        phaseHeader = text.Split(separator, StringSplitOptions.None);
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        ReadSynchroPhaseInfo(network, arr, phaseHeader);
                                                        break;
                                                    }
                                            }
                                            break;
                                        }
                                    case SectionReading.FooterInfoBlock:
                                        {
                                            // Phase-id and label rows carry no values here. Every
                                            // other row is treated as one timing-plan setting for
                                            // the node in cell 1.
                                            switch (arr[0])
                                            {
                                                case VissimLikeSUMO_utils.HEADER_TURN_PHASE_ID:
                                                case VissimLikeSUMO_utils.VISSIM_MOVEMENT_LABEL_TITLE:
                                                    {
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        ReadSynchroTimePlan(network, arr);
                                                        break;
                                                    }
                                            }
                                            break;
                                        }
                                }
                            }
                        }
                    }
                    // Runs only once every link has been added, so a link can take a curve point
                    // from its opposite link whatever order the rows came in.
                    network.GetCurvePointFromOppositeLink();
                    return network;
                }
            }
            // Reached only when the path check at the top fails.
            throw new Exception(VissimLikeSUMO_utils.BAD_LOCATION_ERROR_MESSAGE);
        }

        /// <summary>
        /// Removes the separator constant, trims the text and parses it with the invariant culture;
        /// for example, " 12.5 " gives 12.5. Text that is not a number throws FormatException.
        /// </summary>
        internal static double ParseNumber(string text)
            => double.Parse(text.Replace(VissimLikeSUMO_utils.CHINESE_COMMA_SEPARATOR, string.Empty).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);

        /// <summary>
        /// Math.Round uses banker's rounding by default, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        internal static int ParseWholeNumber(string text) => (int)Math.Round(ParseNumber(text));

        /// <summary>
        /// Each cell of tokens from index 2 is paired with the label in the same column of
        /// directionLine, which is split on the same separator as the rows. The method returns
        /// without changes when the row has fewer than two cells, no label row exists, cell 1 is not
        /// an integer, or the node is not in the network.
        /// </summary>
        internal static void ReadMovementPhases(SynchroNetwork network, string[] tokens, string directionLine)
        {
            if (tokens.Length < 2 || string.IsNullOrEmpty(directionLine) || !int.TryParse(tokens[1], out int nodeId) || !network.isNodePresent(nodeId))
            {
                return;
            }

            string[] labels = directionLine.Split(new[] { VissimLikeSUMO_utils.NNO_SEPARATOR }, StringSplitOptions.None);
            SynchroNode node = network.Nodes[nodeId];
            // Stops at the end of the shorter of the two rows.
            for (int index = 2; index < tokens.Length && index < labels.Length; index++)
            {
                string plan = tokens[index].Trim();
                // Blank cells, non-numeric cells and values of 0 or less are skipped. A value such
                // as "2.0" is rounded to phase 2.
                if (plan.Length == 0 || !double.TryParse(plan, NumberStyles.Float, CultureInfo.InvariantCulture, out double phase) || phase <= 0)
                {
                    continue;
                }

                // The group for a label is created the first time that label is seen, so later
                // rows for the same label add to the same group.
                MovementGroup movement = node.GetBuildMovementPhases(labels[index].Trim());
                int phaseNumber = (int)Math.Round(phase);
                // The prefix of cell 0 picks the list. Any row that matches neither the permitted
                // nor the detector prefix adds to Protected.
                if (tokens[0].StartsWith(VissimLikeSUMO_utils.MOVEMENT_PERMITTED_PHASE_MARKER, StringComparison.Ordinal)) movement.Permitted.Add(phaseNumber);
                else if (tokens[0].StartsWith(VissimLikeSUMO_utils.MOVEMENT_DETECTOR_PHASE_MARKER, StringComparison.Ordinal)) movement.Detector.Add(phaseNumber);
                else movement.Protected.Add(phaseNumber);
            }
        }

        /// <summary>
        /// Builds the network, including curve points, then computes link flows from turns, then
        /// updates bend external-link flows in that order.
        /// </summary>
        internal static SynchroNetwork LoadForProject(string path)
        {
            SynchroNetwork network = BuildNetwork(path);
            network.CalculateLinkFlowFromTurns();
            network.UpdateBendExternalLinkFlows();
            return network;
        }

        public static void ReadSynchroTimePlan(SynchroNetwork network, string[] tokens)
        {
            string header = tokens[0];
            // Cell 1 is converted before any check, so a row with fewer than two cells or a
            // non-numeric node cell throws.
            int nodeId = Convert.ToInt32(tokens[1]);
            // Rows for nodes not in the network, or with a blank value cell, are ignored. Only
            // cell 2 is read, so each row sets one value.
            if (!network.isNodePresent(nodeId) || tokens.Length <= 2 || string.IsNullOrWhiteSpace(tokens[2]))
            {
                return;
            }

            SynchroNode node = network.Nodes[nodeId];
            switch (header)
            {
                case VissimLikeSUMO_utils.HEADER_CONTROL_TYPE:
                    // Control type and the two offset references are rounded to whole numbers;
                    // cycle length and offset keep fractions as float. Headers not listed here are
                    // ignored.
                    node.ControlType = ParseWholeNumber(tokens[2]);
                    break;
                case VissimLikeSUMO_utils.HEADER_CYCLE_LENGTH:
                    node.CycleLength = (float)ParseNumber(tokens[2]);
                    break;
                case VissimLikeSUMO_utils.HEADER_OFFSET_REFERENCE_TO:
                    node.OffsetReferenceTo = ParseWholeNumber(tokens[2]);
                    break;
                case VissimLikeSUMO_utils.HEADER_OFFSET_REFERENCE_PHASE:
                    node.OffsetReferencePhase = ParseWholeNumber(tokens[2]);
                    break;
                case VissimLikeSUMO_utils.HEADER_OFFSET:
                    node.Offset = (float)ParseNumber(tokens[2]);
                    break;
            }
        }

        /// <summary>
        /// Every non-empty cell from index 2 applies the row's setting to the phase named in the
        /// same column of phaseMovementLabelTokens. That header must already be set and at least as
        /// long as the row.
        /// </summary>
        public static void ReadSynchroPhaseInfo(SynchroNetwork network, string[] tokens, string[] phaseMovementLabelTokens)
        {
            string header = tokens[0];
            int nodeId = Convert.ToInt32(tokens[1]);
            if (!network.isNodePresent(nodeId))
            {
                return;
            }

            SynchroNode node = network.Nodes[nodeId];
            for (int index = 2; index < tokens.Length; index++)
            {
                if (string.IsNullOrEmpty(tokens[index]))
                {
                    continue;
                }

                // The phase number is the header cell without its first character; for example,
                // "P4" gives 4. The phase is created if it does not exist yet.
                SignalPhase phase = node.GetBuildPhase(Convert.ToInt32(phaseMovementLabelTokens[index].Substring(1)));
                switch (header)
                {
                    case VissimLikeSUMO_utils.HEADER_TURN_BRP:
                        // BRP is kept as the raw cell text without any parsing.
                        phase.BRP = tokens[index];
                        break;
                    case VissimLikeSUMO_utils.HEADER_MIN_GREEN:
                        phase.MinGreen = ParseNumber(tokens[index]);
                        break;
                    case VissimLikeSUMO_utils.HEADER_MAX_GREEN:
                        phase.MaxGreen = ParseNumber(tokens[index]);
                        break;
                    case VissimLikeSUMO_utils.HEADER_VEH_EXTENSION:
                        phase.VehExtension = ParseNumber(tokens[index]);
                        break;
                    case VissimLikeSUMO_utils.HEADER_YELLOW:
                        phase.Yellow = ParseNumber(tokens[index]);
                        break;
                    case VissimLikeSUMO_utils.HEADER_RED_CLEARANCE:
                        phase.RedClearance = ParseNumber(tokens[index]);
                        break;
                    case VissimLikeSUMO_utils.HEADER_RECALL:
                        phase.Recall = ParseWholeNumber(tokens[index]);
                        break;
                    case VissimLikeSUMO_utils.HEADER_DUAL_ENTRY:
                        // Any non-zero number gives true, and "0" gives false.
                        phase.DualEntry = ParseNumber(tokens[index]) != 0;
                        break;
                    case VissimLikeSUMO_utils.HEADER_WALK:
                        phase.Walk = ParseNumber(tokens[index]);
                        // Walk and FDW only ever set HasPedPhase to true when positive. Neither
                        // one resets it to false.
                        if (phase.Walk > 0) phase.HasPedPhase = true;
                        break;
                    case VissimLikeSUMO_utils.HEADER_FDW:
                        phase.FDW = ParseNumber(tokens[index]);
                        if (phase.FDW > 0) phase.HasPedPhase = true;
                        break;
                }
            }
        }
    }

}
