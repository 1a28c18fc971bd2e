/*
 * Reads a comma-separated replacement list into ReplacementRule objects lazily, one per valid row,
 * and writes rules back in the same four-column order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

internal static partial class CsvRouteReader
{
	internal static IEnumerable<ReplacementRule> ReadRecords(string path)
	{
		using TextReader textReader = new StreamReader(path);
		int num = 0;
		while (true)
		{
			string text = textReader.ReadLine();
			// The first two lines read are always skipped before the end-of-file check, so a file
			// of two or fewer lines yields nothing.
			if (num < 2)
			{
				num++;
				continue;
			}
			if (text == null)
			{
				break;
			}
			if (string.IsNullOrWhiteSpace(text))
			{
				continue;
			}
			// The split is on commas outside double quotes, so a line without quotes splits on
			// every comma.
			string[] array = SplitFields(text);
			// A row needs at least a find text and two more fields. A vehicle class outside
			// KnownNames is stored as empty.
			if (array.Length >= 3 && array[0] != null && array[0].Length > 0)
			{
				ReplacementRule replacement = new ReplacementRule();
				replacement.Find = array[0];
				replacement.ReplaceWith = ((array.Length >= 2) ? array[1] : "");
				replacement.VehicleClass = CultureKeys.KnownNames.Contains(array[2]) ? array[2] : "";
				replacement.Comments = "";
				if (array.Length >= 4)
				{
					replacement.Comments = array[3];
				}
				yield return replacement;
			}
		}
	}

	internal static void WriteRecords(string path, IEnumerable<ReplacementRule> rules)
	{
		using TextWriter textWriter = new StreamWriter(path, append: false, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
		// Two leading lines stand in for the header lines that ReadRecords skips.
		textWriter.WriteLine();
		textWriter.WriteLine();
		foreach (ReplacementRule rule in rules)
		{
			if (rule != null)
			{
				textWriter.WriteLine(CsvExporter.EscapeField(rule.Find) + "," + CsvExporter.EscapeField(rule.ReplaceWith) + "," + CsvExporter.EscapeField(rule.VehicleClass) + "," + CsvExporter.EscapeField(rule.Comments));
			}
		}
	}

	// A field that starts with a double quote runs to its closing quote, and "" inside it stands
	// for one quote. A quote anywhere else is kept as text.
	private static string[] SplitFields(string line)
	{
		List<string> fields = new List<string>();
		StringBuilder field = new StringBuilder();
		bool atStart = true;
		bool quoted = false;
		for (int i = 0; i < line.Length; i++)
		{
			char c = line[i];
			if (quoted)
			{
				if (c != '"')
				{
					field.Append(c);
				}
				else if (i + 1 < line.Length && line[i + 1] == '"')
				{
					field.Append(c);
					i++;
				}
				else
				{
					quoted = false;
				}
			}
			else if (c == ',')
			{
				fields.Add(field.ToString());
				field.Clear();
				atStart = true;
			}
			else if (c == '"' && atStart)
			{
				quoted = true;
				atStart = false;
			}
			else
			{
				field.Append(c);
				atStart = false;
			}
		}
		fields.Add(field.ToString());
		return fields.ToArray();
	}
}
