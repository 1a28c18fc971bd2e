/*
 * Hands a corridor demand scenario (ScenarioData: one SearchState per origin-destination route,
 * one LinkInfo row per count constraint) to the count-fit solver. ValidateInput (lost; written from
 * its caller, CorridorDemandBuilder.TryBuild, which reads IsValid and GetErrors of the result)
 * checks the scenario the way CountFitSolver checks its inputs: each route's seed is a variable,
 * each visible row a control over the routes it lists.
 */
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal static partial class CountFitBridge
{
    internal static AnalysisResult ValidateInput(ScenarioData data, SimulationSettings settings)
    {
        AnalysisResult result = new AnalysisResult();
        if (data == null)
        {
            result.GetErrors().Add("No scenario data.");
            return result;
        }

        double[] seeds = data.GetRoutes().Select(route => route == null ? double.NaN : route.Seed).ToArray();
        result.GetErrors().AddRange(CountFitSolver.ValidateInputs(seeds, ToControls(data), settings));
        result.SetCount(seeds.Length);
        return result;
    }

    /// <summary>
    /// One control per row that is not hidden: its name, target and the route positions it lists;
    /// enabled rows (the fixed-value pairs) are hard.
    /// </summary>
    private static List<CountFitControl> ToControls(ScenarioData data)
    {
        return data.GetRows()
            .Where(row => row != null && !row.IsHidden())
            .Select(row => new CountFitControl
            {
                Name = row.Name,
                Target = row.Target,
                VariableIndices = row.GetConnectorIds().ToList(),
                IsHard = row.IsEnabled()
            })
            .ToList();
    }
}
