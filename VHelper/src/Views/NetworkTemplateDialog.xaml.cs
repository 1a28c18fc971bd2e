/*
 * Collects the inputs for a new network file: a template, a file name and a save folder. The
 * constructor restores the last template and folder from the registry and proposes a file name
 * that does not clash with an existing file. Every change to an input runs UpdateState, which
 * rebuilds the target path with BuildTargetPath and asks GetStatusMessage whether the inputs are
 * usable. OK is enabled only when that message is null. The same message is shown under the
 * summary, so the user always sees why the dialog cannot be accepted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VHelper;

namespace Views
{
    public sealed partial class NetworkTemplateDialog : Window
    {
        private string resultPath;
        internal NetworkTemplateDialog(IList<VissimNetworkTemplate> templates, string defaultFolder)
        {
            // The saved template name is kept in this small holder object so the lookup lambda
            // below can read it.
            NetworkTemplateDialog.TemplateMatch match = new NetworkTemplateDialog.TemplateMatch();
            // Must run before any named control is touched, because InitializeComponent is what
            // connects the templateComboBox, folderBox and other fields.
            InitializeComponent();
            templateComboBox.ItemsSource = templates;
            match.TargetName = RegistryStore.ReadValue("NetworkTemplateName");
            // The template name is matched ignoring case. If no template matches, the first
            // template is used, and with an empty list the selection stays null, which
            // GetStatusMessage reports as a missing template.
            templateComboBox.SelectedItem = templates.FirstOrDefault((VissimNetworkTemplate template) => string.Equals(template.DisplayName, match.TargetName, StringComparison.OrdinalIgnoreCase)) ?? templates.FirstOrDefault<VissimNetworkTemplate>();
            string folder = RegistryStore.ReadValue("NetworkSaveDirectory");
            // The folder is chosen from a fallback chain: the saved folder if it still exists,
            // then defaultFolder if it exists, otherwise the user's Documents folder.
            bool useDefaultFolder = string.IsNullOrEmpty(folder) || !Directory.Exists(folder);
            if (useDefaultFolder)
            {
                folder = !string.IsNullOrEmpty(defaultFolder) && Directory.Exists(defaultFolder) ? defaultFolder : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            folderBox.Text = folder;
            // This must run after folderBox is filled, because the unique name is checked against
            // that folder.
            fileNameBox.Text = GetUniqueFileName(folder, VHelper.Properties.Settings.Default.NetworkFileName);
            hintText.Text = Strings.IndependentNetworkDuplicateWarning;
            // The file name box gets focus only once the window is shown, because a control that
            // is not yet loaded cannot take keyboard focus.
            Loaded += new RoutedEventHandler(OnLoaded);
            // Setting ItemsSource and the text boxes above may already have raised OnInputChanged.
            // This final call brings the summary, warning and OK state in line with all the
            // initial values.
            UpdateState();
        }

        internal string GetResultPath()
        {
            return resultPath;
        }

        private void SetResultPath(string value)
        {
            resultPath = value;
        }

        internal VissimNetworkTemplate SelectedTemplate()
        {
            return templateComboBox.SelectedItem as VissimNetworkTemplate;
        }

        internal string BuildTargetPath()
        {
            // Returns null when any input is unusable, so callers only have to check for null.
            // Null text boxes are treated as empty.
            string fileName = (fileNameBox.Text ?? string.Empty).Trim();
            // A name typed with a trailing .inpx in any case is shortened here, so that the
            // extension added below is not doubled.
            bool hasExtension = fileName.EndsWith(".inpx", StringComparison.OrdinalIgnoreCase);
            if (hasExtension)
            {
                fileName = fileName.Substring(0, fileName.Length - 5).TrimEnd();
            }
            string folder = (folderBox.Text ?? string.Empty).Trim();
            // The input is rejected if the name is empty, contains invalid file name characters or
            // is made only of dots, or if the folder is empty, contains invalid path characters or
            // is not an absolute (rooted) path.
            bool invalid = fileName.Length == 0 || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || fileName.Trim(new char[] { '.' }).Length == 0 || folder.Length == 0 || folder.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Path.IsPathRooted(folder);
            string result;
            if (invalid)
            {
                result = null;
            }
            else
            {
                // For example, the name Net with a rooted folder gives that folder joined with
                // Net.inpx.
                result = Path.Combine(folder, fileName + ".inpx");
            }
            return result;
        }

        internal string GetStatusMessage()
        {
            // The checks run in a fixed order: template, then path validity, then whether the file
            // already exists. The first failure gives the message, and null means ready.
            bool noTemplate = SelectedTemplate() == null;
            string result;
            if (noTemplate)
            {
                result = Strings.CreateNetworkTemplateMissing;
            }
            else
            {
                string targetPath = BuildTargetPath();
                bool noPath = targetPath == null;
                if (noPath)
                {
                    string str;
                    // This picks which input to blame. A blank file name comes first, then a blank
                    // or relative folder. Anything else, such as bad characters or a name of only
                    // dots, gets the general path message.
                    if ((fileNameBox.Text ?? string.Empty).Trim().Length != 0)
                    {
                        if ((folderBox.Text ?? string.Empty).Trim().Length != 0 && Path.IsPathRooted((folderBox.Text ?? string.Empty).Trim()))
                        {
                            str = Strings.CreateNetworkPathInvalid;
                        }
                        else
                        {
                            str = Strings.CreateNetworkFolderInvalid;
                        }
                    }
                    else
                    {
                        str = Strings.CreateNetworkFileNameInvalid;
                    }
                    result = str;
                }
                else
                {
                    // An existing file also produces a message, so UpdateState keeps OK disabled
                    // rather than letting the dialog overwrite it.
                    bool exists = File.Exists(targetPath);
                    if (exists)
                    {
                        result = Path.GetFileName(targetPath) + " already exists.";
                    }
                    else
                    {
                        result = null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Copies the chosen template to the target path (TemplateFiles.ExportTemplate checks the
        /// template and refuses an existing file), remembers the template and folder for the next
        /// time and keeps the path for GetResultPath. On failure the message says why.
        /// </summary>
        private bool TryAccept(out string message)
        {
            message = GetStatusMessage();
            if (message != null)
            {
                return false;
            }
            string targetPath = BuildTargetPath();
            try
            {
                TemplateFiles.ExportTemplate(SelectedTemplate(), targetPath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                message = ex.Message;
                return false;
            }
            RegistryStore.WriteValue("NetworkTemplateName", SelectedTemplate().DisplayName);
            RegistryStore.WriteValue("NetworkSaveDirectory", Path.GetDirectoryName(targetPath));
            SetResultPath(targetPath);
            return true;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            string message;
            // Setting DialogResult closes a dialog shown with ShowDialog. If TryAccept fails, its
            // message is shown in the warning line and the dialog stays open.
            bool accepted = this.TryAccept(out message);
            if (accepted)
            {
                DialogResult = new bool?(true);
            }
            else
            {
                ShowWarning(message);
            }
        }

        private void OnBrowseClick(object sender, RoutedEventArgs e)
        {
            // A null result means the picker was cancelled, so the folder is left unchanged.
            // Assigning the text raises TextChanged, which runs UpdateState.
            string text = FolderPicker.ShowFolderPicker(this, "Select Independent Network Save Folder", (folderBox.Text ?? string.Empty).Trim());
            bool selected = text != null;
            if (selected)
            {
                folderBox.Text = text;
            }
        }

        private void OnInputChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void UpdateState()
        {
            // Input events can arrive before both named elements are connected, for example while
            // the XAML is still loading. Such calls are ignored here.
            bool notReady = okButton == null || summaryText == null;
            if (!notReady)
            {
                string targetPath = BuildTargetPath();
                summaryText.Text = ((targetPath == null) ? ("File: Not ready" + SelectedTemplate()?.DisplayName + ".") : ("File: " + targetPath + ((SelectedTemplate() == null) ? string.Empty : (" Template: " + SelectedTemplate().DisplayName + ""))));
                string message = GetStatusMessage();
                // OK is enabled exactly when GetStatusMessage finds nothing wrong.
                okButton.IsEnabled = (message == null);
                ShowWarning(message);
            }
        }

        private void ShowWarning(string message)
        {
            warningText.Text = (message ?? string.Empty);
            warningText.Visibility = (string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible);
        }

        private static string GetUniqueFileName(string folder, string baseName)
        {
            string text = baseName;
            int number = 2;
            // Numbering starts at 2 and counts up until no file with that name exists. For
            // example, if Network.inpx and Network 2.inpx exist, the result is Network 3. If the
            // folder does not exist, the base name is returned unchanged.
            while (Directory.Exists(folder) && File.Exists(Path.Combine(folder, text + ".inpx")))
            {
                text = baseName + " " + number.ToString(CultureInfo.InvariantCulture);
                number++;
            }
            return text;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The whole name is selected so that typing replaces the proposed name.
            fileNameBox.Focus();
            fileNameBox.SelectAll();
        }

        private sealed class TemplateMatch
        {
            public string TargetName;
        }
    }
}
