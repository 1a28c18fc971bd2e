/*
 * Records a file's path, a flag and its last write time, and derives the file name and folder from
 * the path.
 */
using System;
using System.Diagnostics;

internal sealed class SourceFile
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]

    private readonly string path;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]

    private readonly bool locked;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]

    private readonly DateTime? modified;

    public SourceFile(string path,
                      bool exists,
                      DateTime? lastWriteTime)
    {
        this.path = path;
        // The value passed as exists is what IsLocked returns.
        locked = exists;
        modified = lastWriteTime;
    }

    public string Path => path;

    public bool IsLocked() => locked;

    public DateTime? GetModified() => modified;

    public string FileName => System.IO.Path.GetFileName(Path);

    /// <summary>
    /// GetDirectoryName yields null for a root or null path, and that case becomes an empty string.
    /// </summary>
    public string Folder => System.IO.Path.GetDirectoryName(Path) ?? string.Empty;
}
