/*
 * Holds one communication channel record: its channel number, plus target, direction and index
 * kept as unparsed strings.
 */
using System;

namespace VHelper
{
    public class RBCSCCommunication
    {
        public RBCSCCommunication() { }
        public int Number { get; set; }
        public int ChannelNumber { get; set; }
        public string ConnectTo { get; set; }
        public string InOut { get; set; }
        public string Index { get; set; }
    }
}
