/*
 * Holds one point of a link as a mutable struct. It carries X, Y and Z coordinates, a radius with
 * two text attributes, and an untyped key. The constructor fills the coordinates and gives the two
 * radius strings defaults read from resource strings. Radius is left at 0 and Key at null.
 * ToPoint3D and To2DPoint turn the coordinates into WPF geometry types. The value is copied on
 * assignment, so setting a property on a copy taken from a collection leaves the stored point
 * unchanged.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Media.Media3D;

namespace VHelper
{
    /// <summary>
    /// A point made with default or new VISSIMLinkPoint() skips the constructor, so RadiusEffect
    /// and RadiusSource are null rather than the resource defaults.
    /// </summary>
    public struct VISSIMLinkPoint
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double x;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double y;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double z;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double radius;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string radiusEffect;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string radiusSource;
        /// <summary>
        /// Typed as object, so a value type stored here is boxed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object key;

        public VISSIMLinkPoint(double x, double y, double z)
        {
            // Zeroes every field first, so the struct is fully assigned before the property
            // setters run on this.
            this = default(VISSIMLinkPoint);
            this.X = x;
            this.Y = y;
            this.Z = z;
            // Only this constructor assigns these defaults. A later setter call can overwrite them
            // with any string, null included.
            this.RadiusEffect = ResourceStrings.GetString(751986190);
            this.RadiusSource = ResourceStrings.GetString(751986290);
        }
        public double X
        {
            get
            {
                return x;
            }
            set
            {
                x = value;
            }
        }
        public double Y
        {
            get
            {
                return y;
            }
            set
            {
                y = value;
            }
        }
        public double Z
        {
            get
            {
                return z;
            }
            set
            {
                z = value;
            }
        }
        public double Radius
        {
            get
            {
                return radius;
            }
            set
            {
                radius = value;
            }
        }
        public string RadiusEffect
        {
            get
            {
                return radiusEffect;
            }
            set
            {
                radiusEffect = value;
            }
        }
        public string RadiusSource
        {
            get
            {
                return radiusSource;
            }
            set
            {
                radiusSource = value;
            }
        }
        public object Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }
        public Point3D ToPoint3D()
        {
            // Copies X, Y and Z into a new Point3D and leaves the radius data and Key behind.
            return new Point3D(this.X, this.Y, this.Z);
        }
        /// <summary>
        /// Drops Z, so points that differ only in height give equal 2D points.
        /// </summary>
        public Point To2DPoint()
        {
            return new Point(this.X, this.Y);
        }
    }
}
