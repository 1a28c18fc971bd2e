/*
 * Turns an override file into sorted rule lists and passes each list, with the file's path, to
 * the RoutingGenerationSettings replace method chosen by OverrideKind. All parsers read the file
 * through ReadLines (FileLineReader.cs), which yields numbered, trimmed, non-blank lines. Each
 * parser keys its rules in a dictionary, so a later entry for the same key replaces an earlier one; link closures are the exception and merge instead. A malformed entry
 * throws FormatException with its number. Parsing always finishes before the replace call, so the
 * settings are left unchanged when it throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal static partial class FileLineReader
{
    /// <summary>
    /// The four listed kinds each get their own looked-up text. Every other value, which
    /// ApplyOverrides treats as link closures, gets the default text.
    /// </summary>
    internal static string DescribeOverrideKind(OverrideKind kind)
    {
        string result;
        switch (kind)
        {
            case OverrideKind.RouteEndDistances:
                result = RuntimeGuard.Lookup(1924379984);
                break;
            case OverrideKind.DestinationOverrides:
                result = RuntimeGuard.Lookup(1924380332);
                break;
            case OverrideKind.RouteStartDistances:
                result = RuntimeGuard.Lookup(1924380401);
                break;
            case OverrideKind.RequiredThroughLinks:
                result = RuntimeGuard.Lookup(1924380367);
                break;
            default:
                result = RuntimeGuard.Lookup(1924380187);
                break;
        }
        return result;
    }

    internal static void ApplyOverrides(OverrideKind kind, string text, RoutingGenerationSettings settings)
    {
        // Start and end distances share one parser and differ only in which settings method
        // receives the result.
        switch (kind)
        {
            case OverrideKind.RouteEndDistances:
                settings.ReplaceRouteEndPositionOverrides(FileLineReader.ParseRoutePositionOverrides(text), text);
                break;
            case OverrideKind.DestinationOverrides:
                settings.ReplaceDestinationOverrideRules(FileLineReader.ParseDestinationOverrides(text), text);
                break;
            case OverrideKind.RouteStartDistances:
                settings.ReplaceRouteStartPositionOverrides(FileLineReader.ParseRoutePositionOverrides(text), text);
                break;
            case OverrideKind.RequiredThroughLinks:
                settings.ReplaceRequiredThroughLinkRules(FileLineReader.ParseRequiredThroughLinks(text), text);
                break;
            default:
                settings.ReplaceLinkClosureRules(FileLineReader.ParseLinkClosures(text), text);
                break;
        }
    }

    /// <summary>
    /// Each entry must be exactly "link,distance", with a long first and an int second. Both parts
    /// are trimmed, so "12, 40" gives LinkId 12 and DistanceMeters 40. Extra fields, a non-number
    /// or a distance outside int range throw. A repeated link keeps its last distance, and results
    /// are sorted by LinkId.
    /// </summary>
    private static List<RoutePositionOverride> ParseRoutePositionOverrides(string text)
    {
        Dictionary<long, RoutePositionOverride> dictionary = new Dictionary<long, RoutePositionOverride>();
        using (IEnumerator<Tuple<int, string>> enumerator = FileLineReader.ReadLines(text).GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Tuple<int, string> rule = enumerator.Current;
                string[] array = rule.Item2.Split(new char[]
                {
                    ','
                });
                long linkId = 0;
                int distanceMeters = 0;
                bool flag = array.Length != 2 || !long.TryParse(array[0].Trim(), out linkId) || !int.TryParse(array[1].Trim(), out distanceMeters);
                bool flag2 = flag;
                if (flag2)
                {
                    throw new FormatException(string.Format(RuntimeGuard.Lookup(1924380266), rule.Item1));
                }
                dictionary[linkId] = new RoutePositionOverride
                {
                    LinkId = linkId,
                    DistanceMeters = distanceMeters
                };
            }
        }
        return dictionary.Values.OrderBy((RoutePositionOverride m) => m.LinkId).ToList<RoutePositionOverride>();
    }

    /// <summary>
    /// Each entry is "originalDestination,newDestination,origins", where origins is a
    /// space-separated list holding at least one id. "5,9,1 2" gives two rules, for origins 1 and
    /// 2, each mapping original destination 5 to new destination 9.
    /// </summary>
    private static List<DestinationOverrideRule> ParseDestinationOverrides(string text)
    {
        Dictionary<Tuple<long, long>, DestinationOverrideRule> dictionary = new Dictionary<Tuple<long, long>, DestinationOverrideRule>();
        using (IEnumerator<Tuple<int, string>> enumerator = FileLineReader.ReadLines(text).GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Tuple<int, string> ruleEntry = enumerator.Current;
                int lineNumber = ruleEntry.Item1;
                string[] array = ruleEntry.Item2.Split(new char[]
                {
                    ','
                });
                long originalDestinationLinkId = 0;
                long newDestinationLinkId = 0;
                bool flag = array.Length != 3 || !long.TryParse(array[0].Trim(), out originalDestinationLinkId) || !long.TryParse(array[1].Trim(), out newDestinationLinkId);
                bool flag2 = flag;
                if (flag2)
                {
                    throw new FormatException(string.Format(RuntimeGuard.Lookup(1924380606), lineNumber));
                }
                string[] tokens = array[2].Split(new char[]
                {
                    ' '
                }, StringSplitOptions.RemoveEmptyEntries);
                bool flag3 = tokens.Length == 0;
                if (flag3)
                {
                    throw new FormatException(string.Format(RuntimeGuard.Lookup(1924380653), lineNumber));
                }
                int i = 0;
                while (i < tokens.Length)
                {
                    string token = tokens[i];
                    long originLinkId;
                    bool flag4 = !long.TryParse(token.Trim(), out originLinkId);
                    bool flag5 = flag4;
                    if (flag5)
                    {
                        throw new FormatException(string.Format(RuntimeGuard.Lookup(1924380473), lineNumber, token));
                    }
                    // Keyed by origin and original destination, so a later entry for the same pair
                    // replaces the new destination given earlier.
                    dictionary[Tuple.Create<long, long>(originLinkId, originalDestinationLinkId)] = new DestinationOverrideRule
                    {
                        OriginLinkId = originLinkId,
                        OriginalDestinationLinkId = originalDestinationLinkId,
                        NewDestinationLinkId = newDestinationLinkId
                    };
                    i++;
                }
            }
        }
        // Sorted by origin, then by original destination, so the output does not depend on input
        // order.
        return (from m in dictionary.Values
                orderby m.OriginLinkId, m.OriginalDestinationLinkId
                select m).ToList<DestinationOverrideRule>();
    }

    /// <summary>
    /// Each entry is "origin-destination,required" with exactly one required id. "3-8,5" gives
    /// OriginLinkId 3, DestinationLinkId 8 and RequiredLinkId 5. Because '-' separates the pair, a
    /// negative id in the pair yields extra pieces and fails. A later entry for the same pair
    /// replaces the earlier required link.
    /// </summary>
    private static List<RequiredThroughLinkRule> ParseRequiredThroughLinks(string text)
    {
        Dictionary<Tuple<long, long>, RequiredThroughLinkRule> dictionary = new Dictionary<Tuple<long, long>, RequiredThroughLinkRule>();
        using (IEnumerator<Tuple<int, string>> enumerator = FileLineReader.ReadLines(text).GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Tuple<int, string> ruleEntry = enumerator.Current;
                string[] array = ruleEntry.Item2.Split(new char[]
                {
                    ','
                });
                string[] pair = (array.Length != 0) ? array[0].Split(new char[]
                {
                    '-'
                }) : new string[0];
                string[] required = (array.Length > 1) ? array[1].Split(new char[]
                {
                    ' '
                }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
                long originLinkId = 0;
                long destinationLinkId = 0;
                long requiredLinkId = 0;
                // The length checks come first, so the short-circuiting || never parses an element
                // that is not there.
                bool flag = array.Length != 2 || pair.Length != 2 || required.Length != 1 || !long.TryParse(pair[0].Trim(), out originLinkId) || !long.TryParse(pair[1].Trim(), out destinationLinkId) || !long.TryParse(required[0].Trim(), out requiredLinkId);
                bool flag2 = flag;
                if (flag2)
                {
                    throw new FormatException(string.Format(RuntimeGuard.Lookup(1924380425), ruleEntry.Item1));
                }
                dictionary[Tuple.Create<long, long>(originLinkId, destinationLinkId)] = new RequiredThroughLinkRule
                {
                    OriginLinkId = originLinkId,
                    DestinationLinkId = destinationLinkId,
                    RequiredLinkId = requiredLinkId
                };
            }
        }
        return (from m in dictionary.Values
                orderby m.OriginLinkId, m.DestinationLinkId
                select m).ToList<RequiredThroughLinkRule>();
    }

    /// <summary>
    /// Each entry is "routePoint" or "routePoint,closedIds", with the ids separated by spaces.
    /// Entries for the same route point merge: "4,7 9" and "4,9 2" give one rule with ClosedLinkIds
    /// 2, 7, 9, and the set drops duplicates.
    /// </summary>
    private static List<LinkClosureRule> ParseLinkClosures(string text)
    {
        Dictionary<long, HashSet<long>> dictionary = new Dictionary<long, HashSet<long>>();
        using (IEnumerator<Tuple<int, string>> enumerator = FileLineReader.ReadLines(text).GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Tuple<int, string> ruleEntry = enumerator.Current;
                int ruleIndex = ruleEntry.Item1;
                string[] array = ruleEntry.Item2.Split(new char[]
                {
                    ','
                });
                long routePointLinkId = 0;
                // && binds tighter than ||, so the entry fails when it has neither one nor two
                // fields, or when the route point is not a long.
                bool flag = array.Length != 1 && array.Length != 2 || !long.TryParse(array[0].Trim(), out routePointLinkId);
                bool flag2 = flag;
                if (flag2)
                {
                    throw new FormatException(string.Format(RuntimeGuard.Lookup(1924380494), ruleIndex));
                }
                HashSet<long> hashSet;
                bool flag3 = !dictionary.TryGetValue(routePointLinkId, out hashSet);
                bool flag4 = flag3;
                if (flag4)
                {
                    // The set is created before the ids are parsed, so a route point listed alone
                    // still yields a rule, with an empty list if no other entry adds ids.
                    hashSet = new HashSet<long>();
                    dictionary.Add(routePointLinkId, hashSet);
                }
                string[] tokens = (array.Length == 2) ? array[1].Split(new char[]
                {
                    ' '
                }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
                int i = 0;
                while (i < tokens.Length)
                {
                    string token = tokens[i];
                    long closedLinkId;
                    bool flag5 = !long.TryParse(token.Trim(), out closedLinkId);
                    bool flag6 = flag5;
                    if (flag6)
                    {
                        throw new FormatException(string.Format(RuntimeGuard.Lookup(1924380800), ruleIndex, token));
                    }
                    hashSet.Add(closedLinkId);
                    i++;
                }
            }
        }
        // Rules are sorted by route point and each closed list ascending, so the output does not
        // depend on input order.
        return (from m in dictionary
                orderby m.Key
                select new LinkClosureRule
                {
                    OriginLinkId = m.Key,
                    ClosedLinkIds = m.Value.OrderBy((long linkId) => linkId).ToList<long>()
                }).ToList<LinkClosureRule>();
    }
}
