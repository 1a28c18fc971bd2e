/*
 * Holds the shared state of this partial builder class, such as typefaces, exit sign offsets and a
 * list of label visuals. The layer index can be read from anywhere in the assembly through
 * GetLayerIndex, but only code inside this class can change it, through SetLayerIndex.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CorridorEditor;
using VHelper.Properties;

namespace VHelper
{
    public partial class VISSIMVisualBuilder
    {
        #region
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private VISSIMNetwork visualNetwork;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool suppressHighlightFlag;

        /// <summary>
        /// Registered as a WPF attached property of type DrawingVisual, so a DrawingVisual value
        /// can be stored on any DependencyObject.
        /// </summary>
        internal static readonly DependencyProperty ParentVisualProperty =
            DependencyProperty.RegisterAttached("VHelperFile", typeof(DrawingVisual), typeof(VISSIMVisualBuilder));

		private double exitSignOffsetLeft = 0d, exitSignOffsetRight = 0d;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int layerIndex;
        private static Typeface labelTypeface = new Typeface("Times New Roman");
		private static Typeface secondaryTypeface = new Typeface("Arial");

		private VHelperFile helperFile;

        /// <summary>
        /// Readonly, so the list object itself is never replaced, though its contents can change.
        /// </summary>
        private readonly List<DrawingVisual> deferredLabelVisuals = new List<DrawingVisual>();

		/// <summary>
		/// Starts at 1.25 device pixels per DIP until something assigns it.
		/// </summary>
		private double pixelsPerDip = 1.25d;




        internal int GetLayerIndex()
        {
            return layerIndex;
        }

        private void SetLayerIndex(int value)
        {
            layerIndex = value;
        }
        #endregion




		#region MainVisual







			#endregion
		}
		}
