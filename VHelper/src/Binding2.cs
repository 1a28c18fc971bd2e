/// <summary>
/// How a data-grid column built from a ColumnSpec shows and edits its value.
/// </summary>
internal enum Binding2
{
    Text,
    CheckBox,
    Badge,
    StatusBadge,
    Converted,
    Distance,
    EditableDistance,
    Editable,
    Choice,
    ReadOnly,
    Custom,
}
