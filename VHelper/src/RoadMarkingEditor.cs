/*
 * Edits one road marking record and returns it as a new SignalHeadData. The constructor lays out
 * number and name fields, a row of kind tiles, the position, width and length boxes, kind-specific
 * option panels and a preview, then calls SelectKind once to bring them in line. Each user change
 * goes through a handler that ignores events while the updating flag is set, stores the tag
 * selection, rederives width where an image fixes it, and redraws the preview. The preview and the
 * final result both come from TryBuildResult, which parses every box. Arrow and roundabout tag
 * sets live in separate fields, so switching kinds keeps each set.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
/// The record passed in is only read here; every result is a fresh SignalHeadData built by
/// TryBuildResult.
/// </summary>
internal sealed class RoadMarkingEditor : ValidatedDialogBase<NetworkEditor.SignalHeadData> {
    /// <summary>
    /// Supplies the link id and the fallback lane, and is passed to TryUpdateValue with each box.
    /// Its Length is kept when a non-special kind stays unchanged.
    /// </summary>
    private readonly NetworkEditor.SignalHeadData original;
    /// <summary>
    /// Maps a lane and a parsed position to an optional distance. When this is null, distanceInfo
    /// stays empty; when it returns null, the fallback text is shown.
    /// </summary>
    private readonly System.Func<int, double, double?> distanceLookup;
    private readonly string sourceFolder;
    /// <summary>
    /// The width of the marking's lane, read from the network once at construction and used as the
    /// strip height of the large preview.
    /// </summary>
    private readonly double laneWidth;
    private readonly TextBox numberBox, nameBox, positionBox, widthBox, lengthBox;
    private readonly ComboBox laneCombo, imageCombo;
    /// <summary>
    /// Holds one tile per kind in MarkingKinds. SelectKind indexes this directly, so a kind outside
    /// that list throws KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<LinkType, RadioButton> kindButtons = new Dictionary<LinkType, RadioButton>();
    /// <summary>
    /// Keyed by tag string. The same keys are matched against the parsed tag set and written back
    /// by StoreTags.
    /// </summary>
    private readonly Dictionary<string, CheckBox> tagBoxes = new Dictionary<string, CheckBox>();
    private readonly FrameworkElement tagsSection, imageSection, zebraSection;
    private readonly TextBlock widthHint, distanceInfo;
    private readonly System.Windows.Controls.Image preview;
    /// <summary>
    /// Frozen, so these shared static brushes can be used by every tile and preview without being
    /// changed.
    /// </summary>
    private static readonly   Brush DarkBackground = ValidatedDialogBase<NetworkEditor.SignalHeadData>.Freeze(new SolidColorBrush(  Color.FromRgb(110, 110, 110)));
    private static readonly   Brush LaneLineBrush = ValidatedDialogBase<NetworkEditor.SignalHeadData>.Freeze(new SolidColorBrush(  Color.FromRgb(216, 216, 216)));
    private LinkType kind;
    /// <summary>
    /// Tag strings are kept per kind, so switching between arrow and roundabout keeps each set.
    /// updating is raised while code sets controls itself, so the change handlers ignore those
    /// events.
    /// </summary>
    private string arrowTags, roundaboutTags; private bool updating;

    internal RoadMarkingEditor(VHelper.VISSIMNetwork network, NetworkEditor.SignalHeadData data, System.Func<NetworkEditor.SignalHeadData, string> validator, System.Func<int, double, double?> distanceLookup = null)
            : base(RuntimeGuard.Lookup(1924514604), 640, 600, 560, 540, network, validator) {
        // The label column width of 96 matches the left margin of widthHint and distanceInfo, so
        // those notes line up under the value column.
        original = data ?? throw new System.ArgumentNullException(RuntimeGuard.Lookup(1924345644)); SetLabelColumnWidth(96d); SetSectionSpacing(6d); SetValueMinWidth(24d);

        this.distanceLookup = distanceLookup; sourceFolder = network?.SourceFolder; kind = data.markingType;
        // A null or empty symbol string falls back to the same default tag string for both sets.
        arrowTags = string.IsNullOrEmpty(data.direction) ? RuntimeGuard.Lookup(1924518044) : data.direction;
        roundaboutTags = string.IsNullOrEmpty(data.secondDirection) ? RuntimeGuard.Lookup(1924518044) : data.secondDirection;
        var unit = FormatShortDistance();
        var link = network?.GetRoad(data.linkId);
        // Lane numbers are one-based. Lane 2 on a link with widths [3.25, 3.6] reads index 1 and
        // gives 3.6. Lane 0, a lane beyond the list, or no link gives 3.5.
        laneWidth = link != null && data.laneNumber >= 1 && data.laneNumber <= link.GetLanewidths().Count ? link.GetLanewidths()[data.laneNumber - 1] : 3.5;
        numberBox = ValidatedDialogBase<NetworkEditor.SignalHeadData>.CreateRightAlignedTextBox(data.id.ToString(System.Globalization.CultureInfo.CurrentCulture)); numberBox.Width = 80;
        nameBox = ValidatedDialogBase<NetworkEditor.SignalHeadData>.CreateTextBox(data.name);
        var kindGrid = new System.Windows.Controls.Primitives.UniformGrid {
            Columns = 6,
            Margin = new Thickness(0d, 0d, 0d, 10d)
        };
        // Each kind gets a radio tile showing a rendered sample; only the tile for the current
        // kind starts checked.
        foreach (var option in RoadMarkingHelper.MarkingKinds) {
            var button = new RadioButton {
                GroupName = RuntimeGuard.Lookup(1924532354),
                Margin = new Thickness(0d, 0d, 6d, 0d),
                Padding = new Thickness(4d),
                IsChecked = option == kind,
                ToolTip = RoadMarkingHelper.GetMarkingName(option),
                Template = RoadMarkingEditor.CreateTileTemplate(),
                Content = CreateKindTile(option)
            };
            // Checking a tile switches the kind. The false flag makes SelectKind store the tags
            // and reset length and width.
            button.Checked += (_, __) => SelectKind(option, false);
            kindButtons[option] = button;
            kindGrid.Children.Add(button);
        }
        laneCombo = ValidatedDialogBase<NetworkEditor.SignalHeadData>.CreateComboBoxByValue(ValidatedDialogBase<NetworkEditor.SignalHeadData>.CreateLaneOptionsCached(network, data.linkId, data.laneNumber), data.laneNumber);
        positionBox = ValidatedDialogBase<NetworkEditor.SignalHeadData>.CreateRightAlignedTextBox(FormatDistance(data.position)); widthBox = ValidatedDialogBase<NetworkEditor.SignalHeadData>.CreateRightAlignedTextBox(FormatDistance(data.markingWidth));
        // A stored length of zero or below is shown as the kind's resolved size instead.
        lengthBox = ValidatedDialogBase<NetworkEditor.SignalHeadData>.CreateRightAlignedTextBox(FormatDistance(data.markingSize > 0d ? data.markingSize : RoadMarkingHelper.ResolveMarkingSize(data.markingType, 0d)));
        var rangeRow = ValidatedDialogBase<NetworkEditor.SignalHeadData>.CreateRangeRow(numberBox, nameBox, 10d, 8d);
        widthHint = new TextBlock {
            Foreground = System.Windows.Media.Brushes.DimGray,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(96d, 0d, 0d, 2d),
            FontSize = 11d
        };
        distanceInfo = new TextBlock {
            Foreground = System.Windows.Media.Brushes.DimGray,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(96d, 4d,  0d, 0d)
        };
        // The header text depends on whether the link is a SegmentProfile and is followed by the
        // link id.
        var propertiesSection = CreateSection((link is SegmentProfile ? RuntimeGuard.Lookup(1924345606) : RuntimeGuard.Lookup(1924345617)) + data.linkId.ToString(System.Globalization.CultureInfo.CurrentCulture), new FrameworkElement[] {
            CreateLabeledRow(RuntimeGuard.Lookup(1924416607), laneCombo),
            CreateLabeledRow(RuntimeGuard.Lookup(1924344230), CreateRightLabeledRow(positionBox, unit)),
            CreateLabeledRow(RuntimeGuard.Lookup(1924298319), CreateRightLabeledRow(widthBox, unit)),
            CreateLabeledRow(RuntimeGuard.Lookup(1924300579), CreateRightLabeledRow(lengthBox, unit)), widthHint, distanceInfo
        });
        var tagPanel = new StackPanel();
        foreach (var tag in new[] {
            RuntimeGuard.Lookup(1924269244), RuntimeGuard.Lookup(1924518044), RuntimeGuard.Lookup(1924269217), RuntimeGuard.Lookup(1924269266)
        }) {
            var box = new CheckBox {
                Content = RoadMarkingHelper.MapTagToLabel(tag),
                Margin = new Thickness(0d, 3d, 0d, 3d)
            };
            box.Checked += OnTagChecked;
            box.Unchecked += OnTagUnchecked;
            tagBoxes[tag] = box;
            tagPanel.Children.Add(box);
        }
        tagsSection = CreateSection(RuntimeGuard.Lookup(1924300395), new[] {
            tagPanel
        });
        var images = LaneMarkingRenderer.ListImageFiles();
        // The check ignores case. A stored image that is missing from the list is inserted first,
        // and SelectedValue takes the listed path that matches it ignoring case, so a stored path
        // that differs only in letter case still selects its file.
        var missing = !string.IsNullOrEmpty(data.note) && !images.Contains(data.note, System.StringComparer.OrdinalIgnoreCase);
        if (missing) {
            images.Insert(0, data.note);
        }
        // Each item pairs the full path, which is the key and the stored value, with the file name
        // shown to the user.
        imageCombo = new ComboBox {
            ItemsSource = images.Select(z => new KeyValuePair<string, string>(z, GetDisplayName(z))).ToList(),
            DisplayMemberPath = RuntimeGuard.Lookup(1924593443),
            SelectedValuePath = RuntimeGuard.Lookup(1924345714),
            SelectedValue = images.FirstOrDefault(z => string.Equals(z, data.note, System.StringComparison.OrdinalIgnoreCase)),
            IsEditable = false
        };
        imageCombo.SelectionChanged += OnImageSelectionChanged;
        var browseButton = new Button {
            Content = RuntimeGuard.Lookup(1924490395),
            Padding = new Thickness(10d, 2d, 10d, 2d),
            Margin = new Thickness(0, 6, 0, 0),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left
        };
        browseButton.Click += OnBrowseClick;
        imageSection = CreateSection(RuntimeGuard.Lookup(1924300567), new FrameworkElement[] {
            imageCombo, browseButton, new TextBlock {
                Text = images.Count == 0 ? RuntimeGuard.Lookup(1924346031) : RuntimeGuard.Lookup(1924345700),
                Foreground = System.Windows.Media.Brushes.DimGray,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0d, 6d, 0d, 0d),
                FontSize = 11d
            }
        });
        zebraSection = CreateSection(RuntimeGuard.Lookup(1924346079), new FrameworkElement[] {
            new TextBlock {
                Text = RuntimeGuard.Lookup(1924346061),
                TextWrapping = TextWrapping.Wrap,
                Foreground = System.Windows.Media.Brushes.DimGray
            }
        });
        // All three option sections share one grid cell; SelectKind leaves at most one of them
        // visible.
        var optionsGrid = new Grid();
        optionsGrid.Children.Add(tagsSection);
        optionsGrid.Children.Add(imageSection);
        optionsGrid.Children.Add(zebraSection);
        var columns = new Grid {
            Margin = new Thickness(0d, 0d, 0d, 8d)
        };
        // Properties take 1.25 shares and options 1 share of the width left after the 18-unit gap;
        // for example, 558 wide gives 300 and 240.
        columns.ColumnDefinitions.Add(new ColumnDefinition {
            Width = new GridLength(1.25, GridUnitType.Star)
        });
        columns.ColumnDefinitions.Add(new ColumnDefinition {
            Width = new GridLength(18)
        });
        columns.ColumnDefinitions.Add(new ColumnDefinition {
            Width = new GridLength(1, GridUnitType.Star)
        });
        columns.Children.Add(propertiesSection); Grid.SetColumn(optionsGrid, 2); columns.Children.Add(optionsGrid);
        preview = new System.Windows.Controls.Image {
            Stretch = Stretch.Uniform,
            Height = 96,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
        };
        var previewSection = CreateSection(RuntimeGuard.Lookup(1924346290), new[] {
            new Border {
                Background = DarkBackground,
                CornerRadius = new CornerRadius(3d),
                Padding = new Thickness(6d),
                Child = preview
            }
        });
        var content = new StackPanel();
        content.Children.Add(rangeRow);
        content.Children.Add(new TextBlock {
            Text = RuntimeGuard.Lookup(1924625640),
            FontWeight = System.Windows.FontWeights.SemiBold,
            Margin = new Thickness(0d, 0, 0, 4)
        });
        content.Children.Add(kindGrid);
        content.Children.Add(columns);
        content.Children.Add(previewSection);
        BuildDialogContent(new ScrollViewer {
            Content = content,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        }, null, null, 6);
        // Text handlers are attached only after every box has its initial text, so building the
        // dialog fires no updates.
        foreach (var valueBox in new[] {
            positionBox, widthBox, lengthBox
        }) {
            valueBox.TextChanged += OnValueTextChanged;
        }

        laneCombo.SelectionChanged += OnLaneSelectionChanged;
        // The initial SelectKind sets visibility, read-only states, tag boxes and hints without
        // overwriting the loaded width and length, then draws the first preview. Focus goes to the
        // current kind's tile once the dialog is loaded.
        SelectKind(kind, true); AttachFocusOnLoad(() => kindButtons[kind]);
    }

    /// <summary>
    /// Builds a tile from a sample record that uses the kind's default width and length. The
    /// user-defined sample uses the first listed image that does not start with a given prefix.
    /// </summary>
    private FrameworkElement CreateKindTile(LinkType option) {
        var sample = new NetworkEditor.SignalHeadData {
            markingType = option,
            direction = RuntimeGuard.Lookup(1924346272),
            secondDirection = RuntimeGuard.Lookup(1924518044),
            markingWidth = RoadMarkingHelper.GetMarkingWidth(option),
            markingSize = RoadMarkingHelper.GetMarkingSize(option),
            note = option == LinkType.USERDEFINED ? LaneMarkingRenderer.ListImageFiles().FirstOrDefault(z => !z.StartsWith(RuntimeGuard.Lookup(1924521263), System.StringComparison.OrdinalIgnoreCase)) : null
        };

        var hasImage = option == LinkType.USERDEFINED && sample.note != null;
        if (hasImage) {
            // With an image, the sample is 1.6 long and its width follows the aspect ratio: a
            // ratio of 0.75 gives 1.2. A ratio of zero or below gives width 2.
            var ratio = LaneMarkingRenderer.GetImageAspectRatio(sample.note, null); sample.markingSize  = 1.6; sample.markingWidth = ratio > 0d ? sample.markingSize * ratio : 2d;
        }

        var tile = new StackPanel();
        tile.Children.Add(new Border {
            Background = DarkBackground,
            CornerRadius = new CornerRadius(2d),
            Height = 44,
            Child = new System.Windows.Controls.Image {
                Source = RenderPreview(sample, 7d, 3.5, false),
                Stretch = Stretch.Uniform,
                Margin = new Thickness(4)
            }
        });
        tile.Children.Add(new TextBlock {
            Text = RoadMarkingHelper.GetMarkingName(option),
            TextAlignment = TextAlignment.Center,
            FontSize = 11d,
            Margin = new Thickness(0d, 3, 0, 0),
            TextWrapping = TextWrapping.Wrap
        });
        return tile;
    }

    /// <summary>
    /// Replaces the radio button's look with a bordered tile that presents the tile panel; every
    /// trigger targets the border by its name.
    /// </summary>
    private static ControlTemplate CreateTileTemplate() {
        var border = new FrameworkElementFactory(typeof(Border), RuntimeGuard.Lookup(1924346268));
        border.SetValue(Border.BorderThicknessProperty, new Thickness(2));
        border.SetValue(Border.BorderBrushProperty, System.Windows.Media.Brushes.Transparent);
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(4));
        border.SetValue(Border.PaddingProperty, new Thickness(3));
        border.SetValue(Border.BackgroundProperty, System.Windows.Media.Brushes.Transparent);
        var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
        border.AppendChild(presenter);
        var template = new ControlTemplate(typeof(RadioButton)) {
            VisualTree = border
        };
        var mouseOver = new Trigger {
            Property = IsMouseOverProperty,
            Value = true
        };
        mouseOver.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(238, 244, 251)), RuntimeGuard.Lookup(1924346268)));
        var isChecked = new Trigger {
            Property = System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
            Value = true
        };
        isChecked.Setters.Add(new Setter(Border.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(43, 108, 196)), RuntimeGuard.Lookup(1924346268)));
        isChecked.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(221, 234, 248)), RuntimeGuard.Lookup(1924346268)));
        var focused = new Trigger {
            Property = IsKeyboardFocusedProperty,
            Value = true
        };
        focused.Setters.Add(new Setter(Border.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(90, 143, 214)), RuntimeGuard.Lookup(1924346268)));
        // When several triggers set the same property, the later one wins. So a checked tile keeps
        // its checked border while focused and its checked background under the mouse.
        template.Triggers.Add(mouseOver); template.Triggers.Add(focused); template.Triggers.Add(isChecked);
        return template;
    }

    /// <summary>
    /// Draws the marking centred across a road strip at 24 drawing units per distance unit,
    /// optionally with dashed lane edges, and returns a frozen image.
    /// </summary>
    private ImageSource RenderPreview(NetworkEditor.SignalHeadData data, double minWidth, double lane, bool showLaneLines) {
        var markingWidth = data.markingWidth > 0d ? data.markingWidth : RoadMarkingHelper.GetMarkingWidth(data.markingType);
        // The strip is the marking width plus one unit on each side, but at least minWidth. A
        // marking 3 wide with minWidth 14 gives 14 and Offset 5.5; one 20 wide gives 22 and Offset
        // 1.
        var width = System.Math.Max(minWidth, markingWidth + 2d);
        var layout = new {
            Offset = (width - markingWidth) / 2d,
            Height = lane * 24d
        };
        var drawing = new System.Windows.Media.DrawingGroup();
        using (var context = drawing.Open()) {
            // The transparent rectangle fixes the drawing bounds to the whole strip (lane 3.5
            // gives a height of 84), so Stretch.Uniform scales the strip rather than just the
            // marking.
            context.DrawRectangle(System.Windows.Media.Brushes.Transparent, null, new Rect(0, 0, width * 24d, layout.Height));
            var drawLines = showLaneLines;
            if (drawLines) {
                var pen = new Pen(LaneLineBrush, 2.88) {
                    DashStyle = new DashStyle(new double[] {
                        25D, 25D
                    }, 0)
                };
                var linePen = pen;
                // The edges sit 1.44 in from the top and bottom, half the 2.88 pen width, so the
                // dashes stay inside the strip.
                context.DrawLine(linePen, new Point(0, 1.44), new Point(width * 24, 1.44));
                context.DrawLine(linePen, new Point(0, layout.Height - 1.44), new Point(width * 24, layout.Height - 1.44));
            }
            var spec = new LaneMarkingRenderer.LaneMarkingSpec {
                Kind = data.markingType,
                Primary = data.direction,
                Secondary = data.secondDirection,
                CustomImagePath = data.note,
                CustomImageName = sourceFolder,
                FixedWidth = markingWidth,
                Spacing = data.markingSize,
                StrokeWidth = lane
            };
            // The callback places renderer coordinates, which are in distance units, at 24 drawing
            // units each: w shifts right by Offset, and h, measured from the lane centre, is
            // flipped so it grows upward from the middle of the strip.
            LaneMarkingRenderer.DrawLane(context, spec, (w, h) => new Point((layout.Offset + w) * 24d, layout.Height / 2d - h * 24d), 24d, System.Windows.Media.Brushes.White);
        }
        // Freezing both the drawing and the image makes them read-only and shareable.
        drawing.Freeze(); var image = new DrawingImage(drawing); image.Freeze(); return image;
    }
    private string FormatDistance(double value) => FormatDistanceValue(value, RuntimeGuard.Lookup(1924565114));

    /// <summary>
    /// Turns backslashes into slashes, takes the last segment and drops its extension. Null gives
    /// an empty name, and a\b/c.png gives c.
    /// </summary>
    private static string GetDisplayName(string path) => Path.GetFileNameWithoutExtension((path ?? string.Empty).Replace('\\', '/').Split('/').Last());

    /// <summary>
    /// initial is true only from the constructor. It skips the same-kind shortcut, the tag storing
    /// and the width and length reset.
    /// </summary>
    private void SelectKind(LinkType newKind, bool initial) {
        var unchanged = !initial && newKind == kind;
        if (unchanged) {
            return;
        }

        // Tags are stored before kind changes, so they go into the set of the kind being left.
        var leaving = !initial; if (leaving) {
            StoreTags();
        }
        // kind is set before the tile is checked, so the Checked event's own SelectKind call sees
        // an unchanged kind and returns at once. updating silences the tag and text handlers for
        // the rest of the block.
        kind = newKind; updating = true;
        try {
            var notChecked = !kindButtons[newKind].IsChecked.GetValueOrDefault();
            if (notChecked) {
                kindButtons[newKind].IsChecked = true;
            }
            var usesTags = newKind == LinkType.ARROW || newKind == LinkType.ROUNDABOUT;
            tagsSection.Visibility = usesTags ? Visibility.Visible : Visibility.Collapsed;
            imageSection.Visibility = newKind == LinkType.USERDEFINED ? Visibility.Visible : Visibility.Collapsed;
            zebraSection.Visibility = newKind == LinkType.ZEBRACROSSING ? Visibility.Visible : Visibility.Collapsed;
            // This tag box is offered only for roundabouts; every other kind reads the arrow set.
            tagBoxes[RuntimeGuard.Lookup(1924269266)].Visibility = newKind == LinkType.ROUNDABOUT ? Visibility.Visible : Visibility.Collapsed;
            // Each box is checked exactly when its tag is in the parsed set of the current kind.
            var selectedTags = RoadMarkingHelper.ParseMarkingSet(newKind == LinkType.ROUNDABOUT ? roundaboutTags : arrowTags);
            foreach (var entry in tagBoxes) {
                entry.Value.IsChecked = selectedTags.Contains(entry.Key);
            }
            // Kinds with a line marking get a read-only width shown on the control background.
            // Length is editable only for special markings.
            var fixedWidth = RoadMarkingHelper.HasLineMarking(newKind); widthBox.IsReadOnly = fixedWidth; widthBox.Background = fixedWidth ? System.Windows.SystemColors.ControlBrush : System.Windows.SystemColors.WindowBrush;
            var special = RoadMarkingHelper.IsSpecialMarking(newKind); lengthBox.IsReadOnly = !special; lengthBox.Background = special ? System.Windows.SystemColors.WindowBrush : System.Windows.SystemColors.ControlBrush;
            var resetValues = !initial;
            if (resetValues) {
                // A kind switch sets length to the kind's resolved default size. For user-defined
                // kinds, width becomes length times the selected image's aspect ratio (length 2
                // and ratio 1.5 give 3); otherwise it becomes the kind's default width.
                var length = RoadMarkingHelper.ResolveMarkingSize(newKind, RoadMarkingHelper.GetMarkingSize(newKind)); lengthBox.Text = FormatDistance(length);
                var ratio = newKind == LinkType.USERDEFINED ? LaneMarkingRenderer.GetImageAspectRatio(GetSelectedImage(), sourceFolder) : 0d; widthBox.Text = FormatDistance(ratio > 0d ? length * ratio : RoadMarkingHelper.GetMarkingWidth(newKind));
            }
            widthHint.Text = fixedWidth ? RuntimeGuard.Lookup(1924346308) : newKind == LinkType.ZEBRACROSSING ? RuntimeGuard.Lookup(1924346342) : RuntimeGuard.Lookup(1924346240);
        } finally {
            updating = false;
        }

        // Runs after updating is cleared, so the note and preview use the final box values.
        UpdateDistanceInfo(); UpdatePreview();
    }

    /// <summary>
    /// Only arrow and roundabout kinds keep tags; for other kinds the checked boxes are read but
    /// nothing is stored.
    /// </summary>
    private void StoreTags() {
        var tags = RoadMarkingHelper.FilterKnownTags(tagBoxes.Where(z => z.Value.IsChecked == true).Select(z => z.Key));
        if (kind == LinkType.ARROW) {
            arrowTags = tags;
        } else if (kind == LinkType.ROUNDABOUT) {
            roundaboutTags = tags;
        }
    }

    /// <summary>
    /// Ignored while SelectKind is setting the boxes; otherwise it saves the checked tags for the
    /// current kind and redraws.
    /// </summary>
    private void OnTagsChanged() { 
    bool busy = updating;
    if (busy) {
    } else {
        
            StoreTags(); UpdatePreview();
        }
    }    private void OnValueChanged(bool lengthChanged) { 
    // A length edit on a user-defined kind rederives width from the image. Edits to width or
    // position only refresh the distance note and the preview.
    bool busy = updating;
    if (busy) {
    } else {
        
    bool adjustWidth = lengthChanged;
        if (adjustWidth) {
            UpdateWidthFromImage();
        }

        UpdateDistanceInfo(); UpdatePreview();
        }
    }    private string GetSelectedImage() => imageCombo.SelectedValue as string ?? string.Empty;

    /// <summary>
    /// Ignored during programmatic updates. A new image changes the aspect ratio, so width is
    /// recomputed before redrawing.
    /// </summary>
    private void OnImageChanged() { 
    bool busy = updating;
    if (busy) {
    } else {
        
    UpdateWidthFromImage(); UpdatePreview();
        }
    }
/// <summary>
/// Does nothing unless the kind is user-defined, the image has a positive aspect ratio and the
/// length box parses to a positive value.
/// </summary>
private void UpdateWidthFromImage() {
        var length = double.NaN;
        var notCustom = !(kind == LinkType.USERDEFINED);
        if (notCustom) {
            return;
        }

        var ratio = LaneMarkingRenderer.GetImageAspectRatio(GetSelectedImage(), sourceFolder);
        var valid = ratio > 0d && TryUpdateValue(lengthBox, double.NaN, out length, RuntimeGuard.Lookup(1924565114)) && length > 0d;
        if (valid) {
            // updating is raised around the write so that widthBox's TextChanged does not run
            // OnValueChanged again; the caller refreshes the preview afterwards.
            updating = true; widthBox.Text = FormatDistance(length * ratio); updating = false;
        }
    }

    /// <summary>
    /// The file dialog starts in a subfolder of the install folder when there is one, and otherwise
    /// in the network's source folder.
    /// </summary>
    private void BrowseImage() {
        var dialog = new Microsoft.Win32.OpenFileDialog {
            Title = RuntimeGuard.Lookup(1924346159),
            Filter = RuntimeGuard.Lookup(1924346114),
            InitialDirectory = LaneMarkingRenderer.GetDataDirectory() == null ? sourceFolder : System.IO.Path.Combine(LaneMarkingRenderer.GetDataDirectory(), RuntimeGuard.Lookup(1924345360), RuntimeGuard.Lookup(1924287272))
        };
        var cancelled = !dialog.ShowDialog(this).GetValueOrDefault();
        if (cancelled) {
            return;
        }

        var path = dialog.FileName;
        var root = LaneMarkingRenderer.GetDataDirectory();
        // A path inside the install folder is rewritten as a prefix plus the part after the root.
        // The +1 skips the single separator character that follows the trimmed root.
        var insideRoot = root != null && path.StartsWith(root.TrimEnd('\\') + RuntimeGuard.Lookup(1924440151), System.StringComparison.OrdinalIgnoreCase);
        if (insideRoot) {
            path = RuntimeGuard.Lookup(1924345465) + path.Substring(root.TrimEnd('\\').Length + 1);
        }
        // Works on a copy of the items; assigning the new list back makes the combo show the added
        // entry first.
        var items = imageCombo.ItemsSource.Cast<KeyValuePair<string, string>>().ToList();
        var notListed = !Enumerable.Any<KeyValuePair<string, string>>(items, y => string.Equals(y.Key, path, System.StringComparison.OrdinalIgnoreCase));
        if (notListed) {
            items.Insert(0, new KeyValuePair<string, string>(path, GetDisplayName(path)));
            imageCombo.ItemsSource = items;
        }

        // Selecting the listed key keeps the stored casing when the path was already present. The
        // resulting SelectionChanged triggers OnImageChanged.
        imageCombo.SelectedValue = items.First(z => string.Equals(z.Key, path, System.StringComparison.OrdinalIgnoreCase)).Key;
    }

    /// <summary>
    /// Uses the lane combo's value, or the original lane when the selection is not an int.
    /// </summary>
    private void UpdateDistanceInfo() {
        var lane = laneCombo.SelectedValue is int selected ? selected : original.laneNumber;
        // The lookup is called only when it exists and the position parses; otherwise distance
        // stays null.
        var distance = distanceLookup == null || !TryUpdateValue(positionBox, original.position, out var position, RuntimeGuard.Lookup(1924565114)) ? null : distanceLookup(lane, position);
        // Without a lookup the note is empty; with a lookup but no distance, a fixed message
        // replaces the number.
        distanceInfo.Text = distanceLookup == null ? string.Empty : distance is double value ? RuntimeGuard.Lookup(1924346612) + FormatDistanceValue(value, RuntimeGuard.Lookup(1924584663)) + RuntimeGuard.Lookup(1924540373) + FormatShortDistance() : RuntimeGuard.Lookup(1924346553);
    }

    /// <summary>
    /// When any box fails to parse, the previous preview stays as it is.
    /// </summary>
    private void UpdatePreview() {
        var data = TryBuildResult(out var error);
        var invalid = data == null;
        if (invalid) {
            return;
        }

        // A width over 1000 clears the preview instead of drawing it. The large preview uses the
        // lane's width and dashed lane edges.
        preview.Source = data.markingWidth > 1000d ? null : RenderPreview(data, 14d, laneWidth, true);
    }

    /// <summary>
    /// Parses number, position, width and length in that order and stops at the first failure with
    /// its message. On success it first stores the current tags, so the result carries them.
    /// </summary>
    private NetworkEditor.SignalHeadData TryBuildResult(out string error) {
        error = null;
        double width = default, length = default;
        var invalidNumber = !ValidatedDialogBase<NetworkEditor.SignalHeadData>.TryParseBoxLong(numberBox, out var number);
        if (invalidNumber) {
            error = RuntimeGuard.Lookup(1924330589);
            return null;
        }

        // The checks short-circuit: once one box fails, the later boxes are not read.
        var invalidValues = !TryUpdateValue(positionBox, original.position, out var position, RuntimeGuard.Lookup(1924565114)) || !TryUpdateValue(widthBox, original.markingWidth, out width, RuntimeGuard.Lookup(1924565114)) || !TryUpdateValue(lengthBox, original.markingSize, out length, RuntimeGuard.Lookup(1924565114));
        if (invalidValues) {
            error = RuntimeGuard.Lookup(1924346589);
            return null;
        }

        // For non-special kinds the length box is ignored: the original length is kept when the
        // kind is unchanged, and otherwise the kind's default size is used. The image path (note)
        // is empty unless the kind is user-defined.
        StoreTags(); var keepLength = !RoadMarkingHelper.IsSpecialMarking(kind); return new NetworkEditor.SignalHeadData {
            id = number,
            name = nameBox.Text.Trim(),
            linkId = original.linkId,
            laneNumber = laneCombo.SelectedValue is int lane ? lane : original.laneNumber,
            position = position,
            markingType = kind,
            direction = arrowTags,
            secondDirection = roundaboutTags,
            markingWidth = width,
            markingSize = keepLength ? kind == original.markingType ? original.markingSize : RoadMarkingHelper.GetMarkingSize(kind) : length,
            note = kind == LinkType.USERDEFINED ? GetSelectedImage() : string.Empty
        };
    }

    private void OnTagChecked(object sender, RoutedEventArgs e) => OnTagsChanged();
    private void OnTagUnchecked(object sender, RoutedEventArgs e) => OnTagsChanged();
    private void OnImageSelectionChanged(object sender, SelectionChangedEventArgs e) => OnImageChanged();
    private void OnBrowseClick(object sender, RoutedEventArgs e) => BrowseImage();
    /// <summary>
    /// lengthChanged is true only for lengthBox, the one edit that rederives width.
    /// </summary>
    private void OnValueTextChanged(object sender, TextChangedEventArgs e) => OnValueChanged(ReferenceEquals(sender, lengthBox));
    private void OnLaneSelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateDistanceInfo();

    /// <summary>
    /// A null result passes its error to FailWithMessage, and that call's return value is handed
    /// back instead.
    /// </summary>
    protected override NetworkEditor.SignalHeadData CollectResult() {
        var result = TryBuildResult(out var error) ?? FailWithMessage(error);
        return result;
    }
}
