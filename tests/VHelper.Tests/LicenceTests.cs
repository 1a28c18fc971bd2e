using System.Net;
using System.Net.Sockets;
using LicenseServer;
using VHelper;
using VHelper.Properties;
using Xunit;

namespace VHelper.Tests;

public class LicenceTests
{
    [Fact]
    public void WithoutALicenceTheThrowingFormThrowsLicenseRequired()
    {
        var ex = Assert.Throws<LicenseRequiredException>(() => DemandConfig.PhaseCallback(0.1));
        Assert.Equal(AppInfo2.LicenseKind.Active, ex.GetLicense());
    }

    [Fact]
    public void WithoutALicenceTheBoolFormSaysLocked()
    {
        Assert.Equal(AppInfo2.LicenseKind.None, AppInfo2.CheckLicense());
        Assert.True(AppInfo2.IsFeatureLocked(0.1));
    }

    [Fact]
    public void TheLicenceServerStandInRefusesARequest()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string address = "http://127.0.0.1:" + port + "/";
        string saved = Settings.Default.LicenseServerUrl;
        try
        {
            Settings.Default.LicenseServerUrl = address;
            using (new LicenseServerStandIn(address))
            {
                var ex = Assert.Throws<LicenseRequiredException>(() => AppInfo2.RequestLicense("user", "machine-id-12", "key", false));
                Assert.Equal(LicenseServerStandIn.Refusal, ex.Message);
            }
            Assert.Equal(AppInfo2.CheckResult.ConnectionFailed, AppInfo2.RequestLicense("user", "machine-id-12", "key", false));
        }
        finally
        {
            Settings.Default.LicenseServerUrl = saved;
        }
    }
}
