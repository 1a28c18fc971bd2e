/*
 * The corridor demand window's count review (CorridorDemandWindow.OpenCountReviewDialog): the ODME count
 * differences (ElementDifference rows: observed, assigned, difference) in a grid under the window's summary
 * line. A double click on a row asks the owner to show that row's link (AddSummaryRequestedHandler, the demand
 * window's HighlightCountLocations); SetData refills it for a new run or loaded results, SetStatus renews the
 * summary when the threshold changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CorridorEditor
{
    internal sealed class CountReviewDialog : Window
    {
        private readonly TextBlock summaryText;
        private readonly DataGrid rowsGrid;
        private Action<ElementDifference> summaryRequested;

        public CountReviewDialog(List<ElementDifference> rows, bool loadedResults, string title, string summary)
        {
            Width = 800;
            Height = 500;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            summaryText = new TextBlock { Margin = new Thickness(6), TextWrapping = TextWrapping.Wrap };
            rowsGrid = new DataGrid { IsReadOnly = true, AutoGenerateColumns = true, SelectionMode = DataGridSelectionMode.Single };
            rowsGrid.MouseDoubleClick += OnRowDoubleClick;
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(summaryText, Dock.Top);
            panel.Children.Add(summaryText);
            panel.Children.Add(rowsGrid);
            Content = panel;
            SetData(rows, loadedResults, title, summary);
        }

        public void SetData(List<ElementDifference> rows, bool loadedResults, string title, string summary)
        {
            Title = title ?? string.Empty;
            rowsGrid.ItemsSource = rows;
            SetStatus(summary);
        }

        public void SetStatus(string summary)
        {
            summaryText.Text = summary ?? string.Empty;
            rowsGrid.Items.Refresh();
        }

        public void AddSummaryRequestedHandler(Action<ElementDifference> handler)
        {
            summaryRequested += handler;
        }

        public void RemoveSummaryRequestedHandler(Action<ElementDifference> handler)
        {
            summaryRequested -= handler;
        }

        private void OnRowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject source = e.OriginalSource as DependencyObject;
            DataGridRow row = source == null ? null : ItemsControl.ContainerFromElement(rowsGrid, source) as DataGridRow;
            if (row?.Item is ElementDifference difference)
            {
                summaryRequested?.Invoke(difference);
            }
        }
    }
}
