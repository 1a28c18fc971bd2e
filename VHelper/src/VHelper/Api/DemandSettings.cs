using Newtonsoft.Json;

namespace VHelper.Api;

/// <summary>Scalar demand settings carried by an <see cref="DemandRequest"/>.</summary>
public sealed class DemandSettings {
    /// <summary>Gets or sets whether partial routed-demand rows are considered.</summary>
    [JsonProperty("consider_partial_routes")]
    public bool? ConsiderPartialRoutes { get; set; }

    /// <summary>Gets or sets whether parking-lot demand rows are included.</summary>
    [JsonProperty("include_parking_demand")]
    public bool? IncludeParkingDemand { get; set; }

    /// <summary>Gets or sets whether undecided volume is discarded when generating demand.</summary>
    [JsonProperty("discard_undecided_volumes")]
    public bool? DiscardUndecidedVolumes { get; set; }
}
