/*
 * Names the markers, row headers and separators of the exported network file that
 * SynchroNetworkBuilder reads. Cells are tab separated; a '#' inside a number cell is removed
 * before conversion. Lines starting with '[' are section markers and carry no data.
 */
namespace VHelper
{
    internal static class VissimLikeSUMO_utils
    {
        public const string NNO_SEPARATOR = "\t";
        public const string CHINESE_COMMA_SEPARATOR = "#";
        public const string COMMENTS_MARKER = "[";
        public const string BAD_LOCATION_ERROR_MESSAGE = "Network file not found.";

        // Section markers
        public const string BEGIN_NODE_BLOCK_MARKER = "[NETWORK]";
        public const string NODE_BLOCK_MARKER = "[NET_LINK]";
        public const string BEGIN_LINK_BLOCK_MARKER = "[BUILD_PHASE]";
        public const string MOVEMENTS_BLOCK_MARKER = "[MOVEMENT_INFO]";
        public const string PHASE_INFO_BLOCK_MARKER = "[PHASE_MOVEMENT_INFO]";
        public const string FOOTER_INFO_BLOCK_MARKER = "[PHASE_INFO]";

        // Link block rows
        public const string LINK_BLOCK_MARKER = "NI";
        public const string LINK_ANGLE_BLOCK_MARKER = "ID";
        public const string TURN_LABEL_BLOCK_MARKER = "INTLABEL";
        public const string LINK_DISTANCE_BLOCK_MARKER = "RI";
        public const string TURN_VOLUME_BLOCK_MARKER = "INTPOS";
        public const string TURN_SPEED_BLOCK_MARKER = "TO";
        public const string TURN_LANE_BLOCK_MARKER = "CRVPOINT";
        public const string MOVEMENT_PHASE_BLOCK_MARKER = "LA";

        // Movement block rows
        public const string VISSIM_MOVEMENT_LABEL_TITLE = "CO";
        public const string HEADER_TIME_1 = "Lt_ID";
        public const string HEADER_TIME_2 = "Dn_ID";
        public const string HEADER_TURN_CLE_TIME = "SHARED";
        public const string HEADER_TURN_GREEN_TIME = "VOL";
        public const string HEADER_TURN_LABEL_1 = "LOC";
        public const string HEADER_MOVEMENT_PHASE_1 = "Phase1";
        public const string HEADER_MOVEMENT_PHASE_2 = "Phase2";
        public const string HEADER_MOVEMENT_PHASE_3 = "Phase3";
        public const string HEADER_MOVEMENT_PHASE_4 = "Phase4";
        public const string HEADER_MOVEMENT_PHASE_5 = "PermPhase1";
        public const string HEADER_MOVEMENT_PHASE_6 = "PermPhase2";
        public const string HEADER_MOVEMENT_PHASE_7 = "PermPhase3";
        public const string HEADER_MOVEMENT_PHASE_8 = "PermPhase4";
        public const string HEADER_MOVEMENT_PHASE_9 = "DetectPhase1";
        public const string HEADER_MOVEMENT_PHASE_10 = "DetectPhase2";
        public const string HEADER_MOVEMENT_PHASE_11 = "DetectPhase3";
        public const string HEADER_MOVEMENT_PHASE_12 = "DetectPhase4";
        public const string MOVEMENT_PERMITTED_PHASE_MARKER = "Perm";
        public const string MOVEMENT_DETECTOR_PHASE_MARKER = "Detect";

        // Phase block rows
        public const string HEADER_PHASE_INFO = "PM";
        public const string HEADER_TURN_BRP = "BRP";
        public const string HEADER_MIN_GREEN = "NG";
        public const string HEADER_MAX_GREEN = "XG";
        public const string HEADER_VEH_EXTENSION = "VExt";
        public const string HEADER_YELLOW = "Yel";
        public const string HEADER_RED_CLEARANCE = "Red";
        public const string HEADER_RECALL = "Recall";
        public const string HEADER_DUAL_ENTRY = "DualEntry";
        public const string HEADER_WALK = "WalkTime";
        public const string HEADER_FDW = "FlashDWalk";

        // Timing plan rows
        public const string HEADER_TURN_PHASE_ID = "ST";
        public const string HEADER_CONTROL_TYPE = "CT";
        public const string HEADER_CYCLE_LENGTH = "CY";
        public const string HEADER_OFFSET_REFERENCE_TO = "COR";
        public const string HEADER_OFFSET_REFERENCE_PHASE = "COP";
        public const string HEADER_OFFSET = "FO";
    }
}
