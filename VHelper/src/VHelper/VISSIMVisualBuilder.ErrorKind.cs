namespace VHelper
{
    public partial class VISSIMVisualBuilder
    {
        /// <summary>
        /// The kind of a simulation run error marker. Each kind has its own marker shape, so the
        /// shape names stand for the same values: a core fault is a square, a main warning a
        /// diamond, a model warning a triangle and a driver warning a circle.
        /// </summary>
        internal enum ErrorKind
        {
            CoreFault,
            MainWarning,
            ModelWarning,
            DriverWarning,
            Square = CoreFault,
            Diamond = MainWarning,
            Triangle = ModelWarning
        }
    }
}
