/*
 * Lets the user pick two files, either by typing paths or through browse dialogs, and accepts them
 * only when both paths exist on disk. The browse handler writes a chosen path into one of the two
 * text boxes. The compare handler trims both boxes and checks that the files exist. On success it
 * copies the paths into File1 and File2 and sets DialogResult, which closes the window when it was
 * opened with ShowDialog. Callers read File1 and File2 after a true result; on failure both keep
 * their previous values.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for CancellationDialog.xaml
    /// </summary>
    public sealed partial class FileSelectWindow : Window
    {
        private string file1;
        private string file2;
        public FileSelectWindow()
        {
            InitializeComponent();
        }

        public string File1
        {
            get => file1;
            set => file1 = value;
        }
        public string File2
        {
            get => file2;
            set => file2 = value;
        }

        private void CompareButton_Click(object sender, RoutedEventArgs args)
        {
            string path1 = File1TextBox.Text.Trim();
            string path2 = File2TextBox.Text.Trim();
            string message = string.Empty;
            // The && short-circuits, so the second path is not checked when the first one is
            // missing.
            bool bothExist = System.IO.File.Exists(path1) && System.IO.File.Exists(path2);
            if(bothExist)
            {
                File1 = path1;
                File2 = path2;
                DialogResult = true;
            }
            else
            {
                // Only reached when at least one file is missing, so if the first exists the
                // second message is chosen by elimination; when both are missing only the
                // first-file message is shown.
                bool firstMissing = !System.IO.File.Exists(path1);
                if (firstMissing)
                {
                    message = LocalizedStrings.GetString(1924330785);
                }
                else
                {
                    message = LocalizedStrings.GetString(1924330776);
                }

                // DialogResult stays unset here, so the window remains open for another try after
                // the error box is dismissed.
                StatusText.Text = message;

                MessageDialogs.ShowError(this, message);
            }
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs args)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Title = LocalizedStrings.GetString(1924330867);
            dialog.RestoreDirectory = true;//记忆上次对话框路径
            dialog.Filter = LocalizedStrings.GetString(1924631325);
            dialog.FilterIndex = 0;
            dialog.DefaultExt = LocalizedStrings.GetString(1924530813);
            bool selected = dialog.ShowDialog().GetValueOrDefault();
            if(selected)
            {
                Button button = sender as Button;
                // Both browse buttons share this handler: the first text box is filled only when
                // the sender's Name equals the looked-up string, and any other sender fills the
                // second box.
                bool isFirst = button.Name == LocalizedStrings.GetString(1924330846);
                if (isFirst)
                {
                    File1TextBox.Text = dialog.FileName;
                }
                else
                {
                    File2TextBox.Text = dialog.FileName;
                }
            }
        }
    }
}
