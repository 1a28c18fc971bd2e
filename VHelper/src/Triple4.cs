/// <summary>
/// Represents a triple of values.
/// </summary>
/// <typeparam name="T0">First type parameter.</typeparam>
/// <typeparam name="T1">Second type parameter.</typeparam>
/// <typeparam name="T2">Third type parameter.</typeparam>
internal sealed class Triple4<T0, T1, T2> {
    /// <summary>
    /// Gets the value of the first component.
    /// </summary>
    public T0 GetFirst() {
        return m_item1;
    }

    /// <summary>
    /// Gets the value of the second component.
    /// </summary>
    public T1 GetSecond() {
        return m_item2;
    }

    /// <summary>
    /// Gets the value of the third component.
    /// </summary>
    public T2 GetThird() {
        return m_item3;
    }

    /// <summary>
    /// Initializes a new instance of the triple.
    /// </summary>
    /// <param name="item1">The value of the first component.</param>
    /// <param name="item2">The value of the second component.</param>
    /// <param name="item3">The value of the third component.</param>
    [System.Diagnostics.DebuggerHidden]
    public Triple4(T0 item1, T1 item2, T2 item3) {
        // Components are stored as given, with no null checks. The readonly fields keep the triple
        // fixed after construction, though a mutable component can still change inside.
        this.m_item1 = item1;
        this.m_item2 = item2;
        this.m_item3 = item3;
    }

    /// <summary>
    /// Returns a value that indicates whether this instance is equal to a specified object.
    /// </summary>
    /// <param name="obj">An object to compare with this instance.</param>
    /// <returns>true if the current instance is equal to the specified object; false otherwise.</returns>
    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj) {
        Triple4<T0, T1, T2> objTuple = obj as Triple4<T0, T1, T2>;
        // An object of another type, or null, makes the as-cast yield null, so the result is
        // false. Otherwise each component is compared with its type's default comparer, so a null
        // component equals only null.
        return this == objTuple || (!(objTuple is null) && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.m_item1, objTuple.m_item1) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.m_item2, objTuple.m_item2) && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(this.m_item3, objTuple.m_item3));
    }

    /// <summary>
    /// Calculates the hash code for the current triple.
    /// </summary>
    /// <returns>A 32-bit signed integer that is the hash code for the current triple.</returns>
    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode() {
        // Each component's hash is folded in turn by multiplying the running value and adding the
        // next hash, so swapping components usually changes the result. Null components add 0.
        // Equal triples always hash alike because Equals uses the same default comparers.
        return ((-639703790 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.m_item1)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.m_item2)) * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(this.m_item3);
    }

    /// <summary>
    /// Returns the string representation of this triple, using the string representations of all components.
    /// </summary>
    /// <returns>A string representation of this triple.</returns>
    [System.Diagnostics.DebuggerHidden]
    public override string ToString() {
        string format = CDS16D8C7Q8("");
        object[] args = new object[3];
        // A null component is passed as null, which string.Format writes as an empty string.
        args[0] = this.m_item1 != null ? this.m_item1.ToString() : null;
        args[1] = this.m_item2 != null ? this.m_item2.ToString() : null;
        args[2] = this.m_item3 != null ? this.m_item3.ToString() : null;
        // A null provider makes string.Format use the current culture.
        return string.Format(null, format, args);
    }

    /// <summary>
    /// The raw fields are hidden from debugger views.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 m_item1;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 m_item2;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T2 m_item3;

    // Stands in for the obfuscated format accessor (as in QueueCounterRecord): it decodes nothing
    // and returns its argument.
    private static string CDS16D8C7Q8(string text) {
        return text;
    }
}
