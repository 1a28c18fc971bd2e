// An alias in its own file, so it builds once its target does.
global using OsmDataFile = CompressedPackage; // a stored OSM data package: OsmGeoSource.ReadGeos(OsmDataFile) reads the packages OsmFileSource.LoadFromSources takes as CompressedPackage (stream of its payload, PBF or XML by its content type)
