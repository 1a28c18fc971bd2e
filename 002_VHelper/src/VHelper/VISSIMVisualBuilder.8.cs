using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CorridorEditor;
using VHelper.Properties;

namespace VHelper
{
    public partial class VISSIMVisualBuilder
    {
        #region
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DrawingVisual rootVisual;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private VISSIMNetwork visualNetwork;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool suppressHighlightFlag;

        internal static readonly DependencyProperty ParentVisualProperty =
            DependencyProperty.RegisterAttached("VHelperFile", typeof(DrawingVisual), typeof(VISSIMVisualBuilder));

		private double exitSignOffsetLeft = 0d, exitSignOffsetRight = 0d;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int layerIndex;
        private static Typeface labelTypeface = new Typeface("Times New Roman");
		private static Typeface secondaryTypeface = new Typeface("Arial");

		private VHelperFile helperFile;

        private readonly List<DrawingVisual> deferredLabelVisuals = new List<DrawingVisual>();
        private readonly List<DrawingVisual> connectorVisuals = new List<DrawingVisual>();

		private double pixelsPerDip = 1.25d;

        public VISSIMVisualBuilder()
        {
        }

        public DrawingVisual MainVisual => this.rootVisual;
        private void SetMainVisual(DrawingVisual value) => this.rootVisual = value;

        public VISSIMNetwork Network { get => visualNetwork; set => visualNetwork = value; }

        /// <summary>
        /// When true, skip drawing route/TT/bus line/DTA path highlights
        /// onto the network visual.
        /// </summary>
        public bool SuppressSelectionPathHighlights { get => suppressHighlightFlag; set => suppressHighlightFlag = value; }

        internal int GetLayerIndex()
        {
            return layerIndex;
        }

        private void SetLayerIndex(int value)
        {
            layerIndex = value;
        }
        #endregion

        private NodeDiagramOptions CreateNodeDiagramOptions()
        {
            var opts = new NodeDiagramOptions
            {
                NodeDiagramLabel = NodeDiagramRenderer.ResolveNodeLabel(),
                ShowNodeResultsByApproach = Settings.Default.ShowNodeResultsByApproach,
                NodeOrthogonalize = Settings.Default.NodeOrthogonalize,
            };
			opts.NodeResultsVisible( helperFile?.IsUKLeftHand ?? false );
			opts.NodeLabelPrecision = Settings.Default.NodeLabelPrecision;
            opts.NodeLabelFontSize = Settings.Default.NodeLabelFontSize;
            opts.ShowNodeLabels(helperFile?.HideZeroValueNodeTurns ?? false);
            return opts;
        }

