/*
 * Checks a search text, sends it to a geocoding service through one shared HttpClient, and turns
 * the JSON reply into ChartLabel positions inside a ReportSection. IsCoordinate decides the path
 * at every step. Coordinate text builds a direct URL, and ParseSingle reads the reply as a single
 * result. Other text is escaped into a search URL, and ParseList reads the reply as a feature
 * list. LookupAsync runs BuildUrl and then BuildResult, and turns not-found replies, network
 * failures, timeouts and bad JSON into message-only sections instead of exceptions.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal static class GeoLookup
{
    /// <summary>
    /// One client serves every lookup for the life of the process, so its ten-second timeout and
    /// user-agent header apply to all requests.
    /// </summary>
    private static readonly HttpClient client = CreateClient();

    private static HttpClient CreateClient()
    {
        var created = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(10)
        };
        created.DefaultRequestHeaders.UserAgent.ParseAdd(AppInfo.GetUserAgent());
        return created;
    }

    internal static bool IsCoordinate(string query)
        => Regex.IsMatch(query, RuntimeGuard.Lookup(1924482400));

    /// <summary>
    /// Returns a message text when the query should not be sent, or null when it may go ahead.
    /// Coordinate text skips the pattern and length checks, so a short coordinate-shaped query
    /// passes while a two-character place name is rejected.
    /// </summary>
    internal static string ValidateQuery(string query)
    {
        var isCoordinate = query != null && IsCoordinate(query);

        if (string.IsNullOrEmpty(query))
            return RuntimeGuard.Lookup(1924482387);
        if (!isCoordinate && Regex.IsMatch(query, RuntimeGuard.Lookup(1924482744)))
            return RuntimeGuard.Lookup(1924482729);
        if (!isCoordinate && query.Length < 3)
            return RuntimeGuard.Lookup(1924482698);
        return null;
    }

    internal static string BuildUrl(string query)
    {
        var isCoordinate = IsCoordinate(query);
        // Coordinate text is appended raw. Place text is escaped with Uri.EscapeDataString so that
        // spaces and reserved characters cannot break the query string.
        var url = isCoordinate
            ? RuntimeGuard.Lookup(1924482675) + query
            : RuntimeGuard.Lookup(1924482764)
                + Uri.EscapeDataString(query)
                + RuntimeGuard.Lookup(1924482581);

        // At most one extra parameter is added, from the first case-insensitive pattern that
        // matches. Coordinate queries never get one.
        if (!isCoordinate && Regex.IsMatch(query, RuntimeGuard.Lookup(1924482655), RegexOptions.IgnoreCase))
            url += RuntimeGuard.Lookup(1924483001);
        else if (!isCoordinate && Regex.IsMatch(query, RuntimeGuard.Lookup(1924482965), RegexOptions.IgnoreCase))
            url += RuntimeGuard.Lookup(1924482949);

        return url;
    }

    internal static async Task<ReportSection> LookupAsync(string query)
    {
        try
        {
            var isCoordinate = IsCoordinate(query);
            using var response = await client
                .GetAsync(BuildUrl(query))
                .ConfigureAwait(false);
            // A not-found status gets its own message here, before EnsureSuccessStatusCode would
            // throw for it like any other failure status.
            if (response.StatusCode == HttpStatusCode.NotFound)
                return ReportSection.Create(RuntimeGuard.Lookup(1924482449));

            response.EnsureSuccessStatusCode();

            var json = await response.Content
                .ReadAsStringAsync()
                .ConfigureAwait(false);

            return BuildResult(json, query, isCoordinate);
        }
        catch (HttpRequestException)
        {
            // Transport errors and the non-success statuses thrown by EnsureSuccessStatusCode both
            // end up here.
            return ReportSection.Create(RuntimeGuard.Lookup(1924482443));
        }
        catch (TaskCanceledException)
        {
            // The client's ten-second timeout surfaces as TaskCanceledException.
            return ReportSection.Create(RuntimeGuard.Lookup(1924482496));
        }
        catch (JsonException)
        {
            // Covers Newtonsoft parse errors and the JsonException that ParseList throws when the
            // feature array is absent.
            return ReportSection.Create(RuntimeGuard.Lookup(1924482324));
        }
    }

    internal static ReportSection BuildResult(string json, string query, bool isCoordinate)
    {
        var result = new ReportSection();
        if (isCoordinate)
        {
            var label = ParseSingle(json, query);
            if (label == null)
                return ReportSection.Create(RuntimeGuard.Lookup(1924483062));
            result.GetItems().Add(label);
            return result;
        }
        // An empty list gives a message section rather than an empty result. The list is empty
        // when the reply has no features or when every feature was skipped.
        var labels = ParseList(json);
        if (labels.Count == 0)
            return ReportSection.Create(RuntimeGuard.Lookup(1924483020));

        result.GetItems().AddRange(labels);
        return result;
    }

    internal static ChartLabel ParseSingle(string json, string query)
    {
        // Only the first element under the result property is read. A missing property or an empty
        // collection leaves first null, and the method returns null.
        var first = JObject.Parse(json)[RuntimeGuard.Lookup(1924482818)]?.First;

        if (first == null ||
            first.Type != JTokenType.Object ||
            !TryReadInRange(first[RuntimeGuard.Lookup(1924482929)], -90, 90, out var latitude) ||
            !TryReadInRange(first[RuntimeGuard.Lookup(1924482918)], -180, 180, out var longitude))
            return null;

        var label = new ChartLabel
        {
            Label = query
        };
        // Latitude goes to SetLeft, longitude to SetTop and the zoom level to SetWidth. ParseList
        // uses the same slots, and this path always sets zoom 12.
        label.SetLeft(latitude);
        label.SetTop(longitude);
        label.SetWidth(12d);
        return label;
    }

    internal static System.Collections.Generic.List<ChartLabel> ParseList(string json)
    {
        var labels = new System.Collections.Generic.List<ChartLabel>();
        var features = JObject.Parse(json)[RuntimeGuard.Lookup(1924482902)] as JArray;
        if (features == null)
            throw new JsonException(RuntimeGuard.Lookup(1924482887));

        foreach (var feature in features)
        {
            if (feature.Type != JTokenType.Object)
                continue;

            var properties = feature[RuntimeGuard.Lookup(1924483241)] as JObject;
            // Coordinates are read as [longitude, latitude], so index 0 is checked against ±180
            // and index 1 against ±90. A feature with fewer than two values, an out-of-range
            // number or no properties is skipped without a message.
            var coordinates = feature[RuntimeGuard.Lookup(1924552102)]?[RuntimeGuard.Lookup(1924412184)] as JArray;
            if (properties == null || coordinates == null ||
                coordinates.Count < 2 ||
                !TryReadInRange(coordinates[0], -180, 180, out var longitude) ||
                !TryReadInRange(coordinates[1], -90, 90, out var latitude))
                continue;

            var text = BuildLabel(properties);
            if (string.IsNullOrEmpty(text))
                continue;

            var kind =
                (string)properties[RuntimeGuard.Lookup(1924532354)] ??
                (string)properties[RuntimeGuard.Lookup(1924483224)];

            // Kinds are tested in this order with case-sensitive equality. A kind equal to the
            // first value yields 6, and a null or unlisted kind yields 12.
            double zoom =
                kind == RuntimeGuard.Lookup(1924575777) ? 6d :
                kind == RuntimeGuard.Lookup(1924483208) ? 9d :
                kind == RuntimeGuard.Lookup(1924483327) || kind == RuntimeGuard.Lookup(1924483296) ? 11d :
                kind == RuntimeGuard.Lookup(1924483285) ? 16d :
                kind == RuntimeGuard.Lookup(1924483289) ? 14d :
                12d;

            var label = new ChartLabel
            {
                Label = text
            };
            label.SetLeft(latitude);
            label.SetTop(longitude);
            label.SetWidth(zoom);
            labels.Add(label);
        }
        return labels;
    }

    /// <summary>
    /// Parses the token's text with the invariant culture so that a decimal point reads the same on
    /// every machine. A null token gives null text and fails the parse. Bounds are inclusive, so 90
    /// and -180 pass, and NaN is rejected explicitly.
    /// </summary>
    private static bool TryReadInRange(JToken token, double min, double max, out double value)
        => double.TryParse(
                (token as IFormattable)?.ToString(null, CultureInfo.InvariantCulture),
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out value) &&
            !double.IsNaN(value) &&
            value >= min &&
            value <= max;

    private static string BuildLabel(JObject properties)
    {
        var parts = new System.Collections.Generic.List<string>();
        var name = (string)properties[RuntimeGuard.Lookup(1924553860)];
        var kind = (string)properties[RuntimeGuard.Lookup(1924532354)];

        // For the first kind, the suffix is added only when the name doesn't already end with it.
        // For the second kind, a suffix is always appended.
        if (kind == RuntimeGuard.Lookup(1924483208) &&
            !string.IsNullOrWhiteSpace(name) &&
            !name.EndsWith(RuntimeGuard.Lookup(1924483276), StringComparison.OrdinalIgnoreCase))
            name += RuntimeGuard.Lookup(1924483276);
        else if (kind == RuntimeGuard.Lookup(1924575777) &&
            !string.IsNullOrWhiteSpace(name))
            name += RuntimeGuard.Lookup(1924483122);

        var street = (string)properties[RuntimeGuard.Lookup(1924483289)];
        var number = (string)properties[RuntimeGuard.Lookup(1924483107)];

        AddUnique(parts, name);

        // A null house number concatenates as empty, and Trim strips whitespace from the ends of
        // the combined text.
        if (!string.IsNullOrWhiteSpace(street))
            AddUnique(parts, (number + RuntimeGuard.Lookup(1924540373) + street).Trim());

        AddUnique(parts, (string)properties[RuntimeGuard.Lookup(1924483327)]);
        AddUnique(parts, (string)properties[RuntimeGuard.Lookup(1924483208)]);
        AddUnique(parts, (string)properties[RuntimeGuard.Lookup(1924575777)]);

        return string.Join(RuntimeGuard.Lookup(1924542309), parts);
    }

    /// <summary>
    /// A linear scan keeps the first spelling of a value. Later values that differ only in case are
    /// ignored.
    /// </summary>
    private static void AddUnique(System.Collections.Generic.List<string> parts, string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return;
        foreach (var existing in parts)
            if (string.Equals(existing, value, StringComparison.OrdinalIgnoreCase))
                return;
        parts.Add(value);
    }
}
