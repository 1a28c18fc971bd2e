/*
 * Finds pairs of equal positions in two int sequences, with the pairs increasing in both
 * sequences, in the manner of patience diff. The common prefix and suffix are matched directly.
 * Values that occur exactly once in both ranges then act as anchors, and the gaps between anchors
 * are pushed back onto an explicit stack. A range with no anchors goes to DiffRange, a Myers
 * search with a bounded depth. The pairs are sorted by position in A at the end.
 */
using System;
using System.Collections.Generic;
using System.Runtime;

using VHelper;

internal static class SequenceDiff
{
	internal static List<KeyValuePair<int, int>> DiffSequences(int[] A, int[] B, System.Threading.CancellationToken ct)
	{
		List<KeyValuePair<int, int>> list = new List<KeyValuePair<int, int>>(Math.Min(A.Length, B.Length));
		Stack<int[]> stack = new Stack<int[]>();
		stack.Push(new int[4]
		{
			0,
			A.Length,
			0,
			B.Length
		});
		while (stack.Count > 0)
		{
			// Cancellation is checked once for each range taken from the stack.
			ct.ThrowIfCancellationRequested();
			int[] array = stack.Pop();
			int num = array[0];
			int num2 = array[1];
			int num3 = array[2];
			int num4 = array[3];
			// For A = [1,2,3,4] and B = [1,5,4], this loop adds (0,0) and the suffix loop adds
			// (3,2). That leaves [2,3] against [5] for the anchor step.
			while (num < num2 && num3 < num4 && A[num] == B[num3])
			{
				list.Add(new KeyValuePair<int, int>(num++, num3++));
			}
			while (num < num2 && num3 < num4 && A[num2 - 1] == B[num4 - 1])
			{
				list.Add(new KeyValuePair<int, int>(--num2, --num4));
			}
			// A range that is empty on either side has nothing left to match.
			if (num == num2 || num3 == num4)
			{
				continue;
			}
			List<KeyValuePair<int, int>> list2 = FindUniqueMatches(A, num, num2, B, num3, num4);
			if (list2.Count == 0)
			{
				DiffRange(A, num, num2, B, num3, num4, list);
				continue;
			}
			// num5 and num6 mark the first position after the previous anchor. A gap is pushed
			// only when it is non-empty in both sequences.
			int num5 = num;
			int num6 = num3;
			foreach (KeyValuePair<int, int> item in list2)
			{
				list.Add(item);
				if (item.Key > num5 && item.Value > num6)
				{
					stack.Push(new int[4]
					{
						num5,
						item.Key,
						num6,
						item.Value
					});
				}
				num5 = item.Key + 1;
				num6 = item.Value + 1;
			}
			if (num5 < num2 && num6 < num4)
			{
				stack.Push(new int[4]
				{
					num5,
					num2,
					num6,
					num4
				});
			}
		}
		// Suffix pairs, DiffRange pairs and stacked ranges arrive out of order. Each A index
		// appears at most once, so sorting on the key gives one fixed order.
		list.Sort((KeyValuePair<int, int> x, KeyValuePair<int, int> y) => x.Key.CompareTo(y.Key));
		return list;
	}

