/*
 * Rewrites a fixed-width count report so that each character after the row label becomes its own
 * field, and inserts one joined header line before the first data row. The first data row fixes
 * both the label width and where that line goes. When the optional converter d is given, it
 * receives a number parsed from the fifth line and each column's header read as an integer.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

internal static class ReportFormatter
{
	#region Public methods.

	internal static void WriteFormattedFile(string a, string b, Func<int, int, string> d)
	{
		string e;
		string[] i = File.ReadAllLines(a);
		// The fifth line must hold ';'-separated fields whose first field, minus its two leading
		// characters, is an integer; it is parsed even when d is null.
		string[] fields = i[4].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
		string firstField = fields[0].Substring(2).Trim();
		int lc = Convert.ToInt32(firstField);
		// Data start at the first index from 12 where that line and the next ten are non-blank and
		// begin with a digit; if none qualifies, 12 is kept.
		int j = 12;
		for (int n = j; n < i.Length; n++)
		{
			bool day = StartsNumericBlock(i, n, 10);
			if (day)
			{
				j = n;
				break;
			}
		}

		int z = 7;
		string firstDataRow = i[j];
		// z becomes the index of the last digit in the first data row, so columns up to z form the
		// label and each later column holds one value.
		for (int t = firstDataRow.Length - 1; t >= 0; t--)
		{
			bool fit = char.IsDigit(firstDataRow, t);
			if (fit)
			{
				z = t;
				break;
			}
		}

		e = RuntimeGuard.Lookup(1924536965);
		int on = 6;
		if (d != null)
		{
			for (int x = j - 2; x >= 0; x--)
			{
				string or = i[x].Length > z + 1 ? i[x].Substring(z + 1).Trim() : string.Empty;
				bool hasText = !string.IsNullOrEmpty(or);
				if (hasText)
				{
					bool key = or.Any(c => !char.IsDigit(c));
					bool let = key;
					if (let)
					{
						on = x + 1;
						break;
					}
				}
			}
		}

		string by;
		bool met;
		bool not;
		string id;
		bool off;
		string label, values;
		bool row;
		for (int column = z + 1; column < firstDataRow.Length; column++)
		{
			by = string.Empty;
			// Each column's header is read top to bottom, one character from each non-blank header
			// line.
			for (int y = on; y < j; y++)
			{
				met = !string.IsNullOrEmpty(i[y]);
				if (met)
				{
					by += i[y][column].ToString();
				}
			}

			not = d != null;
			if (not)
			{
				e += d(lc, Convert.ToInt32(by.Trim())) + RuntimeGuard.Lookup(1924536965);
			}
			else
			{
				e += by.Trim() + RuntimeGuard.Lookup(1924536965);
			}
		}

		e = e.Replace(RuntimeGuard.Lookup(1924493500), string.Empty);
		off = e.EndsWith(RuntimeGuard.Lookup(1924536965));
		if (off)
		{
			e = e.Substring(0, e.Length - 1);
		}

		e = e.Trim();

		using (TextWriter writer = new StreamWriter(b, false, Encoding.Default))
		{
			int lineIndex = 0;
			foreach (string line in i)
			{
				id = line;
				// Only lines from the seventh onward are split, and the built header line is
				// written just before the first data row.
				bool split = !string.IsNullOrEmpty(line) && !(lineIndex < 6) && line.Length > z;
				if (split)
				{
					int labelLength = z + 1;
					label = line.Substring(0, labelLength);
					values = line.Substring(labelLength);
					id = label + RuntimeGuard.Lookup(1924536965) + string.Join<char>(RuntimeGuard.Lookup(1924536965), values.ToCharArray());
				}

				row = lineIndex == j;
				if (row)
				{
					writer.WriteLine(e);
				}

				writer.WriteLine(id);
				lineIndex++;
			}
		}
	}

	#endregion Public methods.

	#region Private methods.

	private static bool StartsNumericBlock(string[] a, int b, int d)
	{
		int e = b;
		for (; e <= b + d; e++)
		{
			bool day = e >= a.Length;
			if (day)
			{
				break;
			}

			string end = a[e].Trim();
			bool fit = !string.IsNullOrEmpty(end);
			if (fit)
			{
				bool @for = !char.IsDigit(end, 0);
				if (@for)
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		return true;
	}

	#endregion Private methods.
}
