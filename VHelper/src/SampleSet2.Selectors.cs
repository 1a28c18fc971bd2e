/*
 * The filters and selectors behind the four aggregates of SampleSet2: green (BaseValue), yellow
 * (Delta), all red (OffsetValue) and the split, their sum, which needs all three.
 */
public sealed partial class SampleSet2
{
    private static bool MatchesFirst(TimedSample sample) => sample.GetBaseValue().HasValue;

    private static double SelectFirst(TimedSample sample) => sample.GetBaseValue().Value;

    private static bool MatchesSecond(TimedSample sample) => sample.GetDelta().HasValue;

    private static double SelectSecond(TimedSample sample) => sample.GetDelta().Value;

    private static bool MatchesThird(TimedSample sample) => sample.GetOffsetValue().HasValue;

    private static double SelectThird(TimedSample sample) => sample.GetOffsetValue().Value;

    private static bool MatchesFourth(TimedSample sample) => MatchesFirst(sample) && MatchesSecond(sample) && MatchesThird(sample);

    private static double SelectFourth(TimedSample sample) => SelectFirst(sample) + SelectSecond(sample) + SelectThird(sample);
}
