/*
 * Streams map elements lazily, either from a file path or from a loaded package's payload. It
 * picks a PBF or an XML reader, and the stream is disposed once enumeration finishes or is
 * abandoned.
 */
using ActiproSoftware.Utilities;
using Clipper2Lib;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Microsoft.Win32;
using Newtonsoft.Json;
using NLog;
using OsmSharp;
using OsmSharp.Streams;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ClosedXML.Excel;

sealed partial class OsmFileSource
{
    /// <summary>
    /// The extension comparison ignores case, and every other extension falls through to the XML
    /// reader.
    /// </summary>
    private IEnumerable<OsmGeo> FileOsmGeoEnumerator(string path) { using (var stream = File.OpenRead(path)) { var source = Path.GetExtension(path).Equals(RuntimeGuard.Lookup(1924329642), StringComparison.OrdinalIgnoreCase) ? (OsmStreamSource)new PBFOsmStreamSource(stream) : new XmlOsmStreamSource(stream); foreach (var geo in source) yield return geo; } }
    /// <summary>
    /// Here the package's content type alone picks the reader, and any non-matching value means XML.
    /// </summary>
    private static IEnumerable<OsmGeo> ReadSource(CompressedPackage package) { using (var stream = package.OpenPayloadStream()) { var source = package.ContentType == RuntimeGuard.Lookup(1924322243) ? (OsmStreamSource)new PBFOsmStreamSource(stream) : new XmlOsmStreamSource(stream); foreach (var geo in source) yield return geo; } }
}
