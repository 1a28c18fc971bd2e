using Xunit;

namespace VHelper.Tests;

public class OdMatrixTests
{
    private static readonly bool[,] AllFeasible = { { true, true }, { true, true } };

    private static ODDemandMatrix Seed(double[] rows, double[] columns, bool[,] locked = null)
    {
        return ODDemandMatrix.CreateFromZeroBasedGrid(new double[,] { { 10, 10 }, { 10, 10 } }, rows, columns, locked);
    }

    [Fact]
    public void FratarBalancesTheSeedToRowAndColumnTargets()
    {
        var result = Seed(new double[] { 30, 10 }, new double[] { 20, 20 }).RunFratar(AllFeasible);
        Assert.True(result.IsValid);
        Assert.True(result.Converged());
        Assert.Equal(15, result.Values[0, 1], 6);
        Assert.Equal(5, result.Values[1, 0], 6);
    }

    [Fact]
    public void FratarKeepsLockedCellsAndBalancesTheRest()
    {
        var result = Seed(new double[] { 25, 15 }, new double[] { 20, 20 }, new bool[,] { { true, false }, { false, false } }).RunFratar(AllFeasible);
        Assert.True(result.Converged());
        Assert.Equal(10, result.Values[0, 0]);
        Assert.Equal(15, result.Values[0, 1], 1);
        Assert.Equal(5, result.Values[1, 1], 1);
    }

    [Fact]
    public void FratarRejectsTargetsWhoseTotalsDiffer()
    {
        var result = Seed(new double[] { 30, 10 }, new double[] { 15, 15 }).RunFratar(AllFeasible);
        Assert.False(result.IsValid);
        Assert.False(result.Converged());
        Assert.Single(result.Errors());
    }

    [Fact]
    public void FratarMasksForbiddenDemandAndFailsWhenTheRestCannotCarryTheTargets()
    {
        var result = Seed(new double[] { 30, 10 }, new double[] { 20, 20 }).RunFratar(new bool[,] { { true, false }, { true, true } });
        Assert.Equal(10, result.Penalty());
        Assert.Equal(0, result.Values[0, 1]);
        Assert.False(result.IsValid);
    }
}
