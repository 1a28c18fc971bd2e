using System;
using VISSIMLIB;
using System.IO; 

namespace VISSIMCOM
{
    /// <summary>
    /// An instance of a VISSIM simulation
    /// </summary>
    public class VISSIMCOM2024: IVISSIMCOM
    {
        VISSIMLIB.Vissim Vissim_instance;
        private string filePath;
        private string layoutPath;
        #region Constructor and Basic Methods

        /// <summary>
        /// Constructor. Will attempt to create an instance of VISSIM through COM. 
        /// IsSuccess will be true if a VISSIM instance has been obtained.
        /// </summary>

        public VISSIMCOM2024()
            
        {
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

        /// <summary>
        /// Has been successfully hooked into a VISSIM instance? (True/False)
        /// </summary>
        public bool IsSuccess { get; set; }
        Vissim IVISSIMCOM.Instance => Vissim_instance;

        /// <summary>
        /// Gets path for current network file
        /// </summary>
        /// <returns>Path as a string</returns>
        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
            }
        }


        /// <summary>
        /// Get a path of current layout file
        /// </summary>
        /// <returns>Path as a string</returns>
        public string LayoutPath
        {
            get
            {
                return layoutPath;
            }
            set
            {
                layoutPath = value;
            }
        }

        /// <summary>
        /// Gets name of current network file
        /// </summary>
        /// <returns>File name as a string</returns> 
        public string FileName 
        { 
            get
            {
                if (!String.IsNullOrEmpty(FilePath))
                {
                    return Path.GetFileName(FilePath);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets name of current layout file
        /// </summary>
        /// <returns>File name as a string</returns>
        public string LayoutName
        {
            get
            {
                if (!String.IsNullOrEmpty(LayoutPath))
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
        /// Gets the number of previous simulation runs
        /// </summary>
        /// <returns>Number of simulation runs</returns>
        public int NumPreviousResults
        {
            get
            {
                return Vissim_instance.Net.SimulationRuns.Count;
            }
            
        }
         #endregion
        #region Methods (VISSIMCOM)
        /// <summary>
        /// Loads a network file
        /// </summary>
        /// <param name="filePath">The network file path (*.inpx)</param>
        /// <param name="isAdditional">Whether the network is read additionally</param>
        public void LoadNet(string filePath, bool isAdditional = false)
        {
       
            if (!String.IsNullOrEmpty(filePath) && File.Exists(filePath)) 
            {
                FilePath = filePath;
                Vissim_instance.LoadNet(filePath, isAdditional);
            }
        }

        /// <summary>
        /// Load a network file and layout   
        /// </summary>
        /// <param name="filePath"> The network file path (*.inpx format)</param>
        /// <param name="layoutPath"> The layout file path (*.layx format)</param>
        /// <param name="isAdditional">Whether the network is read additionally</param>
        public void LoadNet(string filePath, string layoutPath, bool isAdditional = false)
        {
            LoadNet(filePath, isAdditional);
            LoadLayout(layoutPath);
        }


        /// <summary>
        /// Load a layout file
        /// </summary>
        /// <param name="layoutPath">The layout file path (*.layx format)</param>
        public void LoadLayout(string layoutPath)
        {
            if(!String.IsNullOrEmpty(layoutPath))
            {
                LayoutPath = layoutPath;
                Vissim_instance.LoadLayout(layoutPath);
            }
        }
        
        /// <summary>
        /// Saves a VISSIM network file without specifying a new file path
        /// </summary>
        public void SaveNet()
        {
            Vissim_instance.SaveNet(false);
        }

        /// <summary>
        /// Saves a VISSIM layout file
        /// </summary>
        /// <param name="layoutPath">The layout file path (*.layx)</param>
        public void SaveLayout(string layoutPath= "")
        {
            Vissim_instance.SaveLayout(layoutPath);
        }

        /// <summary>
        /// Saves a VISSIM network file with a new file path
        /// </summary>
        /// <param name="filePath">The network file path (*.inpx)</param>
        public void SaveNetAs(string filePath= "")
        {
            Vissim_instance.SaveNetAs(filePath, false);
            if (!String.IsNullOrEmpty(filePath))
            {
                FilePath = filePath;
            }
        }

        /// <summary>
        /// Exits and closes the COM connection to VISSIM
        /// </summary>
        public void Exit()
        {
            Vissim_instance.Exit();
            Vissim_instance = null;
        }

        /// <summary>
        /// Advance the simulation by a single step
        /// </summary>
        public void RunSingleStep()
        {
            Vissim_instance.Simulation.RunSingleStep();
        }

        /// <summary>
        /// Run the simulation continously (faster)
        /// </summary>
        public void RunContinuous()
        {
            Vissim_instance.Simulation.RunContinuous();
        }


     
        /// <summary>
        /// Stops the model currently running (from a continous run).
        /// </summary>
        public void Stop()
        {
            Vissim_instance.Simulation.Stop();
        }

       
        /// <summary>
        /// Remove all simulation runs (clears previously collected data)
        /// </summary>
        public void RemoveSimulationRun()
        {
            foreach (ISimulationRun simrun in Vissim_instance.Net.SimulationRuns)
            {
                Vissim_instance.Net.SimulationRuns.RemoveSimulationRun(simrun);
            }
        }



        /// <summary>
        /// Add a link via a coordinate geometry. This method does not add any of the connectors.
        /// </summary>
        /// <param name="linkID">An identifier for this link (an arbitrary number will suffice)</param>
        /// <param name="linestring">The geometry of the link.</param>
        /// <param name="widths">The lane widths of the link.</param>
        public void AddLink(long linkID, string linestring, object widths)
        {
            Vissim_instance.Net.Links.AddLink(linkID, linestring, widths);
        }

        /// <summary>
        /// Add a link behavior type
        /// </summary>
        /// <param name="ID">The ID of the behavior type to add.</param>
        public void AddLinkBehaviorType(int ID)
        {
            Vissim_instance.Net.LinkBehaviorTypes.AddLinkBehaviorType(ID);

        }

        /// <summary>
        /// Add a driving behavior
        /// </summary>
        /// <param name="DriveBehaviorID">The ID of the driving behavior to add.</param>
        public void AddDrivingBehavior(long DriveBehaviorID)
        {
            Vissim_instance.Net.DrivingBehaviors.AddDrivingBehavior(DriveBehaviorID);
        }

        /// <summary>
        /// Add a normal time distribution.
        /// </summary>
        /// <param name="ID">The ID of the time distribution to add.</param>
        public void AddTimeDistributionNormal(int ID)
        {
            Vissim_instance.Net.TimeDistributions.AddTimeDistributionNormal(ID);


        }

        /// <summary>
        /// Add a speed distribution using data points.
        /// </summary>
        /// <param name="speedDistributionID">The ID of the speed distribution to be added.</param>
        /// <param name="SpeedDistrDatPts1">The speed distribution data points.</param>


        public void AddSpeedDistributionDataPoints(int speedDistributionID,object[] SpeedDistrDatPts1)
        {
            Vissim_instance.Net.DesSpeedDistributions.AddDesSpeedDistribution(speedDistributionID, SpeedDistrDatPts1);
        }


        /// <summary>
        /// Add a data collection measurement. The data collection measurement is fundamental to later being able to evaluate the data to compare a simulation with the actual counted data.
        /// </summary>
        /// <param name="dcmID">A number to assign as the ID of this measurement.</param>
        public void AddDataCollectionMeasurement(int dcmID)
        {
            Vissim_instance.Net.DataCollectionMeasurements.AddDataCollectionMeasurement(dcmID);
        }

        /// <summary>
        /// Zoom the network plan's current view to the rectangle that is specified.
        /// </summary>
        /// <param name="x1">X coordinate of lower left corner (in map units e.g. metres).</param>
        /// <param name="y1">Y coordinate of lower left corner (in map units e.g. metres).</param>
        /// <param name="x2">X coordinate of upper right corner (in map units e.g.metres).</param>
        /// <param name="y2">Y coordinate of upper right corner (in map units e.g. metres).</param>
        public void Zoom(double x1, double y1, double x2, double y2)
        {
            Vissim_instance.Graphics.CurrentNetworkWindow.ZoomTo(x1, y1, x2, y2); 
        }

        # endregion
    }
}
