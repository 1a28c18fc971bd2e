/*
 * Which queue length the map shows for a queue counter: the average (the default), the maximum, or
 * the length of stopped vehicles.
 */
namespace VHelper
{
    internal enum QueueMetric
    {
        AverageQueueLength,
        MaxQueueLength,
        StopQueueLength
    }
}
