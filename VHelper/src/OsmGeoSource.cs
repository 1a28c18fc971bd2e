using System;
using System.Collections.Generic;
using System.IO;
using OsmSharp;
using OsmSharp.Streams;

/// <summary>
/// Reads OpenStreetMap elements from XML or PBF data.
/// </summary>
internal sealed class OsmGeoSource
{
    /// <summary>
    /// Enumerates all elements of the given data, reading PBF or XML according to its format.
    /// </summary>
    public static IEnumerable<OsmGeo> ReadGeos(OsmDataFile data)
    {
        using (Stream stream = data.OpenPayloadStream())
        {
            OsmStreamSource source;
            if (data.ContentType == ResourceStrings.Get(752163668))
            {
                source = new PBFOsmStreamSource(stream);
            }
            else
            {
                source = new XmlOsmStreamSource(stream);
            }

            foreach (OsmGeo geo in source)
            {
                yield return geo;
            }
        }
    }

    /// <summary>
    /// Enumerates all elements of the file at the given path, reading PBF or XML according to its extension.
    /// </summary>
    public static IEnumerable<OsmGeo> ReadGeos(string path)
    {
        using (FileStream stream = File.OpenRead(path))
        {
            OsmStreamSource source;
            if (Path.GetExtension(path).Equals(ResourceStrings.Get(752157332), StringComparison.OrdinalIgnoreCase))
            {
                source = new PBFOsmStreamSource(stream);
            }
            else
            {
                source = new XmlOsmStreamSource(stream);
            }

            foreach (OsmGeo geo in source)
            {
                yield return geo;
            }
        }
    }
}
