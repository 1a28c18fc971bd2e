/*
 * Holds eight slots of state: two lists of 16-flag boolean arrays, occupancy and reservations,
 * plus three eight-element int arrays, limits, indices and levels. The setters swap in
 * caller-supplied references, and the getters hand out the live arrays and lists. Initialize
 * empties both lists entirely rather than refilling them, zeroes the int arrays and resets every
 * index to 1.
 */
using System;
using System.Collections.Generic;

namespace VHelper
{
    public sealed class SignalGrid : ComponentBase
    {
        public SignalGrid()
        {
            this.occupancy = new List<bool[]>();
            this.reservations = new List<bool[]>();
            this.limits = new int[8];
            this.indices = new int[8];
            this.levels = new int[8];
            // The loop runs once per entry of indices (8), giving each list eight all-false
            // 16-flag arrays and each index a starting value of 1.
            int num = 0;
            while (num < this.indices.Length)
            {
                this.occupancy.Add(new bool[16]);
                this.reservations.Add(new bool[16]);
                this.indices[num] = 1;
                num++;
            }
        }

        /// <summary>
        /// Stores the caller's list reference itself, so later changes through either reference are
        /// shared.
        /// </summary>
        internal void Occupancy(List<bool[]> research)
        {
            this.occupancy = research;
        }

        public List<bool[]> Occupancy()
        {
            return this.occupancy;
        }

        internal void Reservations(List<bool[]> value)
        {
            this.reservations = value;
        }

        public List<bool[]> Reservations()
        {
            return this.reservations;
        }

        internal void Limits(int[] value)
        {
            this.limits = value;
        }

        public int[] Limits()
        {
            return this.limits;
        }

        internal void Indices(int[] value)
        {
            this.indices = value;
        }

        public int[] Indices()
        {
            return this.indices;
        }

        internal void Levels(int[] value)
        {
            this.levels = value;
        }

        public int[] Levels()
        {
            return this.levels;
        }

        internal override void Initialize()
        {
            // After this both lists have Count 0, unlike a fresh instance, which starts with eight
            // entries each.
            this.occupancy.Clear();
            this.reservations.Clear();
            Array.Clear(this.limits, 0, this.limits.Length);
            Array.Clear(this.indices, 0, this.indices.Length);
            Array.Clear(this.levels, 0, this.levels.Length);
            // The loop follows the length of the current indices array, including one supplied
            // through Indices(int[]).
            int num = 0;
            while (num < this.indices.Length)
            {
                this.indices[num] = 1;
                num++;
            }
        }

        private List<bool[]> occupancy;

        private List<bool[]> reservations;

        private int[] limits;

        private int[] indices;

        private int[] levels;
    }
}
