/*
 * The network import window's template step (OSMDownloadSettingsDialog.xaml.cs): with no network
 * loaded, the OSM roads go into a fresh copy of a registered simulator network template. The
 * templates themselves are read, checked and copied by TemplateFiles (src/TemplateFiles.cs).
 */
using System.IO;
using VHelper;

namespace CorridorEditor
{
    internal static class NetworkTemplateLoader
    {
        /// <summary>Checks the template (TemplateFiles.Validate); a missing or broken one throws IOException.</summary>
        internal static void ResolveTemplate(VissimNetworkTemplate template)
        {
            TemplateFiles.Validate(template);
        }

        /// <summary>
        /// Copies the template into moduleRoot under the template's file name, numbered when that
        /// name is taken, and returns the copy's path for the main window to open.
        /// </summary>
        internal static string ResolveTemplate(VissimNetworkTemplate template, string moduleRoot)
        {
            TemplateFiles.Validate(template);
            string name = Path.GetFileNameWithoutExtension(template.FilePath);
            string target = Path.Combine(moduleRoot, name + ".inpx");
            for (int number = 2; File.Exists(target); number++)
            {
                target = Path.Combine(moduleRoot, name + "_" + number + ".inpx");
            }

            TemplateFiles.ExportTemplate(template, target);
            return target;
        }
    }
}
