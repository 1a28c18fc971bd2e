/*
 * Holds a named, numbered speed profile whose speed map is keyed by speed, together with the
 * VISSIM network whose speed unit is used to convert results. MinSpeed and MaxSpeed read the map's
 * keys, not its values, and pass them to UnitConverter with the network's SpeedUnit. AverageSpeed
 * is built from those two, so all three need a network, set through the constructor or SetNetwork,
 * and a non-empty map.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using ClosedXML.Excel;
using System.Data.SQLite;
using Newtonsoft.Json;
using System.Windows.Controls;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using Xceed.Wpf.Toolkit;
using VISSIMLIB;
using QuickGraph;
using QuickGraph.Algorithms;
using QuickGraph.Algorithms.Observers;
using QuickGraph.Algorithms.ShortestPath;
using VHelper;


public sealed class SpeedProfile
{
    #region Properties

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private VISSIMNetwork network;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int id;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string name;

    /// <summary>
    /// The keys are the speeds that the speed methods read; this class never reads the values.
    /// GetSpeedMap returns this same instance, so a caller's edits change the profile.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Dictionary<double, double> speedMap = new Dictionary<double, double>();

    #endregion

    #region Constructors

    public SpeedProfile() { }
    public SpeedProfile(VISSIMNetwork network) { SetNetwork(network); }

    #endregion

    #region Methods

    public VISSIMNetwork GetNetwork() { return this.network; }
    public void SetNetwork(VISSIMNetwork value) { this.network = value; }
    public int ID { get { return this.id; } set { this.id = value; } }
    public string Name { get { return this.name; } set { this.name = value; } }


    public Dictionary<double, double> GetSpeedMap() { return this.speedMap; }
    public void SetSpeedMap(Dictionary<double, double> value) { this.speedMap = value; }

    public double MinSpeed()
    {
        // Min over an empty key set throws InvalidOperationException, and a null network throws
        // when SpeedUnit is read.
        double num = Queryable.Min(Queryable.AsQueryable<double>(this.GetSpeedMap().Keys));
        return UnitConverter.ConvertSpeed(num, this.GetNetwork().SpeedUnit);
    }

    public double MaxSpeed()
    {
        double num = Queryable.Max(Queryable.AsQueryable<double>(this.GetSpeedMap().Keys));
        return UnitConverter.ConvertSpeed(num, this.GetNetwork().SpeedUnit);
    }

    public double AverageSpeed()
    {
        // This is the midpoint of the two converted extremes, not a mean over the map. With keys
        // 40, 60 and 100, only 40 and 100 are used, and 60 plays no part.
        return (this.MinSpeed() + this.MaxSpeed()) / 2;
    }

    #endregion
}
