/*
 * Static helpers that turn seconds into text, shorten long paths, and escape values for XML and
 * CSV. The time helpers reject negative durations, and start times outside one day, with
 * ArgumentOutOfRangeException. EscapeCsvField passes the quoting itself to QuoteField.
 */
using System;
using System.Globalization;
using System.Security;

public static class FormatHelpers
{
    public static string FormatHms(int seconds)
    {
        if (seconds < 0)
        {
            throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924440219), RuntimeGuard.Lookup(1924440204));
        }

        // Hours are not capped at 24: 3725 splits into 1, 2 and 5, and 90000 into 25, 0 and 0.
        int num = seconds / 3600;
        int num2 = seconds % 3600 / 60;
        int num3 = seconds % 60;
        return string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924440277), new object[3]
        {
            num,
            num2,
            num3
        });
    }

    public static string FormatClock(int start, int offset)
    {
        if (start < 0 || start >= 86400)
        {
            throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924440270), RuntimeGuard.Lookup(1924440115));
        }

        // The offset is added as plain seconds to today's local date, so start 86000 with offset
        // 1000 reaches 87000 seconds, which is 00:10:00 on the next day.
        DateTime date = DateTime.Today.AddSeconds(start);
        DateTime dateTime = date.AddSeconds(offset);
        return dateTime.ToString(RuntimeGuard.Lookup(1924610982));
    }

    public static string FormatTime(int start, int offset, string mode)
    {
        // Outside clock mode the start is ignored and only the offset is printed, as an invariant
        // integer.
        return ((mode == RuntimeGuard.Lookup(1924440073)) ? FormatClock(start, offset) : offset.ToString(CultureInfo.InvariantCulture));
    }

    public static string FormatPlaceholders(object value, int count)
    {
        string text = string.Empty;
        for (int i = 0; i < count; i++)
        {
            text += RuntimeGuard.Lookup(1924554142);
        }

        string format = RuntimeGuard.Lookup(1924440187) + text + RuntimeGuard.Lookup(1924440175);
        return string.Format(format, value);
    }

    public static string Abbreviate(string path)
    {
        string text;
        int num;
        string result;
        try
        {
            // Keeps the head up to the first separator and, for a path over 70 characters, a tail
            // from the last separator at or before index Length - 70; a result still over 100
            // characters is cut to its last 70.
            int num2 = path.IndexOf(RuntimeGuard.Lookup(1924440151));
            num = 0;
            if (path.Length > 70)
            {
                num = path.LastIndexOf(RuntimeGuard.Lookup(1924440151), path.Length - 70);
            }

            text = ((num2 < num) ? (path.Substring(0, num2) + RuntimeGuard.Lookup(1924440159) + path.Substring(num)) : path);
            if (text.Length > 100)
            {
                result = text.Substring(text.Length - 70);
            }
            else
            {
                result = text;
            }
        }
        catch
        {
            // A null path or a failed Substring ends here, and the path is returned unchanged.
            result = path;
        }

        return result;
    }

    public static bool ContainsText(this string source, string text, StringComparison comparison)
    {
        // A null source gives false through the lifted comparison instead of throwing.
        return source?.IndexOf(text, comparison) >= 0;
    }

    public static string StripMarkers(this string source)
    {
        string text = source.Replace(RuntimeGuard.Lookup(1924602141), string.Empty).Replace(RuntimeGuard.Lookup(1924428917), string.Empty);
        return text;
    }

    public static string EscapeXml(string value)
    {
        return SecurityElement.Escape(value ?? string.Empty);
    }

    public static string QuoteField(string value)
    {
        return RuntimeGuard.Lookup(1924602141) + (value ?? string.Empty).Replace(RuntimeGuard.Lookup(1924602141), RuntimeGuard.Lookup(1924440128)) + RuntimeGuard.Lookup(1924602141);
    }

    public static string EscapeCsvField(string value)
    {
        string text = value ?? string.Empty;
        // Only values with a comma, double quote, CR or LF are quoted, so a,b goes through
        // QuoteField while ab is returned as is.
        return (text.IndexOfAny(new char[4]
        {
            ',',
            '"',
            '\r',
            '\n'
        }) >= 0) ? QuoteField(text) : text;
    }
}
