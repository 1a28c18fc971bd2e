/*
 * Immutable agency entry whose id, name, guide link and source note are set once in the
 * constructor and exposed as get-only properties.
 */
namespace VHelper
{
    internal sealed class DrivingBehaviorAgency
    {
        public DrivingBehaviorAgency(string id, string name, string guideUrl, string sourceNote)
        {
            Id = id;
            Name = name;
            GuideUrl = guideUrl;
            SourceNote = sourceNote;
        }
        public string Id { get; }
        public string Name { get; }
        public string GuideUrl { get; }
        public string SourceNote { get; }
    }
}
