/*
 * Gives a list of VolumeSource items its own type name without adding any members.
 */
using System.Collections.Generic;

namespace VHelper
{
    public class VISSIMVolumeTraces : List<VolumeSource>
    {
    }
}
