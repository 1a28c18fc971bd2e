/*
 * One evaluation's row in the network's evaluation settings: whether it is on, its window and
 * interval as display text and as seconds, and notes such as a warning about the simulation period.
 */
namespace VHelper
{
    public sealed class EvaluationSetting
    {
        private int fromSeconds;
        private int toSeconds;
        private int intervalSeconds;

        public string Name { get; set; }

        public bool IsEnabled { get; set; }

        public string Status => IsEnabled ? "on" : "off";

        public string From { get; set; }

        public string To { get; set; }

        public string Interval { get; set; }

        public string Notes { get; set; }

        public int GetFromSeconds() => fromSeconds;

        public void SetFromSeconds(int value) => fromSeconds = value;

        public int GetToSeconds() => toSeconds;

        public void SetToSeconds(int value) => toSeconds = value;

        public int GetIntervalSeconds() => intervalSeconds;

        public void SetIntervalSeconds(int value) => intervalSeconds = value;
    }
}
