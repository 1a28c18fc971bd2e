/*
 * Pairs a gap value with a time value; both default to zero.
 */
using System.Windows;

namespace VHelper
{
    internal class GapTime
    {
        public GapTime()
        {

        }

        public double Gap { get; set; }
        public double Time { get; set; }
    }       
}
