/*
 * Describes how one level-of-service measure is shown: its kind, scale maximum, unit, texts, level
 * names, band labels, thresholds, displayed values or categories. Create is the only place that
 * fills a definition; every setter is private, so callers get a ready-made description for each
 * LosMetric that they cannot change. Continuous and ratio measures get generated labels,
 * thresholds and values. The categorical measure gets categories, with one threshold per category.
 */
using System;
using System.Linq;
using Views;

internal sealed partial class MeasureDefinition
{
    private string _name;
    private EditorMode _kind;
    private string[] _levels;
    private string[] _thresholds;
    private int _maxValue;
    private string _unit;
    private string _description;
    private string _footnote;
    private bool _isReversed;
    private string[] _categories;
    /// <summary>
    /// Labels and Values start as empty arrays, so a definition that never sets them, such as
    /// LevelOfService, returns an empty array rather than null.
    /// </summary>
    private string[] _labels = new string[0];
    private string[] _values = new string[0];

    public MeasureDefinition()
    {
    }

    /// <summary>
    /// Five looked-up names, fixed when the type is first used.
    /// </summary>
    private static readonly string[] DefaultNames = new string[]
    {
        RuntimeGuard.Lookup(1924628838),
        RuntimeGuard.Lookup(1924628842),
        RuntimeGuard.Lookup(1924628825),
        RuntimeGuard.Lookup(1924628813),
        RuntimeGuard.Lookup(1924629168)
    };

    public string Name
    {
        get { return _name; }
        private set { _name = value; }
    }

    public EditorMode Kind()
    {
        return _kind;
    }
    private void Kind(EditorMode value)
    {
        _kind = value;
    }

    public string[] Levels()
    {
        return _levels;
    }
    private void Levels(string[] value)
    {
        _levels = value;
    }

    public string[] Labels()
    {
        return _labels;
    }
    private void Labels(string[] value)
    {
        _labels = value;
    }

    public string[] Values()
    {
        return _values;
    }
    private void Values(string[] value)
    {
        _values = value;
    }

    public string[] Thresholds()
    {
        return _thresholds;
    }
    private void Thresholds(string[] value)
    {
        _thresholds = value;
    }

    public int MaxValue()
    {
        return _maxValue;
    }
    private void MaxValue(int value)
    {
        _maxValue = value;
    }

    public string Unit()
    {
        return _unit;
    }
    private void Unit(string value)
    {
        _unit = value;
    }

    public string Description()
    {
        return _description;
    }
    private void Description(string value)
    {
        _description = value;
    }

    public string Footnote()
    {
        return _footnote;
    }
    private void Footnote(string value)
    {
        _footnote = value;
    }

    public bool IsReversed()
    {
        return _isReversed;
    }
    private void IsReversed(bool value)
    {
        _isReversed = value;
    }

    public string[] Categories()
    {
        return _categories;
    }
    private void Categories(string[] value)
    {
        _categories = value;
    }

    /// <summary>
    /// Numbers labels from 1: a count of 5 passes indices 1 to 5.
    /// </summary>
    private static string[] BuildLabels(string prefix, int count)
    {
        return Enumerable.Range(1, count).Select(index => PrefixedLabel(prefix, index)).ToArray();
    }

    /// <summary>
    /// Passes indices from 0: a count of 5 calls format with 0 to 4, unlike the prefix overload.
    /// </summary>
    private static string[] BuildLabels(Func<int, string> format, int count)
    {
        return Enumerable.Range(0, count).Select(format).ToArray();
    }

