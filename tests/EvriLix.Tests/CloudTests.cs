using EvriLix.Cloud.RalveRia.Utils;
using Xunit;

namespace EvriLix.Tests;

/// <summary>
/// 049: the sync core's results as the error helper makes them from the core's errors. (The locker delete's retries
/// wait on Constants, whose Windows folder paths do not initialize on Linux.)
/// </summary>
public class CloudTests
{
    [Fact]
    public void The_core_reports_success_by_giving_no_error_and_failure_with_its_code()
    {
        var helper = new RalveRiaErrorHelper();

        Assert.True(helper.ConvertToRalveRiaResult(null).Success);
        var failed = helper.ConvertToRalveRiaResult(new ralveria_bridge.ErrorInfo(102020, "checksum"));
        Assert.False(failed.Success);
        Assert.Equal(102020, failed.Error.Code);
        Assert.True(helper.IsChecksumError(failed.Error.Code));
    }
}
