// Stand-in for MapControl.UiTools.MapLayersMenuButton and MapLayerItem: a button whose menu lists
// MapLayers by their text; choosing one makes its layer the base layer of Map. Overlays handed to
// ToggleMapOverlay are listed below them, each shown or hidden by its entry.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MapControl.UiTools
{
    public class MapLayerItem
    {
        public string Text { get; set; }

        public UIElement Layer { get; set; }
    }

    public class MapLayersMenuButton : Button
    {
        public static readonly DependencyProperty MapProperty = DependencyProperty.Register("Map", typeof(MapBase), typeof(MapLayersMenuButton));

        public MapBase Map
        {
            get => (MapBase)GetValue(MapProperty);
            set => SetValue(MapProperty, value);
        }

        public Collection<MapLayerItem> MapLayers { get; } = new Collection<MapLayerItem>();

        /// <summary>Raised after a chosen entry has become the map's base layer.</summary>
        public event System.EventHandler MapLayerChanged;

        private readonly List<UIElement> overlays = new List<UIElement>();

        /// <summary>Offers the overlay in the menu, where its entry shows or hides it.</summary>
        public void ToggleMapOverlay(UIElement overlay)
        {
            if (!overlays.Contains(overlay))
                overlays.Add(overlay);
        }

        protected override void OnClick()
        {
            base.OnClick();
            var menu = new ContextMenu { PlacementTarget = this, Placement = PlacementMode.Bottom };
            foreach (MapLayerItem item in MapLayers.ToList())
            {
                var entry = new MenuItem { Header = item.Text, IsCheckable = true, IsChecked = Map != null && Map.MapLayer == item.Layer };
                entry.Click += (s, e) =>
                {
                    if (Map != null)
                    {
                        Map.MapLayer = item.Layer;
                        MapLayerChanged?.Invoke(this, System.EventArgs.Empty);
                    }
                };
                menu.Items.Add(entry);
            }
            if (overlays.Count > 0)
                menu.Items.Add(new Separator());
            foreach (UIElement overlay in overlays)
            {
                var entry = new MenuItem
                {
                    Header = (overlay as FrameworkElement)?.Name is string name && name.Length > 0 ? name : overlay.GetType().Name,
                    IsCheckable = true,
                    IsChecked = overlay.Visibility == Visibility.Visible
                };
                entry.Click += (s, e) => overlay.Visibility = overlay.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                menu.Items.Add(entry);
            }
            menu.IsOpen = true;
        }
    }
}
