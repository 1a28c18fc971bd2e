/*
 * Fills the program's timing and detector models from a controller database held in memory. Each
 * read method moves the shared stream position to a computed address and then reads one field.
 * Little-endian shorts and ints go through BinaryReader, big-endian 16-bit words through
 * DecodeUInt16, 16-bit flag words become bool arrays, and some tables are packed 7-bit values.
 * Addresses come from GetBlockOffset, which splits the data into 256-byte blocks. Some sections
 * use absolute block offsets and others subtract _blockBase. ReadHeader must run before
 * ReadAtkTable, ReadPatternSet and ReadXiTable, because it parses the version and sets the
 * revision flags those methods branch on.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal sealed class BinaryTableReader : IDisposable
{
	/// <summary>
	/// Every method sets this stream's Position before each read, so no method relies on where the
	/// previous read stopped. ReadBitField reaches the same stream through _reader.BaseStream.
	/// </summary>
	private readonly MemoryStream _stream;

	private readonly BinaryReader _reader;

	/// <summary>
	/// Set by ParseVersion for 1.4.x with patch 2 or lower. It makes ReadAtkTable take the fourth
	/// flag rows from blocks 80/81 instead of blocks 21/22.
	/// </summary>
	private bool _isEarlyRevision;

	/// <summary>
	/// Set by ParseVersion for 1.4.x with patch up to 3 and 1.5.x with patch up to 1.
	/// ReadPatternSet then reads each detector record one slot earlier.
	/// </summary>
	private bool _hasShiftedSlots;

	/// <summary>
	/// Set for any 1.4.x or 1.5.x version. ReadXiTable then reads ring maximums and yellows as
	/// single bytes instead of big-endian 16-bit words.
	/// </summary>
	private bool _isLegacyVersion;

	/// <summary>
	/// Subtracting this from GetBlockOffset(n) gives 257 + 256*n. That is the address form the
	/// header and the lower tables use, for example 257 for block 0 and 769 for block 2.
	/// </summary>
	private readonly int _blockBase = 2048;

	/// <summary>
	/// The stream wraps the caller's array read-only. Every later read is a direct seek into it, so
	/// the array must hold the whole database.
	/// </summary>
	internal BinaryTableReader(byte[] data)
	{
		_stream = new MemoryStream(data, writable: false);
		_reader = new BinaryReader(_stream);
	}

	/// <summary>
	/// Disposing the BinaryReader also closes the MemoryStream it was built on, because the reader
	/// was not created with leaveOpen.
	/// </summary>
	public void Dispose()
	{
		_reader.Dispose();
	}

	/// <summary>
	/// The count is in characters decoded by the reader's encoding, UTF-8 by default, not in bytes.
	/// Non-ASCII text therefore advances the stream further than length bytes. A short read at the
	/// end of the data throws EndOfStreamException.
	/// </summary>
	private string ReadString(int length)
	{
		char[] array = _reader.ReadChars(length);
		if (array.Length != length)
		{
			throw new EndOfStreamException(RuntimeGuard.Lookup(1924493484));
		}
		return new string(array);
	}

	/// <summary>
	/// ReadBytes returns fewer bytes at the end of the stream instead of throwing. The length check
	/// turns that case into EndOfStreamException, which most callers rethrow unwrapped.
	/// </summary>
	private static byte[] ReadExact(int count, BinaryReader reader)
	{
		byte[] array = reader.ReadBytes(count);
		if (array.Length != count)
		{
			throw new EndOfStreamException(RuntimeGuard.Lookup(1924493454));
		}
		return array;
	}

	/// <summary>
	/// Needs at least three '.'-separated parts, otherwise indexing throws. ReadHeader wraps that
	/// as InvalidDataException. The revision flags are only ever set here and never cleared. For
	/// example, "1.4.3" sets legacy and shifted slots but not early revision, "1.5.2" sets only
	/// legacy, and a major above 1 sets nothing.
	/// </summary>
	private void ParseVersion(string version)
	{
		string[] array = version.Split('.');
		int patch = 0;
		// TryParse leaves 0 when a part is not numeric, so a garbled major still counts as 1 or
		// lower.
		int.TryParse(array[0], out var major);
		int.TryParse(array[1], out var minor);
		int.TryParse(array[2], out patch);
		if (major <= 1)
		{
			if (minor == 4)
			{
				_isLegacyVersion = true;
				if (patch <= 2)
				{
					_isEarlyRevision = true;
				}
				if (patch <= 3)
				{
					_hasShiftedSlots = true;
				}
			}
			if (minor == 5)
			{
				_isLegacyVersion = true;
				if (patch <= 1)
				{
					_hasShiftedSlots = true;
				}
			}
		}
	}

	/// <summary>
	/// Reads the block-0 header at absolute position 257. It fills author, version, location,
	/// priority, description and two global settings. Because it sets the revision flags through
	/// ParseVersion, it must run first. Any failure, including end of stream, is wrapped as
	/// InvalidDataException.
	/// </summary>
	public void ReadHeader(GridCellIndex target)
	{
		try
		{
			_stream.Position = GetBlockOffset(0) - _blockBase;
			// The author field is 93 characters. If the next 3 do not match the marker string, the
			// author is extended by those 3 plus 32 more, giving 128 characters.
			string text = ReadString(93);
			string text2 = ReadString(3);
			if (text2.Equals(RuntimeGuard.Lookup(1924493547)))
			{
				target.Author = text;
			}
			else
			{
				target.Author = text + text2 + ReadString(32);
			}
			// The version is six bytes at header offsets 134 to 139, taken in pairs. Each pair's
			// decimal texts are concatenated and a separator is placed between pairs. For example,
			// bytes 0 and 4 give "04", which ParseVersion reads as 4.
			_stream.Position = GetBlockOffset(0) - _blockBase + 134;
			GridCellIndex versionTarget = target;
			string[] array = new string[8]
			{
				_reader.ReadByte().ToString(),
				_reader.ReadByte().ToString(),
				RuntimeGuard.Lookup(1924545334),
				null,
				null,
				null,
				null,
				null
			};
			byte value = _reader.ReadByte();
			array[3] = value.ToString();
			array[4] = _reader.ReadByte().ToString();
			array[5] = RuntimeGuard.Lookup(1924545334);
			value = _reader.ReadByte();
			array[6] = value.ToString();
			array[7] = _reader.ReadByte().ToString();
			versionTarget.Version = string.Concat(array);
			// ParseVersion reads the stored value back through target.Version(), so it sees the
			// string exactly as the model holds it.
			ParseVersion(target.Version);
			// The location uses the same six-byte paired layout at header offsets 128 to 133, just
			// before the version bytes.
			_stream.Position = GetBlockOffset(0) - _blockBase + 128;
			GridCellIndex locationTarget = target;
			string[] array2 = new string[8]
			{
				_reader.ReadByte().ToString(),
				_reader.ReadByte().ToString(),
				RuntimeGuard.Lookup(1924545334),
				null,
				null,
				null,
				null,
				null
			};
			value = _reader.ReadByte();
			array2[3] = value.ToString();
			array2[4] = _reader.ReadByte().ToString();
			array2[5] = RuntimeGuard.Lookup(1924545334);
			value = _reader.ReadByte();
			array2[6] = value.ToString();
			array2[7] = _reader.ReadByte().ToString();
			locationTarget.Location = string.Concat(array2);
			// Starts at 0. Each of bytes 253, 254 and 255 that equals 1 overwrites it, so the last
			// match wins. For example, 1 at 253 and at 255 gives priority 3.
			target.Priority = 0;
			_stream.Position = GetBlockOffset(0) - _blockBase + 253;
			if (_reader.ReadByte() == 1)
			{
				target.Priority = 1;
			}
			_stream.Position = GetBlockOffset(0) - _blockBase + 254;
			if (_reader.ReadByte() == 1)
			{
				target.Priority = 2;
			}
			_stream.Position = GetBlockOffset(0) - _blockBase + 255;
			if (_reader.ReadByte() == 1)
			{
				target.Priority = 3;
			}
			// The description is 77 characters at offset 140, extended with the same marker test
			// to 112 characters when the marker is absent.
			_stream.Position = GetBlockOffset(0) - _blockBase + 140;
			string text3 = ReadString(77);
			string text4 = ReadString(3);
			if (text4.Equals(RuntimeGuard.Lookup(1924493547)))
			{
				target.Description = text3;
			}
			else
			{
				target.Description = text3 + text4 + ReadString(32);
			}
			// These two settings use absolute block-39 addresses (GetBlockOffset(39) = 12289), not
			// the base-relative form used above.
			_stream.Position = GetBlockOffset(39) + 4;
			target.GlobalSettings.TransitionMode = (TransitionKind)_reader.ReadByte();
			_stream.Position = GetBlockOffset(39) + 6;
			target.GlobalSettings.OffsetReference = (LagType)_reader.ReadByte();
			// Order matters here. The description is trimmed before the lock test, but the author
			// is trimmed only afterwards. The author test therefore sees the untrimmed 93- or
			// 128-character length, and only the short author form can pass.
			target.Description = target.Description.Trim('\0');
			target.IsLocked = target.Author.Length < 94 && target.Description.Length < 78;
			target.Author = target.Author.TrimEnd('\0');
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924493533), ex);
		}
	}

	/// <summary>
	/// Fills phase-id slots 32 to 63. Sixteen little-endian shorts come from header offset 96 into
	/// slots 32 to 47, and sixteen from offset 220 into slots 48 to 63. ReadTimingTable fills slots
	/// 0 to 31.
	/// </summary>
	public void ReadWordTable(DetectorBuffers buffers)
	{
		try
		{
			for (int i = 0; i < 16; i++)
			{
				_stream.Position = GetBlockOffset(0) - _blockBase + 96 + 2 * i;
				buffers.GetPhaseIds()[32 + i] = _reader.ReadInt16();
				_stream.Position = GetBlockOffset(0) - _blockBase + 220 + 2 * i;
				buffers.GetPhaseIds()[48 + i] = _reader.ReadInt16();
			}
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924493345), ex);
		}
	}

	/// <summary>
	/// Block 2 (base-relative, starting at 769) holds sixteen counts at +0, sixteen periods at +32
	/// and sixteen 5-character labels at +96. Each per-record byte stored in tenths is divided by
	/// 10, so 25 becomes 2.5.
	/// </summary>
	public void ReadChannelTable(PriceSeries series)
	{
		try
		{
			for (int i = 0; i < 8; i++)
			{
				_stream.Position = GetBlockOffset(2) - _blockBase + 2 * i;
				series.Counts()[i] = _reader.ReadInt16();
				_stream.Position = GetBlockOffset(2) - _blockBase + 32 + 2 * i;
				series.Periods()[i] = _reader.ReadInt16();
				_stream.Position = GetBlockOffset(2) - _blockBase + 96 + 5 * i;
				series.Labels()[i] = ReadString(5).Trim('\0');
				// Absolute block-0 records are 32 bytes each and fill slots 8 to 15. The second
				// loop takes block-1 records into slots 0 to 7, so the two halves are swapped
				// relative to block order.
				int recordOffset = i * 32 + GetBlockOffset(0);
				_stream.Position = recordOffset + 2;
				series.Opens()[i + 8] = _reader.ReadByte();
				_stream.Position = recordOffset + 5;
				series.Highs()[i + 8] = _reader.ReadByte() / 10.0;
				_stream.Position = recordOffset + 13;
				series.Lows()[i + 8] = _reader.ReadByte();
				_stream.Position = recordOffset + 16;
				series.Closes()[i + 8] = _reader.ReadByte() / 10.0;
				_stream.Position = recordOffset + 17;
				series.Volumes()[i + 8] = _reader.ReadByte() / 10.0;
				_stream.Position = recordOffset;
				series.Spreads()[i + 8] = _reader.ReadByte();
				_stream.Position = recordOffset + 1;
				series.Ranges()[i + 8] = _reader.ReadByte();
			}
			for (int i = 0; i < 8; i++)
			{
				_stream.Position = GetBlockOffset(2) - _blockBase + 2 * (i + 8);
				series.Counts()[i + 8] = _reader.ReadInt16();
				_stream.Position = GetBlockOffset(2) - _blockBase + 32 + 2 * (i + 8);
				series.Periods()[i + 8] = _reader.ReadInt16();
				_stream.Position = GetBlockOffset(2) - _blockBase + 96 + 5 * (i + 8);
				series.Labels()[i + 8] = ReadString(5).Trim('\0');
				int recordOffset = i * 32 + GetBlockOffset(1);
				_stream.Position = recordOffset + 2;
				series.Opens()[i] = _reader.ReadByte();
				_stream.Position = recordOffset + 5;
				series.Highs()[i] = _reader.ReadByte() / 10.0;
				_stream.Position = recordOffset + 13;
				series.Lows()[i] = _reader.ReadByte();
				_stream.Position = recordOffset + 16;
				series.Closes()[i] = _reader.ReadByte() / 10.0;
				_stream.Position = recordOffset + 17;
				series.Volumes()[i] = _reader.ReadByte() / 10.0;
				_stream.Position = recordOffset;
				series.Spreads()[i] = _reader.ReadByte();
				_stream.Position = recordOffset + 1;
				series.Ranges()[i] = _reader.ReadByte();
			}
			for (int i = 0; i < 16; i++)
			{
				_stream.Position = GetBlockOffset(3) - _blockBase + 72 + i;
				series.Indices()[i] = _reader.ReadByte();
			}
			// Each flag set is a 16-bit word at an absolute or base-relative address, decoded by
			// ReadFlagsAt into 16 booleans.
			series.SetActive(ReadFlagsAt(GetBlockOffset(19)));
			int blockOffset = GetBlockOffset(2);
			series.SetEnabled(ReadFlagsAt(blockOffset));
			series.SetVisible(ReadFlagsAt(blockOffset + 2));
			series.SetLocked(ReadFlagsAt(blockOffset + 4));
			series.SetHidden(ReadFlagsAt(blockOffset + 10));
			series.SetPinned(ReadFlagsAt(blockOffset + 14));
			series.SetMarked(ReadFlagsAt(GetBlockOffset(5) - _blockBase + 128));
		}
		catch (EndOfStreamException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924493438), ex);
		}
	}

	/// <summary>
	/// Uses the same 32-byte records as ReadChannelTable but different byte offsets. Block-0
	/// records go to slots 8 to 15 and block-1 records to slots 0 to 7. Tenth-scaled bytes are
	/// divided by 10.0.
	/// </summary>
	public void ReadSdTable(SimulationBuffers buffers)
	{
		try
		{
			for (int i = 0; i < 8; i++)
			{
				int recordOffset = i * 32 + GetBlockOffset(0);
				_stream.Position = recordOffset + 19;
				buffers.GetVolumes()[i + 8] = _reader.ReadByte();
				_stream.Position = recordOffset + 14;
				buffers.GetDurations()[i + 8] = _reader.ReadByte();
				_stream.Position = recordOffset + 15;
				buffers.GetSpeeds()[i + 8] = _reader.ReadByte();
				_stream.Position = recordOffset + 23;
				buffers.GetOffsets()[i + 8] = _reader.ReadByte();
				_stream.Position = recordOffset + 18;
				buffers.GetWeights()[i + 8] = _reader.ReadByte() / 10.0;
				_stream.Position = recordOffset + 3;
				buffers.GetDelays()[i + 8] = _reader.ReadByte() / 10.0;
				_stream.Position = recordOffset + 4;
				buffers.GetGaps()[i + 8] = _reader.ReadByte();
				_stream.Position = recordOffset + 7;
				buffers.GetHeadways()[i + 8] = _reader.ReadByte() / 10.0;
				_stream.Position = recordOffset + 9;
				buffers.GetQueues()[i + 8] = _reader.ReadByte();
				_stream.Position = recordOffset + 10;
				buffers.GetOccupancies()[i + 8] = _reader.ReadByte();
				_stream.Position = recordOffset + 21;
				buffers.GetRates()[i + 8] = _reader.ReadByte();
			}
			for (int i = 0; i < 8; i++)
			{
				int recordOffset = i * 32 + GetBlockOffset(1);
				_stream.Position = recordOffset + 19;
				buffers.GetVolumes()[i] = _reader.ReadByte();
				_stream.Position = recordOffset + 14;
				buffers.GetDurations()[i] = _reader.ReadByte();
				_stream.Position = recordOffset + 15;
				buffers.GetSpeeds()[i] = _reader.ReadByte();
				_stream.Position = recordOffset + 23;
				buffers.GetOffsets()[i] = _reader.ReadByte();
				_stream.Position = recordOffset + 18;
				buffers.GetWeights()[i] = _reader.ReadByte() / 10.0;
				_stream.Position = recordOffset + 3;
				buffers.GetDelays()[i] = _reader.ReadByte() / 10.0;
				_stream.Position = recordOffset + 4;
				buffers.GetGaps()[i] = _reader.ReadByte();
				_stream.Position = recordOffset + 7;
				buffers.GetHeadways()[i] = _reader.ReadByte() / 10.0;
				_stream.Position = recordOffset + 9;
				buffers.GetQueues()[i] = _reader.ReadByte();
				_stream.Position = recordOffset + 10;
				buffers.GetOccupancies()[i] = _reader.ReadByte();
				_stream.Position = recordOffset + 21;
				buffers.GetRates()[i] = _reader.ReadByte();
			}
			// Eight flag words come from absolute block 2 at the listed offsets, and the masks
			// come from base-relative block 5 at offset 146.
			int blockOffset = GetBlockOffset(2);
			buffers.SetFlags(ReadFlagsAt(blockOffset + 52));
			buffers.SetGreens(ReadFlagsAt(blockOffset + 12));
			buffers.SetYellows(ReadFlagsAt(blockOffset + 56));
			buffers.SetReds(ReadFlagsAt(blockOffset + 24));
			buffers.SetLocks(ReadFlagsAt(blockOffset + 20));
			buffers.SetHolds(ReadFlagsAt(blockOffset + 22));
			buffers.SetSkips(ReadFlagsAt(blockOffset + 60));
			buffers.SetActive(ReadFlagsAt(blockOffset + 8));
			buffers.SetMasks(ReadFlagsAt(GetBlockOffset(5) - _blockBase + 146));
		}
		catch (EndOfStreamException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924493746), ex);
		}
	}

	/// <summary>
	/// Counts take only the first byte of each 2-byte slot at base-relative block 2, offsets 64 to
	/// 94. The scaled values come from 30-byte records, eight in block 21 for slots 0 to 7 and
	/// eight in block 22 for slots 8 to 15.
	/// </summary>
	public void ReadAtkTable(TimeBucketBuffers buffers)
	{
		try
		{
			for (int i = 0; i < 8; i++)
			{
				_stream.Position = GetBlockOffset(2) - _blockBase + 64 + i * 2;
				buffers.GetCounts()[i] = _reader.ReadByte();
				int recordOffset = GetBlockOffset(21) + i * 30;
				_stream.Position = recordOffset + 23;
				buffers.GetFirstDoubles()[i] = _reader.ReadByte() / 10.0;
				_stream.Position = recordOffset + 24;
				buffers.GetSecondDoubles()[i] = _reader.ReadByte() / 10.0;
				_stream.Position = recordOffset + 25;
				buffers.GetThirdDoubles()[i] = _reader.ReadByte() / 10.0;
				_stream.Position = recordOffset + 26;
				buffers.GetFourthDoubles()[i] = _reader.ReadByte() / 10.0;
			}
			for (int i = 0; i < 8; i++)
			{
				_stream.Position = GetBlockOffset(2) - _blockBase + 64 + 2 * (i + 8);
				buffers.GetCounts()[i + 8] = _reader.ReadByte();
				int recordOffset = GetBlockOffset(22) + i * 30;
				_stream.Position = recordOffset + 23;
				buffers.GetFirstDoubles()[i + 8] = _reader.ReadByte() / 10.0;
				_stream.Position = recordOffset + 24;
				buffers.GetSecondDoubles()[i + 8] = _reader.ReadByte() / 10.0;
				_stream.Position = recordOffset + 25;
				buffers.GetThirdDoubles()[i + 8] = _reader.ReadByte() / 10.0;
				_stream.Position = recordOffset + 26;
				buffers.GetFourthDoubles()[i + 8] = _reader.ReadByte() / 10.0;
			}
			// AddFlagRows appends eight rows per block, so each list gets 16 rows from blocks 21
			// and 22. The lists are appended to, so the caller must pass empty lists to get
			// exactly 16.
			int[] array = new int[2] { 21, 22 };
			foreach (int blockIndex in array)
			{
				int blockOffset = GetBlockOffset(blockIndex);
				AddFlagRows(buffers.GetFifthFlags(), blockOffset + 4);
				AddFlagRows(buffers.GetSecondFlags(), blockOffset + 6);
				AddFlagRows(buffers.GetFirstFlags(), blockOffset);
				AddFlagRows(buffers.GetSixthFlags(), blockOffset + 10);
				// The fourth flag list always ends up with 16 rows. For early revisions they come
				// from blocks 80/81 at +10, otherwise from blocks 21/22 at +8.
				if (!_isEarlyRevision)
				{
					AddFlagRows(buffers.GetFourthFlags(), blockOffset + 8);
				}
			}
			int[] array2 = new int[2] { 80, 81 };
			foreach (int blockIndex in array2)
			{
				int blockOffset = GetBlockOffset(blockIndex);
				AddFlagRows(buffers.GetThirdFlags(), blockOffset + 12);
				if (_isEarlyRevision)
				{
					AddFlagRows(buffers.GetFourthFlags(), blockOffset + 10);
				}
			}
		}
		catch (EndOfStreamException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924493811), ex);
		}
	}

	/// <summary>
	/// Reads one pattern, numbered from 1 by timing.PatternNumber (p = PatternNumber - 1 below).
	/// The per-pattern records are spread over several block families. Pattern records are 108
	/// bytes, two per block from block 3. Ring records are 94 bytes, two per block from block 82.
	/// Split records are 40 bytes, six per block from block 26.
	/// </summary>
	public void ReadPatternSet(SignalTimingCalculator timing)
	{
		try
		{
			_stream.Position = GetBlockOffset(5) - _blockBase + 234 + (timing.PatternNumber - 1);
			timing.ScaleFactor = _reader.ReadByte();
			// Flag words sit two bytes apart. The +2 skips the word at base-relative offset 128,
			// which ReadChannelTable reads as range flags, so pattern 1 uses 130.
			timing.ExtensionFlags = ReadFlagsAt(GetBlockOffset(5) - _blockBase + 128 + (timing.PatternNumber - 1) * 2 + 2);
			timing.YellowFlags = ReadFlagsAt(GetBlockOffset(5) - _blockBase + 146 + (timing.PatternNumber - 1) * 2 + 2);
			timing.ProtectedFlags = ReadFlagsAt(GetBlockOffset(5) - _blockBase + 164 + (timing.PatternNumber - 1) * 2 + 2);
			_stream.Position = GetBlockOffset(5) - _blockBase + 180 + (timing.PatternNumber - 1);
			timing.Pattern.ExplicitForceOffs = (ForceOffKind)_reader.ReadByte();
			_stream.Position = GetBlockOffset(5) - _blockBase + 188 + (timing.PatternNumber - 1);
			timing.Pattern.ExplicitPermissives = (ForceOffKind)_reader.ReadByte();
			// For example, pattern 3 (p = 2) gives block 4 at offset 0, and pattern 4 gives block
			// 4 at offset 108.
			int patternOffset = GetBlockOffset(3 + (timing.PatternNumber - 1) / 2) + (timing.PatternNumber - 1) % 2 * 108;
			_stream.Position = patternOffset;
			timing.Pattern.cyLen = _reader.ReadByte();
			timing.ForceOffFlags = ReadFlagsAt(patternOffset + 100);
			timing.CallFlags = ReadFlagsAt(patternOffset + 98);
			_stream.Position = patternOffset + 1;
			timing.Pattern.OffsetValue = _reader.ReadByte();
			_stream.Position = patternOffset + 89;
			timing.Pattern.PermissiveMode = (PermissiveKind)_reader.ReadByte();
			_stream.Position = patternOffset + 104;
			// These two modes are big-endian 16-bit words. A MaxGreenMode outside 0 to 3 is
			// replaced with Max1, so the model never holds an unknown max-green value.
			timing.Pattern.WalkRestMode = (WalkRestKind)DecodeUInt16(ReadExact(2, _reader));
			_stream.Position = patternOffset + 94;
			timing.Pattern.MaxGreenMode = (MaxGreenKind)DecodeUInt16(ReadExact(2, _reader));
			if ((int)timing.Pattern.MaxGreenMode > 3 || (int)timing.Pattern.MaxGreenMode < 0)
			{
				timing.Pattern.MaxGreenMode = MaxGreenKind.Max1;
			}
			// For example, pattern 3 uses ring block 83 at offset 0. Bytes 16 to 31 of this record
			// become CycleIndices in the loop below.
			int ringOffset = GetBlockOffset(82 + (timing.PatternNumber - 1) / 2) + (timing.PatternNumber - 1) % 2 * 94;
			_stream.Position = ringOffset + 64;
			timing.Pattern.PedPermMode = (PedPermKind)_reader.ReadByte();
			timing.ActiveLanes = ReadFlagsAt(ringOffset + 78);
			timing.ConflictFlags = ReadFlagsAt(ringOffset + 88);
			timing.OverlapFlags = ReadFlagsAt(ringOffset + 84);
			// For example, pattern 3 uses split block 26 at offset 80, and pattern 7 starts block
			// 27 at offset 0.
			int splitOffset = GetBlockOffset(26 + (timing.PatternNumber - 1) / 6) + (timing.PatternNumber - 1) % 6 * 40;
			timing.BlockedLanes = ReadFlagsAt(splitOffset + 14);
			timing.PhaseGreen = ReadFlagsAt(splitOffset + 16);
			timing.TurnAllowed = ReadFlagsAt(splitOffset + 22);
			timing.LeftTurnFlags = ReadFlagsAt(splitOffset + 24);
			timing.RecallFlags = ReadFlagsAt(splitOffset + 12);
			timing.GapOutFlags = ReadFlagsAt(splitOffset + 8);
			timing.MaxOutFlags = ReadFlagsAt(splitOffset + 10);
			for (int i = 0; i < 16; i++)
			{
				int phaseOffset = GetBlockOffset(3 + (timing.PatternNumber - 1) / 2) + (timing.PatternNumber - 1) % 2 * 108;
				_stream.Position = GetBlockOffset(5) - _blockBase + 16 * (timing.PatternNumber - 1) + i;
				timing.StopLineDistances[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(4) - _blockBase + 16 * (timing.PatternNumber - 1) + i;
				timing.ClearanceTimes[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(4) - _blockBase + 128 + 16 * (timing.PatternNumber - 1) + i;
				timing.RedTimes[i] = _reader.ReadByte();
				_stream.Position = phaseOffset + 5 + i;
				// The stream already sits at pattern offset 5 + i. When ExplicitForceOffs is zero,
				// that byte becomes the arrival time and the block-7 byte the departure time.
				// Otherwise the two sources swap.
				if (timing.Pattern.ExplicitForceOffs == default(ForceOffKind))
				{
					timing.ArrivalTimes[i] = _reader.ReadByte();
					_stream.Position = GetBlockOffset(7) - _blockBase + 16 * (timing.PatternNumber - 1) + i;
					timing.DepartureTimes[i] = _reader.ReadByte();
				}
				else
				{
					timing.DepartureTimes[i] = _reader.ReadByte();
					_stream.Position = GetBlockOffset(7) - _blockBase + 16 * (timing.PatternNumber - 1) + i;
					timing.ArrivalTimes[i] = _reader.ReadByte();
				}
				_stream.Position = phaseOffset + 21 + i;
				timing.LaneOffsets[i] = _reader.ReadByte();
				_stream.Position = phaseOffset + 69 + i;
				timing.SpeedLimits[i] = _reader.ReadByte();
				_stream.Position = phaseOffset + 37 + i;
				timing.MinGreens[i] = _reader.ReadByte();
				_stream.Position = phaseOffset + 53 + i;
				timing.MaxGreens[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(82 + (timing.PatternNumber - 1) / 2) + (timing.PatternNumber - 1) % 2 * 94 + 16 + i;
				timing.CycleIndices[i] = _reader.ReadByte();
				// Detector records are 12 bytes, 21 per block from block 54, indexed by p*16 + i.
				// Shifted slots use index - 1. For example, p = 1 and i = 5 gives index 21, so
				// block 55 at offset 0. With shifting it gives index 20, so block 54 at offset
				// 240. Index -1 truncates to block 54 at offset -12.
				int detectorOffset = ((!_hasShiftedSlots) ? (GetBlockOffset(54 + ((timing.PatternNumber - 1) * 16 + i) / 21) + 12 * (((timing.PatternNumber - 1) * 16 + i) % 21)) : (GetBlockOffset(54 + ((timing.PatternNumber - 1) * 16 + (i - 1)) / 21) + 12 * (((timing.PatternNumber - 1) * 16 + (i - 1)) % 21)));
				_stream.Position = detectorOffset + 4;
				timing.GreenTimes[i] = _reader.ReadByte();
				_stream.Position = detectorOffset + 6;
				timing.ExtensionTimes[i] = _reader.ReadByte() / 10.0;
				_stream.Position = detectorOffset + 5;
				timing.QueueLengths[i] = _reader.ReadByte();
			}
			// Three independent bit cursors read 16 seven-bit values each, 14 bytes per pattern.
			// Each cursor keeps its own byte, position and bit state, so interleaving them in one
			// loop is fine.
			byte splitByte = 0;
			byte auxiliaryByte = 0;
			byte cycleByte = 0;
			int splitBit = 0;
			int auxiliaryBit = 0;
			int cycleBit = 0;
			// Patterns 1 to 4 keep split bits at base-relative block 3 offset 88; later patterns
			// continue at block 6 offset 0. For example, pattern 6 starts at block 6 offset 14.
			int splitPosition = ((timing.PatternNumber < 5) ? (GetBlockOffset(3) - _blockBase + 88 + (timing.PatternNumber - 1) * 14) : (GetBlockOffset(6) - _blockBase + (timing.PatternNumber - 5) * 14));
			int auxiliaryPosition = GetBlockOffset(3) - _blockBase + 144 + (timing.PatternNumber - 1) * 14;
			int cyclePosition = GetBlockOffset(7) - _blockBase + 128 + (timing.PatternNumber - 1) * 14;
			for (int i = 0; i < 16; i++)
			{
				timing.SplitTimes[i] = ReadScaledBits(ref splitByte, ref splitPosition, ref splitBit);
				timing.YellowTimes[i] = ReadScaledBits(ref auxiliaryByte, ref auxiliaryPosition, ref auxiliaryBit);
				timing.CycleTimes[i] = ReadScaledBits(ref cycleByte, ref cyclePosition, ref cycleBit);
			}
			// Block 141 holds one byte per pattern for the first alternate and a second table 32
			// bytes later for the second.
			int altPatternOffset = GetBlockOffset(141);
			_stream.Position = altPatternOffset + (timing.PatternNumber - 1);
			timing.Pattern.AltPattern1 = (AltPatternDefinition)_reader.ReadByte();
			_stream.Position = altPatternOffset + (timing.PatternNumber - 1) + 32;
			timing.Pattern.AltPattern2 = (AltPatternDefinition)_reader.ReadByte();
		}
		catch (EndOfStreamException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924493621), ex);
		}
	}

	/// <summary>
	/// Decodes 32 bytes at block 20 offset 100 into a 16-by-16 matrix, two bytes per row, using the
	/// same column order as ToBoolArray.
	/// </summary>
	public void ReadIdentifier(ConflictMatrixHolder holder)
	{
		try
		{
			_stream.Position = GetBlockOffset(20) + 100;
			bool[,] elements = DecodeBitMatrix(ReadExact(32, _reader), 16, 2);
			holder.SetConflictMatrix(elements);
		}
		catch (EndOfStreamException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924493580), ex);
		}
	}

	/// <summary>
	/// Reads four rows of 16 bytes from block 20 offset 4. Only positive bytes are written, so zero
	/// entries keep whatever the matrix already held. Flags (offsets 68 to 83) are read only on the
	/// first row pass and are only ever set to true.
	/// </summary>
	public void ReadMatrix(ConflictMatrix matrix)
	{
		try
		{
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 16; j++)
				{
					_stream.Position = GetBlockOffset(20) + 4 + 16 * i + j;
					int value = _reader.ReadByte();
					if (value > 0)
					{
						matrix.GetCells()[i, j] = value;
					}
					if (i == 0)
					{
						_stream.Position = GetBlockOffset(20) + 68 + j;
						if (_reader.ReadByte() == 1)
						{
							matrix.GetFlags()[j] = true;
						}
					}
				}
			}
		}
		catch (EndOfStreamException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924493641), ex);
		}
	}

	/// <summary>
	/// Eight 9-byte rows at base-relative block 3: one byte, then a little-endian Int32. Bytes 5 to
	/// 8 of each row are the lane indices that ReadTimingTable reads for detectors 0 to 31.
	/// </summary>
	public void ReadKmTable(GridData grid)
	{
		try
		{
			for (int i = 0; i < 8; i++)
			{
				_stream.Position = GetBlockOffset(3) - _blockBase + 9 * i;
				grid.GetGrid()[0, i] = _reader.ReadByte();
				grid.GetGrid()[1, i] = _reader.ReadInt32();
			}
		}
		catch (EndOfStreamException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924493952), ex);
		}
	}

	/// <summary>
	/// Fills detector data for 64 entries. Phase ids 0 to 31 are shorts at base-relative block 1.
	/// Records are 22 bytes, ten per block starting at block 45, so i = 23 is block 47 at offset
	/// 66. Every nonzero field calls UpdateHighWaterMark(i), so one entry can trigger several
	/// calls.
	/// </summary>
	public void ReadTimingTable(DetectorBuffers buffers)
	{
		try
		{
			for (int i = 0; i < 64; i++)
			{
				if (i < 32)
				{
					_stream.Position = GetBlockOffset(1) - _blockBase + 2 * i;
					buffers.GetPhaseIds()[i] = _reader.ReadInt16();
				}
				int recordOffset = GetBlockOffset(45 + i / 10) + i % 10 * 22;
				_stream.Position = recordOffset + 14;
				buffers.Delay[i] = _reader.ReadByte() / 10.0;
				if (buffers.Delay[i] > 0.0)
				{
					buffers.UpdateHighWaterMark(i);
				}
				_stream.Position = recordOffset + 15;
				buffers.GetGreenTimes()[i] = _reader.ReadByte() / 10.0;
				if (buffers.GetGreenTimes()[i] > 0.0)
				{
					buffers.UpdateHighWaterMark(i);
				}
				_stream.Position = recordOffset + 16;
				buffers.GetTrailTimes()[i] = _reader.ReadByte() / 10.0;
				if (buffers.GetTrailTimes()[i] > 0.0)
				{
					buffers.UpdateHighWaterMark(i);
				}
				_stream.Position = recordOffset + 21;
				buffers.GetVehicleCounts()[i] = _reader.ReadByte();
				if (buffers.GetVehicleCounts()[i] > 0)
				{
					buffers.UpdateHighWaterMark(i);
				}
				_stream.Position = recordOffset + 18;
				buffers.GetPedCounts()[i] = _reader.ReadByte();
				if (buffers.GetPedCounts()[i] > 0)
				{
					buffers.UpdateHighWaterMark(i);
				}
				_stream.Position = recordOffset + 19;
				buffers.GetRingIndices()[i] = _reader.ReadByte();
				if (buffers.GetRingIndices()[i] > 0)
				{
					buffers.UpdateHighWaterMark(i);
				}
				// Each of these five 2-byte flag words is appended as a 16-element bool array. The
				// five history lists grow by one row per entry, 64 rows for an empty start.
				_stream.Position = recordOffset;
				byte[] data = ReadExact(2, _reader);
				buffers.GetDetectorHistory().Add(ToBoolArray(data));
				if (data[0] > 0 || data[1] > 0)
				{
					buffers.UpdateHighWaterMark(i);
				}
				_stream.Position = recordOffset + 10;
				byte[] data2 = ReadExact(2, _reader);
				buffers.GetOccupancyHistory().Add(ToBoolArray(data2));
				if (data2[0] > 0 || data2[1] > 0)
				{
					buffers.UpdateHighWaterMark(i);
				}
				_stream.Position = recordOffset + 12;
				byte[] data3 = ReadExact(2, _reader);
				buffers.GetPresenceHistory().Add(ToBoolArray(data3));
				if (data3[0] > 0 || data3[1] > 0)
				{
					buffers.UpdateHighWaterMark(i);
				}
				_stream.Position = recordOffset + 2;
				byte[] data4 = ReadExact(2, _reader);
				buffers.GetCallHistory().Add(ToBoolArray(data4));
				if (data4[0] > 0 || data4[1] > 0)
				{
					buffers.UpdateHighWaterMark(i);
				}
				_stream.Position = recordOffset + 4;
				byte[] data5 = ReadExact(2, _reader);
				buffers.GetRecentFlags().Add(ToBoolArray(data5));
				if (data5[0] > 0 || data5[1] > 0)
				{
					buffers.UpdateHighWaterMark(i);
				}
				// Lane indices come from four places. Entries 0 to 31 come from the 9-byte rows
				// also read by ReadKmTable (for i = 13, row 3 byte 6, offset 33). Entries 32 to 39
				// and 40 to 47 come from block 6, and 48 to 63 from block 7.
				if (i < 32)
				{
					_stream.Position = GetBlockOffset(3) - _blockBase + i / 4 * 9 + 5 + i % 4;
				}
				else if (i < 40)
				{
					_stream.Position = GetBlockOffset(6) - _blockBase + 56 + (i - 32);
				}
				else if (i < 48)
				{
					_stream.Position = GetBlockOffset(6) - _blockBase + 248 + (i - 40);
				}
				else
				{
					_stream.Position = GetBlockOffset(7) - _blockBase + 240 + (i - 48);
				}
				buffers.GetLaneIndices()[i] = _reader.ReadByte();
			}
			// Sixty-four 7-bit slot indices are packed into 56 bytes at base-relative block 6
			// offsets 192 to 247.
			byte current = 0;
			int bitOffset = 0;
			int position = GetBlockOffset(6) - _blockBase + 192;
			for (int k = 0; k < 64; k++)
			{
				buffers.GetSlotIndices()[k] = ReadBitField(ref current, ref position, ref bitOffset);
			}
		}
		catch (EndOfStreamException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924494019), ex);
		}
	}

	/// <summary>
	/// Counts are sixteen shorts at base-relative block 1 offset 64. Flag words come from 16-byte
	/// records in absolute block 103. A nonzero word calls RaiseHighest with its index.
	/// </summary>
	public void ReadNvhTable(SlotTable table)
	{
		try
		{
			int blockOffset = GetBlockOffset(103);
			for (int i = 0; i < 16; i++)
			{
				_stream.Position = GetBlockOffset(1) - _blockBase + 64 + 2 * i;
				table.GetCounts()[i] = _reader.ReadInt16();
				_stream.Position = blockOffset + i * 16;
				byte[] data = ReadExact(2, _reader);
				table.GetFlagRows().Add(ToBoolArray(data));
				if (data[0] > 0 || data[1] > 0)
				{
					table.RaiseHighest(i);
				}
			}
		}
		catch (EndOfStreamException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924493839), ex);
		}
	}

	/// <summary>
	/// Sixteen 16-byte records in block 140. Offsets 0 and 2 hold big-endian 16-bit words, and the
	/// rest are single bytes.
	/// </summary>
	public void ReadAdfTable(BinCountSet counts)
	{
		try
		{
			for (int i = 0; i < 16; i++)
			{
				_stream.Position = GetBlockOffset(140) + i * 16;
				counts.SecondBinCounts()[i] = DecodeUInt16(ReadExact(2, _reader));
				_stream.Position = GetBlockOffset(140) + i * 16 + 2;
				counts.ThirdBinCounts()[i] = DecodeUInt16(ReadExact(2, _reader));
				_stream.Position = GetBlockOffset(140) + i * 16 + 8;
				counts.FirstBinCounts()[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(140) + i * 16 + 10;
				counts.FifthBinCounts()[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(140) + i * 16 + 11;
				counts.SixthBinCounts()[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(140) + i * 16 + 12;
				counts.FourthBinCounts()[i] = _reader.ReadByte();
			}
		}
		catch (EndOfStreamException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924493899), ex);
		}
	}

	/// <summary>
	/// The loop length comes from the model's capacity. Stage records are 52 bytes from block 40
	/// and ring records 38 bytes from block 43. Records simply continue past the 256-byte block
	/// end, since blocks are contiguous.
	/// </summary>
	public void ReadXiTable(PhaseState state)
	{
		try
		{
			for (int i = 0; i < state.GetCapacity(); i++)
			{
				_stream.Position = GetBlockOffset(40) + 52 * i + 33;
				state.GetStageGreens()[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(40) + 52 * i + 50;
				state.GetStageLengths()[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(43) + 38 * i + 1;
				state.GetStageOffsets()[i] = _reader.ReadByte();
				state.GetStageConflicts().Add(ReadFlagsAt(GetBlockOffset(40) + 52 * i + 24));
				state.GetStageBlocks().Add(ReadFlagsAt(GetBlockOffset(40) + 52 * i + 28));
				_stream.Position = GetBlockOffset(40) + 52 * i + 42;
				state.GetRingOffsets()[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(40) + 52 * i + 45;
				state.GetRingGreens()[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(40) + 52 * i + 46;
				state.GetRingMinimums()[i] = _reader.ReadByte();
				state.GetRingConflicts().Add(ReadFlagsAt(GetBlockOffset(43) + 38 * i + 26));
				state.GetRingBlocks().Add(ReadFlagsAt(GetBlockOffset(43) + 38 * i + 28));
				state.GetRingCrossings().Add(ReadFlagsAt(GetBlockOffset(43) + 38 * i + 30));
				state.GetRingPhases().Add(ReadFlagsAt(GetBlockOffset(43) + 38 * i + 36));
				// Legacy versions store ring maximum and yellow as one byte each. Later versions
				// store a big-endian word at the same offsets 6 and 8 of the 24-byte block-133
				// records.
				if (_isLegacyVersion)
				{
					_stream.Position = GetBlockOffset(133) + 24 * i + 6;
					state.GetRingMaximums()[i] = _reader.ReadByte();
					_stream.Position = GetBlockOffset(133) + 24 * i + 8;
					state.GetRingYellows()[i] = _reader.ReadByte();
				}
				else
				{
					_stream.Position = GetBlockOffset(133) + 24 * i + 6;
					byte[] value = ReadExact(2, _reader);
					state.GetRingMaximums()[i] = DecodeUInt16(value);
					_stream.Position = GetBlockOffset(133) + 24 * i + 8;
					byte[] value2 = ReadExact(2, _reader);
					state.GetRingYellows()[i] = DecodeUInt16(value2);
				}
				_stream.Position = GetBlockOffset(109) + i;
				state.GetRingLengths()[i] = _reader.ReadByte();
			}
		}
		catch (EndOfStreamException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924494321), ex);
		}
	}

	/// <summary>
	/// Appends five flag words per entry from the 52-byte block-40 records, at offsets 16, 18, 20,
	/// 34 and 36. These fields do not overlap the ones read by ReadXiTable and ReadQeTable.
	/// </summary>
	public void ReadQlTable(FlagCollection flags)
	{
		try
		{
			for (int i = 0; i < flags.GetInitialCount(); i++)
			{
				flags.GetLaneFlags().Add(ReadFlagsAt(GetBlockOffset(40) + 52 * i + 16));
				flags.GetTurnFlags().Add(ReadFlagsAt(GetBlockOffset(40) + 52 * i + 18));
				flags.GetLinkFlags().Add(ReadFlagsAt(GetBlockOffset(40) + 52 * i + 20));
				flags.GetSignalFlags().Add(ReadFlagsAt(GetBlockOffset(40) + 52 * i + 34));
				flags.GetDetectorFlags().Add(ReadFlagsAt(GetBlockOffset(40) + 52 * i + 36));
			}
		}
		catch (EndOfStreamException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924494135), ex);
		}
	}

	/// <summary>
	/// Unlike most readers this method has no catch, so read errors reach the caller as thrown.
	/// Base-relative block 0 offset 352 is the same address as block 1 offset 96. Only bits 0 to 9
	/// of each 16-bit word are used.
	/// </summary>
	public void ReadWdTable(VehicleCodeTable table)
	{
		_stream.Position = GetBlockOffset(0) - _blockBase + 256 + 96;
		bool[] bits = ToBoolArray(ReadExact(2, _reader));
		_stream.Position = GetBlockOffset(5) - _blockBase + 196;
		bool[] bits2 = ToBoolArray(ReadExact(2, _reader));
		for (int i = 0; i < 10; i++)
		{
			// Records 0 to 6 are 38-byte records in block 43. Records 7 to 9 restart at offset 0
			// of block 44.
			int blockIndex = ((i < 7) ? 43 : 44);
			int firstIndex = ((i < 7) ? 0 : 7);
			table.GetReservedGroup1()[i] = (bits[i] ? 1 : 0);
			_stream.Position = GetBlockOffset(1) - _blockBase + 182 + 2 * i;
			table.GetFirstGroup()[i] = _reader.ReadInt16();
			_stream.Position = GetBlockOffset(1) - _blockBase + 202 + 2 * i;
			table.GetSecondGroup()[i] = _reader.ReadInt16();
			_stream.Position = GetBlockOffset(1) - _blockBase + 222 + 2 * i;
			table.GetThirdGroup()[i] = _reader.ReadInt16();
			_stream.Position = GetBlockOffset(blockIndex) + 38 * (i - firstIndex) + 20;
			table.GetReservedGroup2()[i] = _reader.ReadByte();
			_stream.Position = GetBlockOffset(blockIndex) + 38 * (i - firstIndex) + 21;
			table.GetReservedGroup3()[i] = _reader.ReadByte();
			_stream.Position = GetBlockOffset(blockIndex) + 38 * (i - firstIndex) + 24;
			table.GetReservedGroup4()[i] = _reader.ReadByte();
			_stream.Position = GetBlockOffset(5) - _blockBase + 198 + 2 * i;
			table.GetReservedGroup5()[i] = _reader.ReadInt16();
			table.GetSelectionFlags()[i] = bits2[i];
		}
	}

	/// <summary>
	/// Reads the 52-byte block-40 records: two bytes at offsets 47 and 48, and six flag words at
	/// offsets 0, 2, 4, 8, 10 and 12.
	/// </summary>
	public void ReadQeTable(PhaseBuffers buffers)
	{
		try
		{
			for (int i = 0; i < buffers.GetBufferCount(); i++)
			{
				_stream.Position = GetBlockOffset(40) + 52 * i + 47;
				buffers.GetCycleCounts()[i] = _reader.ReadByte();
				buffers.GetArrivalFlags().Add(ReadFlagsAt(GetBlockOffset(40) + 52 * i));
				buffers.GetDepartureFlags().Add(ReadFlagsAt(GetBlockOffset(40) + 52 * i + 2));
				buffers.GetStopFlags().Add(ReadFlagsAt(GetBlockOffset(40) + 52 * i + 4));
				_stream.Position = GetBlockOffset(40) + 52 * i + 48;
				buffers.GetStageCounts()[i] = _reader.ReadByte();
				buffers.GetDetectorFlags().Add(ReadFlagsAt(GetBlockOffset(40) + 52 * i + 8));
				buffers.GetQueueFlags().Add(ReadFlagsAt(GetBlockOffset(40) + 52 * i + 10));
				buffers.GetHoldFlags().Add(ReadFlagsAt(GetBlockOffset(40) + 52 * i + 12));
			}
		}
		catch (EndOfStreamException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924494195), ex);
		}
	}

	/// <summary>
	/// Lane indices are shorts at base-relative block 1 offsets 101 to 116. The rest comes from
	/// 52-byte records, four per block from block 52, and 36-byte records from block 121.
	/// Tenth-scaled bytes are divided by 10.0, and group and controller ids are big-endian words.
	/// </summary>
	public void ReadAbnTable(SignalPlanData plan)
	{
		try
		{
			for (int i = 0; i < 8; i++)
			{
				_stream.Position = GetBlockOffset(1) - _blockBase + 101 + 2 * i;
				plan.SignalIndices()[i] = _reader.ReadInt16();
				_stream.Position = GetBlockOffset(52 + i / 4) + 52 * (i % 4) + 22;
				plan.StartTimes()[i] = _reader.ReadByte() / 10.0;
				_stream.Position = GetBlockOffset(52 + i / 4) + 52 * (i % 4) + 23;
				plan.EndTimes()[i] = _reader.ReadByte() / 10.0;
				_stream.Position = GetBlockOffset(52 + i / 4) + 52 * (i % 4) + 24;
				plan.Durations()[i] = _reader.ReadByte() / 10.0;
				_stream.Position = GetBlockOffset(52 + i / 4) + 52 * (i % 4) + 38;
				plan.MinGreens()[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(52 + i / 4) + 52 * (i % 4) + 27;
				plan.MaxGreens()[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(52 + i / 4) + 52 * (i % 4) + 25;
				plan.PhaseCounts()[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(121) + 36 * i + 19;
				plan.QueueLimits()[i] = _reader.ReadByte();
				plan.ConflictMasks().Add(ReadFlagsAt(GetBlockOffset(52 + i / 4) + 52 * (i % 4) + 14));
				plan.BlockedMasks().Add(ReadFlagsAt(GetBlockOffset(52 + i / 4) + 52 * (i % 4)));
				plan.PermittedMasks().Add(ReadFlagsAt(GetBlockOffset(52 + i / 4) + 52 * (i % 4) + 6));
				_stream.Position = GetBlockOffset(52 + i / 4) + 52 * (i % 4) + 18;
				plan.DetectorIds()[i] = DecodeUInt16(ReadExact(2, _reader));
				_stream.Position = GetBlockOffset(121) + 36 * i + 26;
				plan.Extensions()[i] = DecodeUInt16(ReadExact(2, _reader));
			}
		}
		catch (EndOfStreamException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924494520), ex);
		}
	}

	/// <summary>
	/// Uses the same block-52 records as ReadAbnTable, adding the flag words at offsets 2 and 4 and
	/// the bytes at 36 and 39.
	/// </summary>
	public void ReadKzTable(SignalTimingState state)
	{
		try
		{
			for (int i = 0; i < 8; i++)
			{
				state.GetGroupStates().Add(ReadFlagsAt(GetBlockOffset(52 + i / 4) + 52 * (i % 4) + 2));
				state.GetConflictStates().Add(ReadFlagsAt(GetBlockOffset(52 + i / 4) + 52 * (i % 4) + 4));
				_stream.Position = GetBlockOffset(52 + i / 4) + 52 * (i % 4) + 36;
				state.GetGreenTimes()[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(52 + i / 4) + 52 * (i % 4) + 39;
				state.GetPhaseCounts()[i] = _reader.ReadByte();
			}
		}
		catch (EndOfStreamException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924494560), ex);
		}
	}

	/// <summary>
	/// Flag words at offsets 10 and 12 of the block-52 records, plus three bytes at offsets 12 to
	/// 14 of the block-121 records.
	/// </summary>
	public void ReadYegTable(PhaseStateBuffers buffers)
	{
		try
		{
			for (int i = 0; i < 8; i++)
			{
				buffers.GetFlagRowsA().Add(ReadFlagsAt(GetBlockOffset(52 + i / 4) + 52 * (i % 4) + 10));
				buffers.GetFlagRowsB().Add(ReadFlagsAt(GetBlockOffset(52 + i / 4) + 52 * (i % 4) + 12));
				_stream.Position = GetBlockOffset(121) + 36 * i + 13;
				buffers.GetIndexesA()[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(121) + 36 * i + 14;
				buffers.GetIndexesC()[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(121) + 36 * i + 12;
				buffers.GetIndexesB()[i] = _reader.ReadByte();
			}
		}
		catch (EndOfStreamException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924494359), ex);
		}
	}

	public void ReadZwTable(PhaseTimingData timing)
	{
		try
		{
			// A single byte gives eight priority bits. DecodeBitArray with one byte maps bit k to
			// index k.
			_stream.Position = GetBlockOffset(1) - _blockBase + 100;
			bool[] bits = DecodeBitArray(ReadExact(1, _reader), 1);
			for (int i = 0; i < 8; i++)
			{
				timing.GetPriorities()[i] = (bits[i] ? 1 : 0);
				// Eight 16-byte records in block 110. Yellow and red states are one-byte,
				// eight-element arrays, and detectors are big-endian words.
				timing.GetGreenStates().Add(ReadFlagsAt(GetBlockOffset(110) + 16 * i + 2));
				_stream.Position = GetBlockOffset(110) + 16 * i + 1;
				byte[] data = ReadExact(1, _reader);
				timing.GetYellowStates().Add(DecodeBitArray(data, 1));
				_stream.Position = GetBlockOffset(110) + 16 * i + 14;
				byte[] data2 = ReadExact(1, _reader);
				timing.GetRedStates().Add(DecodeBitArray(data2, 1));
				_stream.Position = GetBlockOffset(110) + 16 * i + 8;
				timing.GetStartTimes()[i] = _reader.ReadByte() / 10.0;
				_stream.Position = GetBlockOffset(110) + 16 * i + 9;
				timing.GetEndTimes()[i] = _reader.ReadByte() / 10.0;
				_stream.Position = GetBlockOffset(110) + 16 * i + 11;
				timing.TravelTime[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(110) + 16 * i + 13;
				timing.GetLanes()[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(110) + 16 * i + 4;
				byte[] value = ReadExact(2, _reader);
				timing.GetDetectors()[i] = DecodeUInt16(value);
				_stream.Position = GetBlockOffset(110) + 16 * i + 15;
				timing.GetMovements()[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(154) + 8 + 4 * i;
				timing.GetDelays()[i] = _reader.ReadByte();
				_stream.Position = GetBlockOffset(154) + 40 + 4 * i;
				timing.GetCycles()[i] = _reader.ReadByte();
				// Four runs of eight shorts lie at base-relative block 1 offsets 117, 133, 149 and
				// 165, ending at 180. The enabled byte follows at 181.
				_stream.Position = GetBlockOffset(1) - _blockBase + 117 + 2 * i;
				timing.GetOffsets()[i] = _reader.ReadInt16();
				_stream.Position = GetBlockOffset(1) - _blockBase + 133 + 2 * i;
				timing.GetStartIds()[i] = _reader.ReadInt16();
				_stream.Position = GetBlockOffset(1) - _blockBase + 149 + 2 * i;
				timing.GetMidIds()[i] = _reader.ReadInt16();
				_stream.Position = GetBlockOffset(1) - _blockBase + 165 + 2 * i;
				timing.GetEndIds()[i] = _reader.ReadInt16();
			}
			_stream.Position = GetBlockOffset(1) - _blockBase + 181;
			byte[] data3 = ReadExact(1, _reader);
			timing.SetEnabled(DecodeBitArray(data3, 1));
		}
		catch (EndOfStreamException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924494430), ex);
		}
	}

	/// <summary>
	/// Copies 16 raw bytes from block 135. The byte after them is read by ReadSwTable.
	/// </summary>
	public void ReadUhtTable(PortBuffer port)
	{
		try
		{
			for (int i = 0; i < 16; i++)
			{
				_stream.Position = GetBlockOffset(135) + i;
				port.GetBuffer()[i] = _reader.ReadByte();
			}
		}
		catch (EndOfStreamException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924494721), ex);
		}
	}

	/// <summary>
	/// Reads each of the eight 94-byte ring records used by ReadPatternSet. Keys come from offsets
	/// 0 to 15 and values from 32 to 47, which skips the cycle indices at 16 to 31, and the flag
	/// word is at 48.
	/// </summary>
	public void ReadGqTable(SegmentBuffers buffers)
	{
		try
		{
			for (int i = 0; i < 8; i++)
			{
				int recordOffset = GetBlockOffset(82 + i / 2) + i % 2 * 94;
				for (int j = 0; j < 16; j++)
				{
					_stream.Position = recordOffset + j;
					buffers.GetKeys()[j] = _reader.ReadByte();
					_stream.Position = recordOffset + j + 32;
					buffers.GetValues()[j] = _reader.ReadByte();
				}
				buffers.SetFlags(ReadFlagsAt(recordOffset + 48));
			}
		}
		catch (EndOfStreamException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924494793), ex);
		}
	}

	/// <summary>
	/// Left and top are raw bytes from block 154. Right and bottom pass through MapIndexCode, so
	/// only single-bit codes give a nonzero result.
	/// </summary>
	public void ReadSwTable(Margins margins)
	{
		int blockOffset = GetBlockOffset(154);
		_stream.Position = blockOffset;
		margins.SetLeft(_reader.ReadByte());
		_stream.Position = blockOffset + 2;
		margins.SetTop(_reader.ReadByte());
		_stream.Position = GetBlockOffset(135) + 16;
		margins.SetRight(MapIndexCode(_reader.ReadByte()));
		_stream.Position = GetBlockOffset(82) + 71;
		margins.SetBottom(MapIndexCode(_reader.ReadByte()));
	}

	/// <summary>
	/// Base-relative block 6 layout: Int32 row offsets at 64, column bytes at 128, slot bytes at
	/// 144 and shorts at 160 to 191. It has no catch, so errors propagate as thrown.
	/// </summary>
	public void ReadHyTable(LinkIndexTable table)
	{
		int blockOffset = GetBlockOffset(6) - _blockBase;
		for (int i = 0; i < 16; i++)
		{
			_stream.Position = blockOffset + 64 + 4 * i;
			table.GetRowOffsets()[i] = _reader.ReadInt32();
			_stream.Position = blockOffset + 128 + i;
			table.GetColumnOffsets()[i] = _reader.ReadByte();
			_stream.Position = blockOffset + 144 + i;
			table.GetSlots()[i] = _reader.ReadByte();
			_stream.Position = blockOffset + 160 + 2 * i;
			table.Index[i] = _reader.ReadInt16();
		}
	}

	/// <summary>
	/// Blocks are 256 bytes, and block 0 starts at 2305 (base plus 257). For example, block 2 is
	/// 2817 and block 39 is 12289.
	/// </summary>
	public int GetBlockOffset(int block)
	{
		return _blockBase + 1 + 256 + block * 256;
	}

	/// <summary>
	/// Treats the two bytes as a little-endian 16-bit word: data[1] bit k goes to index k and
	/// data[0] bit k to index 8 + k. For example, {0x01, 0x80} sets indices 8 and 7.
	/// </summary>
	public bool[] ToBoolArray(byte[] data)
	{
		return DecodeBitArray(data, 2);
	}

	/// <summary>
	/// Seeks to the position and reads exactly two bytes. A short read throws EndOfStreamException,
	/// which most callers rethrow unwrapped.
	/// </summary>
	private bool[] ReadFlagsAt(int position)
	{
		_stream.Position = position;
		return ToBoolArray(ReadExact(2, _reader));
	}

	/// <summary>
	/// Appends eight flag words at a 30-byte stride, matching the 30-byte records of blocks 21 and
	/// 22.
	/// </summary>
	private void AddFlagRows(List<bool[]> rows, int position)
	{
		for (int i = 0; i < 8; i++)
		{
			rows.Add(ReadFlagsAt(position + 30 * i));
		}
	}

	/// <summary>
	/// Within each row, the first byte fills the highest eight columns and the last byte the
	/// lowest. Each bit b of a byte lands at column 8*(position from the end) + b. With two bytes
	/// per row this matches ToBoolArray.
	/// </summary>
	public bool[,] DecodeBitMatrix(byte[] data, int rows, int bytesPerRow)
	{
		bool[,] array = new bool[rows, bytesPerRow * 8];
		for (int i = 0; i < rows; i++)
		{
			for (int byteIndex = bytesPerRow; byteIndex > 0; byteIndex--)
			{
				for (int j = 0; j < 8; j++)
				{
					array[i, 8 * byteIndex - (j + 1)] = (data[i * bytesPerRow + (bytesPerRow - byteIndex)] & (byte)Math.Pow(2.0, 7 - j)) != 0;
				}
			}
		}
		return array;
	}

	/// <summary>
	/// Byte i fills indices 8*(byteCount - 1 - i) to +7, with bit k at offset k. The last byte
	/// therefore holds the lowest indices.
	/// </summary>
	public bool[] DecodeBitArray(byte[] data, int byteCount)
	{
		bool[] array = new bool[8 * byteCount];
		for (int i = 0; i < byteCount; i++)
		{
			for (int bit = 7; bit >= 0; bit--)
			{
				array[8 * (byteCount - (i + 1)) + bit] = (data[i] & (byte)Math.Pow(2.0, bit)) != 0;
			}
		}
		return array;
	}

	/// <summary>
	/// Packed fields store tenths, so a raw 65 becomes 6.5.
	/// </summary>
	public double ReadScaledBits(ref byte current, ref int position, ref int bitOffset)
	{
		int value = ReadBitField(ref current, ref position, ref bitOffset);
		return value / 10.0;
	}

	/// <summary>
	/// Reads MSB-first 7-bit fields, so eight fields fill seven bytes. A bitOffset of 0 means a
	/// fresh byte must be read. Otherwise the low (8 - bitOffset) bits of current are still unread.
	/// The caller keeps position and current between calls and must start with bitOffset 0.
	/// </summary>
	public int ReadBitField(ref byte current, ref int position, ref int bitOffset)
	{
		// The first field of a cycle is the top seven bits of the byte at position. For example,
		// 131 (1000 0011) gives 65, leaving one bit.
		if (bitOffset == 0)
		{
			_reader.BaseStream.Position = position;
			current = _reader.ReadByte();
			bitOffset = (bitOffset + 7) % 8;
			return current >> 1;
		}
		// Seven unread bits make a complete field with no new read. The position only advances so
		// that the next call, now at offset 0, reads the following byte.
		if (bitOffset == 1)
		{
			_reader.BaseStream.Position = ++position;
			bitOffset = (bitOffset + 7) % 8;
			return (current << 1 & 0xFF) >> 1;
		}
		// The leftover low bits become the field's high part. The next byte supplies the rest from
		// its top bits (current >> (9 - bitOffset)). For example, a leftover 1 with next byte 4
		// gives 64 + 1 = 65.
		int high = ((current << bitOffset) & 0xFF) >> 1;
		_reader.BaseStream.Position = ++position;
		current = _reader.ReadByte();
		int low = current >> 9 - bitOffset;
		int result = high + low;
		bitOffset = (bitOffset + 7) % 8;
		return result;
	}

	/// <summary>
	/// Turns a single-bit code into bit position plus one, and passes 0, 1 and 2 through unchanged.
	/// For example, 16 gives 5. Any other code, such as 3, also gives 0, so it cannot be told apart
	/// from 0.
	/// </summary>
	public int MapIndexCode(int code)
	{
		switch (code)
		{
			case 0:
				return 0;
			case 1:
				return 1;
			case 2:
				return 2;
			case 4:
				return 3;
			case 8:
				return 4;
			case 16:
				return 5;
			case 32:
				return 6;
			case 64:
				return 7;
			case 128:
				return 8;
			case 256:
				return 9;
			default:
				return 0;
		}
	}

	/// <summary>
	/// Big-endian: data[0] is the high byte and data[1] the low byte, so {0x01, 0x02} gives 258.
	/// This is the reverse of BinaryReader.ReadInt16, which reads little-endian.
	/// </summary>
	public int DecodeUInt16(byte[] data)
	{
		int result = 0;
		for (int i = 0; i < 8; i++)
		{
			if ((data[0] & (byte)Math.Pow(2.0, i)) != 0)
			{
				result += (int)Math.Pow(2.0, 8 + i);
			}
		}
		for (int i = 0; i < 8; i++)
		{
			if ((data[1] & (byte)Math.Pow(2.0, i)) != 0)
			{
				result += (int)Math.Pow(2.0, i);
			}
		}
		return result;
	}
}
