using JALVIVIK.WWH.Client;
using Xunit;

namespace Tests.WWH;

public class WwhResponseParserTests
{
    [Fact]
    public void ParsesActionsKeysValuesAndParameter()
    {
        var parsed = new WWHResponseParser().ParseReponse(
            "[{\"action\":\"call\",\"key\":\"connectvpn\",\"values\":[\"a\",1],\"val1\":\"p\"},{\"action\":\"setdelays\"}]");

        Assert.Equal(2, parsed.Count);
        Assert.Equal("call", parsed[0].Action);
        Assert.Equal("connectvpn", parsed[0].Key);
        Assert.Equal(new[] { "a", "1" }, parsed[0].Values);
        Assert.Equal("p", parsed[0].Parameter);
        Assert.Equal("", parsed[1].Key);
    }

    [Theory]
    [InlineData("")]
    [InlineData("not json")]
    [InlineData("{\"action\":\"call\"}")]
    public void MalformedResponsesGiveNoEntries(string response)
    {
        Assert.Empty(new WWHResponseParser().ParseReponse(response));
    }

    [Fact]
    public void NonScalarValueStopsAtTheEntriesParsedSoFar()
    {
        var parsed = new WWHResponseParser().ParseReponse(
            "[{\"action\":\"a\"},{\"action\":\"b\",\"values\":[{\"x\":1}]},{\"action\":\"c\"}]");

        Assert.Single(parsed);
        Assert.Equal("a", parsed[0].Action);
    }
}
