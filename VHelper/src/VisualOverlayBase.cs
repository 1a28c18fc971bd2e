/*
 * Hosts drawn visuals and turns a click or a keyboard step into a selection. HitTest finds the top
 * visual under a point, and TryHitCachedVisual steps through the hits cached by the last HitTest.
 * Both try VisualHelpers first and then read the visual's Tag. A LinkModel or LaneAssignment tag
 * makes the overlay release the owning visual through the subclass and record the link and lane
 * ids. Those ids go either to AppState, shared by all overlays, or to the instance's own fields.
 * Subclasses must supply CanHitTest and ReleaseVisual.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

public abstract class VisualOverlayBase : FrameworkElement
{
	// Fields
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private DrawingVisual rootVisual;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private EventHandler<PayloadEventArgs2> stateChanged;

	/// <summary>
	/// Holds the visuals that currently carry an effect; ResetSelection and ClearVisuals remove
	/// each effect before emptying the list.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private List<DrawingVisual> visuals = new List<DrawingVisual>();

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool enabled = true;

	/// <summary>
	/// Keeps the hits of the last HitTest so TryHitCachedVisual can step through them; HitTest
	/// clears it before testing again.
	/// </summary>
	private protected readonly HitTestVisuals hitTester = new HitTestVisuals();

	/// <summary>
	/// True by default, so tick and count reads and writes go to AppState unless an overlay opts
	/// out.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool useSharedStorage = true;

	private long ticks;

	private int count;

	// Constructors
	protected VisualOverlayBase()
	{
	}

	// Methods
	private bool TryHandleVisual(DrawingVisual visual)
	{
		// The three callbacks let the helper release a target, zero the stored ids, or raise
		// StateChanged with a payload.
		return VisualHelpers.TryInvokeForVisual(visual, delegate(DrawingVisual target)
		{
			ReleaseVisual(target);
		}, new Action(this.ResetState), delegate(object payload)
		{
			this.RaiseStateChanged(payload);
		});
	}

	private protected virtual HitTestFilterCallback GetHitTestFilter()
	{
		return null;
	}

	private protected abstract bool CanHitTest();

	private protected virtual void ReleaseState(long id)
	{
	}

	public abstract void ReleaseVisual(DrawingVisual visual);

	/// <summary>
	/// The ids are reset only when a root visual was selected, while the visual list is always
	/// emptied.
	/// </summary>
	internal virtual void ResetSelection(DrawingVisual visual)
	{
		bool hasVisual = visual != null;
		if (hasVisual)
		{
			visual.Effect = null;
		}
		bool hasRoot = this.GetRootVisual() != null;
		if (hasRoot)
		{
			this.GetRootVisual().Effect = null;
			this.SetRootVisual(null);
			this.SetTicks(0L);
			this.SetCount(0);
		}
		foreach (DrawingVisual item in this.GetVisuals())
		{
			item.Effect = null;
		}
		this.GetVisuals().Clear();
	}

	public DrawingVisual GetRootVisual()
	{
		return this.rootVisual;
	}

	public void SetRootVisual(DrawingVisual visual)
	{
		this.rootVisual = visual;
	}

	public List<DrawingVisual> GetVisuals()
	{
		return this.visuals;
	}

	public void SetVisuals(List<DrawingVisual> value)
	{
		this.visuals = value;
	}

	public bool GetEnabled()
	{
		return this.enabled;
	}

	public void SetEnabled(bool value)
	{
		this.enabled = value;
	}

	public bool TryAssignTag(DrawingVisual visual)
	{
		LaneAssignment assignment;
		LinkModel link;
		DrawingVisual owner;
		object tag;
		bool isNull = visual == null;
		bool result;
		if (isNull)
		{
			result = false;
		}
		else
		{
			// ReadLocalValue returns DependencyProperty.UnsetValue for an unset Tag, which matches
			// neither tag type, so the method returns false.
			tag = visual.ReadLocalValue(FrameworkElement.TagProperty);
			// The release goes to the visual named by the attached DrawingVisualProperty, falling
			// back to the hit visual itself.
			owner = (visual.GetValue(VHelper.VISSIMVisualBuilder.DrawingVisualProperty) as DrawingVisual) ?? visual;
			link = (tag as LinkModel);
			bool isLink = link != null;
			if (isLink)
			{
				this.ReleaseVisual(owner);
				this.SetTicks(link.ID);
				// A link selection has no lane, so count is zeroed; an assignment stores its lane
				// id in count instead.
				this.SetCount(0);
				this.ReleaseState(link.ID);
				result = true;
			}
			else
			{
				assignment = (tag as LaneAssignment);
				bool notAssignment = assignment == null;
				if (notAssignment)
				{
					result = false;
				}
				else
				{
					this.ReleaseVisual(owner);
					this.SetTicks(assignment.GetLink().ID);
					this.SetCount(assignment.GetLinkId());
					this.ReleaseState(assignment.GetLink().ID);
					result = true;
				}
			}
		}
		return result;
	}

	internal void AddStateChanged(EventHandler<PayloadEventArgs2> handler)
	{
		// Retries the swap until no other thread has replaced the delegate between the read and
		// the write, so concurrent subscriptions are not lost.
		EventHandler<PayloadEventArgs2> current = this.stateChanged;
		EventHandler<PayloadEventArgs2> expected;
		do
		{
			expected = current;
			EventHandler<PayloadEventArgs2> value = (EventHandler<PayloadEventArgs2>)Delegate.Combine(expected, handler);
			current = System.Threading.Interlocked.CompareExchange<EventHandler<PayloadEventArgs2>>(ref this.stateChanged, value, expected);
		}
		while (current != expected);
	}

	internal void RemoveStateChanged(EventHandler<PayloadEventArgs2> handler)
	{
		EventHandler<PayloadEventArgs2> current = this.stateChanged;
		EventHandler<PayloadEventArgs2> expected;
		do
		{
			expected = current;
			EventHandler<PayloadEventArgs2> value = (EventHandler<PayloadEventArgs2>)Delegate.Remove(expected, handler);
			current = System.Threading.Interlocked.CompareExchange<EventHandler<PayloadEventArgs2>>(ref this.stateChanged, value, expected);
		}
		while (current != expected);
	}

	private void RaiseStateChanged(object payload)
	{
		this.stateChanged?.Invoke(this, new PayloadEventArgs2(payload));
	}

	internal bool GetUseSharedStorage()
	{
		return this.useSharedStorage;
	}

	internal void SetUseSharedStorage(bool value)
	{
		this.useSharedStorage = value;
	}

	internal long GetTicks()
	{
		// Switching useSharedStorage copies nothing, so each store keeps whatever it last held.
		return this.GetUseSharedStorage() ? AppState.GetTick() : this.ticks;
	}

	internal void SetTicks(long value)
	{
		bool shared = this.GetUseSharedStorage();
		if (shared)
		{
			AppState.SetTick(value);
		}
		else
		{
			this.ticks = value;
		}
	}

	internal int GetCount()
	{
		return this.GetUseSharedStorage() ? AppState.GetCount() : this.count;
	}

	internal void SetCount(int value)
	{
		bool shared = this.GetUseSharedStorage();
		if (shared)
		{
			AppState.SetCount(value);
		}
		else
		{
			this.count = value;
		}
	}

	internal bool HitTest(Point point)
	{
		// The tooltip and cached hits are cleared first, so even a disabled or failed test leaves
		// no stale list to step through.
		ToolTipManager.Hide();
		this.hitTester.ClearVisuals();
		bool inactive = !this.GetEnabled() || !this.CanHitTest();
		bool result;
		if (inactive)
		{
			result = false;
		}
		else
		{
			bool highlighted = HighlightHelper.HighlightAt(this, point, this.GetHitTestFilter());
			if (highlighted)
			{
				result = true;
			}
			else
			{
				DrawingVisual drawingVisual = this.hitTester.HitTestTopVisual(this, point, this.GetHitTestFilter());
				// The tag is read only when the helper did not handle the visual.
				result = (this.TryHandleVisual(drawingVisual) || this.TryAssignTag(drawingVisual));
			}
		}
		return result;
	}

	internal void ResetHitTester()
	{
		this.hitTester.ClearVisuals();
	}

	internal bool TryHitCachedVisual(bool forward)
	{
		bool inactive = !this.GetEnabled() || !this.CanHitTest();
		bool result;
		if (inactive)
		{
			result = false;
		}
		else
		{
			DrawingVisual drawingVisual = this.hitTester.MoveSelection(forward);
			bool missing = drawingVisual == null;
			if (missing)
			{
				result = false;
			}
			else
			{
				ToolTipManager.Hide();
				// Unlike HitTest, this keeps the cached hits, so repeated calls walk the same
				// list; only effects and the root are cleared.
				this.ClearVisuals();
				result = (this.TryHandleVisual(drawingVisual) || this.TryAssignTag(drawingVisual));
			}
		}
		return result;
	}

	private void ResetState()
	{
		this.SetTicks(0L);
		this.SetCount(0);
	}

	/// <summary>
	/// Unlike ResetSelection, this leaves the root's effect and the stored ids in place.
	/// </summary>
	private protected virtual void ClearVisuals()
	{
		foreach (DrawingVisual item in this.GetVisuals())
		{
			item.Effect = null;
		}
		this.GetVisuals().Clear();
		this.SetRootVisual(null);
	}
}
