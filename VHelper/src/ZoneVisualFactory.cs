/*
 * Builds a map visual for a route set: the zone polygon filled and outlined in the given colour,
 * each link's polyline drawn once, and a marker at every link endpoint. The route set is attached
 * to the visual as its tag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

internal static class ZoneVisualFactory
{
    internal static DrawingVisual CreateZoneVisual( RouteSet routeSet, Color color )
    {
        // Fewer than three points cannot form an area, so no visual is made.
        if ( routeSet == null
             || routeSet.GetZone() == null
             || routeSet.GetZone().Points == null
             || routeSet.GetZone().Points.Count < 3 )
        {
            return null;
        }

        DrawingVisual visual = new DrawingVisual();
        using ( DrawingContext context = visual.RenderOpen() )
        {
            StreamGeometry outline = new StreamGeometry();
            using ( StreamGeometryContext figure = outline.Open() )
            {
                IList<Point> points = routeSet.GetZone().Points;
                // The figure is filled and closed, so the last point joins back to the first
                // without an extra LineTo.
                figure.BeginFigure( points[0], true, true );
                for ( int i = 1; i < points.Count; ++i )
                {
                    figure.LineTo( points[i], true, false );
                }
            }

            // Freezing makes the geometry, brushes and pens immutable, so WPF can render them
            // without tracking changes.
            outline.Freeze();
            // The fill uses alpha 28 of 255 so the map shows through; the border uses 220.
            SolidColorBrush fill = new SolidColorBrush( Color.FromArgb( 28, color.R, color.G, color.B ) );
            Pen border = new Pen( new SolidColorBrush( Color.FromArgb( 220, color.R, color.G, color.B ) ), 3 );
            fill.Freeze();
            border.Freeze();
            context.DrawGeometry( fill, border, outline );

            Pen linkPen = new Pen( Brushes.DarkOrange, 5 );
            linkPen.Freeze();
            // Distinct removes links shared by several endpoints, so no link is drawn twice. A
            // polyline with fewer than two points draws nothing.
            foreach ( LinkGeometry link in routeSet.Links
                         .Select( endpoint => endpoint.Link )
                         .Where( link => link != null )
                         .Distinct() )
            {
                for ( int i = 0; i < link.GetPolyline().Count - 1; ++i )
                {
                    context.DrawLine( linkPen, link.GetPolyline()[i], link.GetPolyline()[i + 1] );
                }
            }

            foreach ( LinkEndpoint endpoint in routeSet.Links )
            {
                // An endpoint whose Direction equals its type's default is drawn green; any other
                // value is drawn red.
                Brush marker = endpoint.Direction == default ? Brushes.LimeGreen : Brushes.Red;
                context.DrawEllipse( marker, new Pen( Brushes.White, 1.5 ), endpoint.GetLocation(), 7, 7 );
            }
        }

        // The route set is stored under the Tag property so it can be read back from the visual,
        // for example after a hit test.
        visual.SetValue( FrameworkElement.TagProperty, routeSet );
        return visual;
    }
}
