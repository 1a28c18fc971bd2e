/*
 * Holds plain data carriers for route link ends, link records, timed nodes and diff settings, plus
 * LineDiffer, a line-by-line text comparer. Compare splits both texts into lines, builds one
 * comparison key per line through NumericKey, and then walks the two arrays together. Lines with
 * equal keys are paired, and a tail left on one side is reported alone. When the keys differ, a
 * bounded look-ahead (FindNextMatch) finds the nearest common key, and AddUnmatchedRange pairs off
 * the gap before it. Every emitted pair goes through AddLine, which classifies it and counts it in
 * a CounterSet that is returned with the result list.
 */
using CorridorEditor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

/// <summary>
/// Keeps a reference RouteSegment next to its own end values, so MatchesReference can tell whether
/// those values still agree with the segment.
/// </summary>
internal sealed class LinkEndState
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private RouteSegment routeSegment;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private List<long> connectorIds;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private long endLinkId;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double endDistance;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool isActive;

    public LinkEndState()
    {
    }

    public RouteSegment StoredValue()
    {
        return this.routeSegment;
    }

    /// <summary>
    /// The StoredValue setters are told apart only by parameter type. An int argument converts to
    /// double and so sets endDistance, while a bool sets isActive.
    /// </summary>
    public void StoredValue(RouteSegment value)
    {
        this.routeSegment = value;
    }

    public List<long> GetConnectorIds()
    {
        return this.connectorIds;
    }

    public void StoredValue(List<long> value)
    {
        this.connectorIds = value;
    }

    public long EndLinkID
    {
        get
        {
            return this.endLinkId;
        }
        set
        {
            this.endLinkId = value;
        }
    }

    public double GetEndDistance()
    {
        return this.endDistance;
    }

    public void StoredValue(double value)
    {
        this.endDistance = value;
    }

    public bool GetIsActive()
    {
        return this.isActive;
    }

    public void StoredValue(bool value)
    {
        this.isActive = value;
    }

    /// <summary>
    /// Compares the end link id, the distance with exact double equality, and the connector ids in
    /// order. isActive takes no part. A null segment or a null connector list on either side throws
    /// instead of returning false.
    /// </summary>
    public bool MatchesReference()
    {
        return this.EndLinkID == this.StoredValue().EndLinkID && this.GetEndDistance() == this.StoredValue().EndDistance && this.GetConnectorIds().SequenceEqual(this.StoredValue().ComponentLinkConnector);
    }
}

public sealed partial class LinkRecord2
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private long id;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private long fromNode;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private long toNode;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string linkSequence;

    public LinkRecord2()
    {
    }

    public long ID
    {
        get
        {
            return this.id;
        }
        set
        {
            this.id = value;
        }
    }

    public long FromNode
    {
        get
        {
            return this.fromNode;
        }
        set
        {
            this.fromNode = value;
        }
    }

    public long ToNode
    {
        get
        {
            return this.toNode;
        }
        set
        {
            this.toNode = value;
        }
    }

    /// <summary>
    /// Stored as given, with no parsing or check against FromNode and ToNode.
    /// </summary>
    public string LinkSequence
    {
        get
        {
            return this.linkSequence;
        }
        set
        {
            this.linkSequence = value;
        }
    }
}

