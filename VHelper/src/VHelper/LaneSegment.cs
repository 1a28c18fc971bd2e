/*
 * Stores one lane segment's data as settable properties, with no checks or logic of its own.
 */
namespace VHelper
{
    /// <summary>
    /// 车道区段数据
    /// </summary>
    public sealed class LaneSegment : INumberedItem
    {
        /// <summary>
        /// Explicit implementation, so Number is reachable only through INumberedItem; it returns
        /// the int ID widened to long.
        /// </summary>
        long INumberedItem.Number => ID;
        public LaneSegment()
        {
        }

        /// <summary>
        /// A new segment starts disabled until this is set.
        /// </summary>
        public bool IsEnabled { get; set; } = false;

        public string Code { get; set; }

        public long LinkID { get; set; }

        public int LaneID { get; set; }

        public double Length { get; set; }

        public string Name { get; set; }

        public int ID { get; set; }

        public double Position { get; set; }

        public string Note { get; set; }

        public string Label { get; set; }

        public PavementMarkingType Mode { get; set; }

        public double Width { get; set; }
    }
}
