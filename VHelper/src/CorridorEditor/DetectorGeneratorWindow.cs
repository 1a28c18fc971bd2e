/*
 * Builds and removes detectors for parking lots in the owner window's current network, and
 * rewrites a chosen column-style text file into a separated copy. The Generate and Remove click
 * handlers first check the owner's busy flag, AppInfo.IsRestricted and that a network is loaded.
 * They then call GenerateDetectors or RemoveDetectors, which read lot IDs from the lot text box,
 * look each lot up in ParkingLots and change the network's Detectors collection. When anything
 * changed, the handlers call MarkDetectorsChanged. The Process path never edits the network and
 * only reads detector names from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using VHelper.Properties;

namespace CorridorEditor
{
	public sealed partial class DetectorGeneratorWindow : Window
	{
		public DetectorGeneratorWindow(MainWindow2 owner)
		{
			this.InitializeComponent();
			// A null owner throws here, so every later use of mainWindow can assume it is set.
			this.mainWindow = ((owner != null) ? owner : throw new ArgumentNullException(StringTable.Lookup(114297257)));
			base.Owner = owner;
		}

		/// <summary>
		/// Creates one detector per parking space of each listed lot and returns whether the port
		/// counter moved past 1. Port numbers keep counting across all lots in one call, and IDs
		/// for unknown lots are skipped silently.
		/// </summary>
		private bool GenerateDetectors()
		{
			int num = 1;
			string text = this.lotIdsTextBox.Text.Trim();
			string text2 = this.startPortTextBox.Text.Trim();
			bool flag = !string.IsNullOrEmpty(text2);
			if (flag)
			{
				// A non-numeric or overflowing entry throws here; GenerateButton_Click catches
				// both exception types and shows the message.
				num = Convert.ToInt32(text2);
			}
			int num2 = 1;
			string text3 = this.scidTextBox.Text.Trim();
			bool flag2 = !string.IsNullOrEmpty(text3);
			if (flag2)
			{
				num2 = Convert.ToInt32(text3);
			}
			bool flag3 = this.mainWindow.networkProvider.CurrentNetwork() != null && !string.IsNullOrEmpty(text);
			if (flag3)
			{
				string[] array = text.Split(new string[]
				{
					StringTable.Lookup(114327192)
				}, StringSplitOptions.RemoveEmptyEntries);
				foreach (string text4 in array)
				{
					long num3 = Convert.ToInt64(text4);
					bool flag4 = this.mainWindow.networkProvider.CurrentNetwork().ParkingLots.ContainsKey(num3);
					if (flag4)
					{
						VHelper.VISSIMParkingLot vissimParkingLot = this.mainWindow.networkProvider.CurrentNetwork().ParkingLots[num3];
						double num4 = 3.048;
						bool flag5 = string.IsNullOrEmpty(this.lengthTextBox.Text.Trim());
						if (flag5)
						{
							// With no length entered, the detector covers half a space. With one
							// entered, it is still clamped to one space by the Math.Min that
							// follows.
							num4 = vissimParkingLot.LengthPerSpace / 2.0;
						}
						else
						{
							num4 = Convert.ToDouble(this.lengthTextBox.Text.Trim());
						}
						num4 = Math.Min(num4, vissimParkingLot.LengthPerSpace);
						// Whole spaces in the lot. A leftover partial space gets a detector only
						// when the remainder is longer than the detector. Example: Length 20,
						// LengthPerSpace 6, detector 3 gives 3 spaces, and the remainder 2 is not
						// greater than 3, so no fourth.
						int num5 = (int)(vissimParkingLot.Length / vissimParkingLot.LengthPerSpace);
						bool flag6 = vissimParkingLot.Length % vissimParkingLot.LengthPerSpace > num4;
						if (flag6)
						{
							num5++;
						}
						// Offset of each detector inside its space: the free room minus a quarter
						// of it. With space 6 and detector 3 this is 3 - 0.75 = 2.25, so detectors
						// sit at Position+2.25, +8.25 and +14.25.
						double num6 = vissimParkingLot.LengthPerSpace - num4 - (vissimParkingLot.LengthPerSpace - num4) / 4.0;
						for (int j = 0; j < num5; j++)
						{
							Detector detector = new Detector();
							detector.Position = vissimParkingLot.Position + vissimParkingLot.LengthPerSpace * j + num6;
							detector.ID = this.mainWindow.networkProvider.CurrentNetwork().GetNextDetectorID();
							detector.SCID = num2;
							detector.Length = num4;
							detector.PortNumber = num++;
							detector.Name = vissimParkingLot.Name + StringTable.Lookup(114327192) + detector.PortNumber.ToString();
							detector.LinkID = vissimParkingLot.LinkID;
							detector.LaneID = vissimParkingLot.LaneID;
							this.mainWindow.networkProvider.CurrentNetwork().Detectors.Add(detector.ID, detector);
						}
					}
				}
			}
			bool result;
			if (num > 1)
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Removes detectors that lie on each listed lot's link and lane, have a positive port
		/// number and sit between the lot's start and end inclusive. It returns true if at least
		/// one was removed.
		/// </summary>
		private bool RemoveDetectors()
		{
			bool flag = false;
			string text = this.lotIdsTextBox.Text.Trim();
			string text2 = this.scidTextBox.Text.Trim();
			bool flag2 = !string.IsNullOrEmpty(text2);
			if (flag2)
			{
				Convert.ToInt32(text2);
			}
			bool flag3 = this.mainWindow.networkProvider.CurrentNetwork() != null && !string.IsNullOrEmpty(text);
			if (flag3)
			{
				string[] array = text.Split(new string[]
				{
					StringTable.Lookup(114327192)
				}, StringSplitOptions.RemoveEmptyEntries);
				foreach (string text3 in array)
				{
					long num = Convert.ToInt64(text3);
					bool flag4 = this.mainWindow.networkProvider.CurrentNetwork().ParkingLots.ContainsKey(num);
					if (flag4)
					{
						VHelper.VISSIMParkingLot parkingLot = this.mainWindow.networkProvider.CurrentNetwork().ParkingLots[num];
						// The matching IDs are gathered with ToList before any removal, so
						// Detectors is no longer being enumerated when Remove runs.
						List<long> list = (from detector in this.mainWindow.networkProvider.CurrentNetwork().Detectors.Values
						where detector.LinkID == parkingLot.LinkID && detector.LaneID == parkingLot.LaneID && detector.PortNumber > 0 && detector.Position >= parkingLot.Position && detector.Position <= parkingLot.Position + parkingLot.Length
						select detector.ID).ToList<long>();
						foreach (long num2 in list)
						{
							bool flag5 = this.mainWindow.networkProvider.CurrentNetwork().Detectors.ContainsKey(num2);
							if (flag5)
							{
								this.mainWindow.networkProvider.CurrentNetwork().Detectors.Remove(num2);
								flag = true;
							}
						}
					}
				}
			}
			return flag;
		}

		private void GenerateButton_Click(object sender, RoutedEventArgs e)
		{
			bool flag = this.mainWindow.IsBusy;
			if (!flag)
			{
				// Both buttons do nothing at all when the owner is busy or IsRestricted returns
				// true; no message is shown.
				bool flag2 = AppInfo.IsRestricted(0.1);
				if (!flag2)
				{
					bool flag3 = this.mainWindow.networkProvider.CurrentNetwork() != null;
					if (flag3)
					{
						try
						{
							int num = 1;
							string text = this.scidTextBox.Text.Trim();
							bool flag4 = !string.IsNullOrEmpty(text);
							if (flag4)
							{
								num = Convert.ToInt32(text);
							}
							// An SCID with no signal controller is allowed only after the user
							// confirms; answering No aborts before anything is generated.
							bool flag5 = !this.mainWindow.networkProvider.CurrentNetwork().SignalControllers.ContainsKey(num);
							if (flag5)
							{
								MessageBoxResult messageBoxResult = MessageBox.Show(string.Format(StringTable.Lookup(114297278), num), Settings.Default.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
								bool flag6 = messageBoxResult == MessageBoxResult.No;
								if (flag6)
								{
									return;
								}
							}
							bool flag7 = this.GenerateDetectors();
							if (flag7)
							{
								this.mainWindow.MarkDetectorsChanged(true);
							}
						}
						catch (Exception ex) when (ex is FormatException || ex is OverflowException)
						{
							MessageBox.Show(ex.Message, Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
						}
					}
				}
			}
		}

		private void RemoveButton_Click(object sender, RoutedEventArgs e)
		{
			bool flag = this.mainWindow.IsBusy;
			if (!flag)
			{
				bool flag2 = AppInfo.IsRestricted(0.1);
				if (!flag2)
				{
					bool flag3 = this.mainWindow.networkProvider.CurrentNetwork() != null;
					if (flag3)
					{
						try
						{
							bool flag4 = this.RemoveDetectors();
							if (flag4)
							{
								this.mainWindow.MarkDetectorsChanged(true);
							}
						}
						catch (Exception ex) when (ex is FormatException || ex is OverflowException)
						{
							MessageBox.Show(ex.Message, Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
						}
					}
				}
			}
		}

		private void BrowseButton_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			bool flag = !string.IsNullOrEmpty(this.filePathTextBox.Text);
			if (flag)
			{
				openFileDialog.InitialDirectory = Path.GetDirectoryName(this.filePathTextBox.Text);
			}
			openFileDialog.Title = StringTable.Lookup(114297287);
			openFileDialog.RestoreDirectory = true;
			openFileDialog.Filter = StringTable.Lookup(114297130);
			openFileDialog.FilterIndex = 0;
			openFileDialog.DefaultExt = StringTable.Lookup(114297106);
			// ShowDialog returns a nullable bool, and a null result is treated as a cancel.
			bool flag2 = openFileDialog.ShowDialog().GetValueOrDefault();
			if (flag2)
			{
				this.filePathTextBox.Text = openFileDialog.FileName;
			}
		}

		/// <summary>
		/// Checks lines start through start+count inclusive. It fails on an empty line or one not
		/// starting with a digit. Running past the end of the array ends the check with true.
		/// </summary>
		private bool AreLinesNumeric(string[] lines, int start, int count)
		{
			for (int i = start; i <= start + count; i++)
			{
				bool flag = i >= lines.Length;
				if (flag)
				{
					break;
				}
				string text = lines[i].Trim();
				bool flag2 = string.IsNullOrEmpty(text);
				if (flag2)
				{
					return false;
				}
				bool flag3 = !char.IsDigit(text, 0);
				if (flag3)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Reads the chosen file and writes a reformatted version into a copy whose path is the
		/// original plus a fixed suffix. The original file is left unchanged. Any exception in the
		/// process is shown in a message box.
		/// </summary>
		private void ProcessFileButton_Click(object sender, RoutedEventArgs e)
		{
			bool flag = this.mainWindow.networkProvider.CurrentNetwork() == null && this.useNetworkNamesCheckBox.IsChecked.Value;
			if (flag)
			{
				MessageBox.Show(StringTable.Lookup(114297191), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			else
			{
				string text = this.filePathTextBox.Text.Trim();
				bool flag2 = !string.IsNullOrEmpty(text) && File.Exists(text);
				if (flag2)
				{
					try
					{
						string text2 = text + StringTable.Lookup(114318617);
						File.Copy(text, text2, true);
						string[] lines = File.ReadAllLines(text);
						int num = 1;
						string[] array = lines[4].Split(new char[]
						{
							';'
						}, StringSplitOptions.RemoveEmptyEntries);
						// The number in the first ';' field of line index 4, minus its first two
						// characters, is passed to GetDetectorName as the first argument.
						num = Convert.ToInt32(array[0].Substring(2).Trim());
						int num2 = 12;
						// The data block starts at the first line, from index 12 on, that begins
						// eleven lines each starting with a digit. If none is found, index 12 is
						// used.
						for (int i = num2; i < lines.Length; i++)
						{
							bool flag3 = this.AreLinesNumeric(lines, i, 10);
							if (flag3)
							{
								num2 = i;
								break;
							}
						}
						int num3 = 7;
						string text3 = lines[num2];
						// The last digit on the first data line marks where the per-character
						// columns begin; every character after it is one column.
						for (int j = text3.Length - 1; j >= 0; j--)
						{
							bool flag4 = char.IsDigit(text3, j);
							if (flag4)
							{
								num3 = j;
								break;
							}
						}
						string text4 = StringTable.Lookup(114321879);
						int num4 = 6;
						bool value = this.useNetworkNamesCheckBox.IsChecked.Value;
						if (value)
						{
							// When network names are used, the label rows start just below the
							// nearest line above the data, from num2-2 upward, that has a digit
							// after the column boundary. Otherwise they start at index 6.
							for (int k = num2 - 2; k >= 0; k--)
							{
								string text5 = lines[k].Substring(num3 + 1).Trim();
								bool flag5 = !string.IsNullOrEmpty(text5);
								if (flag5)
								{
									bool flag6 = text5.Any(new Func<char, bool>(char.IsDigit));
									if (flag6)
									{
										num4 = k + 1;
										break;
									}
								}
							}
						}
						// Each column's label is read vertically: character l from every non-empty
						// label row is joined top to bottom, then trimmed. With network names, it
						// is parsed as an int and mapped through GetDetectorName.
						for (int l = num3 + 1; l < text3.Length; l++)
						{
							string text6 = string.Empty;
							for (int m = num4; m < num2; m++)
							{
								bool flag7 = !string.IsNullOrEmpty(lines[m]);
								if (flag7)
								{
									text6 += lines[m][l].ToString();
								}
							}
							bool value2 = this.useNetworkNamesCheckBox.IsChecked.Value;
							if (value2)
							{
								text4 = text4 + this.mainWindow.networkProvider.CurrentNetwork().GetDetectorName(num, Convert.ToInt32(text6.Trim())) + StringTable.Lookup(114321879);
							}
							else
							{
								text4 = text4 + text6.Trim() + StringTable.Lookup(114321879);
							}
						}
						text4 = text4.Replace(StringTable.Lookup(114297530), string.Empty);
						bool flag8 = text4.EndsWith(StringTable.Lookup(114321879));
						if (flag8)
						{
							// Drops the trailing separator added after the last label.
							text4 = text4.Substring(0, text4.Length - 1);
						}
						text4 = text4.Trim();
						using (StreamWriter streamWriter = new StreamWriter(text2, false, Encoding.Default))
						{
							int num5 = 0;
							foreach (string text7 in lines)
							{
								string value3 = text7;
								// Every non-empty line from index 6 on keeps its prefix up to the
								// boundary, then gets each later character as its own field. For
								// example, "12345678AB" with boundary 7 becomes "12345678" <sep>
								// "A" <sep> "B".
								bool flag9 = !string.IsNullOrEmpty(text7) && num5 >= 6;
								if (flag9)
								{
									int num6 = num3 + 1;
									string value4 = text7.Substring(0, num6);
									string value5 = text7.Substring(num6);
									value3 = value4 + StringTable.Lookup(114321879) + string.Join<char>(StringTable.Lookup(114321879), value5.ToCharArray());
								}
								// The built label row is inserted just before the first data line.
								bool flag10 = num5 == num2;
								if (flag10)
								{
									streamWriter.WriteLine(text4);
								}
								streamWriter.WriteLine(value3);
								num5++;
							}
						}
						MessageBox.Show(StringTable.Lookup(114297482), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message, Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
					}
				}
				else
				{
					MessageBox.Show(StringTable.Lookup(114297500), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			base.Close();
		}

		/// <summary>
		/// Lets a paste into the lot ID box through only when it carries string data that
		/// AppUtilities.IsDigitText accepts.
		/// </summary>
		private void LotIdsTextBox_Pasting(object sender, DataObjectPastingEventArgs e)
		{
			bool flag = e.DataObject.GetDataPresent(typeof(string));
			if (flag)
			{
				string str = (string)e.DataObject.GetData(typeof(string));
				bool flag2 = !AppUtilities.IsDigitText(str);
				if (flag2)
				{
					e.CancelCommand();
				}
			}
			else
			{
				e.CancelCommand();
			}
		}

		/// <summary>
		/// The owner window. Every handler reaches the current network and the busy and changed
		/// state through this reference.
		/// </summary>
		private MainWindow2 mainWindow;
	}
}