		public void CreateMainVisual(
            VISSIMNetwork network,
            DiagramType vType,
            VHelperFile vHelperFile,
            IList<FreewaySegment> segments = null,
            System.Collections.Generic.IReadOnlyList<LaneSegment2> segmentVolumeData = null,
            System.Collections.Generic.IReadOnlyList<SegmentData> congestionData = null,
            SegmentCollection odArcData = null)
        {
            Network = network;
			if(Network == null) return;

            this.helperFile = vHelperFile ?? throw new ArgumentNullException(nameof(vHelperFile));

			SetMainVisual( new DrawingVisual() );
			SetLayerIndex(0);

            pixelsPerDip = VisualTreeHelper.GetDpi(MainVisual).PixelsPerDip;

            var renderContext = new IRenderContext(Network, MainVisual, pixelsPerDip, this, helperFile);

            helperFile.GetSelectedGeneralPurposePathSequence();
            switch (vType)
            {
                case DiagramType.Network:
                    new NetworkRenderer3(renderContext).Build();
                    break;
                case DiagramType.SpeedContourDiagram:
                    var viewController = new IViewController(renderContext);
                    new SpeedHeatmapRenderer(renderContext, viewController).Build();
                    break;
                case DiagramType.FreewayDiagram:
                    var fcSel = helperFile.GetSelectedFreewayCorridor();

                    if ( fcSel?.CorridorType == CorridorType.Arterial)
                        new CorridorRenderer(renderContext).BuildCorridor(fcSel, true,
                            IViewController.ShowCorridorODZonesOnStickDiagram
                                ? IViewController.GetCorridorODZoneLabelTokens()
                                : null);
                    else {
                        new IViewController(renderContext).BuildFreewayStickDiagramFromSegments(ResolveCorridorTurns(Network, helperFile));
                    }
                    break;
                case DiagramType.NodeDiagram:
                    new NodeDiagramRenderer2(renderContext).Build();
                    break;
                case DiagramType.FreewayStickDiagram:
                    // Fall back to the directional stick diagram of the selected corridor when no segments are given.
                    if (segments == null)
                    {
						var fc2 = helperFile.GetSelectedFreewayCorridor();
						if( fc2?.CorridorType == CorridorType.Arterial )
							new CorridorRenderer(renderContext).BuildCorridor(fc2, true,
                                IViewController.ShowCorridorODZonesOnStickDiagram
								    ? IViewController.GetCorridorODZoneLabelTokens()
								    : null);
						else
							new IViewController(renderContext).BuildFreewayDirectionalStickDiagram(ResolveCorridorTurns(Network, helperFile));
                    }
                    else
                        new IViewController(renderContext).BuildFreewayStickDiagramFromSegments(segments);
                    break;
                case DiagramType.VolumeStickDiagram:
                    new IViewController(renderContext).BuildFreewayStickDiagramFromSegments(segmentVolumeData, null, null);
                    break;
                case DiagramType.CongestionDiagram:
                    if (segmentVolumeData == null) throw new ArgumentNullException(nameof(segmentVolumeData), "CongestionDiagram requires segmentVolumeData.");
                    if (congestionData == null) throw new ArgumentNullException(nameof(congestionData), "CongestionDiagram requires congestionData.");
                    new IViewController(renderContext).BuildFreewayStickDiagramFromSegments(segmentVolumeData, congestionData);
                    break;
                case DiagramType.ODArcStickDiagram:
                    var fcArcSel = helperFile.GetSelectedFreewayCorridor();
                    if (fcArcSel?.CorridorType == CorridorType.Arterial)
                        new CorridorRenderer(renderContext).RenderCorridor(fcArcSel, odArcData,
                            IViewController.GetCorridorODZoneLabelTokens(), null);
                    else
                        new IViewController(renderContext).BuildFreewayStickDiagramFromSegments(ResolveCorridorTurns(Network, helperFile), odArcData, null);
                    break;
                case DiagramType.TravelTimeDiagram:
                    new TravelTimeRenderer(renderContext).Build();
                    break;
				case DiagramType.TimeSpaceDiagram:
					new VisualBuildAction(renderContext).Build();
					break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(vType), vType, "VISSIMVisualBuilder.CreateMainVisual: unsupported NetworkVisualType.");
            }
        }

        /// <summary>
        /// Builds the corridor path set for the selected freeway corridor.
        /// Returns null when there is no network or no corridor is selected.
        /// </summary>
        private static CorridorPathSet ResolveCorridorTurns(VISSIMNetwork network,
			VHelperFile helperFile)
        {
			var fc = helperFile?.GetSelectedFreewayCorridor();
			if (network == null || fc == null)
				return null;
			var fcb = new CorridorPathBuilder(network);
			return fcb.BuildCorridor(fc);
		}

