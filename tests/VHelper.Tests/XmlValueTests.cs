using System;
using System.Xml;
using Xunit;

namespace VHelper.Tests;

// Network files are read and written through XmlValueParser: values are culture-independent, whole
// numbers may come in floating form, and what the formatters write parses back.
public class XmlValueTests
{
    private static XmlNode Node(string xml)
    {
        var document = new XmlDocument();
        document.LoadXml(xml);
        return document.DocumentElement;
    }

    [Fact]
    public void AttributesParseInvariantlyOrFallBackToTheDefault()
    {
        XmlNode node = Node("<link no='1e3' len='12.5' bad='12,5' half='2.5'/>");
        Assert.Equal(1000, XmlValueParser.GetAttributeOrDefault(node, "no", 0));
        Assert.Equal(12.5, XmlValueParser.GetAttributeOrDefault(node, "len", 0d));
        Assert.Equal(-1d, XmlValueParser.GetAttributeOrDefault(node, "bad", -1d));
        Assert.Equal(-1, XmlValueParser.GetAttributeOrDefault(node, "half", -1));
        Assert.Equal(7, XmlValueParser.GetAttributeOrDefault(node, "missing", 7));
    }

    [Fact]
    public void FormattedValuesParseBack()
    {
        foreach (double value in new[] { double.PositiveInfinity, double.NegativeInfinity, 0.1, 0.00001 })
        {
            Assert.True(XmlValueParser.TryParseValue(XmlValueParser.FormatDouble(value), out double parsed));
            Assert.Equal(value, parsed);
        }
        Assert.True(XmlValueParser.TryParseValue(XmlValueParser.FormatBool(true), out bool flag) && flag);
        Assert.True(XmlValueParser.TryParseValue("FALSE", out flag) && !flag);
        Assert.False(XmlValueParser.TryParseValue("yes", out flag));
    }

    [Fact]
    public void ParseOrThrowRejectsText()
    {
        Assert.Throws<FormatException>(() => XmlValueParser.ParseOrThrow<long>("abc"));
    }
}
