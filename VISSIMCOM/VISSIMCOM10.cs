/*
 * Wraps a Vissim instance created through COM behind the IVISSIMCOM interface and forwards
 * network, layout, simulation and object-creation calls to it. The constructor creates the
 * instance and reports the outcome through IsSuccess, which callers should check before using
 * other members. LoadNet, LoadLayout and SaveNetAs record the latest network and layout paths,
 * which FileName and LayoutName read back. After Exit the reference is null, so any later member
 * that uses it throws NullReferenceException.
 */
using System;
using System.Linq;
using VISSIMLIB;
using System.IO;

namespace VISSIMCOM
{
    public class VISSIMCOM10 : IVISSIMCOM
    {
        /// <summary>
        /// Null when creation failed or after Exit; every forwarding member dereferences it without
        /// a check.
        /// </summary>
        private Vissim Vissim_instance;
        private string filePath = null;
        private string layoutPath = null;

        public VISSIMCOM10()
        {
            try
            {
                // The COM server is found by a fixed class ID; any exception from the lookup or
                // the creation is caught below and leaves IsSuccess false.
                Type Vissim_type = Type.GetTypeFromCLSID(new System.Guid("713AEF5E-5AB4-4E61-8045-642294AAD28F"));
                Vissim_instance = (Vissim)Activator.CreateInstance(Vissim_type);
                if (Vissim_instance != null)
                    this.IsSuccess = true;
                else
                    this.IsSuccess = false;
            }
            catch (Exception)
            {
                this.IsSuccess = false;
            }
        }

        #region Implement IVISSIMCOM

        public bool IsSuccess { get; set; }
        /// <summary>
        /// Explicit implementation, so the raw instance is reachable only through an IVISSIMCOM
        /// reference.
        /// </summary>
        Vissim IVISSIMCOM.Instance => Vissim_instance;

        public string FilePath { get => filePath; set => filePath = value; }
        public string LayoutPath { get => layoutPath; set => layoutPath = value; }
        public string FileName
        {
            get 
            {
                // Returns just the last path segment, e.g. "nets/a.inpx" gives "a.inpx"; null or
                // empty FilePath gives null rather than an empty string.
                if (!string.IsNullOrEmpty(FilePath))
                    return Path.GetFileName(FilePath);
                else
                    return null;
            }
        }

        public string LayoutName
        {
            get
            {
                if (!string.IsNullOrEmpty(LayoutPath))
                    return Path.GetFileName(LayoutPath);
                else
                    return null;
            }
        }

        public int NumPreviousResults
        {
            // Counts the simulation runs currently stored in the loaded network;
            // RemoveSimulationRun is what clears them.
            get { return Vissim_instance.Net.SimulationRuns.Count; }
        }

        /// <summary>
        /// Load a network, apply additional data if desired
        /// </summary>
        public void LoadNet(string filePath, bool isAdditional = false)
        {
            // An empty or nonexistent path is ignored silently, leaving FilePath and the loaded
            // network unchanged.
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                // The path is recorded before the COM call, so it is already set if the load
                // itself fails.
                this.FilePath = filePath;
                this.Vissim_instance.LoadNet(filePath, isAdditional);
            }
        }
        /// <summary>
        /// Load a network as well as the corresponding layout
        /// </summary>
        public void LoadNet(string filePath, string layoutPath, bool isAdditional = false)
        {
            this.LoadNet(filePath, isAdditional);
            // Runs even when LoadNet skipped a missing network file, so a layout can be applied to
            // whatever network is already open.
            this.LoadLayout(layoutPath);
        }

        /// <summary>
        /// Load a layout for GUI display
        /// </summary>
        public void LoadLayout(string layoutPath)
        {
            // Unlike LoadNet, only emptiness is checked here; existence of the layout file is left
            // to Vissim.
            if (!string.IsNullOrEmpty(layoutPath))
            {
                this.LayoutPath = layoutPath;
                this.Vissim_instance.LoadLayout(LayoutPath);
            }
        }

