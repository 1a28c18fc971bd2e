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
			// The split is on plain commas, with no quoting.
			string[] array = text.Split(new char[1] { ',' });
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
				textWriter.WriteLine(rule.Find + "," + rule.ReplaceWith + "," + rule.VehicleClass + "," + rule.Comments);
			}
		}
	}
}
