/*
 * Holds queue counter records and groups them per intersection, keyed by start time and turn, for
 * lookup by node ID. Rows loaded through the base list are indexed in OnRowsLoaded, records added
 * later go through RegisterTurn, and OnRowsReset drops the whole index.
 */
using System.Collections.Generic;

public sealed class NodeTurnStore : FilteredRowList<QueueCounterRecord>
{
    /// <summary>
    /// A single shared empty result is returned for nodes without turns, so callers never receive
    /// null.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, QueueCounterRecord>
        EmptyTurns = new Dictionary<string, QueueCounterRecord>( EqualityComparer<string>.Default );

    private Dictionary<long, Dictionary<string, QueueCounterRecord>> turnsByNode =
        new Dictionary<long, Dictionary<string, QueueCounterRecord>>();
    /// <summary>
    /// The row key is the run, the node ID and the turn key, as the other result tables key their
    /// rows by run. For example, run 2, node 7 with start 900, from link 12 to link 34, gives
    /// "2#7#900#12#34".
    /// </summary>
    internal NodeTurnStore( NetworkData parent ) : base( parent,
        record => record.SimRun + "#" + record.NodeID + "#" + BuildTurnKey( record.StartTime, record.FromLink, record.ToLink ),
        LinkEvalIterators.SaveNetwork )
    {
    }

    internal static string BuildTurnKey( int startTime, long fromLink, long toLink )
    {
        return startTime + "#" + fromLink + "#" + toLink;
    }

    public IReadOnlyDictionary<string, QueueCounterRecord> GetTurnsForNode( long nodeID )
    {
        return turnsByNode.TryGetValue( nodeID, out Dictionary<string, QueueCounterRecord> turns )
            ? turns
            : EmptyTurns;
    }

    protected override void OnRowsLoaded( List<QueueCounterRecord> values )
    {
        foreach ( QueueCounterRecord record in values )
        {
            // Records whose node is not in the network's node table are skipped and never indexed.
            if ( !GetNetwork().Nodes.TryGetValue( record.NodeID, out Intersection node ) )
            {
                continue;
            }

            if ( !turnsByNode.TryGetValue( record.NodeID, out Dictionary<string, QueueCounterRecord> turns ) )
            {
                turnsByNode.Add( record.NodeID,
                    turns = new Dictionary<string, QueueCounterRecord>() );
            }

            // A later record with the same start time and link pair replaces the earlier one.
            turns[BuildTurnKey( record.StartTime, record.FromLink, record.ToLink )] = record;
            // Here the node is linked to the owner only when the owner owns the network.
            // RegisterTurn links it every time and does not check that the node is in the network.
            if ( GetOwner().OwnsNetwork() )
            {
                node.SetNetwork( GetOwner() );
            }
        }
    }

    protected override void OnRowsReset()
    {
        turnsByNode = new Dictionary<long, Dictionary<string, QueueCounterRecord>>();
    }

    internal void RegisterTurn( Intersection node, QueueCounterRecord record )
    {
        if ( !turnsByNode.TryGetValue( node.ID, out Dictionary<string, QueueCounterRecord> turns ) )
        {
            turnsByNode.Add( node.ID, turns = new Dictionary<string, QueueCounterRecord>() );
        }

        turns[BuildTurnKey( record.StartTime, record.FromLink, record.ToLink )] = record;
        node.SetNetwork( GetOwner() );
    }
}
