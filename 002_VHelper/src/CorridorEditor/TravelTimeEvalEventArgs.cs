/*
 * Event data for a chosen travel time evaluation row (MainWindow2.OnTravelTimeMeasurementSelected): the
 * measurement's result (TravelTimeEvalResult, whose ID is the travel time measurement's number), set in the
 * constructor and read through GetResult().
 */
using System;
using VHelper;

namespace CorridorEditor
{
    public sealed class TravelTimeEvalEventArgs : EventArgs
    {
        private readonly TravelTimeEvalResult result;

        public TravelTimeEvalEventArgs(TravelTimeEvalResult result)
        {
            this.result = result;
        }

        public TravelTimeEvalResult GetResult()
        {
            return result;
        }
    }
}
