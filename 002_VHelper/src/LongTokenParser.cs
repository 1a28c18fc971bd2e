public sealed class LongTokenParser
{
}
