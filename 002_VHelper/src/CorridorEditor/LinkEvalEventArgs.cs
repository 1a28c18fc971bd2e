/*
 * Event data for a chosen link evaluation row (MainWindow2.OnLinkConnectorSelected): the link segment result
 * (LaneSampleRecord, the link evaluation's row with its LinkID), set in the constructor and read through
 * GetResult(), like the queue counter's and node's evaluation event data beside it.
 */
using System;

namespace CorridorEditor
{
    public sealed class LinkEvalEventArgs : EventArgs
    {
        private readonly LaneSampleRecord result;

        public LinkEvalEventArgs(LaneSampleRecord result)
        {
            this.result = result;
        }

        public LaneSampleRecord GetResult()
        {
            return result;
        }
    }
}
