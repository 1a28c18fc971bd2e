/*
 * Lets the user drag a rectangle on a canvas while selection mode is on (Show): the rectangle shape
 * follows the drag, and on release the dragged area is handed to the area handlers. A right click or
 * an empty drag ends the mode through the end handlers instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Views
{
    internal sealed class RectangleSelector
    {
        private readonly Canvas canvas;
        private readonly Rectangle rectangle;
        private readonly Func<Point, Point> clamp;
        private Action<Rect> areaSelected;
        private Action<bool> selectionEnded;
        private bool isSelecting;
        private Point? start;

        public RectangleSelector(Canvas canvas, Rectangle rectangle, Func<Point, Point> clamp)
        {
            this.canvas = canvas;
            this.rectangle = rectangle;
            this.clamp = clamp;
            rectangle.Visibility = Visibility.Collapsed;
            canvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
            canvas.MouseMove += OnMouseMove;
            canvas.MouseLeftButtonUp += OnMouseLeftButtonUp;
            canvas.MouseRightButtonUp += OnMouseRightButtonUp;
        }

        public void AddActiveChanged(Action<Rect> handler)
        {
            areaSelected += handler;
        }

        public void AddActiveChanged(Action<bool> handler)
        {
            selectionEnded += handler;
        }

        public bool IsSelecting()
        {
            return isSelecting;
        }

        public void Show()
        {
            isSelecting = true;
            canvas.Cursor = Cursors.Cross;
        }

        public void Hide()
        {
            isSelecting = false;
            start = null;
            rectangle.Visibility = Visibility.Collapsed;
            canvas.Cursor = null;
            if (canvas.IsMouseCaptured)
            {
                canvas.ReleaseMouseCapture();
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!isSelecting)
            {
                return;
            }
            start = clamp(e.GetPosition(canvas));
            UpdateRectangle(start.Value);
            rectangle.Visibility = Visibility.Visible;
            canvas.CaptureMouse();
            e.Handled = true;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (isSelecting && start.HasValue)
            {
                UpdateRectangle(clamp(e.GetPosition(canvas)));
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!isSelecting || !start.HasValue)
            {
                return;
            }
            Rect area = new Rect(start.Value, clamp(e.GetPosition(canvas)));
            start = null;
            rectangle.Visibility = Visibility.Collapsed;
            canvas.ReleaseMouseCapture();
            e.Handled = true;
            if (area.Width > 0.0 && area.Height > 0.0)
            {
                areaSelected?.Invoke(area);
            }
            else
            {
                selectionEnded?.Invoke(true);
            }
        }

        private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!isSelecting)
            {
                return;
            }
            e.Handled = true;
            selectionEnded?.Invoke(true);
        }

        private void UpdateRectangle(Point current)
        {
            Rect area = new Rect(start.Value, current);
            Canvas.SetLeft(rectangle, area.X);
            Canvas.SetTop(rectangle, area.Y);
            rectangle.Width = area.Width;
            rectangle.Height = area.Height;
        }
    }
}
