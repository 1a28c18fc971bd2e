/*
 * The network layer of the corridor editor's map (NetworkMapView.OverlayLayer). The map panel places
 * it over the network's bounding box (MapPanel.SetBoundingBox); on each arrange it gives its content
 * visual a translate-and-scale transform so that the content bounds (the network's Bounds, read as
 * VisualHost.ResolveBounds reads them) fill the element, the way VisualHost does for the main
 * window's map. Its points are either element points (mouse positions taken with
 * e.GetPosition(OverlayLayer)) or network points: TryTransformToLocal and
 * TryScreenToWorld go from the element to the network, TryTransformToAncestor and TryWorldToScreen
 * back. A highlight layer (the selected links or the outline of the picked visual), a marker layer
 * (behaviour changes) and a label layer (the route editor's state) are children of the content visual
 * and are rebuilt when the zoom changes. Mouse moves show the tooltip of the item under the cursor
 * through HoverTarget unless a mode suspends it; left clicks pick a visual through the base HitTest
 * unless a mode or an edit suppresses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Views
{
    internal sealed class OverlayHost : VisualOverlayBase
    {
        /// <summary>The tooltip owner handed to ToolTipManager for the item under the cursor.</summary>
        public HoverTarget HoverTarget;

        private DrawingVisual contentVisual;
        private FitMetrics contentBounds;
        private DrawingVisual highlightVisual;
        private List<object> highlightedItems;
        private double highlightZoom;
        private DrawingVisual outlineSource;
        private double outlineZoom;
        private long selectionId;
        private DrawingVisual markerVisual;
        private Func<double, DrawingVisual> markerFactory;
        private double markerZoom;
        private DrawingVisual labelVisual;
        private Func<double, DrawingVisual> labelFactory;
        private double labelZoom;
        private bool mouseSuppressed;
        private bool editing;
        private bool suspended;

        public OverlayHost()
        {
            MouseLeftButtonDown += OnLeftButtonDown;
        }

        public DrawingVisual GetContentVisual()
        {
            return contentVisual;
        }

        public void SetContentVisual(DrawingVisual value)
        {
            if (contentVisual == value)
            {
                return;
            }
            hitTester.ClearVisuals();
            ClearLinks();
            RemoveVisualChild(contentVisual);
            contentVisual = value;
            markerVisual = null;
            labelVisual = null;
            if (contentVisual != null)
            {
                AddVisualChild(contentVisual);
            }
            InvalidateArrange();
            RefreshMarkers();
            RebuildLabel();
        }

        /// <summary>The network bounds (VISSIMNetwork.Bounds) that are fitted to the element; without finite bounds the content's own are fitted.</summary>
        public void SetContentBounds(FitMetrics bounds)
        {
            contentBounds = bounds;
            InvalidateArrange();
        }

        protected override int VisualChildrenCount => contentVisual != null ? 1 : 0;

        protected override Visual GetVisualChild(int index)
        {
            if (contentVisual == null || index != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            return contentVisual;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (contentVisual != null)
            {
                Rect bounds = VisualHost.ResolveBounds(contentBounds, contentVisual.ContentBounds, contentVisual.DescendantBounds);
                if (!bounds.IsEmpty && bounds.Width > 0.0 && bounds.Height > 0.0)
                {
                    Matrix matrix = default(Matrix);
                    matrix.Translate(-bounds.Left, -bounds.Top);
                    double zoom = Math.Min(finalSize.Width / bounds.Width, finalSize.Height / bounds.Height);
                    matrix.Scale(zoom, zoom);
                    contentVisual.Transform = new MatrixTransform(matrix);
                    if (highlightedItems != null && Math.Abs(zoom - highlightZoom) > 1e-6)
                    {
                        ShowHighlight(highlightedItems, zoom);
                    }
                    if (outlineSource != null && Math.Abs(zoom - outlineZoom) > 1e-6)
                    {
                        ShowOutline(outlineSource, zoom);
                    }
                    if (markerFactory != null && Math.Abs(zoom - markerZoom) > 1e-6)
                    {
                        RefreshMarkers();
                    }
                    if (labelFactory != null && Math.Abs(zoom - labelZoom) > 1e-6)
                    {
                        RebuildLabel();
                    }
                }
            }
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>The scale of the content (element units per network unit), 1 before the first arrange.</summary>
        internal double GetContentScale()
        {
            return contentVisual?.Transform?.Value.M11 ?? 1.0;
        }

        internal bool TryTransformToLocal(Point point, out Point local)
        {
            local = default(Point);
            if (contentVisual == null || !contentVisual.IsDescendantOf(this))
            {
                return false;
            }
            GeneralTransform inverse = contentVisual.TransformToAncestor(this).Inverse;
            return inverse != null && inverse.TryTransform(point, out local) && IsFinite(local);
        }

        internal bool TryTransformToAncestor(Point local, out Point point)
        {
            point = default(Point);
            if (contentVisual == null || !contentVisual.IsDescendantOf(this))
            {
                return false;
            }
            return contentVisual.TransformToAncestor(this).TryTransform(local, out point) && IsFinite(point);
        }

        internal bool TryScreenToWorld(Point point, out Point world)
        {
            return TryTransformToLocal(point, out world);
        }

        internal bool TryWorldToScreen(Point world, out Point point)
        {
            return TryTransformToAncestor(world, out point);
        }

        private static bool IsFinite(Point point)
        {
            return !double.IsNaN(point.X) && !double.IsNaN(point.Y) && !double.IsInfinity(point.X) && !double.IsInfinity(point.Y);
        }

        /// <summary>The tags of the visuals within radius (element units) of the point, each once.</summary>
        internal List<object> CollectItemsAt(Point center, double radius)
        {
            List<object> items = new List<object>();
            if (contentVisual == null)
            {
                return items;
            }
            VisualTreeHelper.HitTest(this, LayerFilter, hit =>
            {
                object tag = hit.VisualHit.ReadLocalValue(FrameworkElement.TagProperty);
                if (tag != DependencyProperty.UnsetValue && !items.Contains(tag))
                {
                    items.Add(tag);
                }
                return HitTestResultBehavior.Continue;
            }, new GeometryHitTestParameters(new EllipseGeometry(center, radius, radius)));
            return items;
        }

        /// <summary>Steps through the visuals under the last click (Shift steps backwards).</summary>
        internal bool SelectFromHitTest(bool backwards)
        {
            return TryHitCachedVisual(!backwards);
        }

        public DrawingVisual GetOverlayVisual()
        {
            return GetRootVisual();
        }

        public void SetOverlayVisual(DrawingVisual visual)
        {
            SetRootVisual(visual);
        }

        public List<DrawingVisual> GetSelectedVisuals()
        {
            return GetVisuals();
        }

        internal void SetMouseSuppressed(bool value)
        {
            mouseSuppressed = value;
        }

        internal void SetEditing(bool value)
        {
            editing = value;
        }

        internal void SetSuspended(bool value)
        {
            if (suspended == value)
            {
                return;
            }
            suspended = value;
            if (value)
            {
                ToolTipManager.Show(null, null, null);
                ToolTipManager.Hide();
            }
        }

        internal void SetMarkerFactory(Func<double, DrawingVisual> factory)
        {
            markerFactory = factory;
            RefreshMarkers();
        }

        private void RefreshMarkers()
        {
            RemoveLayer(ref markerVisual);
            if (markerFactory == null || contentVisual == null)
            {
                return;
            }
            markerZoom = GetContentScale();
            markerVisual = markerFactory(markerZoom);
            if (markerVisual != null)
            {
                contentVisual.Children.Add(markerVisual);
            }
        }

        internal void SetLabelFactory(Func<double, DrawingVisual> factory)
        {
            labelFactory = factory;
            RebuildLabel();
        }

        /// <summary>Builds the label layer again at the current scale, above every other layer.</summary>
        internal void RebuildLabel()
        {
            RemoveLayer(ref labelVisual);
            if (labelFactory == null || contentVisual == null)
            {
                return;
            }
            labelZoom = GetContentScale();
            labelVisual = labelFactory(labelZoom);
            if (labelVisual != null)
            {
                contentVisual.Children.Add(labelVisual);
            }
        }

        /// <summary>The id the highlights are drawn for; a change redraws the current highlight.</summary>
        internal void SetSelectionId(long id)
        {
            if (id == selectionId)
            {
                return;
            }
            selectionId = id;
            if (highlightedItems != null)
            {
                ShowHighlight(highlightedItems, highlightZoom);
            }
        }

        /// <summary>Removes the highlight of the selected links or the outline of the picked visual.</summary>
        internal void ClearLinks()
        {
            highlightedItems = null;
            outlineSource = null;
            RemoveLayer(ref highlightVisual);
        }

        internal void ClearSelection()
        {
            ClearLinks();
            ResetSelection(null);
        }

        private void RemoveLayer(ref DrawingVisual layer)
        {
            if (layer != null)
            {
                contentVisual?.Children.Remove(layer);
                layer = null;
            }
        }

        private void SetHighlightVisual(DrawingVisual visual)
        {
            ClearLinks();
            if (visual != null && contentVisual != null)
            {
                highlightVisual = visual;
                int index = labelVisual != null ? contentVisual.Children.IndexOf(labelVisual) : -1;
                if (index >= 0)
                {
                    contentVisual.Children.Insert(index, visual);
                }
                else
                {
                    contentVisual.Children.Add(visual);
                }
            }
        }

        private void ShowHighlight(IEnumerable<object> items, double zoom)
        {
            List<object> list = items.ToList();
            DrawingVisual visual = list.Count == 1
                ? VHelper.VISSIMVisualBuilder.CreateHighlightVisual(list[0], zoom, selectionId)
                : VHelper.VISSIMVisualBuilder.CreateHighlightVisualForConnectors(list.OfType<LinkModel>(), zoom, selectionId);
            SetHighlightVisual(visual);
            highlightedItems = list;
            highlightZoom = zoom;
        }

        private void ShowOutline(DrawingVisual visual, double zoom)
        {
            SetHighlightVisual(VHelper.VISSIMVisualBuilder.CreateOutlineVisual(visual, zoom));
            outlineSource = visual;
            outlineZoom = zoom;
        }

        private HitTestFilterBehavior LayerFilter(DependencyObject visual)
        {
            return visual == highlightVisual || visual == markerVisual || visual == labelVisual
                ? HitTestFilterBehavior.ContinueSkipSelfAndChildren
                : HitTestFilterBehavior.Continue;
        }

        private protected override HitTestFilterCallback GetHitTestFilter()
        {
            return LayerFilter;
        }

        private protected override bool CanHitTest()
        {
            return contentVisual != null;
        }

        public override void ReleaseVisual(DrawingVisual visual)
        {
            if (visual == null)
            {
                return;
            }
            if (!GetVisuals().Contains(visual))
            {
                GetVisuals().Add(visual);
            }
            SetRootVisual(visual);
            object tag = visual.ReadLocalValue(FrameworkElement.TagProperty);
            if (tag is LinkModel || tag is LaneAssignment)
            {
                visual.Effect = null;
                ShowHighlight(new[] { tag }, GetContentScale());
            }
            else
            {
                visual.Effect = null;
                ShowOutline(visual, GetContentScale());
            }
        }

        private protected override void ClearVisuals()
        {
            ClearLinks();
            base.ClearVisuals();
        }

        internal override void ResetSelection(DrawingVisual visual = null)
        {
            ClearLinks();
            base.ResetSelection(visual);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            ToolTipManager.Show(null, null, null);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (suspended || contentVisual == null)
            {
                ToolTipManager.Show(null, null, null);
                return;
            }
            object item = null;
            VisualTreeHelper.HitTest(this, LayerFilter, hit =>
            {
                object tag = hit.VisualHit.ReadLocalValue(FrameworkElement.TagProperty);
                if (tag == DependencyProperty.UnsetValue)
                {
                    return HitTestResultBehavior.Continue;
                }
                item = tag;
                return HitTestResultBehavior.Stop;
            }, new PointHitTestParameters(e.GetPosition(this)));
            ToolTipManager.Show(item == null ? null : HoverTarget, item, null);
        }

        private void OnLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (mouseSuppressed || editing)
            {
                return;
            }
            HitTest(e.GetPosition(this));
        }
    }
}
