// Stand-in for MapControl.Map: a map that the user pans by dragging with the left mouse button
// and zooms with the mouse wheel (MouseWheelZoomDelta levels a notch, about the mouse point).
using System.Windows;
using System.Windows.Input;

namespace MapControl
{
    public class Map : MapBase
    {
        public static readonly DependencyProperty MouseWheelZoomDeltaProperty = DependencyProperty.Register(
            "MouseWheelZoomDelta", typeof(double), typeof(Map), new PropertyMetadata(1.0));

        private Point? dragPoint;

        public double MouseWheelZoomDelta
        {
            get => (double)GetValue(MouseWheelZoomDeltaProperty);
            set => SetValue(MouseWheelZoomDeltaProperty, value);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!e.Handled)
            {
                ZoomMap(e.GetPosition(this), ZoomLevel + MouseWheelZoomDelta * e.Delta / 120.0);
                e.Handled = true;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (!e.Handled && CaptureMouse())
                dragPoint = e.GetPosition(this);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (dragPoint.HasValue)
            {
                dragPoint = null;
                ReleaseMouseCapture();
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            dragPoint = null;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragPoint.HasValue)
            {
                Point position = e.GetPosition(this);
                TranslateMap((Point)(position - dragPoint.Value));
                dragPoint = position;
            }
        }
    }
}
