/// <summary>
/// Two public, unchecked path strings, both null until assigned.
/// </summary>
internal sealed class TextPair
{
    public string sourcePath;

    public string targetPath;
}
