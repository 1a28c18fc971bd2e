using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using OsmSharp;
using OsmSharp.Streams;
using NLog;
using System.Runtime.CompilerServices;
using Views;

namespace VHelper
{
    public partial class VISSIMVisualBuilder
    {
    // Moved aside unchanged: these members call what is not built or stand only under obfuscated names.
        /// <summary>
        /// Runs the full network map build. Caches and per-build lists are reset first so that
        /// nothing from a previous network leaks in.
        /// </summary>
        public void BuildVISSIMNetworkVisuals()
        {
            this.segmentVisuals.Clear();
            this.connectorVisuals.Clear();
            this._evaluationContext = null;
            this._measurements = null;
            this.textMeasureCache.Clear();

            foreach (var stage in VISSIMVisualBuilder.VisualBuildStages)
            {
                // A stage whose predicate returns false for this builder is skipped without
                // running.
                if (!stage.GetPredicate()(this)) continue;

                try
                {
                    stage.GetAction()(this);
                }
                catch (Exception ex)
                {
                    // A failing stage is logged under its name and the loop goes on. The result
                    // can therefore be a partial map in which only the failing stage's visuals are
                    // missing.
                    LogBroker.PublishError(this, RuntimeGuard.Lookup(1924173506) + stage.Name + RuntimeGuard.Lookup(1924545334), ex);
                }
            }
        }

        /// <summary>
        /// Returns null when the file, the network or a selected corridor is missing. Otherwise it
        /// builds the corridor paths through the network.
        /// </summary>
        private static CorridorPathSet ResolveCorridorRequest(VISSIMNetwork network, VHelperFile vHelperFile)
        {
            var corridor = vHelperFile?.GetSelectedFreewayCorridor();
            if (network == null || corridor == null)
            {
                return null;
            }

            var builder = new CorridorPathBuilder(network);
            return builder.BuildCorridor(corridor);
        }

