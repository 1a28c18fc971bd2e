/*
 * Builds area filter strings for map queries and sends them to the Overpass interpreter, saving
 * the response to a file. The area comes from explicit coordinates, from the extent of a loaded
 * network's link polylines, or from a network section's outline, and every coordinate is
 * range-checked and written with six decimals in invariant culture. Responses stream into a
 * temporary file beside the target, are checked as an XML document with an osm root and no remark
 * element, and only then replace or become the target file. A shared HttpClient is used unless a
 * caller passes its own.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using System.Collections.Generic;
using VHelper;

internal static class NetworkGeoService
{
    /// <summary>
    /// Shared by every request that does not bring its own client; its 240 s timeout runs alongside
    /// the per-request token in SendRequestAndGetResponse.
    /// </summary>
    private static readonly HttpClient HttpClientInstance = CreateHttpClient();

    private static HttpClient CreateHttpClient()
    {
        var client = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(240)
        };

        client.DefaultRequestHeaders.UserAgent.ParseAdd("VHelper-VISSIM");
        return client;
    }

    private static string Invariant(double value)
    {
        // The invariant culture keeps the decimal point as '.' on any locale. For example, 48.1374
        // becomes "48.137400", and values round to six decimals.
        return value.ToString("0.000000", CultureInfo.InvariantCulture);
    }

    private static void EnsureLatBound(double value, double bound)
    {
        // Used for longitudes as well, with bound 180. The bound itself passes, so 90.0 or -180.0
        // is accepted, while NaN and infinities are rejected.
        if (double.IsNaN(value) || double.IsInfinity(value) || Math.Abs(value) > bound)
        {
            throw new ArgumentException(Strings.BboxOutOfWorldCoordinateRange);
        }
    }

    internal static string FormatBoundingBox(
        double minLat,
        double minLon,
        double maxLat,
        double maxLon)
    {
        EnsureLatBound(minLat, 90.0);
        EnsureLatBound(maxLat, 90.0);
        EnsureLatBound(minLon, 180.0);
        EnsureLatBound(maxLon, 180.0);

        // Equal minimum and maximum are rejected too, so a box always has a nonzero extent.
        if (minLat >= maxLat || minLon >= maxLon)
        {
            throw new ArgumentException(Strings.BboxInvalid);
        }

        string[] values = new[]
        {
            Invariant(minLat),
            Invariant(minLon),
            Invariant(maxLat),
            Invariant(maxLon)
        };

        // Order is minLat,minLon,maxLat,maxLon, e.g. (47.1, 8.2, 47.3, 8.5) gives
        // "47.100000,8.200000,47.300000,8.500000".
        return string.Join(",", values);
    }

    private static string WktMultiLineString(string textBboxRepresentation)
    {
        // The same text is placed in both parenthesised parts.
        return "MULTILINESTRING" + "((" + textBboxRepresentation + "),(" + textBboxRepresentation + "))";
    }

    internal static string BuildBoxQuery(double minLat, double minLon, double maxLat, double maxLon)
    {
        return WktMultiLineString(FormatBoundingBox(minLat, minLon, maxLat, maxLon));
    }

    internal static string BuildPolygonQuery(IEnumerable<Point> pointsInLongLat)
    {
        return WktMultiLineString(BuildPolygonRing(pointsInLongLat));
    }

    internal static string BuildMultiPolygonString(IEnumerable<IEnumerable<Point>> polygons)
    {
        // A null list is treated as empty and rejected below. ToList runs BuildPolygonRing on each
        // polygon here, so one invalid polygon fails the whole call.
        var rings = (polygons ?? Enumerable.Empty<IEnumerable<Point>>()).Select(BuildPolygonRing).ToList();
        if (rings.Count == 0)
        {
            throw new ArgumentException("No polygon given.");
        }

        // Each ring string is wrapped in its own parentheses and the results are concatenated with
        // no separator.
        return "MULTIPOLYGON(" + string.Concat(rings.Select(ring => "(" + ring + ")")) + ")";
    }

    private static string BuildPolygonRing(IEnumerable<Point> pointsInLongLat)
    {
        var coordinates = new List<string>();
        // Each point is written latitude first, from Y, then longitude, from X, separated by a
        // space.
        foreach (var pt in pointsInLongLat ?? Enumerable.Empty<Point>())
        {
            EnsureLatBound(pt.X, 180.0);
            EnsureLatBound(pt.Y, 90.0);
            coordinates.Add(Invariant(pt.Y) + " " + Invariant(pt.X));
        }

        // Distinctness is judged on the formatted text, so points that match after rounding to six
        // decimals count as one.
        if (coordinates.Distinct().Count() < 3)
        {
            throw new ArgumentException("A polygon needs at least three distinct points.");
        }

        // Closes the ring by repeating the first point if needed: A, B, C becomes A B C A, while
        // an already closed A B C A stays as is.
        if (coordinates[0] != coordinates[coordinates.Count - 1])
        {
            coordinates.Add(coordinates[0]);
        }

        return "POLYGON((" + string.Join(" ", coordinates) + "))";
    }

    private static Point ToLongLat(VISSIMNetwork network, Point point, bool isVissimCoordinate)
    {
        // Every caller in this file passes false and so uses ToScreenPoint.
        return isVissimCoordinate ? network.Frame.ToMapPointRelative(point.X, point.Y) : network.Frame.ToScreenPoint(point);
    }

    internal static string GetNetworkBoundingBox(VISSIMNetwork network)
    {
        if (network == null)
        {
            throw new ArgumentException(Strings.NoNetworkLoaded);
        }

        // Collects the points of every link and connector polyline and converts each through
        // ToLongLat.
        var ptsInVissimKm = network.LinkConnectorsDict.Values
            .SelectMany(link => link.GetPolyline().Select(p => ToLongLat(network, p, false))).ToList();
        if (ptsInVissimKm.Count() == 0)
        {
            throw new ArgumentException(Strings.NoNetworkLoaded);
        }


        foreach (var pt in ptsInVissimKm)
        {
            EnsureLatBound(pt.X, 180.0);
            EnsureLatBound(pt.Y, 90.0);
        }

        double minLong = ptsInVissimKm.Min(pt => pt.X);
        double maxLong = ptsInVissimKm.Max(pt => pt.X);
        double minLat = ptsInVissimKm.Min(pt => pt.Y);
        double maxLat = ptsInVissimKm.Max(pt => pt.Y);

        // Padding added on every side, so a network whose points all coincide still yields a box
        // with a nonzero extent.
        var margin = 0.0002245777937477542;

        var latExtension = margin;
        // Cosine of the mean latitude in radians. Dividing by it widens the longitude padding to
        // match the latitude padding, e.g. at a mean of 60° the cosine is 0.5 and lngExtension is
        // twice the margin. The 0.01 floor caps this near the poles.
        var lngScale = Math.Cos((minLat + maxLat) * Math.PI / 360.0);
        var lngExtension = latExtension / Math.Max(0.01, lngScale);

        // Each edge is clamped to the world range after padding, which stays within what
        // FormatBoundingBox accepts.
        return BuildBoxQuery(
            Math.Max(-90.0, minLat - latExtension),
            Math.Max(-180.0, minLong - lngExtension),
            Math.Min(90.0, maxLat + latExtension),
            Math.Min(180.0, maxLong + lngExtension));
    }

    internal static string BuildSectionPolygon(VISSIMNetwork network, MapElement network_section)
    {
        if (network == null)
        {
            throw new ArgumentException(Strings.NoNetworkLoaded);
        }

        // The section must be stored in network.Sections under its own ID and be that very
        // instance. A different object with the same ID is rejected.
        if (network_section == null || !network.Sections.TryGetValue(network_section.ID, out var section_from_net) || !ReferenceEquals(section_from_net, network_section))
        {
            throw new ArgumentException(Strings.ToDo);
        }

        // Points stay lazy until BuildPolygonRing enumerates them. A null point list becomes empty
        // and fails there with the three-point error.
        var pointsInLongLat = (network_section.Points ?? new List<Point>()).Select(p =>
        {
            return ToLongLat(network, p, false);
        });
        return BuildPolygonQuery(pointsInLongLat);
    }

    internal static Task PostFormAsync(string textPost, string outputFile, HttpClient client)
    {
        HttpRequestMessage request;
        {
            // The query text goes in the form field "data". The request is disposed by
            // SendRequestAndGetResponse.
            request = new HttpRequestMessage(HttpMethod.Post, "https://overpass-api.de/api/interpreter");
            request.Content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("data", textPost)
            });
        }
        return SendRequestAndGetResponse(request, outputFile, client ?? HttpClientInstance);
    }

    internal static Task GetAsync(string textGet, string outputFile)
    {
        // textGet is used as the request URI.
        return SendRequestAndGetResponse(new HttpRequestMessage(HttpMethod.Get, textGet), outputFile, HttpClientInstance);
    }

    private static string TranslateHttpError(HttpResponseMessage response)
    {
        int code = (int)response.StatusCode;

        switch (code)
        {
            case 429:
                return Strings.OverpassHttpError429;
            case 502:
            case 503:
                // 502 and 503 share one message with the numeric code inserted. Unlisted codes
                // fall back to a message with the code and the reason phrase.
                return $"{Strings.OverpassHttpError}{code}{Strings.OverpassHttpError5XX}";
            case 504:
                return Strings.OverpassHttpError504;
            case 400:
                return Strings.OverpassHttpError400;
            default:
                return $"{Strings.OverpassHttpError}{code}: {response.ReasonPhrase}{Strings.TryAgain}";
        }
    }

    private static async Task SendRequestAndGetResponse(HttpRequestMessage fromDestinationAndMethod, string outputFile, HttpClient client)
    {
        var outputFileFullName = Path.GetFullPath(outputFile);
        // The temporary file sits in the target's directory so the final Move or Replace stays
        // within one directory. The GUID keeps names from colliding.
        var tempPath = Path.Combine(Path.GetDirectoryName(outputFileFullName), $".tmp_{Guid.NewGuid():N}.osm");

        using (var request = fromDestinationAndMethod)
        using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(240)))
        {
            try
            {
                // ResponseHeadersRead lets the body be copied straight to disk instead of being
                // buffered in memory first.
                using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        // This IOException is not caught below, so it reaches the caller, while
                        // the finally block still removes any partial temporary file.
                        throw new IOException(TranslateHttpError(response));
                    }

                    using (var networkStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (var fileStream = new FileStream(tempPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, bufferSize: 81920, useAsync: true))
                    {
                        await networkStream.CopyToAsync(fileStream, 81920, cts.Token).ConfigureAwait(false);
                    }
                }

                // XmlReader works synchronously, so validation runs on the thread pool. A
                // validation IOException leaves the target untouched.
                await Task.Run(() => ValidateOverpassOsm(tempPath, cts.Token), cts.Token).ConfigureAwait(false);

                // If the deadline passed during validation, the target file is not written.
                cts.Token.ThrowIfCancellationRequested();

                if (File.Exists(outputFileFullName))
                {
                    // With a null backup name, the existing file is overwritten and no copy is
                    // kept.
                    File.Replace(tempPath, outputFileFullName, null);
                }
                else
                {
                    File.Move(tempPath, outputFileFullName);
                }
            }
            catch (OperationCanceledException ex)
            {
                // Both the deadline and the client timeout arrive as OperationCanceledException
                // and are reported as one connectivity message.
                throw new IOException(Strings.NetworkOfflineOrSomething, ex);
            }
            catch (HttpRequestException ex)
            {
                throw new IOException("The request to the map service failed: " + ex.Message, ex);
            }
            finally
            {
                // After a successful move the temporary file is gone, so this only clears
                // leftovers from failures.
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }
        }
    }

    internal static void CheckXmlResponse(string path)
    {
        ValidateOverpassOsm(path, CancellationToken.None);
    }

    private static void ValidateOverpassOsm(string path, CancellationToken cancellationToken)
    {
        try
        {
            var filePath = path;
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null
            };

            using (var reader = XmlReader.Create(filePath, settings))
            {
                if (reader.MoveToContent() != XmlNodeType.Element || reader.Name != "osm")
                {
                    throw new IOException(Strings.InvalidOsmRoot);
                }

                // Reads through the whole document, checking for cancellation at every node.
                while (reader.Read())
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "remark")
                    {
                        // The first remark element ends validation. Its trimmed text is cut to 500
                        // characters, or replaced by a placeholder when empty.
                        string remark = reader.ReadElementContentAsString().Trim();

                        throw new IOException($"Overpass API returned an error: " +
                            (remark.Length == 0 ? "<empty remark>" : remark.Substring(0, Math.Min(remark.Length, 500))));
                    }
                }
            }
        }
        catch (XmlException e)
        {
            // Only XmlException is mapped here. The IOExceptions thrown above pass through
            // unchanged.
            throw new IOException(Strings.MalformedXml, e);
        }
    }
}
