/*
 * Represents one date in a speed-data list, with its record count and corridor speed text. It also
 * holds two checkable flags, both starting true, that raise PropertyChanged only when their value
 * actually changes.
 */
using System;
using System.Globalization;
using System.Windows;

namespace VHelper
{
    internal sealed class InrixDateRow : System.ComponentModel.INotifyPropertyChanged
    {
        private bool _use = true;
        private bool _weekdayChosen = true;
        public System.DateTime Date { get; set; }
        /// <summary>
        /// Shows the short weekday and month/day in the current culture. Date has a plain setter,
        /// so a bound DateText does not refresh if Date changes later.
        /// </summary>
        public string DateText => Date.ToString("ddd MM/dd", System.Globalization.CultureInfo.CurrentCulture);
        public long Records { get; set; }
        public string CorridorSpeed { get; set; }
        public bool Use
        {
            get => _use;
            set
            {
                if (_use != value) { _use = value; Changed(nameof(Use)); }
            }
        }
        public bool WeekdayChosen
        {
            get => _weekdayChosen;
            set
            {
                if (_weekdayChosen != value) { _weekdayChosen = value; Changed(nameof(WeekdayChosen)); }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void Changed(string name)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
    }
}
