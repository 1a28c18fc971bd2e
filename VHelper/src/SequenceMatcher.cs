/*
 * Decides whether a route, given as a list of link IDs, passes this item's links. Without
 * Sequences it only looks for LinkId; otherwise any sequence must appear as a contiguous run in
 * the path.
 */
using System.Collections.Generic;

internal sealed class SequenceMatcher
{
	public string Name;

	public long LinkId;

	public double Value;

	public List<List<long>> Sequences;

	public Dictionary<long, HashSet<long>> ExcludedSuccessors;

	public string Label = RuntimeGuard.Lookup(1924558713);

	public List<int> Indices = new List<int>();

	/// <summary>
	/// Tries every occurrence of each sequence's first link: path [1,2,1,3] with sequence [1,3]
	/// fails at index 0 and matches at index 2.
	/// </summary>
	public bool Matches(IList<long> path)
	{
		if (path == null)
		{
			return false;
		}
		if (Sequences == null)
		{
			return path.Contains(LinkId);
		}
		foreach (List<long> sequence in Sequences)
		{
			int start = path.IndexOf(sequence[0]);
			while (start >= 0 && start + sequence.Count <= path.Count)
			{
				int matched = 1;
				while (matched < sequence.Count && path[start + matched] == sequence[matched])
				{
					matched++;
				}
				if (matched == sequence.Count && !IsExcludedContinuation(sequence, path, start))
				{
					return true;
				}
				start = IndexOf(path, sequence[0], start + 1);
			}
		}
		return false;
	}

	/// <summary>
	/// Applies only to one-link sequences: with exclusions {5: {7}}, sequence [5] rejects path
	/// [5,7] but accepts [5,8] or a path ending in 5.
	/// </summary>
	private bool IsExcludedContinuation(List<long> sequence, IList<long> path, int start)
	{
		HashSet<long> successors;
		return sequence.Count == 1 && ExcludedSuccessors != null && start + 1 < path.Count && ExcludedSuccessors.TryGetValue(sequence[0], out successors) && successors.Contains(path[start + 1]);
	}

	private static int IndexOf(IList<long> list, long value, int startIndex)
	{
		for (int i = startIndex; i < list.Count; i++)
		{
			if (list[i] == value)
			{
				return i;
			}
		}
		return -1;
	}
}
