/*
 * Where the O-D matrix window takes its network from, in the order of its source combo box.
 */
namespace Views
{
    internal enum SourceType
    {
        ExistingMatrix,
        SynchroFile
    }
}
