/*
 * Holds one span's index, count, label, start and end positions, and an active flag as plain
 * fields.
 */
namespace VHelper
{
    internal sealed class SpanRecord
    {
        public int Index;
        public int Count;
        public string Label;
        public long Start;
        public long End;
        public bool Active;

        public SpanRecord()
        {
        }
    }
}
