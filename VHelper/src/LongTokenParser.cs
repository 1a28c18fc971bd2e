/// <summary>
/// Declares an empty sealed class with no fields, methods or state.
/// </summary>
public sealed class LongTokenParser
{
}
