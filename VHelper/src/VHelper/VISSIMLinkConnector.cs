/*
 * Models one traffic link or connector: its centre-line and per-lane geometry, volumes by vehicle
 * type, lane closures, lane-change markings and evaluation results by time, lane and segment. It
 * implements ISpatialData so it can sit in an RBush tree, but Envelope stays at its default until
 * InitEnvelope copies Bounds from CenterLinePoints. Geometry is built in stages. CenterLinePoints
 * feeds Set_SortedListCenterLinePoints, which produces distance-keyed points. UpdatePoints
 * rebuilds the per-lane centre lines and their sorted lists, and the segment methods slice those
 * lists for drawing. Demand is accumulated by SumDemandVolumeByVehicleType from the same sources
 * UpdateVolumeTraces lists, while Calculate_LinkLevel_LinkEvalResults folds LinkEvalResultsDict
 * into the three *0 properties; most of these paths dereference Network, so it must be assigned
 * first.
 */
using RBush;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using VHelper.Properties;
using Point = System.Windows.Point;

namespace VHelper
{
    public class VISSIMLinkConnector:ISpatialData
    {
        #region Properties

        public bool UsesRawVissimCoordinates { get; set; } = false;

        public long OppositeLinkOSMID { get; set; } = 0;

        public List<long> OSMNodesID { get; set; } = new List<long>();

        /// <summary>
        /// One shared buffer, cleared and refilled by both GraphSegmentVolumeTraces and
        /// UpdateVolumeTraces; the object either returns is this same instance, so a later call
        /// overwrites what an earlier caller received.
        /// </summary>
        public VISSIMVolumeTraces VolumeTraces { get; set; } = new VISSIMVolumeTraces();

        /// <summary>
        /// Read by EndPoint3D and, when the network takes gradient from Z coordinates, by
        /// GradientPercent.
        /// </summary>
        public List<VISSIMLinkPoint> CenterLine3DPoints { get; set; } = new List<VISSIMLinkPoint>();

        /// <summary>
        /// Has no initializer, so it is null until assigned; Bounds, EndPoint, the distance lookups
        /// and all fallback offset geometry index into it.
        /// </summary>
        public List<Point> CenterLinePoints { get; set; }

        /// <summary>
        /// Keys are the running sum built by Set_SortedListCenterLinePoints, which adds without
        /// clearing; it must start empty, because SortedList.Add throws on a repeated key.
        /// </summary>
        public SortedList<double, Point> SortedCenterLinePoints { get; set; } = new SortedList<double, Point>();

        /// <summary>
        /// One sorted list per lane, in the same lane order as CenterLanePoints_byLane;
        /// UpdatePoints replaces it with a fresh list before refilling.
        /// </summary>
        public List<SortedList<double, Point>> SortedCenterLinePoints_byLane { get; set; } = new List<SortedList<double, Point>>();

        /// <summary>
        /// Rebuilt from scratch by UpdateLinkEval_Segment_SortedPoints_List, one entry per
        /// evaluation segment; the first key of each entry is the segment start read by
        /// GetEvalSegment_StartDistance_Feet.
        /// </summary>
        public List<SortedList<double, Point>> LinkEvalSegment_SortedPoints_List { get; set; } = new List<SortedList<double, Point>>();

        /// <summary>
        /// Outer index is the 0-based lane, middle index the evaluation segment, inner list that
        /// segment's points on the lane centre line.
        /// </summary>
        public List<List<List<Point>>> LinkEvalSegment_SortedPoints_List_byLane { get; set; } = new List<List<List<Point>>>();



        /// <summary>
        /// Filled by SetGraphSegment_SortedPoints_List and indexed by segIndex in
        /// SetBandwidthPerimeterPoints; in this class it holds a single segment.
        /// </summary>
        public List<SortedList<double, Point>> GraphSegment_SortedPoints_List { get; set; } = new List<SortedList<double, Point>>();

        /// <summary>
        /// Index 0 is the lane offset furthest to the right of the centre line; each higher index
        /// lies further left, as the offsets in SetCenterLanePoints_onEachLane show.
        /// </summary>
        public List<List<Point>> CenterLanePoints_byLane { get; set; } = new List<List<Point>>();
        /// <summary>
        /// Holds NumofLanes-1 boundary lines; entry k lies LaneWidth[0]+…+LaneWidth[k] to the left
        /// of the right edge, i.e. between lane indexes k and k+1.
        /// </summary>
        public List<List<Point>> MarkingPoints_byLane { get; set; } = new List<List<Point>>();
        /// <summary>
        /// Keyed by boundary number i (1 to NumofLanes-1); each value holds two lines offset 0.4
        /// either side of that boundary, and an entry exists only where exactly one lane-change
        /// direction across it is blocked.
        /// </summary>
        public Dictionary<int, Tuple<List<Point>,List<Point>>> LC_MarkingPoints_byLane = new Dictionary<int, Tuple<List<Point>, List<Point>>>();
        public double AssumSpeedOncom { get; set; } = 60;  //// mph  for signalized oncoming lane estimation  20211015


        public int Alc_v_limit { get; set; } = 130;  //// limitation of vehicle's desired speed. 20220221

        /// <summary>
        /// Closed outline built by SetBandwidthPerimeterPoints: the right-side band forward, then
        /// the left side reversed.
        /// </summary>
        public List<Point> BandwidthPerimeterPointsList { get; set; } = new List<Point>();
        public int LinkBehaviorTypeID { get; set; } = 1;
        public bool IsInternalConnector { get; set; } = false;

        public bool IsUturnConnector { get; set; } = false;

        public List<int> BlockedVehClassesDynAssign { get; set; } = new List<int>();

        public float CostPerKm { get; set; } = 0f;
        /// <summary>
        /// Accumulated with += by SumDemandVolumeByVehicleType, which never resets it;
        /// ClearVolumeByVehicleType is what empties it between calculations.
        /// </summary>
        public VISSIMVolumebyVehicleType DemandVolumeByVehicleType { get; internal set; } = new VISSIMVolumebyVehicleType();
        /// <summary>
        /// Maps a source path to per-key volumes; UpdateVolumeTraces sums each inner dictionary
        /// into one trace and resolves the key's display name with GetDisplayNameFromVissimPath.
        /// </summary>
        private Dictionary<string, IReadOnlyDictionary<int, double>> routeVolumeComponents;

        /// <summary>
        /// Returns null until SetRouteVolumeComponents is called, which UpdateVolumeTraces checks
        /// before using it.
        /// </summary>
        internal Dictionary<string, IReadOnlyDictionary<int, double>> GetRouteVolumeComponents()
        {
            return routeVolumeComponents;
        }

        internal void SetRouteVolumeComponents(Dictionary<string, IReadOnlyDictionary<int, double>> value)
        {
            routeVolumeComponents = value;
        }

        /// <summary>
        /// Recomputed on every read through VolumeSegmentFactory.qfz, using the network, this link
        /// and the CalcVolumeBySegment setting; nothing is cached.
        /// </summary>
        public double? DisplayedDemandSummary
        {
            get
            {
                return VolumeSegmentFactory.qfz(this.Network, this, Properties.Settings.Default.CalcVolumeBySegment, false);
            }
        }

        /// <summary>
        /// In Difference mode SetBandwidthPerimeterPoints draws the gap between this and
        /// DemandVolumeByVehicleType.
        /// </summary>
        public VISSIMVolumebyVehicleType UserDefinedVolumeByVehicleType { get; } = new VISSIMVolumebyVehicleType(); //// 用户定义的，而非网络编辑器中的

        /// <summary>
        /// Recomputed from CenterLinePoints on every access, so each read walks the whole polyline.
        /// </summary>
        public Bounds Bounds { get { return GeometryHelper.cuo(this.CenterLinePoints); } }

        /// <summary>
        /// Starts as the default Envelope and is only filled by InitEnvelope; it is returned by
        /// readonly reference to avoid copying the struct for the spatial index.
        /// </summary>
        private Envelope envelope;

        public ref readonly Envelope Envelope => ref envelope;

        /// <summary>
        /// Must be called after CenterLinePoints is set and again after it changes, or the spatial
        /// index sees stale bounds; each of the four Bounds reads recomputes them.
        /// </summary>
        public void InitEnvelope()
        {
            this.envelope = new Envelope(Bounds.MinX, Bounds.MinY, Bounds.MaxX, Bounds.MaxY);
        }

        public Dictionary<int, LinkCountRecord> CollectedLinkCounts { get; } = new Dictionary<int, LinkCountRecord>();

        /// <summary>
        /// Link时间15分钟因子字典
        /// </summary>
        public Dictionary<int,double> FifteenMinuteDistributionFactors { get; } = new Dictionary<int, double>();

        /// <summary>
        /// Falls back to "*" when Network, its ProjectSettings or the setting itself is null or
        /// empty, so an unattached link counts every vehicle type.
        /// </summary>
        protected string VolumeVehicleTypes => string.IsNullOrEmpty(this.Network?.ProjectSettings?.VolumeVehicleTypes) ? "*" : this.Network.ProjectSettings.VolumeVehicleTypes;

        /// <summary>
        /// When VehicleTypeParser.hmp yields "*" the full total is returned; otherwise only types
        /// listed by VehicleTypeParser.adsi and present in the demand are summed. For example, if
        /// adsi yields 10 and 20 and the demand holds 10→100 and 30→50, the result is 100, because
        /// type 20 is absent and type 30 is not listed.
        /// </summary>
        public double GetVolumebyVehicletypes()
        {
            double d = 0;
            string excludeVehicleTypes = VehicleTypeParser.hmp(VolumeVehicleTypes);
            if (excludeVehicleTypes == "*") return DemandVolumeByVehicleType.TotalVolume;
            IEnumerable<int> includeVehicleTypes = VehicleTypeParser.adsi(VolumeVehicleTypes);

            foreach (int vt in includeVehicleTypes)
            {
                if (DemandVolumeByVehicleType.ContainsVehicleType(vt))
                {
                    d += DemandVolumeByVehicleType[vt];
                }
            }
            return d;
        }

        /// <summary>
        /// Same filtering as GetVolumebyVehicletypes, applied to the user-defined volumes instead
        /// of the demand volumes.
        /// </summary>
        public double GetUserDefinedVolumebyVehicletypes()
        {
            double d = 0;
            string excludeVehicleTypes = VehicleTypeParser.hmp(VolumeVehicleTypes);
            if (excludeVehicleTypes == "*") return UserDefinedVolumeByVehicleType.TotalVolume;
            IEnumerable<int> includeVehicleTypes = VehicleTypeParser.adsi(VolumeVehicleTypes);

            foreach (int vt in includeVehicleTypes)
            {
                if (UserDefinedVolumeByVehicleType.ContainsVehicleType(vt))
                {
                    d += UserDefinedVolumeByVehicleType[vt];
                }
            }

            return d;
        }

