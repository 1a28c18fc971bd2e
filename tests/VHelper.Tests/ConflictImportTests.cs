using System;
using System.IO;
using System.Threading;
using Xunit;

namespace VHelper.Tests;

public class ConflictImportTests
{
    // The conflict window imports a conflict table: each data line becomes a record filled by
    // column name, and its ISO TTC level is the TTC band the map colours it by.
    [Fact]
    public void AConflictTableIsReadByColumnNameAndBandedByTtc()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
        File.WriteAllLines(path, new[]
        {
            "trjFile,tMinTTC,xMinPET,yMinPET,zMinPET,TTC,PET,MaxS,DeltaS,ConflictAngle,ConflictType,FirstVID,FirstLinkID,FirstLane,SecondVID,SecondLinkID,SecondLane",
            "run.trj,12.5,100.25,200.5,0,0.0,1.2,10,2,15,rear end,7,3,1,8,3,1",
            "",
            "run.trj,30,110,210,0,0.7,0.9,8,1,80,crossing,9,4,2,10,5,1",
        });
        try
        {
            var conflicts = SSAMConflict.LoadSSAMConflictsFromFile(path, null, CancellationToken.None);

            Assert.Equal(2, conflicts.Count);
            Assert.Equal(12.5f, conflicts[0].tMinTTC);
            Assert.Equal(100.25f, conflicts[0].xMinPET);
            Assert.Equal("rear end", conflicts[0].ConflictType);
            Assert.Equal(3, conflicts[0].FirstLink);
            Assert.Equal(5, conflicts[1].SecondLink);
            Assert.Equal(0, conflicts[0].IsoTTCLevel);
            Assert.Equal(2, conflicts[1].IsoTTCLevel);
            Assert.Equal(2, conflicts[1].SSAMConflictID);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
