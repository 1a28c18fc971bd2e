using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.IO;
using VHelper.Properties;


namespace VHelper
{
    public partial class VISSIMNetwork
    {
        #region verified_coding_checks
        /// <summary>
        /// Joins the Name of each vehicle type into one comma-separated string; an empty
        /// VehicleTypes yields an empty string.
        /// </summary>
        public string VehicleTypesNames {
            get {
                var names = string.Empty;
                foreach (var type in VehicleTypes) {
                    names = names + type.Name + ",";
                }
                // Drops the trailing comma, so "Car,Bus," becomes "Car,Bus"; the length check
                // keeps Substring from getting a negative length.
                return names.Length == 0 ? names : names.Substring(0, names.Length - 1);
            }
        }

        public double GetMaxLinkEvalThroughputVolume()
        {
            // Starting at 0.0 means that no links, or only negative volumes, return 0.
            double max = 0.0;
            foreach (var kv in Links)
            {
                if (max < kv.Value.LinkEvalVolume0)
                    max = kv.Value.LinkEvalVolume0;
            }
            return max;
        }
        #endregion

        #region VISSIM Connector

        #endregion
        #region CreateRefPoints
        #endregion
    }
}
