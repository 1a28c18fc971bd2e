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
    // Moved aside unchanged: these members call what is not built or stand only under obfuscated names.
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
					new VisualBuildAction(renderContext).Reset();
					break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(vType), vType, "VISSIMVisualBuilder.CreateMainVisual: unsupported NetworkVisualType.");
            }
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
    }
}
