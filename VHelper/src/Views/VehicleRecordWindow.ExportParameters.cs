/*
 * The import run under the progress dialog: reads the vehicle record file along the project's two
 * vehicle record paths into the parameters' own result set, then, when a signal change file is
 * given, the signal group positions along both paths and the signal changes at them. The network's
 * results stay untouched until RunButton_Click copies the result set in.
 */
using System;
using System.Threading;

namespace Views{
public sealed partial class VehicleRecordWindow
{
	private sealed partial class ExportParameters
	{
		/// <summary>
		/// The project's vehicle record paths (link and connector ids), taken from the helper file.
		/// </summary>
		public string Path1;

		public string Path2;

		public void Import(Action<string> report, CancellationToken cancellation)
		{
			Network.ReadVehicleRecordFile(VehicleRecordPath, Path1, Path2, StartTime, EndTime, report, cancellation, Results);
			if (SignalChangePath != null)
			{
				// ReadSignalChangeRecordFile keeps only the groups already in the weight tables.
				Results.SetFlagTable(Network.GetSignalGroupsLocAlongPath(Path1));
				Results.SetAltFlagTable(Network.GetSignalGroupsLocAlongPath(Path2));
				Network.ReadSignalChangeRecordFile(SignalChangePath, StartTime, EndTime, cancellation, Results);
			}
		}
	}
}
}
