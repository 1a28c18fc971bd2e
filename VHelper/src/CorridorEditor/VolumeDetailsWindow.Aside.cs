/*
 * Moved aside unchanged from VolumeDetailsWindow.cs (BuildTable): the rows of the vehicle-input table.
 * They come from DemandReportBuilder.LinkRows, which stands only in the moved-aside
 * src/DemandReportBuilder.DemandRows.cs (its row sequence stands nowhere and its columns tell no one reading).
 * Out of the build; VolumeDetailsWindow.StandIns.cs holds its stand-in. When DemandReportBuilder.DemandRows.cs
 * builds, this file comes in and the stand-in file goes.
 */
using System.Collections.Generic;
using System.Data;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class VolumeDetailsWindow
    {
        static partial void AddLinkRows( DataTable table , VISSIMNetwork network , IReadOnlyCollection< VISSIMVehicleType > vehTypes
            , bool isBySegment , bool isBlankSegmentResult , string unitD )
        {
            foreach( var v in DemandReportBuilder.LinkRows( network , isBySegment , false ) ) {
                var row = table.NewRow();
                row[StringTable.Lookup( 114319286 )] = v.ID;
                row[StringTable.Lookup( 114315841 )] = v.Name;
                row[StringTable.Lookup( 114299389 )] = v.GetTotal();
                foreach( var t in vehTypes )
                    row[ VehicleTypeColumnName( t ) ] = v.GetVolumesByType().TryGetValue( t.ID, out var val ) ? val : 0;

                if( isBySegment ) {
                    row[StringTable.Lookup( 114302550 )] = v.GetOrder()!.Value;
                    if( v.Start != null ) row[StringTable.Lookup( 114299367 ) + unitD + StringTable.Lookup( 114318631 )] = v.Start.Value;
                    if( v.End != null ) row[StringTable.Lookup( 114299369 ) + unitD + StringTable.Lookup( 114318631 )] = v.End.Value;
                    row[StringTable.Lookup( 114302898 )] = v.GetStartLabel();
                    row[StringTable.Lookup( 114302859 )] = v.GetEndLabel();
                }

                table.Rows.Add( row );
            }
        }
    }
}
