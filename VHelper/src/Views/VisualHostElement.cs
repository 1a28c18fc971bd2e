/*
 * Hosts exactly one DrawingVisual (rootVisual) as its only visual child. It sizes itself to that
 * visual's bounds plus a 5-unit margin on every side, multiplied by scale. Mouse moves are
 * hit-tested through VisualTreeHelper and hitCache and the result goes to InteractionManager. A
 * left click focuses the element and runs ProcessPointerClick, which asks hitTester for a visual
 * and then tries VisualSelector before falling back to tag handling. Chosen visuals get a frozen
 * GlowEffect and stay in overlayVisuals until ResetSelection strips them. Payload handlers are
 * attached without locks by using compare-exchange loops.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using VHelper;

namespace Views
{
	public sealed class VisualHostElement : FrameworkElement
	{
		/// <summary>
		/// Passed to InteractionManager on hover, but only when the hit test produced a payload;
		/// otherwise null is passed.
		/// </summary>
		public HoverTarget Theme;

		/// <summary>
		/// The most recent visual given to AddHighlightedVisual, cleared by ResetSelection. It is
		/// separate from rootVisual, which GetCurrentContentVisual returns.
		/// </summary>
		private DrawingVisual contentVisual;
		private EventHandler<ItemEventArgs> payloadHandler;
		/// <summary>
		/// The one visual child. It starts as an empty DrawingVisual so that measuring and
		/// hit-testing have a target before any content is supplied.
		/// </summary>
		private DrawingVisual rootVisual = new DrawingVisual();
		/// <summary>
		/// Visuals that have received a glow effect. They accumulate until ResetSelection removes
		/// their effects and empties the list.
		/// </summary>
		private List<DrawingVisual> overlayVisuals = new List<DrawingVisual>();
		private bool hitTestEnabled = true;
		private readonly HitTester hitTester = new HitTester();
		private readonly HitCache hitCache = new HitCache();
		private double scale = 1d;

		public VisualHostElement()
		{
			// OnLeftButtonDown also calls base.OnMouseLeftButtonDown itself before doing its own
			// work.
			MouseLeftButtonDown += OnLeftButtonDown;
			Focusable = true;
			ClipToBounds = true;
			HorizontalAlignment = HorizontalAlignment.Center;
			VerticalAlignment = VerticalAlignment.Center;
		}

		public DrawingVisual GetContentVisual()
		{
			return contentVisual;
		}

		public void SetContentVisual(DrawingVisual visual)
		{
			contentVisual = visual;
		}

		public List<DrawingVisual> GetOverlayVisuals()
		{
			return overlayVisuals;
		}

		public void SetOverlayVisuals(List<DrawingVisual> visuals)
		{
			overlayVisuals = visuals;
		}

		internal void AddPayloadHandler(EventHandler<ItemEventArgs> handler)
		{
			// Lock-free add: if another thread swaps the field between the read and the
			// CompareExchange, the loop retries with the newer delegate so no handler is lost.
			EventHandler<ItemEventArgs> current = payloadHandler;
			EventHandler<ItemEventArgs> previous;
			do
			{
				previous = current;
				EventHandler<ItemEventArgs> combined = (EventHandler<ItemEventArgs>)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref payloadHandler, combined, previous);
			}
			while (current != previous);
		}

		internal void RemovePayloadHandler(EventHandler<ItemEventArgs> handler)
		{
			// The same retry loop as AddPayloadHandler, built on Delegate.Remove.
			EventHandler<ItemEventArgs> current = payloadHandler;
			EventHandler<ItemEventArgs> previous;
			do
			{
				previous = current;
				EventHandler<ItemEventArgs> remaining = (EventHandler<ItemEventArgs>)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref payloadHandler, remaining, previous);
			}
			while (current != previous);
		}

		public bool GetHitTestEnabled()
		{
			return hitTestEnabled;
		}

		public void SetHitTestEnabled(bool enabled)
		{
			hitTestEnabled = enabled;
		}

		public Rect ComputeContentBounds()
		{
			try
			{
				// Union of this visual's own drawing and all of its descendants. An empty result,
				// or any exception, yields a 100x100 rectangle at the origin.
				Rect bounds = rootVisual.ContentBounds;
				bounds.Union(rootVisual.DescendantBounds);
				if (bounds.IsEmpty)
				{
					return new Rect(0d, 0d, 100d, 100d);
				}
				return bounds;
			}
			catch (Exception)
			{
				return new Rect(0d, 0d, 100d, 100d);
			}
		}

		public bool HasEmptyContent()
		{
			try
			{
				Rect bounds = rootVisual.ContentBounds;
				bounds.Union(rootVisual.DescendantBounds);
				return bounds.IsEmpty;
			}
			catch
			{
				return true;
			}
		}

		public Size GetDesiredSize()
		{
			try
			{
				Rect bounds = rootVisual.ContentBounds;
				bounds.Union(rootVisual.DescendantBounds);
				if (bounds.IsEmpty)
				{
					return new Size(100d, 100d);
				}
				// Adds 10 to match the 5-unit margin on each side that MeasureOverride uses. For
				// example, 200x50 bounds give 210x60. This size is not multiplied by scale.
				return new Size(bounds.Width + 10d, bounds.Height + 10d);
			}
			catch (Exception)
			{
				return new Size(100d, 100d);
			}
		}

		public void ReplaceContentVisual(DrawingVisual visual)
		{
			// Replacing a visual with the same instance does nothing. Otherwise hitTester and
			// hitCache are called first, the old child is detached and the new one attached so the
			// single-child count stays true, and measure is invalidated so the new bounds are
			// picked up.
			if (rootVisual != visual)
			{
				hitTester.ftk();
				hitCache.eyk();
				RemoveVisualChild(rootVisual);
				rootVisual = visual;
				AddVisualChild(rootVisual);
				InvalidateMeasure();
			}
		}

		public DrawingVisual GetCurrentContentVisual()
		{
			return rootVisual;
		}

		public void SetScale(double value)
		{
			scale = value;
			// MeasureOverride applies scale, so a new layout pass is needed.
			InvalidateMeasure();
		}

		public double GetScale()
		{
			return scale;
		}

		protected override int VisualChildrenCount
		{
			// Always one child; GetVisualChild ignores its index and returns rootVisual.
			get { return 1; }
		}

		internal void FitToSize(Size available)
		{
			Size desired = GetDesiredSize();
			double heightRatio = available.Height / desired.Height;
			double widthRatio = available.Width / desired.Width;
			// Shrinks the content to fit but never enlarges it. For example, available 300x100
			// with desired 610x110 gives ratios 0.49 and 0.91, so the scale becomes 0.49.
			SetScale(Math.Min(1d, Math.Min(widthRatio, heightRatio)));
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			return base.ArrangeOverride(finalSize);
		}

		protected override Visual GetVisualChild(int index)
		{
			return rootVisual;
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			Rect bounds = rootVisual.ContentBounds;
			bounds.Union(rootVisual.DescendantBounds);
			if (bounds.IsEmpty)
			{
				// Empty content reports 8x8 and leaves the existing transform untouched.
				return new Size(8d, 8d);
			}
			Matrix matrix = default(Matrix);
			// Moves the top-left corner of the bounds to (5,5). Scale is appended after the
			// translation, so the margin is scaled too. For example, bounds at (20,30) sized
			// 100x40 at scale 0.5 place the content at (2.5,2.5) and report a size of 55x25.
			// availableSize is ignored.
			matrix.Translate(-bounds.Left + 5d, -bounds.Top + 5d);
			matrix.Scale(scale, scale);
			rootVisual.Transform = new MatrixTransform(matrix);
			return new Size((bounds.Width + 10d) * scale, (bounds.Height + 10d) * scale);
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			InteractionManager.frr(null, null, null);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			object payload = HitTestPoint(e.GetPosition(this));
			InteractionManager.frr(payload == null ? null : Theme, payload, null);
		}

		internal object HitTestPoint(Point point)
		{
			// A null hit result, or a hit that is not a DrawingVisual, leaves hit as null;
			// hitCache is still called with that null.
			DrawingVisual hit = VisualTreeHelper.HitTest(this, point)?.VisualHit as DrawingVisual;
			return hitCache.eyk(hit, this, point);
		}

		private bool TrySelectVisual(DrawingVisual visual)
		{
			return VisualSelector.pbn(visual, new Action<DrawingVisual>(AddHighlightedVisual), new Action<object>(RaisePayload));
		}

		public bool TryHandleVisualTag(DrawingVisual visual)
		{
			if (visual == null)
			{
				return false;
			}
			// ReadLocalValue returns DependencyProperty.UnsetValue when no local Tag is set, so
			// both casts below fail and the method returns false.
			object tag = visual.ReadLocalValue(TagProperty);
			// Highlights the visual stored in the attached property when that value is a
			// DrawingVisual, and the hit visual itself otherwise.
			DrawingVisual target = visual.GetValue(VISSIMVisualBuilder.acrt) as DrawingVisual ?? visual;
			VISSIMLinkConnector connector = tag as VISSIMLinkConnector;
			if (connector != null)
			{
				AddHighlightedVisual(target);
				AppState.fai(connector.ID);
				AppState.fai(0);
				return true;
			}
			LinkSegment segment = tag as LinkSegment;
			if (segment == null)
			{
				return false;
			}
			AddHighlightedVisual(target);
			AppState.fai(segment.psz().ID);
			AppState.fai(segment.aexl());
			return true;
		}

		private void RaisePayload(object payload)
		{
			// Copies the delegate to a local first, so a concurrent removal between the null check
			// and the call cannot leave a null being invoked.
			EventHandler<ItemEventArgs> handler = payloadHandler;
			if (handler != null)
			{
				handler(this, new ItemEventArgs(payload));
			}
		}

		public void AddHighlightedVisual(DrawingVisual visual)
		{
			if (visual != null)
			{
				GetOverlayVisuals().Add(visual);
				SetContentVisual(visual);
				GlowEffect effect = new GlowEffect();
				// The effect is frozen before it is assigned.
				effect.Freeze();
				visual.Effect = effect;
			}
		}

		private void OnLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			Focus();
			ProcessPointerClick(e.GetPosition(this));
		}

		/// <summary>
		/// The InteractionManager and hitTester calls run before the enable check. Selection goes
		/// to VisualSelector first, and tag handling runs only if that returns false. Existing
		/// highlights are not cleared here.
		/// </summary>
		internal bool ProcessPointerClick(Point point)
		{
			InteractionManager.frr();
			hitTester.ftk();
			if (!GetHitTestEnabled() || GetCurrentContentVisual() == null)
			{
				return false;
			}
			DrawingVisual hit = hitTester.ftk(this, point, null);
			return TrySelectVisual(hit) || TryHandleVisualTag(hit);
		}

		internal void ResetHitTester()
		{
			hitTester.ftk();
		}

		/// <summary>
		/// If hitTester yields nothing, the method returns false and keeps the current highlights.
		/// Otherwise it removes every glow, empties the overlay list and clears the content visual
		/// before selecting the new hit.
		/// </summary>
		internal bool ResetSelection(bool forward)
		{
			if (!GetHitTestEnabled() || GetCurrentContentVisual() == null)
			{
				return false;
			}
			DrawingVisual hit = hitTester.ftk(forward);
			if (hit == null)
			{
				return false;
			}
			InteractionManager.frr();
			foreach (DrawingVisual overlay in GetOverlayVisuals())
			{
				overlay.Effect = null;
			}
			GetOverlayVisuals().Clear();
			SetContentVisual(null);
			return TrySelectVisual(hit) || TryHandleVisualTag(hit);
		}
	}
}
