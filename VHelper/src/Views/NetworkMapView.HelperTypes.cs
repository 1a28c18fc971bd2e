/*
 * Holds the private data types that NetworkMapView uses to carry drawing offsets, per-layer
 * controls, per-kind styling and delegate hooks, and connection values, plus one tile loader
 * adapter. Apart from that loader, every type here is a plain field holder with no behaviour, so
 * any rules about which fields must be set live in the code that fills them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using MapControl;
using VHelper;

namespace Views
{
	public sealed partial class NetworkMapView : UserControl, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// Pairs an X/Y offset with two delegates that each produce an ActionResult, one named as
		/// the shape producer and one as the fallback.
		/// </summary>
		private sealed class ConnectorBundle
		{
			public double OffsetX;
			public double OffsetY;
			public Func<ActionResult> ShapeFactory;
			public Func<ActionResult> FallbackFactory;
		}

		private sealed class TileImageLoaderImpl : ITileImageLoader
		{
			private readonly TileImageLoader innerLoader = new TileImageLoader();

			/// <summary>
			/// Wraps the incoming tile source before handing the tiles to MapControl's own loader.
			/// The cacheName argument is not forwarded; the inner loader always receives null for
			/// it.
			/// </summary>
			public Task LoadTilesAsync(IEnumerable<Tile> tiles, TileSource tileSource, string cacheName, IProgress<double> progress)
			{
				// A null tile source stays null instead of being wrapped.
				TileSource cachedSource = tileSource == null ? null : new CachedTileSource(tileSource);
				return innerLoader.LoadTilesAsync(tiles, cachedSource, null, progress);
			}
		}

		private sealed class LayerEntry
		{
			public string Filter;
			public FrameworkElement Overlay;
			public FrameworkElement Panel;
			public ToggleButton Toggle;
			public Image Icon;
			public ToggleButton SecondToggle;
			public List<RadioButton> RadioButtons;
			public RadioButton FirstRadio;
			public RadioButton SecondRadio;
			/// <summary>
			/// Only this field starts initialised, so items can be added without a null check;
			/// every other field is null until set.
			/// </summary>
			public List<ItemInfo> Items = new List<ItemInfo>();
		}

		private sealed class KindDescriptor
		{
			public string Text;
			public bool Bold;
			public bool Italic;
			public Brush Brush;
			public Func<IEnumerable<ConnectionInfo>> Items;
			public Func<long, ActionResult> Lookup;
			public Func<long, long, int, double, ActionResult> Compute;
			public Func<VISSIMLinkConnector, int, double, double, ConnectorBundle> Resolve;
			public Func<long, Func<Tuple<ActionResult, long>>> Source;
		}

		/// <summary>
		/// A value type, so each assignment or list read yields a separate copy of all five fields.
		/// </summary>
		private struct ConnectionInfo
		{
			public long Id;
			public long Start;
			public int Lane;
			public double Offset;
			public double Length;
		}
	}
}
