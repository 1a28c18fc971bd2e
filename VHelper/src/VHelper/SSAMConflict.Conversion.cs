/*
 * Holds one SSAM conflict record and converts SSAM output files into other formats.
 * ConvertSSAM2GeoJSON reads a comma-separated conflict table. It converts the third and fourth
 * columns from network coordinates to longitude/latitude through the supplied network and writes
 * one GeoJSON point feature per data row next to the input. Convert2Trajectory reads a
 * tab-separated vehicle record file twice: the first pass learns unit settings, column positions
 * and the extent of front positions, and the second writes a binary .btrj file whose header holds
 * that extent. Both show the outcome, or any exception, in a message box instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;

namespace VHelper
{
    /// <summary>
    /// SSAM Result Conversion
    /// </summary>
    public class SSAMConflict
    {
        public SSAMConflict()
        {

        }

        /// <summary>
        /// Time (seconds) where the TTC was minimum
        /// </summary>
        public float tMinTTC { get; set; }

        /// <summary>
        /// X-coordinate where the PET was minimum
        /// </summary>
        public float xMinPET { get; set; }

        /// <summary>
        /// Y-coordinate where the PET was minimum
        /// </summary>
        public float yMinPET { get; set; }

        /// <summary>
        /// Minimum TTC (seconds)
        /// </summary>
        public float TTC { get; set; }

        /// <summary>
        /// Minimum PET (seconds)
        /// </summary>
        public float PET { get; set; }

        /// <summary>
        /// Maximum speed difference along the closest path (mph)
        /// </summary>
        public float MaxS { get; set; }

        /// <summary>
        /// Maximum speed difference between speed columns (mph)
        /// </summary>
        public float DeltaS { get; set; }

        /// <summary>
        /// Minor departure angle at start of conflict (degrees)
        /// </summary>
        public float ConflictAngle { get; set; }

        /// <summary>
        /// REAR END or CROSSING or LANE CHANGE
        /// </summary>
        public string ConflictType { get; set; }

        /// <summary>
        /// Vehicle ID (lower in conflicts)
        /// </summary>
        public int FirstVID { get; set; }

        /// <summary>
        /// ID of the link or connector that the vehicle is on
        /// </summary>
        public int FirstLink { get; set; }

        /// <summary>
        /// ID of the lane that the vehicle is on
        /// </summary>
        public int FirstLane { get; set; }

        /// <summary>
        /// Length of vehicle (feet)
        /// </summary>
        public float FirstLength { get; set; }

        /// <summary>
        /// Width of vehicle (feet)
        /// </summary>
        public float FirstWidth { get; set; }

        /// <summary>
        /// Heading of vehicle (degrees from North)
        /// </summary>
        public float FirstHeading { get; set; }

        /// <summary>
        /// Vehicle ID (higher in conflicts)
        /// </summary>
        public int SecondVID { get; set; }

        /// <summary>
        /// ID of the link or connector that the vehicle is on
        /// </summary>
        public int SecondLink { get; set; }

        /// <summary>
        /// ID of the lane that the vehicle is on
        /// </summary>
        public int SecondLane { get; set; }

        /// <summary>
        /// Length of vehicle (feet)
        /// </summary>
        public float SecondLength { get; set; }

        /// <summary>
        /// Width of vehicle (feet)
        /// </summary>
        public float SecondWidth { get; set; }

        /// <summary>
        /// Heading of vehicle (degrees from North)
        /// </summary>
        public float SecondHeading { get; set; }

        /// <summary>
        /// Returns a fixed line of twenty-one comma-separated column names; it reads no property.
        /// </summary>
        public String ToTitleString()
        {
            return "TTMin,POIx,POIy,TTC,PET,DeltaV,DeltaS,conflictAngle,conflictType,Veh1ID,link,lane,length,width,angle,Veh2ID,link,lane,length,width,angle";
        }

        /// <summary>
        /// Writes thirteen values in this order: time of minimum TTC, conflict type, TTC, PET and
        /// conflict angle, then vehicle ID, link, lane and length for the first vehicle and then
        /// for the second.
        /// </summary>
        public override String ToString()
        {
            return String.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12}",
                tMinTTC, ConflictType,
                TTC, PET, ConflictAngle,
                FirstVID, FirstLink, FirstLane, FirstLength,
                SecondVID, SecondLink, SecondLane, SecondLength);
        }

        /// <summary>
        /// Writes &lt;name&gt;.geojson in the CSV's folder, replacing any existing file; for
        /// example runs\a.csv gives runs\a.geojson. The header row's fields are paired with each
        /// later row when building that row's properties.
        /// </summary>
        public static void ConvertSSAM2GeoJSON(string ssam_result_csv_file, VISSIMNetwork network)
        {
            try
            {
                string workDir = Path.GetDirectoryName(ssam_result_csv_file);
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(ssam_result_csv_file);
                string geojson_path = Path.Combine(workDir, fileNameWithoutExtension + ".geojson");

                // Column names from the header row, reused for every data row; it stays empty
                // until that row is read.
                string[] lines = new string[0];

                // Counts every line read, blank ones included, so it both picks out the header
                // line and feeds the final count.
                long line_index = 0;
                // Records whether a data feature has been written, which selects the separator
                // before each feature and whether a closing brace is needed after the loop.
                bool hasFeature = false;
                using (TextWriter writer = new StreamWriter(geojson_path, false, Encoding.Default))
                {
                    writer.WriteLine("{\"type\": \"FeatureCollection\", \"name\": \"" + "PointOfInteraction"
                        + "\",\"features\":[");
                    // A first feature with only a fixed property is always written, so every data
                    // feature that follows needs a separator before it.
                    writer.WriteLine("{\"type\":\"Feature\",");
                    writer.WriteLine("\"properties\":{\"GlobId\":\"aaaaaa\"}}");
                    using (TextReader reader = new StreamReader(ssam_result_csv_file))
                    {
                        // Peek returns -1 at end of stream, which ends the loop.
                        while (reader.Peek() >= 0)
                        {
                            string line = reader.ReadLine().Trim();
                            // Blank lines still advance line_index, so if the first physical line
                            // is blank the real header line is handled as data.
                            if (string.IsNullOrEmpty(line))
                            {
                                line_index++;
                                continue;
                            }
                            string[] items = line.Split(new string[] { "," }, StringSplitOptions.None);

                            // Only the line with index 0 is kept as the header; it is not written
                            // to the output.
                            if (line_index == 0)
                            {
                                lines = line.Split(new string[] { "," }, StringSplitOptions.None);
                            }
                            else
                            {

                                // Fields 2 and 3 (zero-based) are read as network x and y; a row
                                // with fewer than four fields or a non-numeric value throws, and
                                // the catch below reports it.
                                Point p = network.VissimXYToLongLat(Convert.ToDouble(items[2].Trim()), Convert.ToDouble(items[3].Trim()));
                                // Before the first data feature only a comma is needed, since the
                                // fixed feature is already closed; before later features the brace
                                // closes the previous feature object first.
                                writer.WriteLine(hasFeature ? "}," : ",");
                                hasFeature = true;
                                writer.WriteLine("{\"type\":\"Feature\",");
                                writer.WriteLine("\"geometry\":{");
                                writer.WriteLine("\"type\":\"Point\",");
                                // Invariant culture with F8 gives a dot separator and eight
                                // decimals, e.g. -84.39 becomes -84.39000000; the doubled brace in
                                // the format string emits one brace, closing the geometry object.
                                writer.WriteLine(String.Format(System.Globalization.CultureInfo.InvariantCulture, "\"coordinates\":[{0:F8},{1:F8}]}},",
                                    p.X, p.Y));           
                                writer.WriteLine("\"properties\":{\"iPOI\":");
                                writer.WriteLine("{\"type\": \"FeatureCollection\", \"name\": \"" + "iPOI" + "\",");
                                // Hands the header names, this row's values and a list of eight
                                // names to DiagnosticLog.FormatJsonItems and places its result
                                // inside a single item object.
                                writer.WriteLine("\"items\":[{" + DiagnosticLog.FormatJsonItems(lines, items,
                                    new List<String>() {
                                    "minTTC", "xMinPET", "yMinPET", "TTC",
                                    "Veh1ID", "link", "lane", "length"}));
                                writer.WriteLine("}]");
                                // Closes the iPOI object and the properties object; the feature
                                // object stays open until the next separator or the brace written
                                // after the loop.
                                writer.WriteLine("}}");
                            }

                            line_index++;
                        }
                    }
                    // Closes the last data feature; without data rows the fixed feature was
                    // already closed, so nothing extra is written.
                    if (hasFeature)
                        writer.WriteLine("}");
                    writer.WriteLine("]}");
                }

                // Reports line_index minus one, that is every line read minus the header, so blank
                // lines are included in the count.
                MessageBox.Show(String.Format("Convert {0} lines from SSAM result to GeoJson format. Please save in a shape format for further analysis.",
                                    line_index - 1), Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file or an unparsable coordinate, is shown with
                // its stack trace instead of being rethrown; the using blocks close both files, so
                // a partly written GeoJSON file can remain.
                MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace,
                                Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds one message per required column whose position is -1, each ending in a semicolon;
        /// an empty string means every column was found. Link and lane count as present when either
        /// the combined LINKLANE column or the separate column exists, so with only LINKLANE found
        /// neither is reported.
        /// </summary>
        private static string IsMissingFields_FZP(int simSecPos, int vehIDPos, int linkIDPos, int laneIDPos, int linkLanePos,
            int xFPos, int yFPos, int zFPos, int xRPos, int yRPos, int zRPos,
            int accPos, int speedPos, int lengthPos, int widthPos)
        {
            string retValue = string.Empty;
            if (simSecPos == -1)
            {
                retValue += "Missing $VEHICLE:ABSOLUTESECONDS;";
            }
            if (vehIDPos == -1)
            {
                retValue += "Missing $VEHICLE:VEH;";
            }
            if (linkLanePos == -1 && linkIDPos == -1)
            {
                retValue += "Missing $VEHICLE:LINK;";
            }
            if (linkLanePos == -1 && laneIDPos == -1)
            {
                retValue += "Missing $VEHICLE:LANE;";
            }
            if (xFPos == -1)
            {
                retValue += "Missing $VEHICLE:POSX;";
            }
            if (yFPos == -1)
            {
                retValue += "Missing $VEHICLE:POSY;";
            }
            if (zFPos == -1)
            {
                retValue += "Missing $VEHICLE:POSZ;";
            }
            if (xRPos == -1)
            {
                retValue += "Missing $VEHICLE:REARPOSX;";
            }
            if (yRPos == -1)
            {
                retValue += "Missing $VEHICLE:REARPOSY;";
            }
            if (zRPos == -1)
            {
                retValue += "Missing $VEHICLE:REARPOSZ;";
            }
            if (lengthPos == -1)
            {
                retValue += "Missing $VEHICLE:LENGTH;";
            }
            if (widthPos == -1)
            {
                retValue += "Missing $VEHICLE:WIDTH;";
            }
            if (speedPos == -1)
            {
                retValue += "Missing $VEHICLE:SPEED;";
            }
            if (accPos == -1)
            {
                retValue += "Missing $VEHICLE:ACCELERATION;";
            }
            return retValue;
        }

        /// <summary>
        /// Makes two passes over the record file: the first reads unit directives, the column
        /// layout and the minimum and maximum front x and y; the second writes &lt;name&gt;.btrj
        /// beside the input. Column positions and unit flags from the first pass are reused in the
        /// second.
        /// </summary>
        public static void Convert2Trajectory(string recordFZPFile)
        {
            try
            {
                // Each position stays -1 until the $VEHICLE header names that column, and -1 is
                // what IsMissingFields_FZP treats as missing.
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
                // Unit flags with their defaults: lxy changes from M only when a #metric line ends
                // with usmiles, and lx and ly become Degree when the $GEO:ILONG and $GEO:ILAT
                // lines end with M/SEC.
                string lxy = "M";
                string lpen = "NorthUp";
                string lx = "M";      
                string ly = "M";
                // Counts vehicle records written in the second pass, shown in the final message.
                long lc = 0;

                bool headerFound = false;
                string[] headerCols = new string[0];
                string[] dataCols = new string[0];
                // The extent starts at opposite extremes so the first data row sets both the
                // minimum and the maximum.
                double x_StartWGS84 = float.MaxValue;
                double y_StartWGS84 = float.MaxValue;
                double x_EndWGS84 = float.MinValue;
                double y_EndWGS84 = float.MinValue;

                using (StreamReader sr = File.OpenText(recordFZPFile))
                {
                    string s = sr.ReadLine();
                    while (s != null)
                    {
                        if (!String.IsNullOrEmpty(s))
                        {
                            // Directive matching ignores case and surrounding spaces, and every
                            // check runs on each non-empty line, data lines included.
                            if (s.Trim().StartsWith("#metric", StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (s.Trim().EndsWith("usmiles", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    lxy = "USMiles";
                                }
                            }

                            if (s.Trim().StartsWith("#northup", StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (s.Trim().EndsWith("false", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    lpen = "EastUp";
                                }
                            }

                            if (s.Trim().StartsWith("$GEO:ILONG", StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (s.Trim().EndsWith("M/SEC", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    lx = "Degree";
                                }
                            }

                            if (s.Trim().StartsWith("$GEO:ILAT", StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (s.Trim().EndsWith("M/SEC", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    ly = "Degree";
                                }
                            }

                            // Substring(9) drops the nine characters of the $VEHICLE: prefix
                            // before splitting on tabs, and empty entries are removed from the
                            // header fields.
                            if (s.Trim().StartsWith("$VEHICLE", StringComparison.CurrentCultureIgnoreCase))
                            {
                                headerFound = true;
                                headerCols = s.Substring(9).Trim().Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);
                                for (int i = 0; i < headerCols.Length; i++)
                                {
                                    // Names must match exactly in upper case; unknown names are
                                    // ignored, a repeated name keeps its last position, and LINK
                                    // and LINKID both set the link column.
                                    switch (headerCols[i])
                                    {
                                        case "ABSOLUTESECONDS":
                                            {
                                                simSecPos = i;
                                                break;
                                            }
                                        case "VEH":
                                            {
                                                vehIDPos = i;
                                                break;
                                            }
                                        case "LINK":
                                        case "LINKID":
                                            {
                                                linkIDPos = i;
                                                break;
                                            }
                                        case "LANE":
                                            {
                                                laneIDPos = i;
                                                break;
                                            }
                                        case "LINKLANE":
                                            {
                                                linkLanePos = i;
                                                break;
                                            }
                                        case "POSX":
                                            {
                                                xFPos = i;
                                                break;
                                            }
                                        case "POSY":
                                            {
                                                yFPos = i;
                                                break;
                                            }
                                        case "POSZ":
                                            {
                                                zFPos = i;
                                                break;
                                            }
                                        case "REARPOSX":
                                            {
                                                xRPos = i;
                                                break;
                                            }
                                        case "REARPOSY":
                                            {
                                                yRPos = i;
                                                break;
                                            }
                                        case "REARPOSZ":
                                            {
                                                zRPos = i;
                                                break;
                                            }
                                        case "SPEED":
                                            {
                                                speedPos = i;
                                                break;
                                            }
                                        case "ACCELERATION":
                                            {
                                                accPos = i;
                                                break;
                                            }
                                        case "LENGTH":
                                            {
                                                lengthPos = i;
                                                break;
                                            }
                                        case "WIDTH":
                                            {
                                                widthPos = i;
                                                break;
                                            }
                                    }
                                }

                                String missing = IsMissingFields_FZP(simSecPos, vehIDPos, linkIDPos, laneIDPos, linkLanePos,
                                             xFPos, yFPos, zFPos, xRPos, yRPos, zRPos, accPos, speedPos, lengthPos, widthPos);
                                // A missing column stops the method before any output file is
                                // created; returning leaves the using block, which closes the
                                // reader.
                                if (!string.IsNullOrEmpty(missing))
                                {
                                    MessageBox.Show("Fail to load SSAM's FZP file: " + Environment.NewLine
                                        + missing, Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                                    return;
                                }
                            }
                            else if (headerFound)
                            {
                                // Data rows are split on tabs with empty fields kept, and the
                                // header positions are used directly as indexes into them.
                                dataCols = s.Trim().Split(new string[] { "\t" }, StringSplitOptions.None);

                                // Only front x and y feed the extent; the other parse calls make a
                                // non-numeric z or rear value throw here, before any output
                                // exists.
                                double x_WGS84 = Convert.ToSingle(dataCols[xFPos]);
                                double y_WGS84 = Convert.ToSingle(dataCols[yFPos]);
                                Convert.ToSingle(dataCols[zFPos]);
                                Convert.ToSingle(dataCols[xRPos]);
                                Convert.ToSingle(dataCols[yRPos]);
                                Convert.ToSingle(dataCols[zRPos]);

                                
                                // Extent example: rows with front x 10.5 and 7.2 leave start 7.2
                                // and end 10.5, and y is handled the same way.
                                if (x_StartWGS84 > x_WGS84)
                                {
                                    x_StartWGS84 = x_WGS84;
                                }
                                if (y_StartWGS84 > y_WGS84)
                                {
                                    y_StartWGS84 = y_WGS84;
                                }
                                if (x_EndWGS84 < x_WGS84)
                                {
                                    x_EndWGS84 = x_WGS84;
                                }
                                if (y_EndWGS84 < y_WGS84)
                                {
                                    y_EndWGS84 = y_WGS84;
                                }                                
                            }
                        }
                        s = sr.ReadLine();
                    }
                }

                string workDir = Path.GetDirectoryName(recordFZPFile);
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(recordFZPFile);
                string trj_path = Path.Combine(workDir, fileNameWithoutExtension + ".btrj");
                // FileMode.Create truncates an existing .btrj file of the same name.
                using (FileStream fs = new FileStream(trj_path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                using (BinaryWriter writer = new BinaryWriter(fs, Encoding.Default))
                {
                    // Fixed file header: two bytes, the float 3.0, three one-byte values and the
                    // float 1.0, then the extent as four ints. The int cast truncates toward zero,
                    // e.g. 7.9 becomes 7 and -3.7 becomes -3.
                    writer.Write((byte)0);
                    writer.Write((byte)0x4C);
                    writer.Write(3.0f);
                    writer.Write(Convert.ToByte(1));
                    writer.Write(Convert.ToByte(1));
                    writer.Write(Convert.ToByte(1));                                                                                          
                    writer.Write(1.0f);
                    writer.Write((int)x_StartWGS84);
                    writer.Write((int)y_StartWGS84);
                    writer.Write((int)x_EndWGS84);
                    writer.Write((int)y_EndWGS84);

                    // Time of the previous data row; because it starts at 0, rows at time 0 or
                    // earlier get no time marker.
                    float lastTime = 0;

                    // The second pass reopens the file and only recomputes headerFound.
                    using (StreamReader sr = File.OpenText(recordFZPFile))
                    {
                        string s = sr.ReadLine();
                        headerFound = false;
                        dataCols = new string[0];
                        float preTime = 0;
                        float sWGSX = 0;
                        float sWGSY = 0;
                        float eWGSX = 0;
                        float eWGSY = 0;
                        float vehSpeed = 0;
                        float vehAccel = 0;
                        while (s != null)
                        {
                            if (!String.IsNullOrEmpty(s))
                            {
                                if (s.Trim().StartsWith("$VEHICLE", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    headerFound = true;
                                }
                                else if (headerFound)
                                {
                                    lc++;

                                    dataCols = s.Trim().Split(new string[] { "\t" }, StringSplitOptions.None);
                                    preTime = Convert.ToSingle(dataCols[simSecPos]);
                                    // A 0x02 marker with the time is written whenever the time
                                    // rises above the previous row's. For example, times 0.1, 0.1,
                                    // 0.2 give a marker, two vehicle records, another marker and
                                    // one record.
                                    if (preTime > lastTime)
                                    {
                                        writer.Write((byte)0x02);
                                        writer.Write(preTime);                                       
                                    }

                                    int lf = 0;
                                    int lt = 0;
                                    // A combined value such as 12-3 splits at the first dash into
                                    // link 12 and lane 3; without LINKLANE the separate columns
                                    // are read, and an absent one leaves 0.
                                    if (linkLanePos != -1)
                                    {
                                        string linkLane = dataCols[linkLanePos];
                                        int dashPos = linkLane.IndexOf('-');
                                        lf = Convert.ToInt32(linkLane.Substring(0, dashPos));
                                        lt = Convert.ToInt32(linkLane.Substring(dashPos + 1));
                                    }
                                    else
                                    {
                                        if (linkIDPos != -1)
                                        {
                                            lf = Convert.ToInt32(dataCols[linkIDPos]);
                                        }
                                        if (laneIDPos != -1)
                                        {
                                            lt = Convert.ToInt32(dataCols[laneIDPos]);
                                        }
                                    }                                    
                                    sWGSX = Convert.ToSingle(dataCols[xFPos]);
                                    sWGSY = Convert.ToSingle(dataCols[yFPos]);
                                    float sWGSZ = Convert.ToSingle(dataCols[zFPos]);
                                    eWGSX = Convert.ToSingle(dataCols[xRPos]);
                                    eWGSY = Convert.ToSingle(dataCols[yRPos]);
                                    float eWGSZ = Convert.ToSingle(dataCols[zRPos]);
                                    float vehLength = Convert.ToSingle(dataCols[lengthPos]);
                                    float vehWidth = Convert.ToSingle(dataCols[widthPos]);
                                    vehSpeed = Convert.ToSingle(dataCols[speedPos]);
                                    vehAccel = Convert.ToSingle(dataCols[accPos]);

                                    // Length, width and acceleration are converted from meters to
                                    // feet only while lxy is M. Speed follows lx instead: km/h to
                                    // mph when M, m/s to mph when Degree.
                                    if (lxy == "M")
                                    {
                                        vehLength = (float)UnitConverter.MetersToFeet(vehLength);
                                    }
                                    if (lxy == "M")
                                    {
                                        vehWidth = (float)UnitConverter.MetersToFeet(vehWidth);
                                    }
                                    if (lx == "M")
                                    {
                                        vehSpeed = (float)UnitConverter.KmhToMph(vehSpeed);
                                    }
                                    else if (lx == "Degree")
                                    {
                                        vehSpeed = (float)UnitConverter.MpsToMph(vehSpeed);
                                    }

                                    if (lxy == "M")
                                    {
                                        vehAccel = (float)UnitConverter.MetersToFeet(vehAccel);
                                    }

                                    // Vehicle record: 0x03 marker, vehicle ID, link as int, lane
                                    // as one byte (so only its low eight bits are kept), front
                                    // then rear x and y, length, width, speed, acceleration, front
                                    // z, rear z; positions are written as parsed, without unit
                                    // conversion.
                                    writer.Write((byte)0x03);
                                    writer.Write(Convert.ToInt32(dataCols[vehIDPos]));
                                    writer.Write(lf);
                                    writer.Write((byte)lt);
                                    writer.Write(sWGSX);
                                    writer.Write(sWGSY);
                                    writer.Write(eWGSX);
                                    writer.Write(eWGSY);
                                    writer.Write(vehLength);
                                    writer.Write(vehWidth);
                                    writer.Write(vehSpeed);
                                    writer.Write(vehAccel);
                                    writer.Write(sWGSZ);
                                    writer.Write(eWGSZ);

                                    // Storing this row's time means a later row with the same time
                                    // adds no new marker.
                                    lastTime = preTime;
                                }
                            }
                            s = sr.ReadLine();
                        }
                    }
                }

                // Reports lc, the number of vehicle records written.
                String info= String.Format("Convert {0} lines from SSAM Record to BTrajecotories format. Please check the file in http://www.trajectory-viewer.example/program, and QGIS (https://plugins.example/qgis_trajectory_extractor).", lc);

                MessageBox.Show(info, Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // As in the GeoJSON conversion, failures are shown rather than rethrown, and a
                // parse error in the second pass leaves a partial .btrj file behind.
                MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace,
                                Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
