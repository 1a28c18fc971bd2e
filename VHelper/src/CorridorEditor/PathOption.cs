/*
 * One choice of a corridor path list: the path id (null for the empty choice) and the name shown.
 */
using System.ComponentModel;

namespace CorridorEditor
{
    public sealed class PathOption : INotifyPropertyChanged
    {
        private string name;

        public PathOption(int? pathId, string name)
        {
            PathId = pathId;
            this.name = name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int? PathId { get; }

        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
                }
            }
        }
    }
}
