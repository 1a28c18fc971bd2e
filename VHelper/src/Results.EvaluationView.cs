/*
 * The result stages as the evaluation page runs them: one stage's file handler filling a network's
 * own result tables from the results databases in its output folder.
 */
using VHelper;

internal static partial class ResultProcessor
{
    internal static ErrorResult LoadLinkResults(VISSIMNetwork network, string folder, VHelperFile file)
    {
        return DelegateCache.Instance.Stage1File(network.Results, folder, file);
    }

    internal static ErrorResult LoadNodeResults(VISSIMNetwork network, string folder)
    {
        return DelegateCache.Instance.Stage2File(network.Results, folder, null);
    }

    internal static ErrorResult LoadQueueCounterResults(VISSIMNetwork network, string folder)
    {
        return DelegateCache.Instance.Stage3File(network.Results, folder, null);
    }

    internal static ErrorResult LoadTravelTimeResults(VISSIMNetwork network, string folder)
    {
        return DelegateCache.Instance.Stage4File(network.Results, folder, null);
    }

    internal static ErrorResult LoadDataCollectionResults(VISSIMNetwork network, string folder, VHelperFile file)
    {
        return DelegateCache.Instance.Stage5File(network.Results, folder, file);
    }
}
