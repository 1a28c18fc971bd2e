/*
 * Converts XML text to typed values and writes numbers and booleans back as culture-independent
 * text. TryParseValue unwraps Nullable and hands off to a TryConvertValueAs overload for each
 * type; GetAttributeOrDefault, GetRequiredXmlValueAs and ParseOrThrow build on it, the last two
 * throwing with resource-built messages. The formatters write infinities and booleans as resource
 * tokens that the parsers accept back. GetNumberFormat caches format strings in a dictionary
 * shared across threads, and DetectLineEnding scans a file for its first newline.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Xml;
using VHelper;

/// <summary>
/// Utility class for Type-Safe support, and converts XmlNode values to boolean, integer, or double. Returns default value if conversion fails.
/// </summary>
internal static partial class XmlValueParser
{
    /// <summary>
    /// Key is precision * 2 plus 1 for scientific notation, and the value is the format string,
    /// e.g. key 7 maps to "E3". ConcurrentDictionary lets concurrent callers share the cache.
    /// </summary>
    private static readonly ConcurrentDictionary<int, string> FormatCache = new();

    /// <summary>
    /// Reads the specified XML node value as an object of type T, or returns a default value if the conversion fails.
    /// </summary>
    /// <typeparam name="T">The type to which the XML node value is converted.</typeparam>
    /// <param name="node">The <see cref="XmlNode"/> containing the value to convert.</param>
    /// <param name="nodeName">The name of the XML node to retrieve from the specified node.</param>
    /// <param name="default">The value to return if the node is missing, empty, or cannot be converted to type T.</param>
    /// <returns>An instance of type <typeparamref name="T"/> representing the converted XML node value, or <paramref name="default"/> if the value cannot be retrieved or converted.</returns>
    public static T GetAttributeOrDefault<T>(XmlNode node, string nodeName, T @default)
    {
        // Any failure reported by TryGetXmlValueAs yields @default, and the out value is then
        // ignored.
        return TryGetXmlValueAs<T>(node, nodeName, out T value)
            ? value
            : @default;
    }

    private static bool TryGetXmlValueAs<T>(XmlNode node, string nodeName, out T value)
    {
        // A missing node or attribute, or an empty value, fails like an unparsable one.
        string? rawValue = node?.Attributes?[nodeName]?.Value;
        if (string.IsNullOrEmpty(rawValue))
        {
            value = default!;
            return false;
        }
        return TryParseValue<T>(rawValue, out value);
    }

    private static T GetRequiredXmlValueAs<T>(XmlNode? node, string nodeName, string rawValue)
    {
        // Only rawValue is parsed; node and nodeName serve just to build the error message.
        if (!TryParseValue<T>(rawValue, out T value))
        {
            throw new InvalidDataException(
                GetNodeDisplayName(node) + LanguageManager.GetString("VB_TEXT_INVALID_XML_VALUE") + nodeName + LanguageManager.GetString("VB_MSG_AT_LINE") + rawValue + LanguageManager.GetString("VB_TEXT_INVALID_XML_VALUE_AS") + TypeToSerializationString(typeof(T)) + LanguageManager.GetString("VB_TEXT_INVALID_XML_VALUE_END"));
        }
        return value;
    }

    private static string GetNodeDisplayName(XmlNode? node)
    {
        if (node is null)
            return LanguageManager.GetString("VB_NODE_DEFAULT");

        // Attributes is null for non-element nodes, which also leaves id null, so only the node
        // name is shown.
        var id = node.Attributes?["id"]?.Value;

        return id is null
            ? node.Name
            : node.Name + LanguageManager.GetString("VB_NODE_ID_LEFT") + id + LanguageManager.GetString("VB_NODE_ID_RIGHT");
    }

    private static string TypeToSerializationString(Type type)
    {
        // Nullable types are unwrapped, so int? reports the integer word. int and long share that
        // word, and every other type, including double, reports the character word.
        type = Nullable.GetUnderlyingType(type) ?? type;
        if (type == typeof(int) || type == typeof(long))
        {
            return LanguageManager.GetString("VB_TYPE_INTEGER");
        }
        if (type == typeof(bool))
        {
            return LanguageManager.GetString("VB_TYPE_BOOLEAN");
        }
        return LanguageManager.GetString("VB_TYPE_CHARACTER");
    }

    public static T ParseOrThrow<T>(string value)
    {
        if (!TryParseValue<T>(value, out T returnValue))
        {
            throw new FormatException(LanguageManager.GetString("VB_NODE_ID_RIGHT") + value + LanguageManager.GetString("VB_TEXT_INVALID_XML_VALUE_AS") + TypeToSerializationString(typeof(T)) + LanguageManager.GetString("VB_TEXT_INVALID_XML_VALUE_END"));
        }
        return returnValue;
    }

    public static bool TryParseValue<T>(string? value, out T returnValue)
    {
        // int? is handled exactly like int. Types outside string, double, float, int, long and
        // bool throw NotSupportedException even for a null value.
        Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        bool pass;
        object? valueObj;
        if (type == typeof(string))
        {
            // Any non-null string passes, including an empty one.
            pass = value != null;
            valueObj = value;
        }
        else if (type == typeof(double))
        {
            pass = TryConvertValueAs(value, out double returnValueDouble);
            valueObj = returnValueDouble;
        }
        else if (type == typeof(float))
        {
            pass = TryConvertValueAs(value, out float returnValueFloat);
            valueObj = returnValueFloat;
        }
        else if (type == typeof(int))
        {
            pass = TryConvertValueAs(value, out int returnValueInt);
            valueObj = returnValueInt;
        }
        else if (type == typeof(long))
        {
            pass = TryConvertValueAs(value, out long returnValueLong);
            valueObj = returnValueLong;
        }
        else if (type == typeof(bool))
        {
            pass = TryConvertValueAs(value, out bool returnValueBool);
            valueObj = returnValueBool;
        }
        else
        {
            throw new NotSupportedException(LanguageManager.GetString("VB_TEXT_UNSUPPORTED_TYPE") + type.Name + LanguageManager.GetString("VB_TEXT_INVALID_XML_VALUE_END"));
        }

        // On failure returnValue is default(T), e.g. 0 for int or null for int?. Unboxing the
        // underlying value into a Nullable<T> is valid.
        returnValue = pass ? (T)valueObj! : default!;

        return pass;
    }

    private static bool TryConvertValueAs(string? value, out double returnValue)
    {
        // Parsing uses invariant culture, so "1.5" parses and "1,5" does not; failures then get
        // one more try against the infinity tokens.
        bool parsable = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out returnValue);
        if (parsable)
        {
            return true;
        }
        return IsInfinityString(value, out returnValue);
    }

    private static bool TryConvertValueAs(string? value, out float returnValue)
    {
        bool parsable = float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out returnValue);
        if (parsable)
        {
            return true;
        }
        if (!IsInfinityString(value, out double valueDouble))
            return false;
        // Infinity tokens become the matching float infinities.
        returnValue = (float)valueDouble;
        return true;
    }

    private static bool IsInfinityString(string? value, out double returnValue)
    {
        string? trimmed = value?.Trim();
        // Only an exact match of the trimmed text with an infinity token gives a nonzero value;
        // anything else, including null, gives 0.
        returnValue = trimmed == LanguageManager.GetString("VB_CHAR_Infinity_Positive") ? double.PositiveInfinity : trimmed == LanguageManager.GetString("VB_CHAR_Infinity_Negative") ? double.NegativeInfinity : 0;
        return returnValue != 0;
    }


    private static bool TryConvertValueAs(string? value, out int returnValue)
    {
        // First attempt direct parsing as a 32-bit integer.
        bool parsed = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out returnValue);
        // Direct integer parsing rejects decimal points and exponents, which the fallback below
        // handles.
        if (parsed)
        {
            return true;
        }

        // If direct parsing fails, attempt to interpret the string as a double.
        if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double doubleValue) ||
            doubleValue != Math.Floor(doubleValue) || doubleValue < int.MinValue || doubleValue > int.MaxValue)
        {
            return false;
        }

        // Reached only for whole numbers within int range in floating form, e.g. "1e3" gives 1000
        // and "3.0" gives 3; "2.5" and "3e10" return false.
        returnValue = (int)doubleValue;
        return true;
    }

    private static bool TryConvertValueAs(string? value, out long returnValue)
    {
        // First attempt direct parsing as a 64-bit integer.
        bool parsed = long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out returnValue);
        if (parsed)
        {
            return true;
        }
        
        // If direct parsing fails, attempt to interpret the string as a double.
        if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double doubleValue) ||
            doubleValue != Math.Floor(doubleValue) || Math.Abs(doubleValue) > 9007199254740992d)
        {
            return false;
        }
        // Whole values up to 2^53 in magnitude are accepted, the range in which a double holds
        // every integer exactly, e.g. "1e15" gives 1000000000000000.
        returnValue = (long)doubleValue;
        return true;
    }

    private static bool TryConvertValueAs(string? value, out bool returnValue)
    {
        string? trimmed = value?.Trim(); // Remove any leading or trailing whitespace.

        // Evaluate the string in a case-insensitive manner to determine its boolean equivalent.
        returnValue = string.Equals(trimmed, LanguageManager.GetString("VB_CHAR_True"), StringComparison.OrdinalIgnoreCase) || trimmed == LanguageManager.GetString("VB_CHAR_Lower_True");
        // True for either token set (case-insensitive or exact lower-case); any other text,
        // including null, returns false with returnValue false.
        return returnValue || string.Equals(trimmed, LanguageManager.GetString("VB_CHAR_False"), StringComparison.OrdinalIgnoreCase) || trimmed == LanguageManager.GetString("VB_CHAR_Lower_False");
    }

    /// <summary>
    /// Formats a double for serialization, using round-trip formatting except for very small values.
    /// </summary>
    /// <param name="num">The value to format.</param>
    /// <returns>The invariant string representation of the value.</returns>
    public static string FormatDouble(double num)
    {
        // Infinities are written as resource tokens that IsInfinityString parses back. NaN fails
        // the small-value test below and takes the format-string path.
        if (double.IsPositiveInfinity(num))
        {
            return LanguageManager.GetString("VB_CHAR_Infinity_Positive");
        }

        if (double.IsNegativeInfinity(num))
        {
            return LanguageManager.GetString("VB_CHAR_Infinity_Negative");
        }

        // Very small values are written in fixed-point notation through decimal.
        bool hasDecimalPlace = Math.Abs(num) < 0.0001;
        if (hasDecimalPlace)
        {
            // Values below 0.0001 in magnitude, zero included, go through decimal to avoid
            // exponent notation; values too small for decimal to hold come out as 0.
            return ((decimal)num).ToString(CultureInfo.InvariantCulture);
        }
        else
        {
            return num.ToString(LanguageManager.GetString("VB_CHAR_GROUP_R"), CultureInfo.InvariantCulture);
        }
    }

    internal static string DetectLineEnding(string filePath)
    {
        // Reads byte by byte until the first LF: CR before it gives "\r\n", otherwise "\n". A file
        // with no LF, empty included, gives "\r\n". The using statement closes the stream on every
        // return.
        using var stream = File.OpenRead(filePath);
        int previousByte = -1;
        int currentByte;
        while ((currentByte = stream.ReadByte()) >= 0)
        {
            if (currentByte == '\n')
            {
                return previousByte == '\r'
                    ? "\r\n"
                    : "\n";
            }

            previousByte = currentByte;
        }

        return "\r\n";
    }

    public static string FormatFloat(float num)
    {
        return num.ToString(LanguageManager.GetString("VB_CHAR_GROUP_R"), CultureInfo.InvariantCulture);
    }

    public static string FormatBool(bool value)
    {
        // These are the same tokens that the bool TryConvertValueAs accepts.
        return value ? LanguageManager.GetString("VB_CHAR_True") : LanguageManager.GetString("VB_CHAR_False");
    }

    /// <summary>
    /// Converts the specified double value to its serialization-safe string representation using the provided precision and scientific notation option.
    /// </summary>
    public static string FormatDoubleWithDigits(double value, int precision, bool useScientific)
    {
        // Example: precision 2 without scientific uses "F2", so 3.14159 becomes "3.14"; with
        // scientific it uses "E2", giving "3.14E+000".
        return value.ToString(GetNumberFormat(precision, useScientific), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Converts the specified single-precision floating-point value to its serialization-safe string representation using the provided precision and scientific notation option.
    /// </summary>
    public static string FormatFloatWithDigits(float value, int precision, bool useScientific)
    {
        return value.ToString(GetNumberFormat(precision, useScientific), CultureInfo.InvariantCulture);
    }

    private static string GetNumberFormat(int precision, bool useScientific)
    {
        // A negative precision throws before the cache is touched.
        if (precision < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(precision));
        }

        // The low bit of the key picks "E" or "F" and the remaining bits give the digit count,
        // e.g. precision 3 with scientific gives key 7, then "E" plus 3, i.e. "E3".
        return FormatCache.GetOrAdd(precision * 2 + (useScientific ? 1 : 0), key => ((key & 1) == 1 ? "E" : "F") + (key >> 1).ToString(CultureInfo.InvariantCulture));
    }

}
