/*
 * Root of a ring-barrier controller data file: the JSON object that holds the Controller section.
 */
namespace VHelper
{
    public partial class PRBC
    {
        public PRBC() { }
        public Controller Controller { get; set; }
    }
}
