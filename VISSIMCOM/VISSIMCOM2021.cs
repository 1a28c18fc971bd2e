namespace VISSIMCOM
{
    using System;
    using System.IO;
    using VISSIMLIB;

    /// <summary>
    /// Wraps one Vissim COM instance behind IVISSIMCOM, remembering the network and layout paths it
    /// last loaded or saved so that callers can read back the file names.
    /// </summary>
    public class VISSIMCOM2021 : IVISSIMCOM
    {
        /// <summary>
        /// Set by the constructor and cleared by Exit; every member that reaches through it needs a
        /// live instance, so after a failed construction or after Exit those calls throw a
        /// NullReferenceException.
        /// </summary>
        private Vissim Vissim_instance;
        private string filePath;
        private string layoutPath;
        /// <summary>
        /// Never lets creation errors escape: callers must check IsSuccess before using the
        /// instance.
        /// </summary>
        public VISSIMCOM2021() // Ctor
        {
            try
            {
                this.Vissim_instance = new Vissim();
                if(Vissim_instance != null)
                {
                    this.IsSuccess = true;
                }
                else
                {
                    this.IsSuccess = false;
                }             
            }
            catch
            {
                this.IsSuccess = false;
            }
        }

        #region Attributes
        public bool IsSuccess { get; set; }
        /// <summary>
        /// Explicit interface implementation, so the raw instance is reachable only through an
        /// IVISSIMCOM reference.
        /// </summary>
        Vissim IVISSIMCOM.Instance => Vissim_instance;
        public string FilePath 
        { 
            get 
            { 
                return this.filePath; 
            }
            set
            {
                this.filePath = value;
            }
        }
        public string LayoutPath
        {
            get
            {
                return this.layoutPath;
            }
            set
            {
                this.layoutPath = value;
            }
        }
        /// <summary>
        /// Returns only the last path segment, for example "C:\nets\a.inpx" gives "a.inpx"; null
        /// when no network path has been recorded.
        /// </summary>
        public string FileName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.FilePath))
                {
                    return Path.GetFileName(this.FilePath);
                }
                return null;
            }
        }
        public string LayoutName
        {
            get
            {
                if(!string.IsNullOrEmpty(this.LayoutPath))
                {
                    return Path.GetFileName(this.LayoutPath);
                }
                return null;
            }
        }
        /// <summary>
        /// Counts the simulation runs currently held in the loaded network, so this reads through
        /// the live instance rather than cached state.
        /// </summary>
        public int NumPreviousResults
        {
            get
            {
                return this.Vissim_instance.Net.SimulationRuns.Count;
            }
        }
        #endregion

        #region Methods for loading, saving and supporting VISSIM Data
        /// <summary>
        /// Silently does nothing for an empty or nonexistent path; FilePath is recorded before
        /// Vissim loads, so if the load throws, FilePath already names the new file.
        /// </summary>
        public void LoadNet(string filePath, bool isAdditional = false)
        {
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                this.FilePath = filePath;
                this.Vissim_instance.LoadNet(filePath, isAdditional);
            }
        }
        /// <summary>
        /// The layout is loaded even when the network load was skipped because its path was
        /// missing.
        /// </summary>
        public void LoadNet(string filePath, string layoutPath, bool isAdditional = false)
        {
            this.LoadNet(filePath, isAdditional);
            this.LoadLayout(layoutPath);
        }
        /// <summary>
        /// Unlike LoadNet, the file is not checked for existence, so a bad path reaches Vissim.
        /// </summary>
        public void LoadLayout(string layoutPath)
        {
            if(!string.IsNullOrEmpty(layoutPath))
            {
                this.LayoutPath = layoutPath;
                this.Vissim_instance.LoadLayout(layoutPath);
            }
        }
        public void SaveNet()
        {
            this.Vissim_instance.SaveNet(false);
        }
        /// <summary>
        /// LayoutPath is not updated here, whatever path is saved to.
        /// </summary>
        public void SaveLayout(string layoutPath = "")
        {
            this.Vissim_instance.SaveLayout(layoutPath);
        }
        /// <summary>
        /// FilePath changes only after the save returns and only for a non-empty path, so the
        /// default empty argument keeps the previously recorded path.
        /// </summary>
        public void SaveNetAs(string filePath = "")
        {
            this.Vissim_instance.SaveNetAs(filePath, false);
            if (!string.IsNullOrEmpty(filePath))
            {
                this.FilePath = filePath;
            }
        }
        /// <summary>
        /// The reference is dropped after Exit, so the wrapper cannot be reused without
        /// constructing a new one.
        /// </summary>
        public void Exit()
        {
            this.Vissim_instance.Exit();
            this.Vissim_instance = null;
        }
        #endregion

        #region Simulation Controls
        public void RunSingleStep()
        {
            this.Vissim_instance.Simulation.RunSingleStep();
        }
        public void RunContinuous()
        {
            this.Vissim_instance.Simulation.RunContinuous();
        }
        public void Stop()
        {
            this.Vissim_instance.Simulation.Stop();
        }
        #endregion

        #region Set Values in the Vissim Net
        /// <summary>
        /// Issues one removal call per run listed in the network's SimulationRuns collection.
        /// </summary>
        public void RemoveSimulationRun()
        {
            foreach (ISimulationRun run in this.Vissim_instance.Net.SimulationRuns)
            {
                this.Vissim_instance.Net.SimulationRuns.RemoveSimulationRun(run);
            }
        }
        /// <summary>
        /// The identifier, geometry string and widths are forwarded unchanged; their format is
        /// whatever Vissim's AddLink accepts.
        /// </summary>
        public void AddLink(long linkID, string linestring, object widths)
        {
            this.Vissim_instance.Net.Links.AddLink(linkID, linestring, widths);
        }
        public void AddLinkBehaviorType(int ID)
        {
            this.Vissim_instance.Net.LinkBehaviorTypes.AddLinkBehaviorType(ID);
        }
        public void AddDrivingBehavior(long DriveBehaviorID)
        {
            this.Vissim_instance.Net.DrivingBehaviors.AddDrivingBehavior(DriveBehaviorID);
        }
        public void AddTimeDistributionNormal(int ID)
        {
            this.Vissim_instance.Net.TimeDistributions.AddTimeDistributionNormal(ID);
        }
        /// <summary>
        /// Creates a desired speed distribution with the given identifier from the supplied data
        /// points.
        /// </summary>
        public void AddSpeedDistributionDataPoints(int speedDistributionID, Object[] SpeedDistrDatPts1)
        {
            this.Vissim_instance.Net.DesSpeedDistributions.AddDesSpeedDistribution(speedDistributionID, SpeedDistrDatPts1);
        }
        public void AddDataCollectionMeasurement(int dcmID)
        {
            this.Vissim_instance.Net.DataCollectionMeasurements.AddDataCollectionMeasurement(dcmID);
        }
        #endregion

        #region Set Values in the Vissim Graphics
        /// <summary>
        /// The two corner points are passed as given to the current network window's zoom.
        /// </summary>
        public void Zoom(double x1, double y1, double x2, double y2)
        {
            this.Vissim_instance.Graphics.CurrentNetworkWindow.ZoomTo(x1, y1, x2, y2);
        }
        #endregion
    }
}
