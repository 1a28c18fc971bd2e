/*
 * Lets a user browse the count tables of a project path and export one to CSV. On Loaded, the
 * table list is fetched, the first table is selected and its first page is shown. After that, the
 * combo box, search and paging buttons reload through LoadPageAsync, and the export button goes
 * through ExportAsync. Database calls run on the thread pool via Task.Run, and results reach the
 * controls after the await. The handlers share pageIndex, searchText and isLoadingList, and
 * SetBusy disables both button panels while a call is pending, so no second operation can be
 * started from them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

/// <summary>数据表浏览 + CSV 导出对话框。</summary>
internal sealed class TablePreviewWindow : Window
{
    private readonly ComboBox tableComboBox = new ComboBox { MinWidth = 280, Margin = new Thickness(0, 0, 12, 0) };
    private readonly TextBox searchTextBox = new TextBox { MinWidth = 160, Margin = new Thickness(0, 0, 8, 0) };
    private readonly DataGrid dataGrid = new DataGrid
    {
        IsReadOnly = true,
        AutoGenerateColumns = true,
        CanUserAddRows = false,
        CanUserDeleteRows = false,
        EnableRowVirtualization = true,
        EnableColumnVirtualization = true
    };
    private readonly TextBlock statusText = new TextBlock { Margin = new Thickness(8, 6, 8, 6), TextWrapping = TextWrapping.Wrap };
    private readonly string projectPath;
    private readonly Button previousButton;
    private readonly Button nextButton;
    private readonly Button exportButton;
    /// <summary>
    /// Zero-based page number, shown to the user as pageIndex + 1, and reset to 0 on reload, search
    /// or table change.
    /// </summary>
    private int pageIndex;
    /// <summary>
    /// True while LoadItemsAsync replaces the combo box items, so OnSelectionChanged does not start
    /// a second page load.
    /// </summary>
    private bool isLoadingList;
    /// <summary>
    /// Last applied filter, not the live text box, so paging and export keep using it until Search
    /// is clicked again.
    /// </summary>
    private string searchText = string.Empty;
    private readonly StackPanel toolbarPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(8) };
    private readonly StackPanel footerPanel = new StackPanel
        { Orientation = Orientation.Horizontal, Margin = new Thickness(8) };

    internal TablePreviewWindow(string path)
    {
        projectPath = path;
        dataGrid.SetResourceReference(FrameworkElement.StyleProperty, StringTable.Lookup(114482109));
        dataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
        Title = StringTable.Lookup(114482076) + Path.GetFileName(path);
        Width = 1100;
        Height = 650;
        MinWidth = 850;
        MinHeight = 400;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        DockPanel dockPanel = new DockPanel();
        TextBlock textBlock = new TextBlock
        {
            Text = StringTable.Lookup(114482123),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(8)
        };
        DockPanel.SetDock(textBlock, Dock.Top);
        dockPanel.Children.Add(textBlock);
        DockPanel.SetDock(toolbarPanel, Dock.Top);
        dockPanel.Children.Add(toolbarPanel);
        toolbarPanel.Children.Add(tableComboBox);
        toolbarPanel.Children.Add(new TextBlock
            { Text = StringTable.Lookup(114482192), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) });
        toolbarPanel.Children.Add(searchTextBox);
        AddButton(toolbarPanel, StringTable.Lookup(114482274), SearchAsync);
        AddButton(toolbarPanel, StringTable.Lookup(114482294), LoadItemsAsync);
        exportButton = AddButton(toolbarPanel, StringTable.Lookup(114482296), ExportAsync);
        DockPanel.SetDock(footerPanel, Dock.Bottom);
        dockPanel.Children.Add(footerPanel);
        previousButton = AddButton(footerPanel, StringTable.Lookup(114482263), PreviousPageAsync);
        nextButton = AddButton(footerPanel, StringTable.Lookup(114375656), NextPageAsync);
        footerPanel.Children.Add(statusText);
        dockPanel.Children.Add(dataGrid);
        Content = dockPanel;
        tableComboBox.SelectionChanged += OnSelectionChanged;
        // Every generated column is read-only and unsortable, because grid sorting would only
        // reorder the 200 rows of the current page.
        dataGrid.AutoGeneratingColumn += delegate(object _, DataGridAutoGeneratingColumnEventArgs args)
        {
            args.Column.IsReadOnly = true;
            args.Column.CanUserSort = false;
        };
        Loaded += OnLoaded;
    }

    /// <summary>
    /// Returns the button so callers can toggle IsEnabled later. The click handler awaits the
    /// action, and each action catches its own exceptions.
    /// </summary>
    private static Button AddButton(Panel panel, string text, Func<Task> action)
    {
        Button button = new Button
        {
            Content = text,
            Padding = new Thickness(10, 4, 10, 4),
            Margin = new Thickness(0, 0, 8, 0)
        };
        button.Click += async delegate { await action(); };
        panel.Children.Add(button);
        return button;
    }

    /// <summary>
    /// Disabling the panels also disables the combo box and search box, blocking re-entry. Busy
    /// text is written only on entry, and callers overwrite it afterwards.
    /// </summary>
    private void SetBusy(bool busy)
    {
        toolbarPanel.IsEnabled = !busy;
        footerPanel.IsEnabled = !busy;
        if (busy)
        {
            statusText.Text = StringTable.Lookup(114482264);
        }
    }

    private async Task LoadItemsAsync()
    {
        SetBusy(true);
        isLoadingList = true;
        try
        {
            List<TableSummary> list = await Task.Run(LoadTables);
            tableComboBox.ItemsSource = list;
            // Selects the first table, or nothing (-1) when the list is empty.
            tableComboBox.SelectedIndex = (list.Count > 0) ? 0 : (-1);
            isLoadingList = false;
            pageIndex = 0;
            // With no selection, LoadPageAsync returns early and leaves the busy text, which the
            // next lines replace.
            await LoadPageAsync();
            if (list.Count == 0)
            {
                statusText.Text = StringTable.Lookup(114481739);
            }
        }
        catch (Exception ex)
        {
            ShowError(ex);
        }
        finally
        {
            // Cleared again here so a failed load does not leave selection changes ignored.
            isLoadingList = false;
            SetBusy(false);
        }
    }

    private void ShowError(Exception error)
    {
        dataGrid.ItemsSource = null;
        // SetBusy(false) re-enables the panels but not these buttons, so they stay disabled until
        // a page loads successfully.
        nextButton.IsEnabled = (exportButton.IsEnabled = (previousButton.IsEnabled = false));
        statusText.Text = StringTable.Lookup(114482571) + error.Message;
    }

    private List<TableSummary> LoadTables()
    {
        return NetworkDatabase.LoadCountTables(projectPath);
    }

    private async Task SearchAsync()
    {
        searchText = searchTextBox.Text;
        pageIndex = 0;
        await LoadPageAsync();
    }

    private async Task PreviousPageAsync()
    {
        // pageIndex cannot go below 0 from the UI, because previousButton is enabled only when
        // pageIndex > 0.
        pageIndex--;
        await LoadPageAsync();
    }

    private async Task NextPageAsync()
    {
        pageIndex++;
        await LoadPageAsync();
    }

    private async Task ExportAsync()
    {
        if (!(tableComboBox.SelectedItem is TableSummary selected))
        {
            return;
        }

        SaveFileDialog dlg = new SaveFileDialog
        {
            Filter = StringTable.Lookup(114481795), FileName = selected.Name + StringTable.Lookup(114318617), AddExtension = true
        };
        // ShowDialog returns bool?, so both false and null count as cancelled.
        if (dlg.ShowDialog(this) != true)
        {
            return;
        }

        SetBusy(true);
        try
        {
            // Exports using the applied searchText and no page index. selected.Name only builds
            // the file name, while Label() identifies the table.
            await Task.Run(delegate { NetworkDatabase.ExportCountTableToCsv(projectPath, selected.Label(), searchText, dlg.FileName); });
            statusText.Text = StringTable.Lookup(114481893) + dlg.FileName;
        }
        catch (Exception ex)
        {
            ShowError(ex);
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async Task LoadPageAsync()
    {
        // Returns before SetBusy, so the status text and buttons are left unchanged when nothing
        // is selected.
        if (!(tableComboBox.SelectedItem is TableSummary selected))
        {
            return;
        }

        SetBusy(true);
        try
        {
            TableInfo page = await Task.Run(() =>
            {
                return NetworkDatabase.QueryCountTablePage(projectPath, selected.Label(), searchText, pageIndex, 200);
            });
            var table = page.GetTable();
            dataGrid.ItemsSource = table.DefaultView;
            previousButton.IsEnabled = pageIndex > 0;
            // The long arithmetic avoids int overflow. With 450 rows, pages 0 and 1 enable Next
            // (200 < 450, 400 < 450), and page 2 disables it (600 >= 450).
            nextButton.IsEnabled = (pageIndex + 1) * 200L < page.GetRowCount();
            // Export is enabled only when the filtered row count is above zero.
            exportButton.IsEnabled = page.GetRowCount() > 0L;
            // The format receives the 1-based page number and the total filtered row count.
            statusText.Text = string.Format(StringTable.Lookup(114481866), pageIndex + 1, page.GetRowCount());
        }
        catch (Exception ex)
        {
            ShowError(ex);
        }
        finally
        {
            SetBusy(false);
        }
    }

    /// <summary>
    /// Async void is allowed here as an event handler, and LoadPageAsync catches its own errors, so
    /// nothing escapes.
    /// </summary>
    private async void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!isLoadingList)
        {
            pageIndex = 0;
            await LoadPageAsync();
        }
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        await LoadItemsAsync();
    }
}
