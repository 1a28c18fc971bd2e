/*
 * The network import window's template list (OSMDownloadSettingsDialog.xaml.cs calls it when the
 * window opens and when the list drops down): the registered templates from the program's
 * template folder, highest version first, keeping the chosen one where it is still listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class NetworkImportWindow
    {
        private void RefreshTemplateList(VissimNetworkTemplate template)
        {
            VissimNetworkTemplate current = template ?? templateComboBox.SelectedItem as VissimNetworkTemplate;
            List<VissimNetworkTemplate> templates = TemplateFiles.LoadTemplates(TemplateFiles.DefaultTemplatePath());
            templateComboBox.ItemsSource = templates;
            templateComboBox.SelectedItem = templates.FirstOrDefault(item => current != null && string.Equals(item.FilePath, current.FilePath, StringComparison.OrdinalIgnoreCase))
                ?? templates.FirstOrDefault();
        }
    }
}
