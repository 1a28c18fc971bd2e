using System;
using System.IO;
using Xunit;

namespace VHelper.Tests;

public class OsmSourcePackageTests
{
    private static CompressedPackage Pack(string content, string offsets)
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".osm");
        File.WriteAllText(path, content);
        try
        {
            return CompressedPackage.FromFile(path, "area", "osm", offsets);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void PackedFileValidatesAndUnpacksToItsContent()
    {
        var package = Pack("<osm version=\"0.6\"/>", "17999,-36000;-18000,35999");
        package.Validate();
        using var reader = new StreamReader(package.OpenPayloadStream());
        Assert.Equal("<osm version=\"0.6\"/>", reader.ReadToEnd());
    }

    [Fact]
    public void ChangedPayloadFailsTheChecksum()
    {
        var package = Pack("<osm/>", "");
        package.Payload = (byte[])package.Payload.Clone();
        package.Payload[package.Payload.Length - 1] ^= 0xFF;
        Assert.Throws<InvalidDataException>(package.Validate);
    }

    [Theory]
    [InlineData("18000,0")]
    [InlineData("0,36000")]
    [InlineData("1,2;")]
    [InlineData("1;2")]
    public void OffsetOutOfRangeOrMalformedIsRejected(string offsets)
    {
        var package = Pack("<osm/>", offsets);
        Assert.Throws<InvalidDataException>(package.Validate);
    }
}
