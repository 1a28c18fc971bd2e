/*
 * Draws a dashed rubber-band rectangle over an element while the right mouse button is dragged,
 * then removes itself and raises its completion handlers. The rectangle starts at the origin the
 * caller supplies. Mouse moves update the far corner and redraw it, and releasing any button ends
 * the selection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

internal sealed class SelectionRectangleAdorner : Adorner
{
	private UIElement adornedElement;

	private Point origin;

	private Nullable<Point> end;

	private Pen rectanglePen;

	private Func<MouseEventArgs, MouseButtonState> mouseGetMouseButtonState;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private EventHandler selectionCompleted;

	public SelectionRectangleAdorner(UIElement adornedElement, Point origin, Func<MouseEventArgs, MouseButtonState> mouseGetMouseButtonState)
		: base(adornedElement)
	{
		this.adornedElement = adornedElement;
		this.origin = origin;
		this.mouseGetMouseButtonState = mouseGetMouseButtonState;
		Pen val = new Pen(Brushes.LightSlateGray, 1.0);
		val.DashStyle = new DashStyle(new double[1] { 2.0 }, 1.0);
		rectanglePen = val;
	}

	/// <summary>
	/// Captures the mouse on the first right-button move so that drags leaving the element still
	/// arrive here; a move with the right button up releases capture and leaves the corner
	/// unchanged.
	/// </summary>
	protected override void OnMouseMove(MouseEventArgs e)
	{
		if (e.RightButton == MouseButtonState.Pressed)
		{
			if (!IsMouseCaptured)
			{
				CaptureMouse();
			}
			end = e.GetPosition(this);
			InvalidateVisual();
		}
		else if (IsMouseCaptured)
		{
			ReleaseMouseCapture();
		}
		e.Handled = true;
	}

	/// <summary>
	/// Any button release ends the selection: capture is released, the adorner detaches from its
	/// layer if one is found, and the handlers run last.
	/// </summary>
	protected override void OnMouseUp(MouseButtonEventArgs e)
	{
		if (IsMouseCaptured)
		{
			ReleaseMouseCapture();
		}
		AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
		if (adornerLayer != null)
		{
			adornerLayer.Remove(this);
		}
		if (selectionCompleted != null)
		{
			selectionCompleted(this, EventArgs.Empty);
		}
	}

	protected override void OnRender(DrawingContext dc)
	{
		base.OnRender(dc);
		// The transparent full-size fill makes the whole area hit-testable, so mouse events reach
		// this adorner; the rectangle appears only after the first move has set the corner.
		dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
		if (end.HasValue)
		{
			dc.DrawRectangle(Brushes.Transparent, rectanglePen, new Rect(origin, end.Value));
		}
	}

	/// <summary>
	/// Adds the handler with a compare-and-swap loop that retries whenever another thread changed
	/// the delegate in between, so concurrent adds are not lost.
	/// </summary>
	public void AddSelectionCompleted(EventHandler handler)
	{
		EventHandler val = selectionCompleted;
		EventHandler val2;
		do
		{
			val2 = val;
			EventHandler obj = (EventHandler)Delegate.Combine(val2, handler);
			val = Interlocked.CompareExchange(ref selectionCompleted, obj, val2);
		}
		while ((object)val != val2);
	}

	public void RemoveSelectionCompleted(EventHandler handler)
	{
		EventHandler val = selectionCompleted;
		EventHandler val2;
		do
		{
			val2 = val;
			EventHandler obj = (EventHandler)Delegate.Remove(val2, handler);
			val = Interlocked.CompareExchange(ref selectionCompleted, obj, val2);
		}
		while ((object)val != val2);
	}
}
