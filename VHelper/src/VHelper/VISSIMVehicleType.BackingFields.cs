/*
 * Holds one vehicle type record in private fields behind pass-through properties that neither
 * check nor convert values. ID and Capacity are plain ints that start at 0, and Name and Category
 * start as null. The three distribution IDs are nullable ints, so an unassigned distribution reads
 * as null rather than 0.
 */
using System;

namespace VHelper
{
    public class VISSIMVehicleType
    {

        private int m_ID;

        public int ID
        {
            get { return this.m_ID; }
            set { this.m_ID = value; }
        }


        private String m_Name;
        public String Name
        {
            get { return this.m_Name; }
            set { this.m_Name = value; }
        }

        private String m_Category;
        public String Category
        {
            get { return this.m_Category; }
            set { this.m_Category = value; }
        }

        /// <summary>
        /// Check HasValue before reading Value, because Value throws InvalidOperationException when
        /// nothing has been assigned.
        /// </summary>
        private Nullable<int> m_Model2D3DDistributionID;

        public Nullable<int> Model2D3DDistributionID
        {
            get { return this.m_Model2D3DDistributionID; }
            set { this.m_Model2D3DDistributionID = value; }
        }

        private Nullable<int> m_ColorDistributionID;

        public Nullable<int> ColorDistributionID
        {
            get { return this.m_ColorDistributionID; }
            set { this.m_ColorDistributionID = value; }
        }

        private Nullable<int> m_OccupancyDistributionID;

        public Nullable<int> OccupancyDistributionID
        {
            get { return this.m_OccupancyDistributionID; }
            set { this.m_OccupancyDistributionID = value; }
        }

        private int m_Capacity;

        public int Capacity
        {
            get { return this.m_Capacity; }
            set { this.m_Capacity = value; }
        }

    }
}
