/*
 * A list of VolumeSource items that adds no members of its own to List.
 */
using System.Collections.Generic;

public sealed class DetectorCollection : List<VolumeSource>
{

}