        /// <summary>
        /// Scales the filtered demand by Network.DemandHourlyFactor, so Network must be set.
        /// </summary>
        public double GetHourlyDemandbyVehicletypes()
        {
            return this.GetVolumebyVehicletypes() * Network.DemandHourlyFactor;  
        }

        /// <summary>
        /// Looks up the link behaviour type, takes its driving behaviour ID from ltu(), and
        /// multiplies that type's per-lane Capacity by NumofLanes; for example, 1800 per lane on 3
        /// lanes gives 5400. It returns 0 when the driving behaviour is missing, its Capacity is
        /// null, or the product is not positive, since a null comparison is false.
        /// </summary>
        public int GetCapacity()
        {
            var n = Network;
            var blt = n.LinkBehaviorTypes[LinkBehaviorTypeID];
            var dbtid = blt.ltu();
            if (n.DrivingBehaviorTypes.ContainsKey(dbtid))
            {
                var capacity = n.DrivingBehaviorTypes[dbtid]?.Capacity * NumofLanes;
                if (capacity > 0) return capacity ?? 0;
            }

            return 0;
        }

        /// <summary>
        /// 读取 Link 的某一路段的车辆组织
        /// </summary>
        /// <param name="segIndex"> Segment 的标号，非 Segment ID。 </param>
        /// <returns></returns>
        public double GetSegVolumebyVehicletypes(int segIndex =0)
        {
            // segIndex is the position key in GraphSegmentVolumeDict; an absent key yields 0 in
            // both branches, and the type filter works as in GetVolumebyVehicletypes.
            double d = 0;
            string excludeVehicleTypes = VehicleTypeParser.hmp(VolumeVehicleTypes);
            if (excludeVehicleTypes == "*")
            {
                if (GraphSegmentVolumeDict.ContainsKey(segIndex))
                    d = GraphSegmentVolumeDict[segIndex].TotalVolume;
            }
            else
            {
                IEnumerable<int> includeVehicleTypes = VehicleTypeParser.adsi(VolumeVehicleTypes);
                
                foreach (int vt in includeVehicleTypes)
                {
                    if (GraphSegmentVolumeDict.ContainsKey(segIndex)&&GraphSegmentVolumeDict[segIndex].ContainsVehicleType(vt))
                    {
                        d += GraphSegmentVolumeDict[segIndex][vt];
                    }
                }
            }

            return d;
        }
        /// <summary>
        /// Returns the largest filtered volume across all graph segments, starting from 0, so an
        /// empty dictionary gives 0. For example, segment totals 400, 650 and 500 give 650.
        /// </summary>
        public double GetMaxSegVolumebyVehicletypes()
        {
            double d = 0;
            double d_i ;
            string excludeVehicleTypes = VehicleTypeParser.hmp(VolumeVehicleTypes);
            IEnumerable<int> includeVehicleTypes = VehicleTypeParser.adsi(VolumeVehicleTypes);

            foreach (var item in GraphSegmentVolumeDict)
            {
                if (excludeVehicleTypes == "*")
                {
                    if (d < item.Value.TotalVolume)
                        d = item.Value.TotalVolume;
                }
                else
                {
                    d_i = 0;
                    foreach (int vt in includeVehicleTypes)
                    {
                        if (item.Value.ContainsVehicleType(vt))
                        {
                            d_i += item.Value[vt];
                        }
                    }
                    if (d < d_i)
                        d = d_i;
                }
            }

            return d;
        }

        /// <summary>
        /// Adds SortedCenterLinePoints itself, not a copy, as segment 0 when CollectionHelper.qen
        /// returns false for the list; being virtual, a derived type can supply its own
        /// segmentation.
        /// </summary>
        public virtual void SetGraphSegment_SortedPoints_List() //// 绘制动态指标图时，路线的排序点集
        {
            if (!CollectionHelper.qen(GraphSegment_SortedPoints_List))
                GraphSegment_SortedPoints_List.Add(this.SortedCenterLinePoints);

        }
        /// <summary>
        /// Uses LabelPoint and LabelVector as they stand, so SetLCLabelPoint_Vector has to run
        /// first or default values are stored; nothing happens if the dictionary already has
        /// entries.
        /// </summary>
        public virtual void SetGraphSegment_Label_Point_Vector() //// 绘制动态指标图时，在路线的标签位置和方向
        {
            if (!GraphSegmentLabelPointDict.Any())
            {
                GraphSegmentLabelPointDict.Add(0, this.LabelPoint);
                GraphSegmentLabelVectorDict.Add(0, this.LabelVector);
            }

        }

        /// <summary>
        /// Indexes the last element, so an empty CenterLine3DPoints throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public Point3D EndPoint3D
        {
            get
            {
                var pt = this.CenterLine3DPoints[CenterLine3DPoints.Count - 1];
                return pt.ToPoint3D();
            }
        }

        public Point EndPoint
        {
            get
            {
                return this.CenterLinePoints[CenterLinePoints.Count - 1];
            }
        }

        /// <summary>
        /// Calls SetPerimeterPoints with default arguments on every test, then checks the point
        /// against the resulting PerimeterPoints polygon.
        /// </summary>
        public bool ContainPoint(Point pt)
        {
            this.SetPerimeterPoints();
            return GeometryHelper.cuo(pt, PerimeterPoints);
        }

        public string DesiredDirection { get; set; } = "*";

        public double DesiredSpeed { get; set; }
        public Dictionary<int, Dictionary<int, HashSet<int>>> DesiredSpeedDistributionsByLane
        {
            get; set;
        } = new Dictionary<int, Dictionary<int, HashSet<int>>>();

        /// <summary>
        /// 直接设置的车道期望速度簇（车道ID, 期望速度）
        /// 对应 VISSIM .inpx 中的 &lt;LANE_EDIT&gt; &lt;ATTRIBUTE ATTR_NAME="DESIREDSPEED" /&gt;
        /// </summary>
        public Dictionary<int, double> DesiredSpeedByLane { get; set; } = new Dictionary<int, double>();

        public Dictionary<int, List<SegmentRecord>> DesiredSpeedSegmentsByLane { get; } = new Dictionary<int, List<SegmentRecord>>();
        public HashSet<int> InferredDesiredSpeedLanes { get; } = new HashSet<int>();

        public bool HasMixedDesiredSpeed
        {
            get; set;
        }

        public int DisplayTypeID { get; set; } = 1;

        /// <summary>
        /// 车道显示类型（车道ID, 显示类型ID），对应 VISSIM .inpx 中的 &lt;LANE_EDIT&gt; &lt;ATTRIBUTE ATTR_NAME="DISPLAYTYPESID" /&gt;
        /// 为空时默认使用车道编辑器下拉框 ID=1 作为绘制样式
        /// </summary>
        public Dictionary<int, int> LaneDisplayTypeIDs { get; set; } = new Dictionary<int, int>();

        /// <summary>
        /// 车道轮廓特性（车道ID, 行为类型ID），对应 VISSIM .inpx 中的 &lt;LANE_EDIT&gt; &lt;ATTRIBUTE ATTR_NAME="LINK_BEH_TYPE" /&gt;
        /// LINK_BEH_TYPE 的作用
        /// 仿真行为：设置该车道上的驾驶行为模式（如跟驰模型）。
        /// 图形显示：与驾驶行为类型类似，但专注于路段的视觉属性设置。
        /// 默认对应 LINK_BEH_TYPE = 1
        /// </summary>
        public Dictionary<int, int> LaneBehaviorTypeIDs { get; set; } = new Dictionary<int, int>();

        public double EmergencyStopDistance { get; set; } = 5d;

        /// <summary>
        /// 评估路段长度 
        /// </summary>
        public double EvalSegmentLength { get; set; } = 10d;

        /// <summary>
        /// Stored as text and read by GradientPercent as a fraction, so "0.03" means 3 percent.
        /// </summary>
        public string Gradient { get; set; } = Settings.Default.DefaultGradient;

