/// <summary>
/// Holds one count entry: a string key, a label read and written through methods, an integer start
/// time and a vehicle class.
/// </summary>
internal sealed class CountRecord {
    private string label;

    public CountRecord() {
    }

    public string Key { get; set; }

    public string GetLabel() {
        return label;
    }

    public void SetLabel(string value) {
        label = value;
    }

    public int StartTime { get; set; }

    public ConnectorEnums.VehicleClass CountType { get; set; }
}
