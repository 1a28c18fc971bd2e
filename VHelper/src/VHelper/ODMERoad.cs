/*
 * One link or connector of an ODME session's road graph as the session map draws it: its id, name
 * and shape, the graph vertices it starts and ends at, its length and drawn width, and its count.
 */
using System.Collections.Generic;
using System.Windows;

namespace VHelper
{
    internal sealed class ODMERoad
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public bool Connector { get; set; }
        /// <summary>A connector whose shape is stored in the old point format.</summary>
        public bool OldFormatConnector { get; set; }
        public List<Point> Points { get; set; }
        public long StartVertex { get; set; }
        public long EndVertex { get; set; }
        public int? Count { get; set; }
        public double Length { get; set; }
        public double Width { get; set; }
    }
}
