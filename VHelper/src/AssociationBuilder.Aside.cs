/*
 * Moved aside unchanged from AssociationBuilder.cs: the older network fingerprint. It reads the
 * links as LinkConnector, an obfuscated point list (uoi) and RoadSegment getters that stand
 * nowhere under a certain name; BoundaryAssociations.ComputeNetworkHash is the fingerprint the
 * window uses. Out of the build; nothing calls this one.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using VHelper;

internal static partial class AssociationBuilder
{
    public static string ComputeNetworkHash(VISSIMNetwork conversion)
    {
        string hash;
        if (conversion == null)
        {
            hash = null;
        }
        else
        {
            StringBuilder builder = new StringBuilder();
            foreach (LinkConnector linkConnector in conversion.LinkConnectorsDict.Values.OrderBy(x => x.ID))
            {
                builder.Append('|').Append(linkConnector.ID).Append(':').Append(linkConnector.Length.ToString("R", CultureInfo.InvariantCulture));
                foreach (Point point in linkConnector.uoi())
                {
                    builder.Append(':').Append(point.ToString(CultureInfo.InvariantCulture));
                }

                if (linkConnector is RoadSegment segment)
                {
                    builder.Append(':').Append(segment.GetLinkId()).Append(':').Append(segment.GetSourceId()).Append(':')
                        .Append(segment.GetPosition().ToString("R", CultureInfo.InvariantCulture)).Append(':')
                        .Append(segment.GetSpeed().ToString("R", CultureInfo.InvariantCulture));
                }
            }

            SHA256 sha = SHA256.Create();
            try
            {
                hash = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(builder.ToString())));
            }
            finally
            {
                if (sha != null)
                {
                    ((IDisposable)sha).Dispose();
                }
            }
        }

        return hash;
    }
}
