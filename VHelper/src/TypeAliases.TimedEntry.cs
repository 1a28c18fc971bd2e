// NetworkData2.Zones holds the timed boundary inputs (input id, link, start time,
// volume, composition, flag and label) that the route rewriter writes out per link, as ReplayRecord keeps them.
global using TimedEntry = ReplayRecord;
