/*
 * Reads a worksheet range whose first row holds column labels and whose first column holds a row
 * number, producing one NameCodeMap per data row that maps recognized labels to counts. Labels are
 * recognized by two case-insensitive sets. Values under a label from the second set are folded,
 * after the whole row is read, into the entry for that label minus its last character. Unparseable
 * cells are reported and skipped, while negative counts and badly shaped ranges stop the read with
 * an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using ClosedXML.Excel;

/// <summary>
/// Excel input reader for turning-movement counts.
/// </summary>
public sealed partial class ExcelRangeReader : NameCodeReaderBase
{
	#region Ctor.

	public ExcelRangeReader()
	{
	}
	#endregion Ctor.

	#region Cell classifiers.

	/// <summary>
	/// Matching ignores case, and every lookup trims its input first.
	/// </summary>
	private static readonly HashSet<string> ExcludedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
									{
										RuntimeGuard.Lookup(1924536791), RuntimeGuard.Lookup(1924536817), RuntimeGuard.Lookup(1924536827), RuntimeGuard.Lookup(1924536813),
										RuntimeGuard.Lookup(1924536639), RuntimeGuard.Lookup(1924536793), RuntimeGuard.Lookup(1924536771), RuntimeGuard.Lookup(1924536629),
										RuntimeGuard.Lookup(1924536583), RuntimeGuard.Lookup(1924536609), RuntimeGuard.Lookup(1924536619), RuntimeGuard.Lookup(1924536605),
										RuntimeGuard.Lookup(1924536687), RuntimeGuard.Lookup(1924536585), RuntimeGuard.Lookup(1924536691), RuntimeGuard.Lookup(1924536677),
										RuntimeGuard.Lookup(1924643999), RuntimeGuard.Lookup(1924643968), RuntimeGuard.Lookup(1924644085), RuntimeGuard.Lookup(1924644094),
										RuntimeGuard.Lookup(1924644067), RuntimeGuard.Lookup(1924644052), RuntimeGuard.Lookup(1924644057), RuntimeGuard.Lookup(1924644034),
										RuntimeGuard.Lookup(1924643895), RuntimeGuard.Lookup(1924643896), RuntimeGuard.Lookup(1924643885), RuntimeGuard.Lookup(1924643862),
										RuntimeGuard.Lookup(1924643867), RuntimeGuard.Lookup(1924643852), RuntimeGuard.Lookup(1924643953), RuntimeGuard.Lookup(1924643962)
									};

	/// <summary>
	/// Static fields initialize in textual order, so ExcludedNames is filled before this projection
	/// reads it; placing this field above it would fail during type initialization.
	/// </summary>
	private static readonly HashSet<string> ExcludedKeys = new HashSet<string>(ExcludedNames.Select(new Func<string, string>(LookupCache.Instance.MarkAlias)), StringComparer.OrdinalIgnoreCase);

	internal static bool IsExcludedName(string? a)
	{
		// Null or blank input is never excluded.
		return !string.IsNullOrWhiteSpace(a) && ExcelRangeReader.ExcludedNames.Contains(a!.Trim());
	}

	internal static bool IsExcludedKey(string? a)
	{
		return !string.IsNullOrWhiteSpace(a) && ExcelRangeReader.ExcludedKeys.Contains(a!.Trim());
	}

	internal static string ToKey(string? a)
	{
		// Requires a non-blank string: it trims, drops the last character and upper-cases, so "
		// ab1 " becomes "AB".
		return a!.Trim().Substring(0, a.Trim().Length - 1).ToUpperInvariant();
	}

	#endregion Cell classifiers.

	#region Header / header-row detection

	/// <summary>
	/// Header labels of the range that are not recognized aliases; an empty list when no range is given.
	/// </summary>
	internal static List<string> ReadHeaderNames(IXLRange? a)
	{
		int b;
		string d;
		List<string> e = new List<string>();
		List<string> i;
		bool t = a == null;
		if (t)
		{
			i = e;
		}
		else
		{
			IXLWorksheet j = a!.Worksheet;
			int n = a.FirstRow().RowNumber();
			// Starts one column right of the range's first column, skipping the row-number column;
			// these are the labels that ReadHeaderMap drops.
			b = a.FirstColumn().ColumnNumber() + 1;
			for (; b <= a.LastColumn().ColumnNumber(); b++)
			{
				d = ExcelRangeReader.CellText(j.Cell(n, b));
				bool x = !string.IsNullOrWhiteSpace(d) && !ExcelRangeReader.IsExcludedName(d) && !ExcelRangeReader.IsExcludedKey(d);
				if (x)
				{
					e.Add(d.Trim());
				}
			}

			i = e;
		}

		return i;
	}
	#endregion Header / header-row detection

	#region Reader method

	/// <summary>
	/// Reads the turning-movement count table from the configured worksheet range.
	/// </summary>
	public System.Collections.Generic.IReadOnlyList<NameCodeMap> Read(string a, WorksheetRange b)
	{
		ExcelRangeReader.ValidateArguments(a, b);
		// Parsing runs inside the using block, so the workbook is still open while the range is
		// read.
		using (WorkbookReader d = WorkbookReader.Open(a))
		{
			return ParseRecords(d.GetRange(b.WorksheetName, b.RangeAddress, null), b);
		}
	}

	internal IReadOnlyList<NameCodeMap> ParseRecords(IXLRange? a, WorksheetRange b)
	{
		NameCodeMap d;
		int e;
		IXLWorksheet i;
		IXLCell j;
		System.Collections.Generic.List<NameCodeMap> n = new System.Collections.Generic.List<NameCodeMap>();
		// a must not be null; its first row is the header and its first column the row number.
		i = a!.Worksheet;
		ValidateRangeShape(a!);
		int t = a!.FirstRow().RowNumber();
		int x = a!.FirstColumn().ColumnNumber();
		int by = x + 1;
		int z = t + 1;
		int lastRow = a!.LastRow().RowNumber();
		int lastColumn = a!.LastColumn().ColumnNumber();
		// The map covers the columns right of the row-number column, and its labels are already
		// trimmed and upper-case.
		System.Collections.Generic.Dictionary<int, string> headerMap = ExcelRangeReader.ReadHeaderMap(i, t, by, lastColumn);
		e = z;
		for (; e <= lastRow; e++)
		{
			bool @if, @in, @is, lc;
			long pt;
			// A row whose first cell does not read as a number is skipped entirely, and no counts
			// are taken from it.
			@if = !WorkbookReader.TryReadLongCell(i!.Cell(e, x), b.WorksheetName, RuntimeGuard.Lookup(1924643951), b.GetProgressCallback(), b.GetNetwork(), out pt);
			if (@if)
			{
				continue;
			}

			NameCodeMap fit = new NameCodeMap();
			fit.Version = pt;
			d = fit;
			System.Collections.Generic.Dictionary<string, int> y = new System.Collections.Generic.Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			foreach (System.Collections.Generic.KeyValuePair<int, string> header in headerMap)
			{
				j = i!.Cell(e, header.Key);
				int? end;
				// The context text is built from the sheet name, cell address, row number and
				// label.
				@in = !ExcelRangeReader.TryParseCount(ExcelRangeReader.CellText(j), string.Format(RuntimeGuard.Lookup(1924643909), b.WorksheetName, j.Address) +
					 string.Format(RuntimeGuard.Lookup(1924644277), d.Version, header.Value), out end);
				if (@in)
				{
					// The cell is reported and skipped, but the row is still kept.
					ExcelRangeReader.ReportUnrecognizedCell(b, j, d.Version, header.Value);
				}
				else
				{
					@is = !end.HasValue;
					if (@is)
					{
						continue; // Blank cell.
					}

					// Values under a second-set label wait in y until every column of the row has
					// been read, so the plain column's value is already in Codes when they are
					// added, whatever the column order.
					lc = ExcelRangeReader.IsExcludedKey(header.Value);
					if (lc)
					{
						// When two labels give the same ToKey result, the later column's value
						// replaces the earlier one.
						y[ExcelRangeReader.ToKey(header.Value)] = end.Value;
					}
					else
					{
						d.Codes.Add(header.Value, end.Value);
					}
				}
			}

			foreach (System.Collections.Generic.KeyValuePair<string, int> heldBack in y)
			{
				int day;
				// A missing plain entry counts as 0. Example: a plain 120 and a held-back 30 leave
				// Codes at 150 and IgnoreCaseCodes at 30.
				d.Codes.TryGetValue(heldBack.Key, out day);
				d.Codes[heldBack.Key] = day + heldBack.Value;
				d.IgnoreCaseCodes[heldBack.Key] = heldBack.Value;
			}

			n.Add(d);
		}

		System.Collections.Generic.IReadOnlyList<NameCodeMap> @or = n;
		return @or;
	}

	/// <summary>
	/// Checks run in this order, and the first failure throws: blank path, missing file, null
	/// range, blank sheet name, blank address.
	/// </summary>
	private static void ValidateArguments(string a, WorksheetRange b)
	{
		bool d = string.IsNullOrWhiteSpace(a);
		if (d)
		{
			throw new ArgumentException(RuntimeGuard.Lookup(1924644240), RuntimeGuard.Lookup(1924644350));
		}

		bool e = !File.Exists(a);
		if (e)
		{
			throw new FileNotFoundException(RuntimeGuard.Lookup(1924644323), a);
		}

		bool i = b == null;
		if (i)
		{
			throw new ArgumentNullException(RuntimeGuard.Lookup(1924644147));
		}

		bool j = string.IsNullOrWhiteSpace(b.WorksheetName);
		if (j)
		{
			throw new ArgumentException(RuntimeGuard.Lookup(1924644132), RuntimeGuard.Lookup(1924644096));
		}

		bool n = string.IsNullOrWhiteSpace(b.RangeAddress);
		if (n)
		{
			throw new ArgumentException(RuntimeGuard.Lookup(1924644213), RuntimeGuard.Lookup(1924644182));
		}
	}

	/// <summary>
	/// The range needs a header row plus at least one data row, and a row-number column plus at
	/// least one count column.
	/// </summary>
	private static void ValidateRangeShape(IXLRange a)
	{
		int b = a!.RowCount();
		int d = a!.ColumnCount();
		bool e = b < 2;
		if (e)
		{
			throw new InvalidOperationException(RuntimeGuard.Lookup(1924644187));
		}

		bool i = d < 2;
		if (i)
		{
			throw new InvalidOperationException(RuntimeGuard.Lookup(1924644491));
		}
	}

	/// <summary>
	/// Builds the column-number/label map from the header row, keeping only recognized aliases.
	/// Throws InvalidOperationException when a label is duplicated or when no recognized label is found.
	/// </summary>
	private static Dictionary<int, string> ReadHeaderMap(IXLWorksheet a, int b, int d, int e)
	{
		Dictionary<int, string> i = new Dictionary<int, string>();
		for (int j = d; j <= e; j++)
		{
			string n = ExcelRangeReader.CellText(a.Cell(b, j));
			bool t = string.IsNullOrWhiteSpace(n);
			if (t)
			{
				continue;
			}

			// Labels are stored trimmed and upper-case, so "ab" and "AB" count as duplicates.
			string x = n.Trim().ToUpperInvariant();
			bool y = !ExcelRangeReader.IsExcludedName(x) && !ExcelRangeReader.IsExcludedKey(x);
			if (y)
			{
				continue; // Non-aliased supplementary column; ignored.
			}

			bool z = i.ContainsValue(x);
			if (z)
			{
				throw new InvalidOperationException(RuntimeGuard.Lookup(1924644380) + x + RuntimeGuard.Lookup(1924644478));
			}

			i.Add(j, x);
		}

		bool @as = i.Count == 0;
		if (@as)
		{
			throw new InvalidOperationException(RuntimeGuard.Lookup(1924644459));
		}

		return i;
	}

	/// <summary>
	/// Parses a count cell. Returns false when the text is not a whole number; a blank cell returns true with no value.
	/// Throws InvalidOperationException on a negative count.
	/// </summary>
	internal static bool TryParseCount(string? a, string b, out int? d)
	{
		d = default(int?);
		bool e;
		int t;
		bool i = string.IsNullOrWhiteSpace(a);
		if (i)
		{
			e = true; // Blank cell holds no count.
		}
		else
		{
			bool j, n, x;
			int y;
			// Integer text is tried first in the invariant culture. Otherwise any invariant number
			// form is accepted if ExcelLinkReader.TryToInt32 accepts it, so "12" gives 12 and
			// "abc" returns false.
			j = int.TryParse(a, System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out y);
			double z;
			if (j)
			{
				d = new int?(y);
			}
			else
			{
				n = !double.TryParse(a, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out z);
				if (n)
				{
					return false;
				}

				bool t1 = !ExcelLinkReader.TryToInt32(z, out t);
				if (t1)
				{
					return false;
				}

				d = new int?(t);
			}

			System.Nullable<int> by = d;
			// The negative check covers both parse paths, so "-3" throws rather than returning
			// false.
			x = by.GetValueOrDefault() < 0 & by.HasValue;
			if (x)
			{
				throw new InvalidOperationException(RuntimeGuard.Lookup(1924644848) + b + RuntimeGuard.Lookup(1924545334));
			}

			e = true;
		}

		return e;
	}

	#endregion Reader method

	#region File-system diagnostics

	/// <summary>
	/// When a progress callback is present it always gets the message; an issue record holding the
	/// cell text is added only when the range has a network.
	/// </summary>
	private static void ReportUnrecognizedCell(WorksheetRange a, IXLCell b, long d, string e)
	{
		string j = RuntimeGuard.Lookup(1924643726) + string.Format(RuntimeGuard.Lookup(1924643822), a.WorksheetName, b.Address) + string.Format(RuntimeGuard.Lookup(1924644827), d, e);
		a.GetProgressCallback()?.Invoke(j);
		string n;
		bool t = a.GetNetwork() == null;
		if (!t)
		{
			n = ExcelRangeReader.CellText(b);
			AppUtilities.AddIssueRecord(a.GetNetwork(), string.Format(RuntimeGuard.Lookup(1924643641), a.WorksheetName, b.Address), RuntimeGuard.Lookup(1924644643) + n + RuntimeGuard.Lookup(1924644609) + string.Format(RuntimeGuard.Lookup(1924644731), d, e), RuntimeGuard.Lookup(1924643649), default(System.Windows.Point), null, null, null, null, null, false, null, default(IssueSeverity), null);
		}
	}

	private static string CellText(IXLCell? a)
	{
		bool b = a == null;
		string d;
		if (b)
		{
			d = string.Empty;
		}
		else
		{
			// Uses the cached value, so a formula cell yields its stored result, trimmed, and a
			// null cell reads as empty.
			d = a!.CachedValue.ToString().Trim();
		}

		return d;
	}
	#endregion File-system diagnostics

	private sealed partial class LookupCache
	{
		/// <summary>
		/// Its MarkAlias builds ExcludedKeys when the outer type initializes.
		/// </summary>
		public static readonly LookupCache Instance = new LookupCache();

		public LookupCache()
		{
		}

		/// <summary>
		/// The second-set label of a movement name: the name with one mark character after it, so
		/// that ToKey, which drops the last character, leads back to the name ("NBR" gives "NBR*").
		/// </summary>
		internal string MarkAlias(string a)
		{
			return a + AliasMark;
		}

		/// <summary>
		/// This reader's own mark for a second-set label.
		/// </summary>
		private const string AliasMark = "*";
	}
}
