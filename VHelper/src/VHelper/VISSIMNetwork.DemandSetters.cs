namespace VHelper
{
    // Moved aside unchanged from VISSIMNetwork.ChangeFlags.cs: the built model computes these properties from Demand (VISSIMNetwork.Import.cs), so they have no setter to call.
    public partial class VISSIMNetwork
    {
        private void SetDemandVolumeStartTime(int? value)
        {
            DemandVolumeStartTime = value;
        }

        private void SetDemandVolumeEndTime(int? value)
        {
            DemandVolumeEndTime = value;
        }

        private void SetDemandVolumeCalculatedBySegment(bool value)
        {
            DemandVolumeCalculatedBySegment = value;
        }

        private void SetDemandVolumeIncludesParking(bool value)
        {
            DemandVolumeIncludesParking = value;
        }

        private void SetDemandVolumeWarning(string? value)
        {
            DemandVolumeWarning = value;
        }

        private void SetDemandVolumeUnderstatedLinkIds(IReadOnlyCollection<long> value)
        {
            DemandVolumeUnderstatedLinkIDs = value;
        }

        internal void SetParkingDemand(CountDataSet? value)
        {
            ParkingDemand = value;
        }
    }
}
