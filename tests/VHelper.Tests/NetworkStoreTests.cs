using System;
using System.IO;
using Xunit;

namespace VHelper.Tests;

public class NetworkStoreTests
{
    [WindowsFact]
    public void ANetworkWithoutADatabaseLoadsNoStoredCountsAndKeepsItsProjectData()
    {
        string networkPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".inpx");
        var projectFile = new VHelperFile();
        var odmeResults = projectFile.CorridorODMEResults;
        var streetLightData = projectFile.StreetLightODData;

        Assert.True(NetworkDatabase.LoadNetworkData(networkPath, null, projectFile));

        Assert.Same(odmeResults, projectFile.CorridorODMEResults);
        Assert.Same(streetLightData, projectFile.StreetLightODData);
        Assert.False(File.Exists(NetworkDatabase.ResolveDatabasePath(networkPath)));
    }
}
