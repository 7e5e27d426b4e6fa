using EvriLix.FeatureToggle.Models;
using Newtonsoft.Json;
using Xunit;

namespace EvriLix.Tests;

public class FeatureToggleTests
{
    [Fact]
    public void AdditionalDataReadsTheAvailabilityRangeOfAFeatureFlag()
    {
        var data = JsonConvert.DeserializeObject<AdditionalData>("{\"Availability\":\"5-20\",\"Environment\":\"prod\"}");
        Assert.Equal(5, data.Availability.Minimum);
        Assert.Equal(20, data.Availability.Maximum);
        Assert.Equal("prod", data.Environment);

        Assert.Contains("\"Availability\":\"5-20\"", JsonConvert.SerializeObject(data));
        Assert.Null(JsonConvert.DeserializeObject<AdditionalData>("{\"Availability\":null}").Availability);
        Assert.ThrowsAny<System.Exception>(() => JsonConvert.DeserializeObject<AdditionalData>("{\"Availability\":\"five-20\"}"));
    }
}
