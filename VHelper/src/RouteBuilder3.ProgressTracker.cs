/*
 * The progress side of RouteBuilder3's file imports (its bodies were lost; written from the
 * tracker's fields and from ReportProgress, which publishes the finished state): a file weighs
 * its record count, and each file's reporter publishes the record reached in that file together
 * with the share of all records read so far.
 */
using System;
using System.IO;
using System.Linq;

internal sealed partial class RouteBuilder3
{
    private sealed partial class ProgressTracker
    {
        /// <summary>
        /// A file's weight is its number of lines (records); a file that does not exist weighs 0.
        /// </summary>
        private static int GetFileWeight(string fileName)
        {
            return File.Exists(fileName) ? File.ReadLines(fileName).Count() : 0;
        }

        internal sealed partial class ReportContext
        {
            /// <summary>
            /// Called by the loader with the record it has reached in this file. Moving on to a
            /// later file adds the weights of the files before it to the completed total. A report
            /// is published only when the file or the percent changes.
            /// </summary>
            internal void Report(int record)
            {
                ProgressTracker owner = this.tracker;
                if (owner.progress == null)
                {
                    return;
                }
                if (this.index != owner.lastIndex)
                {
                    owner.completed = owner.sizes.Take(this.index).Sum();
                }
                int reached = Math.Max(0, Math.Min(record, this.size));
                int percent = owner.totalSize > 0 ? (int)((owner.completed + reached) * 100L / owner.totalSize) : 100;
                if (this.index == owner.lastIndex && percent == owner.lastPercent)
                {
                    return;
                }
                owner.lastIndex = this.index;
                owner.lastPercent = percent;
                PathDescriptor descriptor = new PathDescriptor();
                descriptor.PathType = owner.pathType;
                descriptor.FileName = Path.GetFileName(this.fileName);
                descriptor.FileIndex = this.index + 1;
                descriptor.FileCount = owner.fileNames.Count;
                descriptor.RecordIndex = reached;
                descriptor.RecordCount = this.size;
                descriptor.Percent = percent;
                owner.progress.Report(descriptor);
            }
        }
    }
}
