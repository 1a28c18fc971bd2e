// Stand-in for MapControl.ViewportChangedEventArgs: raised by a map after its centre, zoom level,
// heading or size changed.
using System;

namespace MapControl
{
    public class ViewportChangedEventArgs : EventArgs { }
}
