/*
 * Records the file a rule set came from and when it was imported. FromPath sets the current UTC
 * time only for a non-blank path.
 */
using System;

namespace VHelper
{
    public class RoutingRuleSourceInfo
    {
        public string FilePath { get; set; } = string.Empty;

        public DateTime ImportedAtUtc { get; set; }

        public static RoutingRuleSourceInfo FromPath(string sourcePath)
        {
            return new RoutingRuleSourceInfo
            {
                FilePath = sourcePath ?? string.Empty,
                ImportedAtUtc = string.IsNullOrWhiteSpace(sourcePath) ? default(DateTime) : DateTime.UtcNow
            };
        }
    }
}
