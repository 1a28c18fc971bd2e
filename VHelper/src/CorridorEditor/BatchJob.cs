/*
 * One batch simulation request from the corridor editor: the network file, the simulator version,
 * the number of runs and random seed, an option flag and an output path.
 */
namespace CorridorEditor
{
    internal sealed class BatchJob
    {
        private readonly string filePath;
        private readonly string vissimVersion;
        private readonly int numRuns;
        private readonly int randSeed;
        private readonly bool option;
        private readonly string outputPath;

        internal BatchJob(string filePath, string vissimVersion, int numRuns, int randSeed, bool option, string outputPath)
        {
            this.filePath = filePath;
            this.vissimVersion = vissimVersion;
            this.numRuns = numRuns;
            this.randSeed = randSeed;
            this.option = option;
            this.outputPath = outputPath;
        }

        /// <summary>
        /// The network file the batch runs.
        /// </summary>
        internal string GetFilePath()
        {
            return filePath;
        }
    }
}
