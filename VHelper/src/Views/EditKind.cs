/*
 * The kind of point object the network map places or edits on a link; None when no such edit is on.
 * The letter names a..k are the same kinds under the names another version of the map view uses.
 */
namespace Views
{
    public enum EditKind
    {
        None,
        StopSign,
        SignalHead,
        DesiredSpeed,
        ReducedSpeedArea,
        Detector,
        QueueCounter,
        DataCollectionPoint,
        ParkingLot,
        BusStop,
        VehicleAttribute,
        PavementMarking,
        a = StopSign,
        b = SignalHead,
        c = DesiredSpeed,
        d = ReducedSpeedArea,
        e = Detector,
        f = QueueCounter,
        g = DataCollectionPoint,
        h = ParkingLot,
        i = BusStop,
        j = VehicleAttribute,
        k = PavementMarking
    }
}
