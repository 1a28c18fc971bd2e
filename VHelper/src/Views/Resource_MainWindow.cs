/*
 * The main window's named message table (Resource_MainWindow.X), read from Resource_MainWindow.resx
 * beside this file (embedded under this class's name). It holds the keys the built windows name: the
 * detector window's messages and its export file suffix.
 */
using System.Resources;

namespace Views
{
    internal static class Resource_MainWindow
    {
        private static readonly ResourceManager resources = new ResourceManager(typeof(Resource_MainWindow));

        internal static string FileCopyExportJsonSuffix => resources.GetString(nameof(FileCopyExportJsonSuffix));
        internal static string MessageShowAppendDetectorToJsonSignalFailed => resources.GetString(nameof(MessageShowAppendDetectorToJsonSignalFailed));
        internal static string MessageShowExportVissimSignalToJsonWithSuffix => resources.GetString(nameof(MessageShowExportVissimSignalToJsonWithSuffix));
        internal static string MessageShowSelectedJsonPathNotExsit => resources.GetString(nameof(MessageShowSelectedJsonPathNotExsit));
        internal static string MessageShowSignalSgIdNotExsitInsertDetector => resources.GetString(nameof(MessageShowSignalSgIdNotExsitInsertDetector));
    }
}
