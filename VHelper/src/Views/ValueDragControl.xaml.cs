/*
 * Draws one float value as a mark on a horizontal axis that runs from Min to Max, with a shaded
 * band for the suggested range RangeMin..RangeMax and a thin mark for DefaultValue. Every
 * dependency property shares one change callback. Once the control is loaded, that callback first
 * runs RefreshVisuals, which sets the label text and mark colour, widens Min or Max and sets the
 * background. It then runs UpdateLayoutVisuals, which places every element from the actual size.
 * Changes made before loading are ignored, so the canvas Loaded handler does the first full pass,
 * and SizeChanged re-runs only the layout step.
 */
namespace Views;

using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;


/// <summary>
/// 数值与建议范围指示控件的交互逻辑
/// </summary>
public sealed partial class RangeSlider : global::System.Windows.Controls.UserControl
{
    public RangeSlider()
    {
        InitializeComponent();
    }

    #region 依赖属性

    /// <summary>
    /// 一次刷新屏幕时赋值给 <see cref="Min"/> 依赖属性
    /// </summary>
    public static readonly global::System.Windows.DependencyProperty MinProperty = global::System.Windows.DependencyProperty.Register(LocalizedStrings.GetString(1924593626), typeof(float), typeof(RangeSlider),
        new global::System.Windows.FrameworkPropertyMetadata(0f, new global::System.Windows.PropertyChangedCallback(OnPropertyChanged)));

    /// <summary>
    /// 一次刷新屏幕时赋值给 <see cref="Max"/> 依赖属性
    /// </summary>
    public static readonly global::System.Windows.DependencyProperty MaxProperty = global::System.Windows.DependencyProperty.Register(LocalizedStrings.GetString(1924593612), typeof(float), typeof(RangeSlider),
        new global::System.Windows.FrameworkPropertyMetadata(0f, new global::System.Windows.PropertyChangedCallback(OnPropertyChanged)));

    /// <summary>
    /// 一次刷新屏幕时赋值给 <see cref="DefaultValue"/> 依赖属性
    /// </summary>
    public static readonly global::System.Windows.DependencyProperty DefaultValueProperty = global::System.Windows.DependencyProperty.Register(LocalizedStrings.GetString(1924593462), typeof(float), typeof(RangeSlider),
        new global::System.Windows.FrameworkPropertyMetadata(0f, new global::System.Windows.PropertyChangedCallback(OnPropertyChanged)));

    /// <summary>
    /// 一次刷新屏幕时赋值给 <see cref="Value"/> 依赖属性
    /// </summary>
    public static readonly global::System.Windows.DependencyProperty ValueProperty = global::System.Windows.DependencyProperty.Register(LocalizedStrings.GetString(1924593443), typeof(float), typeof(RangeSlider),
        new global::System.Windows.FrameworkPropertyMetadata(0f, new global::System.Windows.PropertyChangedCallback(OnPropertyChanged)));

    /// <summary>
    /// 一次刷新屏幕时赋值给 <see cref="RangeMin"/> 依赖属性
    /// </summary>
    public static readonly global::System.Windows.DependencyProperty RangeMinProperty = global::System.Windows.DependencyProperty.Register(LocalizedStrings.GetString(1924552775), typeof(float), typeof(RangeSlider),
        new global::System.Windows.FrameworkPropertyMetadata(float.NegativeInfinity, new global::System.Windows.PropertyChangedCallback(OnPropertyChanged)));

    /// <summary>
    /// 一次刷新屏幕时赋值给 <see cref="RangeMax"/> 依赖属性
    /// </summary>
    public static readonly global::System.Windows.DependencyProperty RangeMaxProperty = global::System.Windows.DependencyProperty.Register(LocalizedStrings.GetString(1924553140), typeof(float), typeof(RangeSlider),
        new global::System.Windows.FrameworkPropertyMetadata(float.PositiveInfinity, new global::System.Windows.PropertyChangedCallback(OnPropertyChanged)));

    /// <summary>
    /// 一次刷新屏幕时赋值给 <see cref="RangeMinExclusive"/> 依赖属性
    /// </summary>
    public static readonly global::System.Windows.DependencyProperty RangeMinExclusiveProperty = global::System.Windows.DependencyProperty.Register(LocalizedStrings.GetString(1924553117), typeof(bool), typeof(RangeSlider),
        new global::System.Windows.FrameworkPropertyMetadata(false, new global::System.Windows.PropertyChangedCallback(OnPropertyChanged)));

    #endregion

    #region 属性

    /// <summary>
    /// 该编辑框最小值
    /// </summary>
    public float Min
    {
        get
        {
            return (float)GetValue(MinProperty);
        }
        set
        {
            SetValue(MinProperty, value);
        }
    }

    /// <summary>
    /// 该编辑框最大值
    /// </summary>
    public float Max
    {
        get
        {
            return (float)GetValue(MaxProperty);
        }
        set
        {
            SetValue(MaxProperty, value);
        }
    }