	private static List<KeyValuePair<int, int>> FindUniqueMatches(int[] A, int lowerA, int upperA, int[] B, int lowerB, int upperB)
	{
		Dictionary<int, int> dictionary = new Dictionary<int, int>();
		for (int i = lowerA; i < upperA; i++)
		{
			// A second occurrence sets -1 and later ones keep it, so only values unique in this
			// range of A keep their index.
			dictionary[A[i]] = ((!dictionary.ContainsKey(A[i])) ? i : -1);
		}
		Dictionary<int, int> dictionary2 = new Dictionary<int, int>();
		for (int j = lowerB; j < upperB; j++)
		{
			if (dictionary.ContainsKey(B[j]))
			{
				// Counts only values that also occur in A. As on the A side, a repeat marks the
				// value -1.
				dictionary2[B[j]] = ((!dictionary2.ContainsKey(B[j])) ? j : -1);
			}
		}
		List<KeyValuePair<int, int>> list = new List<KeyValuePair<int, int>>();
		for (int k = lowerA; k < upperA; k++)
		{
			if (dictionary[A[k]] == k && dictionary2.TryGetValue(A[k], out var value) && value >= 0)
			{
				list.Add(new KeyValuePair<int, int>(k, value));
			}
		}
		if (list.Count <= 1)
		{
			return list;
		}
		// Keeps the longest run of candidates whose B positions increase, found by binary search
		// over tails. B positions [2,0,1] keep the second and third candidates: the tails go [0],
		// then [1], then [1,2], and the back-links from 2 lead to 1 and then to -1.
		List<int> list2 = new List<int>();
		int[] array = new int[list.Count];
		for (int l = 0; l < list.Count; l++)
		{
			int num = 0;
			int num2 = list2.Count;
			while (num < num2)
			{
				int num3 = (num + num2) / 2;
				if (list[list2[num3]].Value < list[l].Value)
				{
					num = num3 + 1;
				}
				else
				{
					num2 = num3;
				}
			}
			array[l] = ((num > 0) ? list2[num - 1] : (-1));
			if (num == list2.Count)
			{
				list2.Add(l);
			}
			else
			{
				list2[num] = l;
			}
		}
		List<KeyValuePair<int, int>> list3 = new List<KeyValuePair<int, int>>(list2.Count);
		int num4 = list2[list2.Count - 1];
		while (num4 >= 0)
		{
			list3.Add(list[num4]);
			num4 = array[num4];
		}
		list3.Reverse();
		return list3;
	}

	private static void DiffRange(int[] A, int lowerA, int upperA, int[] B, int lowerB, int upperB, List<KeyValuePair<int, int>> matches)
	{
		int num = upperA - lowerA;
		int num2 = upperB - lowerB;
		// Limits the edit depth. For n+m = 100 the limit is 100; for n+m = 100000 it is
		// 40000000/100001 = 399. If no path is found within the limit, the range adds no pairs.
		int maxD = (int)Math.Min(num + num2, Math.Min(1500u, Math.Max(8, 40000000 / (num + num2 + 1))));
		int num3 = maxD + 1;
		// Stores the furthest A position per diagonal, offset by maxD+1 so that diagonals from
		// -maxD-1 to maxD+1 fit.
		int[] array = new int[2 * maxD + 3];
		List<int[]> list = new List<int[]>();
		for (int i = 0; i <= maxD; i++)
		{
			for (int j = -i; j <= i; j += 2)
			{
				// Takes the step from the neighbouring diagonal that reaches further. The first
				// pass starts from the zero in slot +1.
				int num4 = ((j == -i || (j != i && array[num3 + j - 1] < array[num3 + j + 1])) ? array[num3 + j + 1] : (array[num3 + j - 1] + 1));
				int k;
				for (k = num4 - j; num4 < num && k < num2 && A[lowerA + num4] == B[lowerB + k]; num4++, k++)
				{
				}
				array[num3 + j] = num4;
				if (num4 < num || k < num2)
				{
					continue;
				}
				// Walks back one edit at a time using the stored snapshots. It adds the equal run
				// on the current diagonal in reverse, then jumps to the end point of the previous
				// diagonal.
				for (int num5 = i; num5 > 0; num5--)
				{
					int[] array2 = list[num5 - 1];
					int num6 = num4 - k;
					int num7 = ((num6 == -num5 || (num6 != num5 && array2[num6 - 1 + num5 - 1] < array2[num6 + 1 + num5 - 1])) ? (num6 + 1) : (num6 - 1));
					int num8 = array2[num7 + num5 - 1];
					int num9 = num8 - num7;
					for (; num4 > num8 && k > num9; num4--, k--)
					{
						matches.Add(new KeyValuePair<int, int>(lowerA + num4 - 1, lowerB + k - 1));
					}
					num4 = num8;
					k = num9;
				}
				// Adds the equal run at the start of the range, which no edit precedes.
				while (num4 > 0 && k > 0)
				{
					matches.Add(new KeyValuePair<int, int>(lowerA + --num4, lowerB + --k));
				}
				return;
			}
			// Saves diagonals -i to i after each depth so the backtracking can read them as
			// list[i], indexed by diagonal plus i.
			int[] array3 = new int[2 * i + 1];
			Array.Copy(array, num3 - i, array3, 0, array3.Length);
			list.Add(array3);
		}
	}
}
