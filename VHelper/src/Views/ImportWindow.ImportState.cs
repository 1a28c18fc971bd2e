/*
 * The Commit callback of ImportWindow.AddMeasurements: adds the converted measurements through the
 * editor, which records them as one undoable change.
 */
namespace Views
{
    public sealed partial class ImportWindow
    {
        private sealed partial class ImportState
        {
            public ValidationResult ApplyTo(NetworkEditor editor)
            {
                return editor.AddTravelTimeMeasurements(Measurements);
            }
        }
    }
}
