// Stand-in for MapControl.Location: a geographic position in degrees.
using System;

namespace MapControl
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        /// <summary>The same longitude brought into -180 (inclusive) to 180 (exclusive), e.g. 190 gives -170.</summary>
        public static double NormalizeLongitude(double longitude)
        {
            if (longitude >= -180.0 && longitude < 180.0)
                return longitude;
            double wrapped = (longitude + 180.0) % 360.0;
            return (wrapped < 0.0 ? wrapped + 360.0 : wrapped) - 180.0;
        }
    }
}
