using System;
using System.IO;
using System.Reflection;
using EvriLix.Core.Json;
using EvriLix.SystemBase.Converters;
using EvriLix.SystemBase.Utils;
using Newtonsoft.Json;
using Xunit;
using SysIO = EvriLix.SystemBase.IO;

namespace EvriLix.Tests;

public class SystemBaseTests
{
    [AppScope(lifetimeScope: true, appUsing: AppUsing.SysTray)]
    private class TrayService { }

    [AppScope(Scope.UI, toReset: true, priority: AppUsing.High)]
    private class UiService { }

    [AppScope(inheritanceLevel: Scope.Tray)]
    private class InheritedScopeService { }

    [AppScope(typeof(IDisposable), Using = AppUsing.Transient)]
    private class InterfaceService { }

    [AppScope(Scope.SINGLETON, true, AppUsing.Main | AppUsing.Tray)]
    private class MainService { }

    [AppScope(Scope.Single, false, AppUsing.Yes)]
    private class ConcreteService { }

    private static AppScope Read<T>() => (AppScope)Attribute.GetCustomAttribute(typeof(T), typeof(AppScope), false);

    [Fact]
    public void AppScope_GivesTheScanTheScopeUsesAndInterfaceRegistration()
    {
        Assert.Equal(Scope.Singleton, Read<TrayService>().Scope);
        Assert.True(Read<TrayService>().UsingInApp.HasFlag(AppUsing.SysTray));
        Assert.False(Read<TrayService>().UsingInApp.HasFlag(AppUsing.Tray));
        Assert.True(Read<TrayService>().RegisterAsInterface);
        Assert.False(Read<ConcreteService>().RegisterAsInterface);

        Assert.Equal(Scope.UI, Read<UiService>().Scope);
        Assert.True(Read<UiService>().Scope == Scope.Singleton && Read<InheritedScopeService>().Scope == Scope.SingleInstance);
        Assert.Equal(AppUsing.High, Read<UiService>().UsingInApp);
        Assert.Equal(Scope.Tray, Read<InheritedScopeService>().Scope);

        Assert.True(Read<InterfaceService>().RegisterAsInterface);
        Assert.Equal(AppUsing.Transient, Read<InterfaceService>().UsingInApp);

        var main = Read<MainService>();
        Assert.Equal(Scope.Singleton, main.Scope);
        Assert.True(main.RegisterAsInterface);
        Assert.True(main.UsingInApp.HasFlag(AppUsing.Main) && main.UsingInApp.HasFlag(AppUsing.Tray));
        Assert.False(main.UsingInApp.HasFlag(AppUsing.Both));
    }

    [Fact]
    public void AppScope_IsNotInheritedByADerivedClass()
    {
        Assert.Null(Attribute.GetCustomAttribute(typeof(DerivedService), typeof(AppScope), false));
        Assert.False(typeof(AppScope).GetCustomAttribute<AttributeUsageAttribute>().Inherited);
    }

    private class DerivedService : MainService { }

    [Fact]
    public void LongPathPrefix_IsAddedOnceAndRemoved()
    {
        Assert.Equal(@"\\?\C:\a\b", SysIO.AddLongPathPrefix(@"C:\a\b"));
        Assert.Equal(@"\\?\C:\a", SysIO.AddLongPathPrefix(@"\\?\C:\a"));
        Assert.Equal(@"\\?\UNC\server\share", SysIO.AddLongPathPrefix(@"\\server\share"));
        Assert.Equal(@"\\server\share", SysIO.RemoveLongPathPrefix(@"\\?\UNC\server\share"));
        Assert.Equal(@"C:\a", SysIO.RemoveLongPathPrefix(@"\\?\C:\a"));
        Assert.Null(SysIO.RemoveLongPathPrefix(null));
    }

    [Fact]
    public void FileHelpers_ReadTheDisk()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        SysIO.CreateDirectory(dir);
        try
        {
            Assert.True(SysIO.DirectoryIsEmpty(dir));
            string file = SysIO.PathCombine(dir, "a.txt");
            Assert.False(SysIO.IsFileReadable(file));
            using (SysIO.Create(file)) { }
            Assert.False(SysIO.DirectoryIsEmpty(dir));
            Assert.True(SysIO.IsFileReadable(file));
            Assert.False(SysIO.IsFolder(file));
            Assert.True(SysIO.IsFolder(dir));
            Assert.Equal("a.txt", SysIO.GetFullFileName(file));
            Assert.Throws<ArgumentException>(() => SysIO.GetFullFileName(" "));
        }
        finally
        {
            SysIO.DeleteDirectory(dir);
        }

        Assert.False(SysIO.DirectoryExists(dir));
    }

    [Fact]
    public void Base64Url_IsUrlSafeWithoutPadding()
    {
        byte[] data = { 0xfb, 0xff, 0xfe, 0x01 };
        string text = Base64Url.Encode(data);
        Assert.Equal("-__-AQ", text);
        Assert.Equal(data, Base64Url.Decode(text));
        Assert.Equal(data, Base64Url.Decode("-__-AQ=="));
    }

    [Fact]
    public void UrlSafeBase64Converter_WritesAndReadsBytes()
    {
        byte[] data = { 0xfb, 0xff, 0xfe, 0x01 };
        string json = JsonConvert.SerializeObject(data, new UrlSafeBase64Converter());
        Assert.Equal("\"-__-AQ==\"", json);
        Assert.Equal(data, JsonConvert.DeserializeObject<byte[]>(json, new UrlSafeBase64Converter()));
    }
}
