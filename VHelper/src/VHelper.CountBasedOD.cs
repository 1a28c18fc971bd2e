/*
 * Fits a vector of non-negative counts to a set of sum controls by iterative proportional scaling,
 * seeded from historical values. Solve first validates its inputs and fixes at zero the variables
 * under upper-bound controls with non-positive targets. It then scales the seed to the average
 * target and rescales each control's variables toward its target in priority order on every pass.
 * After each pass GetResidual scores the fit; Solve keeps the best vector, reports progress and
 * stops on convergence, cancellation or the pass limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VHelper;

internal static class CountFitSolver2
{
	public static CountFitResult Solve(double[] historicalValues, IList<CountFitControl> controls, DiffOptions options = null, CancellationToken cancellationToken = default(CancellationToken), IProgress<ProgressInfo> progress = null)
	{
		CountFitResult countFitResult = new CountFitResult();
		options = options ?? new DiffOptions();
		if (historicalValues == null || historicalValues.Length == 0 || controls == null || controls.Count == 0)
		{
			countFitResult.ValidationErrors.Add(StringTable.Lookup(114303321));
			return countFitResult;
		}
		// Historical values must be finite and non-negative. Epsilon and SimilarityThreshold must
		// be positive, with SimilarityThreshold at most 1, Tolerance and MinWeight must be
		// non-negative, and MaxLines must be at least 1.
		if (historicalValues.Any((double value) => !IsFinite(value) || value < 0.0) || !IsFinite(options.Epsilon()) || options.Epsilon() <= 0.0 || !IsFinite(options.Tolerance()) || options.Tolerance() < 0.0 || !IsFinite(options.MinWeight()) || options.MinWeight() < 0.0 || !IsFinite(options.SimilarityThreshold()) || options.SimilarityThreshold() <= 0.0 || options.SimilarityThreshold() > 1.0 || options.MaxLines() < 1)
		{
			countFitResult.ValidationErrors.Add(StringTable.Lookup(114303635));
			return countFitResult;
		}
		foreach (CountFitControl control in controls)
		{
			if (!IsFinite(control.Target) || control.Target < 0.0)
			{
				countFitResult.ValidationErrors.Add(StringTable.Lookup(114303740) + control.Name + StringTable.Lookup(114315568));
			}
			if (control.VariableIndices.Any((int index) => index < 0 || index >= historicalValues.Length) || control.VariableIndices.Distinct().Count() != control.VariableIndices.Count)
			{
				countFitResult.ValidationErrors.Add(StringTable.Lookup(114303698) + control.Name + StringTable.Lookup(114315568));
			}
			if (control.Target > 0.0 && !control.IsUpperBound && control.VariableIndices.Count == 0)
			{
				countFitResult.ValidationErrors.Add(StringTable.Lookup(114303551) + control.Name + StringTable.Lookup(114315568));
			}
		}
		if (!countFitResult.IsValid)
		{
			return countFitResult;
		}
		int num = historicalValues.Length;
		double[] array = new double[num];
		bool[] mask = new bool[num];
		// Upper-bound controls whose target is zero or below mark their variables as fixed; these
		// start at zero and proportional scaling never multiplies them.
		foreach (CountFitControl item in controls.Where((CountFitControl control) => control.IsUpperBound && control.Target <= 0.0))
		{
			foreach (int variableIndex in item.VariableIndices)
			{
				if (variableIndex >= 0 && variableIndex < mask.Length)
				{
					mask[variableIndex] = true;
				}
			}
		}
		foreach (CountFitControl item2 in controls.Where((CountFitControl control) => !control.IsUpperBound && control.Target > 0.0))
		{
			if (!item2.VariableIndices.Any((int index) => index >= 0 && index < mask.Length))
			{
				countFitResult.ValidationErrors.Add(StringTable.Lookup(114303586) + item2.Name + StringTable.Lookup(114303612));
			}
		}
		if (!countFitResult.IsValid)
		{
			return countFitResult;
		}
		for (int i = 0; i < num; i++)
		{
			// Unfixed seeds are floored at Epsilon so that a zero historical value can still be
			// scaled up: with Epsilon 0.001, a historical 0 seeds as 0.001.
			array[i] = (mask[i] ? 0.0 : Math.Max(options.Epsilon(), historicalValues[i]));
		}
		double num2 = controls.Average((CountFitControl control) => control.Target);
		double num3 = array.Sum();
		// Example: targets 10 and 30 average 20, so seeds summing to 40 are multiplied by 0.5 and
		// then sum to 20.
		if (num2 > 0.0 && num3 > 0.0)
		{
			double num4 = num2 / num3;
			for (int j = 0; j < array.Length; j++)
			{
				array[j] *= num4;
			}
		}
		double[] array2 = (double[])array.Clone();
		double num5 = double.PositiveInfinity;
		int num6 = 0;
		for (int k = 1; k <= options.MaxLines(); k++)
		{
			if (cancellationToken.IsCancellationRequested)
			{
				countFitResult.WasCancelled = true;
				break;
			}
			foreach (CountFitControl item3 in controls.OrderBy((CountFitControl control) => control.Priority))
			{
				// Controls with no variables or a non-positive target take no part in scaling.
				if (item3.VariableIndices.Count == 0 || item3.Target <= 0.0)
				{
					continue;
				}
				double num7 = GetSum(array, item3.VariableIndices);
				// Upper-bound controls act only when exceeded; all other controls are pulled
				// toward the target from either side.
				if (!item3.IsUpperBound || num7 > item3.Target)
				{
					// A near-zero sum cannot be scaled, so the target is spread evenly over the
					// control's in-range indices instead; for example, target 9 over 3 indices
					// sets each to 3.
					if (num7 <= options.Epsilon())
					{
						List<int> list = item3.VariableIndices.Where((int index) => index >= 0 && index < mask.Length).ToList();
						double num8 = item3.Target / list.Count;
						foreach (int listIndex in list)
						{
							array[listIndex] = num8;
						}
					}
					else
					{
						double num9 = item3.Target / num7;
						// Hard controls take the full ratio, while soft ones raise it to
						// SimilarityThreshold, which damps the step. Example: target 12 and sum 8
						// give ratio 1.5; with threshold 0.5 the factor is about 1.225.
						double num10 = Math.Pow(Math.Max(options.Epsilon(), num9), item3.IsHard ? 1.0 : options.SimilarityThreshold());
						foreach (int variableIndex2 in item3.VariableIndices)
						{
							if (!mask[variableIndex2])
							{
								array[variableIndex2] *= num10;
							}
						}
					}
				}
			}
			num6 = k;
			double maximumAbsoluteResidual;
			double maximumRelativeResidual;
			double residual = GetResidual(controls, array, out maximumAbsoluteResidual, out maximumRelativeResidual);
			// Keeps a copy of the lowest-residual vector, since a later pass can make the fit
			// worse.
			if (residual < num5)
			{
				num5 = residual;
				array2 = (double[])array.Clone();
			}
			// Progress is reported on the first pass and on every ContextLines-th pass; if
			// ContextLines is below 1, it is reported on every pass.
			if (progress != null && (k == 1 || k % Math.Max(1, options.ContextLines()) == 0))
			{
				ProgressInfo progressInfo = new ProgressInfo();
				progressInfo.SetIteration(k);
				progressInfo.SetMaximumIterations(options.MaxLines());
				progressInfo.SetAbsoluteResidual(maximumAbsoluteResidual);
				progressInfo.SetRelativeResidual(maximumRelativeResidual);
				progress.Report(progressInfo);
			}
			// Converges when the largest absolute miss is within Tolerance or the largest relative
			// miss is within MinWeight; the current vector is returned even if an earlier pass
			// scored lower.
			if (maximumAbsoluteResidual <= options.Tolerance() || maximumRelativeResidual <= options.MinWeight())
			{
				countFitResult.Converged = true;
				array2 = (double[])array.Clone();
				break;
			}
		}
		// Iterations is the last completed pass; cancelling before the first pass leaves it at 0
		// and returns the scaled seed.
		countFitResult.Iterations = num6;
		countFitResult.Values = array2;
		double maximumAbsoluteResidual2;
		double maximumRelativeResidual2;
		GetResidual(controls, array2, out maximumAbsoluteResidual2, out maximumRelativeResidual2);
		countFitResult.MaximumAbsoluteResidual = maximumAbsoluteResidual2;
		countFitResult.MaximumRelativeResidual = maximumRelativeResidual2;
		return countFitResult;
	}

	private static bool IsFinite(double value)
	{
		if (!double.IsNaN(value))
		{
			return !double.IsInfinity(value);
		}
		return false;
	}

	private static double GetSum(double[] values, IEnumerable<int> indices)
	{
		double num = 0.0;
		foreach (int index in indices)
		{
			if (index >= 0 && index < values.Length)
			{
				num += values[index];
			}
		}
		return num;
	}

	/// <summary>
	/// Returns the sum of squared relative misses and outputs the largest absolute and relative
	/// misses. Upper bounds count only the excess over their target, and dividing by at least 1
	/// keeps small targets from inflating the ratio. Example: target 50 and sum 55 give 5 and 0.1.
	/// </summary>
	private static double GetResidual(IEnumerable<CountFitControl> controls, double[] values, out double maximumAbsoluteResidual, out double maximumRelativeResidual)
	{
		maximumAbsoluteResidual = 0.0;
		maximumRelativeResidual = 0.0;
		double num = 0.0;
		foreach (CountFitControl control in controls)
		{
			double num2;
			double num3 = GetSum(values, control.VariableIndices);
			double num4 = (control.IsUpperBound ? Math.Max(0.0, num3 - control.Target) : Math.Abs(num3 - control.Target));
			num2 = num4 / Math.Max(1.0, control.Target);
			maximumAbsoluteResidual = Math.Max(maximumAbsoluteResidual, num4);
			maximumRelativeResidual = Math.Max(maximumRelativeResidual, num2);
			num += num2 * num2;
		}
		return num;
	}
}