		#region MainVisual
		public void BuildVISSIMNetworkVisuals()
        {
			deferredLabelVisuals.Clear();
			connectorVisuals.Clear();
            bool calcVolumeBySegment = Settings.Default.CalcVolumeBySegment;

			//bg visuals
			if (Settings.Default.ShowNode)
			{
				BuildNodePolygonDV();
			}
			if (Settings.Default.ShowSection)
			{
				BuildSectionPolygonDV();
				
			}

			if (Settings.Default.ShowObstacle)
			{
				BuildObstaclePolygonDV();
			}

            if (calcVolumeBySegment)
            {
                Network.EnsureNavigationGraphBuilt();
                foreach (var lc in Network.LinkConnectorsDict.Values)
                    lc.BuildConnectorSequence();
            }


            if (Settings.Default.ShowLinkConnectors && Settings.Default.LinkDisplayMode == "YCenterLine")
            {
                if (calcVolumeBySegment)
                {
                    foreach (var l in Network.Links)
                    {
                        if (Network.IsLevelVisible(l.Value.Level))
                            BuildLinkGraphSegmentDV(l.Value);
                    }
                    foreach (var c in Network.Connectors)
                    {
                        if (Network.LCLevelVisible(c.Key, c.Value.Level))
                            BuildConnectorGraphSegmentDV(c.Value);
                    }
                }
                else
                {
                    BuildLC_CenterLineDV();
                }
            }
            else if (Settings.Default.ShowLinkConnectors && Settings.Default.LinkDisplayMode == "Normal")
            {
                BuildLC_NormalDV();
            }
            else if (Settings.Default.ShowLinkConnectors && Settings.Default.LinkDisplayMode == "AllLanes")
            {
                BuildLC_AllLanesDV();
            }
			SetLayerIndex(MainVisual.Children.Count);

            FlushMarkerVisuals();
			FlushLabelVisuals();

			if (Settings.Default.ShowTransitLines)
			{
				BuildTransitLinePathsDV();
			}
			if (!SuppressSelectionPathHighlights)
			{
				if (Settings.Default.HighlightRoute)
				{
					BuildRouteHighlightPathDV();
				}

				if (Settings.Default.HighlightTTRoute)
				{
					BuildTTHighlightPathDV();
				}

				if (Network.HighlightBusLineIDs.Count > 0)
				{
					BuildBusLineHighlightDV();
				}

				if (Settings.Default.HighlightDTAPath)
				{
					BuildDTAHighlightPathDV();
				}
			}
			if (RuntimeState.IsActive)
			{
				BuildVISSIMRunErrorsDV();
			}

			if (RuntimeState.IsEnabled)
			{
				BuildSSAMConflictVisuals();
			}

			if (Settings.Default.ShowRouting)
			{
				BuildRoutingMarkerDV();
			}

			if (Settings.Default.ShowQueueCounter)
			{
				BuildQueueCounter_DV();
			}

			if (Settings.Default.ShowDesiredSpeedDecisions)
			{
				BuildDSDDV();
			}

			if (Settings.Default.ShowReducedSpeedAreas)
			{
				BuildRSADV();
			}

			if (Settings.Default.ShowSignalHead)
			{
				BuildSignalHeadDV();
			}

			if (Settings.Default.ShowDataCollectionPoints)
			{
				BuildDCPDV();
			}

			if (Settings.Default.ShowConflictArea)
			{
				BuildConflictAreaDV();
			}

			if (Settings.Default.ShowVehicleInputs)
			{
				BuildInputDV();
			}

			if (Settings.Default.ShowParkingLot)
			{
				BuildParkingLotDV();
			}

			if (Settings.Default.ShowDetector)
			{
				BuildDetectorDV();
			}

			if (Settings.Default.ShowPavementMarking)
			{
				BuildPavementMarkingDV();
			}

			if (Settings.Default.ShowBusStop)
			{
				BuildBusStopDV();
			}

			if (Settings.Default.ShowTravelTimeMeasurements)
			{
				BuildTTM_MarkerDV();
			}

			if (Settings.Default.ShowNodeResultLabelsOnMap)
			{
				BuildNodesTurnVisualsInMap(MainVisual);
			}
			DrawNetworkBoundsFrame();


		}

