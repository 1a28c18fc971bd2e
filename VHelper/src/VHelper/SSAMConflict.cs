/*
 * Reads traffic-simulation output and writes two derived files next to the input, overwriting any
 * file already there. A comma-separated conflict table becomes a GeoJSON FeatureCollection with
 * one point per row, placed by the network's coordinate frame. A semicolon-separated vehicle
 * record file is read twice. The first pass finds column positions, unit markers and the bounding
 * box of the front points. The second pass writes a tagged binary stream converted to metres. Both
 * passes share one line counter that checks for cancellation and reports progress every 20000
 * lines; the binary file is deleted if the second pass fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;

namespace VHelper
{
    /// <summary>
    /// Holds one conflict record as mutable properties, with static helpers that do the file
    /// conversions and do not use any instance.
    /// </summary>
    public partial class SSAMConflict
    {
        public float tMinTTC { get; set; }

        public float xMinPET { get; set; }

        public float yMinPET { get; set; }

        public float TTC { get; set; }

        public float PET { get; set; }

        public float MaxS { get; set; }

        public float DeltaS { get; set; }

        public float ConflictAngle { get; set; }

        public string ConflictType { get; set; }

        public int FirstVID { get; set; }

        public int FirstLink { get; set; }

        public int FirstLane { get; set; }

        public float FirstLength { get; set; }

        public float FirstWidth { get; set; }

        public float FirstHeading { get; set; }

        public int SecondVID { get; set; }

        public int SecondLink { get; set; }

        public int SecondLane { get; set; }

        public float SecondLength { get; set; }

        public float SecondWidth { get; set; }

        public float SecondHeading { get; set; }

        /// <summary>
        /// Joins thirteen of the properties with commas in a fixed order, leaving out the PET
        /// position, MaxS, DeltaS, the widths and the headings; the two lengths get two decimals,
        /// so a FirstLength of 4.5 prints as "4.50", with the decimal separator taken from the
        /// current culture.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8:0.00},{9},{10},{11},{12:0.00}", new object[]
            {
                tMinTTC,
                ConflictType,
                TTC,
                PET,
                ConflictAngle,
                FirstVID,
                FirstLink,
                FirstLane,
                FirstLength,
                SecondVID,
                SecondLink,
                SecondLane,
                SecondLength
            });
        }

        /// <summary>
        /// Streams the table row by row, so memory use does not grow with file size, and writes the
        /// GeoJSON by hand line by line rather than building an object tree.
        /// </summary>
        public static long ConvertSSAM2GeoJSON(string ssam_result_csv_file, VISSIMNetwork network)
        {
            string directoryName = Path.GetDirectoryName(ssam_result_csv_file);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(ssam_result_csv_file);
            // The output sits beside the input with the extension swapped, so "run.csv" becomes
            // "run.geojson" in the same folder.
            string path = Path.Combine(directoryName, fileNameWithoutExtension + ".geojson");
            string[] header = new string[0];
            long lineNumber = 0L;
            // On .NET Framework, Encoding.Default is the machine's ANSI code page; the writer is
            // disposed in the finally block, so the file is closed even when a row fails to parse.
            TextWriter textWriter = new StreamWriter(path, false, Encoding.Default);
            try
            {
                textWriter.WriteLine("{");
                textWriter.WriteLine("\"type\": \"FeatureCollection\",");
                textWriter.WriteLine("\"features\": [");
                using (StreamReader streamReader = new StreamReader(ssam_result_csv_file))
                {
                    while (streamReader.Peek() >= 0)
                    {
                        string line = streamReader.ReadLine().Trim();
                        if (!string.IsNullOrEmpty(line))
                        {
                            string[] fields = SplitCsvLine(line);
                            // The first line read, counted whether blank or not, is taken as the
                            // header; its names later serve as keys when building each feature's
                            // properties.
                            if (lineNumber == 0L)
                            {
                                header = SplitCsvLine(line);
                            }
                            else
                            {
                                Point point = network.Frame.ToMapPoint(Convert.ToDouble(fields[2].Trim()), Convert.ToDouble(fields[3].Trim()));
                                // Features are separated by a comma written before every feature
                                // except the first data line, so the JSON array has no trailing
                                // comma.
                                if (lineNumber > 1L)
                                {
                                    textWriter.WriteLine(",");
                                }
                                textWriter.WriteLine("{");
                                textWriter.WriteLine("\"type\": \"Feature\",");
                                textWriter.WriteLine("\"geometry\": {");
                                textWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, "\"type\": \"Point\", \"coordinates\": [{0}, {1}]", point.X, point.Y));
                                textWriter.WriteLine("},");
                                textWriter.WriteLine("\"properties\": {");
                                textWriter.WriteLine("\"ConflictType\":" + AppUtilities.BuildKeyValueList(header, fields, new List<string>
                                {
                                    "ConflictType",
                                    "FirstVID",
                                    "FirstLinkI",
                                    "FirstLaneId",
                                    "SecondVID",
                                    "SecondLinkI",
                                    "SecondLaneI",
                                    "tMinTTC"
                                }));
                                textWriter.WriteLine("}");
                                textWriter.WriteLine("}");
                            }
                        }
                        // Counts every line, blank ones included, which makes the return value one
                        // less than the lines read: a header plus three rows returns 3.
                        lineNumber += 1L;
                    }
                    textWriter.WriteLine("]");
                    textWriter.WriteLine("}");
                }
            }
            finally
            {
                if (textWriter != null)
                {
                    textWriter.Dispose();
                }
            }
            return lineNumber - 1L;
        }

        /// <summary>
        /// Builds a comma-terminated list of the required columns whose position is still -1. For
        /// example, a header that lacks only Speed and Width gives "Width,Speed,". Link and lane
        /// count as present when either the combined Lane column or their own column was found.
        /// </summary>
        private static string IsMissingFields_FZP(int simSecPos, int vehIDPos, int linkIDPos, int laneIDPos, int linkLanePos, int xFPos, int yFPos, int zFPos, int xRPos, int yRPos, int zRPos, int accPos, int speedPos, int lengthPos, int widthPos)
        {
            string missing = string.Empty;
            if (simSecPos == -1)
            {
                missing += "SimSec,";
            }
            if (vehIDPos == -1)
            {
                missing += "No,";
            }
            if (linkLanePos == -1 && linkIDPos == -1)
            {
                missing += "Lane->Link,";
            }
            if (linkLanePos == -1 && laneIDPos == -1)
            {
                missing += "Lane->Lane,";
            }
            if (xFPos == -1)
            {
                missing += "PointF.X,";
            }
            if (yFPos == -1)
            {
                missing += "PointF.Y,";
            }
            if (zFPos == -1)
            {
                missing += "PointF.Z,";
            }
            if (xRPos == -1)
            {
                missing += "PointR.X,";
            }
            if (yRPos == -1)
            {
                missing += "PointR.Y,";
            }
            if (zRPos == -1)
            {
                missing += "PointR.Z,";
            }
            if (lengthPos == -1)
            {
                missing += "Length,";
            }
            if (widthPos == -1)
            {
                missing += "Width,";
            }
            if (speedPos == -1)
            {
                missing += "Speed,";
            }
            if (accPos == -1)
            {
                missing += "Acc,";
            }
            return missing;
        }

        /// <summary>
        /// Splits on every comma and keeps empty entries, so "a,,b" gives three fields.
        /// </summary>
        internal static string[] SplitCsvLine(string line)
        {
            return line.Split(new char[]
            {
                ','
            });
        }

        /// <summary>
        /// Returns the number of data rows written. The optional report callback receives progress
        /// text, and the token is checked every 20000 lines during both passes.
        /// </summary>
        public static long Convert2Trajectory(string recordFZPFile, Action<string> report = null, CancellationToken cancellation = default(CancellationToken))
        {
            long lineCount = 0L;
            int simSecPos = -1;
            int vehIDPos = -1;
            int linkIDPos = -1;
            int laneIDPos = -1;
            int linkLanePos = -1;
            int xFPos = -1;
            int yFPos = -1;
            int zFPos = -1;
            int xRPos = -1;
            int yRPos = -1;
            int zRPos = -1;
            int accPos = -1;
            int speedPos = -1;
            int lengthPos = -1;
            int widthPos = -1;
            // Minimums start at the largest float and maximums at the smallest, so the first data
            // row sets all four.
            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;
            // Defaults assume feet and miles per hour; the header lines tested in the first pass
            // switch each unit when their marker is found.
            string accUnit = "m";
            string speedUnit = "mph";
            string lengthUnit = "ft";
            string widthUnit = "ft";
            long count = 0L;
            using (StreamReader streamReader = File.OpenText(recordFZPFile))
            {
                string line = streamReader.ReadLine();
                bool inData = false;
                while (line != null)
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        if (line.Trim().StartsWith("$SPEEDDIST", StringComparison.CurrentCultureIgnoreCase) && line.Trim().EndsWith("KMH", StringComparison.CurrentCultureIgnoreCase))
                        {
                            accUnit = "km";
                        }
                        if (line.Trim().StartsWith("$UNITSPEED", StringComparison.CurrentCultureIgnoreCase) && line.Trim().EndsWith("$1", StringComparison.CurrentCultureIgnoreCase))
                        {
                            speedUnit = "mps";
                        }
                        if (line.Trim().StartsWith("$UNITWIDTH", StringComparison.CurrentCultureIgnoreCase) && line.Trim().EndsWith("$2", StringComparison.CurrentCultureIgnoreCase))
                        {
                            widthUnit = "m";
                        }
                        if (line.Trim().StartsWith("$UNITLENGTH", StringComparison.CurrentCultureIgnoreCase) && line.Trim().EndsWith("$2", StringComparison.CurrentCultureIgnoreCase))
                        {
                            lengthUnit = "m";
                        }
                        if (line.Trim().StartsWith("$VEHICLE", StringComparison.CurrentCultureIgnoreCase))
                        {
                            inData = true;
                            // Drops the first nine characters of the untrimmed line, the tag and
                            // the character after it, then splits the rest on semicolons, skipping
                            // empty names.
                            string[] names = line.Substring(9).Trim().Split(new string[]
                            {
                                ";"
                            }, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < names.Length; i++)
                            {
                                // Names are matched exactly and case-sensitively; "Lane\Link" and
                                // "Link" both set the link column, so whichever comes later in the
                                // header wins.
                                switch (names[i])
                                {
                                    case "SimSec":
                                        simSecPos = i;
                                        break;
                                    case "No":
                                        vehIDPos = i;
                                        break;
                                    case "Lane\\Link":
                                        linkIDPos = i;
                                        break;
                                    case "Link":
                                        linkIDPos = i;
                                        break;
                                    case "Lane\\Index":
                                        laneIDPos = i;
                                        break;
                                    case "Lane":
                                        linkLanePos = i;
                                        break;
                                    case "PointF.X":
                                        xFPos = i;
                                        break;
                                    case "PointF.Y":
                                        yFPos = i;
                                        break;
                                    case "PointF.Z":
                                        zFPos = i;
                                        break;
                                    case "PointR.X":
                                        xRPos = i;
                                        break;
                                    case "PointR.Y":
                                        yRPos = i;
                                        break;
                                    case "PointR.Z":
                                        zRPos = i;
                                        break;
                                    case "Acceleration":
                                        accPos = i;
                                        break;
                                    case "Speed":
                                        speedPos = i;
                                        break;
                                    case "Length":
                                        lengthPos = i;
                                        break;
                                    case "Width":
                                        widthPos = i;
                                        break;
                                }
                            }
                            string missing = SSAMConflict.IsMissingFields_FZP(simSecPos, vehIDPos, linkIDPos, laneIDPos, linkLanePos, xFPos, yFPos, zFPos, xRPos, yRPos, zRPos, accPos, speedPos, lengthPos, widthPos);
                            // A header without a required column stops the conversion before any
                            // output exists, naming the missing columns without the trailing
                            // comma.
                            if (!string.IsNullOrEmpty(missing))
                            {
                                throw new InvalidDataException("No Name Found in FZP Data:\r\n" + missing.Trim().TrimEnd(new char[]
                                {
                                    ','
                                }) + "\r\nPlease Export Net File and Choose FZP File Again.");
                            }
                        }
                        else
                        {
                            // Data rows before the first $VEHICLE line are ignored; after it,
                            // every non-blank line is treated as a data row.
                            if (inData)
                            {
                                string[] fields = line.Trim().Split(new string[]
                                {
                                    ";"
                                }, StringSplitOptions.None);
                                float x = Convert.ToSingle(fields[xFPos]);
                                float y = Convert.ToSingle(fields[yFPos]);
                                Convert.ToSingle(fields[zFPos]);
                                Convert.ToSingle(fields[xRPos]);
                                Convert.ToSingle(fields[yRPos]);
                                Convert.ToSingle(fields[zRPos]);
                                // The bounding box covers only the front point's x and y across
                                // all rows.
                                if (minX > x)
                                {
                                    minX = x;
                                }
                                if (minY > y)
                                {
                                    minY = y;
                                }
                                if (maxX < x)
                                {
                                    maxX = x;
                                }
                                if (maxY < y)
                                {
                                    maxY = y;
                                }
                            }
                        }
                    }
                    // Called for every line, blank or not, so the counter reflects lines read
                    // rather than rows parsed.
                    ReportProgress(streamReader, "Scanning FZP Data Range");
                    line = streamReader.ReadLine();
                }
            }
            string directoryName = Path.GetDirectoryName(recordFZPFile);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(recordFZPFile);
            string trajectoryFile = Path.Combine(directoryName, fileNameWithoutExtension + ".trajectory");
            // Resets the shared counter, so the second pass checks for cancellation and reports on
            // its own 20000-line cycle.
            lineCount = 0L;
            try
            {
                // FileMode.Create truncates any existing trajectory file; FileShare.ReadWrite lets
                // other readers open it while it is being written.
                using (FileStream fileStream = new FileStream(trajectoryFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                {
                    using (BinaryWriter binaryWriter = new BinaryWriter(fileStream, Encoding.Default))
                    {
                        // A fixed header of tag bytes and floats comes first, then the bounding
                        // box truncated to whole numbers, for example 12.9 becomes 12.
                        binaryWriter.Write((byte)0);
                        binaryWriter.Write((byte)76);
                        binaryWriter.Write(3f);
                        binaryWriter.Write((byte)1);
                        binaryWriter.Write((byte)1);
                        binaryWriter.Write((byte)1);
                        binaryWriter.Write(1f);
                        binaryWriter.Write((int)minX);
                        binaryWriter.Write((int)minY);
                        binaryWriter.Write((int)maxX);
                        binaryWriter.Write((int)maxY);
                        // Reopens the input from the beginning; the column positions and units
                        // found in the first pass are reused unchanged.
                        using (StreamReader streamReader2 = File.OpenText(recordFZPFile))
                        {
                            string line2 = streamReader2.ReadLine();
                            bool inData2 = false;
                            float lastTime = 0f;
                            while (line2 != null)
                            {
                                if (!string.IsNullOrEmpty(line2))
                                {
                                    if (line2.Trim().StartsWith("$VEHICLE", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        inData2 = true;
                                    }
                                    else
                                    {
                                        if (inData2)
                                        {
                                            count += 1L;
                                            string[] fields = line2.Trim().Split(new string[]
                                            {
                                                ";"
                                            }, StringSplitOptions.None);
                                            float time = Convert.ToSingle(fields[simSecPos]);
                                            // A time record, tag byte 2 followed by the time as a
                                            // float, is written only when the time rises. Rows at
                                            // 0.1, 0.1 and 0.2 get a marker before the first and
                                            // third rows only. Rows at time 0 get none, because
                                            // lastTime starts at 0.
                                            if (time > lastTime)
                                            {
                                                binaryWriter.Write((byte)2);
                                                binaryWriter.Write(time);
                                            }
                                            int link = 0;
                                            int lane = 0;
                                            // A combined value such as "12-3" gives link 12 and
                                            // lane 3; a value without a dash makes Substring
                                            // throw, which ends the pass. Columns not found stay
                                            // 0.
                                            if (linkLanePos != -1)
                                            {
                                                string linkLane = fields[linkLanePos];
                                                int dash = linkLane.IndexOf('-');
                                                link = Convert.ToInt32(linkLane.Substring(0, dash));
                                                lane = Convert.ToInt32(linkLane.Substring(dash + 1));
                                            }
                                            else
                                            {
                                                if (linkIDPos != -1)
                                                {
                                                    link = Convert.ToInt32(fields[linkIDPos]);
                                                }
                                                if (laneIDPos != -1)
                                                {
                                                    lane = Convert.ToInt32(fields[laneIDPos]);
                                                }
                                            }
                                            float xF = Convert.ToSingle(fields[xFPos]);
                                            float yF = Convert.ToSingle(fields[yFPos]);
                                            float zF = Convert.ToSingle(fields[zFPos]);
                                            float xR = Convert.ToSingle(fields[xRPos]);
                                            float yR = Convert.ToSingle(fields[yRPos]);
                                            float zR = Convert.ToSingle(fields[zRPos]);
                                            float length = Convert.ToSingle(fields[lengthPos]);
                                            float width = Convert.ToSingle(fields[widthPos]);
                                            float speed = Convert.ToSingle(fields[speedPos]);
                                            float acc = Convert.ToSingle(fields[accPos]);
                                            // Length and width become metres only when their unit
                                            // is still feet; once marked as metres they are
                                            // written as read.
                                            if (lengthUnit == "ft")
                                            {
                                                length = (float)UnitConverter.FeetToMeters((double)length);
                                            }
                                            if (widthUnit == "ft")
                                            {
                                                width = (float)UnitConverter.FeetToMeters((double)width);
                                            }
                                            if (speedUnit == "mph")
                                            {
                                                speed = (float)UnitConverter.MphToMetersPerSecond(speed);
                                            }
                                            else
                                            {
                                                if (speedUnit == "mps")
                                                {
                                                    speed = (float)UnitConverter.KmhToMetersPerSecond(speed);
                                                }
                                            }
                                            if (accUnit == "m")
                                            {
                                                acc = (float)UnitConverter.FeetToMeters((double)acc);
                                            }
                                            // Each vehicle record is tag byte 3 followed by the
                                            // id, link, a single lane byte, front and rear x and
                                            // y, then length, width, speed and acceleration, with
                                            // the two z values last.
                                            binaryWriter.Write((byte)3);
                                            binaryWriter.Write(Convert.ToInt32(fields[vehIDPos]));
                                            binaryWriter.Write(link);
                                            binaryWriter.Write((byte)lane);
                                            binaryWriter.Write(xF);
                                            binaryWriter.Write(yF);
                                            binaryWriter.Write(xR);
                                            binaryWriter.Write(yR);
                                            binaryWriter.Write(length);
                                            binaryWriter.Write(width);
                                            binaryWriter.Write(speed);
                                            binaryWriter.Write(acc);
                                            binaryWriter.Write(zF);
                                            binaryWriter.Write(zR);
                                            lastTime = time;
                                        }
                                    }
                                }
                                ReportProgress(streamReader2, "Converting FZP Data");
                                line2 = streamReader2.ReadLine();
                            }
                        }
                    }
                }
            }
            catch
            {
                try
                {
                    File.Delete(trajectoryFile);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                throw;
            }
            return count;

            // Local function sharing lineCount, report and cancellation with the enclosing method.
            // A cancellation raised in the first pass, which happens before the output file is
            // opened, leaves no file behind.
            void ReportProgress(StreamReader reader, string pass)
            {
                lineCount += 1L;
                if (lineCount % 20000L != 0L)
                {
                    return;
                }
                cancellation.ThrowIfCancellationRequested();
                // The percentage uses the underlying stream's position, which runs ahead of the
                // line being parsed by the reader's buffer. For example, position 5,000,000 of
                // 20,000,000 during the second pass reports "Converting FZP Data (25%)"; an empty
                // stream adds no percentage.
                long length = reader.BaseStream.Length;
                if (report == null)
                {
                    return;
                }
                string percent = length <= 0L
                    ? string.Empty
                    : " (" + (100L * reader.BaseStream.Position / length).ToString() + "%)";
                report(pass + percent);
            }
        }
    }
}
