/// <summary>
/// Запись проверки размещения решения о желаемой скорости на полосе.
/// </summary>
public sealed class ReviewRecord
{
    private RoutingEnums.ReviewTopic _kind;

    private string _summary;

    private long _id;

    private long _linkId;

    private int _laneId;

    private float _distance;

    /// <summary>
    /// The constructor is private, so records come only from CreateReviewRecord. All setters are
    /// also private, so a record does not change once it is built.
    /// </summary>
    private ReviewRecord()
    {
    }

    public RoutingEnums.ReviewTopic Kind
    {
        get => _kind;
        private set => _kind = value;
    }

    public string Summary
    {
        get => _summary;
        private set => _summary = value;
    }

    public long GetId()
    {
        return _id;
    }

    private void SetId(long value)
    {
        _id = value;
    }

    public long LinkID
    {
        get => _linkId;
        private set => _linkId = value;
    }

    public int LaneID
    {
        get => _laneId;
        private set => _laneId = value;
    }

    public float GetDistance()
    {
        return _distance;
    }

    private void SetDistance(float value)
    {
        _distance = value;
    }

    /// <summary>
    /// Создаёт запись по скорости полосы и, если есть, профилю участка.
    /// </summary>
    public static ReviewRecord CreateReviewRecord(LaneSpeedRecord lane, SegmentProfile profile)
    {
        ReviewRecord record = new ReviewRecord();
        // Every record gets the same Kind, whatever the input.
        record.Kind = RoutingEnums.ReviewTopic.ReviewDesiredSpeedDecisionPlacement;
        // Without a profile, the summary names only the lane record's ID. With a profile, it also
        // includes the link ID, the profile ID and profile.EndTick(). Both forms end with the same
        // closing text.
        record.Summary = profile == null
            ? RuntimeGuard.Lookup(1924139889) + lane.ID + RuntimeGuard.Lookup(1924140192)
            : RuntimeGuard.Lookup(1924139889) + lane.ID + RuntimeGuard.Lookup(1924139883) + lane.LinkID + RuntimeGuard.Lookup(1924139845) + profile.ID + RuntimeGuard.Lookup(1924140208) + profile.EndTick() + RuntimeGuard.Lookup(1924140192);
        // The ID, link, lane and distance always come from lane, and profile affects only Summary.
        // A null lane throws at the first access to lane.ID.
        record.SetId(lane.ID);
        record.LinkID = lane.LinkID;
        record.LaneID = lane.LaneID;
        record.SetDistance(lane.Distance);
        return record;
    }
}
