/*
 * The estimation step of the corridor analysis window's OD run: a scenario's routes (one variable
 * each, starting at its seed) are fitted to its count rows with the project's count-fit solver, and
 * the fitted route values are summed into the scenario's zone-by-zone matrix. A route stands on
 * three zone pairs (its start/end, min/max and left/right legs, as the demand builder lays them
 * out), and each leg that names two zones receives the route's value. The result carries what the
 * window reads back: the matrix, which cells any route reaches, the row and column totals, the
 * iteration count, the largest absolute and relative count differences, whether the fit converged
 * (the flag the run loop accepts a result by) and whether it ran to its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VHelper;

internal sealed partial class CorridorAnalyzer
{
    /// <summary>
    /// Fits the scenario and returns its result. Hidden rows take no part. Rows built with their
    /// final flag set (held pairs) are hard constraints when enforceHeldPairs is set and soft goals
    /// otherwise; every other row is a soft goal. A scenario without routes or rows gives a result
    /// with an error and no matrix.
    /// </summary>
    internal static AnalysisResult Run(ScenarioData scenario, bool enforceHeldPairs)
    {
        AnalysisResult result = new AnalysisResult();
        if (scenario == null || scenario.GetRoutes().Count == 0)
        {
            result.GetErrors().Add("The scenario has no routes to estimate.");
            return result;
        }

        List<SearchState> routes = scenario.GetRoutes();
        List<CountFitControl> controls = new List<CountFitControl>();
        foreach (LinkInfo row in scenario.GetRows())
        {
            if (row == null || row.IsHidden())
            {
                continue;
            }
            CountFitControl control = new CountFitControl
            {
                Name = row.Name,
                Target = row.Target,
                IsHard = enforceHeldPairs && row.IsEnabled(),
            };
            control.VariableIndices.AddRange(row.GetConnectorIds().Where(index => index >= 0 && index < routes.Count).Distinct());
            controls.Add(control);
        }
        if (controls.Count == 0)
        {
            result.GetErrors().Add("The scenario has no counts to fit.");
            return result;
        }

        double[] seeds = routes.Select(route => route.Seed).ToArray();
        CountFitResult fit = CountFitSolver.Fit(seeds, controls, new SimulationSettings(), CancellationToken.None, null);
        result.GetErrors().AddRange(fit.ValidationErrors);
        result.SetHasErrors(fit.Converged);
        result.SetIsComplete(!fit.WasCancelled);
        result.SetCount(fit.Iterations);
        result.SetMinimum(fit.MaximumAbsoluteResidual);
        result.SetMaximum(fit.MaximumRelativeResidual);
        if (fit.Values == null)
        {
            return result;
        }

        int size = scenario.GetNames().Count;
        double[,] values = new double[size, size];
        bool[,] reached = new bool[size, size];
        for (int index = 0; index < routes.Count && index < fit.Values.Length; index++)
        {
            SearchState route = routes[index];
            double value = fit.Values[index];
            AddLeg(values, reached, route.GetStartIndex(), route.GetEndIndex(), value);
            AddLeg(values, reached, route.GetMinIndex(), route.GetMaxIndex(), value);
            AddLeg(values, reached, route.GetLeftIndex(), route.GetRightIndex(), value);
        }
        double[] rowTotals = new double[size];
        double[] columnTotals = new double[size];
        for (int row = 0; row < size; row++)
        {
            for (int column = 0; column < size; column++)
            {
                rowTotals[row] += values[row, column];
                columnTotals[column] += values[row, column];
            }
        }
        result.Values = values;
        result.SetValidMask(reached);
        result.SetWeights(rowTotals);
        result.SetOffsets(columnTotals);
        return result;
    }

    /// <summary>
    /// A leg counts only when both of its zone positions are set (-1 marks an unset one) and inside
    /// the matrix.
    /// </summary>
    private static void AddLeg(double[,] values, bool[,] reached, int origin, int destination, double value)
    {
        int size = values.GetLength(0);
        if (origin < 0 || destination < 0 || origin >= size || destination >= size)
        {
            return;
        }
        values[origin, destination] += value;
        reached[origin, destination] = true;
    }
}
