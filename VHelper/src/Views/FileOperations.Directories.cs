/*
 * The folder a file dialog starts in, taken from a path the user typed or chose before: the rule the
 * corridor editor's runs window (CorridorEditor.MainWindow3) uses for its own browse buttons.
 */
internal static partial class FileOperations
{
    /// <summary>
    /// The path itself when it is a directory on disk, otherwise its parent directory when that
    /// exists; an empty string when neither exists or the path is not a valid one.
    /// </summary>
    internal static string GetExistingDirectory(string path)
    {
        return CorridorEditor.MainWindow3.FindResolvableDirectory(path);
    }
}