public static partial class LineDiffer
{
    private static readonly System.Text.RegularExpressions.Regex LineValueRegex = new System.Text.RegularExpressions.Regex(StringTable.Lookup(114545227), System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// Drives ReplaceNumbers, and its matches are the tokens that get rounded. The pattern text
    /// comes from StringTable.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex NumberRegex = new System.Text.RegularExpressions.Regex(StringTable.Lookup(114545548), System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// Drives NormalizeRanges. The named groups it reads are looked up in StringTable.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex RangeRegex = new System.Text.RegularExpressions.Regex(StringTable.Lookup(114545602), System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// Example with left A,B,C and right A,X,C: A pairs with A. B and X differ, so FindNextMatch
    /// from (1,1) finds C at (2,2), and AddUnmatchedRange pairs B with X. Then C pairs with C.
    /// Cancellation is checked at the start, once per line while building keys, and once per loop
    /// pass.
    /// </summary>
    public static CompareResult Compare(string left, string right, decimal tolerance, System.Threading.CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        string[] leftLines = LineDiffer.SplitLines(left);
        string[] rightLines = LineDiffer.SplitLines(right);
        string[] leftKeys = LineDiffer.NormalizeLines(leftLines, tolerance, cancellationToken);
        string[] rightKeys = LineDiffer.NormalizeLines(rightLines, tolerance, cancellationToken);
        // The capacity is only a hint, because gaps and tails can produce more entries than the
        // longer side has lines.
        List<ValidationResult> results = new List<ValidationResult>(Math.Max(leftLines.Length, rightLines.Length));
        CounterSet counters = new CounterSet();
        int leftIndex = 0;
        int rightIndex = 0;
        // Every pass advances at least one index. A match found by FindNextMatch can never be the
        // current pair, because equal keys are caught first, so the gap always holds at least one
        // line.
        while (leftIndex < leftLines.Length || rightIndex < rightLines.Length)
        {
            cancellationToken.ThrowIfCancellationRequested();
            bool hasLeft = leftIndex < leftLines.Length;
            bool hasRight = rightIndex < rightLines.Length;
            if (hasLeft && hasRight && StringComparer.Ordinal.Equals(leftKeys[leftIndex], rightKeys[rightIndex]))
            {
                LineDiffer.AddLine(results, counters, new int?(leftIndex), new int?(rightIndex), leftLines[leftIndex], rightLines[rightIndex], tolerance);
                leftIndex++;
                rightIndex++;
            }
            else if (!hasLeft || !hasRight)
            {
                // One side is used up, so the other side's current line is emitted with a null
                // partner, and ClassifyLine reports it as Missing.
                LineDiffer.AddLine(results, counters, hasLeft ? new int?(leftIndex) : default(int?), hasRight ? new int?(rightIndex) : default(int?), hasLeft ? leftLines[leftIndex] : null, hasRight ? rightLines[rightIndex] : null, tolerance);
                if (hasLeft)
                {
                    leftIndex++;
                }
                if (hasRight)
                {
                    rightIndex++;
                }
            }
            else
            {
                int leftMatch;
                int rightMatch;
                LineDiffer.FindNextMatch(leftKeys, rightKeys, leftIndex, rightIndex, out leftMatch, out rightMatch);
                if (leftMatch >= 0 && rightMatch >= 0)
                {
                    LineDiffer.AddUnmatchedRange(results, counters, leftLines, rightLines, leftIndex, rightIndex, leftMatch, rightMatch, tolerance);
                    leftIndex = leftMatch;
                    rightIndex = rightMatch;
                }
                else
                {
                    // No common key was found within the window, so the current lines are forced
                    // together as one changed pair. Both indexes step by one before the search is
                    // tried again.
                    LineDiffer.AddLine(results, counters, new int?(leftIndex), new int?(rightIndex), leftLines[leftIndex], rightLines[rightIndex], tolerance);
                    leftIndex++;
                    rightIndex++;
                }
            }
        }
        return new CompareResult(results, counters);
    }

    /// <summary>
    /// Searches at most 200 keys ahead on each side and returns the pair with the smallest combined
    /// offset, or -1 for both when none exists. Only the first occurrence of each key in the right
    /// window is considered. A strict less-than keeps the earliest left line among ties. Example:
    /// with starts of 5 and 5, a left key at 7 that first appears at right 6 has distance 2+1=3.
    /// </summary>
    private static void FindNextMatch(string[] leftKeys, string[] rightKeys, int leftStart, int rightStart, out int leftMatch, out int rightMatch)
    {
        int leftEnd = Math.Min(leftKeys.Length, leftStart + 200);
        int rightEnd = Math.Min(rightKeys.Length, rightStart + 200);
        leftMatch = -1;
        rightMatch = -1;
        int bestDistance = int.MaxValue;
        Dictionary<string, int> firstRightIndex = new Dictionary<string, int>(StringComparer.Ordinal);
        for (int k = rightStart; k < rightEnd; k++)
        {
            if (!firstRightIndex.ContainsKey(rightKeys[k]))
            {
                firstRightIndex.Add(rightKeys[k], k);
            }
        }
        for (int l = leftStart; l < leftEnd; l++)
        {
            int rightPosition;
            if (firstRightIndex.TryGetValue(leftKeys[l], out rightPosition))
            {
                int distance = l - leftStart + (rightPosition - rightStart);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    leftMatch = l;
                    rightMatch = rightPosition;
                }
            }
        }
    }

