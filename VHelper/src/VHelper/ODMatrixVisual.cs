/*
 * Builds the cell and row view models for a zone-to-zone matrix grid and keeps each cell's
 * background brush in step with its kind, lock state, value and maximum. Changes to Value,
 * IsLocked or the maximum all go through UpdateBackground, whose Background setter raises a change
 * event only when the brush instance differs. The maximum is pushed into each cell from outside
 * through SetMaximum, so shaded cells stay at the lightest colour until that call arrives. Rows
 * hold their cells in an observable collection and carry Sum and Target as notifying values.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;
using Views;

namespace VHelper
{
    using VolumeSource = Views.VolumeSource;

    internal sealed class ODMatrixCellViewModel : ObservableObject
    {
        private double? _value;
        private bool _isLocked;
        private double _maximum;
        private Brush _background;

        public ODMatrixCellViewModel(
            int matrixRow,
            int matrixColumn,
            string originZone,
            string destinationZone,
            VolumeSource kind,
            double? value,
            bool isLocked)
        {
            // Fields are assigned directly, so no change events fire during construction; Kind
            // must be set before UpdateBackground because the brush choice branches on it.
            MatrixRow = matrixRow;
            MatrixColumn = matrixColumn;
            OriginZone = originZone;
            DestinationZone = destinationZone;
            Kind = kind;
            _value = value;
            _isLocked = isLocked;
            UpdateBackground();
        }

        public int MatrixRow { get; private set; }

        public int MatrixColumn { get; private set; }

        public string OriginZone { get; private set; }

        public string DestinationZone { get; private set; }

        public VolumeSource Kind { get; private set; }

        public double? Value
        {
            get { return _value; }
            set
            {
                // Negative inputs are clamped to zero, so -3 is stored as 0, while null passes
                // through unchanged; the background is recomputed only when the stored value
                // actually changes.
                double? normalized = value.HasValue
                    ? Math.Max(0d, value.Value)
                    : value;

                if (SetProperty(ref _value, normalized))
                {
                    UpdateBackground();
                }
            }
        }

        public bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                if (SetProperty(ref _isLocked, value))
                {
                    UpdateBackground();
                }
            }
        }

        public Brush Background
        {
            get { return _background; }
            private set
            {
                if (_background == value)
                {
                    return;
                }

                _background = value;
                NotifyPropertyChanged(nameof(Background));
            }
        }

        public void SetMaximum(double maximum)
        {
            // Returns without repainting when the helper treats the new maximum as matching the
            // current one at tolerance 0.0001.
            if (FloatingPointExtensions.IsNearInclusive(_maximum, maximum, 0.0001, false))
            {
                return;
            }

            _maximum = maximum;
            UpdateBackground();
        }

        private void UpdateBackground()
        {
            // Sum and Target cells take fixed colours that override the lock state, and locked
            // cells override the value shade.
            if (Kind == VolumeSource.Sum)
            {
                Background = Brushes.Ivory;
                return;
            }

            if (Kind == VolumeSource.Target)
            {
                Background = Brushes.LightBlue;
                return;
            }

            if (IsLocked)
            {
                Background = Brushes.MistyRose;
                return;
            }

            // A zero or negative maximum, or a null value, gives ratio 0 and so WhiteSmoke; value
            // 50 with maximum 200 gives 0.25, and red becomes 245 + (44 - 245) * 0.25 = 194.75,
            // rounded to 195.
            double ratio = !(_maximum <= 0d) && Value.HasValue
                ? Math.Max(0d, Math.Min(1d, Value.Value / _maximum))
                : 0d;

            Color start = Colors.WhiteSmoke;
            Color end = Color.FromRgb(0x2C, 0x8E, 0x54);

            Color current = Color.FromRgb(
                Interpolate(start.R, end.R, ratio),
                Interpolate(start.G, end.G, ratio),
                Interpolate(start.B, end.B, ratio));

            SolidColorBrush brush = new SolidColorBrush(current);
            brush.Freeze();
            Background = brush;
        }

        private static byte Interpolate(byte start, byte end, double ratio)
        {
            // The bytes widen to int, so a negative difference works, and a ratio within 0..1
            // keeps the result between the two channel values.
            return (byte)Math.Round(start + (end - start) * ratio);
        }
    }

    internal sealed class ODMatrixRowViewModel : ObservableObject
    {
        private double? _sum;
        private double? _target;

        public ODMatrixRowViewModel(int matrixRow, string originLabel, bool isDemandRow)
        {
            MatrixRow = matrixRow;
            OriginLabel = originLabel;
            IsDemandRow = isDemandRow;
            Cells = new ObservableCollection<ODMatrixCellViewModel>();
        }

        public int MatrixRow { get; private set; }

        public string OriginLabel { get; private set; }

        public bool IsDemandRow { get; private set; }

        public ObservableCollection<ODMatrixCellViewModel> Cells { get; private set; }

        public double? Sum
        {
            get { return _sum; }
            set { SetProperty(ref _sum, value); }
        }

        public double? Target
        {
            get { return _target; }
            set { SetProperty(ref _target, value); }
        }
    }
}
