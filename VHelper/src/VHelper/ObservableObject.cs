/*
 * Provides the change-notification base the view models derive from: SetProperty stores a value
 * and raises PropertyChanged only when the default equality comparer sees a difference, and its
 * bool result lets callers chain follow-up work such as repaints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VHelper
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The caller's member name fills propertyName when it is omitted, and nothing is raised
        /// while no handler is attached.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, args);
            }
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            RaisePropertyChanged(propertyName);
        }

        protected bool SetProperty<T>(ref T store, T value, [CallerMemberName] string propertyName = null)
        {
            bool changed = !EqualityComparer<T>.Default.Equals(store, value);
            if (!changed)
            {
                return false;
            }

            store = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }
}
