/*
 * Holds one position value as a link ID and a whole-number distance, both zero by default. Neither
 * is checked here, so negative distances are stored as given.
 */
namespace VHelper
{
    /// <summary>
    /// Editovatelný záznam Position pro jeden Connector v jedné routě.
    /// </summary>
    public class RoutePositionOverride
    {
        public RoutePositionOverride() { }

        /// <summary>VISSIM Link ID.</summary>
        public long LinkId { get; set; }

        /// <summary>Požadovaná vzdálenost v metrech od počátku Connectoru.</summary>
        public int DistanceMeters { get; set; }
    }
}
