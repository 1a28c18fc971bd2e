/*
 * Builds, in code, a fixed-width modal window with one checkbox per savable data kind, each
 * labelled with an item count taken from the network and project file, and records which kinds the
 * user picks. Checking boxes toggles the save button. Clicking it runs TrySave, which gathers the
 * checked options and asks the confirmation callback a yes/no question listing their labels. Only
 * on yes does it store the combined kinds and set DialogResult, so callers read CurrentKind()
 * after ShowDialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VHelper;

internal sealed partial class SaveDataDialog : Window
{
    /// <summary>
    /// One entry per AddOption call, in display order; the label is kept without its count so the
    /// confirmation text lists plain names.
    /// </summary>
    private readonly List<(SavedDataKinds kind, CheckBox checkBox, string label)> options = new();

    /// <summary>
    /// Starts disabled because no box is checked yet; the check handlers keep it in step with the
    /// checkboxes.
    /// </summary>
    private readonly Button saveButton = new()
    {
        Content = RuntimeGuard.Lookup(1924641553),
        MinWidth = 90,
        Padding = new Thickness(12, 4, 12, 4),
        IsEnabled = false
    };

    /// <summary>
    /// Written only after a confirmed save, so a cancelled dialog leaves it at its default.
    /// </summary>
    private SavedDataKinds currentKind;

    /// <summary>
    /// Receives the question text and returns true to proceed; the constructor installs the
    /// message-box version, and the internal setter lets other code supply the answer instead.
    /// </summary>
    private Func<string, bool> confirmAction;

    internal SaveDataDialog(VISSIMNetwork vissimNetwork, VHelperFile vHelperFile)
    {
        this.Title = RuntimeGuard.Lookup(1924641538);
        this.Width = 520;
        this.SizeToContent = SizeToContent.Height;
        this.ResizeMode = ResizeMode.NoResize;
        this.ShowInTaskbar = false;
        this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

        this.ConfirmAction(this.ShowConfirmation);

        var stackPanel = new StackPanel { Margin = new Thickness(14, 12, 14, 10) };
        stackPanel.Children.Add(new TextBlock
        {
            Text = RuntimeGuard.Lookup(1924641659),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 10)
        });

        // A null network or project file yields 0 through ?. and ??, and a zero count later
        // disables that option's checkbox.
        int linkConnectorCount = vissimNetwork?.LinkConnectorsDict.Values.Count(static a => a.GetMapItems().Count > 0) ?? 0;
        int locationRecommendationCount = vissimNetwork?.LinkConnectorsDict.Values.Count(static a => a.GetValuesByKey().Count > 0) ?? 0;
        int nodeCount = vissimNetwork?.Nodes.Values.Count(static a => a.GetDetectors().Count > 0) ?? 0;
        int streetLightCount = vHelperFile?.StreetLightODData?.CountDistinctIds() ?? 0;
        int odmeCount = 0;
        this.CountOdmeResults(vHelperFile, ref odmeCount);
        int crossingEvidenceCount = vissimNetwork?.GradeSeparatedFindings.Count ?? 0;

        // Each option gets a label, a count text, an optional note (null adds none) and the count
        // that decides whether it can be checked.
        this.AddOption(stackPanel, SavedDataKinds.LinkCounts, RuntimeGuard.Lookup(1924642007),
            FormatCount(linkConnectorCount, RuntimeGuard.Lookup(1924641985), RuntimeGuard.Lookup(1924641852)), null, linkConnectorCount);
        this.AddOption(stackPanel, SavedDataKinds.FifteenMinuteDistributions, RuntimeGuard.Lookup(1924641813),
            FormatCount(locationRecommendationCount, RuntimeGuard.Lookup(1924641985), RuntimeGuard.Lookup(1924641852)), null,
            locationRecommendationCount);
        this.AddOption(stackPanel, SavedDataKinds.TurningCounts, RuntimeGuard.Lookup(1924641803),
            FormatCount(nodeCount, RuntimeGuard.Lookup(1924641894), RuntimeGuard.Lookup(1924641875)), null, nodeCount);
        this.AddOption(stackPanel, SavedDataKinds.StreetLightOD, RuntimeGuard.Lookup(1924641871),
            FormatCount(streetLightCount, RuntimeGuard.Lookup(1924642234), RuntimeGuard.Lookup(1924642220)), RuntimeGuard.Lookup(1924642193), streetLightCount);
        this.AddOption(stackPanel, SavedDataKinds.ODMEResults, RuntimeGuard.Lookup(1924642099),
            FormatCount(odmeCount, RuntimeGuard.Lookup(1924642092), RuntimeGuard.Lookup(1924642079)), RuntimeGuard.Lookup(1924642057), odmeCount);
        this.AddOption(stackPanel, SavedDataKinds.CrossingEvidence, RuntimeGuard.Lookup(1924642453),
            FormatCount(crossingEvidenceCount, RuntimeGuard.Lookup(1924642441), RuntimeGuard.Lookup(1924642555)), RuntimeGuard.Lookup(1924642516), crossingEvidenceCount);

        var cancelButton = new Button
        {
            Content = RuntimeGuard.Lookup(1924641570),
            IsCancel = true,
            MinWidth = 90,
            Margin = new Thickness(8, 0, 0, 0),
            Padding = new Thickness(12, 4, 12, 4)
        };
        // Only the save button has a handler; the cancel button relies on IsCancel, which closes a
        // modal window with DialogResult false.
        this.saveButton.Click += this.OnSaveClick;

        var buttonPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
            Margin = new Thickness(0, 12, 0, 0)
        };
        buttonPanel.Children.Add(this.saveButton);
        buttonPanel.Children.Add(cancelButton);
        stackPanel.Children.Add(buttonPanel);

        this.Content = stackPanel;
    }

    /// <summary>
    /// Counts the saved corridor ODME results; its body reads a record flag that exists under no
    /// known name and waits in SaveDataDialog.OdmeCount.Aside.cs, so the count stays 0 here.
    /// </summary>
    partial void CountOdmeResults(VHelperFile vHelperFile, ref int odmeCount);

    internal SavedDataKinds CurrentKind() { return this.currentKind; }

    private void CurrentKind(SavedDataKinds a) { this.currentKind = a; }

    internal Func<string, bool> ConfirmAction() { return this.confirmAction; }

    internal void ConfirmAction(Func<string, bool> a) { this.confirmAction = a; }

    /// <summary>
    /// Formats the count with a looked-up format in the current culture, then appends the singular
    /// text only when the count is exactly 1: 1 picks b, while 0 or 3 pick d.
    /// </summary>
    private static string FormatCount(int a, string b, string d) { return a.ToString(RuntimeGuard.Lookup(1924548024), CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924540373) + (a == 1 ? b : d); }

    /// <summary>
    /// Adds a checkbox joining label and count text, disabled when the count is zero or less, plus
    /// an indented note when one is given, and registers the option for TrySave.
    /// </summary>
    private void AddOption(StackPanel a, SavedDataKinds b, string d, string e, string i, int j)
    {
        var checkBox = new CheckBox
        {
            Content = d + RuntimeGuard.Lookup(1924536494) + e + RuntimeGuard.Lookup(1924536465),
            IsEnabled = j > 0,
            Margin = new Thickness(0, 4, 0, 0)
        };
        checkBox.Checked += this.OnOptionChecked;
        checkBox.Unchecked += this.OnOptionUnchecked;
        a.Children.Add(checkBox);

        if (i != null)
            a.Children.Add(new TextBlock
            {
                Text = i,
                Opacity = 0.75,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(22, 0, 0, 2)
            });

        this.options.Add((b, checkBox, d));
    }

    /// <summary>
    /// Returns false and leaves the dialog open when nothing is checked or the callback declines;
    /// otherwise it ORs the checked kinds onto None, so LinkCounts and TurningCounts give
    /// LinkCounts | TurningCounts, then sets DialogResult, which closes a window opened with
    /// ShowDialog.
    /// </summary>
    internal bool TrySave()
    {
        var list = this.options.Where(static a => a.checkBox.IsChecked == true).ToList();
        if (list.Count == 0) return false;

        // The question is a looked-up heading, a blank line, one " - label" line per checked
        // option in display order, a blank line and a looked-up closing text.
        string question = RuntimeGuard.Lookup(1924642306) + Environment.NewLine + Environment.NewLine +
                          string.Join(Environment.NewLine, list.Select(static a => " - " + a.label)) +
                          Environment.NewLine + Environment.NewLine + RuntimeGuard.Lookup(1924642374);

        if (!this.ConfirmAction()(question)) return false;

        this.CurrentKind(list.Aggregate(SavedDataKinds.None, static (a, b) => a | b.kind));
        this.DialogResult = true;
        return true;
    }

    /// <summary>
    /// Shows a Yes/No message box owned by this dialog with No as the default button; anything but
    /// Yes counts as refusal.
    /// </summary>
    private bool ShowConfirmation(string a)
    {
        return MessageBox.Show(this, a, this.Title, MessageBoxButton.YesNo, MessageBoxImage.Exclamation,
                   MessageBoxResult.No) == MessageBoxResult.Yes;
    }

    private void OnSaveClick(object sender, RoutedEventArgs e) { this.TrySave(); }
    private void OnOptionChecked(object sender, RoutedEventArgs e) { this.saveButton.IsEnabled = true; }

    private void OnOptionUnchecked(object sender, RoutedEventArgs e)
    {
        // Unchecking one box cannot tell whether others remain checked, so all options are scanned
        // again.
        this.saveButton.IsEnabled = this.options.Any(static a => a.checkBox.IsChecked == true);
    }
}
