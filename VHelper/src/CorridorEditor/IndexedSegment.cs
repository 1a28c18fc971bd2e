/*
 * An item paired with its position in a sequence (what Select((item, index) => ...) yields for the
 * corridor window's zone lookups): GetItem() is the item, GetIndex() its index.
 */
namespace CorridorEditor
{
    internal sealed class IndexedSegment<TItem, TIndex>
    {
        private readonly TItem item;
        private readonly TIndex index;

        internal IndexedSegment(TItem item, TIndex index)
        {
            this.item = item;
            this.index = index;
        }

        internal TItem GetItem() => item;

        internal TIndex GetIndex() => index;
    }
}
