/*
 * Wraps a Vissim COM automation object behind the IVISSIMCOM interface, forwarding network,
 * layout, simulation and network-object calls to it. The constructor creates the COM object and
 * records in IsSuccess whether that worked. Every other member dereferences the instance, so it
 * needs a successful construction and must not be called after Exit, which drops the reference.
 * The wrapper remembers the last network and layout paths it loaded or saved, and FileName and
 * LayoutName are derived from these.
 */
using VISSIMLIB;
using System.IO;
using System.Runtime;

namespace VISSIMCOM
{
    public class VISSIMCOM2020 : IVISSIMCOM
    {

        /// <summary>
        /// The COM object that every call goes through; it is set by the constructor and set to
        /// null by Exit.
        /// </summary>
        private VISSIMLIB.Vissim Vissim_instance;

        private string filePath;
        private string layoutPath;

        public VISSIMCOM2020()
        {
            // Any exception from creating the COM object is swallowed here, so construction itself
            // does not throw and callers must check IsSuccess instead.
            try
            {
                Vissim_instance = new VISSIMLIB.Vissim();

                if (Vissim_instance != null)
                {
                    IsSuccess = true;
                }
                else
                {
                    IsSuccess = false;
                }
            }
            catch
            {
                IsSuccess = false;
            }
        }

        public bool IsSuccess { get; set; }
        /// <summary>
        /// Explicit interface implementation, so the raw COM object is reachable only through an
        /// IVISSIMCOM reference.
        /// </summary>
        Vissim IVISSIMCOM.Instance => Vissim_instance;
        public string FilePath { get => filePath; set => filePath = value; }
        public string LayoutPath { get => layoutPath; set => layoutPath = value; }
        /// <summary>
        /// Yields only the last path segment, for example "nets/town.inpx" gives "town.inpx", and
        /// null rather than an empty string when no path is set.
        /// </summary>
        public string FileName
        {
            get
            {
                if (!string.IsNullOrEmpty(FilePath))
                {
                    return Path.GetFileName(FilePath);
                }
                else
                {
                    return null;
                }
            }
        }
        public string LayoutName
        {
            get
            {
                if (!string.IsNullOrEmpty(LayoutPath))
                {
                    return Path.GetFileName(LayoutPath);
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Number of simulation runs currently stored in the loaded network.
        /// </summary>
        public int NumPreviousResults
        {
            get { return Vissim_instance.Net.SimulationRuns.Count; }
        }

       
        /// <summary>
        /// Does nothing when the path is empty or the file does not exist, leaving FilePath
        /// unchanged; FilePath is assigned before the load call, so it is updated even if that call
        /// then throws.
        /// </summary>
        public void LoadNet(string filePath, bool isAdditional = false)
        {
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                this.FilePath = filePath;
                Vissim_instance.LoadNet(filePath, isAdditional);
            }
        }

        public void LoadNet(string filePath, string layoutPath, bool isAdditional = false)
        {
            // The layout is attempted even when the network load was skipped for a missing file.
            LoadNet(filePath, isAdditional);
            LoadLayout(layoutPath);
        }

        public void LoadLayout(string layoutPath)
        {
            // Unlike LoadNet, there is no check that the file exists before it is recorded and
            // loaded.
            if (!string.IsNullOrEmpty(layoutPath))
            {
                this.LayoutPath = layoutPath;
                Vissim_instance.LoadLayout(layoutPath);
            }
        }

        public void SaveNet()
        {
            Vissim_instance.SaveNet();
        }

        public void SaveLayout(string layoutPath = "")
        {
            Vissim_instance.SaveLayout(layoutPath);
        }

        public void SaveNetAs(string filePath = "")
        {

            Vissim_instance.SaveNetAs(filePath);
            // The path is forwarded as given, and FilePath changes only for a non-empty path and
            // only after the save call has returned.
            if (!string.IsNullOrEmpty(filePath))
            {
                this.FilePath = filePath;
            }
        }

        public void Exit()
        {
            Vissim_instance.Exit();
            // After this, any further call on this wrapper throws NullReferenceException.
            Vissim_instance = null;
        }
       
        public void RunSingleStep()
        {
            Vissim_instance.Simulation.RunSingleStep();
        }

        public void RunContinuous()
        {
            Vissim_instance.Simulation.RunContinuous();
        }

        public void Stop()
        {
            Vissim_instance.Simulation.Stop();
        }
        public void RemoveSimulationRun()
        {
            // Walks the network's run collection and asks that collection to remove each run it
            // yields.
            foreach (ISimulationRun simRun in Vissim_instance.Net.SimulationRuns)
            {
                Vissim_instance.Net.SimulationRuns.RemoveSimulationRun(simRun);
            }       
        }
        public void AddLink(long linkID, string linestring, object widths)
        {
            Vissim_instance.Net.Links.AddLink(linkID, linestring, widths);
        }
        public void AddLinkBehaviorType(int ID)
        {
            Vissim_instance.Net.LinkBehaviorTypes.AddLinkBehaviorType(ID);
        }
        public void AddDrivingBehavior(long DriveBehaviorID)
        {
            Vissim_instance.Net.DrivingBehaviors.AddDrivingBehavior(DriveBehaviorID);
        }
        

        public void AddTimeDistributionNormal(int ID)
        {
            Vissim_instance.Net.TimeDistributions.AddTimeDistributionNormal(ID);
        }

        public void AddSpeedDistributionDataPoints(int speedDistributionID, object[] SpeedDistrDatPts1)
        {
            // Creates a desired-speed distribution with the given ID, built from the supplied data
            // points.
            Vissim_instance.Net.DesSpeedDistributions.AddDesSpeedDistribution(speedDistributionID, SpeedDistrDatPts1);
        }

        public void AddDataCollectionMeasurement(int dcmID)
        {
            Vissim_instance.Net.DataCollectionMeasurements.AddDataCollectionMeasurement(dcmID);
        }
        public void Zoom(double x1, double y1, double x2, double y2)
        {
            // Zooms the current network window to the rectangle spanned by the corner points (x1,
            // y1) and (x2, y2).
            Vissim_instance.Graphics.CurrentNetworkWindow.ZoomTo(x1, y1, x2, y2);
        }
    }
}
