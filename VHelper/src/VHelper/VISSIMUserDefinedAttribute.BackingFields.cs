/*
 * Holds one user-defined attribute description as seven string fields and one bool flag, each
 * exposed through a property that stores and returns the value unchanged. Every string starts as
 * null, and CanBeEmpty starts as false until a caller assigns them.
 */
using CsvHelper;
using CsvHelper.Configuration.Attributes;

namespace VHelper
{
    public class VISSIMUserDefinedAttribute
    {
        private string m_DataSrcType;

        public string DataSrcType
        {
            get { return this.m_DataSrcType; }
            set { this.m_DataSrcType = value; }
        }

        private string m_DataType;

        public string DataType
        {
            get { return this.m_DataType; }
            set { this.m_DataType = value; }
        }

        private string m_Formula;

        public string Formula
        {
            get { return this.m_Formula; }
            set { this.m_Formula = value; }
        }

        private string m_LongName;

        public string LongName
        {
            get { return this.m_LongName; }
            set { this.m_LongName = value; }
        }

        private string m_ShortName;

        public string ShortName
        {
            get { return this.m_ShortName; }
            set { this.m_ShortName = value; }
        }

        /// <summary>
        /// ID is kept as a string, unlike the numeric IDs on the other record types here. Comparing
        /// two IDs therefore compares text, so "01" and "1" count as different.
        /// </summary>
        private string m_ID;

        public string ID
        {
            get { return this.m_ID; }
            set { this.m_ID = value; }
        }

        private string m_ObjType;

        public string ObjType
        {
            get { return this.m_ObjType; }
            set { this.m_ObjType = value; }
        }

        private bool m_CanBeEmpty;

        public bool CanBeEmpty
        {
            get { return this.m_CanBeEmpty; }
            set { this.m_CanBeEmpty = value; }
        }

    }
}
