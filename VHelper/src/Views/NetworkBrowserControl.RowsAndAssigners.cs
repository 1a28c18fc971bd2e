/*
 * Holds the helpers of a grid-based network browser control. Most are small capture classes: each
 * stores a value or key and exposes one method a delegate can point at. Assigners write the
 * captured value into a data record and return true, filter scopes pass captured keys to a
 * NetworkEditor method and return its ValidationResult, and predicates test single items. Row and
 * option models back grid columns and combo boxes, and two converters serve visibility and
 * enum-to-bool bindings. The diagram element that measures, scales and hit-tests a single
 * DrawingVisual stands in LaneDiagramView.cs.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using VHelper;
using Xceed.Wpf.Toolkit;

namespace Views
{
  public sealed partial class NetworkBrowserControl : UserControl, IComponentConnector, IStyleConnector
  {

    /// <summary>
    /// Writes one captured distance into every LanePosition it is invoked on, so a single edited
    /// value can be applied across many selected positions.
    /// </summary>
    private sealed class PositionDistanceSetter
    {
      internal void ApplyPositionDistance(LanePosition a)
      {
        a.PositionDistance = this.PositionDistance;
      }

      public double PositionDistance;
    }

    /// <summary>
    /// Pairs getter and setter methods for a flag and a color, both keyed by SettingKey. GetColor
    /// calls ColorProvider on every read, so ColorProvider must be set before the color is first
    /// read, and the value passed along with the key is always the current one.
    /// </summary>
    private sealed class ColorBindingWithGetterContext
    {
      internal bool GetFlag()
      {
        return NetworkPalette.IsCustomLabelColorType(this.SettingKey);
      }

      internal void SetFlag(bool a)
      {
        NetworkPalette.SetCustomLabelColorType(this.SettingKey, a);
      }

      internal Color GetColor()
      {
        return NetworkPalette.GetObjectLabelColor(this.SettingKey, this.ColorProvider.Invoke());
      }

      internal void SetColor(Color a)
      {
        NetworkPalette.SetObjectLabelColorOverride(this.SettingKey, a);
      }

      public string SettingKey;

      public Func<Color> ColorProvider;
    }

    /// <summary>
    /// Forwards a finished cell edit to Owner.ApplyBulkEdit, passing the current editor's
    /// doubleStep and the captured ColumnKey, so that one handler instance can serve one column.
    /// </summary>
    private sealed class CellEditEndHandler
    {
      internal void HandleCellEditEnding(DataGridCellEditEndingEventArgs a)
      {
        this.Owner.ApplyBulkEdit(a, this.Owner.GetCurrentEditor().Handler.doubleStep, true, this.ColumnKey);
      }

      public NetworkBrowserControl Owner;

      public string ColumnKey;
    }

    /// <summary>
    /// Both query methods run Source against the panel's network at call time. ListItems materializes
    /// the result into a List, so the grid receives a fixed snapshot instead of a lazy query.
    /// </summary>
    private sealed class CellValueSource<T0> where T0 : class, INumberedItem
    {
      internal int CountItems(NetworkBrowserControl a)
      {
        return this.Source.GetTypedItems(a.network).Count<T0>();
      }

      internal IEnumerable ListItems(NetworkBrowserControl a)
      {
        return System.Linq.Enumerable.ToList<T0>(this.Source.GetTypedItems(a.network));
      }

      /// <summary>
      /// Returns null instead of throwing for null or for any object that is not T0. A selection of
      /// mixed items therefore yields null for each foreign item.
      /// </summary>
      internal TimedSample2 ConvertItem(VISSIMNetwork a, object b)
      {
        T0 flag = b as T0;
        bool flag2 = flag != null;
        TimedSample2 sample;
        if (flag2)
        {
          sample = this.ItemFactory.Invoke(a, flag);
        }
        else
        {
          sample = null;
        }
        return sample;
      }

      public NetworkElementProvider<T0> Source;

      public Func<VISSIMNetwork, T0, TimedSample2> ItemFactory;
    }



    /// <summary>
    /// Compares by reference through object ==. Two separately boxed value types never match, even
    /// when their values are equal.
    /// </summary>
    private sealed class ReferenceMatcher
    {
      internal bool MatchesReference(object a)
      {
        return a == this.Reference;
      }

      public object Reference;
    }

    /// <summary>
    /// Sets owner.selectingFromCode to true on construction and writes back the supplied previous value on
    /// Dispose. The caller must pass the flag's current value as b, or a nested scope will restore
    /// the wrong state when it is disposed.
    /// </summary>
    private struct BusyScope : IDisposable
    {
      internal BusyScope(NetworkBrowserControl a, bool b)
      {
        this.owner = a;
        this.previousFlag = b;
        this.owner.selectingFromCode = true;
      }

      public void Dispose()
      {
        this.owner.selectingFromCode = this.previousFlag;
      }

      private readonly NetworkBrowserControl owner;

      private readonly bool previousFlag;
    }

    /// <summary>
    /// Builds one two-way text column per user-defined attribute. CollectionLookupConverter
    /// receives the attribute ID as its parameter, so every column shares one binding path and
    /// differs only by ID. Width is fixed at 90 and sorting is disabled.
    /// </summary>
    private sealed class UserAttributeColumnFactory
    {
      internal DataGridColumn CreateColumn()
      {
        return new DataGridTextColumn
        {
          Header = new TextBlock
          {
            Text = this.Attribute.ShortName,
            ToolTip = this.Attribute.LongName + "\n" + this.Attribute.ID + LocalizedStrings.GetString(1924536465)
          },
          Binding = new Binding(LocalizedStrings.GetString(1924285326))
          {
            Mode = BindingMode.TwoWay,
            Converter = CollectionLookupConverter.instance,
            ConverterParameter = this.Attribute.ID
          },
          Width = 90.0,
          CanUserSort = false
        };
      }

      public VISSIMUserDefinedAttribute Attribute;

      public NetworkBrowserControl Owner;
    }

    private sealed class StringValueAssigner
    {
      /// <summary>
      /// Always returns true after copying the captured string into the link record.
      /// </summary>
      internal bool AssignString(LaneRecord a, NetworkEditor.LinkData b)
      {
        b.name = this.Value;
        return true;
      }

      public string Value;
    }

    /// <summary>
    /// Creates a fresh SignalEditScope for each edit, so each edit's event args are captured
    /// separately before the scope's ApplySignalEdit is handed to Panel.ApplyToSelectedRows as the callback.
    /// </summary>
    private sealed class CellEditCommitHandler
    {
      internal void CommitCellEdit(DataGridCellEditEndingEventArgs a)
      {
        SignalEditScope scope = new SignalEditScope();
        scope.owner = this;
        scope.editArgs = a;
        this.Panel.ApplyToSelectedRows(scope.editArgs, new Action<List<long>, string>(scope.ApplySignalEdit));
      }

      public NetworkBrowserControl Panel;

      public bool IsEditing;
    }

    /// <summary>
    /// The filter and order delegates are created once on first use and then cached in
    /// DelegateCache. Because Select is lazy, a new row object is created each time the returned
    /// sequence is enumerated.
    /// </summary>
    private sealed class TurningCountRowProjector
    {
      internal IEnumerable<ImportedTurningCountBrowserRow> ProjectTurningRows(Intersection a)
      {
        TurningCountScope scope = new TurningCountScope();
        scope.projector = this;
        scope.node = a;
        return scope.node.GetDetectors().Values
          .Where(DelegateCache.OdFilter ?? (DelegateCache.OdFilter = new Func<Segment2, bool>(DelegateCache.Instance.IsSegmentPresent)))
          .OrderBy(DelegateCache.OdOrder ?? (DelegateCache.OdOrder = new Func<Segment2, int>(DelegateCache.Instance.GetStartTime)))
          .Select(new Func<Segment2, ImportedTurningCountBrowserRow>(scope.CreateTurningCountRow));
      }

      public IList<string> SelectedNames;
    }

    private sealed class DistinctValueFilter
    {
      /// <summary>
      /// Uses ordinal string inequality, so IDs that differ only in case are treated as different
      /// and kept.
      /// </summary>
      internal bool IsNotExcluded(TextOption a)
      {
        return a.ID != this.ExcludedId;
      }

      public string ExcludedId;
    }



    private sealed class DisplayTypeEditState
    {
      internal ValidationResult ResolveIdList(NetworkEditor a)
      {
        return a.SetLinkDisplayType(this.Ids, this.TypeId);
      }

      public List<long> Ids;

      public int TypeId;
    }

    private sealed class NetworkMatchFilter
    {
      /// <summary>
      /// Short-circuits in order: the link-sequence lookup first, then a null check on the panel's
      /// network, and only then the question put to network.
      /// </summary>
      internal bool Matches(RouteChoice a)
      {
        return a.TryFindLinkSequence(this.Key) && this.Panel.network != null && this.Panel.network.IsRouteWrittenToInp(a);
      }

      public string Key;

      public NetworkBrowserControl Panel;
    }

    /// <summary>
    /// Works one way only. ConvertBack returns Binding.DoNothing, so changes to the target never
    /// reach the source.
    /// </summary>
    private sealed class NullToVisibilityConverter : IValueConverter
    {
      public object Convert(object a, Type b, object d, CultureInfo e)
      {
        return (a == null) ? Visibility.Collapsed : Visibility.Visible;
      }

      public object ConvertBack(object a, Type b, object d, CultureInfo e)
      {
        return Binding.DoNothing;
      }

      internal static readonly NetworkBrowserControl.NullToVisibilityConverter Instance = new NullToVisibilityConverter();
    }

    private sealed class DeferredActionInvoker
    {
      /// <summary>
      /// Does nothing when selectorChanged has no subscribers. Otherwise the captured Builder is wrapped in
      /// SelectorEventArgs with the panel as sender.
      /// </summary>
      internal void InvokeDeferred()
      {
        this.Panel.selectorChanged?.Invoke(this.Panel, new SelectorEventArgs(this.Builder));
      }

      public NetworkBrowserControl Panel;

      public Func<NetworkEditor, ValidationResult> Builder;
    }


    private sealed class CaseInsensitiveContainsFilter
    {
      /// <summary>
      /// Tests whether the captured Text contains the argument, not the reverse. An empty argument
      /// always matches, because IndexOf returns 0 for it.
      /// </summary>
      internal bool ContainsIgnoreCase(string a)
      {
        return this.Text.IndexOf(a, StringComparison.OrdinalIgnoreCase) >= 0;
      }

      public string Text;
    }

    public sealed class LaneBrowserRow
    {
      public LaneBrowserRow()
      {
      }

      public LinkModel Road { get; set; }

      /// <summary>
      /// Road must be set before this is read.
      /// </summary>
      public long RoadID
      {
        get
        {
          return this.Road.ID;
        }
      }

      public int Number { get; set; }

      public float Width { get; set; }

      public string Blocked { get; set; }

      public int? BehaviorType { get; set; }

      public int? DisplayType { get; set; }

      public bool NoLeftAll { get; set; }

      public string NoLeftClasses { get; set; }

      public bool NoRightAll { get; set; }

      public string NoRightClasses { get; set; }

      /// <summary>
      /// Lanes are numbered from 1 up to Road.NumofLanes. On a three-lane road, lane 3 cannot ban
      /// left and lane 1 cannot ban right, so a single-lane road allows neither.
      /// </summary>
      public bool CanBanLeft
      {
        get
        {
          return this.Number < this.Road.NumofLanes;
        }
      }

      public bool CanBanRight
      {
        get
        {
          return this.Number > 1;
        }
      }

      /// <summary>
      /// A ban for selected classes is offered only when the ban for all classes is off, so the two
      /// settings never apply together.
      /// </summary>
      public bool CanBanLeftClasses
      {
        get
        {
          return this.CanBanLeft && !this.NoLeftAll;
        }
      }

      public bool CanBanRightClasses
      {
        get
        {
          return this.CanBanRight && !this.NoRightAll;
        }
      }

      public string Joins { get; set; }
    }

    public sealed class TextOption
    {
      /// <summary>
      /// A blank name falls back to the bare ID. For example, ("12", "Main") gives "12: Main",
      /// while ("12", " ") gives "12".
      /// </summary>
      public TextOption(string id, string name)
      {
        this.ID = id;
        this.Display = ((!string.IsNullOrWhiteSpace(name)) ? (this.ID + ": " + name) : this.ID);
      }

      public string ID { get; }

      public string Display { get; private set; }

      /// <summary>
      /// Replaces the composed text through the private setter, so any display string can be paired
      /// with an ID.
      /// </summary>
      public static TextOption Named(string id, string display)
      {
        return new TextOption(id, null)
        {
          Display = display
        };
      }
    }

    public sealed class TypeOption
    {
      private TypeOption(int id)
      {
        this.ID = id;
      }

      public TypeOption(int id, string name)
      {
        this.ID = id;
        // The number is formatted with the current culture, so its digit form can vary with the
        // user's locale.
        this.Display = ((!string.IsNullOrWhiteSpace(name)) ? (this.ID.ToString(CultureInfo.CurrentCulture) + ": " + name) : this.ID.ToString(CultureInfo.CurrentCulture));
      }

      /// <summary>
      /// Uses the private constructor, which leaves Display unset until the initializer assigns it.
      /// </summary>
      public static TypeOption Shown(int id, string display)
      {
        return new TypeOption(id)
        {
          Display = display
        };
      }

      public int ID { get; }

      public string Display { get; private set; }
    }
  }

  [ValueConversion(typeof(Enum), typeof(bool))]
  public sealed class EnumToBoolConverter : IValueConverter
  {
    /// <summary>
    /// Compares string forms ordinally, so the parameter must spell the enum member exactly,
    /// including its case.
    /// </summary>
    public object Convert(object a, Type b, object d, CultureInfo e)
    {
      return a != null && d != null && string.Equals(a.ToString(), d.ToString(), StringComparison.Ordinal);
    }

    public object ConvertBack(object a, Type b, object d, CultureInfo e)
    {
      // Only a true value with a parameter writes back. An unchecked radio button returns
      // DoNothing, so it never overwrites the source.
      bool flag = !(a is bool) || !(bool)a || d == null;
      object result;
      if (flag)
      {
        result = Binding.DoNothing;
      }
      else
      {
        // Nullable enum targets are unwrapped first. Enum.Parse throws if the parameter names no
        // member of the enum.
        Type type = Nullable.GetUnderlyingType(b) ?? b;
        result = (type.IsEnum ? Enum.Parse(type, d.ToString()) : Binding.DoNothing);
      }
      return result;
    }
  }
}
