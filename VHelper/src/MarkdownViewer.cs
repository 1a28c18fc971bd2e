/*
 * Turns an embedded help page into a vertical WPF panel, and reports which state flags apply to a
 * tool folder. RenderMarkdown loads the resource, fills in the application folder, then walks the
 * lines once and picks one builder per line. Text builders pass their text through AddInline,
 * which finds bold segments, and then AddCode, which finds code spans and links. The flag
 * dictionary from GetFlagStates has the shape RenderMarkdown reads for its conditional blocks. All
 * brushes and the monospace font are shared static instances, reused by every element built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

internal static class MarkdownViewer
{
    // Numbered list item: group 1 is the number, group 2 the item text
    private static readonly Regex NumberedRegex = new Regex(RuntimeGuard.Lookup(1924477435));

    private static readonly Brush AccentForeground = new SolidColorBrush(Color.FromRgb(18, 102, 179));
    private static readonly Brush BodyForeground = new SolidColorBrush(Color.FromRgb(89, 101, 117));
    private static readonly Brush CalloutBackground = new SolidColorBrush(Color.FromRgb(243, 245, 248));
    private static readonly Brush CalloutBorderBrush = new SolidColorBrush(Color.FromRgb(225, 230, 237));
    private static readonly FontFamily MonoFont = new FontFamily(RuntimeGuard.Lookup(1924428432));

    /// <summary>
    /// Returns the folder that holds the loaded assembly file, used as the application folder in
    /// page text.
    /// </summary>
    internal static string GetAssemblyDirectory()
    {
        return Path.GetDirectoryName(typeof(MarkdownViewer).Assembly.Location);
    }

    /// <summary>
    /// Describes a tool folder: whether it holds the two required files and whether it
    /// lies inside the user's temp folder.
    /// </summary>
    internal static Dictionary<string, bool> GetFlagStates(string path)
    {
        // The temp path is made absolute, trailing backslashes are trimmed, and a fixed suffix is
        // appended; the same steps are applied to the given path, so a path equal to the temp
        // folder itself also matches, with letter case ignored.
        string tempFolder = Path.GetFullPath(Path.GetTempPath()).TrimEnd(new[] { '\\' }) + RuntimeGuard.Lookup(1924440151);
        bool isInTempFolder = (path.TrimEnd(new[] { '\\' }) + RuntimeGuard.Lookup(1924440151))
            .StartsWith(tempFolder, StringComparison.OrdinalIgnoreCase);
        // Both files must be present for the folder to count as complete.
        bool hasRequiredFiles = File.Exists(Path.Combine(path, RuntimeGuard.Lookup(1924477392))) && File.Exists(Path.Combine(path, RuntimeGuard.Lookup(1924477390)));

        // Exactly one key is true for any input: a folder inside temp sets only the third,
        // otherwise the first or second is true depending on the files.
        return new Dictionary<string, bool>
        {
            { RuntimeGuard.Lookup(1924477220), hasRequiredFiles && !isInTempFolder },
            { RuntimeGuard.Lookup(1924477207), !hasRequiredFiles && !isInTempFolder },
            { RuntimeGuard.Lookup(1924477184), isInTempFolder }
        };
    }

    // Builds the document panel for an embedded wiki page. Placeholder tokens for the
    // application folder are substituted before the lines are rendered.
    internal static FrameworkElement RenderMarkdown(string relativePath, IReadOnlyDictionary<string, bool> state)
    {
        StackPanel panel = new StackPanel
        {
            Margin = new Thickness(22, 16, 22, 22),
            MaxWidth = 780,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left
        };

        string content;
        try
        {
            // The resource URI is a fixed relative prefix followed by the page path; any failure
            // here is logged and replaced with fallback text, so a panel is always returned.
            var info = Application.GetResourceStream(new Uri(RuntimeGuard.Lookup(1924477299) + relativePath, UriKind.Relative));
            using (StreamReader reader = new StreamReader(info.Stream))
            {
                content = reader.ReadToEnd();
            }
        }
        catch (Exception ex)
        {
            AppUtilities.Log.Error(ex, RuntimeGuard.Lookup(1924477274) + relativePath);
            content = RuntimeGuard.Lookup(1924477606);
        }

        string appFolder = GetAssemblyDirectory();
        // Two placeholder tokens are filled: the first gets the folder path with one substring
        // swapped for another, the second gets the folder path unchanged.
        content = content.Replace(RuntimeGuard.Lookup(1924477581), appFolder.Replace(RuntimeGuard.Lookup(1924440151), RuntimeGuard.Lookup(1924477671)))
                         .Replace(RuntimeGuard.Lookup(1924477678), appFolder);
        // After one replacement the text is split on '\n'; each line is trimmed in the loop, so
        // stray whitespace at either end does not change which branch it takes.
        string[] lines = content.Replace(RuntimeGuard.Lookup(1924611010), RuntimeGuard.Lookup(1924552366)).Split(new[] { '\n' });

        int i = 0;
        // Branches that consume several lines move i themselves and stop on their closing line;
        // the shared increment at the end then steps past that closing line.
        while (i < lines.Length)
        {
            string line = lines[i].Trim();
            // The same marker line also closes a conditional block, so when a block is shown its
            // closing line reaches this branch and yields nothing.
            if (line.Length == 0 || line == RuntimeGuard.Lookup(1924477636))
            {
                // blank and separator lines produce no element
            }
            else if (line.StartsWith(RuntimeGuard.Lookup(1924477640), StringComparison.Ordinal) && line.EndsWith(RuntimeGuard.Lookup(1924440175), StringComparison.Ordinal))
            {
                // Conditional block: skipped up to its closing line unless the named flag is set
                string gateName = line.Substring(4, line.Length - 5).Trim();
                // The block is hidden when there is no state, when the flag is absent, or when it
                // is false; a shown block only drops its opening line and its contents render
                // normally.
                bool gatePasses = false;
                bool hideBlock = state == null || !state.TryGetValue(gateName, out gatePasses) || !gatePasses;
                if (hideBlock)
                {
                    // Scans to the closing line; without one, everything to the end of the page is
                    // hidden.
                    do
                    {
                        i++;
                    }
                    while (i < lines.Length && lines[i].Trim() != RuntimeGuard.Lookup(1924477636));
                }
            }
            else if (line.StartsWith(RuntimeGuard.Lookup(1924477501), StringComparison.Ordinal))
            {
                // Fenced block: kept verbatim in a monospace box
                List<string> codeLines = new List<string>();
                // Lines up to the next line starting with the fence marker are kept with their
                // leading indentation, since only trailing space is removed; an unclosed fence
                // takes the rest of the page.
                i++;
                while (i < lines.Length && !lines[i].Trim().StartsWith(RuntimeGuard.Lookup(1924477501), StringComparison.Ordinal))
                {
                    codeLines.Add(lines[i].TrimEnd());
                    i++;
                }

                panel.Children.Add(BuildCodeBlock(string.Join(Environment.NewLine, codeLines)));
            }
            else if (line.StartsWith(RuntimeGuard.Lookup(1924477479), StringComparison.Ordinal))
            {
                // The three heading styles differ by size (13.5, 15.5, 22); only the 15.5 style
                // uses the accent colour, the others keep the inherited colour, and each drops its
                // marker by length (4, 3 or 2 characters).
                panel.Children.Add(BuildTextBlock(line.Substring(4), 13.5, FontWeights.SemiBold, null, new Thickness(0, 12, 0, 2)));
            }
            else if (line.StartsWith(RuntimeGuard.Lookup(1924477480), StringComparison.Ordinal))
            {
                panel.Children.Add(BuildTextBlock(line.Substring(3), 15.5, FontWeights.SemiBold, AccentForeground, new Thickness(0, 18, 0, 4)));
            }
            else if (line.StartsWith(RuntimeGuard.Lookup(1924477458), StringComparison.Ordinal))
            {
                panel.Children.Add(BuildTextBlock(line.Substring(2), 22, FontWeights.SemiBold, null, new Thickness(0, 0, 0, 4)));
            }
            else if (line.StartsWith(RuntimeGuard.Lookup(1924477445), StringComparison.Ordinal))
            {
                panel.Children.Add(BuildBullet(RuntimeGuard.Lookup(1924477452), line.Substring(2)));
            }
            else
            {
                Match numbered = NumberedRegex.Match(line);
                if (numbered.Success)
                {
                    // The marker shown is the captured number plus a fixed suffix, and the item
                    // text is the second group.
                    panel.Children.Add(BuildBullet(numbered.Groups[1].Value + RuntimeGuard.Lookup(1924545334), numbered.Groups[2].Value));
                }
                else
                {
                    // Any other line is a body paragraph in the muted colour.
                    panel.Children.Add(BuildTextBlock(line, 13, FontWeights.Normal, BodyForeground, new Thickness(0, 2, 0, 4)));
                }
            }

            i++;
        }
        return panel;
    }

    // A read-only monospace listing in a bordered box, with a button that copies it.
    private static FrameworkElement BuildCodeBlock(string code)
    {
        // The listing takes the remaining width in the first column; the button sits in an
        // auto-sized second column.
        Grid grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // A read-only TextBox rather than a TextBlock lets the user select part of the listing.
        TextBox codeText = new TextBox
        {
            Text = code,
            IsReadOnly = true,
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            FontFamily = MonoFont,
            FontSize = 12.5,
            TextWrapping = TextWrapping.Wrap,
            Padding = new Thickness(0, 2, 0, 2)
        };

        // Copies the listing to the clipboard so it can be pasted elsewhere.
        Button copyButton = new Button
        {
            Content = RuntimeGuard.Lookup(1924477430),
            Padding = new Thickness(10, 2, 10, 2),
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = System.Windows.VerticalAlignment.Top,
            ToolTip = RuntimeGuard.Lookup(1924477559)
        };
        copyButton.Click += delegate
        {
            try
            {
                System.Windows.Clipboard.SetText(code);
                // The caption changes only after SetText returns, so a failed copy leaves it
                // unchanged.
                copyButton.Content = RuntimeGuard.Lookup(1924477668);

                // Back to the original caption a moment later
                System.Windows.Threading.DispatcherTimer reset = new System.Windows.Threading.DispatcherTimer();
                // Each click starts its own timer, which stops itself on the first tick so the
                // caption is reset once, 1.5 seconds later.
                reset.Interval = TimeSpan.FromSeconds(1.5);
                reset.Tick += delegate
                {
                    reset.Stop();
                    copyButton.Content = RuntimeGuard.Lookup(1924477430);
                };
                reset.Start();
            }
            catch (Exception ex)
            {
                // The clipboard can be locked by another process momentarily
                AppUtilities.Log.Error(ex, RuntimeGuard.Lookup(1924477709));
            }
        };
        Grid.SetColumn(copyButton, 1);

        grid.Children.Add(codeText);
        grid.Children.Add(copyButton);

        return new Border
        {
            Background = CalloutBackground,
            BorderBrush = CalloutBorderBrush,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(10, 6, 6, 6),
            Margin = new Thickness(0, 4, 0, 8),
            Child = grid
        };
    }

    /// <summary>
    /// A null foreground leaves the property unset, so the block inherits its colour from the
    /// panel.
    /// </summary>
    private static TextBlock BuildTextBlock(string text, double size, FontWeight weight, Brush foreground, Thickness margin)
    {
        TextBlock block = new TextBlock
        {
            FontSize = size,
            FontWeight = weight,
            TextWrapping = TextWrapping.Wrap,
            Margin = margin
        };
        if (foreground != null)
        {
            block.Foreground = foreground;
        }

        AddInline(block.Inlines, text);
        return block;
    }

    private static FrameworkElement BuildBullet(string marker, string text)
    {
        Grid grid = new Grid { Margin = new Thickness(6, 3, 0, 3) };
        // A one-character marker gets a 16-wide column; anything longer, such as a number with its
        // suffix, gets 22.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(marker.Length > 1 ? 22 : 16) });
        grid.ColumnDefinitions.Add(new ColumnDefinition());

        grid.Children.Add(new TextBlock { Text = marker, Foreground = AccentForeground });

        TextBlock content = new TextBlock { TextWrapping = TextWrapping.Wrap };
        AddInline(content.Inlines, text);
        Grid.SetColumn(content, 1);
        grid.Children.Add(content);
        return grid;
    }

    // Adds text whose odd-numbered segments are bold; every segment then goes through AddCode.
    private static void AddInline(InlineCollection inlines, string text)
    {
        // Splitting on the bold delimiter puts bold text at odd indexes: text with one delimited
        // word splits into three parts and only part 1 is bold. An unmatched delimiter makes
        // everything after it bold.
        string[] strongParts = text.Split(new[] { RuntimeGuard.Lookup(1924477547) }, StringSplitOptions.None);
        for (int p = 0; p < strongParts.Length; p++)
        {
            // Empty parts appear when the text starts or ends with a delimiter, or when two meet,
            // and add nothing.
            if (strongParts[p].Length == 0)
            {
                continue;
            }

            if (p % 2 == 1)
            {
                Bold bold = new Bold();
                // Code spans inside a bold segment are added to the Bold, so they render bold as
                // well.
                AddCode(bold.Inlines, strongParts[p]);
                inlines.Add(bold);
            }
            else
            {
                AddCode(inlines, strongParts[p]);
            }
        }
    }

    // Adds text with `code` spans; plain segments are turned into inlines with links
    private static void AddCode(InlineCollection inlines, string text)
    {
        // Same odd-index rule with backticks: part 1 of "a `b` c" is the code span.
        string[] codeParts = text.Split(new char[] { '`' });
        for (int c = 0; c < codeParts.Length; c++)
        {
            if (codeParts[c].Length == 0)
            {
                continue;
            }

            if (c % 2 == 1)
            {
                // `code` span
                inlines.Add(new Run(codeParts[c]) { FontFamily = MonoFont, Background = CalloutBackground });
            }
            else
            {
                // Plain segments go through HyperlinkText, which returns the inlines to add in
                // order.
                foreach (Inline inline in VHelper.HyperlinkText.TextToInlines(codeParts[c]))
                {
                    inlines.Add(inline);
                }
            }
        }
    }
}
