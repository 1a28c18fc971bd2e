/*
 * State holders the corridor window's helpers capture: aqu carries the progress reporter that
 * ProgressReporter scales its percentages into; apy is the path context an O-D load keeps.
 */
using System;

namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow
    {
        private sealed class aqu
        {
            public IProgress<int> mrs;
        }

        private sealed class apy
        {
        }
    }
}
