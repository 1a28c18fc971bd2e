/*
 * Static helpers for numeric tests and formatting, a cached internet check, simple HTTP GETs,
 * string comparison and cleanup, and a JSON deep copy (de-duplicated recording of review issues is
 * in AppUtilities.Issues.cs, beside the network model it needs).
 * LastCheck and IsOnline are the only shared state. RefreshConnectivity updates them so that
 * callers get a cached answer for up to 30 minutes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using VHelper;
using Views;

internal static partial class AppUtilities
{
    public static DateTime LastCheck;
    public static bool IsOnline;
    public static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

    public static int GetDecimalPlaces(double value)
    {
        // The cast rounds the double to at most 15 significant digits and throws OverflowException
        // outside the decimal range.
        decimal decValue = (decimal)value;
        // Element 3 of decimal.GetBits carries the scale in bits 16 to 23, which is byte 2 of its
        // little-endian bytes. For 1.25 the scale is 2, so the method returns 2.
        return System.BitConverter.GetBytes(decimal.GetBits(decValue)[3])[2];
    }

    /// <summary>
    /// Picks one of three format strings by an ordinal, case-sensitive match on strConvertType. Any
    /// other type, null included, returns an empty string.
    /// </summary>
    public static string FormatWithUnit(double value, string strConvertType)
    {
        string strConvert = string.Empty;
        if (strConvertType == RuntimeGuard.Lookup(1924610369))
        {
            strConvert = string.Format(RuntimeGuard.Lookup(1924152216), value);
        }
        else if (strConvertType == RuntimeGuard.Lookup(1924150030))
        {
            strConvert = string.Format(RuntimeGuard.Lookup(1924482133), value);
        }
        else if (strConvertType == RuntimeGuard.Lookup(1924152204))
        {
            strConvert = string.Format(RuntimeGuard.Lookup(1924152305), value);
        }

        return strConvert;

    }
    public static double Clamp(double value, double min, double max)
    {
        // The min test runs before the max test, so when min exceeds max the result is always max:
        // Clamp(5, 10, 3) first becomes 10, then 3.
        if (value < min)
        {
            value = min;
        }
        if (value > max)
        {
            value = max;
        }
        return value;
    }

    public static bool IsNumeric(string input)
    {
        double parsed;
        // Parses with the current culture, so the accepted decimal separator follows user
        // settings. Null or empty input gives false.
        return double.TryParse(input, out parsed);
    }

    public static bool IsHostReachable(string hostaddress)
    {
        try
        {
            // Only DNS resolution is tried; no connection is opened. Any failure, such as an
            // unknown name or no network, counts as unreachable.
            System.Net.Dns.GetHostEntry(hostaddress);
            // no exception
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static bool RefreshConnectivity(bool force)
    {
        // LastCheck starts at DateTime.MinValue, so the first call always checks. Later calls
        // check when more than 30 minutes have passed, or when forced while the cached state is
        // offline. A forced call while online returns the cached value.
        if ((DateTime.UtcNow.Subtract(LastCheck).TotalMinutes > 30) || (force && (IsOnline == false)))
        {
            LastCheck = DateTime.UtcNow;
            // The second host is tried only when the first does not resolve, because ||
            // short-circuits.
            IsOnline = (IsHostReachable(RuntimeGuard.Lookup(1924152294)) || IsHostReachable(RuntimeGuard.Lookup(1924152285)));
        }
        return IsOnline;
    }

    public static string DownloadString(string pUrl)
    {

        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(pUrl);
        request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        request.Timeout = 20000;
        try
        {
            var response = (HttpWebResponse)request.GetResponse();
            // Only a 200 or 204 response whose final URI equals the requested one, ignoring case,
            // is read. Anything else, including a timeout after 20 seconds or any exception, ends
            // in an empty string.
            if ((response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent) && string.Equals(pUrl, response.ResponseUri.OriginalString, StringComparison.InvariantCultureIgnoreCase))
            {
                // a redirected response is not accepted

                using (response)
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    // The body is decoded as UTF-8 whatever charset the response declares.
                    string Out = sr.ReadToEnd();
                    sr.Close();

                    return Out;
                }
            }
            else
            {
                response.Close();
            }
        }
        catch (Exception)
        {
        }
        return string.Empty;
    }

    public static void SendGetRequest(string filename, string baseurl)
    {
        // baseurl and filename are joined as-is, so any separator must already be in one of them.
        // The body is discarded and every error ignored.
        string url = baseurl + filename;
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        try
        {
            var response = (HttpWebResponse)request.GetResponse();
            response.Close();
        }
        catch (Exception)
        {
            // nothing to do
        }
    }

    public static string BuildKeyValueList(string[] fields, string[] columns, List<string> foundcolumns)
    {
        string Out = string.Empty;

        for (int i = 0; i < fields.Length; i++)
        {
            // Each non-empty field not in foundcolumns adds one entry pairing the field with the
            // column at the same index, or an empty string when columns is shorter. Repeated
            // fields add repeated entries, because foundcolumns is never updated.
            if (!string.IsNullOrEmpty(fields[i]) && !foundcolumns.Contains(fields[i]))
            {
                Out += RuntimeGuard.Lookup(1924602141) + fields[i] + RuntimeGuard.Lookup(1924152266) + (i < columns.Length ? columns[i] : string.Empty) + RuntimeGuard.Lookup(1924152127);
            }
        }
        // Drops the last character of the joined text and leaves an empty result untouched.
        return Out.Length > 0 ? Out.Remove(Out.Length - 1) : Out;
    }

    public static bool IsLetterText(string input)
    {
        // TrueForAll is true for an empty array, so an empty string passes. Null input throws
        // before the test.
        return Array.TrueForAll<char>(input.ToCharArray(), x => Char.IsLetter(x));
    }

    public static bool IsDigitText(string input)
    {
        // Char.IsDigit accepts any Unicode decimal digit, not only 0 to 9.
        return Array.TrueForAll<char>(input.ToCharArray(), p => Char.IsDigit(p));
    }


    public static string PositiveNumber(double input, string format = "0.#")
    {
        // Zero and negative values give an empty string. The default format keeps at most one
        // decimal, so 2.46 becomes 2.5 and 3.0 becomes 3, using the current culture's separator.
        return (input > 0) ? input.ToString(format) : string.Empty;
    }

    public static string PositiveNumber(int input)
    {
        return (input > 0) ? input.ToString() : string.Empty;
    }

    public static string NormalizeKeyword(string keyword)
    {
        // Trims and lowercases with the current culture, so only the four matched keywords map to
        // a value and anything else returns empty. Null input throws.
        string keywordLower = keyword.Trim().ToLower();
        if (keywordLower == RuntimeGuard.Lookup(1924152102))
        {
            return RuntimeGuard.Lookup(1924536657);
        }
        else if (keywordLower == RuntimeGuard.Lookup(1924152081))
        {
            return RuntimeGuard.Lookup(1924536643);
        }
        else if (keywordLower == RuntimeGuard.Lookup(1924152064))
        {
            return RuntimeGuard.Lookup(1924536650);
        }
        else if (keywordLower == RuntimeGuard.Lookup(1924152176))
        {
            return RuntimeGuard.Lookup(1924536664);
        }
        else
        {
            return string.Empty;
        }
    }

    public static string RemoveMatches(string input)
    {
        Regex regex = new Regex(RuntimeGuard.Lookup(1924152160));
        return regex.Replace(input, string.Empty);
    }

    public static string LongestCommonSubstring(string str1, string str2)
    {
        int[,] num = new int[str1.Length + 1, str2.Length + 1]; // 2D array, initialized to 0   
        int endRow = 0;  //end of longest common substring in str1      
        int endCol = 0; //end of longest common substring in str2  

        for (int i = 0; i < str1.Length; i++)
        {
            for (int j = 0; j < str2.Length; j++)
            {
                if (str1[i] == str2[j])
                {
                    // num[i + 1, j + 1] is the length of the common run ending at str1[i] and
                    // str2[j]. A mismatch leaves it 0, which breaks the run.
                    num[i + 1, j + 1] = num[i, j] + 1;

                    // Strict greater-than keeps the first run found on ties. For abcd and xbcy,
                    // the run bc ends at i = 2, so endRow is 3, the length is 2, and Substring(1,
                    // 2) gives bc.
                    if (num[i + 1, j + 1] > num[endRow, endCol])
                    {
                        endRow = i + 1;
                        endCol = j + 1;
                    }
                }
            }
        }
        return str1.Substring(endRow - num[endRow, endCol], num[endRow, endCol]);
    }

    public static T DeepCopy<T>(this T source)
    {
        if (ReferenceEquals(source, null))
        {
            return default(T);
        }
        // Replace makes Json.NET assign fresh collections instead of adding to ones a constructor
        // already filled, so initialized lists are not doubled.
        var settings = new Newtonsoft.Json.JsonSerializerSettings
        {
            ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace
        };
        // Only members Json.NET serializes survive the round trip, and the copy is built as the
        // declared type T.
        return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(Newtonsoft.Json.JsonConvert.SerializeObject(source), settings);
    }

    public static double ComputeDelta(System.Collections.Generic.Dictionary<long, double> startvolume, System.Collections.Generic.Dictionary<long, double> currentvolume, double distance, long time)
    {
        double volume;
        if (startvolume != null && currentvolume != null && startvolume.ContainsKey(time) && currentvolume.ContainsKey(time))
        {
            // Start plus distance minus current at the same key: 100 + 20 - 90 gives 30. A missing
            // dictionary or key yields -1.
            volume = (startvolume[time] + distance) - currentvolume[time];
        }
        else
        {
            volume = -1;
        }
        return volume;
    }

    public static double Interpolate(double a, double b, double slope)
    {
        // Linear: slope 0 gives a and 1 gives b, and 0.25 between 10 and 20 gives 12.5. Slopes
        // outside 0 to 1 extrapolate.
        return a + ((b - a) * slope);
    }

}
