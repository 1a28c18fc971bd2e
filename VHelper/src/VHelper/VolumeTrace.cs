/*
 * One contribution to a link's volume: the key of its source (a route, an input or a combined
 * pass-by volume), the volume it adds and a display name for it (empty when none is known).
 */
namespace VHelper
{
    public class VolumeTrace
    {
        public VolumeTrace(string key, double volume, string name = "")
        {
            Key = key;
            Volume = volume;
            Name = name;
        }

        public string Key { get; set; }

        public double Volume { get; set; }

        public string Name { get; set; }
    }
}
