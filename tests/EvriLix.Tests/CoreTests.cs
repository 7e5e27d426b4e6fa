using System;
using System.Security;
using EvriLix.Core.Authentication;
using EvriLix.Core.Communication.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using Newtonsoft.Json;
using Xunit;

namespace EvriLix.Tests;

public class CoreTests
{
    [Fact]
    public void Result_CarriesSuccessOrErrorAndCode()
    {
        Assert.True(Result.Ok(5).Success);
        Assert.Equal(5, Result.Ok(5).Value);

        var failed = Result.Fail<int>("no", 7);
        Assert.False(failed.Success);
        Assert.Equal("no", failed.Error);
        Assert.Equal(7, failed.ErrorCode);
        Assert.Equal(-1, Result.Fail().ErrorCode);
        Assert.Equal(7, Result.Fail<string>(failed).ErrorCode);
        Assert.Equal(string.Empty, Result.Ok().Error);
    }

    [Fact]
    public void Result_RefusesASuccessWithAnError()
    {
        Assert.Throws<ArgumentException>(() => new Result<int>(1, true, "error"));
    }

    [Fact]
    public void Response_TravelsAsJsonWithItsErrorCode()
    {
        var answer = JsonConvert.DeserializeObject<BooleanResponse>(new BooleanResponse(true).ToJson());
        Assert.True(answer.ResponseValue);
        Assert.Equal(ErrorCode.NoError, answer.ErrorCode);

        var failed = JsonConvert.DeserializeObject<LockerCreateResult>(
            new LockerCreateResult(ErrorCode.UnhandledException, "boom").ToJson());
        Assert.Equal(ErrorCode.UnhandledException, failed.ErrorCode);
        Assert.Equal("boom", failed.ErrorMessage);
    }

    [Fact]
    public void Credentials_RefuseAnEmptyEmailOrPassword()
    {
        var password = new SecureString();
        password.AppendChar('x');
        Assert.Equal("a@b.c", new Credentials("a@b.c", password).Email);
        Assert.Throws<ArgumentException>(() => new Credentials("", password));
        Assert.Throws<ArgumentException>(() => new Credentials("a@b.c", new SecureString()));
        Assert.Throws<ArgumentNullException>(() => Guard.NotNull(null, "x"));
        Assert.True(Guard.IsValidEmail("a.b@c.de"));
        Assert.False(Guard.IsValidEmail("a@"));
    }

    [Fact]
    public void StringExtensions_ReadVersionsAndFileNames()
    {
        Assert.Equal(3, "3.0.0".ToVersionMajor());
        Assert.Equal(0, ((string)null).ToVersionMajor());
        Assert.True("Taxes 2024".IsValidFileNameSymbols());
        Assert.False("a:b?".IsValidFileNameSymbols());
        Assert.Equal("a_b_", "a:b?".ReplaceInvalidFileNameSymbols());
        Assert.True("ABC".EqualsIgnoringCase("abc"));
    }
}
