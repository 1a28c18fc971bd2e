/*
 * Defines the JSON shapes for comparing counts: a request with a network path, an optional time
 * window and a run string, and two summaries that sort compared items into three GEH bands and add
 * a percent and totals. CountComparison and CountFitSummary share every field except the last,
 * which is total_demand in one and total_simulated in the other.
 */
using Newtonsoft.Json;

namespace VHelper.Api
{
    public sealed class CountComparison
    {
        [JsonProperty("compared")]
        public int Compared { get; set; }

        [JsonProperty("geh_below_5")]
        public int GehBelow5 { get; set; }

        [JsonProperty("geh_5_to_10")]
        public int Geh5To10 { get; set; }

        [JsonProperty("geh_10_or_more")]
        public int Geh10OrMore { get; set; }

        /// <summary>
        /// The percent is taken as sent, and nothing here recomputes it from the band counts.
        /// </summary>
        [JsonProperty("percent_geh_below_5")]
        public double PercentGehBelow5 { get; set; }

        [JsonProperty("total_count")]
        public double TotalCount { get; set; }

        [JsonProperty("total_demand")]
        public double TotalDemand { get; set; }
    }

    public sealed class CountComparisonRequest
    {
        [JsonProperty("network_path")]
        public string NetworkPath { get; set; }

        /// <summary>
        /// Nullable, so an omitted start or end time is null rather than 0.
        /// </summary>
        [JsonProperty("start_time")]
        public int? StartTime { get; set; }

        [JsonProperty("end_time")]
        public int? EndTime { get; set; }

        [JsonProperty("run")]
        public string Run { get; set; }
    }

    public sealed class CountFitSummary
    {
        [JsonProperty("compared")]
        public int Compared { get; set; }

        [JsonProperty("geh_below_5")]
        public int GehBelow5 { get; set; }

        [JsonProperty("geh_5_to_10")]
        public int Geh5To10 { get; set; }

        [JsonProperty("geh_10_or_more")]
        public int Geh10OrMore { get; set; }

        [JsonProperty("percent_geh_below_5")]
        public double PercentGehBelow5 { get; set; }

        [JsonProperty("total_count")]
        public double TotalCount { get; set; }

        [JsonProperty("total_simulated")]
        public double TotalSimulated { get; set; }
    }
}
