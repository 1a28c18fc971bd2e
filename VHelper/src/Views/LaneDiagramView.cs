/*
 * The lane diagram element, moved here from NetworkBrowserControl.RowsAndAssigners.cs so that the network view
 * control builds apart from the browser control; SetHighlightedVisual was written from its caller
 * and the hit-test result is read as a PointHitTestResult.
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
  /// <summary>
  /// Hosts exactly one DrawingVisual as its only visual child. Measuring shifts the content so its
  /// top-left corner sits at (5, 5), then scales it, and the reported size includes a 10-unit
  /// margin.
  /// </summary>
  public sealed class LaneDiagramView : VisualOverlayBase
  {
    public TooltipProvider Owner;

    private DrawingVisual visual = new DrawingVisual();

    private readonly VisualHitTester visualHitTester = new VisualHitTester();

    private double scale = 1.0;

    public LaneDiagramView()
    {
      this.MouseLeftButtonDown += this.HandleMouseLeftButtonDown;
      this.Focusable = true;
      this.ClipToBounds = true;
      this.HorizontalAlignment = HorizontalAlignment.Center;
      this.VerticalAlignment = VerticalAlignment.Center;
    }

    /// <summary>
    /// Combines the visual's own content with its descendants. An empty result, or an exception
    /// while reading the bounds, yields a 100 × 100 placeholder.
    /// </summary>
    public Rect GetContentBounds()
    {
      try
      {
        Rect rect = this.visual.ContentBounds;
        rect.Union(this.visual.DescendantBounds);
        bool isEmpty = rect.IsEmpty;
        Rect result;
        if (isEmpty)
        {
          result = new Rect(0.0, 0.0, 100.0, 100.0);
        }
        else
        {
          result = rect;
        }
        return result;
      }
      catch (Exception ex)
      {
        return new Rect(0.0, 0.0, 100.0, 100.0);
      }
    }

    public bool IsContentEmpty()
    {
      bool result;
      try
      {
        Rect rect = this.visual.ContentBounds;
        rect.Union(this.visual.DescendantBounds);
        bool isEmpty = rect.IsEmpty;
        if (isEmpty)
        {
          result = true;
        }
        else
        {
          result = false;
        }
      }
      catch
      {
        result = true;
      }
      return result;
    }

    /// <summary>
    /// The added 10 is a 5-unit margin on each side, matching the unscaled size computed in
    /// MeasureOverride.
    /// </summary>
    public Size GetContentSize()
    {
      try
      {
        Rect rect = this.visual.ContentBounds;
        rect.Union(this.visual.DescendantBounds);
        bool isEmpty = rect.IsEmpty;
        Size result;
        if (isEmpty)
        {
          result = new Size(100.0, 100.0);
        }
        else
        {
          result = new Size(rect.Width + 10.0, rect.Height + 10.0);
        }
        return result;
      }
      catch (Exception ex)
      {
        return new Size(100.0, 100.0);
      }
    }

    /// <summary>
    /// Passing the current visual does nothing. Otherwise hit-test state is cleared first, so no
    /// selection points into the old drawing, then the old child is removed before the new one is
    /// added.
    /// </summary>
    public void SetVisual(DrawingVisual a)
    {
      bool flag = this.visual != a;
      if (flag)
      {
        this.hitTester.ClearVisuals();
        this.visualHitTester.ClearSelection();
        base.RemoveVisualChild(this.visual);
        this.visual = a;
        base.AddVisualChild(this.visual);
        base.InvalidateMeasure();
      }
    }

    public DrawingVisual GetVisual()
    {
      return this.visual;
    }

    /// <summary>
    /// Takes the highlight off the visual that carries it and puts it on the given one; null
    /// leaves nothing highlighted.
    /// </summary>
    internal void SetHighlightedVisual(DrawingVisual a)
    {
      this.ResetSelection(null);
      this.ReleaseVisual(a);
    }

    /// <summary>
    /// Invalidates the measure because MeasureOverride is where the scale is applied to the
    /// transform.
    /// </summary>
    public void SetScale(double a)
    {
      this.scale = a;
      base.InvalidateMeasure();
    }

    public double GetScale()
    {
      return this.scale;
    }

    protected override int VisualChildrenCount
    {
      get
      {
        return 1;
      }
    }

    /// <summary>
    /// Capped at 1, so the view only ever shrinks to fit. Example: content 410 × 210 in an area 205
    /// × 420 gives ratios 0.5 and 2, so the scale becomes 0.5. GetContentSize never returns zero,
    /// which keeps the division finite.
    /// </summary>
    internal void FitToSize(Size a)
    {
      Size size = this.GetContentSize();
      double num = a.Height / size.Height;
      double num2 = a.Width / size.Width;
      this.SetScale(Math.Min(1.0, Math.Min(num2, num)));
    }

    protected override Size ArrangeOverride(Size a)
    {
      return base.ArrangeOverride(a);
    }

    protected override Visual GetVisualChild(int a)
    {
      return this.visual;
    }

    /// <summary>
    /// Translate is applied before Scale, so the 5-unit margin is scaled too. Example: bounds at
    /// (20, 30), 100 × 50 wide, at scale 2, shift by (−15, −25), double, and report 220 × 120.
    /// Empty content reports 8 × 8 and leaves the transform unchanged.
    /// </summary>
    protected override Size MeasureOverride(Size a)
    {
      Rect rect = this.visual.ContentBounds;
      rect.Union(this.visual.DescendantBounds);
      bool isEmpty = rect.IsEmpty;
      Size result;
      if (isEmpty)
      {
        result = new Size(8.0, 8.0);
      }
      else
      {
        Matrix value = default(Matrix);
        value.Translate(-rect.Left + 5.0, -rect.Top + 5.0);
        value.Scale(this.scale, this.scale);
        this.visual.Transform = new MatrixTransform(value);
        result = new Size((rect.Width + 10.0) * this.scale, (rect.Height + 10.0) * this.scale);
      }
      return result;
    }

    /// <summary>
    /// Passing nulls hides any tooltip still showing when the pointer leaves.
    /// </summary>
    protected override void OnMouseLeave(MouseEventArgs a)
    {
      base.OnMouseLeave(a);
      ToolTipManager.Show(null, null, null);
    }

    /// <summary>
    /// The owner is passed only when something is under the pointer, so empty areas clear the
    /// tooltip.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs a)
    {
      base.OnMouseMove(a);
      object obj = this.HitTestVisual(a.GetPosition(this));
      ToolTipManager.Show((obj == null) ? null : this.Owner, obj, null);
    }

    /// <summary>
    /// A miss, or a hit on something other than a DrawingVisual, reaches the tester as null.
    /// </summary>
    internal object HitTestVisual(Point a)
    {
      PointHitTestResult pointHitTestResult = VisualTreeHelper.HitTest(this, a) as PointHitTestResult;
      DrawingVisual drawingVisual = ((pointHitTestResult != null) ? pointHitTestResult.VisualHit : null) as DrawingVisual;
      return this.visualHitTester.HitTest(drawingVisual, this, a);
    }

    private protected override bool CanHitTest()
    {
      return this.GetVisual() != null;
    }

    /// <summary>
    /// A null visual is ignored. The visual is added to the collection only if it is absent, which
    /// avoids duplicates, and the effect is frozen before it is assigned.
    /// </summary>
    public override void ReleaseVisual(DrawingVisual a)
    {
      bool flag = a != null;
      if (flag)
      {
        bool flag2 = !base.GetVisuals().Contains(a);
        if (flag2)
        {
          base.GetVisuals().Add(a);
        }
        this.SetRootVisual(a);
        PixelShaderEffect effect = new PixelShaderEffect();
        effect.Freeze();
        a.Effect = effect;
      }
    }

    /// <summary>
    /// Takes focus, which the constructor's Focusable setting allows, so keyboard input goes to
    /// this view after a click.
    /// </summary>
    private void HandleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      base.OnMouseLeftButtonDown(e);
      this.Focus();
      this.HitTest(e.GetPosition(this));
    }
  }

}
