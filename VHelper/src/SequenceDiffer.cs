/*
 * Compares two texts line by line and tallies each row as same, equal after number normalisation,
 * different, or present on one side only. Both texts are split into lines, and every line is
 * normalised by rewriting its numbers, rounded to the tolerance step, through a compiled pattern.
 * Equal normalised lines share one integer id, so SequenceDiff.DiffSequences can match lines by
 * id. The lines between matches are paired up by position. Every row is classified again on its
 * raw text, and a SegmentCursor keeps the four running counts. Cancellation is checked before work
 * starts, for each line, and for each match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using Views;

public static partial class SequenceDiffer
{
	private static readonly Regex NumberPattern = new Regex(RuntimeGuard.Lookup(1924212524), RegexOptions.Compiled);
	private static readonly Regex TokenPattern = new Regex(RuntimeGuard.Lookup(1924212589), RegexOptions.Compiled);
	private static readonly Regex TriplePattern = new Regex(RuntimeGuard.Lookup(1924212903), RegexOptions.Compiled);

	/// <summary>
	/// The loop expects each match to lie after the previous one on both sides, because leftNext
	/// and rightNext only move forward. The final AddUnmatchedLines call emits whatever follows the
	/// last match, or both whole texts if nothing matched.
	/// </summary>
	public static ItemsWithSummary DiffTexts(string left, string right, decimal tolerance, CancellationToken token)
	{
		token.ThrowIfCancellationRequested();
		string[] leftLines = SplitLines(left);
		string[] rightLines = SplitLines(right);
		string[] leftNormalized = NormalizeLines(leftLines, tolerance, token);
		string[] rightNormalized = NormalizeLines(rightLines, tolerance, token);
		// The larger line count is only a starting capacity, since gaps can add more rows than
		// either side has lines.
		List<ConversionWarning> rows = new List<ConversionWarning>(Math.Max(leftLines.Length, rightLines.Length));
		SegmentCursor counts = new SegmentCursor();
		// One dictionary is shared by both sides, so a normalised line gets the same id wherever
		// it occurs.
		Dictionary<string, int> symbols = new Dictionary<string, int>(StringComparer.Ordinal);
		int[] leftIds = ToSymbolIds(leftNormalized, symbols);
		int[] rightIds = ToSymbolIds(rightNormalized, symbols);
		int leftNext = 0;
		int rightNext = 0;
		foreach (KeyValuePair<int, int> match in SequenceDiff.DiffSequences(leftIds, rightIds, token))
		{
			token.ThrowIfCancellationRequested();
			AddUnmatchedLines(rows, counts, leftLines, rightLines, leftNext, rightNext, match.Key, match.Value, tolerance);
			AddLine(rows, counts, match.Key, match.Value, leftLines[match.Key], rightLines[match.Value], tolerance);
			leftNext = match.Key + 1;
			rightNext = match.Value + 1;
		}
		AddUnmatchedLines(rows, counts, leftLines, rightLines, leftNext, rightNext, leftLines.Length, rightLines.Length, tolerance);
		return new ItemsWithSummary(rows, counts);
	}

	/// <summary>
	/// Ids are handed out in first-seen order. For example, left ["a","b","a"] gives [0,1,0], and
	/// then right ["b","c"] gives [1,2], because "b" already has id 1.
	/// </summary>
	private static int[] ToSymbolIds(string[] lines, Dictionary<string, int> symbols)
	{
		int[] ids = new int[lines.Length];
		for (int i = 0; i < lines.Length; i++)
		{
			int id;
			if (!symbols.TryGetValue(lines[i], out id))
			{
				id = symbols.Count;
				symbols.Add(lines[i], id);
			}
			ids[i] = id;
		}
		return ids;
	}

	/// <summary>
	/// Pairs gap lines by position. With three left lines and one right line in a gap, the rows are
	/// (l0,r0), (l1,–) and (l2,–). A paired row can still turn out Same or Different, and only a
	/// row missing one side counts as Missing.
	/// </summary>
	private static void AddUnmatchedLines(List<ConversionWarning> rows, SegmentCursor counts, string[] left, string[] right, int leftStart, int rightStart, int leftEnd, int rightEnd, decimal tolerance)
	{
		int l = leftStart;
		int r = rightStart;
		while (l < leftEnd || r < rightEnd)
		{
			bool hasLeft = l < leftEnd;
			bool hasRight = r < rightEnd;
			AddLine(rows, counts, hasLeft ? l : (int?)null, hasRight ? r : (int?)null, hasLeft ? left[l] : null, hasRight ? right[r] : null, tolerance);
			if (hasLeft)
			{
				l++;
			}
			if (hasRight)
			{
				r++;
			}
		}
	}

	private static void AddLine(List<ConversionWarning> rows, SegmentCursor counts, int? leftIndex, int? rightIndex, string leftText, string rightText, decimal tolerance)
	{
		ComparisonResult result = Classify(leftText ?? string.Empty, rightText ?? string.Empty, leftIndex.HasValue, rightIndex.HasValue, tolerance);
		// Adding one to an int? keeps null as null, so rows carry 1-based line numbers, or null
		// for the absent side.
		rows.Add(new ConversionWarning(leftIndex + 1, rightIndex + 1, leftText, rightText, result));
		CountResult(counts, result);
	}

	/// <summary>
	/// The order matters: a missing side wins first, then an exact ordinal match, then the
	/// normalised or tolerance checks. So two identical lines are always Same and never
	/// IgnoredNumericFormat.
	/// </summary>
	private static ComparisonResult Classify(string left, string right, bool hasLeft, bool hasRight, decimal tolerance)
	{
		if (!hasLeft || !hasRight)
		{
			return ComparisonResult.Missing;
		}
		if (StringComparer.Ordinal.Equals(left, right))
		{
			return ComparisonResult.Same;
		}
		string leftNormalized = Normalize(left, tolerance);
		string rightNormalized = Normalize(right, tolerance);
		if (StringComparer.Ordinal.Equals(leftNormalized, rightNormalized) || NumbersMatchWithinTolerance(left, right, tolerance))
		{
			return ComparisonResult.IgnoredNumericFormat;
		}
		return ComparisonResult.Different;
	}

	/// <summary>
	/// Both lines are normalised again with number collection, and they must have the same shape
	/// and the same number count. Then each pair of numbers may differ by at most the tolerance.
	/// With tolerance 0.5, 10.2 against 10.6 differs by 0.4 and passes, while 10.2 against 10.8
	/// fails. A difference exactly equal to the tolerance still passes, because the test is
	/// strictly greater-than. A tolerance of zero or below never passes.
	/// </summary>
	private static bool NumbersMatchWithinTolerance(string left, string right, decimal tolerance)
	{
		if (tolerance <= decimal.Zero)
		{
			return false;
		}
		List<decimal> leftNumbers = new List<decimal>();
		List<decimal> rightNumbers = new List<decimal>();
		string leftShape = Normalize(left, tolerance, leftNumbers);
		string rightShape = Normalize(right, tolerance, rightNumbers);
		if (!StringComparer.Ordinal.Equals(leftShape, rightShape) || leftNumbers.Count != rightNumbers.Count)
		{
			return false;
		}
		for (int i = 0; i < leftNumbers.Count; i++)
		{
			if (Math.Abs(leftNumbers[i] - rightNumbers[i]) > tolerance)
			{
				return false;
			}
		}
		return true;
	}

	private static string Normalize(string text, decimal tolerance)
	{
		return Normalize(text, tolerance, null);
	}

	/// <summary>
	/// Each call gets a fresh NumberContext, so the step, the collection list and the exponent flag
	/// apply to this text only. UsesExponent is set before the replacement runs, so ReplaceNumber
	/// can read it for every match.
	/// </summary>
	private static string Normalize(string text, decimal tolerance, List<decimal> numbers)
	{
		NumberContext context = new NumberContext();
		context.Step = tolerance;
		context.Collected = numbers;
		context.UsesExponent = text.IndexOf(RuntimeGuard.Lookup(1924212798), StringComparison.Ordinal) >= 0 || text.IndexOf(RuntimeGuard.Lookup(1924212752), StringComparison.Ordinal) >= 0;
		return NumberPattern.Replace(text, new MatchEvaluator(context.ReplaceNumber));
	}

	private static bool StartsWithMarker(string line)
	{
		// Leading whitespace is ignored, and the prefix test is ordinal and case-sensitive.
		return line.TrimStart().StartsWith(RuntimeGuard.Lookup(1924480876), StringComparison.Ordinal);
	}

	/// <summary>
	/// Splits on commas. A part matching TriplePattern whose three named groups all parse is
	/// rebuilt from the three formatted numbers, or from the first two alone when its third
	/// number is exactly one. Parts that do not match, or do not parse, fall back to token
	/// normalisation of the trimmed text.
	/// </summary>
	private static string NormalizeTriples(string text, decimal tolerance, List<decimal> numbers)
	{
		List<string> parts = new List<string>();
		foreach (string part in text.Split(','))
		{
			Match match = TriplePattern.Match(part);
			if (!match.Success)
			{
				parts.Add(NormalizeTokens(part.Trim(), tolerance, numbers));
				continue;
			}
			decimal first;
			decimal second;
			decimal third;
			if (!TryParseNumber(match.Groups[RuntimeGuard.Lookup(1924541512)].Value, out first)
				|| !TryParseNumber(match.Groups[RuntimeGuard.Lookup(1924535206)].Value, out second)
				|| !TryParseNumber(match.Groups[RuntimeGuard.Lookup(1924212853)].Value, out third))
			{
				parts.Add(NormalizeTokens(part.Trim(), tolerance, numbers));
				continue;
			}
			if (IsUnitStep(third, tolerance))
			{
				parts.Add(FormatNumber(first, tolerance, numbers) + RuntimeGuard.Lookup(1924540373) + FormatNumber(second, tolerance, numbers));
				continue;
			}
			parts.Add(FormatNumber(first, tolerance, numbers) + RuntimeGuard.Lookup(1924540373) + FormatNumber(second, tolerance, numbers) + RuntimeGuard.Lookup(1924536365) + FormatNumber(third, tolerance, numbers));
		}
		return string.Join(RuntimeGuard.Lookup(1924542309), parts);
	}

	/// <summary>
	/// Tries the whole text as one number first. Text with neither ':' nor ',' then fails.
	/// Otherwise the token pass runs with the flag's SetFlag as its callback, and the flag starts
	/// false, so the result rests on that callback.
	/// </summary>
	private static bool TryNormalizeValue(string text, decimal tolerance, List<decimal> numbers, out string result)
	{
		result = null;
		if (TryFormatSingleNumber(text, tolerance, numbers, out result))
		{
			return true;
		}
		if (text.IndexOf(':') < 0 && text.IndexOf(',') < 0)
		{
			return false;
		}
		FlagHolder flag = new FlagHolder();
		flag.Succeeded = false;
		result = NormalizeTokens(text, tolerance, numbers, new Action(flag.SetFlag));
		return flag.Succeeded;
	}

	private static string NormalizeTokens(string text, decimal tolerance, List<decimal> numbers)
	{
		return NormalizeTokens(text, tolerance, numbers, null);
	}

	private static string NormalizeTokens(string text, decimal tolerance, List<decimal> numbers, Action onFailure)
	{
		FormulaContext context = new FormulaContext();
		context.Step = tolerance;
		context.Collected = numbers;
		context.OnFailure = onFailure;
		return TokenPattern.Replace(text, new MatchEvaluator(context.ReplaceToken));
	}

	private static bool IsUnitStep(decimal value, decimal tolerance)
	{
		// Decimal equality ignores scale, so 1, 1.0 and 1.00 all count, while 0.999 does not.
		return value == decimal.One;
	}

	private static bool TryFormatSingleNumber(string text, decimal tolerance, List<decimal> numbers, out string result)
	{
		result = null;
		decimal value;
		if (!TryParseNumber(text, out value))
		{
			return false;
		}
		result = FormatNumber(value, tolerance, numbers);
		return true;
	}

	private static bool TryParseNumber(string text, out decimal value)
	{
		value = decimal.Zero;
		// Blank text fails with value zero. NumberStyles.Float allows surrounding whitespace, a
		// sign, a decimal point and an exponent, but no thousands separators, and the invariant
		// culture fixes '.' as the decimal point.
		return !string.IsNullOrWhiteSpace(text) && decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	/// <summary>
	/// When a collection list is given, the value is recorded and a fixed placeholder is returned,
	/// so number values do not affect the line's shape. Otherwise the value is rounded to the
	/// nearest multiple of step, with midpoints away from zero. For example, 2.35 with step 0.1
	/// gives 23.5, then 24, then 2.4. A step of zero or below leaves the value unrounded.
	/// </summary>
	private static string FormatNumber(decimal value, decimal step, List<decimal> numbers)
	{
		if (numbers != null)
		{
			numbers.Add(value);
			return RuntimeGuard.Lookup(1924483360);
		}
		decimal rounded = step > decimal.Zero ? Math.Round(value / step, 0, MidpointRounding.AwayFromZero) * step : value;
		return rounded.ToString(RuntimeGuard.Lookup(1924212862), CultureInfo.InvariantCulture);
	}

	private static string[] NormalizeLines(string[] lines, decimal tolerance, CancellationToken token)
	{
		string[] result = new string[lines.Length];
		for (int i = 0; i < lines.Length; i++)
		{
			token.ThrowIfCancellationRequested();
			result[i] = Normalize(lines[i], tolerance);
		}
		return result;
	}

	private static string[] SplitLines(string text)
	{
		// Null or empty text gives zero lines rather than one empty line.
		if (string.IsNullOrEmpty(text))
		{
			return new string[0];
		}
		// Any '\r' left after the first replacement becomes '\n', so a trailing line break
		// produces a final empty line.
		return text.Replace(RuntimeGuard.Lookup(1924611010), RuntimeGuard.Lookup(1924552366)).Replace('\r', '\n').Split('\n');
	}

	/// <summary>
	/// Maps each result to its own counter on the cursor: Same goes to the row index,
	/// IgnoredNumericFormat to the column index, Different to the layer index and Missing to the
	/// slot index.
	/// </summary>
	private static void CountResult(SegmentCursor counts, ComparisonResult result)
	{
		switch (result)
		{
		case ComparisonResult.Same:
			counts.SetRowIndex(counts.GetRowIndex() + 1);
			break;
		case ComparisonResult.IgnoredNumericFormat:
			counts.SetColumnIndex(counts.GetColumnIndex() + 1);
			break;
		case ComparisonResult.Different:
			counts.SetLayerIndex(counts.GetLayerIndex() + 1);
			break;
		case ComparisonResult.Missing:
			counts.SetSlotIndex(counts.GetSlotIndex() + 1);
			break;
		}
	}

	private sealed partial class FormulaContext
	{
		public decimal Step;
		public List<decimal> Collected;
		public Action OnFailure;
	}

	private sealed partial class NumberContext
	{
		public bool UsesExponent;
		public decimal Step;
		public List<decimal> Collected;
	}

	private sealed partial class FlagHolder
	{
		public bool Succeeded;
	}
}
