/*
 * Stands in for the simulator's object containers (the network's simulation runs, links,
 * link behaviour types, driving behaviours, time and speed distributions, data collection
 * measurements, vehicle compositions and their relative flows, vehicle inputs, routing decisions
 * and their routes, and a link's lanes): a list of objects found by their number (attribute No).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VISSIMLIB.StandIn
{
    public class StandInContainer : ISimulationRunContainer, ILinkContainer, ILinkBehaviorTypeContainer, IDrivingBehaviorContainer,
        ITimeDistributionContainer, IDesSpeedDistributionContainer, ISpeedDistributionContainer, IDataCollectionMeasurementContainer,
        IVehicleCompositionContainer, IVehicleCompositionRelativeFlowContainer, IVehicleInputContainer,
        IVehicleRoutingDecisionStaticContainer, IVehicleRouteStaticContainer, ILaneContainer
    {
        private readonly List<StandInObject> items = new List<StandInObject>();

        internal StandInObject Insert(object key, StandInObject item)
        {
            item["No"] = Convert.ToInt64(key);
            items.Add(item);
            return item;
        }

        /// <summary>The object with number key; a missing one throws, as the simulator reports an error.</summary>
        private StandInObject Item(object key)
        {
            object no = Convert.ToInt64(key);
            return items.First(item => Equals(item["No"], no));
        }

        private static void Set(StandInObject item, string attribute, object value, bool add)
        {
            item[attribute] = add ? Convert.ToDouble(item[attribute]) + Convert.ToDouble(value) : value;
        }

        public int Count => items.Count;

        // Enumerates a copy, so that the objects can be removed while they are enumerated.
        public IEnumerator GetEnumerator() => items.ToArray().GetEnumerator();

        public object GetAll() => items.ToArray();

        public void RemoveSimulationRun(ISimulationRun SimulationRun) => items.Remove((StandInObject)SimulationRun);

        ILink ILinkContainer.this[object Key] => (ILink)Item(Key);

        public ILink AddLink(object Key, string WktLineString, object LaneWidths)
        {
            return (ILink)Insert(Key, new StandInLink(LaneWidths is Array widths ? widths.Length : 1));
        }

        public ILink AddConnector(object Key, ILane FromLane, double FromPos, ILane ToLane, double ToPos, int NumLanes, string WktLineString)
        {
            return (ILink)Insert(Key, new StandInLink(NumLanes));
        }

        public object GetMultiAttValues(string Attribut)
        {
            object[,] values = new object[items.Count, 2];
            for (int i = 0; i < items.Count; i++)
            {
                values[i, 0] = items[i]["No"];
                values[i, 1] = items[i][Attribut];
            }
            return values;
        }

        public void SetMultiAttValues(string Attribut, object Values, bool Add = false)
        {
            object[,] values = (object[,])Values;
            for (int i = 0; i < values.GetLength(0); i++)
            {
                Set(Item(values[i, 0]), Attribut, values[i, 1], Add);
            }
        }

        public object GetMultipleAttributes(object AttrIDs)
        {
            object[] attributes = (object[])AttrIDs;
            object[,] values = new object[items.Count, attributes.Length];
            for (int i = 0; i < items.Count; i++)
            {
                for (int j = 0; j < attributes.Length; j++)
                {
                    values[i, j] = items[i][(string)attributes[j]];
                }
            }
            return values;
        }

        public void SetMultipleAttributes(object AttrIDs, object Values)
        {
            object[] attributes = (object[])AttrIDs;
            object[,] values = (object[,])Values;
            for (int i = 0; i < values.GetLength(0); i++)
            {
                for (int j = 0; j < attributes.Length; j++)
                {
                    items[i][(string)attributes[j]] = values[i, j];
                }
            }
        }

        public void SetAllAttValues(string Attribut, object Value, bool Add = false)
        {
            foreach (StandInObject item in items)
            {
                Set(item, Attribut, Value, Add);
            }
        }

        ILinkBehaviorType ILinkBehaviorTypeContainer.this[object Key] => Item(Key);

        public ILinkBehaviorType AddLinkBehaviorType(object Key) => Insert(Key, new StandInObject());

        IDrivingBehavior IDrivingBehaviorContainer.this[object Key] => Item(Key);

        public IDrivingBehavior AddDrivingBehavior(object Key) => Insert(Key, new StandInObject());

        ITimeDistribution ITimeDistributionContainer.this[object Key] => Item(Key);

        public ITimeDistribution AddTimeDistributionNormal(object Key) => Insert(Key, new StandInObject());

        public void AddDesSpeedDistribution(object Key, object DataPoints) => Insert(Key, new StandInObject());

        public void AddSpeedDistribution(object Key, object DataPoints) => Insert(Key, new StandInObject());

        public IDataCollectionMeasurement AddDataCollectionMeasurement(object Key) => Insert(Key, new StandInObject());

        IVehicleComposition IVehicleCompositionContainer.this[object Key] => (IVehicleComposition)Item(Key);

        public IVehicleComposition AddVehicleComposition(object Key) => (IVehicleComposition)Insert(Key, new StandInVehicleComposition());

        public IVehicleCompositionRelativeFlow AddVehicleCompositionRelativeFlow(object VehType, object DesSpeedDistr)
        {
            StandInObject relFlow = new StandInObject();
            items.Add(relFlow);
            return relFlow;
        }

        IVehicleInput IVehicleInputContainer.this[object Key] => Item(Key);

        public IVehicleInput AddVehicleInput(object Key, ILink Link) => Insert(Key, new StandInObject());

        IVehicleRoutingDecisionStatic IVehicleRoutingDecisionStaticContainer.this[object Key] => (IVehicleRoutingDecisionStatic)Item(Key);

        public IVehicleRoutingDecisionStatic AddVehicleRoutingDecisionStatic(object Key, ILink Link, double Pos)
        {
            return (IVehicleRoutingDecisionStatic)Insert(Key, new StandInRoutingDecision());
        }

        public IVehicleRouteStatic AddVehicleRouteStatic(object Key, ILink DestLink, double DestPos) => Insert(Key, new StandInObject());

        ILane ILaneContainer.this[object Key] => Item(Key);
    }
}