        /// <summary>
        /// Save the network
        /// </summary>
        public void SaveNet()
        {
            this.Vissim_instance.SaveNet();
        }

        /// <summary>
        /// Save a layout from the network
        /// </summary>
        public void SaveLayout(string layoutPath = "")
        {
            // The default empty string is passed straight through to Vissim, and LayoutPath is not
            // updated.
            this.Vissim_instance.SaveLayout(layoutPath);
        }

        /// <summary>
        /// Save the network to a new file
        /// </summary>
        public void SaveNetAs(string filePath = "")
        {
            this.Vissim_instance.SaveNetAs(filePath);
            // FilePath changes only after the save call returns and only for a non-empty name; the
            // default "" keeps the previous path.
            if (!string.IsNullOrEmpty(filePath))
            {
                this.FilePath = filePath;
            }
        }

        /// <summary>
        /// Close the network editor
        /// </summary>
        public void Exit()
        {
            this.Vissim_instance.Exit();
            // Dropping the reference makes later calls fail fast instead of talking to a closed
            // Vissim.
            this.Vissim_instance = null;
        }

        /// <summary>
        /// Simulate a single step
        /// </summary>
        public void RunSingleStep()
        {
            this.Vissim_instance.Simulation.RunSingleStep();
        }

        /// <summary>
        /// Simulate continuously, until stopped
        /// </summary>
        public void RunContinuous()
        {
            this.Vissim_instance.Simulation.RunContinuous();
        }

        /// <summary>
        /// Stop the simulation
        /// </summary>
        public void Stop()
        {
            this.Vissim_instance.Simulation.Stop();
        }

        /// <summary>
        /// Removes any previous results
        /// </summary>
        public void RemoveSimulationRun()
        {
            // Enumerates the network's simulation runs and asks the collection to remove each run
            // it yields.
            foreach (ISimulationRun simrun in Vissim_instance.Net.SimulationRuns)
            {
                Vissim_instance.Net.SimulationRuns.RemoveSimulationRun(simrun);
            }
        }

        /// <summary>
        /// Adding a link to the network
        /// </summary>
        public void AddLink(long linkID, string linestring, object widths)
        {
            // The line geometry string and widths object go to Vissim unchanged; their format is
            // whatever Links.AddLink accepts.
            this.Vissim_instance.Net.Links.AddLink(linkID, linestring, widths);
        }

        /// <summary>
        /// Adding the behavior types
        /// </summary>
        public void AddLinkBehaviorType(int ID)
        {
            this.Vissim_instance.Net.LinkBehaviorTypes.AddLinkBehaviorType(ID);
        }
        
        /// <summary>
        /// Adding driving behaviors
        /// </summary>
        public void AddDrivingBehavior(long DriveBehaviorID)
        {
            this.Vissim_instance.Net.DrivingBehaviors.AddDrivingBehavior(DriveBehaviorID);
        }

        public void AddTimeDistributionNormal(int ID)
        {
            this.Vissim_instance.Net.TimeDistributions.AddTimeDistributionNormal(ID);
        }
        public void AddSpeedDistributionDataPoints(int speedDistributionID, object[] SpeedDistrDatPts1)
        {
            // The data points are handed over as a new desired speed distribution under the given
            // ID.
            this.Vissim_instance.Net.DesSpeedDistributions.AddDesSpeedDistribution(speedDistributionID, SpeedDistrDatPts1);
        }
        public void AddDataCollectionMeasurement(int dcmID)
        {
            this.Vissim_instance.Net.DataCollectionMeasurements.AddDataCollectionMeasurement(dcmID);
        }


        public void Zoom(double x1, double y1, double x2, double y2)
        {
            // The two points are opposite corners of the area the current network window zooms to.
            this.Vissim_instance.Graphics.CurrentNetworkWindow.ZoomTo(x1, y1, x2, y2);
        }
        #endregion Implement IVISSIMCOM
    }
}