    /// <summary>
    /// 默认值，当前值与之不同时背景高亮
    /// </summary>
    public float DefaultValue
    {
        get
        {
            return (float)GetValue(DefaultValueProperty);
        }
        set
        {
            SetValue(DefaultValueProperty, value);
        }
    }

    /// <summary>
    /// 当前属性值
    /// </summary>
    public float Value
    {
        get
        {
            return (float)GetValue(ValueProperty);
        }
        set
        {
            SetValue(ValueProperty, value);
        }
    }

    /// <summary>
    /// 建议值最小值
    /// </summary>
    public float RangeMin
    {
        get
        {
            return (float)GetValue(RangeMinProperty);
        }
        set
        {
            SetValue(RangeMinProperty, value);
        }
    }

    /// <summary>
    /// 建议值最小值是否为开端点
    /// </summary>
    public bool RangeMinExclusive
    {
        get
        {
            return (bool)GetValue(RangeMinExclusiveProperty);
        }
        set
        {
            SetValue(RangeMinExclusiveProperty, value);
        }
    }

    /// <summary>
    /// 建议值最大值
    /// </summary>
    public float RangeMax
    {
        get
        {
            return (float)GetValue(RangeMaxProperty);
        }
        set
        {
            SetValue(RangeMaxProperty, value);
        }
    }

    #endregion



    private static void OnPropertyChanged(global::System.Windows.DependencyObject a, global::System.Windows.DependencyPropertyChangedEventArgs b)
    {
        // Changes made before the control is loaded are dropped, and OnCanvasLoaded draws the
        // first time. RefreshVisuals may itself set Min or Max, which re-enters this callback
        // once. The second pass finds the bounds already widened and changes nothing more.
        if (a is not RangeSlider aArrow || !aArrow.IsLoaded)
        {
            return;
        }

        // RefreshVisuals runs first because it may widen Min and Max, and it sets the label text
        // that the layout pass then measures.
        aArrow.RefreshVisuals();

        aArrow.UpdateLayoutVisuals();
    }

    private void OnCanvasLoaded(object sender, global::System.Windows.RoutedEventArgs e)
    {
        RefreshVisuals();

        UpdateLayoutVisuals();
    }

    /// <summary>
    /// 手动刷新内部界面
    /// </summary>
    public void RefreshVisuals()
    {
        ValueLabel.Text = FormatHelpers.FormatPlaceholders(Value, 2);

        bool rangeMinFinite = IsFinite(RangeMin);
        bool rangeMaxFinite = IsFinite(RangeMax);
        // The colour is decided only when at least one suggested bound is finite. Otherwise the
        // stroke keeps the XAML DarkGreen or whatever colour an earlier call set.
        if (rangeMinFinite || rangeMaxFinite)
        {
            // An infinite bound compares naturally, so an open side never excludes a value.
            // Example: RangeMin 0 exclusive, RangeMax 10 gives Value 0 out (IndianRed), 10 in
            // (DarkGreen) and 10.5 out. A NaN Value fails every comparison and counts as out.
            bool inRange = Value <= RangeMax && (RangeMinExclusive ? Value > RangeMin : Value >= RangeMin);
            if (inRange)
            {
                ValueMarkLine.Stroke = global::System.Windows.Media.Brushes.DarkGreen;
            }
            else
            {
                ValueMarkLine.Stroke = global::System.Windows.Media.Brushes.IndianRed;
            }
        }
        // Widening the axis keeps the whole suggested band visible; for example, Max 10 with
        // RangeMax 20 makes Max 20. Bounds are only ever widened here, never narrowed.
        if (rangeMaxFinite && RangeMax > Max)
        {
            Max = RangeMax;
        }
        if (rangeMinFinite && RangeMin < Min)
        {
            Min = RangeMin;
        }
        // With only a lower suggested bound, the axis end is pulled out to reach Value. Example:
        // Max 10, RangeMin 2, RangeMax infinite and Value 15 gives Max 15.
        if (rangeMinFinite && !rangeMaxFinite && IsFinite(Value) && Value > Max)
        {
            Max = Value;
        }
        // The background turns light yellow when IsNearSingle, given 0.01, does not report Value
        // as near DefaultValue. This marks a value that differs from its default.
        if (FloatingPointExtensions.IsNearSingle(Value, DefaultValue, 0.01f))
        {
            Background = global::System.Windows.SystemColors.WindowBrush;
        }
        else
        {
            Background = global::System.Windows.Media.Brushes.LightYellow;
        }
    }