		/// <summary>
		/// Draws a rectangle around the network bounds as the last child of MainVisual.
		/// </summary>
		internal void DrawNetworkBoundsFrame()
		{
			// Pull bounds.
			Bounds b = Network.Bounds;
			if (!GeometryHelper.hasBounds(b)) return;

			var rect = new System.Windows.Rect(
				new System.Windows.Point(b.MinX, b.MinY),
				new System.Windows.Size(b.MaxX - b.MinX,
										 b.MaxY - b.MinY));

			var visual = new DrawingVisual();
			using (var dc = visual.RenderOpen())
			{
				System.Windows.Media.Pen pen = BrushFactory.BoundaryLinePen;
				dc.DrawRectangle(null, pen, rect);
			}
			visual.Drawing.Freeze();
			MainVisual.Children.Add(visual);
		}

		public void BuildLC_NormalDV()
		{
			foreach (var linkconnector in Network.LinkConnectorsDict)
			{
				var isDrawableConnector = Network.IsConnector(linkconnector.Key);
				var allowMultiplePolygon = isDrawableConnector && !Network.IsNewXMLFormat;
				linkconnector.Value.SetRelatedConnectorEval(
					allowMultiplePolygon,
					isDrawableConnector);
			}

			foreach (var l in Network.Links)
			{
				if (!Network.IsLevelVisible(l.Value.Level))
					continue;

				var drawingVisual = new DrawingVisual();
				var drawingContext = drawingVisual.RenderOpen();
				var geometryPath = new StreamGeometry();

				using (var geometryContext = geometryPath.Open())
				{
					l.Value.SetLinkEval(false, false);

					// Set the start point directly from the first polyline point
					geometryContext.BeginFigure(l.Value.PolylinePoints[0], true, true);
					// Create line segments for the remaining polyline points
					for (int i = 1; i < l.Value.PolylinePoints.Count; i++)
					{
						geometryContext.LineTo(l.Value.PolylinePoints[i], true, true);
					}
				}
				geometryPath.Freeze();

				Pen LinekColor = Network.DisplayTypes[l.Value.DisplayTypeID].GetOutlinePen();

				LinekColor = SelectLinkConnectorPen(LinekColor, l.Value, -1, 0);
				if (Settings.Default.AllowCustomLinkConnectorColors) 
				{ 
					LinekColor = UpdateUserSpecifiedColorPenbyLinkID(LinekColor,l.Key);
				}


				// Draw element based on display type, first draw the link's underline color
				if (!Network.DisplayTypes[l.Value.DisplayTypeID].IsVisible)
				{
					drawingContext.DrawGeometry(System.Windows.Media.Brushes.Transparent, BrushFactory.MaskingPen, geometryPath);
				}
				else
				{
					drawingContext.DrawGeometry(LinekColor.Brush, null, geometryPath);

					DrawSpeedColoredLanes(drawingContext, l.Value);
					DrawClippedOutline(drawingContext, geometryPath, Network.DisplayTypes[l.Value.DisplayTypeID]);

				}

				if (Settings.Default.LinkColorMode == "PerLaneLine")
				{
					for (int i = 0; i < l.Value.NumofLanes; i++)
					{
						if (l.Value.LinearGradientbrushbyLane.ContainsKey(i + 1))
						{
							var color = Network.DisplayTypes[l.Value.LinearGradientbrushbyLane[i + 1]];
							DrawLaneOutline(drawingContext, l.Value, i, color.GetOutlinePen(), color);
						}
					}
				}
				//Lane Closure
				if (Settings.Default.ShowLaneClosures)
				{
					for (int i = 0; i < l.Value.NumofLanes; i++)
					{
						if (l.Value.LaneClosuresClass.ContainsLane(i + 1))
							DrawLaneOutline(drawingContext, l.Value, i, null, null);
					}
				}

				if (Settings.Default.ShowLaneMarkings)
				{
					for (int i = 0; i < l.Value.NumofLanes - 1; i++)
					{
						var rightLaneChange = BrushFactory.DefaultLaneMarkingPen;

						var disableLCColor = l.Value.NoLeftLaneChangeVehicleClassbyLane.ContainsLane(i + 1) || l.Value.NoLeftLaneChangeForALLVehTypes.ContainsKey(i + 1);
						var enableLCColor = l.Value.NoRightLaneChangeVehicleClassbyLane.ContainsLane(i + 2) || l.Value.NoRightLaneChangeForALLVehTypes.ContainsKey(i + 2);

						if (l.Value.VClassIDsbyLane.Count > i)
						{
							var vehicleClassID = l.Value.VClassIDsbyLane[i];
							if (vehicleClassID == 0)
								continue;
							if (BrushFactory.VehicleClassLanePens.ContainsKey(vehicleClassID))
								rightLaneChange = BrushFactory.VehicleClassLanePens[vehicleClassID];
						}

						if (disableLCColor && enableLCColor)
						{
							rightLaneChange = BrushFactory.NoLaneChangePen;
						}

						if (disableLCColor ^ enableLCColor)
						{
							var pointPairList = l.Value.LanepointPairListbyLane[i + 1];
							DrawConnectorPolyline(drawingContext, l.Value, pointPairList.Item1, disableLCColor ? BrushFactory.NoLaneChangePen : rightLaneChange, LaneMarkingStyle.Dashed, 0);
							DrawConnectorPolyline(drawingContext, l.Value, pointPairList.Item2, enableLCColor ? BrushFactory.NoLaneChangePen : rightLaneChange, LaneMarkingStyle.Dashed, 0);
						}
						else
						{
							DrawConnectorPolyline(drawingContext, l.Value, l.Value.NoLeftLaneChangebyLane[i],
						rightLaneChange, LaneMarkingStyle.Dashed, 0);
						}
					}
				}
				drawingContext.Close();

				drawingVisual.Drawing.Freeze();

				drawingVisual.SetValue(FrameworkElement.TagProperty, l.Value);
                        drawingVisual.SetValue(SegmentHitTester.AncestorVisualProperty, MainVisual);
                        AddSegmentLabels(drawingVisual, l.Value, true);
				MainVisual.Children.Add(drawingVisual);
			}

			foreach (KeyValuePair<long, Connector2> connectorKvp in Network.Connectors)
			{
				if (!Network.LCLevelVisible(connectorKvp.Key, connectorKvp.Value.Level))
					continue;

				var drawingVisual = new DrawingVisual();
				var drawingContext = drawingVisual.RenderOpen();
				var geometryPath = new StreamGeometry();

				using (var geometryContext = geometryPath.Open())
				{
					if (Network.IsNewXMLFormat)
						connectorKvp.Value.SetConnectorEval(false, true);
					else
						connectorKvp.Value.SetConnectorEval(true, true);

					geometryContext.BeginFigure(connectorKvp.Value.PolylinePoints[0], true, true);

					for (int i = 1; i < connectorKvp.Value.PolylinePoints.Count; i++)
					{
						geometryContext.LineTo(connectorKvp.Value.PolylinePoints[i], true, true);
					}
				}

				geometryPath.Freeze();
				var LinekColor = Network.DisplayTypes[connectorKvp.Value.DisplayTypeID].GetOutlinePen();

				LinekColor = SelectLinkConnectorPen(LinekColor, connectorKvp.Value, -1, 0);

				if (Settings.Default.AllowCustomLinkConnectorColors )
				{
					LinekColor = UpdateUserSpecifiedColorPenbyLinkID(LinekColor, connectorKvp.Key);
				}

				if (!Network.DisplayTypes[connectorKvp.Value.DisplayTypeID].IsVisible)
				{
					drawingContext.DrawGeometry(System.Windows.Media.Brushes.Transparent, BrushFactory.MaskingPen, geometryPath);
				}
				else
				{
					drawingContext.DrawGeometry(LinekColor.Brush, null, geometryPath);

					DrawSpeedColoredLanes(drawingContext, connectorKvp.Value);
					DrawClippedOutline(drawingContext, geometryPath, Network.DisplayTypes[connectorKvp.Value.DisplayTypeID]);
				}

				// Overlay for connectors whose lane-change distance settings are non-default.
				if (VHelper.Properties.Settings.Default.HighlightNonDefaultLC)
				{
					bool isNonDefault = connectorKvp.Value.LaneChangeDistance != 200.0
										|| connectorKvp.Value.IsLaneChangeDistancePerLane
										|| connectorKvp.Value.LaneChangeDistanceDistributionID > 0;
					if (isNonDefault)
					{
						drawingContext.DrawGeometry(System.Windows.Media.Brushes.Transparent, BrushFactory.NonDefaultLaneChangePen, geometryPath);
					}
				}

				//Gradient brush is expecting 1....N, not 0...N-1, so we have to make it like this.
				if (VHelper.Properties.Settings.Default.LinkColorMode == "PerLaneLine")
				{
					for (int i = 0; i < connectorKvp.Value.NumofLanes; i++)
					{
						if (connectorKvp.Value.LinearGradientbrushbyLane.ContainsKey(i + 1))
						{
							var color = Network.DisplayTypes[connectorKvp.Value.LinearGradientbrushbyLane[i + 1]];
							DrawLaneOutline(drawingContext, connectorKvp.Value, i, color.GetOutlinePen(), color);
						}
					}
				}

				//Lane Closure
				if (VHelper.Properties.Settings.Default.ShowLaneClosures)
				{
					for (int i = 0; i < connectorKvp.Value.NumofLanes; i++)
					{
						if (connectorKvp.Value.LaneClosuresClass.ContainsLane(i + 1))
							DrawLaneOutline(drawingContext, connectorKvp.Value, i, null, null);
					}
				}

				if (VHelper.Properties.Settings.Default.ShowLaneMarkings)
				{
					for (int i = 0; i < connectorKvp.Value.NumofLanes - 1; i++)
					{
						var rightLaneChange = BrushFactory.DefaultLaneMarkingPen;

						var disableLCColor = connectorKvp.Value.NoLeftLaneChangeVehicleClassbyLane.ContainsLane(i + 1) || connectorKvp.Value.NoLeftLaneChangeForALLVehTypes.ContainsKey(i + 1);
						var enableLCColor = connectorKvp.Value.NoRightLaneChangeVehicleClassbyLane.ContainsLane(i + 2) || connectorKvp.Value.NoRightLaneChangeForALLVehTypes.ContainsKey(i + 2);

						if (connectorKvp.Value.VClassIDsbyLane.Count > i)
						{
							var vehicleClassID = connectorKvp.Value.VClassIDsbyLane[i];
							if (vehicleClassID == 0)
								continue;
							if (BrushFactory.VehicleClassLanePens.ContainsKey(vehicleClassID))
								rightLaneChange = BrushFactory.VehicleClassLanePens[vehicleClassID];
						}

						if (disableLCColor && enableLCColor)
						{
							rightLaneChange = BrushFactory.NoLaneChangePen;
						}

						if (disableLCColor ^ enableLCColor)
						{
							var pointPairList = connectorKvp.Value.LanepointPairListbyLane[i + 1];
							DrawConnectorPolyline(drawingContext, connectorKvp.Value, pointPairList.Item1,
								disableLCColor ? BrushFactory.NoLaneChangePen : rightLaneChange, LaneMarkingStyle.Dashed, 0);
							DrawConnectorPolyline(drawingContext, connectorKvp.Value, pointPairList.Item2,
								enableLCColor ? BrushFactory.NoLaneChangePen : rightLaneChange, LaneMarkingStyle.Dashed, 0);
						}
						else
						{
							DrawLinkPolyline(drawingContext, connectorKvp.Value, connectorKvp.Value.NoLeftLaneChangebyLane[i],
						rightLaneChange, LaneMarkingStyle.Dashed, 0);
						}
					}
				}
				drawingContext.Close();

				drawingVisual.Drawing.Freeze();
				drawingVisual.SetValue(FrameworkElement.TagProperty, connectorKvp.Value);
                        drawingVisual.SetValue(SegmentHitTester.AncestorVisualProperty, MainVisual);
                        AddSegmentLabels(drawingVisual, connectorKvp.Value, false);
				MainVisual.Children.Add(drawingVisual);
			}
		}


