/*
 * Wraps a COM automation object created from a fixed class ID and forwards network loading and
 * saving, layout handling, simulation stepping, object creation, zoom and bulk attribute reads and
 * writes to it. The constructor must run first and sets IsSuccess; every other member dereferences
 * the shared instance field. FilePath and LayoutPath record the last paths passed through the load
 * and save methods, and FileName and LayoutName derive from them. Exit nulls the instance, so no
 * member that touches it may be called afterwards.
 */
using System;
using System.Runtime.InteropServices;
using VISSIMLIB;
using System.Dynamic;
using System.IO;

namespace VISSIMCOM
{
    public class VISSIMCOM8 : IVISSIMCOM
    {
        private Vissim Vissim_instance;
        private string filePath;
        private string layoutPath;

		#region init
		public VISSIMCOM8()
        {
            try
            {
                // Any failure to resolve the class ID or start the server is caught below and
                // reported only through IsSuccess, so callers must check it before using any other
                // member.
                Vissim_instance = (Vissim)Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("F304727A-AE19-4FE4-96CB-6092B5034AD2")));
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
        Vissim IVISSIMCOM.Instance => Vissim_instance;
		#endregion

		#region File_Functions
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
        public string FileName
        {
            get
            {
                // Returns only the last path segment, for example "C:\nets\town.inpx" gives
                // "town.inpx"; null rather than an empty string when no path is set.
                if (!string.IsNullOrEmpty(FilePath)) return Path.GetFileName(FilePath);
                return null;
            }
        }
        public string LayoutName
        {
            get
            {
                if (!string.IsNullOrEmpty(LayoutPath)) return Path.GetFileName(LayoutPath);
                return null;
            }
        }
        public int NumPreviousResults
        {
            get
            {
                // Counts the simulation runs held in the loaded network, so it changes as runs are
                // added.
                return Vissim_instance.Net.SimulationRuns.Count;
            }
        }
        public void LoadNet(string filePath, bool isAdditional = false)
        {
            // A null, empty or non-existent path is ignored without error, leaving FilePath and
            // the loaded network unchanged.
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                // FilePath is recorded before the load call, so if that call throws, FilePath
                // already points at the file that failed to load.
                FilePath = filePath;
                
                this.Vissim_instance.LoadNet(filePath, isAdditional);
            }
        }
        public void LoadNet(string filePath, string layoutPath, bool isAdditional = false)
        {
            LoadNet(filePath, isAdditional);
            // The layout is loaded even when the network path was rejected above.
            LoadLayout(layoutPath);
        }
        public void LoadLayout(string layoutPath)
        {
            if (!string.IsNullOrEmpty(layoutPath))
            {
                LayoutPath = layoutPath;
                this.Vissim_instance.LoadLayout(layoutPath);
            }
        }
        public void SaveNet()
        {
            this.Vissim_instance.SaveNet();
        }
        public void SaveLayout(string layoutPath = "")
        {
            this.Vissim_instance.SaveLayout(layoutPath);
        }
        public void SaveNetAs(string filePath = "")
        {
            this.Vissim_instance.SaveNetAs(filePath);
            // FilePath is updated only after the save call returns, and only for a non-empty path.
            if (!string.IsNullOrEmpty(filePath))
            {
                FilePath = filePath;
            }
        }
        public void Exit()
        {
            this.Vissim_instance.Exit();
            // After this every member that uses the instance would throw a NullReferenceException.
            Vissim_instance = null;
        }
		#endregion

        #region Simulation
        public void RunSingleStep()
        {
            this.Vissim_instance.Simulation.RunSingleStep();
        }
        public void RunContinuous()
        {
            Vissim_instance.Simulation.RunContinuous();
        }
        public void Stop()
        {
            Vissim_instance.Simulation.Stop();
        }
        #endregion

        #region Actions
        public void Filterby()
        {

        }
        public void RemoveSimulationRun()
        {

        }

        #endregion

        #region Methods
        public void AddLink(long linkID, string linestring, object widths)
        {
            Vissim_instance.Net.Links.AddLink(linkID, linestring, widths);
        }

        public void AddLinkBehaviorType(int ID)
        {
            Vissim_instance.Net.LinkBehaviorTypes.AddLinkBehaviorType(ID);
        }

        public void AddDrivingBehavior(long  DriveBehaviorID)
        {
            Vissim_instance.Net.DrivingBehaviors.AddDrivingBehavior(DriveBehaviorID);
        }

        public void AddTimeDistributionNormal(int ID)
        {
            Vissim_instance.Net.TimeDistributions.AddTimeDistributionNormal(ID);
        }

        public void AddSpeedDistributionDataPoints(int speedDistributionID, object[] SpeedDistrDatPts1)
        {
            Vissim_instance.Net.DesSpeedDistributions.AddDesSpeedDistribution(speedDistributionID, SpeedDistrDatPts1);
        }

        public void AddDataCollectionMeasurement(int dcmID)
        {
        }

        public void DCMAdd_DCP(int dcmID)
        {
        }

        public void Zoom(double x1, double y1, double x2, double y2)
        {
            Vissim_instance.Graphics.CurrentNetworkWindow.ZoomTo(x1, y1, x2, y2);
        }
        #endregion
        public void GetMultiAttValues() 
        {
            object[,] ContainerData;

            // The result is cast to a two-dimensional array, one row per link.
            ContainerData = (object[,])Vissim_instance.Net.Links.GetMultiAttValues("Name");
        }

        public void SetMultiAttValues()
        {
            object[,] ContainerData;
            ContainerData = (object[,])Vissim_instance.Net.Links.GetMultiAttValues("Name");
            // Each write is guarded by the row count, so a network with fewer links skips the
            // missing rows instead of going out of range; row index 2, the third link, is left
            // unchanged.
            if (ContainerData.GetLength(0) > 0) ContainerData[0, 1] = "New Link Name of Link #1";
            if (ContainerData.GetLength(0) > 1) ContainerData[1, 1] = "New Link Name of Link #2";
            if (ContainerData.GetLength(0) > 3) ContainerData[3, 1] = "New Link Name of Link #4";

            // The whole array, including the untouched rows, is written back in one call for the
            // Name attribute.
            Vissim_instance.Net.Links.SetMultiAttValues("Name", ContainerData, false);
        }

        public void GetMultipleAttributes()
        {
            object[,] ContainerData;
            // Attribute names are passed as an object array so they marshal as a COM variant
            // array.
            object[] attList2D = new object[] { "Name", "Length2D" };

            ContainerData = (object[,])Vissim_instance.Net.Links.GetMultipleAttributes(attList2D);
        }

        public void SetMultipleAttributes()
        {
            object[] attList_2D = new object[] { "Name", "CostPerKm" };     // attributes to set
            // Each row supplies values in the same order as the attribute list, so the first row
            // sets Name to "Name1" and CostPerKm to 12; four rows are given regardless of how many
            // links exist.
            object[,] dataArray = new object[,] { { "Name1", 12 }, { "Name2", 7 }, { "Name3", 5 }, { "Name4", 3 } };    // values to set
            Vissim_instance.Net.Links.SetMultipleAttributes(attList_2D, dataArray);
        }

        public void SetAllAttValues()
        {
            // Every link in the collection receives the same value, overwriting all existing
            // names.
            Vissim_instance.Net.Links.SetAllAttValues("Name", "All Links have the same Name");
            Vissim_instance.Net.Links.SetAllAttValues("CostPerKm", 5.5);
            Vissim_instance.Net.Links.SetAllAttValues("CostPerKm", 5.5, true);
        }

    }
}