    private void UpdateLayoutVisuals()
    {
        // Before the first layout the size is zero, so the pass returns here. OnCanvasSizeChanged
        // calls it again once a real size exists.
        if (ActualHeight <= 0 || ActualWidth <= 0)
        {
            return;
        }

        // Marks run from 0.3 to 0.7 of the height, plus this extra space on each end. For height
        // 30 the space is 2, so marks span y 7 to 23 while the band spans 9 to 21.
        double Value_Space = ActualHeight * 0.2 / 3;
        int GDI_LabelPadding = 2;
        AxisLine.Y2 = AxisLine.Y1 = ActualHeight / 2;
        AxisLine.X1 = 0;
        AxisLine.X2 = ActualWidth;

        double min = Min, max = Max, range = max - min;
        // A span that is not positive or not finite cannot be mapped to pixels, so every element
        // is hidden. The default Min = Max = 0 lands here.
        if (!IsFinite(min) || !IsFinite(max) || !IsFinite(range) || range <= 0)
        {
            AxisLine.Visibility = global::System.Windows.Visibility.Collapsed;
            DefaultMarkLine.Visibility = global::System.Windows.Visibility.Collapsed;
            ValueMarkLine.Visibility = global::System.Windows.Visibility.Collapsed;
            ValueLabel.Visibility = global::System.Windows.Visibility.Collapsed;
            RangeRectangle.Visibility = global::System.Windows.Visibility.Collapsed;
            return;
        }

        AxisLine.Visibility = global::System.Windows.Visibility.Visible;

        if (IsFinite((double)DefaultValue))
        {
            DefaultMarkLine.Visibility = global::System.Windows.Visibility.Visible;
            // Maps [min, max] linearly onto [0, ActualWidth]; for example, min 0, max 10, width
            // 200 and DefaultValue 4 give x 80. A value outside the span lands off the canvas,
            // since it is not clamped.
            double pos_new = (DefaultValue - min) / range * ActualWidth;
            DefaultMarkLine.X2 = DefaultMarkLine.X1 = pos_new;
            DefaultMarkLine.Y1 = ActualHeight * 0.3 - Value_Space;
            DefaultMarkLine.Y2 = ActualHeight * 0.7 + Value_Space;
        }
        else
        {
            DefaultMarkLine.Visibility = global::System.Windows.Visibility.Collapsed;
        }

        if (IsFinite(Value))
        {
            ValueMarkLine.Visibility = global::System.Windows.Visibility.Visible;
            ValueLabel.Visibility = global::System.Windows.Visibility.Visible;

            // Uses the same mapping as the default mark, so Value 2.5 on 0..10 over 200 pixels
            // gives x 50.
            double pos = (Value - min) / range * ActualWidth;
            ValueMarkLine.X2 = ValueMarkLine.X1 = pos;
            ValueMarkLine.Y1 = ActualHeight * 0.3 - Value_Space;
            ValueMarkLine.Y2 = ActualHeight * 0.7 + Value_Space;
            var textSize = DrawingHelper.MeasureTextBlock(ValueLabel);
            // The label is centred horizontally on the mark. Its vertical centre sits
            // GDI_LabelPadding pixels above the canvas top, so the label extends above the canvas.
            ValueLabel.SetValue(global::System.Windows.Controls.Canvas.LeftProperty, pos - textSize.Width / 2);
            ValueLabel.SetValue(global::System.Windows.Controls.Canvas.TopProperty, -textSize.Height / 2 - GDI_LabelPadding);
        }
        else
        {
            ValueMarkLine.Visibility = global::System.Windows.Visibility.Collapsed;
            ValueLabel.Visibility = global::System.Windows.Visibility.Collapsed;
        }

        // The band is hidden when no bound is finite or when the bounds are inverted. A NaN bound
        // fails IsFinite and is treated as open.
        if ((!IsFinite(RangeMin) && !IsFinite(RangeMax)) || RangeMax < RangeMin)
        {
            RangeRectangle.Visibility = global::System.Windows.Visibility.Collapsed;
        }
        else
        {
            RangeRectangle.Visibility = global::System.Windows.Visibility.Visible;
            RangeRectangle.Height = ActualHeight * 0.4;

            // Each finite bound is clamped into [min, max], and an open side uses the axis end.
            // Example: axis 0..10, RangeMin -5 and RangeMax 4 give a band of 0..4, which is 80
            // pixels wide on a 200-pixel canvas and starts at x 0.
            var range_min = IsFinite(RangeMin) ? Math.Max(min, Math.Min(max, RangeMin)) : min;
            var range_max = IsFinite(RangeMax) ? Math.Max(min, Math.Min(max, RangeMax)) : max;
            RangeRectangle.Width = Math.Max(0, range_max - range_min) / range * ActualWidth;
            RangeRectangle.SetValue(global::System.Windows.Controls.Canvas.TopProperty, ActualHeight * 0.3);
            var pos_start = (range_min - min) / range * ActualWidth;
            RangeRectangle.SetValue(global::System.Windows.Controls.Canvas.LeftProperty, pos_start);
        }
    }

    /// <summary>
    /// A resize changes only positions, so the text, colour and bounds from RefreshVisuals stay as
    /// they are.
    /// </summary>
    private void OnCanvasSizeChanged(object sender, global::System.Windows.SizeChangedEventArgs e)
    {
        UpdateLayoutVisuals();
    }

    /// <summary>
    /// Takes a double so that float arguments widen exactly; infinities and NaN keep their meaning
    /// after widening.
    /// </summary>
    private static bool IsFinite(double a)
    {
        return !double.IsNaN(a) && !double.IsInfinity(a);
    }
}
