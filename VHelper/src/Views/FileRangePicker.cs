/*
 * Builds a four-row form: a file picker, a column header, a stack of sheet and range rows, and a
 * footer with an add button. Choosing a file through the browse dialog stores its path, clears the
 * cached sheet names, reads them again from the workbook and refills every row's sheet combo box.
 * Each row lives both as a Grid in rowsPanel and as a RangeRow record in rows, and the two must
 * change together. Callers seed the form with ApplyRanges, then read it back raw with GetRanges or
 * checked with TryReadRanges, which reports the first problem in a message dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    public sealed class FileRangePicker : Grid
    {
        private readonly TextBox pathBox;
        private readonly DockPanel footerPanel;
        /// <summary>
        /// Holds each row's Grid in display order, matching the records in rows one for one.
        /// </summary>
        private readonly StackPanel rowsPanel = new StackPanel();
        /// <summary>
        /// Same order as rowsPanel, which TryReadRanges relies on when it numbers rows in its
        /// messages.
        /// </summary>
        private readonly List<RangeRow> rows = new List<RangeRow>();
        /// <summary>
        /// Set by the browse dialog and by ApplyRanges, and preferred over the text box in
        /// GetFilePath.
        /// </summary>
        private string selectedPath;
        /// <summary>
        /// Null until a workbook has been read, and reset to null on every new browse selection;
        /// while null, FillSheetBox leaves combo boxes without items.
        /// </summary>
        private List<string> sheetNames;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string rangeToolTip;

        public FileRangePicker()
        {
            // The four auto-height rows hold, from top to bottom, the file picker, the column
            // header, the range rows and the footer.
            for (var index = 0; index < 4; index++)
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var label = new TextBlock { Text = RuntimeGuard.Lookup(1924428495), Margin = new Thickness(2) };
            // The label spans both columns so it sits above both the path box and the browse
            // button.
            Grid.SetColumnSpan(label, 2);
            grid.Children.Add(label);

            // The box is read-only, so its text changes only through the browse dialog or
            // ApplyRanges.
            pathBox = new TextBox { Margin = new Thickness(2), IsReadOnly = true, ToolTip = RuntimeGuard.Lookup(1924428346) };
            Grid.SetRow(pathBox, 1);
            grid.Children.Add(pathBox);

            var browse = new Button { Margin = new Thickness(2), Padding = new Thickness(2), Content = RuntimeGuard.Lookup(1924530588), ToolTip = RuntimeGuard.Lookup(1924428295) };
            browse.Click += BrowseButton_Click;
            Grid.SetRow(browse, 1);
            Grid.SetColumn(browse, 1);
            grid.Children.Add(browse);

            Children.Add(grid);

            var headerGrid = new Grid { Margin = new Thickness(0, 5, 0, 0) };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The header uses the same star, 120 and auto column widths as each row built in
            // AddRow, so the labels line up over the combo box, range box and remove button.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.Children.Add(new TextBlock { Text = RuntimeGuard.Lookup(1924428384), Margin = new Thickness(2) });

            var rangeLabel = new TextBlock { Text = RuntimeGuard.Lookup(1924428368), Margin = new Thickness(2) };
            Grid.SetColumn(rangeLabel, 1);
            headerGrid.Children.Add(rangeLabel);

            var removeHeader = new TextBlock { Text = RuntimeGuard.Lookup(1924428356), Margin = new Thickness(3, 2, 3, 2) };
            Grid.SetColumn(removeHeader, 2);
            headerGrid.Children.Add(removeHeader);

            Grid.SetRow(headerGrid, 1);
            Children.Add(headerGrid);

            Grid.SetRow(rowsPanel, 2);
            Children.Add(rowsPanel);

            // LastChildFill is false, so the add button and any trailing action keep their natural
            // widths on opposite sides instead of the last child stretching.
            footerPanel = new DockPanel { Margin = new Thickness(0, 4, 0, 0), LastChildFill = false };
            var add = new Button { HorizontalAlignment = HorizontalAlignment.Left, Content = RuntimeGuard.Lookup(1924428363) };
            add.SetResourceReference(StyleProperty, RuntimeGuard.Lookup(1924428707));
            add.Click += AddButton_Click;
            DockPanel.SetDock(add, Dock.Left);
            footerPanel.Children.Add(add);
            Grid.SetRow(footerPanel, 3);
            Children.Add(footerPanel);
        }

        public UIElement TrailingAction
        {
            get
            {
                // Returns the second footer child, which is the first element given to the setter,
                // or null if none was given; the add button is always child zero.
                return footerPanel.Children.Count > 1 ? footerPanel.Children[1] : null;
            }
            set
            {
                // Each assignment appends another element docked right, and earlier ones stay in
                // the footer.
                DockPanel.SetDock(value, Dock.Right);
                footerPanel.Children.Add(value);
            }
        }

        /// <summary>
        /// Only rows created after this is set get the tooltip; range boxes that already exist keep
        /// their old one.
        /// </summary>
        public string RangeToolTip
        {
            get { return rangeToolTip; }
            set { rangeToolTip = value; }
        }

        internal string GetFilePath()
        {
            if (!string.IsNullOrWhiteSpace(selectedPath))
                return selectedPath;

            // With no stored path, the trimmed box text is used; for example, a box holding "
            // book.xlsx " gives "book.xlsx".
            var path = pathBox.Text?.Trim();
            return string.IsNullOrWhiteSpace(path) ? string.Empty : path;
        }

        internal IReadOnlyList<Tuple<string, string>> GetRanges()
        {
            // Returns the untrimmed text of every row, including incomplete ones, with null text
            // mapped to empty strings.
            return rows.Select(row => Tuple.Create(row.sheetBox.Text ?? string.Empty, row.rangeBox.Text ?? string.Empty))
                .ToList();
        }

        /// <summary>
        /// Rows are appended to any that already exist. With an empty list, only one blank row is
        /// added and the path is left as it was.
        /// </summary>
        internal void ApplyRanges(string path, IReadOnlyList<Tuple<string, string>> values)
        {
            if (values.Count == 0)
            {
                AddRow();
                return;
            }

            selectedPath = path;
            pathBox.Text = path;
            pathBox.ToolTip = path;
            foreach (var value in values)
            {
                // AddRow has already filled the sheet combo box; while sheetNames is null it has
                // no items, so the text set next stands as given.
                var row = AddRow();
                row.sheetBox.Text = value.Item1 ?? string.Empty;
                row.rangeBox.Text = value.Item2 ?? string.Empty;
            }
        }

        /// <summary>
        /// Runs its checks in order: a path is present, the file exists, at least one row exists,
        /// and every row has both fields. At the first failure it shows a message and returns
        /// false, and values may already hold the earlier rows. For example, rows ("Sheet1",
        /// "A1:B2") and ("", "C3") fail at row two, the message is formatted with 2, and values
        /// holds one entry.
        /// </summary>
        internal bool TryReadRanges(out string path, out List<Tuple<string, string>> values)
        {
            var owner = Window.GetWindow(this);
            path = GetFilePath();
            values = new List<Tuple<string, string>>();

            if (string.IsNullOrWhiteSpace(path))
            {
                MessageDialogs.ShowInfo(owner, RuntimeGuard.Lookup(1924428672));
                return false;
            }

            if (!System.IO.File.Exists(path))
            {
                MessageDialogs.ShowError(owner, RuntimeGuard.Lookup(1924428782));
                return false;
            }

            if (rows.Count == 0)
            {
                MessageDialogs.ShowInfo(owner, RuntimeGuard.Lookup(1924428601));
                return false;
            }

            for (var index = 0; index < rows.Count; index++)
            {
                var attribute = rows[index].sheetBox.Text?.Trim();
                var value = rows[index].rangeBox.Text?.Trim();
                if (string.IsNullOrWhiteSpace(attribute) || string.IsNullOrWhiteSpace(value))
                {
                    // Adding one makes the message count rows from one.
                    MessageDialogs.ShowInfo(owner, string.Format(RuntimeGuard.Lookup(1924428557), index + 1));
                    return false;
                }

                values.Add(Tuple.Create(attribute, value));
            }

            return true;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = RuntimeGuard.Lookup(1924428614),
                Filter = RuntimeGuard.Lookup(1924428969),
                CheckFileExists = true,
                Multiselect = false
            };

            // The dialog opens in the folder of the current path when that folder still exists;
            // otherwise it uses its own default.
            var previousPath = GetFilePath();
            if (!string.IsNullOrWhiteSpace(previousPath))
            {
                var directory = System.IO.Path.GetDirectoryName(previousPath);
                if (System.IO.Directory.Exists(directory))
                    dialog.InitialDirectory = directory;
            }

            if (dialog.ShowDialog(Window.GetWindow(this)) != true)
                return;

            selectedPath = dialog.FileName;
            // Clearing the cache first means a failed read cannot leave the previous workbook's
            // sheets in the combo boxes.
            sheetNames = null;
            pathBox.Text = dialog.FileName;
            pathBox.ToolTip = dialog.FileName;
            // Passing true selects the first sheet in every row whose text matches no loaded
            // sheet.
            LoadSheetNames(true);
        }

        private RangeRow AddRow()
        {
            var row = new Grid();
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // The combo box is editable, so a sheet name can be typed even when no workbook names
            // are loaded.
            var attributeBox = new ComboBox { Margin = new Thickness(2), IsEditable = true, IsTextSearchEnabled = true, ToolTip = RuntimeGuard.Lookup(1924429009) };
            attributeBox.DropDownOpened += SheetBox_DropDownOpened;

            var valueBox = new TextBox { Margin = new Thickness(2), ToolTip = RangeToolTip };
            Grid.SetColumn(valueBox, 1);

            var removeButton = new Button { Content = RuntimeGuard.Lookup(1924428858) };
            removeButton.SetResourceReference(StyleProperty, RuntimeGuard.Lookup(1924428841));
            Grid.SetColumn(removeButton, 2);

            var item = new RangeRow { panel = row, sheetBox = attributeBox, rangeBox = valueBox, removeButton = removeButton };
            // The handler captures this row's record, so the button removes its own row even after
            // other rows are added or removed.
            removeButton.Click += (sender, e) => RemoveRow(item);

            row.Children.Add(attributeBox);
            row.Children.Add(valueBox);
            row.Children.Add(removeButton);
            rowsPanel.Children.Add(row);
            rows.Add(item);
            // Passing true selects the first cached sheet for the new row when names are already
            // loaded.
            FillSheetBox(attributeBox, true);
            // This is recomputed after every add so the remove buttons turn on once there are two
            // rows.
            UpdateRemoveButtons();
            return item;
        }

        private void RemoveRow(RangeRow row)
        {
            // At least one row always remains, and UpdateRemoveButtons also disables the buttons
            // when only one row is left.
            if (rows.Count <= 1)
                return;

            // Rows with empty range text are removed without asking; otherwise the user must
            // confirm, and the prompt defaults to No.
            var value = row.rangeBox.Text?.Trim();
            if (!string.IsNullOrWhiteSpace(value))
            {
                var attribute = row.sheetBox.Text?.Trim();
                var prompt = string.IsNullOrWhiteSpace(attribute) ? value : RuntimeGuard.Lookup(1924428917) + attribute + RuntimeGuard.Lookup(1924428925) + value;
                if (MessageBox.Show(Window.GetWindow(this), RuntimeGuard.Lookup(1924428900) + prompt + RuntimeGuard.Lookup(1924541588), RuntimeGuard.Lookup(1924428867), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                    return;
            }

            // The row is removed from both collections so they stay in step.
            rowsPanel.Children.Remove(row.panel);
            rows.Remove(row);
            UpdateRemoveButtons();
        }

        private void UpdateRemoveButtons()
        {
            var canRemove = rows.Count > 1;
            foreach (var row in rows)
                row.removeButton.IsEnabled = canRemove;
        }

        private void SheetBox_DropDownOpened(object sender, EventArgs e)
        {
            // Sheet names are loaded on demand when an empty combo box opens, with false passed so
            // existing rows keep their text; with no path chosen, LoadSheetNames does nothing.
            var item = sender as ComboBox;
            if (item != null && item.Items.Count == 0)
                LoadSheetNames(false);
        }

        private void LoadSheetNames(bool selectFirst)
        {
            var path = GetFilePath();
            if (string.IsNullOrWhiteSpace(path))
                return;

            try
            {
                // A missing file is raised as an exception so it reaches the same error message as
                // a failed read.
                if (!System.IO.File.Exists(path))
                    throw new System.IO.FileNotFoundException(RuntimeGuard.Lookup(1924428782), path);

                sheetNames = WorkbookReader.ReadSheetNames(path);
                // Every row is refilled, not only the one whose dropdown opened.
                foreach (var row in rows)
                    FillSheetBox(row.sheetBox, selectFirst);
            }
            catch (System.Exception ex)
            {
                // On any exception, sheetNames keeps its earlier value, which is null right after
                // a browse.
                MessageDialogs.ShowError(Window.GetWindow(this), RuntimeGuard.Lookup(1924429242) + ex.Message);
            }
        }

        private void FillSheetBox(ComboBox attributeBox, bool loadItems)
        {
            // The typed text is captured before Clear so it can be restored afterwards.
            var selectedAttribute = attributeBox.Text?.Trim();
            attributeBox.Items.Clear();
            if (sheetNames != null)
            {
                foreach (var attribute in sheetNames)
                    attributeBox.Items.Add(attribute);
            }

            // The current text is kept if it matches a loaded sheet, ignoring case; otherwise the
            // first sheet is selected when loadItems is true; otherwise the typed text is
            // restored. For example, with names "Data" and "Summary", the text "data" stays, while
            // "Other" with loadItems true becomes "Data".
            if (attributeBox.Items.Cast<string>().Any(attribute => string.Equals(attribute, selectedAttribute, StringComparison.OrdinalIgnoreCase)))
                attributeBox.Text = selectedAttribute;
            else if (loadItems && attributeBox.Items.Count > 0)
                attributeBox.SelectedIndex = 0;
            else if (!string.IsNullOrWhiteSpace(selectedAttribute))
                attributeBox.Text = selectedAttribute;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            AddRow();
        }

        /// <summary>
        /// Links one row's Grid to the controls that GetRanges and TryReadRanges read and that
        /// RemoveRow takes away.
        /// </summary>
        private sealed class RangeRow
        {
            public Grid panel;
            public ComboBox sheetBox;
            public TextBox rangeBox;
            public Button removeButton;
        }
    }
}