    public static MeasureDefinition Create(LosMetric metric)
    {
        MeasureDefinition definition;
        // Each continuous or ratio case builds one more threshold than it has labels and values: 6
        // and 5 for speed and density, 5 and 4 for the two ratios.
        switch (metric)
        {
            case LosMetric.Speed:
                definition = new MeasureDefinition();
                definition.Name = RuntimeGuard.Lookup(1924535357);
                definition.Kind(EditorMode.Absolute);
                // Scale maximum; the ratio and categorical cases never set it and keep 0.
                definition.MaxValue(150);
                definition.Footnote(RuntimeGuard.Lookup(1924629156));
                definition.IsReversed(true);
                definition.Levels(new string[] { RuntimeGuard.Lookup(1924629140), RuntimeGuard.Lookup(1924629134) });
                definition.Labels(BuildLabels(RuntimeGuard.Lookup(1924629206), 5));
                definition.Thresholds(BuildLabels(RuntimeGuard.Lookup(1924629197), 6));
                definition.Values(BuildLabels(SpeedLabel, 5));
                definition.Unit(RuntimeGuard.Lookup(1924629051));
                definition.Description(RuntimeGuard.Lookup(1924628993));
                return definition;
            case LosMetric.Density:
                definition = new MeasureDefinition();
                definition.Name = RuntimeGuard.Lookup(1924629065);
                definition.Kind(EditorMode.Absolute);
                definition.MaxValue(1000);
                definition.Footnote(RuntimeGuard.Lookup(1924629156));
                definition.IsReversed(true);
                definition.Levels(new string[] { RuntimeGuard.Lookup(1924629439), RuntimeGuard.Lookup(1924629134) });
                definition.Labels(BuildLabels(RuntimeGuard.Lookup(1924629492), 5));
                definition.Thresholds(BuildLabels(RuntimeGuard.Lookup(1924629485), 6));
                definition.Values(BuildLabels(DensityLabel, 5));
                definition.Unit(RuntimeGuard.Lookup(1924629445));
                definition.Description(RuntimeGuard.Lookup(1924629293));
                return definition;
            // No unit, description or reversal is set here, so Unit and Description return null
            // and IsReversed stays false.
            case LosMetric.ThroughputDemand:
                definition = new MeasureDefinition();
                definition.Name = RuntimeGuard.Lookup(1924629335);
                definition.Kind(EditorMode.Relative);
                definition.Footnote(RuntimeGuard.Lookup(1924610369));
                definition.Levels(new string[] { RuntimeGuard.Lookup(1924629321), RuntimeGuard.Lookup(1924629673) });
                definition.Labels(BuildLabels(RuntimeGuard.Lookup(1924629755), 4));
                definition.Thresholds(BuildLabels(RuntimeGuard.Lookup(1924629702), 5));
                definition.Values(BuildLabels(ThroughputLabel, 4));
                return definition;
            // Marked reversed like speed and density, but with a single level name and no unit.
            case LosMetric.DemandCapacity:
                definition = new MeasureDefinition();
                definition.Name = RuntimeGuard.Lookup(1924629537);
                definition.Kind(EditorMode.Relative);
                definition.Footnote(RuntimeGuard.Lookup(1924629529));
                definition.IsReversed(true);
                definition.Levels(new string[] { RuntimeGuard.Lookup(1924629504) });
                definition.Labels(BuildLabels(RuntimeGuard.Lookup(1924629606), 4));
                definition.Thresholds(BuildLabels(RuntimeGuard.Lookup(1924629571), 5));
                definition.Values(BuildLabels(DemandCapacityLabel, 4));
                return definition;
            case LosMetric.LevelOfService:
                // Six categories; each threshold is made from its category by ServiceLabel, in the
                // same order.
                string[] categories = new string[]
                {
                    RuntimeGuard.Lookup(1924629920),
                    RuntimeGuard.Lookup(1924629928),
                    RuntimeGuard.Lookup(1924629904),
                    RuntimeGuard.Lookup(1924629912),
                    RuntimeGuard.Lookup(1924629888),
                    RuntimeGuard.Lookup(1924583088)
                };
                definition = new MeasureDefinition();
                definition.Name = RuntimeGuard.Lookup(1924629896);
                definition.Kind(EditorMode.Categorical);
                definition.Categories(categories);
                definition.Levels(new string[] { RuntimeGuard.Lookup(1924629896) });
                definition.Thresholds(categories.Select(ServiceLabel).ToArray());
                return definition;
            default:
                // Any other LosMetric value throws ArgumentOutOfRangeException with a looked-up
                // parameter name.
                throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924629985));
        }
    }
}