    /// <summary>
    /// Pairs the gap lines by position. The longer side's extra lines get a null partner. Example:
    /// with two left lines and three right lines, two pairs are classified by content and the third
    /// right line is reported as Missing.
    /// </summary>
    private static void AddUnmatchedRange(List<ValidationResult> results, CounterSet counters, string[] leftLines, string[] rightLines, int leftStart, int rightStart, int leftEnd, int rightEnd, decimal tolerance)
    {
        int leftIndex = leftStart;
        int rightIndex = rightStart;
        while (leftIndex < leftEnd || rightIndex < rightEnd)
        {
            bool hasLeft = leftIndex < leftEnd;
            bool hasRight = rightIndex < rightEnd;
            LineDiffer.AddLine(results, counters, hasLeft ? new int?(leftIndex) : default(int?), hasRight ? new int?(rightIndex) : default(int?), hasLeft ? leftLines[leftIndex] : null, hasRight ? rightLines[rightIndex] : null, tolerance);
            if (hasLeft)
            {
                leftIndex++;
            }
            if (hasRight)
            {
                rightIndex++;
            }
        }
    }

    /// <summary>
    /// Turns zero-based indexes into one-based line numbers. A null line is classified as empty
    /// text, but the stored ValidationResult keeps the null.
    /// </summary>
    private static void AddLine(List<ValidationResult> results, CounterSet counters, int? leftIndex, int? rightIndex, string leftLine, string rightLine, decimal tolerance)
    {
        bool hasLeft = leftIndex.HasValue;
        bool hasRight = rightIndex.HasValue;
        // An absent side is shown by a null index, not by the line text. So an empty line that is
        // present is never treated as missing.
        ComparisonResult comparison = LineDiffer.ClassifyLine(leftLine ?? string.Empty, rightLine ?? string.Empty, hasLeft, hasRight, tolerance);
        results.Add(new ValidationResult(hasLeft ? new int?(leftIndex.Value + 1) : default(int?), hasRight ? new int?(rightIndex.Value + 1) : default(int?), leftLine, rightLine, comparison));
        LineDiffer.CountResult(counters, comparison);
    }

    /// <summary>
    /// The checks run in order: absence first, then exact ordinal equality, then equality of
    /// numeric keys, and otherwise Different. Keys are computed again here rather than taken from
    /// Compare. A pair that Compare matched by key can therefore only come out as Same or
    /// IgnoredNumericFormat.
    /// </summary>
    private static ComparisonResult ClassifyLine(string leftLine, string rightLine, bool hasLeft, bool hasRight, decimal tolerance)
    {
        bool missing = !hasLeft || !hasRight;
        ComparisonResult result;
        if (missing)
        {
            result = ComparisonResult.Missing;
        }
        else
        {
            bool same = StringComparer.Ordinal.Equals(leftLine, rightLine);
            if (same)
            {
                result = ComparisonResult.Same;
            }
            else
            {
                string leftKey = LineDiffer.NumericKey(leftLine, tolerance);
                string rightKey = LineDiffer.NumericKey(rightLine, tolerance);
                bool sameKey = StringComparer.Ordinal.Equals(leftKey, rightKey);
                if (sameKey)
                {
                    result = ComparisonResult.IgnoredNumericFormat;
                }
                else
                {
                    result = ComparisonResult.Different;
                }
            }
        }
        return result;
    }

