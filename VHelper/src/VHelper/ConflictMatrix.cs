/*
 * Holds a two-by-eight integer matrix behind a public getter and an internal setter; Initialize
 * zeroes whatever array is current, in place.
 */
using System;

namespace VHelper
{
    public sealed class ConflictMatrix : ComponentBase
    {
        public ConflictMatrix()
        {
            this.matrix = new int[2, 8];
        }

        internal void Matrix(int[,] value)
        {
            this.matrix = value;
        }

        public int[,] Matrix()
        {
            return this.matrix;
        }

        internal override void Initialize()
        {
            Array.Clear(this.matrix, 0, this.matrix.Length);
        }

        private int[,] matrix;
    }
}
