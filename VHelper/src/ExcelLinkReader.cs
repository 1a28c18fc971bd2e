/*
 * Reads a block of a worksheet into per-link maps of vehicle class to count. The block's first row
 * holds class ids and its first column holds link ids. ReadRows checks the arguments and opens the
 * workbook, and ParseRows walks the cells. Bad structure, such as too few rows or columns, no
 * class column, a negative or repeated class id or a negative count, throws. An unreadable cell,
 * or a later row that gives a different count for a link and class already read, is only reported.
 * Reports go to the settings' OnWrite callback and, when a network is set, also become warning
 * issue records.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using ClosedXML.Excel;

public sealed partial class ExcelLinkReader : ReaderBase
{
	/// <summary>
	/// Path, file existence, settings, sheet name and range address are all checked before the
	/// workbook is opened, and the first missing one throws.
	/// </summary>
	public IReadOnlyList<LinkVehicleClassMap> ReadRows(string path, ExcelRange settings)
	{
		bool noPath = string.IsNullOrWhiteSpace(path);
		if (noPath)
		{
			throw new ArgumentException(RuntimeGuard.Lookup(1924642746), RuntimeGuard.Lookup(1924642695));
		}
		bool missingFile = !File.Exists(path);
		if (missingFile)
		{
			throw new FileNotFoundException(RuntimeGuard.Lookup(1924642696), path);
		}
		bool noSettings = settings == null;
		if (noSettings)
		{
			throw new ArgumentNullException(RuntimeGuard.Lookup(1924642772));
		}
		bool noSheet = string.IsNullOrWhiteSpace(settings.WorksheetName);
		if (noSheet)
		{
			throw new ArgumentException(RuntimeGuard.Lookup(1924642777), RuntimeGuard.Lookup(1924642619));
		}
		bool noRange = string.IsNullOrWhiteSpace(settings.RangeAddress);
		if (noRange)
		{
			throw new ArgumentException(RuntimeGuard.Lookup(1924642604), RuntimeGuard.Lookup(1924642573));
		}
		IReadOnlyList<LinkVehicleClassMap> result;
		// Parsing runs inside the using block, so the range is read while the reader is still
		// open.
		using (WorkbookReader reader = WorkbookReader.Open(path))
		{
			result = this.ParseRows(reader.GetRange(settings.WorksheetName, settings.RangeAddress, null), settings);
		}
		return result;
	}

	internal IReadOnlyList<LinkVehicleClassMap> ParseRows(IXLRange range, ExcelRange settings)
	{
		List<LinkVehicleClassMap> list = new List<LinkVehicleClassMap>();
		int rowCount = range.RowCount();
		int columnCount = range.ColumnCount();
		bool tooFewRows = rowCount < 2;
		if (tooFewRows)
		{
			throw new InvalidOperationException(RuntimeGuard.Lookup(1924642678));
		}
		bool tooFewColumns = columnCount < 2;
		if (tooFewColumns)
		{
			throw new InvalidOperationException(RuntimeGuard.Lookup(1924642982));
		}
		Dictionary<int, int> classColumns = new Dictionary<int, int>();
		// Columns whose header is not an int are skipped silently, so label columns can sit
		// between class columns.
		for (int i = 2; i <= columnCount; i++)
		{
			IXLCell headerCell = range.Cell(1, i);
			int classId;
			bool notNumeric = !WorkbookReader.TryGetInt(headerCell, out classId);
			if (!notNumeric)
			{
				bool negative = classId < 0;
				if (negative)
				{
					throw new InvalidOperationException(string.Format(RuntimeGuard.Lookup(1924643013), classId));
				}
				// A repeated class id throws rather than letting two columns write the same key in
				// each row's map.
				bool duplicate = classColumns.ContainsValue(classId);
				if (duplicate)
				{
					throw new InvalidOperationException(string.Format(RuntimeGuard.Lookup(1924642860), classId));
				}
				classColumns[i] = classId;
			}
		}
		bool noClasses = classColumns.Count == 0;
		if (noClasses)
		{
			throw new InvalidOperationException(RuntimeGuard.Lookup(1924642929));
		}
		// Keyed by link and class, and holds the worksheet row and count of the first occurrence,
		// so repeats in later rows can be compared against it.
		Dictionary<Tuple<long, int>, Tuple<int, int>> firstSeen = new Dictionary<Tuple<long, int>, Tuple<int, int>>();
		for (int j = 2; j <= rowCount; j++)
		{
			long linkId;
			// A row whose first cell does not read as a link id is skipped whole; the call
			// receives the callback and network to handle that case.
			bool invalidLink = !WorkbookReader.TryReadLongCell(range.Cell(j, 1), settings.WorksheetName, RuntimeGuard.Lookup(1924643326), settings.GetOnWrite(), settings.GetNetwork(), out linkId);
			if (!invalidLink)
			{
				LinkVehicleClassMap map = new LinkVehicleClassMap
				{
					LinkId = linkId
				};
				foreach (KeyValuePair<int, int> keyValuePair in classColumns)
				{
					int column = keyValuePair.Key;
					int vehicleClass = keyValuePair.Value;
					IXLCell cell = range.Cell(j, column);
					// Empty cells mean no value for that class and are neither stored nor
					// reported.
					bool isEmpty = cell.IsEmpty();
					if (!isEmpty)
					{
						int count;
						// An unreadable cell is reported and skipped, and the rest of the row is
						// still read.
						bool unreadable = !ExcelLinkReader.TryGetInt32(cell, out count);
						if (unreadable)
						{
							ExcelLinkReader.ReportInvalidCell(settings, cell, linkId, vehicleClass);
						}
						else
						{
							bool negativeCount = count < 0;
							if (negativeCount)
							{
								throw new InvalidOperationException(RuntimeGuard.Lookup(1924643308) + string.Format(RuntimeGuard.Lookup(1924643274), linkId, vehicleClass));
							}
							map.GetVehicleClasses()[vehicleClass] = count;
							// The row number comes from the cell address, so messages give the
							// worksheet row rather than the row's position inside the range.
							int rowNumber = cell.Address.RowNumber;
							Tuple<long, int> key = Tuple.Create<long, int>(linkId, vehicleClass);
							Tuple<int, int> previous;
							bool notSeen = !firstSeen.TryGetValue(key, out previous);
							if (notSeen)
							{
								firstSeen[key] = Tuple.Create<int, int>(rowNumber, count);
							}
							else
							{
								// A repeat with the same count is ignored. The later row's own map
								// still keeps its value either way, and only the report depends on
								// this check.
								bool conflict = previous.Item2 != count;
								if (conflict)
								{
									ExcelLinkReader.ReportConflict(settings, linkId, vehicleClass, previous.Item1, previous.Item2, rowNumber, count);
								}
							}
						}
					}
				}
				// Rows where every class cell was empty or unreadable produce no map.
				bool hasValues = map.GetVehicleClasses().Count > 0;
				if (hasValues)
				{
					list.Add(map);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Writes one message to the callback, and when a network is present adds a warning issue that
	/// names the first and later row with both values.
	/// </summary>
	private static void ReportConflict(ExcelRange settings, long linkId, int vehicleClass, int firstRow, int firstValue, int row, int value)
	{
		string text = string.Format(RuntimeGuard.Lookup(1924643114), linkId, vehicleClass) + string.Format(RuntimeGuard.Lookup(1924643166), new object[]
		{
			settings.WorksheetName,
			firstRow,
			firstValue,
			row,
			value
		}) + string.Format(RuntimeGuard.Lookup(1924643490), row, value);
		Action<string> onWrite = settings.GetOnWrite();
		if (onWrite != null)
		{
			onWrite(text);
		}
		bool hasNetwork = settings.GetNetwork() != null;
		if (hasNetwork)
		{
			AppUtilities.AddIssueRecord(settings.GetNetwork(), string.Format(RuntimeGuard.Lookup(1924643456), settings.WorksheetName, firstRow, row), string.Format(RuntimeGuard.Lookup(1924643539), new object[]
			{
				linkId,
				vehicleClass,
				firstValue,
				firstRow
			}) + string.Format(RuntimeGuard.Lookup(1924643445), value, row), string.Format(RuntimeGuard.Lookup(1924643436), row, value), default(Point), null, null, null, null, null, false, null, IssueSeverity.Warning, null);
		}
	}

	/// <summary>
	/// Same two reporting paths as ReportConflict; the issue record also quotes the cell's
	/// displayed text.
	/// </summary>
	private static void ReportInvalidCell(ExcelRange settings, IXLCell cell, long linkId, int vehicleClass)
	{
		string text = RuntimeGuard.Lookup(1924643726) + string.Format(RuntimeGuard.Lookup(1924643822), settings.WorksheetName, cell.Address) + string.Format(RuntimeGuard.Lookup(1924643807), linkId, vehicleClass);
		Action<string> onWrite = settings.GetOnWrite();
		if (onWrite != null)
		{
			onWrite(text);
		}
		bool hasNetwork = settings.GetNetwork() != null;
		if (hasNetwork)
		{
			string formattedString = cell.GetFormattedString(null);
			AppUtilities.AddIssueRecord(settings.GetNetwork(), string.Format(RuntimeGuard.Lookup(1924643641), settings.WorksheetName, cell.Address), string.Format(RuntimeGuard.Lookup(1924643589), formattedString, linkId) + string.Format(RuntimeGuard.Lookup(1924643691), vehicleClass), RuntimeGuard.Lookup(1924643649), default(Point), null, null, null, null, null, false, null, IssueSeverity.Warning, null);
		}
	}

	/// <summary>
	/// Numeric cells convert directly. Otherwise the displayed text is trimmed and parsed with
	/// invariant culture and NumberStyles.Any, so text such as " 1,200 " still reads as 1200.
	/// </summary>
	private static bool TryGetInt32(IXLCell cell, out int value)
	{
		double number;
		bool isNumber = cell.TryGetValue<double>(out number);
		bool result;
		if (isNumber)
		{
			result = ExcelLinkReader.TryToInt32(number, out value);
		}
		else
		{
			value = 0;
			double parsed;
			result = (double.TryParse(cell.GetFormattedString(null)?.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out parsed) && ExcelLinkReader.TryToInt32(parsed, out value));
		}
		return result;
	}

	/// <summary>
	/// NaN and infinity fail. Halves round away from zero, so 2.5 gives 3 and -2.5 gives -3. The
	/// range check comes after rounding, so Convert.ToInt32 can never overflow here.
	/// </summary>
	internal static bool TryToInt32(double number, out int value)
	{
		value = 0;
		bool notFinite = double.IsNaN(number) || double.IsInfinity(number);
		bool result;
		if (notFinite)
		{
			result = false;
		}
		else
		{
			double rounded = Math.Round(number, MidpointRounding.AwayFromZero);
			bool outOfRange = rounded < -2147483648.0 || rounded > 2147483647.0;
			if (outOfRange)
			{
				result = false;
			}
			else
			{
				value = Convert.ToInt32(rounded);
				result = true;
			}
		}
		return result;
	}
}
