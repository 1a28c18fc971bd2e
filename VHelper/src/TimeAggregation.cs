/*
 * How data collection results over several intervals are combined for labels: summed or averaged.
 */
public enum TimeAggregation
{
    Total,
    Average
}
