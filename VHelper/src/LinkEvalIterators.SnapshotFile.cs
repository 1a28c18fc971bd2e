/*
 * Tells a simulation snapshot file from a network file for the batch runner: a network file is
 * XML, while a snapshot is plain text of keyword lines (BASE_SEED, SNAPSHOT, NUMBER_RUNS …).
 */
using System.IO;

internal static partial class LinkEvalIterators
{
    /// <summary>
    /// True when the file's first non-blank character (after a byte-order mark) is not '&lt;',
    /// that is when it is not an XML network file; an empty file is no snapshot.
    /// </summary>
    internal static bool IsSnapshotFile(string path)
    {
        using (StreamReader reader = new StreamReader(path, detectEncodingFromByteOrderMarks: true))
        {
            int c;
            while ((c = reader.Read()) != -1)
            {
                if (!char.IsWhiteSpace((char)c))
                {
                    return c != '<';
                }
            }
        }
        return false;
    }
}
