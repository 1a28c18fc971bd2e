using QuickGraph;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace VHelper
{
    public partial class VISSIMNetwork
    {

            #region Setup Parent/Child RoutingDecisions 
                #region Perform the cleanup on regular routes where partial sub routes are boundary partials.
                #endregion
                #region Perform the cleanup on partial routes where partial sub routes are boundary partials.
                #endregion
            #endregion

        #region Private Methods
        #endregion
        #region Route and TravelTimeMeasurement Highlights
        #endregion
        #region Compute Eval Newtwork for Startup

        #endregion
    }
}
