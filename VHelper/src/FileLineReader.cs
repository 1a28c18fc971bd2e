/*
 * Streams the trimmed, non-empty lines of a text file, each paired with its 1-based line number;
 * the file closes when enumeration ends or is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal static partial class FileLineReader
{
    internal static IEnumerable<Tuple<int, string>> ReadLines(string path)
    {
        using (var reader = new StreamReader(path))
        {
            int lineNumber = 0;
            while (reader.Peek() >= 0)
            {
                // The counter moves before the blank check, so the numbers match the file's real
                // lines.
                lineNumber++;
                string line = reader.ReadLine().Trim();
                if (!string.IsNullOrEmpty(line))
                    yield return Tuple.Create(lineNumber, line);
            }
        }
    }
}
