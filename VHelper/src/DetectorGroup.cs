/*
 * Holds a detector group's ID, name and list of PartGeometry entries; the getter returns the
 * stored list itself and the setter replaces it by reference.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

#region PTVPRBCSignalController

public sealed class DetectorGroup
{
    private List<PartGeometry> entries = new List<PartGeometry>();

    public int ID { get; set; }

    public string Name { get; set; }

    public List<PartGeometry> GetEntries()
    {
        return entries;
    }
    public void SetEntries(List<PartGeometry> entries)
    {
        this.entries = entries;
    }
}

#endregion PTVPRBCSignalController
