/*
 * Stands in for the traffic simulator itself: the host program behind the COM class Vissim, which is
 * not part of the build. new VISSIMLIB.Vissim() creates it (the coclass names it). It keeps the
 * network file it loads and writes it out again when saved, counts the simulation runs and keeps the
 * attribute values set on its objects.
 */
using System;
using System.IO;

namespace VISSIMLIB.StandIn
{
    public class StandInVissim : Vissim
    {
        private readonly StandInNet net = new StandInNet();
        private string netPath;
        private byte[] netFile;
        private string layoutPath;
        private byte[] layoutFile;

        public StandInVissim()
        {
            Simulation = new StandInSimulation(net);
        }

        public INet Net => net;

        public ISimulation Simulation { get; }

        public IEvaluation Evaluation { get; } = new StandInObject();

        public IGraphics Graphics { get; } = new StandInGraphics();

        public void LoadNet(string NetPath = "", bool Additive = false)
        {
            byte[] file = File.ReadAllBytes(NetPath);
            // A network read additionally adds its objects to the loaded one; the file loaded first
            // stays the one that is saved.
            if (!Additive)
            {
                netPath = NetPath;
                netFile = file;
            }
        }

        public void SaveNet(bool NonDefaultOnly = false)
        {
            File.WriteAllBytes(netPath, netFile);
        }

        /// <summary>Writes the network to NetPath (an empty path: the current file), which becomes the current file.</summary>
        public void SaveNetAs(string NetPath = "", bool NonDefaultOnly = false)
        {
            if (!string.IsNullOrEmpty(NetPath))
            {
                netPath = NetPath;
            }
            File.WriteAllBytes(netPath, netFile);
        }

        public void LoadLayout(string LayoutPath = "")
        {
            layoutFile = File.ReadAllBytes(LayoutPath);
            layoutPath = LayoutPath;
        }

        /// <summary>Writes the layout to LayoutPath (an empty path: the current file); with none loaded it is empty.</summary>
        public void SaveLayout(string LayoutPath = "")
        {
            if (!string.IsNullOrEmpty(LayoutPath))
            {
                layoutPath = LayoutPath;
            }
            File.WriteAllBytes(layoutPath, layoutFile ?? Array.Empty<byte>());
        }

        // No process runs and no window is shown: there is nothing to close, suspend or redraw.
        public void Exit()
        {
        }

        public void SuspendUpdateGUI()
        {
        }

        public void ResumeUpdateGUI(bool EnforceRedraw = true)
        {
        }
    }
}
