/*
 * Holds five kinds of routing rules as XML-serializable lists, each paired with a record of where
 * it was imported from. Lookups go through private dictionaries built from those lists. Each
 * Replace method swaps one list, drops null entries, stamps its source and rebuilds every index,
 * so lookups see the new rules at once. After XML loading, call ValidateAndInitializeAfterLoad:
 * the constructor's indexes were built from the lists before deserialization filled them, and
 * EnsureIndexes will not refresh them. Editing a list in place likewise leaves the indexes stale
 * until one of those methods runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace VHelper
{
    public class RoutingGenerationSettings
    {
        /// <summary>
        /// Maps origin link id to its closed link ids; key 0 holds closures checked for every
        /// origin. Its being null is the only thing EnsureIndexes looks at.
        /// </summary>
        [XmlIgnore]
        private Dictionary<long, HashSet<long>> _closedLinksByOrigin;

        /// <summary>
        /// Keyed by (origin, destination); if several rules share a pair, the last one in the list
        /// wins.
        /// </summary>
        [XmlIgnore]
        private Dictionary<Tuple<long, long>, long> _requiredLinkByOdPair;

        /// <summary>
        /// Link id to start distance; if a link appears more than once, the first override in list
        /// order wins.
        /// </summary>
        [XmlIgnore]
        private Dictionary<long, int> _startDistanceByLink;

        /// <summary>
        /// Same as the start map, built from the end overrides with first-wins on duplicates.
        /// </summary>
        [XmlIgnore]
        private Dictionary<long, int> _endDistanceByLink;

        /// <summary>
        /// Keyed by (origin, original destination) to the new destination; later rules with the
        /// same pair overwrite earlier ones.
        /// </summary>
        [XmlIgnore]
        private Dictionary<Tuple<long, long>, long> _destinationByOdPair;

        /// <summary>
        /// Lists default to empty so a new instance has no rules; assigning through these setters
        /// does not rebuild the indexes.
        /// </summary>
        public List<LinkClosureRule> LinkClosureRules { get; set; } = new List<LinkClosureRule>();

        public List<RequiredThroughLinkRule> RequiredThroughLinkRules { get; set; } = new List<RequiredThroughLinkRule>();

        public List<RoutePositionOverride> RouteStartPositionOverrides { get; set; } = new List<RoutePositionOverride>();

        public List<RoutePositionOverride> RouteEndPositionOverrides { get; set; } = new List<RoutePositionOverride>();

        public List<DestinationOverrideRule> DestinationOverrideRules { get; set; } = new List<DestinationOverrideRule>();

        /// <summary>
        /// A default source has an empty FilePath and a default ImportedAtUtc.
        /// </summary>
        public RoutingRuleSourceInfo LinkClosureSource { get; set; } = new RoutingRuleSourceInfo();

        public RoutingRuleSourceInfo RequiredThroughLinkSource { get; set; } = new RoutingRuleSourceInfo();

        public RoutingRuleSourceInfo RouteStartPositionSource { get; set; } = new RoutingRuleSourceInfo();

        public RoutingRuleSourceInfo RouteEndPositionSource { get; set; } = new RoutingRuleSourceInfo();

        public RoutingRuleSourceInfo DestinationOverrideSource { get; set; } = new RoutingRuleSourceInfo();

        /// <summary>
        /// Builds indexes from the empty default lists, so lookups work before anything is loaded.
        /// </summary>
        public RoutingGenerationSettings()
        {
            RebuildIndexes();
        }

        /// <summary>
        /// Kept out of the XML. Throws if any list is null, so after loading,
        /// ValidateAndInitializeAfterLoad must run first.
        /// </summary>
        [XmlIgnore]
        public bool HasAnyRules =>
            LinkClosureRules.Count > 0 ||
            RequiredThroughLinkRules.Count > 0 ||
            RouteStartPositionOverrides.Count > 0 ||
            RouteEndPositionOverrides.Count > 0 ||
            DestinationOverrideRules.Count > 0;

        /// <summary>
        /// Replaces null lists and sources, which loading can leave, then reindexes. Null entries
        /// inside a list are kept here but skipped when indexing.
        /// </summary>
        public void ValidateAndInitializeAfterLoad()
        {
            LinkClosureRules = LinkClosureRules ?? new List<LinkClosureRule>();
            RequiredThroughLinkRules = RequiredThroughLinkRules ?? new List<RequiredThroughLinkRule>();
            RouteStartPositionOverrides = RouteStartPositionOverrides ?? new List<RoutePositionOverride>();
            RouteEndPositionOverrides = RouteEndPositionOverrides ?? new List<RoutePositionOverride>();
            DestinationOverrideRules = DestinationOverrideRules ?? new List<DestinationOverrideRule>();
            LinkClosureSource = LinkClosureSource ?? new RoutingRuleSourceInfo();
            RequiredThroughLinkSource = RequiredThroughLinkSource ?? new RoutingRuleSourceInfo();
            RouteStartPositionSource = RouteStartPositionSource ?? new RoutingRuleSourceInfo();
            RouteEndPositionSource = RouteEndPositionSource ?? new RoutingRuleSourceInfo();
            DestinationOverrideSource = DestinationOverrideSource ?? new RoutingRuleSourceInfo();
            RebuildIndexes();
        }

        /// <summary>
        /// A null sequence becomes an empty list and null rules are dropped; ToList takes a copy,
        /// so later changes to the caller's sequence are not seen.
        /// </summary>
        public void ReplaceLinkClosureRules(IEnumerable<LinkClosureRule> rules, string sourcePath)
        {
            LinkClosureRules = (rules ?? Enumerable.Empty<LinkClosureRule>()).Where(x => x != null).ToList();
            LinkClosureSource = RoutingRuleSourceInfo.FromPath(sourcePath);
            RebuildIndexes();
        }

        public void ReplaceRequiredThroughLinkRules(IEnumerable<RequiredThroughLinkRule> rules, string sourcePath)
        {
            RequiredThroughLinkRules = (rules ?? Enumerable.Empty<RequiredThroughLinkRule>()).Where(x => x != null).ToList();
            RequiredThroughLinkSource = RoutingRuleSourceInfo.FromPath(sourcePath);
            RebuildIndexes();
        }

        public void ReplaceRouteStartPositionOverrides(IEnumerable<RoutePositionOverride> rules, string sourcePath)
        {
            RouteStartPositionOverrides = (rules ?? Enumerable.Empty<RoutePositionOverride>()).Where(x => x != null).ToList();
            RouteStartPositionSource = RoutingRuleSourceInfo.FromPath(sourcePath);
            RebuildIndexes();
        }

        public void ReplaceRouteEndPositionOverrides(IEnumerable<RoutePositionOverride> rules, string sourcePath)
        {
            RouteEndPositionOverrides = (rules ?? Enumerable.Empty<RoutePositionOverride>()).Where(x => x != null).ToList();
            RouteEndPositionSource = RoutingRuleSourceInfo.FromPath(sourcePath);
            RebuildIndexes();
        }

        public void ReplaceDestinationOverrideRules(IEnumerable<DestinationOverrideRule> rules, string sourcePath)
        {
            DestinationOverrideRules = (rules ?? Enumerable.Empty<DestinationOverrideRule>()).Where(x => x != null).ToList();
            DestinationOverrideSource = RoutingRuleSourceInfo.FromPath(sourcePath);
            RebuildIndexes();
        }

        /// <summary>
        /// Checks the global key 0 first, then the origin's own set. Example: with rules {origin 0:
        /// [5]} and {origin 7: [9]}, (3,5) is true through key 0, (3,9) is false, and (7,9) is
        /// true.
        /// </summary>
        public bool IsLinkClosed(long originLinkId, long linkId)
        {
            EnsureIndexes();
            HashSet<long> closedLinks;
            return (_closedLinksByOrigin.TryGetValue(0, out closedLinks) && closedLinks.Contains(linkId)) ||
                   (_closedLinksByOrigin.TryGetValue(originLinkId, out closedLinks) && closedLinks.Contains(linkId));
        }

        /// <summary>
        /// Needs an exact (origin, destination) match with no wildcard; on a miss it returns false
        /// and requiredLinkId is 0.
        /// </summary>
        public bool TryGetRequiredThroughLink(long originLinkId, long destinationLinkId, out long requiredLinkId)
        {
            EnsureIndexes();
            return _requiredLinkByOdPair.TryGetValue(Tuple.Create(originLinkId, destinationLinkId), out requiredLinkId);
        }

        /// <summary>
        /// On a miss it returns false with distanceMeters 0, so check the result rather than the
        /// value.
        /// </summary>
        public bool TryGetRouteStartDistance(long linkId, out int distanceMeters)
        {
            EnsureIndexes();
            return _startDistanceByLink.TryGetValue(linkId, out distanceMeters);
        }

        public bool TryGetRouteEndDistance(long linkId, out int distanceMeters)
        {
            EnsureIndexes();
            return _endDistanceByLink.TryGetValue(linkId, out distanceMeters);
        }

        /// <summary>
        /// Exact pair match only; a miss returns false with newDestinationLinkId 0.
        /// </summary>
        public bool TryGetDestinationOverride(long originLinkId, long originalDestinationLinkId, out long newDestinationLinkId)
        {
            EnsureIndexes();
            return _destinationByOdPair.TryGetValue(Tuple.Create(originLinkId, originalDestinationLinkId), out newDestinationLinkId);
        }

        /// <summary>
        /// Each new destination id appears once; the returned list is a snapshot that later rule
        /// changes do not alter.
        /// </summary>
        public IEnumerable<long> GetDestinationOverrideTargetIds()
        {
            EnsureIndexes();
            return _destinationByOdPair.Values.Distinct().ToList();
        }

        /// <summary>
        /// Rebuilds only when the indexes were never built; it does not notice lists edited after
        /// the last rebuild.
        /// </summary>
        private void EnsureIndexes()
        {
            if (_closedLinksByOrigin == null)
            {
                RebuildIndexes();
            }
        }

        /// <summary>
        /// Creates fresh dictionaries so entries from replaced rules do not linger. It throws on a
        /// null list, which ValidateAndInitializeAfterLoad prevents.
        /// </summary>
        private void RebuildIndexes()
        {
            _closedLinksByOrigin = new Dictionary<long, HashSet<long>>();
            foreach (var rule in LinkClosureRules)
            {
                if (rule == null)
                {
                    continue;
                }

                HashSet<long> closedLinks;
                // Rules with the same origin merge into one set: origin 4 with [1,2] and origin 4
                // with [2,3] give {1,2,3}.
                if (!_closedLinksByOrigin.TryGetValue(rule.OriginLinkId, out closedLinks))
                {
                    closedLinks = new HashSet<long>();
                    _closedLinksByOrigin.Add(rule.OriginLinkId, closedLinks);
                }

                // A null ClosedLinkIds still registers the origin, with an empty set, so nothing
                // is closed for it.
                foreach (var linkId in rule.ClosedLinkIds ?? Enumerable.Empty<long>())
                {
                    closedLinks.Add(linkId);
                }
            }

            _requiredLinkByOdPair = new Dictionary<Tuple<long, long>, long>();
            foreach (var rule in RequiredThroughLinkRules.Where(x => x != null))
            {
                _requiredLinkByOdPair[Tuple.Create(rule.OriginLinkId, rule.DestinationLinkId)] = rule.RequiredLinkId;
            }

            // GroupBy keeps list order inside each group, so First is the earliest override;
            // grouping also keeps ToDictionary from meeting duplicate keys.
            _startDistanceByLink = RouteStartPositionOverrides.Where(x => x != null)
                .GroupBy(x => x.LinkId)
                .ToDictionary(x => x.Key, x => x.First().DistanceMeters);

            _endDistanceByLink = RouteEndPositionOverrides.Where(x => x != null)
                .GroupBy(x => x.LinkId)
                .ToDictionary(x => x.Key, x => x.First().DistanceMeters);

            _destinationByOdPair = new Dictionary<Tuple<long, long>, long>();
            foreach (var rule in DestinationOverrideRules.Where(x => x != null))
            {
                _destinationByOdPair[Tuple.Create(rule.OriginLinkId, rule.OriginalDestinationLinkId)] = rule.NewDestinationLinkId;
            }
        }
    }
}