    // The numeric-format key of a line waits in ReadEntityData.NormalizeLine.cs (its number
    // evaluator NumberContext.NormalizeMatch exists nowhere); until it builds, the key is the line
    // itself, so lines that differ only in number format count as different.
    private static string NumericKey(string line, decimal tolerance)
    {
        string key = line;
        LineDiffer.NormalizeNumericKey(line, tolerance, ref key);
        return key;
    }

    /// <summary>
    /// A partial method may have no body. Callers therefore seed key with a usable value before the
    /// call, and an implementation replaces it through the ref parameter.
    /// </summary>
    static partial void NormalizeNumericKey(string line, decimal tolerance, ref string key);

    private static bool HasFormatPrefix(string line)
    {
        // Calling TrimStart with an empty array trims leading white space. The prefix test is
        // ordinal, so it is case-sensitive.
        return line.TrimStart(new char[0]).StartsWith(StringTable.Lookup(114510686), StringComparison.Ordinal);
    }

    /// <summary>
    /// Each comma-separated item is rewritten from its three rounded group values if RangeRegex
    /// matches and all three round. Otherwise only the numbers inside the trimmed item are rounded.
    /// A group that did not take part has an empty value, which fails rounding and sends the item
    /// down the fallback path. The parts are joined with a separator from StringTable.
    /// </summary>
    private static string NormalizeRanges(string text, decimal tolerance)
    {
        List<string> parts = new List<string>();
        string[] items = text.Split(new char[]
        {
                ','
        });
        foreach (string item in items)
        {
            System.Text.RegularExpressions.Match match = LineDiffer.RangeRegex.Match(item);
            if (!match.Success)
            {
                parts.Add(LineDiffer.NormalizeNumbers(item.Trim(), tolerance));
            }
            else
            {
                string from;
                string to = null;
                string factor = null;
                bool invalid = !LineDiffer.TryRoundNumber(match.Groups[StringTable.Lookup(114327359)].Value, tolerance, out from) || !LineDiffer.TryRoundNumber(match.Groups[StringTable.Lookup(114545844)].Value, tolerance, out to) || !LineDiffer.TryRoundNumber(match.Groups[StringTable.Lookup(114545849)].Value, tolerance, out factor);
                if (invalid)
                {
                    parts.Add(LineDiffer.NormalizeNumbers(item.Trim(), tolerance));
                }
                else
                {
                    // The factor is left out when it rounds to within tolerance of one, so a range
                    // with a unit factor and one without a factor share a key.
                    bool isOne = LineDiffer.IsOne(factor, tolerance);
                    if (!isOne)
                    {
                        parts.Add(from + StringTable.Lookup(114327192) + to + StringTable.Lookup(114352750) + factor);
                    }
                    else
                    {
                        parts.Add(from + StringTable.Lookup(114327192) + to);
                    }
                }
            }
        }
        return string.Join(StringTable.Lookup(114315561), parts);
    }

    /// <summary>
    /// The whole text is tried as a single number first. Text with no colon and no comma fails at
    /// once. Otherwise each number inside it is rounded, and success means at least one number was
    /// rounded. On failure normalized may still hold the text unchanged.
    /// </summary>
    private static bool TryNormalizeValue(string text, decimal tolerance, out string normalized)
    {
        LineDiffer.ResultFlag flag = new LineDiffer.ResultFlag();
        normalized = null;
        bool result;
        if (LineDiffer.TryRoundNumber(text, tolerance, out normalized))
        {
            result = true;
        }
        else
        {
            bool plain = text.IndexOf(':') < 0 && text.IndexOf(',') < 0;
            if (plain)
            {
                result = false;
            }
            else
            {
                // Reset before the replacement runs, so the result reflects only this call's
                // matches.
                flag.matched = false;
                normalized = LineDiffer.ReplaceNumbers(text, tolerance, new Action(flag.MarkMatched));
                result = flag.matched;
            }
        }
        return result;
    }

