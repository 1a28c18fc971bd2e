using System;
using VISSIMLIB;

namespace VISSIMCOM
{
    /// <summary>
    /// One interface over the simulator's COM wrappers (VISSIMCOM8 … VISSIMCOM2026), so callers drive
    /// the simulator the same way whichever wrapper the factory gives them.
    /// </summary>
    public interface IVISSIMCOM
    {
        bool IsSuccess { get; set; }
        string FilePath { get; set; }
        string LayoutPath { get; set; }
        string FileName { get; }
        string LayoutName { get; }
        int NumPreviousResults { get; }

        void LoadNet(string filePath, bool isAdditional = false);
        void LoadNet(string filePath, string layoutPath, bool isAdditional = false);
        void LoadLayout(string layoutPath);
        void SaveNet();
        void SaveLayout(string layoutPath = "");
        void SaveNetAs(string filePath = "");
        void Exit();

        void RunSingleStep();
        void RunContinuous();
        void Stop();
        void RemoveSimulationRun();

        void AddLink(long linkID, string linestring, object widths);
        void AddLinkBehaviorType(int ID);
        void AddDrivingBehavior(long DriveBehaviorID);
        void AddTimeDistributionNormal(int ID);
        void AddSpeedDistributionDataPoints(int speedDistributionID, object[] SpeedDistrDatPts1);
        void AddDataCollectionMeasurement(int dcmID);
        void Zoom(double x1, double y1, double x2, double y2);

        // The members below are written once here, for every wrapper, over the simulator instance
        // that the wrapper hands on.

        /// <summary>The simulator instance the wrapper drives.</summary>
        internal Vissim Instance { get; }

        /// <summary>Folder the evaluation files are written to.</summary>
        string EvalOutDir
        {
            get { return (string)Instance.Evaluation["EvalOutDir"]; }
            set { Instance.Evaluation["EvalOutDir"] = value; }
        }

        bool UseMaxSimSpeed
        {
            get { return Convert.ToBoolean(Instance.Simulation["UseMaxSimSpeed"]); }
            set { Instance.Simulation["UseMaxSimSpeed"] = value; }
        }

        /// <summary>Number of runs one RunContinuous makes.</summary>
        int NumRuns
        {
            get { return Convert.ToInt32(Instance.Simulation["NumRuns"]); }
            set { Instance.Simulation["NumRuns"] = value; }
        }

        int RandSeed
        {
            get { return Convert.ToInt32(Instance.Simulation["RandSeed"]); }
            set { Instance.Simulation["RandSeed"] = value; }
        }

        /// <summary>Step of the random seed from one run to the next.</summary>
        int RandSeedIncr
        {
            get { return Convert.ToInt32(Instance.Simulation["RandSeedIncr"]); }
            set { Instance.Simulation["RandSeedIncr"] = value; }
        }

        /// <summary>Simulated time of one run, in seconds.</summary>
        int SimPeriod
        {
            get { return Convert.ToInt32(Instance.Simulation["SimPeriod"]); }
            set { Instance.Simulation["SimPeriod"] = value; }
        }

        /// <summary>Stops drawing the vehicles in the network window while the simulation runs.</summary>
        void ActivateQuickMode()
        {
            Instance.Graphics.CurrentNetworkWindow["QuickMode"] = 1;
        }

        void DeactivateQuickMode()
        {
            Instance.Graphics.CurrentNetworkWindow["QuickMode"] = 0;
        }

        void SetEvaluationAttValue(string attribute, object value)
        {
            Instance.Evaluation[attribute] = value;
        }

        /// <summary>An attribute of a link or connector (connectors are numbered with the links).</summary>
        object GetLinkAttValue(long linkNo, string attribute)
        {
            return Instance.Net.Links[linkNo][attribute];
        }

        void SetLinkAttValue(long linkNo, string attribute, object value)
        {
            Instance.Net.Links[linkNo][attribute] = value;
        }

        void ChangeLinkBehaviorType(long linkNo, int linkBehaviorTypeNo)
        {
            Instance.Net.Links[linkNo]["LinkBehavType"] = linkBehaviorTypeNo;
        }

        /// <summary>Gives a link behaviour type the driving behaviour of the same number as its default.</summary>
        void SetLinkBehavior_DrivBehavDefault(int linkBehaviorTypeNo)
        {
            Instance.Net.LinkBehaviorTypes[linkBehaviorTypeNo]["DrivBehavDef"] = linkBehaviorTypeNo;
        }

        void SetDrivingBehaviorAttValue(long drivingBehaviorNo, string attribute, object value)
        {
            Instance.Net.DrivingBehaviors[drivingBehaviorNo][attribute] = value;
        }

        void SetTimeDistributionAttValue(int timeDistributionNo, string attribute, object value)
        {
            Instance.Net.TimeDistributions[timeDistributionNo][attribute] = value;
        }

        /// <summary>
        /// Adds a composition of cars and heavy vehicles, both with the given desired speed
        /// distribution; a heavy vehicle type of -1 leaves the heavy vehicles out.
        /// </summary>
        void AddVehicleComposition(int compositionNo, int carType, int hgvType, int speedDistributionNo)
        {
            IVehicleCompositionRelativeFlowContainer relFlows = Instance.Net.VehicleCompositions.AddVehicleComposition(compositionNo).VehCompRelFlows;
            relFlows.AddVehicleCompositionRelativeFlow(carType, speedDistributionNo);
            if (hgvType != -1)
            {
                relFlows.AddVehicleCompositionRelativeFlow(hgvType, speedDistributionNo);
            }
        }

        /// <summary>Sets the relative flows of the cars and, where the composition has them, the heavy vehicles.</summary>
        void ChangeVehicleCompositionRelativeFlow(int compositionNo, double carFlow, double hgvFlow)
        {
            object[] relFlows = (object[])Instance.Net.VehicleCompositions[compositionNo].VehCompRelFlows.GetAll();
            ((IVehicleCompositionRelativeFlow)relFlows[0])["RelFlow"] = carFlow;
            if (relFlows.Length > 1)
            {
                ((IVehicleCompositionRelativeFlow)relFlows[1])["RelFlow"] = hgvFlow;
            }
        }

        void AddVehicleInput(long inputNo, long linkNo)
        {
            Instance.Net.VehicleInputs.AddVehicleInput(inputNo, Instance.Net.Links[linkNo]);
        }

        void SetVehicleInputVolume(long inputNo, double volume, int timeInterval)
        {
            Instance.Net.VehicleInputs[inputNo]["Volume(" + timeInterval + ")"] = volume;
        }

        /// <summary>Adds a connector from a lane of one link to a lane of another.</summary>
        void AddConnector(long connectorNo, long fromLinkNo, int fromLane, double fromPos, long toLinkNo, int toLane, double toPos, int numLanes, string lineString)
        {
            ILinkContainer links = Instance.Net.Links;
            links.AddConnector(connectorNo, links[fromLinkNo].Lanes[fromLane], fromPos, links[toLinkNo].Lanes[toLane], toPos, numLanes, lineString);
        }

        void AddStaticRouting(long decisionNo, long linkNo, double pos)
        {
            Instance.Net.VehicleRoutingDecisionsStatic.AddVehicleRoutingDecisionStatic(decisionNo, Instance.Net.Links[linkNo], pos);
        }

        void AddStaticRoute(long decisionNo, int routeNo, long destLinkNo, double destPos)
        {
            Instance.Net.VehicleRoutingDecisionsStatic[decisionNo].VehRoutSta.AddVehicleRouteStatic(routeNo, Instance.Net.Links[destLinkNo], destPos);
        }
    }
}
