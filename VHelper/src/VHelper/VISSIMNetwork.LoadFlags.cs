/*
 * What data a network holds, as UiHelpers.GetNetworkWarning asks it before a link colour or label
 * measure is offered: whether the network takes part at all, and whether the data each group of
 * measures reads has been loaded into it. The flags are read from the network's own state as the
 * loaders leave it, so a load, an import or a reset is reflected without being told:
 * - LoadedLive: the link evaluation results (the lane samples in Results.Links) that the volume,
 *   speed, density and volume/demand measures read;
 * - LoadedVissim: the demand volumes (Demand, HasValidDemandVolume) that the volume and demand
 *   measures read;
 * - LoadedRestricted: the imported counts on the links (GetMapItems) that the count measure reads.
 * The callers pass the current network in a one-element array that holds null while no network is
 * loaded; Enabled is an extension so that null element is read as a network that takes no part.
 */
using System.Linq;

namespace VHelper
{
  public partial class VISSIMNetwork
  {
    public bool LoadedLive => Results.Links.Count > 0;

    public bool LoadedVissim => HasValidDemandVolume;

    public bool LoadedRestricted => LinkConnectorsDict != null && LinkConnectorsDict.Values.Any(link => link.GetMapItems()?.Count > 0);
  }

  public static class VISSIMNetworkLoadState
  {
    extension(VISSIMNetwork network)
    {
      public bool Enabled => network != null;
    }
  }
}
