/*
 * Members of the speed heatmap window whose bodies were lost and that its code settles: the chosen
 * time window read from the two time combos, and the background read of a speed file with its
 * completion step on the UI thread.
 */
using System.Threading.Tasks;
using VHelper;

internal sealed partial class SpeedHeatmapWindow
{
    /// <summary>The minute tag of the selected start item, or 0 when none is selected.</summary>
    private int SelectedStartMinute => GetSelectedTag<int>(StartTimeComboBox);

    /// <summary>The minute tag of the selected end item, or 0 when none is selected.</summary>
    private int SelectedEndMinute => GetSelectedTag<int>(EndTimeComboBox);

    private sealed partial class FileLoadContext
    {
        /// <summary>
        /// Runs on the thread pool: reads the file's statistics for this load's segment labels.
        /// </summary>
        internal ModelSettings LoadStatistics()
        {
            return SpeedDataReader.ReadStatisticsFile(FilePath, SegmentPaths, Cancellation.Token);
        }

        /// <summary>
        /// Runs on the UI thread after the read. A load that a newer one has cancelled changes
        /// nothing; a failed read shows its message; otherwise the statistics are cached under this
        /// load's key and applied as on a cache hit.
        /// </summary>
        internal void CompleteLoad(Task<ModelSettings> loading)
        {
            if (Cancellation.IsCancellationRequested || loading.IsCanceled)
            {
                return;
            }
            if (loading.IsFaulted)
            {
                Host.CsvStatusTextBlock.Text = "Could not read " + System.IO.Path.GetFileName(FilePath) + ": " + loading.Exception.GetBaseException().Message;
                return;
            }
            ModelSettings settings = loading.Result;
            if (settings == null)
            {
                Host.CsvStatusTextBlock.Text = "No speed data was found in " + System.IO.Path.GetFileName(FilePath) + ".";
                return;
            }
            Host.settingsCache[CacheKey] = settings;
            Host.loadedSettings = settings;
            Host.pathSegments = InrixSpeedHeatmapData.FindPathSegments(Host.vissimNetwork, Host.linkSequence, Host.vHelperFile, settings.GetMeasurements().Keys);
            Host.UpdateFilterReadiness();
        }
    }
}
