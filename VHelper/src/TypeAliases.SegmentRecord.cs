// An alias in its own file, so it builds once its target does.
global using SegmentRecord = LaneSegment; // a reduced speed area: NetworkLoader.InpReader adds it to network.RSAs (Dictionary<long, LaneSegment> in VISSIMNetwork.Import) with ID/Name/LinkID/LaneID/Position/Length/StartTime/EndTime
