/// <summary>
/// Holds a ratio, a weight and a size behind plain get and set method pairs; nothing here checks or
/// derives them, and each stays zero until set.
/// </summary>
internal sealed class MeasurementSample {
    private double ratio;
    private double weight;
    private int size;

    internal int GetSize() {
        return this.size;
    }
    internal void SetSize(int value) {
        this.size = value;
    }
    internal double GetWeight() {
        return this.weight;
    }
    internal void SetWeight(double value) {
        this.weight = value;
    }
    internal double GetRatio() {
        return this.ratio;
    }
    internal void SetRatio(double value) {
        this.ratio = value;
    }
}
