using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autofac;
using EvriLix.COM;
using EvriLix.COM.Contracts;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Windows.Win32.Foundation;
using Windows.Win32.UI.Shell;
using Xunit;

namespace EvriLix.Tests;

public class ComTests
{
    /// <summary>A shell item whose handlers all fail, each with the next exception given.</summary>
    private sealed class FailingShellItem(params Exception[] failures) : IShellItem
    {
        public List<Guid> Asked { get; } = new();

        public unsafe void BindToHandler(Windows.Win32.System.Com.IBindCtx pbc, Guid* bhid, Guid* riid, out nint ppv)
        {
            Asked.Add(*riid);
            throw failures[Asked.Count - 1];
        }

        public void GetParent(out IShellItem ppsi) => throw new NotSupportedException();
        public unsafe void GetDisplayName(SIGDN sigdnName, PWSTR* ppszName) => throw new NotSupportedException();
        public unsafe void GetAttributes(Windows.Win32.System.SystemServices.SFGAO_FLAGS sfgaoMask, Windows.Win32.System.SystemServices.SFGAO_FLAGS* psfgaoAttribs) => throw new NotSupportedException();
        public void Compare(IShellItem psi, uint hint, out int piOrder) => throw new NotSupportedException();
    }

    private static IWindowsThumbnailHandlerFactory Factory()
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<ComModule.V4>();
        builder.RegisterInstance(NullLoggerFactory.Instance).As<ILoggerFactory>();
        builder.RegisterGeneric(typeof(Logger<>)).As(typeof(ILogger<>));
        return builder.Build().Resolve<IWindowsThumbnailHandlerFactory>();
    }

    [Fact]
    public void ThumbnailHandler_FallsBackFromThumbnailProviderToExtractImage_AndGivesNoneWhenNeitherIsRegistered()
    {
        var item = new FailingShellItem(new NotImplementedException(), new COMException("not registered", unchecked((int)0x80040154)));

        Assert.Null(Factory().GetThumbnailHandler(item));
        Assert.Equal(new[] { typeof(IThumbnailProvider).GUID, typeof(IExtractImage).GUID }, item.Asked);
    }

    [Fact]
    public void ThumbnailHandler_OtherFailureStopsWithoutTryingTheExtractor()
    {
        var item = new FailingShellItem(new InvalidOperationException("broken handler"));

        Assert.Null(Factory().GetThumbnailHandler(item));
        Assert.Equal(new[] { typeof(IThumbnailProvider).GUID }, item.Asked);
    }
}
