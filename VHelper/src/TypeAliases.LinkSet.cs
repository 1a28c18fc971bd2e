// ILinkSource (Contracts.cs) reads links from a worksheet like IPathSource and IRouteSource, which take a
// WorksheetRangeBinding; LinkSet is that binding (no reader implements ILinkSource).
global using LinkSet = WorksheetRangeBinding;
