/*
 * Pairs an ID and a name with a VISSIMSignalHead list that starts empty rather than null.
 */
using System.Collections.Generic;

namespace VHelper
{
    public class VISSIMSignalGroup
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public List<VISSIMSignalHead> SignalHeads { get; set; } = new List<VISSIMSignalHead>();

    }
}
