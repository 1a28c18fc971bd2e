/*
 * Pairs a fixed string value with a selection flag and raises PropertyChanged when the flag
 * changes, so bound views can follow it.
 */
using System;
using System.ComponentModel;

public sealed class SelectableItem : INotifyPropertyChanged
{
		private Boolean isSelected;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private string value;

		public string Value
		{
			get
			{
				return this.value;
			}
			private set
			{
				this.value = value;
			}
		}

		public Boolean IsSelected
		{
			get
			{
				return this.isSelected;
			}
			set
			{
				// The event fires only on an actual change; the constructor sets the field
				// directly, so no event is raised at construction.
				if (this.isSelected != value)
				{
					this.isSelected = value;
					this.OnPropertyChanged(StringTable.Lookup(114478933));
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			// The handler is copied to a local before the null check, so a handler removed in
			// between cannot cause a null invocation.
			PropertyChangedEventHandler propertyChangedEventHandler = this.PropertyChanged;
			Boolean flag = propertyChangedEventHandler != null;
			if (flag)
			{
				propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public SelectableItem(string value, Boolean isSelected)
		{
			this.Value = value;
			this.isSelected = isSelected;
		}
}
