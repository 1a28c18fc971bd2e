using System;
using System.IO;
using System.Linq;
using Xunit;

namespace VHelper.Tests;

public class SynchroNetworkTests
{
    // Four nodes; links 2->1, 3->1, 1->2, 4->2, 1->3, 2->4; at node 1, turns 2-1-3 (50) and 2-1-2 (7).
    private static readonly string[] NetworkFile =
    {
        "[NETWORK]", "ignored",
        "[NET_LINK]", "ID\tTYPE\tX\tY\tZ\tDESC\tCBD",
        "1\t0\t0\t0\t0\tA\t0", "2\t0\t100\t0\t0\tB\t0", "3\t0\t0\t100\t0\tC\t0", "4\t1\t200\t0\t0\tD\t0",
        "[BUILD_PHASE]",
        "NI\t1\t2\t3", "ID\t1\t2#\t1", "INTLABEL\t1\tE\tN", "RI\t1\t100\t100", "INTPOS\t1\t30\t30", "TO\t1\t0\t0", "CRVPOINT\t1\t5\t5", "LA\t1\t6\t6",
        "NI\t2\t1\t4", "ID\t2\t2\t1", "INTLABEL\t2\tW\tE", "RI\t2\t100\t100", "INTPOS\t2\t30\t30", "TO\t2\t0\t0", "CRVPOINT\t2\t5\t5", "LA\t2\t6\t6",
        "NI\t3\t1", "ID\t3\t1", "INTLABEL\t3\tS", "RI\t3\t100", "INTPOS\t3\t30", "TO\t3\t0", "CRVPOINT\t3\t5", "LA\t3\t6",
        "NI\t4\t2", "ID\t4\t1", "INTLABEL\t4\tW", "RI\t4\t100", "INTPOS\t4\t30", "TO\t4\t0", "CRVPOINT\t4\t5", "LA\t4\t6",
        "[MOVEMENT_INFO]",
        "CO\t1\tEBT\tEBL", "Lt_ID\t1\t2\t2", "Dn_ID\t1\t3\t2", "ID\t1,1,1", "SHARED\t1\t0\t0", "INTPOS\t1\t10\t10", "VOL\t1\t50\t7",
        "Phase1\t1\t2\t", "PermPhase1\t1\t\t6", "LOC\t1\t0\t",
        "[PHASE_MOVEMENT_INFO]", "PM\t1", "CO\t1\tP2\tP6", "NG\t1\t5\t6", "WalkTime\t1\t7\t",
        "[PHASE_INFO]", "ST\t1", "CT\t1\t3", "CY\t1\t90.5", "FO\t1\t12",
    };

    private static SynchroNetwork Load()
    {
        string path = Path.GetTempFileName();
        try
        {
            File.WriteAllLines(path, NetworkFile);
            return SynchroNetworkBuilder.LoadForProject(path);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ANetworkFileGivesNodesLinksTurnsTimingAndLinkFlows()
    {
        SynchroNetwork network = Load();
        SynchroNode node = network.Nodes[1];

        Assert.Equal(4, network.Nodes.Count);
        Assert.Equal(6, network.Links.Count);
        Assert.Equal(2, network.GetLink(2, 1).NumLanes);
        Assert.Equal(50, node.TurnVolume["2-1-3"]);
        Assert.Equal("EBL", node.TurnLabel["2-1-2"]);
        Assert.Equal(3, node.ControlType);
        Assert.Equal(90.5f, node.CycleLength);
        Assert.Equal(5, node.Phases[2].MinGreen);
        Assert.True(node.Phases[2].HasPedPhase);
        // A turn's volume leaves the link it enters by and enters the link it leaves by.
        Assert.Equal(57, network.GetLink(2, 1).DFlow);
        Assert.Equal(50, network.GetLink(1, 3).UFlow);
    }

    [Fact]
    public void MovementPhaseRowsFillProtectedAndPermittedPhasesPerLabel()
    {
        SynchroNode node = Load().Nodes[1];

        Assert.Equal(new[] { 2 }, node.MovementPhases["EBT"].Protected);
        Assert.Equal(new[] { 6 }, node.MovementPhases["EBL"].Permitted);
        Assert.Empty(node.MovementPhases["EBL"].Protected);
    }

    [Fact]
    public void AMissingFileThrows()
    {
        Assert.Throws<Exception>(() => SynchroNetworkBuilder.BuildNetwork(Path.Combine(Path.GetTempPath(), "no-such-network.txt")));
    }
}
