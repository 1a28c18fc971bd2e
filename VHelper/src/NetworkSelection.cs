/*
 * Carries an enabled flag, a name, a list of connector statistics and the owning network for a
 * network selection. Each getter returns the stored reference, and nothing is copied or checked.
 */
using System.Collections.Generic;
using VHelper;

internal sealed class NetworkSelection {
    private bool enabled;
    private string name;
    private IList<SeriesStatistics> connectors;
    private VISSIMNetwork parentNetwork;

    internal VISSIMNetwork GetNetwork() {
        return this.parentNetwork;
    }
    internal void SetNetwork(VISSIMNetwork value) {
        this.parentNetwork = value;
    }
    internal string GetName() {
        return this.name;
    }
    internal void SetName(string value) {
        this.name = value;
    }
    internal bool GetEnabled() {
        return this.enabled;
    }
    internal void SetEnabled(bool value) {
        this.enabled = value;
    }
    internal IList<SeriesStatistics> GetConnectors() {
        return this.connectors;
    }
    internal void SetConnectors(IList<SeriesStatistics> value) {
        this.connectors = value;
    }
}
