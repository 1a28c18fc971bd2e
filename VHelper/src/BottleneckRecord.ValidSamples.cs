/*
 * HasValidSamples stands apart from BottleneckRecord.cs: it filters the samples through
 * PredicateCache.Evaluate, whose test of a FilterOptions hour exists nowhere and cannot be read
 * from its callers.
 */
using System;
using System.Linq;

internal sealed partial class BottleneckRecord
{
  /// <summary>
  /// An empty list gives false, because All alone would return true when there are no items.
  /// Otherwise the result is true only when every sample passes PredicateCache.Instance.Evaluate,
  /// and All stops at the first failure. The delegate is built on the first call and stored in a
  /// static field, so later calls from every record reuse it.
  /// </summary>
  internal bool HasValidSamples() => GetSamples().Count > 0 && GetSamples().All<FilterOptions>(PredicateCache.AllSamplesPredicate ?? (PredicateCache.AllSamplesPredicate = new Func<FilterOptions, bool>(PredicateCache.Instance.Evaluate)));
}
