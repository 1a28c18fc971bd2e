/*
 * Carries a network, a VHelperFile, a file name and an overwrite flag together as one object; it
 * has no behaviour of its own.
 */
using VHelper;

internal sealed class NetworkImportSettings
{
    internal VISSIMNetwork network;

    internal VHelperFile vhelperFile;

    internal string fileName;

    internal bool overwrite;
}
