/*
 * Copies the partial-route, parking-demand and undecided-volume flags from a VHelperFile into a
 * standalone options object. A null file yields the values of a newly constructed VHelperFile.
 */
using VHelper;

internal sealed class FileOptions2
{
    internal bool ConsiderPartialRoute;

    internal bool CalculateParkingDemand;

    internal bool DiscardUndecidedVolumes;

    public FileOptions2()
    {
    }

    internal static FileOptions2 FromFile(VHelperFile file)
    {
        file = file ?? new VHelperFile();
        return new FileOptions2
        {
            ConsiderPartialRoute = file.ConsiderPartialRoute,
            CalculateParkingDemand = file.CalculateParkingDemand,
            DiscardUndecidedVolumes = file.DiscardUndecidedVolumes
        };
    }
}
