/*
 * Lazily pairs each displayed link connector with its from and to paths, yielding a match only
 * when both paths fit the connector's parsed sequence. Paths come from an id lookup built by aexz,
 * and the sequence from the instance pub.
 */
using System.Collections.Generic;
using VHelper;

public sealed partial class LinkPathCollector {

    /// <summary>
    /// 为显示的连接器查找起点路径和终点路径，返回两端都能匹配连接器序列的结果
    /// </summary>
    private IEnumerable<PathMatch> FindPathMatches(VISSIMNetworkData network, IEnumerable<VISSIMLinkConnector> connectors)
    {
        // This is an iterator, so the lookup is built only once enumeration starts, then reused
        // for every connector.
        var pathsById = LinkPathCollector.aexz(network);
        foreach (var connector in connectors)
        {
            // Incomplete connectors (null, hidden, missing either path id, or with a blank
            // sequence) are skipped rather than failing.
            if (connector == null) continue;
            if (!connector.IsDisplayed) continue;
            if (!connector.FromPathId.HasValue || !connector.ToPathId.HasValue) continue;
            if (string.IsNullOrWhiteSpace(connector.LinkConnectorSequence)) continue;

            PathEntry fromPath;
            PathEntry toPath;
            // Connectors whose ids are absent from the lookup produce nothing.
            if (!pathsById.TryGetValue(connector.FromPathId.Value, out fromPath) ||
                !pathsById.TryGetValue(connector.ToPathId.Value, out toPath))
                continue;

            List<long> sequence = this.pub(connector.LinkConnectorSequence);

            int fromIndex;
            int toIndex;
            // True is passed for the from path and false for the to path, and both checks must
            // succeed.
            if (LinkPathCollector.pub(fromPath, sequence, true, out fromIndex) &&
                LinkPathCollector.pub(toPath, sequence, false, out toIndex))
            {
                PathMatch match = default(PathMatch);
                match.puz = fromPath;
                match.pva = toPath;
                match.pvb = fromIndex;
                match.pvc = toIndex;
                match.pvd = sequence;
                yield return match;
            }
        }
    }
}
