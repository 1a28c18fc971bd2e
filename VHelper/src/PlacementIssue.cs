/*
 * Builds a read-only record of a desired-speed decision placement to review. It copies identifiers
 * and the distance from a LaneSpeedRecord and composes a summary text. Instances come only from
 * CreateFromPlacement, because the constructor and every setter are private.
 */
using CorridorEditor;

public sealed class PlacementIssue
{
    private long decisionId;
    private float distance;

    private PlacementIssue()
    {
    }

    public ReviewCategory Kind
    {
        get;
        private set;
    }

    public string Summary
    {
        get;
        private set;
    }

    public long GetDecisionId()
    {
        return decisionId;
    }

    private void SetDecisionId(long value)
    {
        decisionId = value;
    }

    public long LinkID
    {
        get;
        private set;
    }

    public int LaneID
    {
        get;
        private set;
    }

    public float GetDistance()
    {
        return distance;
    }

    private void SetDistance(float value)
    {
        distance = value;
    }

    public static PlacementIssue CreateFromPlacement(LaneSpeedRecord decision, RoadSegment segment)
    {
        PlacementIssue issue = new PlacementIssue();
        issue.Kind = ReviewCategory.ReviewDesiredSpeedDecisionPlacement;
        // With no segment, the summary holds only the decision ID between two looked-up fragments.
        // With a segment, it also adds the decision's link ID, the segment ID and the segment's
        // source ID, each preceded by its own looked-up fragment.
        issue.Summary = segment == null
            ? StringTable.Lookup(114522492) + decision.ID.ToString() + StringTable.Lookup(114522763)
            : StringTable.Lookup(114522492) + decision.ID.ToString()
                + StringTable.Lookup(114522450) + decision.LinkID.ToString()
                + StringTable.Lookup(114522784) + segment.ID.ToString()
                + StringTable.Lookup(114522811) + segment.GetSourceId().ToString()
                + StringTable.Lookup(114522763);
        // The remaining fields come from decision alone; segment feeds only the summary.
        issue.SetDecisionId(decision.ID);
        issue.LinkID = decision.LinkID;
        issue.LaneID = decision.LaneID;
        issue.SetDistance(decision.Distance);
        return issue;
    }
}
