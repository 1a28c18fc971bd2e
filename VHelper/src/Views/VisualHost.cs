/*
 * Hosts a single scene DrawingVisual as its only child and, on each arrange, gives it a
 * translate-and-uniform-scale transform so that the chosen bounds fill the element. The selection
 * highlight or outline, the hover shadow, the overlay and the annotation layers are added as
 * children of that scene visual, so they share its transform; each layer remembers the zoom it was
 * built at and is rebuilt when the arrange zoom differs. Mouse moves hit-test the scene, skipping
 * those layers, and pass the item found to the tooltip manager with ShowItem as its callback. Left
 * clicks go to the base HitTest. Selection changes reach subscribers through the value-changed
 * handler that AddValueChanged and RemoveValueChanged maintain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Views
{
    /// <summary>
    /// Интерактивный хост сцены: масштабирует визуал сцены под размер элемента и ведёт слои
    /// выделения, тени под курсором, overlay и аннотаций в одном визуальном дереве.
    /// </summary>
    internal sealed class VisualHost : VisualOverlayBase
    {
        #region Локальные поля класса
        /// <summary>
        /// Passed to the tooltip manager as the owner only while an item is under the cursor;
        /// otherwise null is passed.
        /// </summary>
        public TooltipProvider hoverOwner;
        private DrawingVisual _sceneVisualVisible;
        /// <summary>
        /// When set and finite, replaces the scene's own bounds as the rectangle that
        /// ArrangeOverride fits into the element.
        /// </summary>
        private FitMetrics _highlightRegion;
        private EventHandler<SelectionEventArgs> _valueChanged;
        private DrawingVisual _overlaySelectionVisual;
        /// <summary>
        /// Items whose highlight is shown; kept so the highlight can be rebuilt when the zoom or
        /// the version changes, and null when no highlight is shown.
        /// </summary>
        private List<object> _highlightedCachedSelection;
        private double _highlightZoom;
        /// <summary>
        /// Passed to every highlight build; changing it through SetCurrentValue rebuilds the
        /// current highlight.
        /// </summary>
        private long _overlaySelectionVersion;
        /// <summary>
        /// Visual that the current outline was built from; an outline and a highlight never
        /// coexist, because each one's setup clears the other.
        /// </summary>
        private DrawingVisual _outlineSourceVisual;
        private double _outlineZoom;
        private DrawingVisual _shadowVisual;
        private object _shadowedItem;
        private double _shadowZoom;
        private DrawingVisual _overlayVisual;
        private Func<double, DrawingVisual> _overlayFactory;
        private double _overlayZoom;
        private bool _suppressFocus;
        private bool _locked;
        private DrawingVisual _annotationVisual;
        private Func<double, DrawingVisual> _annotationFactory;
        private double _annotationZoom;
        private readonly VisualHitTester _visualHitTester = new VisualHitTester();
        #endregion

        /// <summary>
        /// Click handling is attached here rather than by override; OnLeftButtonDown returns early
        /// while focus is suppressed.
        /// </summary>
        public VisualHost()
        {
            MouseLeftButtonDown += OnLeftButtonDown;
        }

        #region Вспомогательные методы
        public FitMetrics GetHighlightRegion()
        {
            return _highlightRegion;
        }

        /// <summary>
        /// InvalidateArrange makes ArrangeOverride run again, so the new region takes effect on the
        /// next layout pass.
        /// </summary>
        public void SetHighlightRegion(FitMetrics value)
        {
            _highlightRegion = value;
            InvalidateArrange();
        }

        /// <summary>
        /// Lock-free subscribe: combine with a snapshot and publish it only if the field still
        /// holds that snapshot; if another thread changed it in between, retry with the value
        /// CompareExchange returned.
        /// </summary>
        public void AddValueChanged(EventHandler<SelectionEventArgs> value)
        {
            EventHandler<SelectionEventArgs> current = _valueChanged;
            EventHandler<SelectionEventArgs> original;
            do
            {
                original = current;
                EventHandler<SelectionEventArgs> desired = (EventHandler<SelectionEventArgs>)Delegate.Combine(original, value);
                current = Interlocked.CompareExchange(ref _valueChanged, desired, original);
            }
            while (current != (object)original);
        }

        /// <summary>
        /// Mirror of AddValueChanged using Delegate.Remove, with the same retry until no concurrent
        /// change intervenes.
        /// </summary>
        public void RemoveValueChanged(EventHandler<SelectionEventArgs> value)
        {
            EventHandler<SelectionEventArgs> current = _valueChanged;
            EventHandler<SelectionEventArgs> original;
            do
            {
                original = current;
                EventHandler<SelectionEventArgs> desired = (EventHandler<SelectionEventArgs>)Delegate.Remove(original, value);
                current = Interlocked.CompareExchange(ref _valueChanged, desired, original);
            }
            while (current != (object)original);
        }
        #endregion

        #region Визуал сцены
        /// <summary>
        /// Получает текущий визуальный элемент, используемый для отображения сцены.
        /// </summary>
        public DrawingVisual GetContentVisual()
        {
            return _sceneVisualVisible;
        }

        /// <summary>
        /// Устанавливает визуальный элемент сцены и перестраивает слои аннотаций и overlay.
        /// </summary>
        public void SetContentVisual(DrawingVisual value)
        {
            // Nothing happens when the same instance is set again, so the layers are not torn down
            // needlessly.
            if (_sceneVisualVisible != value)
            {
                hitTester.ClearVisuals();
                _visualHitTester.ClearSelection();
                // Selection and shadow are removed before the swap so that their Remove calls
                // still address the old scene's children.
                ClearSelection();
                ClearShadow();
                RemoveVisualChild(_sceneVisualVisible);
                _sceneVisualVisible = value;
                // Only the references are dropped here; the Refresh calls below would otherwise
                // try to remove these layers from the new scene, where they were never added.
                _overlayVisual = null;
                _annotationVisual = null;
                // Registering the visual as a child is what lets VisualChildrenCount and
                // GetVisualChild expose it to rendering and hit testing.
                AddVisualChild(_sceneVisualVisible);
                RefreshAnnotation();
                RefreshOverlay();
            }
        }

        protected override int VisualChildrenCount
        {
            get
            {
                // Every layer lives inside the scene visual, so the host itself has at most one
                // child.
                return _sceneVisualVisible != null ? 1 : 0;
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (GetContentVisual() != null)
            {
                // Example: bounds (10,20)-(210,120) and finalSize 400x300 give scaleX 2 and scaleY
                // 3.
                Rect bounds = ResolveBounds(GetHighlightRegion(), GetContentVisual().ContentBounds, GetContentVisual().DescendantBounds);
                Matrix matrix = default(Matrix);
                // Translate then Scale appends, so the bounds' top-left corner maps to the origin
                // first, and the zoom is then applied about the origin.
                matrix.Translate(-bounds.Left, -bounds.Top);
                double scaleY = finalSize.Height / (bounds.Bottom - bounds.Top);
                double scaleX = finalSize.Width / (bounds.Right - bounds.Left);
                // A single uniform zoom is the smaller of the two axis scales; in the example it is
                // 2, so the width reaches 400 and the height 200, and nothing overflows.
                double zoom = Math.Min(scaleX, scaleY);
                matrix.Scale(zoom, zoom);
                GetContentVisual().Transform = new MatrixTransform(matrix);
                // Each layer is rebuilt only when its stored zoom differs by more than 1e-6, so
                // repeated arranges at an unchanged size keep the existing visuals.
                if (_highlightedCachedSelection != null && Math.Abs(zoom - _highlightZoom) > 1e-6)
                {
                    ShowHighlight(_highlightedCachedSelection, zoom);
                }
                if (_outlineSourceVisual != null && Math.Abs(zoom - _outlineZoom) > 1e-6)
                {
                    ShowOutline(_outlineSourceVisual, zoom);
                }
                if (_shadowedItem != null && Math.Abs(zoom - _shadowZoom) > 1e-6)
                {
                    // ShowItem reads the new zoom from the transform that was just assigned above.
                    ShowItem(_shadowedItem);
                }
                if (_annotationFactory != null && Math.Abs(zoom - _annotationZoom) > 1e-6)
                {
                    RefreshAnnotation();
                }
                if (_overlayFactory != null && Math.Abs(zoom - _overlayZoom) > 1e-6)
                {
                    RefreshOverlay();
                }
            }
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// A finite region gives a rectangle from four of its values, used as left, top, right and
        /// bottom; any other case uses the union of the scene's own content and descendant bounds.
        /// </summary>
        internal static Rect ResolveBounds(FitMetrics region, Rect contentBounds, Rect descendantBounds)
        {
            if (region != null && RoadGeometry.IsBoundsFinite(region))
            {
                return new Rect(new Point(region.GetBias(), region.GetMeanAbsoluteError()),
                    new Size(region.GetRootMeanSquaredError() - region.GetBias(), region.GetCorrelation() - region.GetMeanAbsoluteError()));
            }
            contentBounds.Union(descendantBounds);
            return contentBounds;
        }

        protected override Visual GetVisualChild(int index)
        {
            // The index is not checked: while a scene is present it is returned for any index.
            if (_sceneVisualVisible == null)
            {
                throw new ArgumentOutOfRangeException();
            }
            return _sceneVisualVisible;
        }
        #endregion

        #region События мыши
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Passing nulls clears the tooltip once the cursor leaves the host.
            ToolTipManager.Show(null, null, null);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // While locked, hovering only clears the tooltip and never runs a hit test or shows a
            // shadow.
            if (IsLocked())
            {
                ToolTipManager.Show(null, null, null);
                return;
            }
            object item = HitTestItem(e.GetPosition(this));
            // With nothing under the cursor the owner is null; otherwise ShowItem is handed over
            // so the hovered item can be shadowed.
            ToolTipManager.Show(item == null ? null : hoverOwner, item, new Action<object>(ShowItem));
        }

        private void OnLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (GetSuppressFocus())
                return;
            HitTest(e.GetPosition(this));
        }
        #endregion

        #region Hit test
        /// <summary>Объект сцены под точкой (слои выделения, тени, overlay и аннотаций пропускаются).</summary>
        internal object HitTestItem(Point point)
        {
            HitTestResult result = null;
            // The filter skips the host's own layers, and returning Stop keeps only the topmost
            // scene visual under the point.
            VisualTreeHelper.HitTest(this, VisualHitTestFilterCallback,
                hit =>
                {
                    result = hit;
                    return HitTestResultBehavior.Stop;
                },
                new PointHitTestParameters(point));
            // The visual found (or null) is handed to the internal hit tester together with the
            // host and the point.
            return _visualHitTester.HitTest(result?.VisualHit as DrawingVisual, this, point);
        }

        /// <summary>Объект сетевой модели по тегу визуала под точкой.</summary>
        internal object HitTestTag(Point point)
        {
            // Null is returned when the base reports the host disabled or when no scene is
            // present.
            if (!GetEnabled() || GetContentVisual() == null)
                return null;
            DrawingVisual visual = null;
            VisualTreeHelper.HitTest(this, VisualHitTestFilterCallback,
                hit =>
                {
                    visual = hit.VisualHit as DrawingVisual;
                    return HitTestResultBehavior.Stop;
                },
                new PointHitTestParameters(point));
            if (visual == null)
                return null;
            object tag = visual.ReadLocalValue(FrameworkElement.TagProperty);
            // Precedence: a network object tag is returned as is, a lane assignment yields its
            // link, a LinkModel is returned, and any other tag gives null.
            if (VisualHelpers.IsNetworkObject(tag))
                return tag;
            if (tag is LaneAssignment laneAssignment)
                return laneAssignment.GetLink();
            return tag as LinkModel;
        }

        /// <summary>Объекты, попавшие в круг с заданным центром и радиусом.</summary>
        internal List<object> HitTestCircle(Point center, double radius)
        {
            List<object> results = new List<object>();
            if (GetContentVisual() == null)
                return results;
            // The circle is in host coordinates, since the hit test starts at the host.
            EllipseGeometry geometry = new EllipseGeometry(center, radius, radius);
            VisualTreeHelper.HitTest(this, VisualHitTestFilterCallback,
                hit =>
                {
                    // ReadLocalValue returns UnsetValue for visuals without a local Tag, and those
                    // are skipped; the Contains check keeps each tag once even when several
                    // visuals share it.
                    object tag = hit.VisualHit.ReadLocalValue(FrameworkElement.TagProperty);
                    if (tag != DependencyProperty.UnsetValue && !results.Contains(tag))
                        results.Add(tag);
                    // Continue collects every visual that touches the circle, not only the topmost
                    // one.
                    return HitTestResultBehavior.Continue;
                },
                new GeometryHitTestParameters(geometry));
            return results;
        }

        private protected override HitTestFilterCallback GetHitTestFilter()
        {
            return new HitTestFilterCallback(VisualHitTestFilterCallback);
        }

        /// <summary>
        /// Excludes the selection, shadow, overlay and annotation layers, together with their
        /// children, from every hit test in this class, so decoration never counts as a scene item.
        /// </summary>
        private HitTestFilterBehavior VisualHitTestFilterCallback(DependencyObject visual)
        {
            if (visual == _overlaySelectionVisual || visual == _shadowVisual || visual == _overlayVisual || visual == _annotationVisual)
            {
                return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
            }
            return HitTestFilterBehavior.Continue;
        }

        internal bool TryMapToContent(Point screenPoint, out Point scenePoint)
        {
            scenePoint = default(Point);
            // TransformToAncestor throws when the host is not an ancestor, hence the descendant
            // check first.
            if (GetContentVisual() == null || !GetContentVisual().IsDescendantOf(this))
                return false;
            GeneralTransform generalTransform = GetContentVisual().TransformToAncestor(this).Inverse;
            // The inverse is null when the transform cannot be inverted; the result is also
            // rejected when a coordinate comes out NaN or infinite.
            return generalTransform != null && generalTransform.TryTransform(screenPoint, out scenePoint)
                && !double.IsNaN(scenePoint.X) && !double.IsNaN(scenePoint.Y)
                && !double.IsInfinity(scenePoint.X) && !double.IsInfinity(scenePoint.Y);
        }

        internal bool TryMapToContentRaw(Point screenPoint, out Point scenePoint)
        {
            scenePoint = default(Point);
            if (GetContentVisual() == null || !GetContentVisual().IsDescendantOf(this))
                return false;
            // This applies the scene-to-host transform itself, not its inverse, and does not check
            // for NaN or infinite results.
            return GetContentVisual().TransformToAncestor(this).TryTransform(screenPoint, out scenePoint);
        }
        #endregion

        #region Состояние
        internal long GetCurrentValue()
        {
            return _overlaySelectionVersion;
        }

        internal void SetCurrentValue(long value)
        {
            // The same version is ignored, so no highlight rebuild happens.
            if (value == _overlaySelectionVersion)
                return;
            _overlaySelectionVersion = value;
            if (_highlightedCachedSelection != null)
            {
                // The highlight is rebuilt at its stored zoom, because only the version has
                // changed.
                ShowHighlight(_highlightedCachedSelection, _highlightZoom);
            }
        }

        /// <summary>
        /// Масштаб сцены (M11 трансформации визуала сцены), по умолчанию 1.
        /// </summary>
        internal double GetScale()
        {
            // The arrange transform is a uniform scale plus a translation, so M11 equals the zoom;
            // with no scene or no transform yet the value is 1.
            return GetContentVisual()?.Transform?.Value.M11 ?? 1.0;
        }

        internal bool GetSuppressFocus()
        {
            return _suppressFocus;
        }

        internal void SetSuppressFocus(bool value)
        {
            _suppressFocus = value;
        }

        internal bool IsLocked()
        {
            return _locked;
        }

        /// <summary>
        /// Управляет признаком блокировки; при включении скрывает подсказку.
        /// </summary>
        internal void SetLocked(bool value)
        {
            if (value == _locked)
                return;
            _locked = value;
            if (value)
            {
                // Clears the tooltip content and then hides it, so nothing stays visible while
                // locked.
                ToolTipManager.Show(null, null, null);
                ToolTipManager.Hide();
            }
        }
        #endregion

        #region Слои overlay и аннотаций
        internal void SetOverlayFactory(Func<double, DrawingVisual> factory)
        {
            // Assigning null and refreshing removes the overlay layer.
            _overlayFactory = factory;
            RefreshOverlay();
        }

        /// <summary>
        /// Builds the overlay at the current scale and appends it last, so it is drawn above every
        /// other child of the scene visual.
        /// </summary>
        internal void RefreshOverlay()
        {
            if (_overlayVisual != null)
            {
                GetContentVisual()?.Children.Remove(_overlayVisual);
                _overlayVisual = null;
            }
            if (_overlayFactory == null || GetContentVisual() == null)
                return;
            _overlayZoom = GetScale();
            _overlayVisual = _overlayFactory(_overlayZoom);
            if (_overlayVisual != null)
            {
                GetContentVisual().Children.Add(_overlayVisual);
            }
        }

        internal void SetAnnotationFactory(Func<double, DrawingVisual> factory)
        {
            _annotationFactory = factory;
            RefreshAnnotation();
        }

        /// <summary>
        /// Перестраивает слой аннотаций и вставляет его под слоями выделения, тени и overlay.
        /// </summary>
        internal void RefreshAnnotation()
        {
            if (_annotationVisual != null)
            {
                GetContentVisual()?.Children.Remove(_annotationVisual);
                _annotationVisual = null;
            }
            if (_annotationFactory == null || GetContentVisual() == null)
                return;
            _annotationZoom = GetScale();
            _annotationVisual = _annotationFactory(_annotationZoom);
            if (_annotationVisual == null)
                return;
            // The annotation goes just below the lowest of the selection, shadow and overlay
            // layers. Example: scene children 0 to 9, selection at 10 and overlay at 11 put it at
            // 10; with none of those present it is appended at the end.
            int index = GetContentVisual().Children.Count;
            foreach (DrawingVisual layer in new[] { _overlaySelectionVisual, _shadowVisual, _overlayVisual })
            {
                if (layer != null && GetContentVisual().Children.Contains(layer))
                {
                    index = Math.Min(index, GetContentVisual().Children.IndexOf(layer));
                }
            }
            GetContentVisual().Children.Insert(index, _annotationVisual);
        }
        #endregion

        #region Тень и выделение
        /// <summary>
        /// Показывает тень объекта под курсором (если объект не входит в текущее выделение).
        /// </summary>
        internal void ShowItem(object item)
        {
            // A hovered item that is already highlighted gets no shadow, and any existing shadow
            // is removed.
            if (IsInHighlight(item))
            {
                ClearShadow();
                return;
            }
            double zoom = GetContentVisual()?.Transform?.Value.M11 ?? 1.0;
            // The same item at the same zoom keeps its existing shadow, so mouse moves over one
            // item do not rebuild it.
            if (item == _shadowedItem && Math.Abs(zoom - _shadowZoom) < 1e-6)
                return;
            ClearShadow();
            if (GetContentVisual() == null)
                return;
            // The builder may return null, in which case no shadow is shown and the shadow state
            // stays cleared.
            DrawingVisual shadow = VHelper.VISSIMVisualBuilder.CreateShadowVisual(item, zoom);
            if (shadow == null)
                return;
            _shadowedItem = item;
            _shadowZoom = zoom;
            _shadowVisual = shadow;
            int index = GetContentVisual().Children.Count;
            // The shadow goes below the selection and overlay layers but not below the annotation
            // layer, so it is drawn over annotations and under the selection.
            foreach (DrawingVisual layer in new[] { _overlaySelectionVisual, _overlayVisual })
            {
                int position = layer == null ? -1 : GetContentVisual().Children.IndexOf(layer);
                if (position >= 0)
                {
                    index = Math.Min(index, position);
                }
            }
            GetContentVisual().Children.Insert(index, shadow);
        }

        private void ClearShadow()
        {
            if (_shadowVisual != null)
            {
                GetContentVisual()?.Children.Remove(_shadowVisual);
            }
            _shadowVisual = null;
            _shadowedItem = null;
        }

        private void ShowItemHighlight(object item, double zoom)
        {
            ShowHighlight(new object[] { item }, zoom);
        }

        private void ShowHighlight(IEnumerable<object> items, double zoom)
        {
            // The list is materialized once because it is both passed to the builder and cached
            // for later rebuilds.
            List<object> list = items.ToList();
            // One item uses the single-item highlight; any other count uses the connector
            // highlight, which keeps only the LinkModel items.
            DrawingVisual visual = list.Count == 1
                ? VHelper.VISSIMVisualBuilder.CreateHighlightVisual(list[0], zoom, _overlaySelectionVersion)
                : VHelper.VISSIMVisualBuilder.CreateHighlightVisualForConnectors(list.OfType<LinkModel>(), zoom, _overlaySelectionVersion);
            SetSelectionVisual(visual);
            // The cache is written after SetSelectionVisual, because that call runs
            // ClearSelection, which nulls the cache.
            _highlightedCachedSelection = list;
            _highlightZoom = zoom;
            // Selecting the shadowed item removes its shadow, so the same item is not drawn twice.
            if (IsInHighlight(_shadowedItem))
            {
                ClearShadow();
            }
        }

        internal void SetSelectedItems(IEnumerable<LinkModel> items)
        {
            // Duplicates are dropped first, so a sequence of A, A takes the single-item highlight
            // path; an empty sequence clears the selection instead.
            List<object> list = items.Distinct().Cast<object>().ToList();
            if (list.Count == 0)
            {
                ClearSelection();
                return;
            }
            ShowHighlight(list, GetContentVisual()?.Transform?.Value.M11 ?? 1.0);
        }

        private bool IsInHighlight(object item)
        {
            // A lane assignment counts through its link; matching is by reference against the
            // cached selection, and null or other types give false.
            LinkModel link = item as LinkModel ?? (item as LaneAssignment)?.GetLink();
            return link != null && _highlightedCachedSelection != null
                && _highlightedCachedSelection.Any(selected => selected == link);
        }

        private void ShowOutline(DrawingVisual visual, double zoom)
        {
            SetSelectionVisual(VHelper.VISSIMVisualBuilder.CreateOutlineVisual(visual, zoom));
            // Stored after SetSelectionVisual for the same reason as in ShowHighlight:
            // ClearSelection nulls the outline source.
            _outlineSourceVisual = visual;
            _outlineZoom = zoom;
        }

        internal void SetSelectionVisual(DrawingVisual visual)
        {
            // Only one selection visual exists at a time; without a scene the new visual is
            // dropped and the selection stays empty.
            ClearSelection();
            if (visual != null && GetContentVisual() != null)
            {
                _overlaySelectionVisual = visual;
                GetContentVisual().Children.Add(visual);
            }
        }

        internal void ClearSelection()
        {
            // Clearing both caches also stops ArrangeOverride from rebuilding a highlight or an
            // outline.
            _highlightedCachedSelection = null;
            _outlineSourceVisual = null;
            if (_overlaySelectionVisual != null)
            {
                GetContentVisual()?.Children.Remove(_overlaySelectionVisual);
                _overlaySelectionVisual = null;
            }
        }
        #endregion

        #region Переопределения базового класса
        private protected override bool CanHitTest()
        {
            return GetContentVisual() != null;
        }

        private protected override void ReleaseState(long value)
        {
            // The base passes its value on, and subscribers receive it through the value-changed
            // event.
            RaiseValueChanged(value);
        }

        private void RaiseValueChanged(long value)
        {
            // The field is read once, so a concurrent unsubscribe cannot empty it between the null
            // check and the call.
            _valueChanged?.Invoke(this, new SelectionEventArgs(value));
        }

        public void Reset()
        {
            // Subscribers are told of the reset with the value 0.
            SetTicks(0L);
            SetCount(0);
            RaiseValueChanged(0L);
        }

        public override void ReleaseVisual(DrawingVisual visual)
        {
            if (visual == null)
                return;
            // The visual is added only once even when released repeatedly.
            if (!GetVisuals().Contains(visual))
            {
                GetVisuals().Add(visual);
            }
            SetRootVisual(visual);
            object tag = visual.ReadLocalValue(FrameworkElement.TagProperty);
            // Links and lane assignments are shown with the highlight layer, LinkSettings and
            // NodeLabel with a frozen effect on the visual itself, and every other tag with an
            // outline built from the visual.
            if (tag is LinkModel || tag is LaneAssignment)
            {
                visual.Effect = null;
                ShowItemHighlight(tag, GetContentVisual()?.Transform?.Value.M11 ?? 1.0);
            }
            else if (tag is LinkSettings || tag is NodeLabel)
            {
                PixelShaderEffect effect = new PixelShaderEffect();
                // Freezing makes the effect unmodifiable, so it can be assigned without change
                // tracking.
                effect.Freeze();
                visual.Effect = effect;
            }
            else
            {
                visual.Effect = null;
                ShowOutline(visual, GetContentVisual()?.Transform?.Value.M11 ?? 1.0);
            }
        }

        private protected override void ClearVisuals()
        {
            ClearSelection();
            base.ClearVisuals();
            // Reset runs after the base clear, so subscribers hear 0 once everything has been
            // cleared.
            Reset();
        }

        internal override void ResetSelection(DrawingVisual visual = null)
        {
            ClearSelection();
            // The selection layer is removed before the base method runs.
            base.ResetSelection(visual);
        }
        #endregion
    }
}
