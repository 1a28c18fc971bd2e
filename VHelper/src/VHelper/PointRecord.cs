/*
 * Mutable numbered point with double X and Y coordinates. Its properties pass values straight
 * through without validation, and the backing fields are hidden from the debugger so only the
 * properties appear.
 */
using System.Diagnostics;

namespace VHelper
{
    public sealed class PointRecord
    {
        public int Number
        {
            get
            {
                return this.number;
            }
            set
            {
                this.number = value;
            }
        }

        public double X
        {
            get
            {
                return this.x;
            }
            set
            {
                this.x = value;
            }
        }

        public double Y
        {
            get
            {
                return this.y;
            }
            set
            {
                this.y = value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int number;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double x;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double y;
    }
}
