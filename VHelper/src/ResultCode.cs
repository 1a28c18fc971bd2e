/// <summary>
/// The kind of result an operation produced, which decides the map labels it belongs to. None is
/// the default an error result keeps, and no labels belong to it.
/// </summary>
internal enum ResultCode
{
    None,
    Node,
    QueueCounter,
    DataCollection,
    Link,
    TravelTime,
}
