// Moved aside unchanged from src/ReferenceTally.cs (AttributeCategory.Levels): LinkModel has no
// CongestionPeriodLevel flag under any name, so which links count their level can't be told from the code.
// Out of the build; ReferenceTally.AddFlaggedLinkLevels stands in for it.
                // Only links and connectors whose CongestionPeriodLevel flag is set contribute
                // their level.
                foreach (LinkModel item in linksAndConnectors.Where(x => x.CongestionPeriodLevel))
                    accumulators.Add(item.Level, keyOf(item));