		/// <summary>
		/// Per-lane evaluation-colored view. Links and connectors with link results for the
		/// evaluation start time are drawn lane by lane; the others fall back to a plain line visual.
		/// </summary>
		public void BuildLC_AllLanesDV()
		{
            double filterStartTime = helperFile.LinkEvalStartTime;

			foreach (var l in Network.Links)
			{
				if (!Network.IsLevelVisible(l.Value.Level))
					continue;

				bool canSplitLanes = EvalChecker.HasEvaluation(SettingsReader.Read(VHelper.Properties.Settings.Default))
					&& l.Value.LinkEvalResults.Values.Any(result => result.StartTime == filterStartTime);
				if (canSplitLanes)
				{
					for (int i = 0; i < l.Value.NumofLanes; i++)
					{
						BuildLC_EvalSegmentDV(l.Value, i + 1);
					}
				}
				else
				{
					BuildLinkVisual(l.Value, true);
				}
			}

			foreach (var connectorKvp in Network.Connectors)
			{
				if (!Network.LCLevelVisible(connectorKvp.Key, connectorKvp.Value.Level))
					continue;

				bool canSplitLanes = EvalChecker.HasEvaluation(SettingsReader.Read(VHelper.Properties.Settings.Default))
					&& connectorKvp.Value.LinkEvalResults.Values.Any(result => result.StartTime == filterStartTime);
				if (canSplitLanes)
				{
					for (int i = 0; i < connectorKvp.Value.NumofLanes; i++)
					{
						BuildLC_EvalSegmentDV(connectorKvp.Value, i + 1);
					}
				}
				else
				{
					BuildConnectorLineDV(connectorKvp.Value, true);
				}
			}
		}

