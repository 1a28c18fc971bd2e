/*
 * Holds the outcome of comparing counts with demand: the number compared, how many fall below 5,
 * between 5 and 10, or at 10 and above on GEH, the below-5 share, and both totals.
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

        [JsonProperty("percent_geh_below_5")]
        public double PercentGehBelow5 { get; set; }

        [JsonProperty("total_count")]
        public double TotalCount { get; set; }

        [JsonProperty("total_demand")]
        public double TotalDemand { get; set; }
    }
}
