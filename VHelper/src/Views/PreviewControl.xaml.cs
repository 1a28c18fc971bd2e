/*
 * Shows a chart built from either a data source or a visual source, drawing it through drawHost
 * and sizing the control to fit it. The Show methods store one source and its index and then call
 * RenderLayout. RenderLayout builds a ChartBuilder for the current width and DPI, hands its visual
 * to drawHost and sets Height from the chart. Width changes restart an 80 ms timer, so a burst of
 * resizes leads to a single rebuild. ResetPreview drops the source and shows an empty visual.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Views
{
    public sealed partial class PreviewControl
    {
        private ChartBuilder layout;
        private GridCellIndex dataSource;
        private VisualSource visualSource;
        private int index;
        /// <summary>
        /// ActualWidth at the last build; a new width within 0.5 of it does not schedule a redraw.
        /// </summary>
        private double lastWidth;
        private readonly System.Windows.Threading.DispatcherTimer redrawTimer;

        public PreviewControl()
        {
            InitializeComponent();

            // The converter is created once and kept in a static field, so every instance of the
            // control shares it.
            drawHost.Owner = SharedState.cachedConverter
                ?? (SharedState.cachedConverter = new TooltipProvider(SharedState.instance.Convert));

            drawHost.SetEnabled(false);

            redrawTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(80)
            };

            redrawTimer.Tick += LPLBRedrawTimerTick;
            SizeChanged += LPLBSizeChanged;

            Loaded += LPLBLoaded;
            Unloaded += LPLBUnloaded;
        }

        public ChartBuilder GetLayout()
        {
            return layout;
        }

        private void SetLayout(ChartBuilder a)
        {
            layout = a;
        }

        private bool HasSource()
        {
            // At most one source is set at a time, because each Show method clears the other one.
            return dataSource != null || visualSource != null;
        }

        public bool ShowDataSource(GridCellIndex a, int b)
        {
            dataSource = a;
            visualSource = null;
            index = b;

            return RenderLayout();
        }
        
        public bool ShowVisualSource(VisualSource a, int b)
        {
            dataSource = null;
            visualSource = a;
            index = b;

            return RenderLayout();
        }
        
        internal bool RenderLayout()
        {
            // Stopping the timer keeps a pending resize tick from rebuilding the chart a second
            // time.
            redrawTimer.Stop();

            if (!HasSource())
                return false;

            double d;
            double e;

            try
            {
                // A 10 px margin is removed from the width, so a width of 500 gives 490. Before
                // layout, ActualWidth is 0 and the width falls back to 640.
                d = ActualWidth > 0 ? ActualWidth - 10 : 640;
                e = VisualTreeHelper.GetDpi(this).PixelsPerDip;

                SetLayout(dataSource != null
                    ? new ChartBuilder(dataSource, index, d, e)
                    : new ChartBuilder(visualSource, index, d, e));

                // The raw ActualWidth is stored, not d, so the resize handler compares like with
                // like.
                lastWidth = ActualWidth;

                drawHost.SetScale(1);
                drawHost.SetVisual(GetLayout().Visual());

                // A chart height of 200 gives a control height of 210.
                Height = GetLayout().ChartHeight() + 10;

                ClearEffects(null);
                return true;
            }
            catch (Exception f)
            {
                // Any failure while building or drawing is shown in an error dialog owned by the
                // window, and the method returns false.
                MessageDialogs.ShowError(Window.GetWindow(this), f.Message);
                return false;
            }
        }

        internal void ResetPreview()
        {
            redrawTimer.Stop();

            dataSource = null;
            visualSource = null;
            SetLayout(null);

            // The empty preview keeps a fixed height of 110.
            Height = 110;

            drawHost.SetScale(1);
            drawHost.SetVisual(new DrawingVisual());

            ClearEffects(null);
        }

        // Suppression des effets visuels
        public void ClearEffects(DrawingVisual v)
        {
            if (v != null)
                v.Effect = null;

            if (drawHost.GetRootVisual() != null)
                drawHost.GetRootVisual().Effect = null;

            // Effects are removed from each listed visual before the list is emptied.
            foreach (DrawingVisual k in drawHost.GetVisuals())
                k.Effect = null;

            drawHost.GetVisuals().Clear();

            drawHost.SetRootVisual(null);
        }

        private void LPLBRedrawTimerTick(
            object sender,
            EventArgs e)
        {
            // Stopping here makes the timer fire only once per resize burst.
            redrawTimer.Stop();
            RenderLayout();
        }

        private void LPLBSizeChanged(
            object sender,
            SizeChangedEventArgs e)
        {
            // A redraw is scheduled only for a real change in width while a source is present.
            if (e.WidthChanged &&
                ActualWidth > 0 &&
                Math.Abs(ActualWidth - lastWidth) > 0.5 &&
                HasSource())
            {
                // Stop followed by Start restarts the interval, so the rebuild runs 80 ms after
                // the last resize.
                redrawTimer.Stop();
                redrawTimer.Start();
            }
        }

        private void LPLBLoaded(
            object sender,
            RoutedEventArgs e)
        {
            // The chart is rebuilt on load because the width may have changed while the control
            // was detached.
            if (HasSource())
                RenderLayout();
        }

        private void LPLBUnloaded(
            object sender,
            RoutedEventArgs e)
        {
            redrawTimer.Stop();
        }

        private sealed partial class SharedState
        {
            public static TooltipProvider cachedConverter;
            public static readonly SharedState instance = new SharedState();
        }
    }
}
