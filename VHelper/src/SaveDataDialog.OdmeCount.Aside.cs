// Moved aside unchanged from SaveDataDialog's constructor: CorridorODMEResultRecord has no member
// TemplateFalse, and no member of it can be told to be that flag. Out of the build.
using System.Linq;
using VHelper;

internal sealed partial class SaveDataDialog
{
    partial void CountOdmeResults(VHelperFile vHelperFile, ref int odmeCount)
    {
        odmeCount = vHelperFile?.CorridorODMEResults?.Count(static a => !a.TemplateFalse) ?? 0;
    }
}
