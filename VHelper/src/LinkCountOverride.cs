/*
 * Temporarily rewrites default capacities on the links of a network and undoes the rewrite later.
 * The constructor applies every change at once. Before each change it records the link, the key,
 * any prior entry and the prior capacity, so Revert can replay the records backwards. Dispose
 * calls Revert, so a using block restores the network when it ends. ElevatedObstacle is a plain
 * data record that INumberedItem sees through its ID and name.
 */
using System;
using System.Collections.Generic;
using VHelper;

/// <summary>
/// Records temporary default-capacity changes on the network links and
/// restores them when disposed.
/// </summary>
internal sealed class LinkCountOverride : IDisposable
{
    private readonly VISSIMNetwork _network;
    private readonly bool _addDynamicPassbyLink;
    private bool _applied;
    /// <summary>
    /// Holds one record per touched key, in the order the changes were made.
    /// </summary>
    private readonly List<SavedLinkState> _changes = new List<SavedLinkState>();

    internal LinkCountOverride(VISSIMNetwork network, bool addDynamicPassbyLink)
    {
        _network = network;
        _addDynamicPassbyLink = addDynamicPassbyLink;
        Apply();
    }

    /// <summary>
    /// The _applied flag makes repeated calls do nothing. After Revert clears the records, Apply
    /// can run again.
    /// </summary>
    internal void Apply()
    {
        // When the network or its link dictionary is null, nothing is recorded and _applied stays
        // false, so Revert has nothing to undo.
        if (_applied || _network?.LinkConnectorsDict == null)
        {
            return;
        }

        _applied = true;
        foreach (LinkModel linkModel in _network.LinkConnectorsDict.Values)
        {
            if (linkModel == null)
            {
                continue;
            }

            // Example: type IDs {3: 40} and map entries {3: 25, 7: 10}. Key 7 is not in the type
            // IDs and has a capacity, so 10 is saved and cleared to null. Key 3 is then handled by
            // the loop below.
            if (_addDynamicPassbyLink)
            {
                foreach (KeyValuePair<int, CapacityByVehicleType> oldLine in linkModel.GetMapItems())
                {
                    if (oldLine.Value == null
                        || !oldLine.Value.GetDefaultCapacity().HasValue
                        || linkModel.GetTypeIdsByKey().ContainsKey(oldLine.Key))
                    {
                        continue;
                    }

                    _changes.Add(new SavedLinkState
                    {
                        link = linkModel,
                        key = oldLine.Key,
                        hadEntry = true,
                        connector = oldLine.Value,
                        previousCount = oldLine.Value.GetDefaultCapacity()
                    });
                    oldLine.Value.SetDefaultCapacity(null);
                }
            }

            // Continuing the example, key 3 saves 25 and is set to 40. If key 3 had no map entry,
            // a new entry holding 40 is created instead, and the record says no entry existed.
            foreach (KeyValuePair<int, int> typeIdEntry in linkModel.GetTypeIdsByKey())
            {
                bool hadOriginal = linkModel.GetMapItems().TryGetValue(typeIdEntry.Key, out CapacityByVehicleType originalLine);
                _changes.Add(new SavedLinkState
                {
                    link = linkModel,
                    key = typeIdEntry.Key,
                    hadEntry = hadOriginal,
                    connector = originalLine,
                    previousCount = originalLine?.GetDefaultCapacity()
                });
                if (originalLine == null)
                {
                    originalLine = new CapacityByVehicleType();
                    linkModel.GetMapItems()[typeIdEntry.Key] = originalLine;
                }
                originalLine.SetDefaultCapacity(typeIdEntry.Value);
            }
        }
    }

    internal void Revert()
    {
        if (_applied)
        {
            _applied = false;
            // Walks the records backwards, so if a key was recorded more than once, its earliest
            // saved state is the last one written.
            for (int i = _changes.Count - 1; i >= 0; i--)
            {
                SavedLinkState change = _changes[i];
                if (!change.hadEntry)
                {
                    // Removes entries that Apply created, so the map gets back its original set of
                    // keys.
                    change.link.GetMapItems().Remove(change.key);
                }
                else
                {
                    // Puts the original entry object back before restoring its capacity, in case
                    // the map now points elsewhere.
                    change.link.GetMapItems()[change.key] = change.connector;
                    if (change.connector != null)
                    {
                        change.connector.SetDefaultCapacity(change.previousCount);
                    }
                }
            }
            _changes.Clear();
        }
    }

    public void Dispose()
    {
        Revert();
    }

    private struct SavedLinkState
    {
        internal LinkModel link;
        internal int key;
        internal bool hadEntry;
        internal CapacityByVehicleType connector;
        internal int? previousCount;
    }
}

/// <summary>
/// DisplayTypeID starts at 51 and Level starts at 1; Height and ZOffsetB start at 0; Points starts
/// as an empty list.
/// </summary>
public sealed class ElevatedObstacle : INumberedItem
{
    private bool _flag;

    public long ID { get; set; }
    public int DisplayTypeID { get; set; } = 51;
    public int Level { get; set; } = 1;
    public string Name { get; set; }
    public double Height { get; set; } = 0.0;
    public double ZOffsetB { get; set; } = 0.0;
    public double? ObstacleDistance { get; set; }
    public bool CreatedFromOSM { get; set; } = false;

    public bool GetFlag()
    {
        return _flag;
    }

    public void SetFlag(bool value)
    {
        _flag = value;
    }

    public List<System.Windows.Point> Points { get; set; } = new List<System.Windows.Point>();

    /// <summary>
    /// INumberedItem sees the ID as its Number and the Name property as its name.
    /// </summary>
    long INumberedItem.Number => ID;
    string INumberedItem.Name => Name;
}
