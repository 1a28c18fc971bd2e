/*
 * Gives a travel-time measurement in the copy form the network editor works with.
 */
namespace VHelper
{
    public partial class TravelTimeMeasurement
    {
        /// <summary>
        /// Copies the ID, name and both link IDs and positions field by field; the cumulative
        /// positions have no place in the copy.
        /// </summary>
        internal NetworkEditor.TravelTimeData GetTravelTimeDataCollectionMeasurement()
        {
            return new NetworkEditor.TravelTimeData
            {
                id = this.ID,
                name = this.Name,
                startLinkId = this.StartLinkID,
                startPosition = this.StartLinkPos,
                endLinkId = this.EndLinkID,
                endPosition = this.EndLinkPos
            };
        }
    }
}