		public void BuildLC_CenterLineDV()
		{
			foreach (var l in Network.Links)
			{
				if (!Network.IsLevelVisible(l.Value.Level))
					continue;
				BuildLinkEvalVisual(l);
			}

			foreach (var c in Network.Connectors)
			{
				if (!Network.LCLevelVisible(c.Key, c.Value.Level))
					continue;
				BuildConnectorCenterLineDV(c);
			}
		}

			/// <summary>
			/// Builds the line visual of a connector, either lane by lane or as a single outline.
			/// </summary>
			public void BuildConnectorLineDV(Connector2 connector, bool drawAllLanes)
			{
				var drawingVisual = new DrawingVisual();
				var drawingContext = drawingVisual.RenderOpen();

				Pen linkPen = BrushFactory.DefaultConnectorPen;
				if (drawAllLanes)
				{
					linkPen = Network.DisplayTypes[connector.DisplayTypeID].GetOutlinePen();

					for (int i = 0; i < connector.NumofLanes; i++)
					{
						if (VHelper.Properties.Settings.Default.LinkColorMode == "PerLaneLine")
						{
							if (connector.LinearGradientbrushbyLane.ContainsKey(i + 1))
							{
								var tempColorPenLane = connector.LinearGradientbrushbyLane[i + 1];
								linkPen = Network.DisplayTypes[tempColorPenLane].GetOutlinePen();
							}
						}
						DrawLinkPolyline(drawingContext, connector, connector.PolylinePointsbyLane[i], linkPen, LaneMarkingStyle.Lane, i + 1);
					}
				}
				else
				{
					DrawLinkPolyline(drawingContext, connector, connector.Outer_Dashed_Median1_PointsbyLane, linkPen, LaneMarkingStyle.Outline, 0);
				}

				AddSegmentLabels(drawingVisual, connector, false);
				drawingContext.Close();
				drawingVisual.Drawing.Freeze();
				drawingVisual.SetValue(FrameworkElement.TagProperty, connector);
                        drawingVisual.SetValue(SegmentHitTester.AncestorVisualProperty, MainVisual);
                        MainVisual.Children.Add(drawingVisual);
			}

			#endregion
		}
		}
