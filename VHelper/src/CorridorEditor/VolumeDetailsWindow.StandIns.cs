/*
 * Stand-in for the table rows moved aside in VolumeDetailsWindow.Aside.cs. Until its body builds, the
 * window shows the table's columns and status text without rows. When VolumeDetailsWindow.Aside.cs
 * builds, this file goes.
 */
using System.Collections.Generic;
using System.Data;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class VolumeDetailsWindow
    {
        static partial void AddLinkRows( DataTable table , VISSIMNetwork network , IReadOnlyCollection< VISSIMVehicleType > vehTypes
            , bool isBySegment , bool isBlankSegmentResult , string unitD );
    }
}
