/// <summary>
/// Holds one corridor definition together with its path records, its segments and the validation
/// messages collected for them. All lists are handed out and replaced by reference, so a caller
/// that adds to a returned list changes this set directly. A setter given null leaves later Add
/// calls or queries on that list to throw.
/// </summary>
public sealed class CorridorPathSet {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private VHelper.FreewayCorridorDefinition corridor;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private System.Collections.Generic.List<FreewayPathRecord> paths = new System.Collections.Generic.List<FreewayPathRecord>();
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private System.Collections.Generic.List<NetworkElement> segments = new System.Collections.Generic.List<NetworkElement>();
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private System.Collections.Generic.List<string> validationMessages = new System.Collections.Generic.List<string>();
    public CorridorPathSet() {
    }
    public VHelper.FreewayCorridorDefinition Corridor {
        get {
            return corridor;
        }
        set {
            corridor = value;
        }
    }
    public System.Collections.Generic.List<FreewayPathRecord> Paths {
        get {
            return paths;
        }
        set {
            paths = value;
        }
    }
    public System.Collections.Generic.List<NetworkElement> GetSegments() {
        return segments;
    }
    public void SetSegments(System.Collections.Generic.List<NetworkElement> value) {
        segments = value;
    }
    public System.Collections.Generic.List<string> GetValidationMessages() {
        return validationMessages;
    }
    public void SetValidationMessages(System.Collections.Generic.List<string> value) {
        validationMessages = value;
    }
    public void ValidatePath(FreewayPathRecord path) {
        // Null paths and valid paths add nothing. An invalid path adds one message that names it
        // by its Name, else by its entry link id, else as "path candidate", followed by its label.
        bool valid = path == null || path.IsValid;
        if (!valid) {
            string name = !string.IsNullOrWhiteSpace(path.Name) ? path.Name : path.GetEntryPath() != null ? "link " + path.GetEntryPath().Id.ToString() : "path candidate";
            this.GetValidationMessages().Add(name + ": " + path.GetLabel());
        }
    }
    public FreewayPathRecord FindFirstPath() {
        // Returns null when no path is a general-purpose path.
        return System.Linq.Enumerable.FirstOrDefault<FreewayPathRecord>(this.Paths, candidate => candidate.IsGeneralPurpose());
    }
    public int GetLargestMatchingValue() {
        // Paths without an entry path are skipped. When none remain the result is 0, which avoids
        // the exception Max throws on an empty sequence. Example: entry ids 4 and 9 give 9.
        System.Collections.Generic.List<FreewayPathRecord> matching = System.Linq.Enumerable.ToList<FreewayPathRecord>(System.Linq.Enumerable.Where<FreewayPathRecord>(this.Paths, path => path.GetEntryPath() != null));
        return matching.Count == 0 ? 0 : System.Linq.Enumerable.Max<FreewayPathRecord>(matching, path => path.GetEntryPath().Id);
    }
}
