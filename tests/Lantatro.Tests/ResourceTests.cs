using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Lantatro.Tests;

public class ResourceTests
{
    private static readonly string Source = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../src"));

    [Fact]
    public void EveryTextKeyTheCodeReadsIsInBothLanguageDictionaries()
    {
        var read = Directory.EnumerateFiles(Source, "*.cs", SearchOption.AllDirectories)
            .SelectMany(file => Regex.Matches(File.ReadAllText(file), "\"(Text\\.[A-Za-z.]+)\"").Select(x => x.Groups[1].Value))
            .ToHashSet();
        Assert.Equal(61, read.Count);
        XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        foreach (var code in new[] { "en-US", "zh-CN" })
        {
            var dictionary = XDocument.Load(Path.Combine(Source, "Resources", "Languages", $"{code}.xaml")).Root.Elements()
                .ToDictionary(e => (string)e.Attribute(x + "Key"), e => e.Value);
            Assert.DoesNotContain(read, key => string.IsNullOrWhiteSpace(dictionary.GetValueOrDefault(key)));
            Assert.Contains("{0}", dictionary["Text.Proxy.Message.Connect.Successfully"]);
        }
    }
}
