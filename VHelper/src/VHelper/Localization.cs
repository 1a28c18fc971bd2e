/*
 * Localization: the visual builder's hidden-string table (numbered texts of the lane-change and
 * error overlays). Like LocalizedStrings, its table is not shipped: each member returns its own
 * number as text, never a decoded string.
 */
namespace VHelper
{
    internal static class Localization
    {
        internal static string LOCALIZED_STRING_129_0 => "129_0";
        internal static string LOCALIZED_STRING_130 => "130";
        internal static string LOCALIZED_STRING_131 => "131";
        internal static string LOCALIZED_STRING_132 => "132";
        internal static string LOCALIZED_STRING_133 => "133";
        internal static string LOCALIZED_STRING_134_0 => "134_0";
        internal static string LOCALIZED_STRING_135 => "135";
        internal static string LOCALIZED_STRING_135_0 => "135_0";
        internal static string LOCALIZED_STRING_135_1 => "135_1";
        internal static string LOCALIZED_STRING_135_2 => "135_2";
        internal static string LOCALIZED_STRING_136 => "136";
        internal static string LOCALIZED_STRING_137 => "137";
        internal static string LOCALIZED_STRING_138 => "138";
        internal static string LOCALIZED_STRING_139 => "139";
        internal static string LOCALIZED_STRING_140 => "140";
        internal static string LOCALIZED_STRING_141 => "141";
        internal static string LOCALIZED_STRING_142 => "142";
        internal static string LOCALIZED_STRING_143 => "143";
        internal static string LOCALIZED_STRING_144 => "144";
        internal static string LOCALIZED_STRING_145 => "145";
        internal static string LOCALIZED_STRING_146 => "146";
        internal static string LOCALIZED_STRING_147 => "147";
        internal static string LOCALIZED_STRING_148 => "148";
        internal static string LOCALIZED_STRING_149 => "149";
        internal static string LOCALIZED_STRING_150 => "150";
        internal static string LOCALIZED_STRING_151 => "151";
    }
}
