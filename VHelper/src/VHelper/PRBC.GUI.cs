/*
 * The data file's GUI section beside its Controller section: the sequence presentation's signal
 * group offsets, which the mapper's sequence builder reads (RbcControllerMapper.BuildRbcSequences).
 */
namespace VHelper
{
    public partial class PRBC
    {
        public GUI GUI { get; set; }
    }
}
