/*
 * One OSM road category of the OSM import dialog: its key and category, whether it is imported, and
 * the link behaviour and display type numbers its links get (edited as text in the grid).
 */
using System.ComponentModel;
using System.Globalization;

namespace CorridorEditor
{
    internal sealed class OsmRoadImportSetting : INotifyPropertyChanged
    {
        private bool included;
        private string linkBehaviorFieldValue;
        private string displayTypeFieldValue;

        public OsmRoadImportSetting(string key, string category, bool included, int linkBehavior, int displayType)
        {
            Key = key;
            Category = category;
            this.included = included;
            linkBehaviorFieldValue = linkBehavior.ToString(CultureInfo.InvariantCulture);
            displayTypeFieldValue = displayType.ToString(CultureInfo.InvariantCulture);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Key { get; }

        public string Category { get; }

        public bool Included
        {
            get => included;
            set
            {
                if (included != value)
                {
                    included = value;
                    OnPropertyChanged(nameof(Included));
                }
            }
        }

        public string LinkBehaviorFieldValue
        {
            get => linkBehaviorFieldValue;
            set
            {
                if (linkBehaviorFieldValue != value)
                {
                    linkBehaviorFieldValue = value;
                    OnPropertyChanged(nameof(LinkBehaviorFieldValue));
                }
            }
        }

        public string DisplayTypeFieldValue
        {
            get => displayTypeFieldValue;
            set
            {
                if (displayTypeFieldValue != value)
                {
                    displayTypeFieldValue = value;
                    OnPropertyChanged(nameof(DisplayTypeFieldValue));
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
