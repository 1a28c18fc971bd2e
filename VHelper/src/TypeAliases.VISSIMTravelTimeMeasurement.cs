// Global alias (its target is not in the build yet; this file builds once it is).
// Travel time measurement (ID, Start/EndLinkID, Start/EndLinkPos, Cumulative*LinkPos) = VHelper.TravelTimeMeasurement.
global using VISSIMTravelTimeMeasurement = VHelper.TravelTimeMeasurement;