    private static string NormalizeNumbers(string text, decimal tolerance)
    {
        return LineDiffer.ReplaceNumbers(text, tolerance, null);
    }

    /// <summary>
    /// A fresh context per call carries the tolerance and the optional callback into the match
    /// evaluator. Nothing is shared between calls.
    /// </summary>
    private static string ReplaceNumbers(string text, decimal tolerance, Action onMatch)
    {
        LineDiffer.ReplaceContext context = new LineDiffer.ReplaceContext();
        context.tolerance = tolerance;
        context.onMatch = onMatch;
        return LineDiffer.NumberRegex.Replace(text, new System.Text.RegularExpressions.MatchEvaluator(context.ReplaceMatch));
    }

    /// <summary>
    /// A tolerance of zero or below demands exactly one. With a tolerance of 0.01, 0.995 gives a
    /// difference of 0.005 and passes, while 1.02 fails. Text that cannot be parsed is never one.
    /// </summary>
    private static bool IsOne(string text, decimal tolerance)
    {
        decimal value;
        bool result;
        if (!decimal.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
        {
            result = false;
        }
        else
        {
            decimal allowed = (tolerance > 0m) ? tolerance : 0m;
            result = (Math.Abs(value - 1m) <= allowed);
        }
        return result;
    }

    /// <summary>
    /// Rounds to the nearest multiple of step, with midpoints going away from zero. Example: step
    /// 0.05 and value 1.125 give 22.5, which rounds to 23 and yields 1.15. A step of zero or below
    /// keeps the value unchanged. Parsing uses the invariant culture with Float style, so a sign, a
    /// decimal point and an exponent are accepted but group separators are not.
    /// </summary>
    private static bool TryRoundNumber(string text, decimal step, out string rounded)
    {
        rounded = null;
        bool result;
        if (string.IsNullOrWhiteSpace(text))
        {
            result = false;
        }
        else
        {
            decimal value;
            bool invalid = !decimal.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
            if (invalid)
            {
                result = false;
            }
            else
            {
                // Decimal division throws OverflowException when the quotient exceeds the decimal
                // range. It does not return false.
                decimal roundedValue = (step > 0m) ? (Math.Round(value / step, 0, MidpointRounding.AwayFromZero) * step) : value;
                rounded = roundedValue.ToString(StringTable.Lookup(114545806), System.Globalization.CultureInfo.InvariantCulture);
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Yields one key per line in the same order, so Compare can index keys and lines with the same
    /// position.
    /// </summary>
    private static string[] NormalizeLines(string[] lines, decimal tolerance, System.Threading.CancellationToken cancellationToken)
    {
        string[] keys = new string[lines.Length];
        for (int i = 0; i < lines.Length; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            keys[i] = LineDiffer.NumericKey(lines[i], tolerance);
        }
        return keys;
    }

    /// <summary>
    /// After the table replacement, any carriage return left becomes a line feed, so both act as
    /// line breaks. Text ending in a break yields a final empty line, which takes part in the
    /// comparison. Null or empty text gives no lines, so every line of the other side is reported
    /// as Missing.
    /// </summary>
    private static string[] SplitLines(string text)
    {
        bool empty = string.IsNullOrEmpty(text);
        string[] result;
        if (empty)
        {
            result = new string[0];
        }
        else
        {
            result = text.Replace(StringTable.Lookup(114476504), StringTable.Lookup(114355573)).Replace('\r', '\n').Split(new char[]
            {
                '\n'
            });
        }
        return result;
    }

    /// <summary>
    /// Maps Same, IgnoredNumericFormat, Different and Missing to the first through fourth counters.
    /// Each update is a read followed by a write, and each CounterSet belongs to one Compare call.
    /// </summary>
    private static void CountResult(CounterSet counters, ComparisonResult comparison)
    {
        switch (comparison)
        {
            case ComparisonResult.Same:
                {
                    int count = counters.FirstValue();
                    counters.FirstValue(count + 1);
                    break;
                }
            case ComparisonResult.IgnoredNumericFormat:
                {
                    int count = counters.SecondValue();
                    counters.SecondValue(count + 1);
                    break;
                }
            case ComparisonResult.Different:
                {
                    int count = counters.ThirdValue();
                    counters.ThirdValue(count + 1);
                    break;
                }
            case ComparisonResult.Missing:
                {
                    int count = counters.FourthValue();
                    counters.FourthValue(count + 1);
                    break;
                }
            default:
                break;
        }
    }

    private sealed partial class ResultFlag
    {
        /// <summary>
        /// Carries the outcome out of the Action callback that ReplaceNumbers invokes.
        /// TryNormalizeValue reads it after the replacement finishes.
        /// </summary>
        public bool matched;

        internal void MarkMatched()
        {
            this.matched = true;
        }
    }

    private sealed partial class ReplaceContext
    {
        public decimal tolerance;
        public Action onMatch;

        /// <summary>
        /// A token that the regex matches but decimal parsing rejects is kept as written and does
        /// not fire the callback. So onMatch counts only the tokens that were actually rounded.
        /// </summary>
        internal string ReplaceMatch(System.Text.RegularExpressions.Match match)
        {
            string rounded;
            if (!LineDiffer.TryRoundNumber(match.Value, this.tolerance, out rounded))
            {
                return match.Value;
            }
            if (this.onMatch != null)
            {
                this.onMatch();
            }
            return rounded;
        }
    }
}

/// <summary>
/// An immutable triple with value equality. Equals checks for the same reference first and then
/// compares each field with its type's default comparer. GetHashCode combines the same three
/// fields, so equal triples hash alike.
/// </summary>
internal sealed class Triple2<T0, T1, T2>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 first;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 second;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T2 third;

    [System.Diagnostics.DebuggerHidden]
    public Triple2(T0 first, T1 second, T2 third)
    {
        this.first = first;
        this.second = second;
        this.third = third;
    }

    public T0 First()
    {
        return this.first;
    }

    public T1 Second()
    {
        return this.second;
    }

    public T2 Third()
    {
        return this.third;
    }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
        Triple2<T0, T1, T2> other = obj as Triple2<T0, T1, T2>;
        return this == other || (other != null && EqualityComparer<T0>.Default.Equals(this.first, other.first) && EqualityComparer<T1>.Default.Equals(this.second, other.second) && EqualityComparer<T2>.Default.Equals(this.third, other.third));
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        return ((-639703790 + EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.second)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(this.third);
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        // The format string comes from StringTable, and a null field is passed as a null argument
        // rather than as text.
        return string.Format(null, StringTable.Lookup(114325524), new object[]
        {
            this.first != null ? this.first.ToString() : null,
            this.second != null ? this.second.ToString() : null,
            this.third != null ? this.third.ToString() : null
        });
    }
}

/// <summary>
/// Same equality and hashing scheme as Triple2, but with its own seed. A Triple2 and a RoleEdgeZone
/// holding the same values are never equal, because the type cast fails.
/// </summary>
internal sealed class RoleEdgeZone<T0, T1, T2>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 role;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 edge;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T2 zone;

    [System.Diagnostics.DebuggerHidden]
    public RoleEdgeZone(T0 role, T1 edge, T2 zone)
    {
        this.role = role;
        this.edge = edge;
        this.zone = zone;
    }

    public T0 Role
    {
        get
        {
            return this.role;
        }
    }

    public T1 Edge
    {
        get
        {
            return this.edge;
        }
    }

    public T2 Zone
    {
        get
        {
            return this.zone;
        }
    }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
        RoleEdgeZone<T0, T1, T2> other = obj as RoleEdgeZone<T0, T1, T2>;
        return this == other || (other != null && EqualityComparer<T0>.Default.Equals(this.role, other.role) && EqualityComparer<T1>.Default.Equals(this.edge, other.edge) && EqualityComparer<T2>.Default.Equals(this.zone, other.zone));
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        return ((1818330249 + EqualityComparer<T0>.Default.GetHashCode(this.role)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.edge)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(this.zone);
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        return string.Format(null, StringTable.Lookup(114326170), new object[]
        {
            this.role != null ? this.role.ToString() : null,
            this.edge != null ? this.edge.ToString() : null,
            this.zone != null ? this.zone.ToString() : null
        });
    }
}

/// <summary>
/// Settings with their defaults set where the fields are declared. Each getter and setter share a
/// name and differ only by parameter. The setters store any value, including zero or negative ones,
/// without checks.
/// </summary>
internal sealed class DiffOptions
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int maxLines = 2000;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double minWeight = 0.0;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double tolerance = 0.01;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double similarityThreshold = 0.65;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double epsilon = 1E-06;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int contextLines = 10;

    public DiffOptions()
    {
    }

    public int MaxLines()
    {
        return this.maxLines;
    }

    public void MaxLines(int value)
    {
        this.maxLines = value;
    }

    public double MinWeight()
    {
        return this.minWeight;
    }

    public void MinWeight(double value)
    {
        this.minWeight = value;
    }

    public double Tolerance()
    {
        return this.tolerance;
    }

    public void Tolerance(double value)
    {
        this.tolerance = value;
    }

    public double SimilarityThreshold()
    {
        return this.similarityThreshold;
    }

    public void SimilarityThreshold(double value)
    {
        this.similarityThreshold = value;
    }

    public double Epsilon()
    {
        return this.epsilon;
    }

    public void Epsilon(double value)
    {
        this.epsilon = value;
    }

    public int ContextLines()
    {
        return this.contextLines;
    }

    public void ContextLines(int value)
    {
        this.contextLines = value;
    }
}

/// <summary>
/// A node with a time span and named optional integer attributes. StartTime and EndTime are stored
/// without any check on their order.
/// </summary>
public sealed class TimedNode
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private long nodeId;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string name;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string description;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int startTime;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int endTime;

    /// <summary>
    /// Keys match without regard to case. The int? values let a key exist with no number attached.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private IDictionary<string, int?> attributes = new Dictionary<string, int?>(StringComparer.OrdinalIgnoreCase);

    public TimedNode()
    {
    }

    public long NodeID
    {
        get
        {
            return this.nodeId;
        }
        set
        {
            this.nodeId = value;
        }
    }

    public string Name
    {
        get
        {
            return this.name;
        }
        set
        {
            this.name = value;
        }
    }

    public string Description()
    {
        return this.description;
    }

    public void Description(string value)
    {
        this.description = value;
    }

    public int StartTime
    {
        get
        {
            return this.startTime;
        }
        set
        {
            this.startTime = value;
        }
    }

    public int EndTime
    {
        get
        {
            return this.endTime;
        }
        set
        {
            this.endTime = value;
        }
    }

    public IDictionary<string, int?> Attributes()
    {
        return this.attributes;
    }

    /// <summary>
    /// Replaces the whole dictionary. A dictionary passed here keeps its own key comparer, so
    /// lookups stop ignoring case unless it was built that way.
    /// </summary>
    public void Attributes(IDictionary<string, int?> value)
    {
        this.attributes = value;
    }
}
