/*
 * Dialog that collects two file paths. The browse buttons fill one of the two text boxes from an
 * open-file dialog. OK accepts the trimmed paths only when both files exist: it stores them in
 * File1 and File2 and sets DialogResult to true, which ends a ShowDialog call. Otherwise it shows
 * the reason in the status text and in a message box.
 */
namespace CorridorEditor
{
    public sealed partial class FileSelectionWindow : System.Windows.Window
    {
        private string file1;
        private string file2;

        public FileSelectionWindow()
        {
            this.InitializeComponent();
        }

        public string File1
        {
            get
            {
                return this.file1;
            }

            set
            {
                this.file1 = value;
            }
        }

        public string File2
        {
            get
            {
                return this.file2;
            }

            set
            {
                this.file2 = value;
            }
        }

        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string firstPath = this.firstFileTextBox.Text.Trim();
            string secondPath = this.secondFileTextBox.Text.Trim();
            string message = string.Empty;

            // Both files must exist; when both are missing, only the first file's message is
            // shown, because that file is checked first.
            if (System.IO.File.Exists(firstPath) && System.IO.File.Exists(secondPath))
            {
                this.File1 = firstPath;
                this.File2 = secondPath;
                this.DialogResult = true;
                return;
            }
            else if (!System.IO.File.Exists(firstPath))
            {
                message = StringTable.Lookup(114456124);
            }
            else
            {
                message = StringTable.Lookup(114456083);
            }

            this.statusText.Text = message;

            _ = System.Windows.MessageBox.Show(message
                                              , VHelper.Properties.Settings.Default.Title
                                              , System.Windows.MessageBoxButton.OK
                                              , System.Windows.MessageBoxImage.Error);
        }

        private void BrowseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var dialog
                = new Microsoft.Win32.OpenFileDialog
                {
                    Title = StringTable.Lookup(114456170),
                    RestoreDirectory = true,
                    Filter = StringTable.Lookup(114365964),
                    FilterIndex = 0,
                    DefaultExt = StringTable.Lookup(114369058)
                };

            // GetValueOrDefault treats a cancelled (false) or null result as no selection.
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                System.Windows.Controls.Button button = sender as System.Windows.Controls.Button;

                // The clicked button's name picks the target box; any button other than the one
                // matching the looked-up name fills the second box.
                if (button.Name == StringTable.Lookup(114456149))
                {
                    this.firstFileTextBox.Text = dialog.FileName;
                }
                else
                {
                    this.secondFileTextBox.Text = dialog.FileName;
                }
            }
        }
    }
}
