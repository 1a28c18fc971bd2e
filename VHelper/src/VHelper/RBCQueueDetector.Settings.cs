/*
 * Holds a set of settings as plain read-write properties with no logic or validation; numbers
 * default to zero and strings to null until assigned.
 */
using System;
using System.Xml.Serialization;

namespace VHelper
{
    public class RBCQueueDetector
    {
        public RBCQueueDetector()
        {

        }
        public int Number { get; set; }
        public int DetectorNumber { get; set; }
        public int DelayOn { get; set; }
        public int DelayOff { get; set; }
        public string Control { get; set; }
        public string Action { get; set; }
        public string ActionIndex { get; set; }
    }
}
