// An alias in its own file, so it builds once its target does.
global using DistributionRowBase = UsageRowBase; // the base-data row interface (ID, UsedBy, Usage): DistanceDistributionRow and DisplayTypeRow implement it where their siblings SpeedDistributionRow and TimeDistributionRow implement UsageRowBase