        partial void BuildDiagram(ImportMode vType, IList<FreewaySegment> segments, IReadOnlyList<SegmentLaneSet> segmentVolumeData, IReadOnlyList<CorridorSegmentInfo> congestionData, ItemCollection2 odArcData, LookupState diagramRequest)
        {
            // One shared context gives every renderer the same network, root visual, DPI scale,
            // builder, file, settings and request.
            var context = new NetworkRenderContext(this.Network, this.MainVisual, this.dipScale, this, this._vHelperFile, this.GetCurrentContext(), diagramRequest);
            this._vHelperFile.GetSelectedGeneralPurposePathSequence();
            FreewayCorridorDefinition corridor;
            switch (vType)
            {
                case ImportMode.Network:
                    new MapRefreshAction(context).RenderAll();
                    break;
                case ImportMode.SpeedContourDiagram:
                    var diagram = new CorridorDiagram(context);
                    new SpeedHeatmapRenderer(context, diagram).RenderAll();
                    break;
                case ImportMode.FreewayDiagram:
                    corridor = this._vHelperFile.GetSelectedFreewayCorridor();
                    // Arterial corridors go to CorridorRenderer. A missing or non-arterial
                    // corridor goes to CorridorDiagram with a resolved request, which is null when
                    // no corridor is selected.
                    if (corridor?.CorridorType == CorridorType.Arterial)
                    {
                        new CorridorRenderer(context).Render(corridor, true, context.GetContextOrDefault().GetItemsOrNull());
                    }
                    else
                    {
                        new CorridorDiagram(context).Render(VISSIMVisualBuilder.ResolveCorridorRequest(this.Network, this._vHelperFile));
                    }
                    break;
                case ImportMode.NodeDiagram:
                    new NodeDiagramRenderer(context).RenderAll();
                    break;
                // Explicitly passed segments take priority. Without them, the selected corridor
                // decides the renderer, as in the freeway diagram case.
                case ImportMode.FreewayStickDiagram:
                    if (segments == null)
                    {
                        corridor = this._vHelperFile.GetSelectedFreewayCorridor();
                        if (corridor?.CorridorType == CorridorType.Arterial)
                        {
                            new CorridorRenderer(context).Render(corridor, true, context.GetContextOrDefault().GetItemsOrNull());
                        }
                        else
                        {
                            new CorridorDiagram(context).RenderStick(VISSIMVisualBuilder.ResolveCorridorRequest(this.Network, this._vHelperFile));
                        }
                    }
                    else
                    {
                        new CorridorDiagram(context).Render(segments);
                    }
                    break;
                case ImportMode.VolumeStickDiagram:
                    new CorridorDiagram(context).Render(segmentVolumeData, odArcData, null);
                    break;
                // The congestion diagram needs both the volume data and the congestion data;
                // either one missing throws before anything is drawn.
                case ImportMode.CongestionDiagram:
                    if (segmentVolumeData == null)
                    {
                        throw new ArgumentNullException(RuntimeGuard.Lookup(1924173081), RuntimeGuard.Lookup(1924173058));
                    }

                    if (congestionData == null)
                    {
                        throw new ArgumentNullException(RuntimeGuard.Lookup(1924173128), RuntimeGuard.Lookup(1924173501));
                    }

                    new CorridorDiagram(context).Render(segmentVolumeData, congestionData);
                    break;
                case ImportMode.ODArcStickDiagram:
                    corridor = this._vHelperFile.GetSelectedFreewayCorridor();
                    if (corridor?.CorridorType == CorridorType.Arterial)
                    {
                        new CorridorRenderer(context).RenderTurns(corridor, odArcData, context.GetContextOrDefault().GetItems(), null);
                    }
                    else
                    {
                        new CorridorDiagram(context).Render(VISSIMVisualBuilder.ResolveCorridorRequest(this.Network, this._vHelperFile), odArcData, null);
                    }
                    break;
                case ImportMode.TravelTimeDiagram:
                    new TravelTimeRenderer(context).RenderAll();
                    break;
                case ImportMode.TimeSpaceDiagram:
                    new TimeSpaceDiagramRenderer(context).RenderAll();
                    break;
                // Any diagram kind not listed above throws and draws nothing.
                default:
                    throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924173560), vType, RuntimeGuard.Lookup(1924173549));
            }
        }

        partial void BuildLinkBandwidth(DrawingVisual visual, bool calculatedBySegment)
        {
            if (this.Network.Links.Count == 0)
            {
                return;
            }

            // Picks the volume that maps to full band width: the largest absolute demand
            // difference in Difference mode, otherwise the largest segment or whole-link demand.
            var normalizedMaximum = this.GetCurrentContext().VolumeBandwidthMode == VolumeBandwidthMode.Difference
                ? this.Network.GetMaxAbsDifference_Demand_UserDefined()
                : calculatedBySegment
                    ? this.Network.GetMaxDemandVolume_Segment()
                    : this.Network.GetMaxDemandVolume();
            // No positive maximum means there is no demand to draw, and it also keeps the division
            // on the next lines away from zero or negative values.
            if (normalizedMaximum <= 0)
            {
                return;
            }

            // Largest per-link value returned by the callback, taken over all links.
            var maximumBandwidth = this.Network.Links.Values.Max(new Func<LinkGeometry, float>(DelegateCache.Callbacks.GetRect));
            // Scale factor passed to each band. For example, a maximum of 20, a normalized maximum
            // of 4000 and a user scale of 1.5 give 20 / 4000 * 1.5 = 0.0075.
            var normalizingDenominator = maximumBandwidth / normalizedMaximum * this.GetCurrentContext().VolumeBandwidthScale;
            this.BuildLinkBandwidthVisuals(visual, normalizingDenominator, calculatedBySegment);
        }

        /// <summary>
        /// Ordered stage list: legend items accepted by the first filter become stages, followed by
        /// nine fixed named stages, then legend items accepted by the second filter, then two final
        /// fixed stages. BuildVISSIMNetworkVisuals runs the stages in exactly this order, and since
        /// each adds children to the root visual, the order decides what draws over what. The list
        /// is built once, when the type is initialized.
        /// </summary>
        internal static readonly IReadOnlyList<NamedRule> VisualBuildStages = VisualStyles.All
            .Where(DelegateCache.Callbacks.GetRect)
            .Select(VISSIMVisualBuilder.CreateVisualBuilderStep)
            .Concat(new[]
            {
                new NamedRule(RuntimeGuard.Lookup(1924172847), DelegateCache.Callbacks.GetRect, DelegateCache.Callbacks.Run1),
                new NamedRule(RuntimeGuard.Lookup(1924172826), DelegateCache.Callbacks.Check2, DelegateCache.Callbacks.Run2),
                new NamedRule(RuntimeGuard.Lookup(1924172927), DelegateCache.Callbacks.Check3, DelegateCache.Callbacks.Run3),
                new NamedRule(RuntimeGuard.Lookup(1924172871), DelegateCache.Callbacks.Check4, DelegateCache.Callbacks.Run4),
                new NamedRule(RuntimeGuard.Lookup(1924173240), DelegateCache.Callbacks.Check5, DelegateCache.Callbacks.Run5),
                new NamedRule(RuntimeGuard.Lookup(1924173226), DelegateCache.Callbacks.Check6, DelegateCache.Callbacks.Run6),
                new NamedRule(RuntimeGuard.Lookup(1924173190), DelegateCache.Callbacks.Check7, DelegateCache.Callbacks.Run7),
                new NamedRule(RuntimeGuard.Lookup(1924173309), DelegateCache.Callbacks.Check8, DelegateCache.Callbacks.Run8),
                new NamedRule(RuntimeGuard.Lookup(1924173269), DelegateCache.Callbacks.Check9, DelegateCache.Callbacks.Run9)
            })
            .Concat(VisualStyles.All
                .Where(DelegateCache.Callbacks.Check2)
                .Select(VISSIMVisualBuilder.CreateVisualBuilderStep))
            .Concat(new[]
            {
                new NamedRule(RuntimeGuard.Lookup(1924173248), DelegateCache.Callbacks.Check10, DelegateCache.Callbacks.Run10),
                new NamedRule(RuntimeGuard.Lookup(1924173113), DelegateCache.Callbacks.Check11, DelegateCache.Callbacks.Run11)
            })
            .ToList();

        /// <summary>
        /// Each highlight is independent. They are drawn in this order, so a later highlight covers
        /// an earlier one where they overlap.
        /// </summary>
        private void BuildHighlightPaths()
        {
            if (this.GetCurrentContext().HighlightRoute)
            {
                this.BuildRouteHighlightPathDV();
            }

            if (this.GetCurrentContext().HighlightTTRoute)
            {
                this.BuildTTHighlightPathDV();
            }

            if (this.Network.HighlightBusLineIDs.Count > 0)
            {
                this.BuildBusLineHighlightDV();
            }

            if (this.GetCurrentContext().HighlightDTAPath)
            {
                this.BuildDTAHighlightPathDV();
            }
        }

        private void BuildConnectorVisuals()
        {
            // The navigation graph is made sure to exist before any connector path is built.
            this.Network.EnsureNavigationGraphBuilt();
            foreach (LinkModel linkConnector in this.Network.LinkConnectorsDict.Values)
            {
                linkConnector.BuildAPath();
            }
        }
    }
}
