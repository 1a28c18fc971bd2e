/*
 * One row of the 2D/3D model list in the network data view: the model's list number, id and name,
 * its usage badge (set by the view), and its parts for the detail grid. FromModel2D3D copies the
 * number and the model's id, name and parts; Usage and UsedBy keep their defaults.
 */
using System.Collections.Generic;

public sealed class NetworkLink : UsageRowBase
{
    public int Number { get; set; }
    public int ID { get; set; }
    public string Name { get; set; }
    public string Usage { get; set; }
    public int UsedBy { get; set; }

    /// <summary>The model's parts, the list the model holds (not a copy).</summary>
    public IReadOnlyList<PartGeometry> Distrib { get; private set; }

    public static NetworkLink FromModel2D3D(int number, DetectorGroup model)
    {
        return new NetworkLink
        {
            Number = number,
            ID = model.ID,
            Name = model.Name,
            Distrib = model.GetEntries()
        };
    }
}
