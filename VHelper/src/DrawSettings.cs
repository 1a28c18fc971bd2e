/*
 * Which queue-length statistic the map shows (the QueueLengthStatistic setting, read by
 * DisplaySettings.ToQueueLengthStatistic). Average and Maximum are the names the visual builder uses.
 */
public enum DrawSettings
{
    None,
    AverageQueueLength,
    MaximumQueueLength,
    Average = AverageQueueLength,
    Maximum = MaximumQueueLength
}
