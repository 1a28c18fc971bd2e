/// <summary>
/// Reads fields from an in-memory binary save image at fixed byte offsets and copies them into
/// model objects passed in by the caller; each public Read method fills one such object.
/// ComputeSectionOffset maps a section number to 2305 + 256·section. Subtracting headerOffset from
/// that gives 257 + 256·section, a second set of 256-byte pages below section 0 that holds header
/// text and small tables. Every field read first sets the shared stream's Position, so most Read
/// methods can run in any order. ReadHeaderInfo, though, parses the version text and sets the
/// layout flags that ReadCurveSets, ReadPatternRecords and ReadSlotRecords check, so it must run
/// before them.
/// </summary>
internal sealed class SaveDataReader : System.IDisposable {
    /// <summary>
    /// Shared by every Read method. Each read first moves its Position to an absolute offset, so no
    /// method relies on where an earlier call left the cursor.
    /// </summary>
    private readonly System.IO.MemoryStream stream;
    private readonly System.IO.BinaryReader reader;
    /// <summary>
    /// Set only by ApplyVersion. When true, ReadCurveSets takes the closed masks from sections
    /// 80–81 at entry offset 10 instead of sections 21–22 at offset 8.
    /// </summary>
    private bool isOldClosedMaskLayout;
    /// <summary>
    /// Set only by ApplyVersion. When true, ReadPatternRecords shifts each split slot back by one
    /// entry (slot = index·16 + i − 1).
    /// </summary>
    private bool isShiftedSplitLayout;
    /// <summary>
    /// Set only by ApplyVersion. When true, ReadSlotRecords reads slot F and slot G as single bytes
    /// rather than as two-byte big-endian numbers.
    /// </summary>
    private bool isByteSlotLayout;
    /// <summary>
    /// Subtracted from a section offset to reach the lower page set: for section s,
    /// ComputeSectionOffset(s) − 2048 = 257 + 256·s, so pages 0–7 span bytes 257 to 2304.
    /// </summary>
    private readonly int headerOffset = 2048;
    /// <summary>
    /// When true, ReadChannelBlocks, ReadPatternRecords and ReadChannelSets also read the fields
    /// held in the lower header pages. It is initialized here and not assigned in the constructor.
    /// </summary>
    private readonly bool readExtendedBlocks = true;
    /// <summary>
    /// Wraps the buffer in a read-only MemoryStream; a null array makes the MemoryStream
    /// constructor throw ArgumentNullException. The BinaryReader reads multi-byte integers
    /// little-endian.
    /// </summary>
    internal SaveDataReader(byte[] data) {
        this.stream = new System.IO.MemoryStream(data, false);
        this.reader = new System.IO.BinaryReader(this.stream);
    }
    /// <summary>
    /// Disposing the BinaryReader also closes the MemoryStream under it, because the reader was
    /// created without leaveOpen.
    /// </summary>
    public void Dispose() {
        this.reader.Dispose();
    }
    /// <summary>
    /// Reads length characters from the current position and throws EndOfStreamException when the
    /// stream ends first. Positions elsewhere are byte offsets, while this count is in characters
    /// as decoded by the reader's encoding.
    /// </summary>
    private string ReadFixedString(int length) {
        char[] chars = this.reader.ReadChars(length);
        bool isShort = chars.Length != length;
        if (isShort) {
            throw new System.IO.EndOfStreamException(StringTable.Lookup(114377791));
        }
        return new string(chars);
    }
    /// <summary>
    /// ReadBytes returns a shorter array at end of stream instead of throwing, so the length check
    /// turns a truncated read into EndOfStreamException. Most Read methods rethrow that exception
    /// unchanged.
    /// </summary>
    private static byte[] ReadExact(int count, System.IO.BinaryReader source) {
        byte[] bytes = source.ReadBytes(count);
        bool isShort = bytes.Length != count;
        if (isShort) {
            throw new System.IO.EndOfStreamException(StringTable.Lookup(114377757));
        }
        return bytes;
    }
    /// <summary>
    /// Sets layout flags from a version string split on '.'. Fewer than three parts throws
    /// IndexOutOfRangeException, which ReadHeaderInfo wraps. Flags are only ever set, never cleared
    /// here.
    /// </summary>
    private void ApplyVersion(string version) {
        string[] parts = version.Split(new char[] {
            '.'
        });
        int build = 0;
        int minor;
        // A part that fails to parse leaves its number 0, so unreadable text counts as major 0 and
        // can still reach the minor checks.
        int.TryParse(parts[0], out int major);
        int.TryParse(parts[1], out minor);
        int.TryParse(parts[2], out build);
        // Any major version above 1 keeps all three flags false, selecting the layouts used when
        // no flag is set.
        if (major > 1) {
            return;
        }
        // Example: "1.4.2" sets all three flags. "1.4.3" sets byte slots and shifted splits only.
        // "1.4.4" sets only byte slots.
        if (minor == 4) {
            this.isByteSlotLayout = true;
            if (build <= 2) {
                this.isOldClosedMaskLayout = true;
            }
            if (build <= 3) {
                this.isShiftedSplitLayout = true;
            }
        }
        // Minor 5 never sets the old closed-mask layout. Example: "1.5.1" sets byte slots and
        // shifted splits, while "1.5.2" sets byte slots alone.
        if (minor == 5) {
            this.isByteSlotLayout = true;
            if (build <= 1) {
                this.isShiftedSplitLayout = true;
            }
        }
    }
    /// <summary>
    /// Reads six consecutive bytes and renders each as a decimal number, joining pairs with no gap
    /// and putting the looked-up separator between pairs. Example: bytes 1, 2, 3, 4, 5, 6 give
    /// "12", "34", "56" around two separators. A pair such as 1 and 12 yields "112".
    /// </summary>
    private string ReadVersionText() {
        string separator = StringTable.Lookup(114315568);
        string[] parts = new string[8];
        parts[0] = this.reader.ReadByte().ToString();
        parts[1] = this.reader.ReadByte().ToString();
        parts[2] = separator;
        parts[3] = this.reader.ReadByte().ToString();
        parts[4] = this.reader.ReadByte().ToString();
        parts[5] = separator;
        parts[6] = this.reader.ReadByte().ToString();
        parts[7] = this.reader.ReadByte().ToString();
        return string.Concat(parts);
    }
    /// <summary>
    /// Fills header text, version text, version number and two option bytes from header page 0
    /// (byte 257 onward) and section 39. Every failure, end of stream included, is rethrown as
    /// InvalidDataException.
    /// </summary>
    public void ReadHeaderInfo(ProjectModel project) {
        try {
            // Byte 257. The 93 source characters are followed by a 3-character marker at 350.
            this.stream.Position = this.ComputeSectionOffset(0) - this.headerOffset;
            string source = this.ReadFixedString(93);
            string marker = this.ReadFixedString(3);
            bool isComplete = marker.Equals(StringTable.Lookup(114377850));
            // When the marker matches, the source is exactly 93 characters. Otherwise the marker
            // is part of the text and 32 more characters follow, giving 128 characters that end at
            // byte 384.
            if (isComplete) {
                project.SetSourceText(source);
                project.SetIsDirty(true);
            } else {
                project.SetSourceText(source + marker + this.ReadFixedString(32));
                project.SetIsDirty(false);
            }
            // Byte 391, holding six bytes of notes version text. The tag text at 385 comes right
            // after a full 128-character source.
            this.stream.Position = this.ComputeSectionOffset(0) - this.headerOffset + 134;
            project.SetNotesText(this.ReadVersionText());
            // The layout flags must be set before any Read method that checks them, so this call
            // makes ReadHeaderInfo the first method to run.
            this.ApplyVersion(project.GetNotesText());
            this.stream.Position = this.ComputeSectionOffset(0) - this.headerOffset + 128;
            project.SetTagText(this.ReadVersionText());
            // Bytes 510, 511 and 512 are tested in that order and each later match overwrites the
            // number. Example: if 510 and 512 both hold 1, the result is 3; if none holds 1, it
            // stays 0.
            project.SetVersionNumber(0);
            this.stream.Position = this.ComputeSectionOffset(0) - this.headerOffset + 253;
            bool isFirst = this.reader.ReadByte() == 1;
            if (isFirst) {
                project.SetVersionNumber(1);
            }
            this.stream.Position = this.ComputeSectionOffset(0) - this.headerOffset + 254;
            bool isSecond = this.reader.ReadByte() == 1;
            if (isSecond) {
                project.SetVersionNumber(2);
            }
            this.stream.Position = this.ComputeSectionOffset(0) - this.headerOffset + 255;
            bool isThird = this.reader.ReadByte() == 1;
            if (isThird) {
                project.SetVersionNumber(3);
            }
            // Byte 397. The description follows the same rule as the source: 77 characters plus a
            // 3-character marker, or 112 characters when the marker does not match.
            this.stream.Position = this.ComputeSectionOffset(0) - this.headerOffset + 140;
            string description = this.ReadFixedString(77);
            string descriptionMarker = this.ReadFixedString(3);
            bool isDescriptionComplete = descriptionMarker.Equals(StringTable.Lookup(114377850));
            if (isDescriptionComplete) {
                project.SetDescriptionText(description);
            } else {
                project.SetDescriptionText(description + descriptionMarker + this.ReadFixedString(32));
                project.SetIsDirty(false);
            }
            // Section 39 begins at 2305 + 39·256 = 12289. The model is read from byte 12293 and
            // the units from byte 12295.
            this.stream.Position = this.ComputeSectionOffset(39) + 4;
            project.GetOptionsBlock().Model = (ModeKind)this.reader.ReadByte();
            this.stream.Position = this.ComputeSectionOffset(39) + 6;
            project.GetOptionsBlock().Units = (ClassKind)this.reader.ReadByte();
            // new char[1] holds a single '\0', so this strips NUL padding from both ends of the
            // description; the source loses only trailing NULs two lines below.
            project.SetDescriptionText(project.GetDescriptionText().Trim(new char[1]));
            // This final value replaces both earlier SetIsDirty calls. The untrimmed source is 93
            // or 128 characters long, so the value is true only when the source marker matched and
            // the trimmed description is shorter than 78 characters.
            project.SetIsDirty(project.GetSourceText().Length < 94 && project.GetDescriptionText().Length < 78);
            project.SetSourceText(project.GetSourceText().TrimEnd(new char[1]));
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114377792), ex);
        }
    }
    /// <summary>
    /// Fills lane indices 32–63; ReadDelayConfig fills 0–31 in the same array.
    /// </summary>
    public void ReadConfigTable(ChartMetrics metrics) {
        try {
            for (int i = 0; i < 16; i++) {
                // Two runs of sixteen little-endian Int16 values: bytes 353–384 go to entries
                // 32–47 and bytes 477–508 go to entries 48–63.
                this.stream.Position = this.ComputeSectionOffset(0) - this.headerOffset + 96 + 2 * i;
                metrics.GetLaneIndices()[32 + i] = this.reader.ReadInt16();
                this.stream.Position = this.ComputeSectionOffset(0) - this.headerOffset + 220 + 2 * i;
                metrics.GetLaneIndices()[48 + i] = this.reader.ReadInt16();
            }
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114378164), ex);
        }
    }
    /// <summary>
    /// Reads sixteen channels. Section 0 holds channels 8–15 and section 1 holds channels 0–7, each
    /// as eight 32-byte records. Extended ids, counts and labels come from header page 2 (byte 769
    /// onward).
    /// </summary>
    public void ReadChannelBlocks(SlotTable table) {
        try {
            // Loop i writes array index i + 8 from the section 0 record, but extended entry i from
            // page 2. The second loop pairs the other way round.
            for (int i = 0; i < 8; i++) {
                bool readExtended = this.readExtendedBlocks;
                if (readExtended) {
                    // Ids at 769 + 2i and counts at 801 + 2i are Int16. Labels are 5 characters
                    // each from 865 + 5i, with NUL padding trimmed.
                    this.stream.Position = this.ComputeSectionOffset(2) - this.headerOffset + 2 * i;
                    table.GetIds()[i] = this.reader.ReadInt16();
                    this.stream.Position = this.ComputeSectionOffset(2) - this.headerOffset + 32 + 2 * i;
                    table.GetCounts()[i] = this.reader.ReadInt16();
                    this.stream.Position = this.ComputeSectionOffset(2) - this.headerOffset + 96 + 5 * i;
                    table.GetLabels()[i] = this.ReadFixedString(5).Trim(new char[1]);
                }
                // Record layout: +0 speed, +1 weight, +2 start, +5 end, +13 length, +16 arrival,
                // +17 departure. ReadSensorBlocks reads other bytes of the same records.
                int offset = i * 32 + this.ComputeSectionOffset(0);
                this.stream.Position = offset + 2;
                table.GetStartTimes()[i + 8] = this.reader.ReadByte();
                this.stream.Position = offset + 5;
                // Values stored in tenths: a byte of 25 becomes 2.5.
                table.GetEndTimes()[i + 8] = this.reader.ReadByte() / 10.0;
                this.stream.Position = offset + 13;
                table.GetLengths()[i + 8] = this.reader.ReadByte();
                this.stream.Position = offset + 16;
                table.GetArrivals()[i + 8] = this.reader.ReadByte() / 10.0;
                this.stream.Position = offset + 17;
                table.GetDepartures()[i + 8] = this.reader.ReadByte() / 10.0;
                this.stream.Position = offset;
                table.GetSpeeds()[i + 8] = this.reader.ReadByte();
                this.stream.Position = offset + 1;
                table.GetWeights()[i + 8] = this.reader.ReadByte();
            }
            // Section 1 starts at 2561, so record j sits at 2561 + 32j and feeds array index j.
            for (int j = 0; j < 8; j++) {
                bool readExtended = this.readExtendedBlocks;
                if (readExtended) {
                    this.stream.Position = this.ComputeSectionOffset(2) - this.headerOffset + 2 * (j + 8);
                    table.GetIds()[j + 8] = this.reader.ReadInt16();
                    this.stream.Position = this.ComputeSectionOffset(2) - this.headerOffset + 32 + 2 * (j + 8);
                    table.GetCounts()[j + 8] = this.reader.ReadInt16();
                    this.stream.Position = this.ComputeSectionOffset(2) - this.headerOffset + 96 + 5 * (j + 8);
                    table.GetLabels()[j + 8] = this.ReadFixedString(5).Trim(new char[1]);
                }
                int offset = j * 32 + this.ComputeSectionOffset(1);
                this.stream.Position = offset + 2;
                table.GetStartTimes()[j] = this.reader.ReadByte();
                this.stream.Position = offset + 5;
                table.GetEndTimes()[j] = this.reader.ReadByte() / 10.0;
                this.stream.Position = offset + 13;
                table.GetLengths()[j] = this.reader.ReadByte();
                this.stream.Position = offset + 16;
                table.GetArrivals()[j] = this.reader.ReadByte() / 10.0;
                this.stream.Position = offset + 17;
                table.GetDepartures()[j] = this.reader.ReadByte() / 10.0;
                this.stream.Position = offset;
                table.GetSpeeds()[j] = this.reader.ReadByte();
                this.stream.Position = offset + 1;
                table.GetWeights()[j] = this.reader.ReadByte();
            }
            // Sixteen group ids as single bytes at 1097–1112 (header page 3 plus 72).
            for (int k = 0; k < 16; k++) {
                this.stream.Position = this.ComputeSectionOffset(3) - this.headerOffset + 72 + k;
                table.GetGroupIds()[k] = this.reader.ReadByte();
            }
            // Each flag group is a two-byte word expanded by ToBoolArray into 16 booleans.
            this.stream.Position = this.ComputeSectionOffset(19);
            byte[] activeBytes = SaveDataReader.ReadExact(2, this.reader);
            table.SetActiveFlags(this.ToBoolArray(activeBytes));
            // Section 2 (byte 2817) holds these words at +0, +2, +4, +10 and +14; ReadSensorBlocks
            // uses other words of this section.
            int section = this.ComputeSectionOffset(2);
            this.stream.Position = section;
            byte[] openBytes = SaveDataReader.ReadExact(2, this.reader);
            table.SetOpenFlags(this.ToBoolArray(openBytes));
            this.stream.Position = section + 2;
            byte[] closedBytes = SaveDataReader.ReadExact(2, this.reader);
            table.SetClosedFlags(this.ToBoolArray(closedBytes));
            this.stream.Position = section + 4;
            byte[] readyBytes = SaveDataReader.ReadExact(2, this.reader);
            table.SetReadyFlags(this.ToBoolArray(readyBytes));
            this.stream.Position = section + 10;
            byte[] hiddenBytes = SaveDataReader.ReadExact(2, this.reader);
            table.SetHiddenFlags(this.ToBoolArray(hiddenBytes));
            this.stream.Position = section + 14;
            byte[] checkedBytes = SaveDataReader.ReadExact(2, this.reader);
            table.SetCheckedFlags(this.ToBoolArray(checkedBytes));
            // Byte 1665, header page 5 plus 128. ReadPatternRecords reads its per-pattern enabled
            // words from the words after this one.
            this.stream.Position = this.ComputeSectionOffset(5) - this.headerOffset + 128;
            byte[] doneBytes = SaveDataReader.ReadExact(2, this.reader);
            table.SetDoneFlags(this.ToBoolArray(doneBytes));
        } catch (System.IO.EndOfStreamException) {
            throw;
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114378221), ex);
        }
    }
    /// <summary>
    /// Reads eleven more fields from the same 32-byte channel records that ReadChannelBlocks uses,
    /// with the same index split: section 0 feeds indices 8–15 and section 1 feeds 0–7.
    /// </summary>
    public void ReadSensorBlocks(SampleBuffers samples) {
        try {
            // Record offsets used here: +3 time, +4 volume, +7 weight, +9 offset, +10 limit, +14
            // speed, +15 flow, +18 delta, +19 density, +21 ratio, +23 scale. Time, weight and
            // delta are tenths.
            for (int i = 0; i < 8; i++) {
                int offset = i * 32 + this.ComputeSectionOffset(0);
                this.stream.Position = offset + 19;
                samples.GetDensities()[i + 8] = this.reader.ReadByte();
                this.stream.Position = offset + 14;
                samples.GetSpeeds()[i + 8] = this.reader.ReadByte();
                this.stream.Position = offset + 15;
                samples.GetFlows()[i + 8] = this.reader.ReadByte();
                this.stream.Position = offset + 23;
                samples.GetScales()[i + 8] = this.reader.ReadByte();
                this.stream.Position = offset + 18;
                samples.GetDeltas()[i + 8] = this.reader.ReadByte() / 10.0;
                this.stream.Position = offset + 3;
                samples.GetTimes()[i + 8] = this.reader.ReadByte() / 10.0;
                this.stream.Position = offset + 4;
                samples.GetVolumes()[i + 8] = this.reader.ReadByte();
                this.stream.Position = offset + 7;
                samples.GetWeights()[i + 8] = this.reader.ReadByte() / 10.0;
                this.stream.Position = offset + 9;
                samples.GetOffsets()[i + 8] = this.reader.ReadByte();
                this.stream.Position = offset + 10;
                samples.GetLimits()[i + 8] = this.reader.ReadByte();
                this.stream.Position = offset + 21;
                samples.GetRatios()[i + 8] = this.reader.ReadByte();
            }
            for (int j = 0; j < 8; j++) {
                int offset = j * 32 + this.ComputeSectionOffset(1);
                this.stream.Position = offset + 19;
                samples.GetDensities()[j] = this.reader.ReadByte();
                this.stream.Position = offset + 14;
                samples.GetSpeeds()[j] = this.reader.ReadByte();
                this.stream.Position = offset + 15;
                samples.GetFlows()[j] = this.reader.ReadByte();
                this.stream.Position = offset + 23;
                samples.GetScales()[j] = this.reader.ReadByte();
                this.stream.Position = offset + 18;
                samples.GetDeltas()[j] = this.reader.ReadByte() / 10.0;
                this.stream.Position = offset + 3;
                samples.GetTimes()[j] = this.reader.ReadByte() / 10.0;
                this.stream.Position = offset + 4;
                samples.GetVolumes()[j] = this.reader.ReadByte();
                this.stream.Position = offset + 7;
                samples.GetWeights()[j] = this.reader.ReadByte() / 10.0;
                this.stream.Position = offset + 9;
                samples.GetOffsets()[j] = this.reader.ReadByte();
                this.stream.Position = offset + 10;
                samples.GetLimits()[j] = this.reader.ReadByte();
                this.stream.Position = offset + 21;
                samples.GetRatios()[j] = this.reader.ReadByte();
            }
            // Flag words from section 2 at +8, +12, +20, +22, +24, +52, +56 and +60. They do not
            // overlap the words ReadChannelBlocks takes from +0 to +15.
            int section = this.ComputeSectionOffset(2);
            this.stream.Position = section + 52;
            byte[] enabledBytes = SaveDataReader.ReadExact(2, this.reader);
            samples.SetEnabled(this.ToBoolArray(enabledBytes));
            this.stream.Position = section + 12;
            byte[] lockedBytes = SaveDataReader.ReadExact(2, this.reader);
            samples.SetLocked(this.ToBoolArray(lockedBytes));
            this.stream.Position = section + 56;
            byte[] visibleBytes = SaveDataReader.ReadExact(2, this.reader);
            samples.SetVisible(this.ToBoolArray(visibleBytes));
            this.stream.Position = section + 24;
            byte[] hiddenBytes = SaveDataReader.ReadExact(2, this.reader);
            samples.SetHidden(this.ToBoolArray(hiddenBytes));
            this.stream.Position = section + 20;
            byte[] activeBytes = SaveDataReader.ReadExact(2, this.reader);
            samples.SetActive(this.ToBoolArray(activeBytes));
            this.stream.Position = section + 22;
            byte[] selectedBytes = SaveDataReader.ReadExact(2, this.reader);
            samples.SetSelected(this.ToBoolArray(selectedBytes));
            this.stream.Position = section + 60;
            byte[] markedBytes = SaveDataReader.ReadExact(2, this.reader);
            samples.SetMarked(this.ToBoolArray(markedBytes));
            this.stream.Position = section + 8;
            byte[] pendingBytes = SaveDataReader.ReadExact(2, this.reader);
            samples.SetPending(this.ToBoolArray(pendingBytes));
            // Byte 1683, header page 5 plus 146, which is also the base of ReadPatternRecords'
            // paired-flag words.
            this.stream.Position = this.ComputeSectionOffset(5) - this.headerOffset + 146;
            byte[] reservedBytes = SaveDataReader.ReadExact(2, this.reader);
            samples.SetReserved(this.ToBoolArray(reservedBytes));
        } catch (System.IO.EndOfStreamException) {
            throw;
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114378017), ex);
        }
    }
    /// <summary>
    /// Appends eight 16-flag arrays taken from two-byte words spaced 30 bytes apart. The results go
    /// on the end of the list, so call order decides list positions.
    /// </summary>
    private void ReadMaskSeries(System.Collections.Generic.List<bool[]> target, int start) {
        for (int k = 0; k < 8; k++) {
            this.stream.Position = start + 30 * k;
            target.Add(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
        }
    }
    /// <summary>
    /// Reads sixteen curve entries of 30 bytes each, eight per section in sections 21 and 22, plus
    /// mask lists whose source depends on isOldClosedMaskLayout.
    /// </summary>
    public void ReadCurveSets(WorkspaceBuffers buffers) {
        try {
            for (int n = 0; n < 16; n++) {
                // Reads only the first byte of each two-byte slot at 833 + 2n. In little-endian
                // data that is the low byte.
                this.stream.Position = this.ComputeSectionOffset(2) - this.headerOffset + 64 + 2 * n;
                buffers.GetCounts()[n] = this.reader.ReadByte();
                // Example: n = 10 gives section 22 and entry 2, so 2305 + 5632 + 60 = 7997. Bytes
                // +23 to +26 are tenths.
                int entry = this.ComputeSectionOffset(21 + n / 8) + (n % 8) * 30;
                this.stream.Position = entry + 23;
                buffers.GetScores()[n] = this.reader.ReadByte() / 10.0;
                this.stream.Position = entry + 24;
                buffers.GetWeights()[n] = this.reader.ReadByte() / 10.0;
                this.stream.Position = entry + 25;
                buffers.GetThresholds()[n] = this.reader.ReadByte() / 10.0;
                this.stream.Position = entry + 26;
                buffers.GetRates()[n] = this.reader.ReadByte() / 10.0;
            }
            // Section 21 runs before 22, so each list gets entries 0–7 from section 21 and then
            // 8–15 from section 22.
            for (int section = 21; section <= 22; section++) {
                int start = this.ComputeSectionOffset(section);
                this.ReadMaskSeries(buffers.GetBlockedMasks(), start + 4);
                this.ReadMaskSeries(buffers.GetVisitedMasks(), start + 6);
                this.ReadMaskSeries(buffers.GetActiveMasks(), start);
                this.ReadMaskSeries(buffers.GetReachMasks(), start + 10);
                // Closed masks come from exactly one loop, chosen by the flag, so the list gets
                // sixteen entries in either layout.
                if (!this.isOldClosedMaskLayout) {
                    this.ReadMaskSeries(buffers.GetClosedMasks(), start + 8);
                }
            }
            // Sections 80 and 81 use the same 30-byte stride; the frontier masks come from offset
            // 12 in both layouts.
            for (int section = 80; section <= 81; section++) {
                int start = this.ComputeSectionOffset(section);
                this.ReadMaskSeries(buffers.GetFrontierMasks(), start + 12);
                if (this.isOldClosedMaskLayout) {
                    this.ReadMaskSeries(buffers.GetClosedMasks(), start + 10);
                }
            }
        } catch (System.IO.EndOfStreamException) {
            throw;
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114378082), ex);
        }
    }
    /// <summary>
    /// Reads one pattern, chosen by its 1-based PatternNumber, from several record families: plan
    /// records, layout records, flag records, split entries, three 7-bit packed streams and header
    /// pages 3–7.
    /// </summary>
    public void ReadPatternRecords(PatternLayout pattern) {
        try {
            // PatternNumber 1 maps to index 0. The strides below allow eight patterns, for example
            // the one-byte start levels at +180 to +187.
            int index = pattern.PatternNumber - 1;
            if (this.readExtendedBlocks) {
                // Header page 5 starts at byte 1537.
                int extended = this.ComputeSectionOffset(5) - this.headerOffset;
                this.stream.Position = extended + 234 + index;
                pattern.SetSlack(this.reader.ReadByte());
                // The extra + 2 skips the first word of each run. Pattern 1's enabled word is at
                // 1667, right after the done word that ReadChannelBlocks reads at 1665.
                this.stream.Position = extended + 128 + index * 2 + 2;
                pattern.SetIsEnabled(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
                this.stream.Position = extended + 146 + index * 2 + 2;
                pattern.SetIsPaired(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
                this.stream.Position = extended + 164 + index * 2 + 2;
                pattern.SetIsGrouped(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
                this.stream.Position = extended + 180 + index;
                pattern.GetOptions().Start = (LevelKind)this.reader.ReadByte();
                this.stream.Position = extended + 188 + index;
                pattern.GetOptions().End = (LevelKind)this.reader.ReadByte();
            }
            // Two 108-byte plan records per section. Example: pattern 3 (index 2) uses section 4
            // at offset 0, byte 3329. Plan layout: +0 start index, +1 end index, +5, +21, +37, +53
            // and +69 each begin a 16-byte run, +89 direction, +94 kind, +98 active, +100 fixed,
            // +104 source.
            int planBase = this.ComputeSectionOffset(3 + index / 2) + index % 2 * 108;
            this.stream.Position = planBase;
            pattern.GetOptions().SetStartIndex(this.reader.ReadByte());
            this.stream.Position = planBase + 100;
            pattern.SetIsFixed(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
            this.stream.Position = planBase + 98;
            pattern.SetIsActive(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
            this.stream.Position = planBase + 1;
            pattern.GetOptions().SetEndIndex(this.reader.ReadByte());
            this.stream.Position = planBase + 89;
            pattern.GetOptions().Direction = (PolarityKind)this.reader.ReadByte();
            this.stream.Position = planBase + 104;
            // ReadPackedBits treats the two bytes as a big-endian 16-bit number before the cast.
            pattern.GetOptions().Source = (OutputKind)this.ReadPackedBits(SaveDataReader.ReadExact(2, this.reader));
            this.stream.Position = planBase + 94;
            pattern.GetOptions().Kind = (ShapeKind)this.ReadPackedBits(SaveDataReader.ReadExact(2, this.reader));
            // Kind values outside 0–3 fall back to Standard.
            if ((int)pattern.GetOptions().Kind > 3 || (int)pattern.GetOptions().Kind < 0) {
                pattern.GetOptions().Kind = ShapeKind.Standard;
            }
            // Two 94-byte layout records per section, starting at section 82. ReadGroupRecords
            // reads bytes 0–15, 32–47 and 48 of the same records.
            int layoutBase = this.ComputeSectionOffset(82 + index / 2) + index % 2 * 94;
            this.stream.Position = layoutBase + 64;
            pattern.GetOptions().Strategy = (ArrangeKind)this.reader.ReadByte();
            this.stream.Position = layoutBase + 78;
            pattern.SetIsRotated(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
            this.stream.Position = layoutBase + 88;
            pattern.SetIsMirrored(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
            this.stream.Position = layoutBase + 84;
            pattern.SetIsEdge(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
            // Six 40-byte flag records per section from section 26. Example: pattern 7 (index 6)
            // uses section 27 at offset 0.
            int flagBase = this.ComputeSectionOffset(26 + index / 6) + index % 6 * 40;
            this.stream.Position = flagBase + 14;
            pattern.SetIsFirst(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
            this.stream.Position = flagBase + 16;
            pattern.SetIsLast(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
            this.stream.Position = flagBase + 22;
            pattern.SetIsVisible(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
            this.stream.Position = flagBase + 24;
            pattern.SetIsHidden(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
            this.stream.Position = flagBase + 12;
            pattern.SetIsLocked(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
            this.stream.Position = flagBase + 8;
            pattern.SetIsRequired(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
            this.stream.Position = flagBase + 10;
            pattern.SetIsSelected(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
            // Each iteration reads item i of sixteen per-item arrays. The extended branch also
            // fills capacities (page 5), reserves and tolerances (page 4) and a second value from
            // page 7.
            for (int i = 0; i < 16; i++) {
                if (this.readExtendedBlocks) {
                    this.stream.Position = this.ComputeSectionOffset(5) - this.headerOffset + 16 * index + i;
                    pattern.GetCapacities()[i] = this.reader.ReadByte();
                    this.stream.Position = this.ComputeSectionOffset(4) - this.headerOffset + 16 * index + i;
                    pattern.GetReserves()[i] = this.reader.ReadByte();
                    this.stream.Position = this.ComputeSectionOffset(4) - this.headerOffset + 128 + 16 * index + i;
                    pattern.GetTolerances()[i] = this.reader.ReadByte();
                    this.stream.Position = planBase + 5 + i;
                    // The plan byte at +5 + i and the page 7 byte trade places by level. With a
                    // Primary start, the plan byte is the length and page 7 holds the offset.
                    // Otherwise the plan byte is the offset and page 7 holds the length.
                    if (pattern.GetOptions().Start == LevelKind.Primary) {
                        pattern.GetLengths()[i] = this.reader.ReadByte();
                        this.stream.Position = this.ComputeSectionOffset(7) - this.headerOffset + 16 * index + i;
                        pattern.GetOffsets()[i] = this.reader.ReadByte();
                    } else {
                        pattern.GetOffsets()[i] = this.reader.ReadByte();
                        this.stream.Position = this.ComputeSectionOffset(7) - this.headerOffset + 16 * index + i;
                        pattern.GetLengths()[i] = this.reader.ReadByte();
                    }
                } else {
                    this.stream.Position = planBase + 5 + i;
                    pattern.GetLengths()[i] = this.reader.ReadByte();
                }
                this.stream.Position = planBase + 21 + i;
                pattern.GetWeights()[i] = this.reader.ReadByte();
                this.stream.Position = planBase + 69 + i;
                pattern.GetLimits()[i] = this.reader.ReadByte();
                this.stream.Position = planBase + 37 + i;
                pattern.GetSpans()[i] = this.reader.ReadByte();
                this.stream.Position = planBase + 53 + i;
                pattern.GetGaps()[i] = this.reader.ReadByte();
                this.stream.Position = layoutBase + 16 + i;
                pattern.GetCounts()[i] = this.reader.ReadByte();
                // Split entries are numbered 16 per pattern. For the first pattern's first item in
                // the shifted layout, slot is −1; C# division and remainder truncate toward zero,
                // so that gives section 54 and an entry offset of −12.
                int slot = this.isShiftedSplitLayout ? index * 16 + (i - 1) : index * 16 + i;
                // 21 entries of 12 bytes per section from section 54. Example: index 1, item 5,
                // unshifted: slot 21, so section 55 at offset 0, byte 16385.
                int splitBase = this.ComputeSectionOffset(54 + slot / 21) + 12 * (slot % 21);
                this.stream.Position = splitBase + 4;
                pattern.GetHeights()[i] = this.reader.ReadByte();
                this.stream.Position = splitBase + 6;
                pattern.GetDepths()[i] = this.reader.ReadByte() / 10.0;
                this.stream.Position = splitBase + 5;
                pattern.GetMargins()[i] = this.reader.ReadByte();
            }
            // Each packed stream keeps its own byte, position and bit state. The helper sets the
            // stream position before every read, so calls for the three streams can be
            // interleaved.
            byte clearanceByte = 0;
            byte baseByte = 0;
            byte totalByte = 0;
            int clearanceBit = 0;
            int baseBit = 0;
            int totalBit = 0;
            // Sixteen 7-bit values fill 112 bits, exactly 14 bytes, which matches the 14-byte
            // stride per pattern. Patterns 1–4 use page 3 from byte 1113; patterns 5–8 use page 6
            // from byte 1793.
            int clearancePosition = pattern.PatternNumber < 5
                ? this.ComputeSectionOffset(3) - this.headerOffset + 88 + index * 14
                : this.ComputeSectionOffset(6) - this.headerOffset + (pattern.PatternNumber - 5) * 14;
            int basePosition = this.ComputeSectionOffset(3) - this.headerOffset + 144 + index * 14;
            int totalPosition = this.ComputeSectionOffset(7) - this.headerOffset + 128 + index * 14;
            // Bases start at 1169 + 14·index and totals at 2177 + 14·index.
            for (int n = 0; n < 16; n++) {
                pattern.GetClearances()[n] = this.ReadPackedTenth(ref clearanceByte, ref clearancePosition, ref clearanceBit);
                pattern.GetBases()[n] = this.ReadPackedTenth(ref baseByte, ref basePosition, ref baseBit);
                pattern.GetTotals()[n] = this.ReadPackedTenth(ref totalByte, ref totalPosition, ref totalBit);
            }
            // Section 141 holds one byte per pattern for the start rule and another 32 bytes
            // further on for the end rule.
            int layerBase = this.ComputeSectionOffset(141);
            this.stream.Position = layerBase + index;
            pattern.GetOptions().StartRule = (LayerKind)this.reader.ReadByte();
            this.stream.Position = layerBase + index + 32;
            pattern.GetOptions().EndRule = (LayerKind)this.reader.ReadByte();
        } catch (System.IO.EndOfStreamException) {
            throw;
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114378072), ex);
        }
    }
    /// <summary>
    /// Reads a 16×16 boolean matrix from 32 bytes at section 20 plus 100 (byte 7525), two bytes per
    /// row, with the same bit order as ToBoolArray.
    /// </summary>
    public void ReadNameRecord(ConflictMatrixHolder chart) {
        try {
            this.stream.Position = this.ComputeSectionOffset(20) + 100;
            byte[] bytes = SaveDataReader.ReadExact(32, this.reader);
            chart.SetConflictMatrix(this.ToBoolMatrix(bytes, 16, 2));
        } catch (System.IO.EndOfStreamException) {
            throw;
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114378399), ex);
        }
    }
    /// <summary>
    /// Reads a 4×16 grid of slot bytes from section 20 + 4 + 16·row + column and one occupancy byte
    /// per column from +68.
    /// </summary>
    public void ReadMatrixRecord(SlotGrid grid) {
        try {
            for (int row = 0; row < 4; row++) {
                for (int column = 0; column < 16; column++) {
                    this.stream.Position = this.ComputeSectionOffset(20) + 4 + 16 * row + column;
                    int value = this.reader.ReadByte();
                    // A zero byte leaves the grid cell as it was, so only nonzero bytes change the
                    // grid.
                    if (value > 0) {
                        grid.Slots[row, column] = value;
                    }
                    // The row 0 pass reads the column flags once. A flag is set only for a byte
                    // equal to 1, and existing true flags are never cleared.
                    if (row == 0) {
                        this.stream.Position = this.ComputeSectionOffset(20) + 68 + column;
                        if (this.reader.ReadByte() == 1) {
                            grid.Occupied[column] = true;
                        }
                    }
                }
            }
        } catch (System.IO.EndOfStreamException) {
            throw;
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114378460), ex);
        }
    }
    /// <summary>
    /// Eight 9-byte records in header page 3 from byte 1025. This method reads bytes 0–4;
    /// ReadDelayConfig takes bytes 5–8 as order values.
    /// </summary>
    public void ReadTableRecords(VHelper.ConflictMatrix matrix) {
        try {
            for (int i = 0; i < 8; i++) {
                this.stream.Position = this.ComputeSectionOffset(3) - this.headerOffset + 9 * i;
                matrix.Matrix()[0, i] = this.reader.ReadByte();
                // ReadInt32 continues straight after the one-byte read without repositioning,
                // taking record bytes 1–4 as a little-endian integer.
                matrix.Matrix()[1, i] = this.reader.ReadInt32();
            }
        } catch (System.IO.EndOfStreamException) {
            throw;
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114378259), ex);
        }
    }
    /// <summary>
    /// Reads 64 delay entries from 22-byte records, ten per section from section 45, plus per-entry
    /// orders and a 7-bit packed rank stream.
    /// </summary>
    public void ReadDelayConfig(ChartMetrics metrics) {
        try {
            for (int i = 0; i < 64; i++) {
                // Lane indices 0–31 come from Int16 values at 513 + 2i in header page 1;
                // ReadConfigTable fills 32–63.
                if (i < 32) {
                    this.stream.Position = this.ComputeSectionOffset(1) - this.headerOffset + 2 * i;
                    metrics.GetLaneIndices()[i] = this.reader.ReadInt16();
                }
                // Example: i = 23 gives section 47 and entry 3, so 2305 + 12032 + 66 = 14403.
                // Record layout: +0 visible, +2 hidden, +4 closed, +10 selected, +12 locked (all
                // words), +14, +15 and +16 tenths, +18 start, +19 end, +21 count.
                int entry = this.ComputeSectionOffset(45 + i / 10) + i % 10 * 22;
                this.stream.Position = entry + 14;
                metrics.Delay[i] = this.reader.ReadByte() / 10.0;
                // RaiseMaxLevel(i) is called once for each nonzero field of the entry, so it can
                // run several times for the same i.
                if (metrics.Delay[i] > 0.0) {
                    metrics.RaiseMaxLevel(i);
                }
                this.stream.Position = entry + 15;
                metrics.GetSegmentWeights()[i] = this.reader.ReadByte() / 10.0;
                if (metrics.GetSegmentWeights()[i] > 0.0) {
                    metrics.RaiseMaxLevel(i);
                }
                this.stream.Position = entry + 16;
                metrics.GetOffsets()[i] = this.reader.ReadByte() / 10.0;
                if (metrics.GetOffsets()[i] > 0.0) {
                    metrics.RaiseMaxLevel(i);
                }
                this.stream.Position = entry + 21;
                metrics.GetCounts()[i] = this.reader.ReadByte();
                if (metrics.GetCounts()[i] > 0) {
                    metrics.RaiseMaxLevel(i);
                }
                this.stream.Position = entry + 18;
                metrics.GetStarts()[i] = this.reader.ReadByte();
                if (metrics.GetStarts()[i] > 0) {
                    metrics.RaiseMaxLevel(i);
                }
                this.stream.Position = entry + 19;
                metrics.GetEnds()[i] = this.reader.ReadByte();
                if (metrics.GetEnds()[i] > 0) {
                    metrics.RaiseMaxLevel(i);
                }
                // Each flag word is appended, so the flag lists get their entries in entry order,
                // 0 to 63.
                this.stream.Position = entry;
                byte[] visibleBytes = SaveDataReader.ReadExact(2, this.reader);
                metrics.GetVisibleFlags().Add(this.ToBoolArray(visibleBytes));
                if (visibleBytes[0] > 0 || visibleBytes[1] > 0) {
                    metrics.RaiseMaxLevel(i);
                }
                this.stream.Position = entry + 10;
                byte[] selectedBytes = SaveDataReader.ReadExact(2, this.reader);
                metrics.GetSelectedFlags().Add(this.ToBoolArray(selectedBytes));
                if (selectedBytes[0] > 0 || selectedBytes[1] > 0) {
                    metrics.RaiseMaxLevel(i);
                }
                this.stream.Position = entry + 12;
                byte[] lockedBytes = SaveDataReader.ReadExact(2, this.reader);
                metrics.GetLockedFlags().Add(this.ToBoolArray(lockedBytes));
                if (lockedBytes[0] > 0 || lockedBytes[1] > 0) {
                    metrics.RaiseMaxLevel(i);
                }
                this.stream.Position = entry + 2;
                byte[] hiddenBytes = SaveDataReader.ReadExact(2, this.reader);
                metrics.GetHiddenFlags().Add(this.ToBoolArray(hiddenBytes));
                if (hiddenBytes[0] > 0 || hiddenBytes[1] > 0) {
                    metrics.RaiseMaxLevel(i);
                }
                this.stream.Position = entry + 4;
                byte[] closedBytes = SaveDataReader.ReadExact(2, this.reader);
                metrics.GetClosedFlags().Add(this.ToBoolArray(closedBytes));
                if (closedBytes[0] > 0 || closedBytes[1] > 0) {
                    metrics.RaiseMaxLevel(i);
                }
                // Orders come from four places: i < 32 uses bytes 5–8 of table record i / 4; 32–39
                // use bytes 1849–1856; 40–47 use 2041–2048; and 48–63 use 2289–2304, the last
                // bytes below section 0.
                if (i < 32) {
                    this.stream.Position = this.ComputeSectionOffset(3) - this.headerOffset + i / 4 * 9 + 5 + i % 4;
                } else if (i < 40) {
                    this.stream.Position = this.ComputeSectionOffset(6) - this.headerOffset + 56 + (i - 32);
                } else if (i < 48) {
                    this.stream.Position = this.ComputeSectionOffset(6) - this.headerOffset + 248 + (i - 40);
                } else {
                    this.stream.Position = this.ComputeSectionOffset(7) - this.headerOffset + 240 + (i - 48);
                }
                metrics.GetOrders()[i] = this.reader.ReadByte();
            }
            // 64 values of 7 bits take 56 bytes, from byte 1985 to 2040 in header page 6.
            byte rankByte = 0;
            int rankBit = 0;
            int rankPosition = this.ComputeSectionOffset(6) - this.headerOffset + 192;
            for (int j = 0; j < 64; j++) {
                metrics.GetRanks()[j] = this.ReadPackedInt(ref rankByte, ref rankPosition, ref rankBit);
            }
        } catch (System.IO.EndOfStreamException) {
            throw;
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114378322), ex);
        }
    }
    /// <summary>
    /// Reads sixteen Int16 counts at 577 + 2i and sixteen row words from section 103 on a 16-byte
    /// stride.
    /// </summary>
    public void ReadIndexRecords(OccupancyGrid grid) {
        try {
            int rowBase = this.ComputeSectionOffset(103);
            for (int i = 0; i < 16; i++) {
                this.stream.Position = this.ComputeSectionOffset(1) - this.headerOffset + 64 + 2 * i;
                grid.GetCounts()[i] = this.reader.ReadInt16();
                this.stream.Position = rowBase + i * 16;
                byte[] rowBytes = SaveDataReader.ReadExact(2, this.reader);
                grid.GetRows().Add(this.ToBoolArray(rowBytes));
                // SetPeak(i) is called only when the row word has at least one bit set.
                if (rowBytes[0] > 0 || rowBytes[1] > 0) {
                    grid.SetPeak(i);
                }
            }
        } catch (System.IO.EndOfStreamException) {
            throw;
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114378654), ex);
        }
    }
    /// <summary>
    /// Sixteen 16-byte entries in section 140: +0 and +2 are big-endian 16-bit numbers, and +8,
    /// +10, +11 and +12 are single bytes.
    /// </summary>
    public void ReadPairRecords(TrafficBuffers buffers) {
        try {
            for (int i = 0; i < 16; i++) {
                int entry = this.ComputeSectionOffset(140) + i * 16;
                this.stream.Position = entry;
                buffers.GetCounts()[i] = this.ReadPackedBits(SaveDataReader.ReadExact(2, this.reader));
                this.stream.Position = entry + 2;
                buffers.GetOffsets()[i] = this.ReadPackedBits(SaveDataReader.ReadExact(2, this.reader));
                this.stream.Position = entry + 8;
                buffers.GetIndexes()[i] = this.reader.ReadByte();
                this.stream.Position = entry + 10;
                buffers.GetWeights()[i] = this.reader.ReadByte();
                this.stream.Position = entry + 11;
                buffers.GetKeys()[i] = this.reader.ReadByte();
                this.stream.Position = entry + 12;
                buffers.GetFlags()[i] = this.reader.ReadByte();
            }
        } catch (System.IO.EndOfStreamException) {
            throw;
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114378714), ex);
        }
    }
    /// <summary>
    /// Reads one entry per slot up to data.GetCapacity(). Entries come from contiguous 52-byte
    /// records starting at section 40, 38-byte records from section 43, 24-byte records from
    /// section 133 and one byte per slot from section 109.
    /// </summary>
    public void ReadSlotRecords(ConflictMatrixData data) {
        try {
            // Records run on past their starting section: at 52 bytes each, slot 5 begins at
            // section 40 + 260, inside section 41.
            for (int i = 0; i < data.GetCapacity(); i++) {
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i + 33;
                data.GetGroupIds()[i] = this.reader.ReadByte();
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i + 50;
                data.GetStartIndices()[i] = this.reader.ReadByte();
                this.stream.Position = this.ComputeSectionOffset(43) + 38 * i + 1;
                data.GetSelfWeights()[i] = this.reader.ReadByte();
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i + 24;
                data.GetForwardSets().Add(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i + 28;
                data.GetReverseSets().Add(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i + 42;
                data.GetSlotB()[i] = this.reader.ReadByte();
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i + 45;
                data.GetSlotC()[i] = this.reader.ReadByte();
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i + 46;
                data.GetSlotD()[i] = this.reader.ReadByte();
                this.stream.Position = this.ComputeSectionOffset(43) + 38 * i + 26;
                data.GetSetsA().Add(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
                this.stream.Position = this.ComputeSectionOffset(43) + 38 * i + 28;
                data.GetSetsB().Add(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
                this.stream.Position = this.ComputeSectionOffset(43) + 38 * i + 30;
                data.GetSetsC().Add(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
                this.stream.Position = this.ComputeSectionOffset(43) + 38 * i + 36;
                data.GetSetsD().Add(this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader)));
                // The flag set by ApplyVersion chooses the width of fields +6 and +8: single bytes
                // in the byte-slot layout, otherwise two-byte big-endian numbers.
                if (this.isByteSlotLayout) {
                    this.stream.Position = this.ComputeSectionOffset(133) + 24 * i + 6;
                    data.GetSlotF()[i] = this.reader.ReadByte();
                    this.stream.Position = this.ComputeSectionOffset(133) + 24 * i + 8;
                    data.GetSlotG()[i] = this.reader.ReadByte();
                } else {
                    this.stream.Position = this.ComputeSectionOffset(133) + 24 * i + 6;
                    data.GetSlotF()[i] = this.ReadPackedBits(SaveDataReader.ReadExact(2, this.reader));
                    this.stream.Position = this.ComputeSectionOffset(133) + 24 * i + 8;
                    data.GetSlotG()[i] = this.ReadPackedBits(SaveDataReader.ReadExact(2, this.reader));
                }
                this.stream.Position = this.ComputeSectionOffset(109) + i;
                data.GetSlotA()[i] = this.reader.ReadByte();
            }
        } catch (System.IO.EndOfStreamException) {
            throw;
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114378596), ex);
        }
    }
    /// <summary>
    /// Reads five flag words per slot from the same 52-byte records as ReadSlotRecords, at +16,
    /// +18, +20, +34 and +36.
    /// </summary>
    public void ReadListRecords(DetectorStateBuffer buffer) {
        try {
            for (int i = 0; i < buffer.GetSlotCount(); i++) {
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i + 16;
                byte[] upperBytes = SaveDataReader.ReadExact(2, this.reader);
                buffer.GetUpperMasks().Add(this.ToBoolArray(upperBytes));
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i + 18;
                byte[] middleBytes = SaveDataReader.ReadExact(2, this.reader);
                buffer.GetMiddleMasks().Add(this.ToBoolArray(middleBytes));
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i + 20;
                byte[] lowerBytes = SaveDataReader.ReadExact(2, this.reader);
                buffer.GetLowerMasks().Add(this.ToBoolArray(lowerBytes));
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i + 34;
                byte[] leftBytes = SaveDataReader.ReadExact(2, this.reader);
                buffer.GetLeftMasks().Add(this.ToBoolArray(leftBytes));
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i + 36;
                byte[] rightBytes = SaveDataReader.ReadExact(2, this.reader);
                buffer.GetRightMasks().Add(this.ToBoolArray(rightBytes));
            }
        } catch (System.IO.EndOfStreamException) {
            throw;
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114374822), ex);
        }
    }
    /// <summary>
    /// Reads ten signal entries. Any read failure propagates as raised, because this method has no
    /// try/catch.
    /// </summary>
    public void ReadFlagRecords(SignalBuffers signals) {
        this.stream.Position = this.ComputeSectionOffset(0) - this.headerOffset + 256 + 96;
        // The offset flag word sits at header page 1 plus 96 (byte 609); the active word sits at
        // byte 1733 in page 5.
        bool[] offsetFlags = this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader));
        this.stream.Position = this.ComputeSectionOffset(5) - this.headerOffset + 196;
        bool[] activeFlags = this.ToBoolArray(SaveDataReader.ReadExact(2, this.reader));
        for (int i = 0; i < 10; i++) {
            // Entries 0–6 are 38-byte records in section 43, and entries 7–9 start over at the
            // beginning of section 44. Example: i = 8 reads at section 44 + 38.
            int section = (i < 7) ? 43 : 44;
            int first = (i < 7) ? 0 : 7;
            signals.GetOffsets()[i] = (offsetFlags[i] ? 1 : 0);
            // Three runs of ten Int16 ids in header page 1, at 695, 715 and 735.
            this.stream.Position = this.ComputeSectionOffset(1) - this.headerOffset + 182 + 2 * i;
            signals.GetStartIds()[i] = this.reader.ReadInt16();
            this.stream.Position = this.ComputeSectionOffset(1) - this.headerOffset + 202 + 2 * i;
            signals.GetEndIds()[i] = this.reader.ReadInt16();
            this.stream.Position = this.ComputeSectionOffset(1) - this.headerOffset + 222 + 2 * i;
            signals.GetMiddleIds()[i] = this.reader.ReadInt16();
            this.stream.Position = this.ComputeSectionOffset(section) + 38 * (i - first) + 20;
            signals.GetSpeeds()[i] = this.reader.ReadByte();
            this.stream.Position = this.ComputeSectionOffset(section) + 38 * (i - first) + 21;
            signals.GetVolumes()[i] = this.reader.ReadByte();
            this.stream.Position = this.ComputeSectionOffset(section) + 38 * (i - first) + 24;
            signals.GetOccupancies()[i] = this.reader.ReadByte();
            // Counts are Int16 values starting at 1735, right after the active word.
            this.stream.Position = this.ComputeSectionOffset(5) - this.headerOffset + 198 + 2 * i;
            signals.GetCounts()[i] = this.reader.ReadInt16();
            signals.GetActive()[i] = activeFlags[i];
        }
    }
    /// <summary>
    /// Reads up to data.GetSizeLimit() entries from the 52-byte section 40 records: words at +0,
    /// +2, +4, +8, +10 and +12, order at +47 and offset at +48.
    /// </summary>
    public void ReadItemRecords(PhaseMatrixData data) {
        try {
            for (int i = 0; i < data.GetSizeLimit(); i++) {
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i + 47;
                data.GetOrderIndices()[i] = this.reader.ReadByte();
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i;
                byte[] leftBytes = SaveDataReader.ReadExact(2, this.reader);
                data.GetLeftSets().Add(this.ToBoolArray(leftBytes));
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i + 2;
                byte[] rightBytes = SaveDataReader.ReadExact(2, this.reader);
                data.GetRightSets().Add(this.ToBoolArray(rightBytes));
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i + 4;
                byte[] thirdBytes = SaveDataReader.ReadExact(2, this.reader);
                data.GetThirdSets().Add(this.ToBoolArray(thirdBytes));
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i + 48;
                data.GetOffsets()[i] = this.reader.ReadByte();
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i + 8;
                byte[] sourceBytes = SaveDataReader.ReadExact(2, this.reader);
                data.GetSourceSets().Add(this.ToBoolArray(sourceBytes));
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i + 10;
                byte[] targetBytes = SaveDataReader.ReadExact(2, this.reader);
                data.GetTargetSets().Add(this.ToBoolArray(targetBytes));
                this.stream.Position = this.ComputeSectionOffset(40) + 52 * i + 12;
                byte[] mergedBytes = SaveDataReader.ReadExact(2, this.reader);
                data.GetMergedSets().Add(this.ToBoolArray(mergedBytes));
            }
        } catch (System.IO.EndOfStreamException) {
            throw;
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114374882), ex);
        }
    }
    /// <summary>
    /// Reads eight timing entries, four 52-byte records per section from section 52, plus 36-byte
    /// records from section 121 and extended Int16 signal indices at 614 + 2i.
    /// </summary>
    public void ReadChannelSets(SignalTimingBuffers timing) {
        try {
            for (int i = 0; i < 8; i++) {
                bool readExtended = this.readExtendedBlocks;
                if (readExtended) {
                    this.stream.Position = this.ComputeSectionOffset(1) - this.headerOffset + 101 + 2 * i;
                    timing.SignalIndices()[i] = this.reader.ReadInt16();
                }
                // Record layout: +0 blocked, +6 permitted, +14 conflict, +18 detector id
                // (big-endian), +22 to +24 tenths, +25 phase count, +27 max green, +38 min green.
                int entry = this.ComputeSectionOffset(52 + i / 4) + 52 * (i % 4);
                this.stream.Position = entry + 22;
                timing.StartTimes()[i] = this.reader.ReadByte() / 10.0;
                this.stream.Position = entry + 23;
                timing.EndTimes()[i] = this.reader.ReadByte() / 10.0;
                this.stream.Position = entry + 24;
                timing.Durations()[i] = this.reader.ReadByte() / 10.0;
                this.stream.Position = entry + 38;
                timing.MinGreens()[i] = this.reader.ReadByte();
                this.stream.Position = entry + 27;
                timing.MaxGreens()[i] = this.reader.ReadByte();
                this.stream.Position = entry + 25;
                timing.PhaseCounts()[i] = this.reader.ReadByte();
                // Section 121 records use +19 for the queue limit and +26 for a big-endian
                // extension value; ReadRelayRecords reads +12 to +14.
                this.stream.Position = this.ComputeSectionOffset(121) + 36 * i + 19;
                timing.QueueLimits()[i] = this.reader.ReadByte();
                this.stream.Position = entry + 14;
                byte[] conflictBytes = SaveDataReader.ReadExact(2, this.reader);
                timing.ConflictMasks().Add(this.ToBoolArray(conflictBytes));
                this.stream.Position = entry;
                byte[] blockedBytes = SaveDataReader.ReadExact(2, this.reader);
                timing.BlockedMasks().Add(this.ToBoolArray(blockedBytes));
                this.stream.Position = entry + 6;
                byte[] permittedBytes = SaveDataReader.ReadExact(2, this.reader);
                timing.PermittedMasks().Add(this.ToBoolArray(permittedBytes));
                this.stream.Position = entry + 18;
                timing.DetectorIds()[i] = this.ReadPackedBits(SaveDataReader.ReadExact(2, this.reader));
                this.stream.Position = this.ComputeSectionOffset(121) + 36 * i + 26;
                timing.Extensions()[i] = this.ReadPackedBits(SaveDataReader.ReadExact(2, this.reader));
            }
        } catch (System.IO.EndOfStreamException) {
            throw;
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114374699), ex);
        }
    }
    /// <summary>
    /// Reads the words at +2 and +4 and the bytes at +36 and +39 of the same section 52–53 timing
    /// records used by ReadChannelSets.
    /// </summary>
    public void ReadMeterRecords(Matrix2 meters) {
        try {
            for (int i = 0; i < 8; i++) {
                int entry = this.ComputeSectionOffset(52 + i / 4) + 52 * (i % 4);
                this.stream.Position = entry + 2;
                byte[] firstBytes = SaveDataReader.ReadExact(2, this.reader);
                meters.GetFirstMasks().Add(this.ToBoolArray(firstBytes));
                this.stream.Position = entry + 4;
                byte[] secondBytes = SaveDataReader.ReadExact(2, this.reader);
                meters.GetSecondMasks().Add(this.ToBoolArray(secondBytes));
                this.stream.Position = entry + 36;
                meters.GetFirstValues()[i] = this.reader.ReadByte();
                this.stream.Position = entry + 39;
                meters.GetSecondValues()[i] = this.reader.ReadByte();
            }
        } catch (System.IO.EndOfStreamException) {
            throw;
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114374771), ex);
        }
    }
    /// <summary>
    /// Reads words at +10 and +12 of the timing records, and bytes +12 (index), +13 (limit) and +14
    /// (level) of the 36-byte section 121 records.
    /// </summary>
    public void ReadRelayRecords(SignalGrid grid) {
        try {
            for (int i = 0; i < 8; i++) {
                int entry = this.ComputeSectionOffset(52 + i / 4) + 52 * (i % 4);
                this.stream.Position = entry + 10;
                byte[] occupancyBytes = SaveDataReader.ReadExact(2, this.reader);
                grid.Occupancy().Add(this.ToBoolArray(occupancyBytes));
                this.stream.Position = entry + 12;
                byte[] reservationBytes = SaveDataReader.ReadExact(2, this.reader);
                grid.Reservations().Add(this.ToBoolArray(reservationBytes));
                this.stream.Position = this.ComputeSectionOffset(121) + 36 * i + 13;
                grid.Limits()[i] = this.reader.ReadByte();
                this.stream.Position = this.ComputeSectionOffset(121) + 36 * i + 14;
                grid.Levels()[i] = this.reader.ReadByte();
                this.stream.Position = this.ComputeSectionOffset(121) + 36 * i + 12;
                grid.Indices()[i] = this.reader.ReadByte();
            }
        } catch (System.IO.EndOfStreamException) {
            throw;
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114375046), ex);
        }
    }
    /// <summary>
    /// Reads eight phase profiles from 16-byte records in section 110, with delays and stop counts
    /// from section 154 and link ids from header page 1.
    /// </summary>
    public void ReadProfileRecords(PhaseStateBuffer phases) {
        try {
            this.stream.Position = this.ComputeSectionOffset(1) - this.headerOffset + 100;
            // A single byte at 613 expands to eight flags, one for each phase, stored as 1 or 0.
            bool[] activeFlags = this.ToBoolArrayCounted(SaveDataReader.ReadExact(1, this.reader), 1);
            for (int i = 0; i < 8; i++) {
                phases.GetActiveFlags()[i] = (activeFlags[i] ? 1 : 0);
                int entry = this.ComputeSectionOffset(110) + 16 * i;
                this.stream.Position = entry + 2;
                byte[] upperBytes = SaveDataReader.ReadExact(2, this.reader);
                phases.GetUpperFlags().Add(this.ToBoolArray(upperBytes));
                this.stream.Position = entry + 1;
                // The middle and lower flags are single bytes, so each gives eight flags instead
                // of sixteen.
                byte[] middleBytes = SaveDataReader.ReadExact(1, this.reader);
                phases.GetMiddleFlags().Add(this.ToBoolArrayCounted(middleBytes, 1));
                this.stream.Position = entry + 14;
                byte[] lowerBytes = SaveDataReader.ReadExact(1, this.reader);
                phases.GetLowerFlags().Add(this.ToBoolArrayCounted(lowerBytes, 1));
                this.stream.Position = entry + 8;
                phases.GetGreenSeconds()[i] = this.reader.ReadByte() / 10.0;
                this.stream.Position = entry + 9;
                phases.GetClearSeconds()[i] = this.reader.ReadByte() / 10.0;
                this.stream.Position = entry + 11;
                phases.TravelTime[i] = this.reader.ReadByte();
                this.stream.Position = entry + 13;
                phases.GetTravelTimes()[i] = this.reader.ReadByte();
                this.stream.Position = entry + 4;
                byte[] countBytes = SaveDataReader.ReadExact(2, this.reader);
                phases.GetCounts()[i] = this.ReadPackedBits(countBytes);
                this.stream.Position = entry + 15;
                phases.GetQueueLengths()[i] = this.reader.ReadByte();
                // Section 154 holds delays at +8 and stop counts at +40 on a 4-byte stride;
                // ReadTimingRecord reads +0 and +2 of the same section.
                this.stream.Position = this.ComputeSectionOffset(154) + 8 + 4 * i;
                phases.GetDelays()[i] = this.reader.ReadByte();
                this.stream.Position = this.ComputeSectionOffset(154) + 40 + 4 * i;
                phases.GetStopCounts()[i] = this.reader.ReadByte();
                // Four runs of eight Int16 values at 630, 646, 662 and 678, followed by the
                // enabled byte at 694.
                this.stream.Position = this.ComputeSectionOffset(1) - this.headerOffset + 117 + 2 * i;
                phases.GetSpillbacks()[i] = this.reader.ReadInt16();
                this.stream.Position = this.ComputeSectionOffset(1) - this.headerOffset + 133 + 2 * i;
                phases.GetFirstLinkIds()[i] = this.reader.ReadInt16();
                this.stream.Position = this.ComputeSectionOffset(1) - this.headerOffset + 149 + 2 * i;
                phases.GetSecondLinkIds()[i] = this.reader.ReadInt16();
                this.stream.Position = this.ComputeSectionOffset(1) - this.headerOffset + 165 + 2 * i;
                phases.GetThirdLinkIds()[i] = this.reader.ReadInt16();
            }
            this.stream.Position = this.ComputeSectionOffset(1) - this.headerOffset + 181;
            byte[] enabledBytes = SaveDataReader.ReadExact(1, this.reader);
            phases.SetEnabled(this.ToBoolArrayCounted(enabledBytes, 1));
        } catch (System.IO.EndOfStreamException) {
            throw;
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114375117), ex);
        }
    }
    /// <summary>
    /// Reads sixteen single-byte levels from the start of section 135; ReadTimingRecord reads byte
    /// 16 of the same section.
    /// </summary>
    public void ReadLevelRecords(IntArrayBuffer levels) {
        try {
            for (int i = 0; i < 16; i++) {
                this.stream.Position = this.ComputeSectionOffset(135) + i;
                levels.GetValues()[i] = this.reader.ReadByte();
            }
        } catch (System.IO.EndOfStreamException) {
            throw;
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114374932), ex);
        }
    }
    /// <summary>
    /// Walks the eight 94-byte layout records from section 82: bytes 0–15 feed Counts, bytes 32–47
    /// feed Totals, and the word at +48 goes to Flags.
    /// </summary>
    public void ReadGroupRecords(FlowArrays flows) {
        try {
            for (int i = 0; i < 8; i++) {
                int entry = this.ComputeSectionOffset(82 + i / 2) + i % 2 * 94;
                for (int j = 0; j < 16; j++) {
                    this.stream.Position = entry + j;
                    flows.Counts()[j] = this.reader.ReadByte();
                    this.stream.Position = entry + j + 32;
                    flows.Totals()[j] = this.reader.ReadByte();
                }
                this.stream.Position = entry + 48;
                byte[] flagBytes = SaveDataReader.ReadExact(2, this.reader);
                flows.Flags(this.ToBoolArray(flagBytes));
            }
        } catch (System.IO.EndOfStreamException) {
            throw;
        } catch (System.Exception ex) {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114375004), ex);
        }
    }
    /// <summary>
    /// Has no try/catch, so a read past the end of the data propagates as EndOfStreamException.
    /// </summary>
    public void ReadTimingRecord(CounterBuffers counters) {
        int section = this.ComputeSectionOffset(154);
        this.stream.Position = section;
        counters.SetHits(this.reader.ReadByte());
        this.stream.Position = section + 2;
        counters.SetMisses(this.reader.ReadByte());
        this.stream.Position = this.ComputeSectionOffset(135) + 16;
        // Bytes holding a single set bit become a 1-based bit number through MapIndexFlag.
        // Example: 8 gives 4, and 0 or 3 gives 0.
        counters.SetErrors(this.MapIndexFlag(this.reader.ReadByte()));
        this.stream.Position = this.ComputeSectionOffset(82) + 71;
        counters.SetRetries(this.MapIndexFlag(this.reader.ReadByte()));
    }
    /// <summary>
    /// Reads header page 6 from byte 1793: sixteen Int32 starts at +64, single-byte ends at +128
    /// and durations at +144, and sixteen Int16 indices at +160.
    /// </summary>
    public void ReadIndexTable(SignalIndexBuffers indexes) {
        int section = this.ComputeSectionOffset(6) - this.headerOffset;
        for (int i = 0; i < 16; i++) {
            this.stream.Position = section + 64 + 4 * i;
            indexes.Starts()[i] = this.reader.ReadInt32();
            this.stream.Position = section + 128 + i;
            indexes.Ends()[i] = this.reader.ReadByte();
            this.stream.Position = section + 144 + i;
            indexes.Durations()[i] = this.reader.ReadByte();
            this.stream.Position = section + 160 + 2 * i;
            indexes.Index[i] = this.reader.ReadInt16();
        }
    }
    /// <summary>
    /// Example: section 0 maps to 2305 and section 40 to 12545. No range check is made; a section
    /// past the data ends up as an EndOfStreamException on the next read.
    /// </summary>
    public int ComputeSectionOffset(int section) {
        return this.headerOffset + 1 + 256 + section * 256;
    }
    /// <summary>
    /// Two-byte words become 16 flags in big-endian bit order: flags[k] is bit k of bytes[0]·256 +
    /// bytes[1].
    /// </summary>
    public bool[] ToBoolArray(byte[] bytes) {
        return this.ToBoolArrayCounted(bytes, 2);
    }
    /// <summary>
    /// Returns rows × bytesPerRow·8 flags. Each row takes bytesPerRow bytes in order, the first
    /// byte supplying the highest columns. With two bytes per row, column k is bit k of the row's
    /// big-endian 16-bit word, as in ToBoolArray.
    /// </summary>
    public bool[,] ToBoolMatrix(byte[] bytes, int rows, int bytesPerRow) {
        bool[,] matrix = new bool[rows, bytesPerRow * 8];
        for (int i = 0; i < rows; i++) {
            int remaining = bytesPerRow;
            while (remaining > 0) {
                for (int j = 0; j < 8; j++) {
                    // Example with two bytes per row: at remaining = 2 the row's first byte is
                    // read and bit 7 lands in column 15; at remaining = 1 the second byte fills
                    // columns 7 down to 0.
                    matrix[i, 8 * remaining - (j + 1)] = ((bytes[i * bytesPerRow + bytesPerRow - remaining] & (byte)System.Math.Pow(2.0, 7 - j)) != 0);
                }
                remaining--;
            }
        }
        return matrix;
    }
    /// <summary>
    /// Returns 8·count flags from the first count bytes. Example with count 2 and bytes {0x80,
    /// 0x01}: flags[0] is set from bit 0 of the second byte, and flags[15] is set from bit 7 of the
    /// first. Fewer than count bytes throws IndexOutOfRangeException.
    /// </summary>
    public bool[] ToBoolArrayCounted(byte[] bytes, int count) {
        bool[] flags = new bool[8 * count];
        for (int i = 0; i < count; i++) {
            for (int j = 7; j >= 0; j--) {
                // Byte i fills flags 8·(count − 1 − i) to that + 7, so the last byte fills the
                // lowest flags.
                flags[8 * (count - (i + 1)) + j] = ((bytes[i] & (byte)System.Math.Pow(2.0, j)) != 0);
            }
        }
        return flags;
    }
    /// <summary>
    /// Reads the next 7-bit value of a stream packed from the most significant bit down, and
    /// returns it divided by ten. bit counts 0, 7, 6, …, 1 and back to 0, so eight calls use seven
    /// bytes. Example: bytes 0xAB, 0xCD give 85 → 8.5 and then 64 + 51 = 115 → 11.5.
    /// </summary>
    public double ReadPackedTenth(ref byte current, ref int position, ref int bit) {
        bool isFirst = bit == 0;
        double result;
        // bit 0 means a byte boundary: load the byte at position and take its top seven bits.
        if (isFirst) {
            this.reader.BaseStream.Position = position;
            current = this.reader.ReadByte();
            bit = (bit + 7) % 8;
            result = (current >> 1) / 10.0;
        } else {
            // At bit 1 the value is the low seven bits of the byte already loaded. Position moves
            // on without a read, so the next call, at bit 0, loads a new byte.
            bool isLast = bit == 1;
            if (isLast) {
                this.reader.BaseStream.Position = position += 1;
                bit = (bit + 7) % 8;
                result = ((current << 1 & 255) >> 1) / 10.0;
            } else {
                int high = (current << bit & 255) >> 1;
                this.reader.BaseStream.Position = position += 1;
                current = this.reader.ReadByte();
                int low = current >> 9 - bit;
                int value = high + low;
                bit = (bit + 7) % 8;
                result = value / 10.0;
            }
        }
        return result;
    }
    /// <summary>
    /// Follows the same bit walk and state rules as ReadPackedTenth but returns the raw 0–127
    /// value.
    /// </summary>
    public int ReadPackedInt(ref byte current, ref int position, ref int bit) {
        bool isFirst = bit == 0;
        int result;
        if (isFirst) {
            this.reader.BaseStream.Position = position;
            current = this.reader.ReadByte();
            bit = (bit + 7) % 8;
            result = current >> 1;
        } else {
            bool isLast = bit == 1;
            if (isLast) {
                this.reader.BaseStream.Position = position += 1;
                bit = (bit + 7) % 8;
                result = ((current << 1 & 255) >> 1);
            } else {
                int high = (current << bit & 255) >> 1;
                this.reader.BaseStream.Position = position += 1;
                current = this.reader.ReadByte();
                int low = current >> 9 - bit;
                int value = high + low;
                bit = (bit + 7) % 8;
                result = value;
            }
        }
        return result;
    }
    /// <summary>
    /// Maps 0 to 0 and 2^(n−1) to n for n from 1 to 9. Any other value, including bytes with more
    /// than one bit set, maps to 0, the same result as 0 itself.
    /// </summary>
    public int MapIndexFlag(int flag) {
        int result;
        switch (flag) {
            case 0:
                result = 0;
                break;
            case 1:
                result = 1;
                break;
            case 2:
                result = 2;
                break;
            case 4:
                result = 3;
                break;
            case 8:
                result = 4;
                break;
            case 16:
                result = 5;
                break;
            case 32:
                result = 6;
                break;
            case 64:
                result = 7;
                break;
            case 128:
                result = 8;
                break;
            case 256:
                result = 9;
                break;
            default:
                result = 0;
                break;
        }
        return result;
    }
    /// <summary>
    /// Returns bytes[0]·256 + bytes[1], so the first byte is the high byte. Example: {0x01, 0x02}
    /// gives 258. Results range from 0 to 65535.
    /// </summary>
    public int ReadPackedBits(byte[] bytes) {
        int value = 0;
        for (int i = 0; i < 8; i++) {
            bool isSet = (bytes[0] & (byte)System.Math.Pow(2.0, i)) != 0;
            if (isSet) {
                value += (int)System.Math.Pow(2.0, i + 8);
            }
        }
        for (int j = 0; j < 8; j++) {
            bool isSet = (bytes[1] & (byte)System.Math.Pow(2.0, j)) != 0;
            if (isSet) {
                value += (int)System.Math.Pow(2.0, j);
            }
        }
        return value;
    }
}
