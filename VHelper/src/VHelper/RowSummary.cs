// VHelper.RowSummary
using System.Data.SQLite;
using System.Linq;

namespace VHelper
{
    /// <summary>Describes a named item and its row count.</summary>
    internal sealed class RowSummary
    {
        /// <summary>
        /// Starts null. Only GetTag and SetTag read or write it.
        /// </summary>
        private string tag;

        public RowSummary()
        {
        }

        internal string GetTag() { return this.tag; }

        internal void SetTag(string value) { this.tag = value; }

        public string Name { get; set; }

        public long Rows { get; set; }

        public override string ToString()
        {
            // Concatenates Name and Rows with looked-up texts between and after them. Rows is
            // formatted with a looked-up format string, and a null Name becomes empty.
            return Name + RuntimeGuard.Lookup(1924536494) + Rows.ToString(RuntimeGuard.Lookup(1924548024)) + RuntimeGuard.Lookup(1924367488);
        }
    }

}
