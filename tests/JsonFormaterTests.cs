using Xunit;

public class JsonFormaterTests
{
    /// <summary>
    /// Both formatters break lines at , { } [ ] outside strings only; text inside a string value,
    /// escaped quotes and backslashes included, is copied as it is.
    /// </summary>
    [Fact]
    public void Format_BreaksOutsideStringValuesOnly()
    {
        string json = @"{""a"":""x,{y}[\""z\\]"",""b"":[1,2]}";
        string expected = @"{
""a"":""x,{y}[\""z\\]""
,""b"":[
	1
	,2
]
}".Replace("\r\n", "\n").Replace("\n", System.Environment.NewLine);

        Assert.Equal(expected, new DataSchema.JsonFormater().Format(json));
        Assert.Equal(expected, new WpfApplication1.JsonFormater().Format(json));
    }
}
