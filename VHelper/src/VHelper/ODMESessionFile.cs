/*
 * ODMESessionFile: the OD matrix window's saved session (.od4), written from its save and open
 * code: the session with its source, the solver settings, the seed matrix with its locks, the
 * boundary mapping with the network fingerprint it was made for, and the last valid fit. Stored as
 * JSON; Read checks the session snapshot and the matrix sizes before the window touches any state.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace VHelper
{
    internal sealed class ODMESessionFile
    {
        /// <summary>Format of the file; 1 marks the legacy current-network session the window names on load.</summary>
        public int Version { get; set; } = 2;
        public NetworkODMESession Session { get; set; }
        public string SourceFile { get; set; }
        public int MaximumPaths { get; set; }
        public double DetourFactor { get; set; }
        public double MaximumCountDifference { get; set; }
        public double[,] Matrix { get; set; }
        public bool[,] Locks { get; set; }
        public string MappingVissimTopologySignature { get; set; }
        public List<SynchroVissimBoundaryAssociation> BoundaryAssociations { get; set; } = new List<SynchroVissimBoundaryAssociation>();
        public NetworkODMEResult LastFit { get; set; }

        internal void Write(string path)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        internal static ODMESessionFile Read(string path)
        {
            ODMESessionFile file = JsonConvert.DeserializeObject<ODMESessionFile>(File.ReadAllText(path));
            if (file?.Session == null || file.Session.Zones == null)
                throw new InvalidDataException("The file holds no O/D estimation session.");
            file.Session.ValidateSnapshot();
            int count = file.Session.Zones.Count;
            if (file.Matrix == null || file.Matrix.GetLength(0) != count || file.Matrix.GetLength(1) != count ||
                file.Locks == null || file.Locks.GetLength(0) != count || file.Locks.GetLength(1) != count)
                throw new InvalidDataException("The saved matrix does not match the session's zones.");
            // The graph index (adjacency, edge cache, boundary vertices) is not stored.
            file.Session.RebuildGraphIndex();
            file.BoundaryAssociations = file.BoundaryAssociations ?? new List<SynchroVissimBoundaryAssociation>();
            return file;
        }
    }
}
