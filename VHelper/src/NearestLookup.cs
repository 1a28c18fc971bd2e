/// <summary>
/// Resolves an integer key to a dictionary value. It uses the exact key when present, else the
/// largest key at or below the target, else the smallest key.
/// </summary>
internal static class NearestLookup {
    internal static bool TryFindNearest(System.Collections.Generic.IEnumerable<int> keys, int target, out int nearest) {
        bool any = false;
        bool foundLower = false;
        int smallest = int.MaxValue;
        int bestLower = int.MinValue;
        foreach (int key in keys ?? new int[0]) {
            any = true;
            bool smaller = key < smallest;
            if (smaller) {
                smallest = key;
            }
            bool better = key <= target && !(key < bestLower);
            if (better) {
                bestLower = key;
                foundLower = true;
            }
        }
        // Example: keys 10, 20 and 30 with target 25 give 20. Target 5 has no lower key, so it
        // gives 10. Empty or null keys give int.MaxValue and return false.
        nearest = foundLower ? bestLower : smallest;
        return any;
    }
    internal static T GetValueOrNearest<T>(System.Collections.Generic.IDictionary<int, T> values, int key, T fallback) {
        T result;
        bool empty = values == null || values.Count == 0;
        if (empty) {
            result = fallback;
        } else {
            bool found;
            T value;
            found = values.TryGetValue(key, out value);
            if (found) {
                result = value;
            } else {
                int nearest;
                // The dictionary is non-empty here, so nearest is always one of its keys.
                TryFindNearest(values.Keys, key, out nearest);
                result = values[nearest];
            }
        }
        return result;
    }
}
