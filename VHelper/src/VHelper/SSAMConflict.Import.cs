/*
 * Reads a conflict table into conflict records for the conflict window: the same comma-separated
 * table ConvertSSAM2GeoJSON turns into GeoJSON, whose first line names the columns. A column whose
 * name is one of the record's properties (or that name followed by ID, as in FirstLinkID) fills
 * that property; other columns are skipped. The ISO TTC level sorts a conflict into the TTC bands
 * the map colours conflicts by.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

namespace VHelper
{
    public partial class SSAMConflict
    {
        /// <summary>
        /// The conflict's number, which the conflict window sorts and shows by: the table's own when
        /// it has an SSAMConflictID column, else the conflict's line order from 1.
        /// </summary>
        public int SSAMConflictID { get; set; }

        /// <summary>
        /// The TTC band, as the map's TTC colours draw it (ConflictTTC0Color to ConflictTTC3Color):
        /// 0 for a TTC of 0, 1 up to 0.5, 2 up to 1, 3 above.
        /// </summary>
        public int IsoTTCLevel
        {
            get
            {
                if (TTC == 0f)
                {
                    return 0;
                }
                if (TTC <= 0.5f)
                {
                    return 1;
                }
                return TTC <= 1f ? 2 : 3;
            }
        }

        /// <summary>
        /// One record per data line. Blank lines are skipped; an empty or unreadable number leaves
        /// its property at 0. The token is checked, and progress reported, every 20000 lines.
        /// </summary>
        public static List<SSAMConflict> LoadSSAMConflictsFromFile(string fileName, Action<string> report, CancellationToken cancellation)
        {
            List<SSAMConflict> conflicts = new List<SSAMConflict>();
            PropertyInfo[] columns = null;
            long lineCount = 0L;
            using (StreamReader reader = new StreamReader(fileName))
            {
                while (reader.Peek() >= 0)
                {
                    string line = reader.ReadLine().Trim();
                    lineCount += 1L;
                    if (lineCount % 20000L == 0L)
                    {
                        cancellation.ThrowIfCancellationRequested();
                        long length = reader.BaseStream.Length;
                        report?.Invoke("Reading conflicts" + (length <= 0L ? string.Empty : " (" + (100L * reader.BaseStream.Position / length).ToString() + "%)"));
                    }
                    if (string.IsNullOrEmpty(line))
                    {
                        continue;
                    }
                    string[] fields = SplitCsvLine(line);
                    if (columns == null)
                    {
                        columns = new PropertyInfo[fields.Length];
                        for (int i = 0; i < fields.Length; i++)
                        {
                            columns[i] = FindColumnProperty(fields[i].Trim());
                        }
                        continue;
                    }
                    SSAMConflict conflict = new SSAMConflict();
                    for (int i = 0; i < fields.Length && i < columns.Length; i++)
                    {
                        if (columns[i] != null)
                        {
                            SetColumnValue(conflict, columns[i], fields[i].Trim());
                        }
                    }
                    if (conflict.SSAMConflictID == 0)
                    {
                        conflict.SSAMConflictID = conflicts.Count + 1;
                    }
                    conflicts.Add(conflict);
                }
            }
            return conflicts;
        }

        private static PropertyInfo FindColumnProperty(string columnName)
        {
            foreach (PropertyInfo property in typeof(SSAMConflict).GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.CanWrite && (string.Equals(columnName, property.Name, StringComparison.OrdinalIgnoreCase) || string.Equals(columnName, property.Name + "ID", StringComparison.OrdinalIgnoreCase)))
                {
                    return property;
                }
            }
            return null;
        }

        private static void SetColumnValue(SSAMConflict conflict, PropertyInfo property, string text)
        {
            if (property.PropertyType == typeof(string))
            {
                property.SetValue(conflict, text);
            }
            else if (property.PropertyType == typeof(int))
            {
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
                {
                    property.SetValue(conflict, number);
                }
            }
            else if (property.PropertyType == typeof(float))
            {
                if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                {
                    property.SetValue(conflict, value);
                }
            }
        }
    }
}
