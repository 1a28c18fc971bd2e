/*
 * The three sort keys of ConnectorLabelPlacer.PlaceLabels (lost; written from the call site, which
 * needs only a fixed, repeatable order): corridor, then zone number, then link.
 */
internal sealed partial class ConnectorLabelPlacer
{
    private static int LinkOrderKey(CorridorBinding binding)
    {
        return binding.GetDefinition().Id;
    }

    private static int LinkSecondaryKey(CorridorBinding binding)
    {
        return binding.GetLinkData().ZoneId;
    }

    private static long LinkTertiaryKey(CorridorBinding binding)
    {
        return binding.GetLinkData().LinkId;
    }
}
