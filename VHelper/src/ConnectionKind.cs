/*
 * Which way a connector crosses the edge of a link set (DemandFlowHelper.ToFlowDirection): into it
 * (Entry, Inbound for the mainline), out of it (Exit, Outbound), or neither (None). Entry is 1 and
 * Exit 2, as CorridorResultAssigner compares them.
 */
internal enum ConnectionKind
{
    None,
    Entry,
    Exit,
    Inbound = Entry,
    Outbound = Exit
}
