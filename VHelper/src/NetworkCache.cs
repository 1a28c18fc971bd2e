/*
 * Keeps one open WorkbookReader per spreadsheet file, keyed by full path without regard to case. A
 * file is reopened only when it no longer exists or its last-write time or length has changed
 * since it was opened. The cache owns every reader it returns and disposes them on reload,
 * ClearCache or Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal sealed class NetworkCache : IDisposable
{
    private readonly Dictionary<string, CachedNetwork> cache = new Dictionary<string, CachedNetwork>(StringComparer.OrdinalIgnoreCase);

    public WorkbookReader Load(string path)
    {
        string fullPath = Path.GetFullPath(path);
        FileInfo file = new FileInfo(fullPath);
        CachedNetwork entry;
        if (cache.TryGetValue(fullPath, out entry))
        {
            if (file.Exists && entry.LastWriteUtc == file.LastWriteTimeUtc && entry.FileLength == file.Length)
            {
                return entry.Network;
            }

            // Any reader handed out earlier for this path is disposed here, so callers must not
            // keep it across a reload.
            entry.Network.Dispose();
            cache.Remove(fullPath);
        }

        WorkbookReader reader = WorkbookReader.Open(fullPath);
        cache[fullPath] = new CachedNetwork
        {
            Network = reader,
            LastWriteUtc = file.LastWriteTimeUtc,
            FileLength = file.Length
        };
        return reader;
    }

    public void ClearCache()
    {
        foreach (CachedNetwork entry in cache.Values)
        {
            entry.Network.Dispose();
        }
        cache.Clear();
    }

    public void Dispose()
    {
        ClearCache();
    }

    private sealed class CachedNetwork
    {
        public WorkbookReader Network;
        public DateTime LastWriteUtc;
        public long FileLength;
    }
}
