/*
 * Moved aside unchanged from TravelTimeImportWindow.cs: the import of travel-time sections from a
 * file. Its record key cleans the to-ID and name fields through TextValidator.ufk and
 * FormatHelper.but, which stand nowhere in the project (no class of either name, and several text
 * helpers could stand for each). Out of the build; TravelTimeImportWindow.StandIns.cs holds its
 * stand-in.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using CsvHelper;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class TravelTimeImportWindow
    {
        private void ImportFromFile(VHelper.VISSIMNetwork network, string linkList, string filePath, long nextID)
        {
            int rowCount = 0;
            int addedCount = 0;
            int duplicateCount = 0;

            int errInvalidID = 0;
            int errParse = 0;
            int errMapping = 0;

            List<string> messages = new List<string>();
            string fileName = Path.GetFileName(filePath);

            mainWindow.ClearErrorMessages();
            try
            {
                int iColID = -1;

                int iColFromID = -1;
                int iColToID = -1;

                int iColDir = -1;
                int iColName = -1;

                int iColFromLat = -1;
                int iColFromLon = -1;
                int iColToLat = -1;
                int iColToLon = -1;
                int iColFeet = -1;

                bool headerFound = false;
                List<RouteSegment2> buildList = new List<RouteSegment2>();

                var config = new CsvHelper.Configuration.CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture)
                {
                    HasHeaderRecord = false,
                    TrimOptions = CsvHelper.Configuration.TrimOptions.Trim
                };

                using (StreamReader sr = File.OpenText(filePath))
                using (CsvReader csv = new CsvReader(sr, config))
                {
                    while (csv.Read())
                    {
                        string[] parts = csv.Parser.Record;
                        if (parts == null || parts.All(string.IsNullOrWhiteSpace))
                        {
                            continue;
                        }

                        if (!headerFound)
                        {
                            headerFound = true;

                            // Map headers by exact canonical names
                            for (int i = 0; i < parts.Length; i++)
                            {
                                string h = parts[i].Trim().ToLowerInvariant();

                                if (h == StringTable.Lookup(114466378) ||
                                    h == StringTable.Lookup(114466384) ||
                                    h == StringTable.Lookup(114466727))
                                {
                                    iColID = i;
                                }
                                else if (h == StringTable.Lookup(114446581) || h == StringTable.Lookup(114466742))
                                {
                                    iColFromID = i;
                                }
                                else if (h == StringTable.Lookup(114466694))
                                {
                                    iColToID = i;
                                }
                                else if (h == StringTable.Lookup(114466710))
                                {
                                    iColDir = i;
                                }
                                else if (h == StringTable.Lookup(114466712))
                                {
                                    iColName = i;
                                }
                                else if (h == StringTable.Lookup(114466805) || h == StringTable.Lookup(114466752))
                                {
                                    iColFromLat = i;
                                }
                                else if (h == StringTable.Lookup(114466779) || h == StringTable.Lookup(114466613))
                                {
                                    iColFromLon = i;
                                }
                                else if (h == StringTable.Lookup(114466575) || h == StringTable.Lookup(114466588))
                                {
                                    iColToLat = i;
                                }
                                else if (h == StringTable.Lookup(114466665) || h == StringTable.Lookup(114466629))
                                {
                                    iColToLon = i;
                                }
                                else if (h == StringTable.Lookup(114466641))
                                {
                                    iColFeet = i;
                                }
                            }

                            List<string> missingHeaders = new List<string>();
                            if (iColID < 0) missingHeaders.Add(StringTable.Lookup(114462885));
                            if (iColFromLat < 0) missingHeaders.Add(StringTable.Lookup(114466805));
                            if (iColFromLon < 0) missingHeaders.Add(StringTable.Lookup(114466779));
                            if (iColToLat < 0) missingHeaders.Add(StringTable.Lookup(114466575));
                            if (iColToLon < 0) missingHeaders.Add(StringTable.Lookup(114466665));

                            if (missingHeaders.Count > 0)
                            {
                                errParse++;
                                string pendingHeaderError = StringTable.Lookup(114462904) + string.Join(StringTable.Lookup(114315561), missingHeaders) + StringTable.Lookup(114315568);
                                messages.Add(StringTable.Lookup(114462953) + pendingHeaderError);
                                DiagnosticReporter.Report(network, StringTable.Lookup(114462925), pendingHeaderError, StringTable.Lookup(114462767));
                                break;
                            }

                            continue;
                        }

                        rowCount++;

                        long rowNumber = csv.Parser.Row;

                        string id = GetField(parts, iColID).Trim();
                        if (string.IsNullOrEmpty(id))
                        {
                            errInvalidID++;
                            messages.Add(string.Format(StringTable.Lookup(114462822), rowNumber));
                            continue;
                        }

                        string key = id;
                        if (iColFromID > -1)
                        {
                            key += StringTable.Lookup(114390148) + GetField(parts, iColFromID).Trim();
                        }

                        if (iColToID > -1)
                        {
                            key += StringTable.Lookup(114390148) + TextValidator.ufk(GetField(parts, iColToID));
                        }

                        if (iColDir > -1 && iColToID == -1)
                        {
                            key += StringTable.Lookup(114390148) + GetField(parts, iColDir).Trim();
                        }

                        if (iColName > -1)
                        {
                            key += StringTable.Lookup(114390148) + FormatHelper.but(GetField(parts, iColName)).Trim();
                        }

                        if (iColFeet > -1)
                        {
                            string feetText = GetField(parts, iColFeet).Trim();
                            if (!double.TryParse(feetText, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out double feet) || double.IsNaN(feet) || double.IsInfinity(feet) || feet < 0)
                            {
                                errInvalidID++;
                                messages.Add(string.Format(StringTable.Lookup(114462792), rowNumber, id, feetText));
                                continue;
                            }

                            key += StringTable.Lookup(114390148) + System.Math.Round(feet * 5280, 0).ToString();
                        }

                        string latFromStr = GetField(parts, iColFromLat).Trim();
                        string lonFromStr = GetField(parts, iColFromLon).Trim();
                        string latToStr = GetField(parts, iColToLat).Trim();
                        string lonToStr = GetField(parts, iColToLon).Trim();

                        if (!TryParseCoordinate(latFromStr, out float fromLat) ||
                            !TryParseCoordinate(lonFromStr, out float fromLon) ||
                            !TryParseCoordinate(latToStr, out float toLat) ||
                            !TryParseCoordinate(lonToStr, out float toLon))
                        {
                            errInvalidID++;
                            messages.Add(string.Format(StringTable.Lookup(114463211), rowNumber, id, latFromStr, lonFromStr, latToStr, lonToStr));
                            continue;
                        }

                        System.Windows.Point startPt = network.LatLongToVHelperXY(fromLat, fromLon);
                        System.Windows.Point endPt = network.LatLongToVHelperXY(toLat, toLon);

                        VISSIMLinkConnector fromLink = network.GetLinkConnectorContainPoint(startPt, linkList);
                        VISSIMLinkConnector toLink = network.GetLinkConnectorContainPoint(endPt, linkList);

                        if (fromLink != null && toLink != null)
                        {
                            nextID = AddMeasurement(network, nextID, key, fromLink, startPt, toLink, endPt, buildList);
                        }
                        else
                        {
                            errMapping++;
                            List<string> mappingErrs = new List<string>();
                            if (fromLink == null) mappingErrs.Add(StringTable.Lookup(114462989));
                            if (toLink == null) mappingErrs.Add(StringTable.Lookup(114463074));
                            messages.Add(string.Format(StringTable.Lookup(114463097), rowNumber, id, string.Join(StringTable.Lookup(114315561), mappingErrs)));
                            System.Windows.Point vStartPt = network.LatLongToVissimXY(fromLat, fromLon);
                            System.Windows.Point vEndPt = network.LatLongToVissimXY(toLat, toLon);
                            messages.Add(DescribePoint(StringTable.Lookup(114463403), fromLat, fromLon, vStartPt, startPt, fromLink));
                            messages.Add(DescribePoint(StringTable.Lookup(114463423), toLat, toLon, vEndPt, endPt, toLink));
                        }
                    }
                }

                if (!headerFound)
                {
                    errParse++;
                    messages.Add(StringTable.Lookup(114463365));
                    DiagnosticReporter.Report(network, StringTable.Lookup(114462925), StringTable.Lookup(114463434), StringTable.Lookup(114463234));
                }

                if (errParse == 0 && buildList.Count > 0)
                {
                    List<RouteSegment2> ordered = OrderByLinks(buildList, linkList);

                    addedCount = AddMeasurementsToNetwork(network, ordered, messages, out duplicateCount);
                    if (addedCount > 0)
                    {
                        mainWindow.nja();
                        mainWindow.VHelperFile.HasUnsavedVISSIMChanges = true;
                        network.TravelTimesChanged = true;
                    }
                }

                ShowResults(StringTable.Lookup(114463357), fileName, rowCount, addedCount, errMapping, duplicateCount, errInvalidID, errParse, messages);
            }
            catch (Exception ex)
            {
                errParse++;
                messages.Add(StringTable.Lookup(114463324) + ex);
                ShowResults(StringTable.Lookup(114463357), fileName, rowCount, addedCount, errMapping, duplicateCount, errInvalidID, errParse, messages);
                MessageBox.Show(StringTable.Lookup(114463673), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                mainWindow.ResetRoutingSelection();
                mainWindow.RefreshErrorMessages();
            }
        }
    }
}
