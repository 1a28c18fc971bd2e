/*
 * Hosts one DrawingVisual as the element's only visual child. It sizes that visual from the union
 * of its content and descendant bounds, with a 5-unit margin on each side, multiplied by Scale.
 * Mouse moves hit-test through the segment hit tester and report hover to SelectionManager. Left
 * clicks and ClearAndSelect first clear the current highlights, then pick a visual through the
 * visual hit tester. That visual is offered first to HitTestHelper and then checked for a
 * LinkConnector or LaneAssignment tag. A match gets a frozen HighlightEffect and updates
 * RuntimeState.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace CorridorEditor
{
    /// <summary>
    /// 자동 크기조정을 지원하는 표시용 캔버스
    /// </summary>
    public sealed class SelectableVisualHost : FrameworkElement
    {
        /// <summary>
        /// Passed as the first argument of SelectionManager.UpdateHover on mouse move, but only
        /// when the hit test returns a non-null object; it is never assigned in this class.
        /// </summary>
        public ValueTransform HoveredItem;

        /// <summary>
        /// 표시하고자 하는 시각 요소 데이터
        /// </summary>
        private DrawingVisual contentVisual = new DrawingVisual();

        /// <summary>
        /// The visual highlighted most recently; it is reset to null together with the list below.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DrawingVisual highlightedVisual = null;

        /// <summary>
        /// Every visual that currently carries a HighlightEffect; each one has its Effect cleared
        /// before a new selection is made.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<DrawingVisual> highlightedVisuals = new List<DrawingVisual>();

        /// <summary>
        /// When false, SelectAtPoint and ClearAndSelect return false and leave the current
        /// highlights in place.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isSelectionEnabled = true;

        /// <summary>
        /// Serves clicks and Cycle-based selection; it is reset on every click and whenever the
        /// content changes.
        /// </summary>
        private readonly VisualHitTester visualHitTester = new VisualHitTester();
        /// <summary>
        /// Used only for hover resolution; its cache is reset when the content visual is swapped.
        /// </summary>
        private readonly SegmentHitTester segmentHitTester = new SegmentHitTester();
        /// <summary>
        /// Read by MeasureOverride to build the content transform and the desired size.
        /// </summary>
        private double scale = 1d;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<PayloadEventArgs> selectionChanged;

        /// <summary>
        /// Focusable must be true for the Focus call in the click handler to take focus;
        /// ClipToBounds keeps the scaled content inside this element.
        /// </summary>
        public SelectableVisualHost()
            : base()
        {
            this.MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDownHandler);
            this.Focusable = true;
            this.ClipToBounds = true;
            this.HorizontalAlignment = HorizontalAlignment.Center;
            this.VerticalAlignment = VerticalAlignment.Center;
        }

        public DrawingVisual HighlightedVisual
        {
            get { return highlightedVisual; }
            set { highlightedVisual = value; }
        }

        public List<DrawingVisual> HighlightedVisuals
        {
            get { return highlightedVisuals; }
            set { highlightedVisuals = value; }
        }

        /// <summary>
        /// Lock-free subscribe: combines the handler with the delegate it read, and CompareExchange
        /// stores the result only if the field still holds that delegate. Otherwise it retries with
        /// the newer value, so a concurrent add or remove is not lost.
        /// </summary>
        internal void AddSelectionChanged(EventHandler<PayloadEventArgs> a)
        {
            EventHandler<PayloadEventArgs> eventHandler = selectionChanged;
            EventHandler<PayloadEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<PayloadEventArgs> eventHandler3 = (EventHandler<PayloadEventArgs>)Delegate.Combine(eventHandler2, a);
                eventHandler = Interlocked.CompareExchange(ref selectionChanged, eventHandler3, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// Same compare-and-retry loop as AddSelectionChanged, using Delegate.Remove; removing a
        /// handler that is not subscribed leaves the list as it was.
        /// </summary>
        internal void RemoveSelectionChanged(EventHandler<PayloadEventArgs> a)
        {
            EventHandler<PayloadEventArgs> eventHandler = selectionChanged;
            EventHandler<PayloadEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<PayloadEventArgs> eventHandler3 = (EventHandler<PayloadEventArgs>)Delegate.Remove(eventHandler2, a);
                eventHandler = Interlocked.CompareExchange(ref selectionChanged, eventHandler3, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        public bool IsSelectionEnabled
        {
            get { return isSelectionEnabled; }
            set { isSelectionEnabled = value; }
        }

        /// <summary>
        /// Returns a 100x100 rectangle at the origin when the combined bounds are empty or when
        /// reading them throws.
        /// </summary>
        public System.Windows.Rect GetVisualBounds()
        {
            try
            {
                Rect contentBounds = contentVisual.ContentBounds;
                contentBounds.Union(contentVisual.DescendantBounds);
                bool isEmpty = contentBounds.IsEmpty;
                if (isEmpty)
                    return new Rect(0.0, 0.0, 100.0, 100.0);
                return contentBounds;
            }
            catch (Exception)
            {
                return new Rect(0.0, 0.0, 100.0, 100.0);
            }
        }

        /// <summary>
        /// A failure while reading the bounds counts as empty content.
        /// </summary>
        public bool IsContentEmpty()
        {
            try
            {
                Rect contentBounds = contentVisual.ContentBounds;
                contentBounds.Union(contentVisual.DescendantBounds);
                bool isEmpty = contentBounds.IsEmpty;
                if (isEmpty)
                    return true;
                return false;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// The extra 10 units match the 5-unit margin per side used in MeasureOverride; bounds of
        /// 200x50 give 210x60. The result ignores Scale.
        /// </summary>
        public Size GetPaddedSize()
        {
            try
            {
                Rect contentBounds = contentVisual.ContentBounds;
                contentBounds.Union(contentVisual.DescendantBounds);
                bool isEmpty = contentBounds.IsEmpty;
                if (isEmpty)
                    return new Size(100.0, 100.0);
                return new Size(contentBounds.Width + 10.0, contentBounds.Height + 10.0);
            }
            catch (Exception)
            {
                return new Size(100.0, 100.0);
            }
        }

        /// <summary>
        /// Assigning the same instance does nothing. Otherwise both hit testers are reset first,
        /// since their state refers to the old visual. The visual child is then swapped, and
        /// measure is invalidated so the transform is rebuilt for the new bounds.
        /// </summary>
        public void SetContentVisual(DrawingVisual a)
        {
            bool flag = contentVisual != a;
            if (flag)
            {
                visualHitTester.Reset();
                segmentHitTester.ResetCache();
                RemoveVisualChild(contentVisual);
                contentVisual = a;
                AddVisualChild(contentVisual);
                InvalidateMeasure();
            }
        }

        public DrawingVisual ContentVisual
        {
            get
            {
                return contentVisual;
            }
        }

        /// <summary>
        /// The setter invalidates measure, so the new factor takes effect in the next
        /// MeasureOverride.
        /// </summary>
        public double Scale
        {
            get
            {
                return scale;
            }
            set
            {
                scale = value;
                InvalidateMeasure();
            }
        }

        /// <summary>
        /// Always one child, the content visual; GetVisualChild ignores its index.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Picks the smaller of the width and height ratios, capped at 1, so content is shrunk to
        /// fit but never enlarged. For example, 300x120 available against a padded 610x110 gives
        /// about 0.49 and 1.09, so Scale becomes about 0.49.
        /// </summary>
        internal void FitToSize(Size a)
        {
            Size size = GetPaddedSize();
            double num = a.Height / size.Height;
            double num2 = a.Width / size.Width;
            Scale = Math.Min(1.0, Math.Min(num2, num));
        }

        /// <summary>
        /// Same calculation as FitToSize, but it uses the bounds of the given visual instead of the
        /// hosted one, with the same 10-unit padding and the cap of 1.
        /// </summary>
        internal void FitVisualToSize(DrawingVisual a, Size b)
        {
            Rect contentBounds = a.ContentBounds;
            contentBounds.Union(a.DescendantBounds);
            Size size = new Size(contentBounds.Width + 10.0, contentBounds.Height + 10.0);
            double num = b.Height / size.Height;
            double num2 = b.Width / size.Width;
            Scale = Math.Min(1.0, Math.Min(num2, num));
        }

        protected override Size ArrangeOverride(Size a)
        {
            return base.ArrangeOverride(a);
        }

        protected override Visual GetVisualChild(int a)
        {
            return contentVisual;
        }

        /// <summary>
        /// Ignores the available size. With no content it asks for 8x8. Otherwise it moves the
        /// top-left of the bounds to (5,5) and then scales, since Matrix.Scale is applied after the
        /// translation. For example, bounds at Left 100, Top 40, 200x50, with scale 0.5 give a
        /// translation of (-95,-35) and a size of 105x30.
        /// </summary>
        protected override Size MeasureOverride(Size a)
        {
            Rect rect = contentVisual.ContentBounds;
            rect.Union(contentVisual.DescendantBounds);
            bool isEmpty = rect.IsEmpty;
            Size val;
            if (isEmpty)
            {
                val = new Size(8.0, 8.0);
            }
            else
            {
                Matrix matrix = default(Matrix);
                matrix.Translate(0.0 - rect.Left + 5.0, 0.0 - rect.Top + 5.0);
                matrix.Scale(scale, scale);
                contentVisual.Transform = new MatrixTransform(matrix);
                val = new Size((rect.Width + 10.0) * scale, (rect.Height + 10.0) * scale);
            }
            return val;
        }

        /// <summary>
        /// Leaving the element clears any hover state.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs a)
        {
            base.OnMouseLeave(a);
            SelectionManager.UpdateHover(null, null, null);
        }

        /// <summary>
        /// When nothing is hit, both the hovered item and the hit object are reported as null.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs a)
        {
            base.OnMouseMove(a);
            object obj = HitTestPoint(a.GetPosition(this));
            SelectionManager.UpdateHover((obj == null) ? null : HoveredItem, obj, null);
        }

        /// <summary>
        /// Takes the top-most visual under the point; a hit on anything that is not a DrawingVisual
        /// is passed on as null, and the segment hit tester decides what object to report.
        /// </summary>
        internal object HitTestPoint(Point a)
        {
            DrawingVisual hitResult = VisualTreeHelper.HitTest(this, a)?.VisualHit as DrawingVisual;
            return segmentHitTester.ResolveHitResult(hitResult, this, a);
        }

        /// <summary>
        /// Used as a hit-test callback: the walk stops at the first visual that becomes selected
        /// and continues past the others.
        /// </summary>
        public HitTestResultBehavior FilterHitTest(HitTestResult a)
        {
            DrawingVisual a2 = a.VisualHit as DrawingVisual;
            bool b = TrySelectByHelper(a2) || TrySelectTaggedVisual(a2);
            HitTestResultBehavior hitTestResultBehavior;
            if (b)
            {
                hitTestResultBehavior = HitTestResultBehavior.Stop;
            }
            else
            {
                hitTestResultBehavior = HitTestResultBehavior.Continue;
            }
            return hitTestResultBehavior;
        }

        /// <summary>
        /// Gives HitTestHelper this host's highlight routine and event raiser as callbacks.
        /// </summary>
        private bool TrySelectByHelper(DrawingVisual a)
        {
            return HitTestHelper.TrySelectVisual(a, HighlightVisual, RaiseSelectionChanged);
        }

        /// <summary>
        /// Reads only a locally set Tag. The parent visual stored in ParentVisualProperty is
        /// highlighted when present, otherwise the hit visual itself. A LinkConnector sets its ID
        /// with level 0; a LaneAssignment sets its connector's ID with its own Index as the level.
        /// This path raises no selection event.
        /// </summary>
        public bool TrySelectTaggedVisual(DrawingVisual a)
        {
            bool result;
            if (a == null)
            {
                result = false;
            }
            else
            {
                object obj = a.ReadLocalValue(FrameworkElement.TagProperty);
                DrawingVisual drawingVisual = ((a.GetValue(VHelper.VISSIMVisualBuilder.ParentVisualProperty) as DrawingVisual) ?? a);
                LinkConnector connector = obj as LinkConnector;
                bool flag = connector != null;
                if (flag)
                {
                    HighlightVisual(drawingVisual);
                    RuntimeState.SetCurrentTime(connector.ID);
                    RuntimeState.SetLevel(0);
                    result = true;
                }
                else
                {
                    LaneAssignment laneAssignment = obj as LaneAssignment;
                    bool flag2 = laneAssignment == null;
                    if (flag2)
                    {
                        result = false;
                    }
                    else
                    {
                        HighlightVisual(drawingVisual);
                        RuntimeState.SetCurrentTime(laneAssignment.Connector.ID);
                        RuntimeState.SetLevel(laneAssignment.Index);
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Copies the field to a local first, so a concurrent removal cannot null it between the
        /// check and the call.
        /// </summary>
        private void RaiseSelectionChanged(object a)
        {
            EventHandler<PayloadEventArgs> eventHandler = selectionChanged;
            bool flag = eventHandler != null;
            if (flag)
            {
                eventHandler(this, new PayloadEventArgs(a));
            }
        }

        /// <summary>
        /// 시각 요소에 하이라이트 기능을 추가함
        /// </summary>
        public void HighlightVisual(DrawingVisual a)
        {
            bool flag = a != null;
            if (flag)
            {
                HighlightedVisuals.Add(a);
                HighlightedVisual = a;
                HighlightEffect highlightEffect = new HighlightEffect();
                highlightEffect.Freeze();
                a.Effect = highlightEffect;
            }
        }

        /// <summary>
        /// Takes keyboard focus before selecting, then selects at the click position relative to
        /// this element.
        /// </summary>
        private void OnMouseLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            base.Focus();
            SelectAtPoint(e.GetPosition(this));
        }

        /// <summary>
        /// Hover is cleared and the hit tester reset even when selection is disabled. Old
        /// highlights are removed before the hit test, so a click that hits nothing leaves nothing
        /// highlighted.
        /// </summary>
        internal bool SelectAtPoint(Point a)
        {
            SelectionManager.ClearHover();
            visualHitTester.Reset();
            bool result;
            if (!IsSelectionEnabled || ContentVisual == null)
            {
                result = false;
            }
            else
            {
                foreach (DrawingVisual drawingVisual2 in HighlightedVisuals)
                {
                    drawingVisual2.Effect = null;
                }
                HighlightedVisuals.Clear();
                HighlightedVisual = null;
                DrawingVisual a2 = visualHitTester.HitTest(this, a, null);
                result = (TrySelectByHelper(a2) || TrySelectTaggedVisual(a2));
            }
            return result;
        }

        /// <summary>
        /// Lets callers discard the hit tester's state without selecting anything.
        /// </summary>
        internal void ResetHitTest()
        {
            visualHitTester.Reset();
        }

        /// <summary>
        /// Asks the visual hit tester to cycle to another visual, in the direction given by the
        /// flag. If it returns null, the current highlights and hover stay unchanged; otherwise
        /// they are cleared and the new visual goes through the same selection order as a click.
        /// </summary>
        internal bool ClearAndSelect(bool a)
        {
            bool result;
            if (!IsSelectionEnabled || ContentVisual == null)
            {
                result = false;
            }
            else
            {
                DrawingVisual drawingVisual = visualHitTester.Cycle(a);
                bool flag = drawingVisual == null;
                if (flag)
                {
                    result = false;
                }
                else
                {
                    SelectionManager.ClearHover();
                    foreach (DrawingVisual drawingVisual2 in HighlightedVisuals)
                    {
                        drawingVisual2.Effect = null;
                    }
                    HighlightedVisuals.Clear();
                    HighlightedVisual = null;
                    result = (TrySelectByHelper(drawingVisual) || TrySelectTaggedVisual(drawingVisual));
                }
            }
            return result;
        }
    }
}
