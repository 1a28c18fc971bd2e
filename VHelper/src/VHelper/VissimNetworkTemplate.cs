/*
 * Immutable pairing of a version number and a file path. The constructor makes the path absolute,
 * and DisplayName shows the version as culture-invariant digits.
 */
using System;
using System.Globalization;
using System.IO;

namespace VHelper
{
    internal sealed class VissimNetworkTemplate
    {
        internal VissimNetworkTemplate(int version, string path)
        {
            this.Version = version;
            this.FilePath = Path.GetFullPath(path);
        }

        public int Version { get; }

        public string DisplayName =>
            this.Version.ToString(CultureInfo.InvariantCulture);

        public string FilePath { get; }
    }
}