        /// <summary>
        /// Either derives the slope from Z coordinates or parses Gradient, depending on
        /// Network.GradientFromZCoordinates; a null Network selects parsing.
        /// </summary>
        public double GradientPercent
        {
            get
            {
                double x;
                var gradientFromZCoordinates = Network?.GradientFromZCoordinates ?? false;
                // Rise is end Z minus start Z, divided by the summed horizontal lengths of the
                // polyline pieces; for points (0,0,0) and (100,0,2) this gives 2/100*100 = 2.
                if (gradientFromZCoordinates)
                {
                    var pl = CenterLine3DPoints;
                    double chord_length=0;
                    for (var i = 1; i < pl.Count; i++)
                    {
                        chord_length = chord_length + Math.Sqrt(Math.Pow(pl[i].X - pl[i-1].X, 2) + Math.Pow(pl[i].Y - pl[i-1].Y, 2));
                    }
                    // With fewer than two points, or a polyline under 0.01 long, the length stays
                    // below the threshold and the result is 0, so no last-point indexing happens
                    // on an empty list.
                    if (chord_length >= 0.01)
                        x = (pl[pl.Count - 1].Z - pl[0].Z)/ chord_length*100;
                    else
                        x = 0;
                }
                else
                {
                    // Parses with the invariant culture so "." is the decimal separator on any
                    // machine; text that does not parse gives 0.
                    x = double.TryParse(this.Gradient, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d * 100 : 0;
                }

                return x;
            }
        }

        public bool HasOvtLn { get; set; } = false;

        public long ID { get; set; } = 0;

        public bool IsEvaluated { get; set; } = true;

        public bool IsEvalLaneChangeRecord { get; set; } = true;

        public bool IsEvalVehicleRecord { get; set; } = true;

        public bool IsLaneChangeDistancePerLane { get; set; } = false;

        public bool IsOnlyOvertakeBus { get; set; } = false;

        public bool IsPedArea { get; set; } = false;

        public bool IsShowLabel { get; set; } = true;

        public bool HasRSA { get; set; } = false;

        public bool ShowClassifiedValues { get; set; } = true;

        public bool ShowVehicle { get; set; } = true;

        public float DesSpeedFact { get; set; } = 1;

        public bool ConsVehInDynPot { get; set; } = false;

        public bool NetPerfEvalAct { get; set; } = true;

        public float VehDynPotG { get; set; } = 3;

        /// <summary>
        /// Passes half of Length, not a value measured from CenterLinePoints, to GeometryHelper.cup
        /// and GeometryHelper.aczx.
        /// </summary>
        public void SetLCLabelPoint_Vector()
        {
            this.LabelPoint = GeometryHelper.cup(this.CenterLinePoints, Length / 2);
            this.LabelVector = GeometryHelper.aczx(this.CenterLinePoints, Length / 2);
        }

        public Point LabelPoint { get; set; }

        public Vector LabelVector { get; set; }

        /// <summary>
        /// Replaces both dictionaries with new instances, so any reference to the old ones held
        /// elsewhere no longer sees updates.
        /// </summary>
        public void SetEvalSegment_Label_Point_Vector() //// 绘制指标图时，在路线的标签位置和方向
        {
            this.LinkEvalSegmentLabelPointDict = new Dictionary<int, Point>();
            this.LinkEvalSegmentLabelVectorDict = new Dictionary<int, Vector>();
            this.SetSegment_Label_Point_Vector(this.LinkEvalSegmentLabelPointDict, this.LinkEvalSegmentLabelVectorDict, this.LinkEvalSegment_SortedPoints_List);
        }

        /// <summary>
        /// Key i is the segment's position in segmentSortedPointsList. Existing keys are
        /// overwritten, and keys at or beyond the list's count are left as they were in reused
        /// dictionaries.
        /// </summary>
        protected void SetSegment_Label_Point_Vector(Dictionary<int, Point> segmentLabelPointDict, Dictionary<int, Vector> segmentLabelVectorDict, List<SortedList<double,Point>> segmentSortedPointsList)
        {
            int i = 0;
            foreach (var segSortedList in segmentSortedPointsList)
            {
                var p = segSortedList.Values.ToList();

                var labelPointAtSeg = GeometryHelper.cup(p, -1);
                var labelVectorAtSeg = GeometryHelper.aczx(p, -1);

                if (!segmentLabelPointDict.ContainsKey(i))
                    segmentLabelPointDict.Add(i, labelPointAtSeg);
                else
                    segmentLabelPointDict[i] = labelPointAtSeg;
                if (!segmentLabelVectorDict.ContainsKey(i))
                    segmentLabelVectorDict.Add(i, labelVectorAtSeg);
                else
                    segmentLabelVectorDict[i] = labelVectorAtSeg;

                i += 1;

            }
        }

        /// <summary>
        /// 只存储用户设置的值，最终结果赋值于 VISSIM LinkConnector
        /// </summary>
        public double LabelRelativePointX { get; set; } = 0;

        public double LabelRelativePointY { get; set; } = 0;

        public double LaneChangeDistance { get; set; } = 200;

        public int LaneChangeDistanceDistributionID { get; set; } = 0;

        /// <summary>
        /// Only a Connector instance exposes a value; for any other type the getter returns null,
        /// and assignments are discarded.
        /// </summary>
        public double? ConnectorLaneChangeDistance
        {
            get => this is Connector ? new double?(this.LaneChangeDistance) : (double?)null;
            set { }
        }

        public bool? ConnectorLaneChangeDistancePerLane
        {
            get => this is Connector ? new bool?(this.IsLaneChangeDistancePerLane) : (bool?)null;
            set { }
        }

        public int? ConnectorLaneChangeDistanceDistributionID
        {
            get => this is Connector ? new int?(this.LaneChangeDistanceDistributionID) : (int?)null;
            set { }
        }

        public VISSIMLinkConnectorLaneProperty LaneClosuresClass { get; set; } = new VISSIMLinkConnectorLaneProperty();

        /// <summary>
        /// Index 0 belongs to the rightmost lane in all fallback offset calculations; entries are
        /// read up to NumofLanes-1, so the list must be at least that long.
        /// </summary>
        public List<float> LaneWidth { get; set; } = new List<float>();

        /// <summary>
        /// Sum of LaneWidth; an empty list gives 0.
        /// </summary>
        public float TotalWidth
        {
            get
            {
                var w = 0.0f;
                foreach (var lw in LaneWidth) w += lw;
                return w;
            }
        }

        /// <summary>
        /// Lane widths at the far end of a connector; whenever its total differs from TotalWidth,
        /// the geometry methods pass an end-side offset as well.
        /// </summary>
        public List<float> ToLaneWidth { get; set; } = new List<float>();

        public float TotalToWidth
        {
            get
            {
                var w = 0.0f;
                foreach (var lw in ToLaneWidth) w += lw;
                return w;
            }
        }

        public List<int> FromLinkLanes { get; set; } = new List<int>();

        public List<int> ToLinkLanes { get; set; } = new List<int>();

        public List<int> LaneMarkingTypes { get; set; } = new List<int>();


        /// <summary>
        /// Queried with 1-based lane numbers through ContainLane in SetLaneMarkingPoints.
        /// </summary>
        public VISSIMLinkConnectorLaneProperty NoLeftLaneChangeVehicleClassbyLane { get; set; } = new VISSIMLinkConnectorLaneProperty();

        public VISSIMLinkConnectorLaneProperty NoRightLaneChangeVehicleClassbyLane { get; set; } = new VISSIMLinkConnectorLaneProperty();

        /// <summary>
        /// Keyed by 1-based lane number; a true value blocks the move for every vehicle type, and a
        /// missing key counts as not blocked.
        /// </summary>
        public Dictionary<int, bool> NoLeftLaneChangeForALLVehTypes { get; set; } = new Dictionary<int, bool>();

        public Dictionary<int, bool> NoRightLaneChangeForALLVehTypes { get; set; } = new Dictionary<int, bool>();

        /// <summary>
        /// 计算并存储最左侧车道的外边界边线
        /// </summary>
        public List<Point> LeftPerimeterPoints { get; set; } = new List<Point>();

        /// <summary>
        /// Independent of CenterLinePoints; it is used as the end distance of the last evaluation
        /// segment and for label placement.
        /// </summary>
        public virtual double Length { get; set; } = 0;

        public string Level { get; set; }

        /// <summary>
        /// Keys are built as "{startTime}_{laneID}_{segStart}"; lane 0 denotes whole-link records
        /// rather than a single lane.
        /// </summary>
        public Dictionary<string, LinkEvalResult> LinkEvalResultsDict { get; set; } = new Dictionary<string, LinkEvalResult>();  //// string: startTime, lane, segStart

        /// <summary>
        /// NaN means not yet computed; Calculate_LinkLevel_LinkEvalResults fills these and
        /// ClearLinkLevelLinkEvalResults restores NaN.
        /// </summary>
        public double LinkEvalDensity0 { get; set; } = double.NaN;
        public double LinkEvalVolume0 { get; set; } = double.NaN;
        public double LinkEvalSpeed0 { get; set; } = double.NaN;

        public bool RvsPark { get; set; } = false;  

        /// <summary>
        /// 车辆是否产生尾气排放
        /// </summary>
        public bool EmiCalcAct { get; set; } = false;

        /// <summary>
        /// Link的评估段，排序点表
        /// </summary>
        public void UpdateLinkEval_Segment_SortedPoints_List(int startTime)
        {
            // Segment boundaries are the distinct SegStartDistance values of the records for
            // startTime on one lane. Each segment runs to the next start, and the last runs to
            // Length. For example, starts 0, 50 and 120 on a 200-long link give segments 0–50,
            // 50–120 and 120–200.
            this.LinkEvalSegment_SortedPoints_List = new List<SortedList<double, Point>>();
            int i = 0;
            bool segmentByLane = false;
            double startD ;
            double endD;
            Point startPoint ;
            Point endPoint;

            List<List<Point>> list;

            List<Point> points;
            double startD2;
            double endD2;

            // If any lane-level record exists for this time, lane 1's boundaries are used for the
            // link line and for every lane.
            if (LinkEvalResultsDict.Values.Any(a => a.StartTime == startTime && a.LaneID > 0))
            {
                i = 1;
                segmentByLane = true;
                // Only reset when lane-level records exist; otherwise the per-lane list keeps its
                // previous content.
                this.LinkEvalSegment_SortedPoints_List_byLane = new List<List<List<Point>>>();
            }

            var lerList = LinkEvalResultsDict.Values.Where(a=>a.StartTime==startTime &&a.LaneID==i).OrderBy(a =>a.SegStartDistance).ToList();
            // Distinct removes starts repeated across records, so each boundary produces exactly
            // one segment.
            var startDList = lerList.Select(a=>a.SegStartDistance).Distinct().ToList();
            var count = startDList.Count();




            for (int j = 0; j < count; j++)
            {
                //// startD 表达的是，该评估段离 Link 起始点的距离
                startD = startDList[j];
                endD = (j < count - 1) ? startDList[j + 1] : this.Length;

                startPoint = GetPointFromDistance(startD);
                // The last segment ends on the final centre-line vertex, not on a point computed
                // from Length.
                endPoint = (j < count - 1) ? GetPointFromDistance(endD) : this.EndPoint;

                Update_Segment_SortedPoints_List(this.LinkEvalSegment_SortedPoints_List, startPoint, endPoint, startD, endD);
            }

            if (segmentByLane)
            {
                // Lanes here are 0-based indexes into CenterLanePoints_byLane and
                // SortedCenterLinePoints_byLane, while record lane IDs start at 1; both lists need
                // NumofLanes entries, which UpdatePoints provides.
                for (i = 0; i < NumofLanes; i++) 
                {
                    list = new List<List<Point>>();

                    for (int j = 0; j < count; j++)
                    {
                        points = CenterLanePoints_byLane[i];

                        startD2 = startDList[j];
                        endD2 = (j < count - 1) ? startDList[j + 1] : this.Length;


                        startPoint = GetPointFromDistanceAndLane(startD2, i);
                        // The last piece of each lane ends on that lane's own final point.
                        endPoint = (j < count - 1) ? GetPointFromDistanceAndLane(endD2, i) : points[points.Count - 1];

                        Update_Segment_PointsList_byLane(list, startPoint, endPoint, startD2, endD2, i);
                    }

                    this.LinkEvalSegment_SortedPoints_List_byLane.Add(list);
                }
            }


        }

        /// <summary>
        /// 为一条车道生成指定区间的分段点集
        /// </summary>
        /// <param name="segmentsCenterLinePointsList">要放置到的segment组</param>
        /// <param name="startPoint">该segment的起始点</param>
        /// <param name="endPoint">该segment的终止点</param>
        /// <param name="startLength">该segment的起始点位置</param>
        /// <param name="endLength">该segment的终止点位置</param>
        /// <param name="laneID">车道索引</param>
        protected void Update_Segment_PointsList_byLane(List<List<Point>> segmentsCenterLinePointsList, Point startPoint, Point endPoint, double startLength, double endLength, int laneID)
        {
            // Produces a plain list: startPoint, then the lane's vertices whose key lies strictly
            // between the two lengths, then endPoint. The keys are distances along the lane's own
            // line, while the limits come from link distances.
            var centerLine = new List<Point>();
            centerLine.Add(startPoint);

            // Strict comparisons skip vertices lying exactly on a limit, so they are not
            // duplicated next to startPoint or endPoint.
            foreach (var sortedPair in this.SortedCenterLinePoints_byLane[laneID])
            {
                if (sortedPair.Key > startLength && sortedPair.Key < endLength)
                    centerLine.Add(sortedPair.Value);
            }

            centerLine.Add(endPoint);

            segmentsCenterLinePointsList.Add(centerLine);
        }

        /// <summary>
        /// 为Link中心线生成指定区间的排序分段点集
        /// </summary>
        /// <param name="segmentsCenterLinePointsList">要放置到的segment组</param>
        /// <param name="startPoint">该segment的起始点</param>
        /// <param name="endPoint">该segment的终止点</param>
        /// <param name="startLength">该segment的起始点位置</param>
        /// <param name="endLength">该segment的终止点位置</param>
        public void Update_Segment_SortedPoints_List(List<SortedList<double,Point>> segmentsCenterLinePointsList, Point startPoint, Point endPoint, double startLength, double endLength)
        {
            // Both end keys are added first, so startLength must differ from endLength:
            // SortedList.Add throws on a repeated key. Interior vertices with keys strictly
            // between the limits are then merged in order.
            var centerLine = new SortedList<double, Point>();
            centerLine.Add(startLength,startPoint);
            centerLine.Add(endLength, endPoint);

            foreach (var sortedPair in this.SortedCenterLinePoints)
            {
                if (sortedPair.Key > startLength && sortedPair.Key < endLength)
                    centerLine.Add(sortedPair.Key, sortedPair.Value);
            }

            segmentsCenterLinePointsList.Add(centerLine);
        }


        /// <summary>
        /// Returns [density, volume, speed] for one lane, weighting each segment by its SegRatio.
        /// Returns [0, 0, NaN] when there are no records, and null after showing an error box if
        /// anything throws.
        /// </summary>
        protected List<double> GetLinkEvalMOEs_onLane_CombiningSegment(int startTime, int laneID)
        {
            List<double> kv;
            try
            {
                // All four queries use the same filter and ordering, so index n of ratiosl matches
                // element n of the density, volume and speed sequences.
                var ratiosl = this.LinkEvalResultsDict.Values.Where(a => a.StartTime == startTime && a.LaneID == laneID).OrderBy(a => a.SegStartDistance).Select(a => a.SegRatio).ToList();

                var dl = this.LinkEvalResultsDict.Values.Where(a => a.StartTime == startTime && a.LaneID == laneID).OrderBy(a => a.SegStartDistance).Select(a => a.Density);
                var vl = this.LinkEvalResultsDict.Values.Where(a => a.StartTime == startTime && a.LaneID == laneID).OrderBy(a => a.SegStartDistance).Select(a => a.Volume);
                var sl = this.LinkEvalResultsDict.Values.Where(a => a.StartTime == startTime && a.LaneID == laneID).OrderBy(a => a.SegStartDistance).Select(a => a.Speed);

                double k =  dl.Select((xi,index)=>xi*ratiosl[index]).Sum();
                double v =  vl.Select((xi, index) => xi * ratiosl[index]).Sum();
                double kvi = sl.Select((xi, index) => (xi ?? 0) * ratiosl[index]).Sum();
                double vki = sl.Select((xi, index) => xi.HasValue ? ratiosl[index] : 0).Sum();

                double sumRatio= ratiosl.Sum();
                // An empty ratio list also sums to 0, so the count test is only a guard that makes
                // this case explicit.
                if (ratiosl.Count == 0 || sumRatio <= 0)
                {
                    
                    kv = new List<double>() { 0, 0, double.NaN };
                }
                else
                {               
                    // Speed is taken before normalising; both sums scale by the same factor, so
                    // v/k is unaffected. For ratios 0.5 and 0.5, densities 20 and 10, and volumes
                    // 1000 and 800, k=15, v=900 and s=60. With no density, the ratio-weighted mean
                    // of the non-null speeds is used instead.
                    double s = k > 0 ? v / k : vki > 0 ? kvi / vki : double.NaN;
                    k /= sumRatio;
                    v /= sumRatio;

                    kv = new List<double>() { k, v, s };
                }
               
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + Environment.NewLine + $"[LinkID][Lane]: [{this.ID}][{laneID}]", Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                kv = null;
            }
            return kv;
        }


        /// <summary>
        /// The first key of the chosen segment is its start distance; it is converted when
        /// ShortDistanceUnit is 1 and then truncated by the int cast, so 12.7 becomes 12 when no
        /// rounding occurred. An empty segment yields the default key, 0.
        /// </summary>
        public int GetEvalSegment_StartDistance_Feet(int segIndex)  //// 外部应用，20240704
        {
            var d = this.LinkEvalSegment_SortedPoints_List[segIndex].FirstOrDefault().Key;
            if(this.Network.ShortDistanceUnit == 1)   //// 显示单位制
                d = Math.Round(DistanceFormatter.jjt(d));  //// 米转换为英尺
            return (int)(d);
        }

        /// <summary>
        /// 获取按Segment评估的指定车道Link评估MOE
        /// </summary>
        /// <param name="type">评估类型</param>
        /// <param name="segStartDistance">指定segment的开始distance at beginning</param>
        /// <param name="startTime">指定评估时间</param>
        /// <param name="laneID">指定车道，填零时表示，平均这条Link上的车道</param>
        /// <returns></returns>
        public double GetLinkEvalMOE_bySegmentDistance_byLane(MoeType type, int segStartDistance, int startTime, int laneID = 0)
        {
            // An exact record for time, lane and start is returned directly. A missing lane-level
            // record gives NaN. A missing lane-0 record makes the method aggregate every record at
            // that start and time.
            double d;
            IEnumerable<LinkEvalResult> lers;          
            var key = string.Format($"{startTime}_{laneID}_{segStartDistance}");
            if (this.LinkEvalResultsDict.TryGetValue(key, out LinkEvalResult ler))
            {
                switch (type)
                {
                    case MoeType.Density:
                        return ler.Density;
                    case MoeType.Speed:
                        return ler.Speed ?? double.NaN;
                    case MoeType.Volume:
                        return ler.Volume;
                    default:
                        return 0;
                }
            }
            else if(laneID > 0)
            {
                // NaN here lets callers tell "no data for this lane" apart from a real zero.
                d = double.NaN;
                return d; //// Lane Speed(Density, Volume) = NaN
            }
            // The query is deferred and re-enumerated by each Count and Sum below; it matches
            // records of every lane, including lane 0 if any exist.
            lers = this.LinkEvalResultsDict.Values.Where(a => a.SegStartDistance == segStartDistance && a.StartTime == startTime );
               
            switch (type)
            {
                case MoeType.Density:
                    if (lers != null && lers.Count() > 0)
                        return lers.Select(a => a.Density).Sum();

                    AppLogging.lam(Network, ResourceStrings.GetString(751985052), $"Start_time:\t{startTime}", ResourceStrings.GetString(751985147), default(Point), null, null, null, null, null, false, null, default(DiagnosticLevel), null);
                    
                    
                    return 0;

                case MoeType.Speed:
                    List<LinkEvalResult> ler0;
                    ler0 = lers.Where(a => a.Volume > 0).ToList();  //// 仅仅考虑有交通量的车道速度
                    double d1 = lers.Sum(a => a.SegLength);
                    var v1 = ler0.Sum(a => a.Volume);

                    
                    // Speed is the volume of lanes that carry traffic divided by the density of
                    // all lanes; for example, volumes 900 and 500 over densities 15 and 10 give
                    // 56.
                    var d3 = lers.Sum(a => a.Density);
                    if (d1 > 0 && d3 > 0 && ler0.Count > 0)
                    {
                        d = v1 / d3;
                        return d;
                    }
                    else if (d3> 0 && ler0.Count>0)
                    {
                        d = v1 / d3;
                        return d;
                    }
                    else if (lers != null && lers.Count() > 0)
                    {
                        // With no volume or density to weight by, StatisticsHelper.lvk combines
                        // the raw speeds; NaN results if it returns null.
                        d = StatisticsHelper.lvk(lers.Select(a => a.Speed)) ?? double.NaN;
                        return d;
                    }
                    AppLogging.lam(Network, ResourceStrings.GetString(751985052), $"Start_time:\t{startTime}", ResourceStrings.GetString(751985147), default(Point), null, null, null, null, null, false, null, default(DiagnosticLevel), null);
                    return 0;
                    
                case MoeType.Volume:
                    if (lers != null && lers.Count() > 0)
                        return lers.Select(a=>a.Volume).Sum();
                    AppLogging.lam(Network, ResourceStrings.GetString(751985052), $"Start_time:\t{startTime}", ResourceStrings.GetString(751985147), default(Point), null, null, null, null, null, false, null, default(DiagnosticLevel), null);
                    return 0;    
                    
            }
            return 0;
        }

      
        /// <summary>
        /// Resets to NaN, the same sentinel the properties start with.
        /// </summary>
        public void ClearLinkLevelLinkEvalResults()
        {
          
            this.LinkEvalDensity0 = double.NaN;
            this.LinkEvalVolume0 = double.NaN;
            this.LinkEvalSpeed0  = double.NaN;
        }
        
        /// <summary>
        /// 计算LinkEval的Link水平的MOE
        /// </summary>
        /// <param name="startTime">评估的开始时间</param>
        public void Calculate_LinkLevel_LinkEvalResults(int startTime)
        {
            // Runs only if records exist for startTime; otherwise the link-level values are
            // cleared. For lane-level data, density and volume are summed over lanes 1..NumofLanes
            // and speed is total volume over total density. For example, lanes [15,900,60] and
            // [10,500,50] give 25, 1400 and 56.
            try
            {
                if (this.LinkEvalResultsDict.Values.Any(a => a.StartTime == startTime))
                {
                    // The lane test looks at records of any start time, not only startTime.
                    if(this.LinkEvalResultsDict.Values.Any(a => a.LaneID >0 ))
                    {
                        List<double> dl = new List<double>();
                        List<double> vl = new List<double>();
                        List<double> sl = new List<double>();  // density speed volume list
                        for (int laneIndex = 1; laneIndex <= NumofLanes; laneIndex++)
                        {
                            List<double> lt = GetLinkEvalMOEs_onLane_CombiningSegment(startTime, laneIndex);
                            // If the helper returned null after an error, this indexing throws and
                            // the outer catch reports it through ErrorReporter.ebm before any
                            // property is assigned.
                            dl.Add(lt[0]);
                            vl.Add(lt[1]);
                            sl.Add(lt[2]);
                        }

                        double d = dl.Sum();
                        double v = vl.Sum(); 
                        
                        double vk = sl.Select((sp, index) => sp * vl[index]).Sum();
                        // Fallback for zero total volume: StatisticsHelper.lvk over the lane
                        // speeds; it is used only when total density is not positive.
                        double s = v > 0 ? vk / v : StatisticsHelper.lvk(sl.Select(sp => (double?)sp)) ?? double.NaN;

                        this.LinkEvalDensity0 = d;
                        this.LinkEvalVolume0 = v;
                        this.LinkEvalSpeed0 = d > 0 ? v / d : s; //// 全线速度 20240723

                    }
                    else
                    {
                        // Whole-link records only: the lane-0 combination is copied as is.
                        List<double> a = GetLinkEvalMOEs_onLane_CombiningSegment(startTime, 0);
                        this.LinkEvalDensity0 = a[0];
                        this.LinkEvalVolume0 = a[1];
                        this.LinkEvalSpeed0 = a[2];
                    }
                }
                else
                    this.ClearLinkLevelLinkEvalResults();
            }
            catch (Exception ex)
            {
                ErrorReporter.ebm(null, "Calculate Link Level LinkEval Results", ex);
            }
            
        }



        public double LookAheadDistOvt { get; set; } = 500;  //// m

        public double MesoFollowUpGap { get; set; } = 0;

        public double MesoSpeed { get; set; } = 50;

        public string MesoSpeedModel { get; set; } = Settings.Default.LinkDefault_MesoSpeedModel;

        public string Name { get; set; }

        /// <summary>
        /// Null by default; volume, capacity, gradient and evaluation methods all reach through it.
        /// </summary>
        public VISSIMNetwork Network { get; set; } = null;

        public string NoLaneChange { get; set; } = string.Empty;

        /// <summary>
        /// Drives every per-lane loop; lane lists, LaneWidth and LaneKeys are sized or read against
        /// it.
        /// </summary>
        public int NumofLanes { get; set; } = 0;

        public bool OvtOnlyPT { get; set; } = false;

        public double OvtSpeedFact { get; set; } = 1.3;

        /// <summary>
        /// Each entry is a key into Network.PassByComboVolumeDict; UpdateVolumeTraces parses
        /// entries as decision ID, hyphen and route ID.
        /// </summary>
        public List<string> PassByRoutingRouteIDs { get; set; } = new List<string>();

        /// <summary>
        /// Closed polygon built by SetPerimeterPoints: right edge forward, then left edge reversed;
        /// ContainPoint tests against it.
        /// </summary>
        public List<Point> PerimeterPoints { get; set; } = new List<Point>();

        public List<Point> RightPerimeterPoints { get; set; } = new List<Point>();

        public List<VISSIMRouteEndMarker> RouteEndMarkers { get; set; } = new List<VISSIMRouteEndMarker>();

        public Dictionary<int, Point> LinkEvalSegmentLabelPointDict { get; set; } = new Dictionary<int, Point>();
        public Dictionary<int, Vector> LinkEvalSegmentLabelVectorDict { get; set; } = new Dictionary<int, Vector>();

        public Dictionary<int, Point> GraphSegmentLabelPointDict { get; set; } = new Dictionary<int, Point>();

        public Dictionary<int, Vector> GraphSegmentLabelVectorDict { get; set; } = new Dictionary<int, Vector>();

        /// <summary>
        /// Keyed by graph segment index, the same index used by GraphSegment_SortedPoints_List.
        /// </summary>
        public Dictionary<int, VISSIMVolumebyVehicleType> GraphSegmentVolumeDict { get; set; } = new Dictionary<int, VISSIMVolumebyVehicleType>();

        public Dictionary<int, Dictionary<string, double>> GraphSegmentVolumeComponentsDict { get; set; } = new Dictionary<int, Dictionary<string, double>>();

        public bool ShowLinkBar { get; set; } = true;

        public Dictionary<string, VISSIMVolumebyVehicleType> OverflowDownstreamComboVolume { get; set; } = new Dictionary<string, VISSIMVolumebyVehicleType>();

        public float Surcharge1 { get; set; } = 0f;

        public float Surcharge2 { get; set; } = 0f;

        public double Thickness { get; set; } = 0;

        /// <summary>
        /// 获取指定分段的交通量组成
        /// </summary>
        /// <param name="segIndex">分段索引</param>
        /// <returns></returns>
        public VISSIMVolumeTraces GraphSegmentVolumeTraces(int segIndex)  
        {
            // Throws KeyNotFoundException when segIndex has no component entry. Otherwise each
            // component key becomes a trace with its volume and a display name, which stays empty
            // unless the key matches one of the two patterns below.
            VolumeTraces.Clear();

            int v;
            string tpv;
            var dict = GraphSegmentVolumeComponentsDict[segIndex];

            foreach (var pair in dict)
            {
                v = pair.Key.IndexOf('-');
                tpv = string.Empty;
                // Requires a hyphen after at least one character and numeric text on both sides;
                // for example, "12-3" resolves through GetRouteName(12, 3, false).
                if (v > 0 && long.TryParse(pair.Key.Substring(0, v), out long routeDesID) && long.TryParse(pair.Key.Substring(v + 1), out long routeID))
                {
                    tpv = Network.GetRouteName(routeDesID, routeID, false);
                }
                else if (pair.Key.StartsWith("Volume@L") || pair.Key.StartsWith("InputVol@"))
                {
                    tpv = this.GetDisplayNameFromVissimPath(pair.Key);
                }
                VolumeTraces.Add(new VolumeSource(pair.Key, pair.Value, tpv));
            }

            return VolumeTraces;
        }

        /// <summary>
        /// Lists the sources behind this link's demand. When the network holds valid demand that is
        /// not calculated by segment and route components are set, each component becomes one
        /// summed trace; otherwise traces are rebuilt from the same sources
        /// SumDemandVolumeByVehicleType adds.
        /// </summary>
        public void UpdateVolumeTraces(CalculationPeriod calculationPeriod)
        {
            VolumeTraces.Clear();
            string tpv;
            

            // 获取 routing 决策点的流量
            if (Network.HasValidDemandVolume && !Network.DemandVolumeCalculatedBySegment && GetRouteVolumeComponents() != null)
            {
                foreach (var contributor in GetRouteVolumeComponents())  
                {
                    VolumeTraces.Add(new VolumeSource(contributor.Key, contributor.Value.Values.Sum(), GetDisplayNameFromVissimPath(contributor.Key)));
                }
            }
            else
            {
                // Only routes whose combined volume is positive get a trace; PassByComboVolumeDict
                // must contain every listed key.
                foreach (var item in this.PassByRoutingRouteIDs)
                {
                    if (Network.PassByComboVolumeDict[item].TotalVolume>0)  //// 2020-08-05，增加，仅交通量非零时才添加
                    {
                        // The decision part may carry a prefix read from ResourceStrings that
                        // marks the route as partial and is stripped by one character; empty ID
                        // text is converted from a resource-string default.
                        int separator = item.IndexOf('-');
                        tpv = string.Empty;
                        if (separator > 0)
                        {
                            string idText = item.Substring(0, separator);
                            bool isPartial = false;
                            if (idText.StartsWith(ResourceStrings.GetString(752271849)))
                            {
                                isPartial = true;
                                idText = idText.Substring(1);
                            }
                            long decisionID = Convert.ToInt64(string.IsNullOrEmpty(idText) ? ResourceStrings.GetString(752240802) : idText);
                            // A suffix read from ResourceStrings also marks the route as partial;
                            // the route ID is then the text between the hyphen and a second
                            // resource-string marker.
                            if (item.EndsWith(ResourceStrings.GetString(752223452)))
                            {
                                isPartial = true;
                                idText = item.Substring(separator + 1, item.IndexOf(ResourceStrings.GetString(752223428)) - separator - 1);
                            }
                            else
                            {
                                idText = item.Substring(separator + 1);
                            }
                            long routeID = Convert.ToInt64(string.IsNullOrEmpty(idText) ? ResourceStrings.GetString(752240802) : idText);
                            tpv = this.Network.GetRouteName(decisionID, routeID, isPartial);
                        }
                        VolumeTraces.Add(new VolumeSource(item, Network.PassByComboVolumeDict[item].TotalVolume, tpv));
                    }
                }
                
                // Overflow volumes get a "VOLCOMBO" prefix, so their keys cannot collide with
                // route keys.
                foreach (var item in OverflowDownstreamComboVolume)   //// 2020-08-05，只有一项
                {
                    VolumeTraces.Add(new VolumeSource("VOLCOMBO"+ item.Key, item.Value.TotalVolume));
                }

                // Vehicle inputs for the period are keyed as "INPUT" plus the input ID.
                foreach (var item in this.Network.GetVehicleInputs(this, calculationPeriod))
                {
                    VolumeTraces.Add(new VolumeSource("INPUT" + item.ID.ToString(), item.adey().TotalVolume));
                }

                foreach (var item in this.RouteEndMarkers)
                {
                    tpv = this.Network.GetRouteName(item.RouteDecisionID, item.RouteID, false);
                    if (this.Network.StaticRoutingDecisions.ContainsKey(item.RouteDecisionID) &&
                        this.Network.StaticRoutingDecisions[item.RouteDecisionID].StartLinkID != this.ID &&
                        item.AvailableVolumebyVT.TotalVolume > 0 &&
                        item.RoutingType == VISSIMRoutingType.Static) // 起始Link上的静态路径交通量并非在此添加
                    {
                        VolumeTraces.Add(new VolumeSource(item.RouteDecisionID.ToString() + "_Routeid_" + item.RouteID.ToString(), item.AvailableVolumebyVT.TotalVolume, tpv));
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a route display name from a slash-separated path, and returns an empty string
        /// whenever the text does not fit the pattern.
        /// </summary>
        private string GetDisplayNameFromVissimPath(string str)
        {
            string volumeName;
            string[] token;
            string searchKey = @"VEHVOLUMEACTION()";
            int indexOfFlag = str.IndexOf(searchKey, StringComparison.Ordinal);
            // The search is ordinal and case-sensitive, so only this exact spelling trims the
            // path.
            if (indexOfFlag>=0)
            {
                str = str.Substring(0, indexOfFlag);  //// 为排除 /VehVolumeAction(1)/VehTypePercentAction(1)/VehClassAction(1) 长后缀
            }
            // Only the last path element is examined.
            volumeName = str.Split(new char[] { '/' }).Last();
            // The element must start with S or P and continue as "decision.route"; for example,
            // "S12.3" resolves GetRouteName(12, 3, false) and "P12.3" the partial form.
            if (volumeName.Length == 0 || (volumeName[0] != 'S' && volumeName[0] != 'P')) return string.Empty;
            token = volumeName.Substring(1).Split('.');
            if (token.Length == 2 && long.TryParse(token[0], out long dID) && long.TryParse(token[1], out long rID))
            {
                return this.Network.GetRouteName(dID, rID, volumeName[0] == 'P');
            }
            return string.Empty;
        }

        /// <summary>
        /// Compares the direction of the first centre-line piece with that of the last, giving the
        /// signed angle in degrees from WPF's Vector.AngleBetween; east then north gives 90. Index
        /// clamping in GetPointFromIndex keeps one- or two-point lines in range.
        /// </summary>
        public double AngleBetweenStartEnd()
        {
            var n = this.CenterLinePoints.Count;
            var v0 = this.GetPointFromIndex(1) - this.GetPointFromIndex(0);
            var v2 = this.GetPointFromIndex(n-1) - this.GetPointFromIndex(n - 2);
            return Vector.AngleBetween(v0, v2);
        }
        /// <summary>
        /// Clears both demand and user-defined volumes for the given types, as needed before
        /// SumDemandVolumeByVehicleType accumulates again.
        /// </summary>
        public void ClearVolumeByVehicleType(List<VISSIMVehicleType> vehicleTypes)
        {
            this.DemandVolumeByVehicleType.ClearEachVehicleTypeVolume(vehicleTypes);
            
            this.UserDefinedVolumeByVehicleType.ClearEachVehicleTypeVolume(vehicleTypes);
        }

        public int GetIndexFromDistance(double distance, bool useFirst = true)
        {
            return GeometryHelper.cuo(this.CenterLinePoints, distance, useFirst);
        }

        public Point GetPointFromDistance(double distance)
        {
            return GeometryHelper.cuo(this.CenterLinePoints, distance);
        }

        /// <summary>
        /// Projects the point onto the nearest centre-line piece, then measures along the line to
        /// that projection.
        /// </summary>
        public double GetDistanceFromAnyPoint(Point pt)
        {
            var closestDetails = this.GetClosestSegmentInfoFromPoint(pt);

            var segmentIndex = closestDetails.Item1;
            var closestPoint = closestDetails.Item2;
            
            return this.GetDistanceFromCLPoint(segmentIndex, closestPoint);
        }

        /// <summary>
        /// Adds the value accumulated up to the piece's start vertex to the GeometryHelper.cuo
        /// value from that vertex to the projected point.
        /// </summary>
        public double GetDistanceFromCLPoint(int segIndex, Point centerLinePoint)
        {
            var distance = this.GetDistanceFromIndex(segIndex);
            return distance + GeometryHelper.cuo(this.CenterLinePoints[segIndex], centerLinePoint);  
        }

        /// <summary>
        /// Sums over pieces 0..segIndex-1, so segIndex 0 gives 0; a segIndex at or beyond the point
        /// count throws.
        /// </summary>
        public double GetDistanceFromIndex(int segIndex)  ////从起点处至指定节点的距离
        {
            var d = 0.0;
            for (var i = 0; i < segIndex; i++)
            {
                d += GeometryHelper.cuo(this.CenterLinePoints[i], this.CenterLinePoints[i + 1]);
            }
            return d;
        }

        /// <summary>
        /// The item tuple is (piece index, closest point on it, measured value); with fewer than
        /// two points it stays (0, (0,0), double.MaxValue).
        /// </summary>
        public Tuple<int,Point,double> GetClosestSegmentInfoFromPoint(Point pt)
        {
            var closestDist = double.MaxValue;
            var segIndex = 0;
            var newDist = 0.0;
            var closestPoint = new Point(0, 0);
            for (var i = 0; i < CenterLinePoints.Count - 1; i++)
            {
                newDist = GeometryHelper.cuo(pt, CenterLinePoints[i], CenterLinePoints[i + 1], out var pp);

                // The strict comparison keeps the earlier piece when two are equally close.
                if (closestDist > newDist)
                {
                    closestDist = newDist;
                    segIndex = i;
                    closestPoint = pp;
                }
            }

            return Tuple.Create(segIndex, closestPoint, closestDist);
        }
        /// <summary>
        /// laneID is the 0-based lane index used by GetLaneCenterPointFrom_LinkCLPoint.
        /// </summary>
        public Point GetPointFromDistanceAndLane(double distance, int laneID)
        {          
            var p = this.GetPointFromDistance(distance);
            return this.GetLaneCenterPointFrom_LinkCLPoint(p, distance, laneID);
        }

        /// <summary>
        /// Out-of-range indexes are clamped to the first or last point instead of throwing, unless
        /// the list is empty.
        /// </summary>
        public Point GetPointFromIndex(int index)
        {
            if (index < 0)
                index = 0;
            else if (index > this.CenterLinePoints.Count - 1)
                index = this.CenterLinePoints.Count - 1;
            return this.CenterLinePoints[index];
        }

        /// <summary>
        /// Maps every distance to segment 0, which matches the single segment set up in
        /// SetGraphSegment_SortedPoints_List.
        /// </summary>
        public virtual int GetGraphSegmentIndexFromDistance(double distance, bool isExit = true)
        {
            return 0;
        }

        /// <summary>
        /// Keys are 0, then each previous key plus GeometryHelper.cuo of consecutive points; two
        /// consecutive equal values produce a repeated key, which throws. An empty point list
        /// throws at the final clamped lookup.
        /// </summary>
        public void Set_SortedListCenterLinePoints()
        {
            double d = 0;
            for (int i = 0; i < CenterLinePoints.Count - 1; i++)
            {
                this.SortedCenterLinePoints.Add(d, this.CenterLinePoints[i]);
                d += GeometryHelper.cuo(this.GetPointFromIndex(i), this.GetPointFromIndex(i + 1));
            }
            // The last point is added after the loop, so it receives the total accumulated key.
            this.SortedCenterLinePoints.Add(d, this.GetPointFromIndex(this.CenterLinePoints.Count - 1));
        }

        /// <summary>
        /// 每条车道为一个List
        /// </summary>
        public void Set_SortedListCenterLinePoints_byLane()
        {
            // Appends without clearing, so UpdatePoints must reset the list first; every lane in
            // CenterLanePoints_byLane needs at least one point.
            for (int i = 0; i < NumofLanes; i++)
            {
                double d = 0;
                var point_list = CenterLanePoints_byLane[i];
                var sortedList = new SortedList<double, Point>();
                for (int j = 0; j < point_list.Count - 1; j++)
                {
                    sortedList.Add(d, point_list[j]);
                    d += GeometryHelper.cuo(point_list[j], point_list[j + 1]);
                }
                sortedList.Add(d, point_list[point_list.Count - 1]);
                this.SortedCenterLinePoints_byLane.Add(sortedList);
            }

        }

        /// <summary>
        /// Lane 1 is preferred and lane 0 is the fallback; the result is null when neither has
        /// records for startTime, and each value is converted for ShortDistanceUnit.
        /// </summary>
        public List<double> GetLinkEval_Seg_Start_Position(int startTime)
        {
            List<double> list = null;

            if (this.LinkEvalResultsDict.Values.Any(a => a.StartTime == startTime && a.LaneID == 1))  //// 给定 startTime 时，所有 Lane 对应的 Segment Start Position 一致
            {
                list = this.LinkEvalResultsDict.Values.Where(a => a.StartTime == startTime && a.LaneID == 1).OrderBy(a => a.SegStartDistance).Select(a => DistanceFormatter.jjx((double)a.SegStartDistance, this.Network.ShortDistanceUnit)).ToList();
            }
            else if (this.LinkEvalResultsDict.Values.Any(a => a.StartTime == startTime && a.LaneID == 0))
            {
                list = this.LinkEvalResultsDict.Values.Where(a => a.StartTime == startTime && a.LaneID == 0).OrderBy(a => a.SegStartDistance).Select(a => DistanceFormatter.jjx((double)a.SegStartDistance, this.Network.ShortDistanceUnit)).ToList();
            }

            return list;
        }

        /// <summary>
        /// Same lane choice and unit conversion as GetLinkEval_Seg_Start_Position, applied to
        /// segment lengths.
        /// </summary>
        public List<double> GetLinkEval_Seg_Length(int startTime)
        {
            List<double> list = null;

            if (this.LinkEvalResultsDict.Values.Any(a => a.StartTime == startTime && a.LaneID == 1))  //// 给定 startTime 时，所有 Lane 对应的 Segment Length 一致
            {
                list = this.LinkEvalResultsDict.Values.Where(a => a.StartTime == startTime && a.LaneID == 1).OrderBy(a => a.SegStartDistance).Select(a => DistanceFormatter.jjx(a.SegLength, this.Network.ShortDistanceUnit)).ToList();
            }
            else if (this.LinkEvalResultsDict.Values.Any(a => a.StartTime == startTime && a.LaneID == 0))
            {
                list = this.LinkEvalResultsDict.Values.Where(a => a.StartTime == startTime && a.LaneID == 0).OrderBy(a => a.SegStartDistance).Select(a => DistanceFormatter.jjx(a.SegLength, this.Network.ShortDistanceUnit)).ToList();
            }

            return list;
        }

        /// <summary>
        /// Perimeter lists are cleared in place, while the lane lists are replaced with new
        /// instances; markings and perimeter are not rebuilt here, so SetLaneMarkingPoints and
        /// SetPerimeterPoints must be called afterwards. The isConnector flag is passed through and
        /// ignoreFrontEnd is fixed at false.
        /// </summary>
        public void UpdatePoints(bool isConnector = false)
        {
            this.PerimeterPoints.Clear();

            this.LeftPerimeterPoints.Clear();
            this.RightPerimeterPoints.Clear();

            this.CenterLanePoints_byLane = new List<List<Point>>();
            this.SortedCenterLinePoints_byLane = new List<SortedList<double, Point>>();
            this.MarkingPoints_byLane = new List<List<Point>>();

            // Lane centre lines must exist before their sorted lists can be built.
            SetCenterLanePoints_onEachLane(false, isConnector);
            Set_SortedListCenterLinePoints_byLane();
        }




        /// <summary>
        /// 返回Link上指定位置的行走向量，为了绘制宽度方向垂直于走向方向，增加20221012
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public Vector GetVectorFromIndex(int i)
        {
            return GeometryHelper.aczy(this.CenterLinePoints, i);
        }

        /// <summary>
        /// 返回Link上指定位置的行走向量，为了绘制宽度方向垂直于走向方向，增加  20221012
        /// </summary>
        /// <param name="distance"></param>
        /// <returns></returns>
        public Vector GetVectorFromDistance(double distance)
        {
            return GeometryHelper.aczw(this.CenterLinePoints,distance);
        }

       


        /// <summary>
        /// 获取Link某一中心线坐标点上多车道中心点的坐标.
        /// </summary>
        /// <param name="ptCL">该横截面点</param>
        /// <param name="distance">该横截面点离起点的距离</param>
        /// <param name="lane">车道索引</param>
        /// <returns>指定车道的中心点</returns>
        public Point GetLaneCenterPointFrom_LinkCLPoint(Point ptCL, double distance, int lane)
        {
            
            // When LaneGeometry.geg supplies a geometry and the index is in range, that geometry
            // answers; otherwise the point is built from offsets.
            if (lane >= 0 && lane < NumofLanes && LaneGeometry.geg(this, out var geometry)) // 20220116 增加 poc
            {
                return geometry.adma(lane, distance);
            }
          
            // With one lane the centre-line point is returned whatever the lane index is.
            if (NumofLanes == 1) //// 单车道
                return ptCL;

            //// 多车道
            var width = TotalWidth / 2.0f - LaneWidth[0] / 2.0f;

            // Lane 0 sits TotalWidth/2 - LaneWidth[0]/2 to the right. For widths 3.5, 3.5 and 3.0,
            // that is 3.25 right, and lane 2 then lies 1.75+3.5+1.5 = 6.75 left of lane 0, which
            // is 3.5 left of the centre line.
            var vector0 = GetVectorFromDistance(distance);

            var center = GeometryHelper.cuo(ptCL, vector0, width, BandwidthSide.Right);
            if (lane == 0) //// 车道的中心坐标
                return center;

            // Distance from lane 0's centre to lane k's centre: half of lane 0, the full widths of
            // lanes 1..k-1, and half of lane k.
            width = LaneWidth[0] / 2.0f;
            for (var i = 1; i < lane; i++)  //// 第i条车道左边线
                width += LaneWidth[i];
            width += LaneWidth[lane] / 2.0f;

            return GeometryHelper.cuo(center, vector0, width, BandwidthSide.Left); //// 为指定距离计算车道的中心线坐标
        }

        /// <summary>
        /// Applies the same offsets as GetLaneCenterPointFrom_LinkCLPoint to whole polylines: lane
        /// 0 is offset right from the centre line and the other lanes left from lane 0's line.
        /// </summary>
        public void SetCenterLanePoints_onEachLane(bool ignoreFrontEnd = false, bool isConnector = false)
        {

            // Geometry supplied by LaneGeometry takes priority and ends the method after one list
            // per lane.
            if (!CollectionHelper.qen(CenterLanePoints_byLane) && LaneGeometry.geg(this, out var geometry)) // 20220116 增加 poc
            {
                for(int i = 0; i < NumofLanes; i++)
                    CenterLanePoints_byLane.Add(geometry.geg(i));
                return;
            }
            if (!CollectionHelper.qen(CenterLanePoints_byLane))
            {
                foreach (var item in CenterLanePoints_byLane)
                {
                    item.Clear();
                }

                CenterLanePoints_byLane.Clear();

                if (NumofLanes == 1)  //// 单车道
                {
                    // This entry is the CenterLinePoints list itself, not a copy, so calling Clear
                    // on entries of CenterLanePoints_byLane would also empty the centre line.
                    CenterLanePoints_byLane.Add(CenterLinePoints);
                }
                else
                {
                    List<Point> pointsList = new List<Point>();
                    
                    double width = TotalWidth / 2.0f - LaneWidth[0] / 2.0f;
                    // A connector whose start and end total widths differ passes the matching
                    // end-side offset as well.
                    if (isConnector&&TotalWidth!=TotalToWidth)
                    {
                        double toWidth = TotalToWidth / 2.0f - ToLaneWidth[0] / 2.0f;
                        GeometryHelper.cuo(pointsList, CenterLinePoints, width, BandwidthSide.Right, ignoreFrontEnd,toWidth);
                    }
                    else
                    {
                        GeometryHelper.cuo(pointsList, CenterLinePoints, width, BandwidthSide.Right, ignoreFrontEnd);
                    }
                    CenterLanePoints_byLane.Add(pointsList);


                    // Later lanes are offset from lane 0's polyline, so lane 0 must be built
                    // before this loop.
                    for (int i = 1; i < NumofLanes; i++)
                    {
                        width = LaneWidth[0] / 2.0f; 
                        for (int j = 1; j < i; j++)  //// 第i条车道左边线
                            width += LaneWidth[j];
                        width += LaneWidth[i] / 2.0f;
                        pointsList = new List<Point>();
                        if (isConnector && TotalWidth != TotalToWidth)
                        {
                            float toWidth = ToLaneWidth[0] / 2.0f;
                            for (int j = 1; j < i; j++)  //// 第i条车道左边线
                                toWidth += ToLaneWidth[j];
                            toWidth += ToLaneWidth[i] / 2.0f;
                            GeometryHelper.cuo(pointsList, CenterLanePoints_byLane[0], width, BandwidthSide.Left, ignoreFrontEnd,toWidth);
                        }
                        else
                        {
                            GeometryHelper.cuo(pointsList, CenterLanePoints_byLane[0], width, BandwidthSide.Left, false);
                        }
                        CenterLanePoints_byLane.Add(pointsList);

                    }

                }
            }

        }

        /// <summary>
        /// 根据ratio*volume生成带状外轮廓点集（带宽）
        /// </summary>
        /// <param name="ratio"> 带宽刻度比</param>
        /// <param name="bByGraph_Seg"> 是否按分段绘制</param>
        /// <param name="segIndex"> 分段索引</param>
        public void SetBandwidthPerimeterPoints(double ratio, bool bByGraph_Seg, int segIndex = 0)
        {
            // Each side of the band is refVolume*ratio/2 from the line; for example, volume 1200
            // with ratio 0.01 gives 6 per side and a band 12 wide.
            double refVolume;

            if (bByGraph_Seg)
            {
                refVolume = GetSegVolumebyVehicletypes(segIndex);
            }
            else
            {
                // In Difference mode the band shows the absolute gap between demand and
                // user-defined volume, so it is never negative.
                if (Settings.Default.VolumeBandwidthMode == VolumeBandwidthMode.Difference)
                {
                    refVolume = Math.Abs(GetVolumebyVehicletypes() - GetUserDefinedVolumebyVehicletypes());
                }
                else
                {
                    refVolume = GetVolumebyVehicletypes();
                }
            }

            BandwidthPerimeterPointsList.Clear();

            var pointsListStart = new List<Point>();
            // By-segment drawing uses graph segment segIndex, which must exist in
            // GraphSegment_SortedPoints_List.
            if (bByGraph_Seg)
                GeometryHelper.cuo(pointsListStart, this.GraphSegment_SortedPoints_List[segIndex].Values.ToList(), refVolume * (float)ratio / 2, BandwidthSide.Right);
            else
                GeometryHelper.cuo(pointsListStart, this.CenterLinePoints, refVolume * (float)ratio / 2, BandwidthSide.Right);
            foreach (var item in pointsListStart) this.BandwidthPerimeterPointsList.Add(item);


            var pointsListEnd = new List<Point>();
            if (bByGraph_Seg)
                GeometryHelper.cuo(pointsListEnd, this.GraphSegment_SortedPoints_List[segIndex].Values.ToList(), refVolume * (float)ratio / 2, BandwidthSide.Left);
            else
                GeometryHelper.cuo(pointsListEnd, this.CenterLinePoints, refVolume * (float)ratio / 2, BandwidthSide.Left);
            // Reversing the left side lets the outline continue from the end back to the start,
            // closing the polygon.
            pointsListEnd.Reverse();
            foreach (var item in pointsListEnd) this.BandwidthPerimeterPointsList.Add(item);

        }

        /// <summary>
        /// Builds lane boundaries and the paired lines marking one-way lane-change bans. Nothing is
        /// produced for a single lane, because boundaries exist only between lanes.
        /// </summary>
        public void SetLaneMarkingPoints(bool ignoreFrontEnd = false, bool isConnector = false)
        {
            const double laneMarkingRadius = 0.4; // 0.4 Meter
            // Geometry supplied by LaneGeometry takes priority; boundary i is requested at offset
            // 0, and the paired lines at ±0.4.
            if (!CollectionHelper.qen(MarkingPoints_byLane) && LaneGeometry.geg(this, out var geometry)) // 20220116 增加 poc
            {
                LC_MarkingPoints_byLane.Clear();
                for (int i = 1; i < NumofLanes; i++)
                {
                    MarkingPoints_byLane.Add(geometry.geg(i, 0d));
                    // Boundary i separates lane i from lane i+1 (1-based), so the test reads
                    // no-left on lane i and no-right on lane i+1.
                    bool b0 = NoLeftLaneChangeVehicleClassbyLane.ContainLane(i) || NoLeftLaneChangeForALLVehTypes.TryGetValue(i, out bool b) && b;
                    bool b1 = NoRightLaneChangeVehicleClassbyLane.ContainLane(i + 1) || NoRightLaneChangeForALLVehTypes.TryGetValue(i + 1, out bool b2) && b2;
                    bool b_00 = b0 ^ b1;   //// XOR
                    if (b_00)
                    {
                        LC_MarkingPoints_byLane.Add(i, Tuple.Create(geometry.geg(i, -laneMarkingRadius), geometry.geg(i, laneMarkingRadius)));
                    }
                }
                return;
            }

            // The fallback rebuilds RightPerimeterPoints itself, because all boundaries are
            // measured leftwards from it.
            if (!CollectionHelper.qen(MarkingPoints_byLane))
            {
                foreach (var item in MarkingPoints_byLane)
                {
                    item.Clear();
                }
                MarkingPoints_byLane.Clear();
                LC_MarkingPoints_byLane.Clear();
                if (NumofLanes > 1)
                {
                    RightPerimeterPoints.Clear();

                    if (isConnector && TotalWidth != TotalToWidth) //// Through movement has either an emerging or a disappearing lane
                    {
                        GeometryHelper.cuo(RightPerimeterPoints, CenterLinePoints, TotalWidth / 2.0f, BandwidthSide.Right, ignoreFrontEnd, TotalToWidth/2.0f);
                    }
                    else
                    {
                        GeometryHelper.cuo(RightPerimeterPoints, CenterLinePoints, TotalWidth / 2.0f, BandwidthSide.Right, ignoreFrontEnd);
                    }

                    for (int i = 1; i < NumofLanes; i++)
                    {
                        bool b1 = NoLeftLaneChangeVehicleClassbyLane.ContainLane(i) || NoLeftLaneChangeForALLVehTypes.TryGetValue(i, out bool noLeft) && noLeft;
                        bool b2 = NoRightLaneChangeVehicleClassbyLane.ContainLane(i + 1) || NoRightLaneChangeForALLVehTypes.TryGetValue(i + 1, out bool noRight) && noRight;

                        var pointsList = new List<Point>();

                        // Boundary i lies LaneWidth[0]+…+LaneWidth[i-1] to the left of the right
                        // edge; for widths 3.5, 3.0 and 3.25, boundaries sit at 3.5 and 6.5.
                        var width = 0f;
                        for (int j = 0; j < i; j++) //// 第i条车道左边线
                            width += LaneWidth[j];
                        
                        if (isConnector && TotalWidth != TotalToWidth)
                        {
                            var toWidth = 0f;
                            for (int j = 0; j < i; j++) //// 第i条车道左边线
                                toWidth += ToLaneWidth[j];
                            GeometryHelper.cuo(pointsList, RightPerimeterPoints, width, BandwidthSide.Left, ignoreFrontEnd, toWidth);

                            // The paired lines are added only when exactly one direction is
                            // banned; both banned or both allowed leaves just the single boundary.
                            bool b0 = b1 ^ b2;   //// XOR
                            if (b0)  // b1 XOR b2
                            {
                                var markingPointLeft = new List<Point>();
                                var markingPointRight = new List<Point>();
                                double d1   = (double) width;
                                double toD1 = (double) toWidth;
                                GeometryHelper.cuo(markingPointLeft, RightPerimeterPoints, d1-laneMarkingRadius, BandwidthSide.Left, ignoreFrontEnd, toD1-laneMarkingRadius);
                                GeometryHelper.cuo(markingPointRight, RightPerimeterPoints, d1+laneMarkingRadius, BandwidthSide.Left, ignoreFrontEnd, toD1+laneMarkingRadius);
                                LC_MarkingPoints_byLane.Add(i, Tuple.Create(markingPointLeft, markingPointRight));
                            }
                        }
                        else
                        {
                            GeometryHelper.cuo(pointsList, RightPerimeterPoints, width, BandwidthSide.Left);
                            bool b0 = b1 ^ b2;   //// XOR
                            if (b0)  // b1 XOR b2
                            {
                                var markingPointLeft = new List<Point>();
                                var markingPointRight = new List<Point>();
                                double d = (double)width;
                                GeometryHelper.cuo(markingPointLeft, RightPerimeterPoints, d - laneMarkingRadius, BandwidthSide.Left);
                                GeometryHelper.cuo(markingPointRight, RightPerimeterPoints, d + laneMarkingRadius, BandwidthSide.Left);
                                LC_MarkingPoints_byLane.Add(i, Tuple.Create(markingPointLeft, markingPointRight));
                            }
                        }
                        MarkingPoints_byLane.Add(pointsList);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the outer outline as the right edge forward followed by the left edge reversed,
        /// which gives one closed polygon.
        /// </summary>
        public void SetPerimeterPoints(bool ignoreFrontEnd = false, bool isConnector = false)
        {
            if (!CollectionHelper.qen(PerimeterPoints) && LaneGeometry.geg(this, out var geometry)) // 20220116 增加 poc
            {
                // The supplied geometry takes positive half widths for the left edge and negative
                // ones for the right, using both start and end widths.
                LeftPerimeterPoints = geometry.geg(TotalWidth / 2.0, TotalToWidth / 2.0);
                RightPerimeterPoints = geometry.geg(-TotalWidth / 2.0, -TotalToWidth / 2.0);

                PerimeterPoints.AddRange(RightPerimeterPoints);
                PerimeterPoints.AddRange(LeftPerimeterPoints.AsEnumerable().Reverse());
                return;
            }
            if (!CollectionHelper.qen(PerimeterPoints))
            {
                PerimeterPoints.Clear();
                LeftPerimeterPoints.Clear();
                RightPerimeterPoints.Clear();

                // For a connector whose end width differs, both edges also receive the end half
                // width.
                if (isConnector && TotalWidth != TotalToWidth)
                {
                    GeometryHelper.cuo(RightPerimeterPoints, CenterLinePoints, TotalWidth / 2.0f, BandwidthSide.Right, ignoreFrontEnd, TotalToWidth/2.0f);   //// 右侧外边线坐标点集
                    GeometryHelper.cuo(LeftPerimeterPoints , CenterLinePoints, TotalWidth / 2.0f, BandwidthSide.Left, ignoreFrontEnd, TotalToWidth/2.0f);   //// 左侧外边线坐标点集
                }
                else
                {
                    GeometryHelper.cuo(RightPerimeterPoints, CenterLinePoints, TotalWidth / 2.0f, BandwidthSide.Right, ignoreFrontEnd);   //// 右侧外边线坐标点集
                    GeometryHelper.cuo(LeftPerimeterPoints , CenterLinePoints, TotalWidth / 2.0f, BandwidthSide.Left, ignoreFrontEnd);   //// 左侧外边线坐标点集
                }


                foreach (var item in RightPerimeterPoints) PerimeterPoints.Add(item);
                // Walking the left edge backwards joins its end to the right edge's end without a
                // crossing.
                for (int i = LeftPerimeterPoints.Count - 1; i >= 0; i--)
                    PerimeterPoints.Add(LeftPerimeterPoints[i]);
            }
        }

        /// <summary>
        /// Adds to the existing totals without resetting them, so ClearVolumeByVehicleType must run
        /// first or volumes are counted twice. The sources are pass-by route combos, overflow
        /// combos, vehicle inputs for the period, and static route end markers whose decision
        /// starts on another link.
        /// </summary>
        public void SumDemandVolumeByVehicleType(CalculationPeriod period)
        {
            if (Settings.Default.Logging)
                AppLogging.laj.Info($"Link ID:\t{this.ID}\tvolume_from (--):\t{period.gcq()}\t volume_to ():\t{period.gcr()}");

            foreach (var item in this.PassByRoutingRouteIDs)  ////Add VolumeDict
            {
                this.DemandVolumeByVehicleType += Network.PassByComboVolumeDict[item];
            }

            foreach (var item in this.OverflowDownstreamComboVolume)  ////VolumeDict  //// 2020-08-05，只有一项
            {
                this.DemandVolumeByVehicleType += item.Value;
            }

            // Vehicle inputs come from Network.GetVehicleInputs for this link and period, the same
            // call UpdateVolumeTraces uses.
            foreach (var item in Network.GetVehicleInputs(this, period))
            {
                this.DemandVolumeByVehicleType += item.adey();
            }

            foreach (VISSIMRouteEndMarker item in this.RouteEndMarkers)
            {
                if (item.RoutingType == VISSIMRoutingType.Static)
                {
                    if (Network.StaticRoutingDecisions[item.RouteDecisionID].StartLinkID != this.ID)  //// For startLink, volume of vehRoute has already load in
                    {
                        this.DemandVolumeByVehicleType += item.AvailableVolumebyVT;
                    }
                }
            }
        }

        public Dictionary<string, string> UserDefinedAttributes { get; set; } = new Dictionary<string, string>();

        List<object> laneKeys;
        /// <summary>
        /// Lazily sized to NumofLanes: existing objects are kept in order, extra ones dropped and
        /// new ones appended, so each lane keeps a stable identity across reads. For example, 3
        /// keys with NumofLanes set to 2 keep the first two.
        /// </summary>
        public List<object> LaneKeys
        {
            get
            {
                if (laneKeys == null || laneKeys.Count != NumofLanes)
                {
                    // An assigned list of the wrong length is replaced by a trimmed or padded copy
                    // on the next read.
                    var list = laneKeys == null ? new List<object>() : laneKeys.Take(NumofLanes).ToList();
                    while (list.Count < NumofLanes) list.Add(new object());
                    laneKeys = list;
                }
                return laneKeys;
            }
            set
            {
                laneKeys = value;
            }
        }



        /// <summary>
        /// Fields are in the same order as the column titles from ToTitleString; Gradient is
        /// written as stored text.
        /// </summary>
        public override string ToString()
        {
            return this.ID + ", " + this.Name + ", " + this.Length + ", " + this.LinkBehaviorTypeID
                + ", " + this.DisplayTypeID + ", " + this.Gradient + ", " + this.NumofLanes + ", " + this.LaneClosuresClass.LanePropertyString + ", " + this.IsEvaluated;
        }

        public string ToTitleString()
        {
            return "Link ID, Name, Length, LinkBehaviorTypeID, DisplayTypeID, Gradient, NumofLanes, ClosedToVehicleClasses, IsEvaluated";
        }



        /// <summary>
        /// Input is split on whitespace, and empty input returns false. With several classes, "*"
        /// among them decides alone; otherwise every listed class must be closed. For example, "10
        /// 20" is true only if both are closed on every lane.
        /// </summary>
        public bool IsClosedToVehicleClass(string vehicleClass)
        {
            var vehicleClassList = (vehicleClass ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (vehicleClassList.Length == 0) return false;

            // Each class is checked through a recursive single-class call.
            if (vehicleClassList.Length > 1)
            {
                if (vehicleClassList.Contains("*")) return IsClosedToVehicleClass("*");
                return vehicleClassList.All(IsClosedToVehicleClass);
            }

            vehicleClass = vehicleClassList[0];

            // "*" requires each lane's closed-class count to equal the network's class count; only
            // the counts are compared, not the members, and a lane with no closure list returns
            // false.
            if (vehicleClass == "*")  //// 网络内所有车辆类型
            {
                var vehicleClassCount = Network.VehicleClasses.Count;
                for (int i = 1; i <= NumofLanes; i++)
                {
                    var vehicleClasses = LaneClosuresClass.VehicleClassesonLane(i);
                    if (vehicleClasses == null)  //// 车道为自由车道
                        return false; 
                    else if (vehicleClasses.Count != vehicleClassCount)  //// 若该车道封闭的车辆类型数与网络内所有类型数不等，则该车道未对全部类型封闭
                        return false;
                }
                return true;
            }
            else
            {
                
                // A class that is not an invariant-culture integer returns false; with zero lanes
                // the loop is skipped and the result is true.
                if (!int.TryParse(vehicleClass, NumberStyles.Integer, CultureInfo.InvariantCulture, out var vehClassID))
                    return false;

                for (int i = 1; i <= NumofLanes; i++)
                {
                    var vehicleClasses = LaneClosuresClass.VehicleClassesonLane(i);

                    if (vehicleClasses == null) return false;
                    if (!vehicleClasses.Contains(vehClassID)) return false;
                }
                return true;
            }
        }

        #endregion
    }
}
