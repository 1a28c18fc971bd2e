/*
 * Holds one communication channel entry as plain settable properties, with no validation of the
 * numbers or text.
 */
using System;
using System.Xml.Serialization;

namespace VHelper
{
    public partial class RBCSCCommunication
    {
        public RBCSCCommunication()
        {
        }
        public int Number { get; set; }
        public int ChannelNumber { get; set; }
        public string ConnectTo { get; set; }
        public string InOut { get; set; }
        public string Index { get; set; }
    }
}
