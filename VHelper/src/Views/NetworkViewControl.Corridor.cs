/*
 * The part of the network view the corridor analysis window asks for when it zooms to a zone: the
 * area the scroll viewer shows, given in content coordinates (the space of GetContentBounds and
 * TryZoomToBounds).
 */
using System;
using System.Windows;

namespace Views
{
    public sealed partial class NetworkViewControl
    {
        /// <summary>
        /// The visible part of the content, in content coordinates. Empty while the view has no
        /// content or layout has not produced usable sizes.
        /// </summary>
        internal Rect GetViewportBounds()
        {
            if (zoomableCanvas == null || scrollViewer == null || zoomableCanvas.IsContentEmpty())
            {
                return Rect.Empty;
            }
            Rect contentBounds = zoomableCanvas.GetContentBounds();
            Size contentSize = zoomableCanvas.GetContentSize();
            double canvasWidth = zoomableCanvas.ActualWidth;
            double canvasHeight = zoomableCanvas.ActualHeight;
            double viewportWidth = (scrollViewer.ViewportWidth > 0.0) ? scrollViewer.ViewportWidth : scrollViewer.ActualWidth;
            double viewportHeight = (scrollViewer.ViewportHeight > 0.0) ? scrollViewer.ViewportHeight : scrollViewer.ActualHeight;
            if (contentBounds.IsEmpty || contentSize.Width <= 0.0 || contentSize.Height <= 0.0 || canvasWidth <= 0.0 || canvasHeight <= 0.0 || viewportWidth <= 0.0 || viewportHeight <= 0.0)
            {
                return Rect.Empty;
            }
            // Canvas units per content unit on each axis at the current scale.
            double unitsX = canvasWidth / contentSize.Width;
            double unitsY = canvasHeight / contentSize.Height;
            double left = contentBounds.Left + scrollViewer.HorizontalOffset / unitsX;
            double top = contentBounds.Top + scrollViewer.VerticalOffset / unitsY;
            double width = Math.Min(viewportWidth, canvasWidth) / unitsX;
            double height = Math.Min(viewportHeight, canvasHeight) / unitsY;
            return new Rect(left, top, width, height);
        }
    }
}
