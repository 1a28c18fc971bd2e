/*
 * Stands in for the simulator's network objects that the wrappers only read and write attributes
 * on (the evaluation, link behaviour types, driving behaviours, time distributions, vehicle inputs,
 * static routes, relative flows, data collection measurements, lanes, simulation runs): it keeps
 * the attribute values set on it. An object in a container holds its number in attribute No.
 */
using System;
using System.Collections.Generic;

namespace VISSIMLIB.StandIn
{
    public class StandInObject : IEvaluation, ILinkBehaviorType, IDrivingBehavior, ITimeDistribution, IVehicleInput,
        IVehicleRouteStatic, IVehicleCompositionRelativeFlow, IDataCollectionMeasurement, ILane, ISimulationRun
    {
        private readonly Dictionary<string, object> attributes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>An attribute's value; null where it was never set.</summary>
        public object this[string Attribut]
        {
            get
            {
                object value;
                attributes.TryGetValue(Attribut, out value);
                return value;
            }
            set
            {
                attributes[Attribut] = value;
            }
        }
    }
}
