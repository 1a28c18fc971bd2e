/*
 * One cell of a corridor demand matrix grid: its matrix position, origin and destination zones, kind
 * (demand, sum or target), value and lock. Its background shows the kind, the lock, or the value
 * shaded against the matrix maximum.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using CorridorEditor;

internal sealed class MatrixCell : INotifyPropertyChanged
{
    private double? value;
    private bool isLocked;
    private double maximum;
    private Brush background;

    public MatrixCell(int matrixRow, int matrixColumn, string originZone, string destinationZone, VolumeMeasure kind, double value, bool isLocked)
    {
        MatrixRow = matrixRow;
        MatrixColumn = matrixColumn;
        OriginZone = originZone;
        DestinationZone = destinationZone;
        Kind = kind;
        this.value = value;
        this.isLocked = isLocked;
        UpdateBackground();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public int MatrixRow { get; private set; }

    public int MatrixColumn { get; private set; }

    public string OriginZone { get; private set; }

    public string DestinationZone { get; private set; }

    public VolumeMeasure Kind { get; private set; }

    public double? Value
    {
        get { return value; }
        set
        {
            if (this.value.GetValueOrDefault() != value.GetValueOrDefault() || this.value.HasValue != value.HasValue)
            {
                this.value = value;
                OnPropertyChanged("Value");
                UpdateBackground();
            }
        }
    }

    public bool IsLocked
    {
        get { return isLocked; }
        set
        {
            if (isLocked != value)
            {
                isLocked = value;
                OnPropertyChanged("IsLocked");
                UpdateBackground();
            }
        }
    }

    public Brush Background
    {
        get { return background; }
        private set
        {
            if (background != value)
            {
                background = value;
                OnPropertyChanged("Background");
            }
        }
    }

    /// <summary>Sets the matrix maximum the value is shaded against.</summary>
    public void ApplyMaxValue(double maxValue)
    {
        if (maximum != maxValue)
        {
            maximum = maxValue;
            UpdateBackground();
        }
    }

    private void UpdateBackground()
    {
        if (Kind == VolumeMeasure.Sum)
        {
            Background = Brushes.Ivory;
            return;
        }
        if (Kind == VolumeMeasure.Target)
        {
            Background = Brushes.LightBlue;
            return;
        }
        if (IsLocked)
        {
            Background = Brushes.Red;
            return;
        }
        // The value as a share of the maximum, 0..1, blends WhiteSmoke toward DarkGreen.
        double ratio = maximum > 0.0 && Value.HasValue ? Math.Max(0.0, Math.Min(1.0, Value.Value / maximum)) : 0.0;
        Color from = Colors.WhiteSmoke;
        Color to = Colors.DarkGreen;
        SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(Blend(from.R, to.R, ratio), Blend(from.G, to.G, ratio), Blend(from.B, to.B, ratio)));
        brush.Freeze();
        Background = brush;
    }

    private static byte Blend(byte start, byte end, double ratio)
    {
        return (byte)Math.Round(start + (end - start) * ratio);
    }

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
