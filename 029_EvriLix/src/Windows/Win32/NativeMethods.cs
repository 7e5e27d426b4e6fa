using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Windows.Win32.Foundation;
using static Windows.Win32.PInvoke;

namespace Windows.Win32
{
	[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
	public static class System_Search_ISearchRoot_Extensions
	{
		/// <inheritdoc cref="ISearchRoot.put_Schedule(PCWSTR)"/>
		public static unsafe void put_Schedule(this Windows.Win32.System.Search.ISearchRoot @this, string pszTaskArg)
		{
			fixed (char* pszTaskArgLocal = pszTaskArg)
				@this.put_Schedule(pszTaskArgLocal);
		}

		/// <inheritdoc cref="ISearchRoot.put_RootURL(PCWSTR)"/>
		public static unsafe void put_RootURL(this Windows.Win32.System.Search.ISearchRoot @this, string pszURL)
		{
			fixed (char* pszURLLocal = pszURL)
				@this.put_RootURL(pszURLLocal);
		}

		/// <inheritdoc cref="Windows.Win32.System.Search.ISearchRoot.put_User(PCWSTR)"/>
		public static unsafe void put_User(this Windows.Win32.System.Search.ISearchRoot @this, string pszUser)
		{
			fixed (char* pszUserLocal = pszUser)
				@this.put_User(pszUserLocal);
		}

		/// <inheritdoc cref="Windows.Win32.System.Search.ISearchRoot.put_Password(PCWSTR)"/>
		public static unsafe void put_Password(this Windows.Win32.System.Search.ISearchRoot @this, string pszPassword)
		{
			fixed (char* pszPasswordLocal = pszPassword)
				@this.put_Password(pszPasswordLocal);
		}
	}

	[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
	public static class System_Search_ISearchViewChangedSink_Extensions
	{
		/// <inheritdoc cref="ISearchViewChangedSink.OnChange(int*, SEARCH_ITEM_CHANGE*, BOOL*)"/>
		public static unsafe void OnChange(this Windows.Win32.System.Search.ISearchViewChangedSink @this, in int pdwDocID, in Windows.Win32.System.Search.SEARCH_ITEM_CHANGE pChange, in global::Windows.Win32.Foundation.BOOL pfInView)
		{
			fixed (global::Windows.Win32.Foundation.BOOL* pfInViewLocal = &pfInView)
			fixed (Windows.Win32.System.Search.SEARCH_ITEM_CHANGE* pChangeLocal = &pChange)
				@this.OnChange(in pdwDocID, pChangeLocal, pfInViewLocal);
		}
	}

	[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
	public static class System_WinRT_IInspectable_Extensions
	{
		/// <inheritdoc cref="IInspectable.GetIids(out uint, Guid**)"/>
		public static unsafe void GetIids(this Windows.Win32.System.WinRT.IInspectable @this, out uint iidCount, out global::System.Guid* iids)
		{
			fixed (global::System.Guid** iidsLocal = &iids)
				@this.GetIids(out iidCount, iidsLocal);
		}

		/// <inheritdoc cref="IInspectable.GetRuntimeClassName(HSTRING*)"/>
		public static unsafe void GetRuntimeClassName(this Windows.Win32.System.WinRT.IInspectable @this, out global::Windows.Win32.WindowsDeleteStringSafeHandle className)
		{
			className = new global::Windows.Win32.WindowsDeleteStringSafeHandle((nint)0, true);
			global::Windows.Win32.System.WinRT.HSTRING HSTRINGLocal;
			@this.GetRuntimeClassName(&HSTRINGLocal);
			Marshal.InitHandle(className, (nint)HSTRINGLocal);
		}

		/// <inheritdoc cref="Windows.Win32.System.WinRT.IInspectable.GetTrustLevel(Windows.Win32.System.WinRT.TrustLevel*)"/>
		public static unsafe void GetTrustLevel(this Windows.Win32.System.WinRT.IInspectable @this, out global::Windows.Win32.System.WinRT.TrustLevel trustLevel)
		{
			fixed (global::Windows.Win32.System.WinRT.TrustLevel* trustLevelLocal = &trustLevel)
				@this.GetTrustLevel(trustLevelLocal);
		}
	}

	/// <summary>
	/// Extension methods for <see cref="IEnumExplorerCommand"/>.
	/// </summary>
	[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
	public static class UI_Shell_IEnumExplorerCommand_Extensions
	{
		[OverloadResolutionPriority(1)]
		public static unsafe Windows.Win32.Foundation.HRESULT Next(this Windows.Win32.UI.Shell.IEnumExplorerCommand @this, Windows.Win32.UI.Shell.IExplorerCommand[] pUICommand, out uint pceltFetched)
		{
			fixed (uint* pceltFetchedLocal = &pceltFetched)
				return @this.Next(pUICommand is null ? 0u : (uint)pUICommand.Length, pUICommand, pceltFetchedLocal);
		}

		public static unsafe Windows.Win32.Foundation.HRESULT Next(this Windows.Win32.UI.Shell.IEnumExplorerCommand @this, Windows.Win32.UI.Shell.IExplorerCommand[] pUICommand)
		{
			return @this.Next(pUICommand is null ? 0u : (uint)pUICommand.Length, pUICommand, null);
		}
	}

	/// <summary>
	/// Extension methods for <see cref="IEnumShellItems"/>.
	/// </summary>
	[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
	public static class UI_Shell_IEnumShellItems_Extensions
	{
		[OverloadResolutionPriority(1)]
		public static unsafe void Next(this Windows.Win32.UI.Shell.IEnumShellItems @this, Windows.Win32.UI.Shell.IShellItem[] rgelt, out uint pceltFetched)
		{
			fixed (uint* pceltFetchedLocal = &pceltFetched)
				@this.Next(rgelt is null ? 0u : (uint)rgelt.Length, rgelt, pceltFetchedLocal);
		}

		public static unsafe void Next(this Windows.Win32.UI.Shell.IEnumShellItems @this, Windows.Win32.UI.Shell.IShellItem[] rgelt)
		{
			@this.Next(rgelt is null ? 0u : (uint)rgelt.Length, rgelt, null);
		}
	}

	/// <summary>
	/// Extension methods for <see cref="IExplorerCommand"/>.
	/// </summary>
	[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
	public static class UI_Shell_IExplorerCommand_Extensions
	{
		/// <inheritdoc cref="IExplorerCommand.GetTitle(IShellItemArray, PWSTR*)"/>
		public static unsafe void GetTitle(this Windows.Win32.UI.Shell.IExplorerCommand @this, Windows.Win32.UI.Shell.IShellItemArray psiItemArray, out global::Windows.Win32.Foundation.PWSTR ppszName)
		{
			fixed (global::Windows.Win32.Foundation.PWSTR* ppszNameLocal = &ppszName)
				@this.GetTitle(psiItemArray, ppszNameLocal);
		}

		/// <inheritdoc cref="Windows.Win32.UI.Shell.IExplorerCommand.GetIcon(Windows.Win32.UI.Shell.IShellItemArray, Windows.Win32.Foundation.PWSTR*)"/>
		public static unsafe void GetIcon(this Windows.Win32.UI.Shell.IExplorerCommand @this, Windows.Win32.UI.Shell.IShellItemArray psiItemArray, out global::Windows.Win32.Foundation.PWSTR ppszIcon)
		{
			fixed (global::Windows.Win32.Foundation.PWSTR* ppszIconLocal = &ppszIcon)
				@this.GetIcon(psiItemArray, ppszIconLocal);
		}

		/// <inheritdoc cref="Windows.Win32.UI.Shell.IExplorerCommand.GetToolTip(Windows.Win32.UI.Shell.IShellItemArray, Windows.Win32.Foundation.PWSTR*)"/>
		public static unsafe void GetToolTip(this Windows.Win32.UI.Shell.IExplorerCommand @this, Windows.Win32.UI.Shell.IShellItemArray psiItemArray, out global::Windows.Win32.Foundation.PWSTR ppszInfotip)
		{
			fixed (global::Windows.Win32.Foundation.PWSTR* ppszInfotipLocal = &ppszInfotip)
				@this.GetToolTip(psiItemArray, ppszInfotipLocal);
		}

		/// <inheritdoc cref="Windows.Win32.UI.Shell.IExplorerCommand.GetCanonicalName(Guid*)"/>
		public static unsafe void GetCanonicalName(this Windows.Win32.UI.Shell.IExplorerCommand @this, out global::System.Guid pguidCommandName)
		{
			fixed (global::System.Guid* pguidCommandNameLocal = &pguidCommandName)
				@this.GetCanonicalName(pguidCommandNameLocal);
		}
	}

	[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
	public static class UI_Shell_IExtractImage_Extensions
	{
		/// <inheritdoc cref="IExtractImage.GetLocation(PWSTR, uint, uint*, SIZE*, uint, uint*)"/>
		[OverloadResolutionPriority(1)]
		public static unsafe void GetLocation(this Windows.Win32.UI.Shell.IExtractImage @this, global::System.Span<char> pszPathBuffer, ref uint pdwPriority, in global::Windows.Win32.Foundation.SIZE prgSize, uint dwRecClrDepth, ref uint pdwFlags)
		{
			fixed (global::Windows.Win32.Foundation.SIZE* prgSizeLocal = &prgSize)
			fixed (char* pszPathBufferLocal = &pszPathBuffer.GetPinnableReference())
				@this.GetLocation(pszPathBufferLocal, (uint)pszPathBuffer.Length, ref pdwPriority, prgSizeLocal, dwRecClrDepth, ref pdwFlags);
		}

		/// <inheritdoc cref="IExtractImage.Extract(HBITMAP*)"/>
		public static unsafe void Extract(this Windows.Win32.UI.Shell.IExtractImage @this, out global::Windows.Win32.DeleteObjectSafeHandle phBmpThumbnail)
		{
			phBmpThumbnail = new global::Windows.Win32.DeleteObjectSafeHandle((nint)0, true);
			global::Windows.Win32.Graphics.Gdi.HBITMAP HBITMAPLocal;
			@this.Extract(&HBITMAPLocal);
			Marshal.InitHandle(phBmpThumbnail, (nint)HBITMAPLocal);
		}
	}

	[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
	public static class UI_Shell_IShellIconOverlayIdentifier_Extensions
	{
		/// <inheritdoc cref="IShellIconOverlayIdentifier.IsMemberOf(PCWSTR, uint)"/>
		public static unsafe void IsMemberOf(this Windows.Win32.UI.Shell.IShellIconOverlayIdentifier @this, string pwszPath, uint dwAttrib)
		{
			fixed (char* pwszPathLocal = pwszPath)
				@this.IsMemberOf(pwszPathLocal, dwAttrib);
		}

		/// <inheritdoc cref="IShellIconOverlayIdentifier.GetOverlayInfo(PWSTR, int, int*, uint*)"/>
		[OverloadResolutionPriority(1)]
		public static unsafe void GetOverlayInfo(this Windows.Win32.UI.Shell.IShellIconOverlayIdentifier @this, global::System.Span<char> pwszIconFile, out int pIndex, out uint pdwFlags)
		{
			fixed (char* pwszIconFileLocal = &pwszIconFile.GetPinnableReference())
				@this.GetOverlayInfo(pwszIconFileLocal, pwszIconFile.Length, out pIndex, out pdwFlags);
		}
	}

	[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
	public static class UI_Shell_IShellItem2_Extensions
	{
		/// <inheritdoc cref="IShellItem2.BindToHandler(IBindCtx, Guid*, Guid*, void**)"/>
		public static unsafe void BindToHandler(this Windows.Win32.UI.Shell.IShellItem2 @this, global::Windows.Win32.System.Com.IBindCtx pbc, in global::System.Guid bhid, in global::System.Guid riid, out nint ppv)
		{
			fixed (global::System.Guid* riidLocal = &riid)
			fixed (global::System.Guid* bhidLocal = &bhid)
				@this.BindToHandler(pbc, bhidLocal, riidLocal, out ppv);
		}

		/// <inheritdoc cref="IShellItem2.GetDisplayName(SIGDN, PWSTR*)"/>
		public static unsafe void GetDisplayName(this Windows.Win32.UI.Shell.IShellItem2 @this, Windows.Win32.UI.Shell.SIGDN sigdnName, out global::Windows.Win32.Foundation.PWSTR ppszName)
		{
			fixed (global::Windows.Win32.Foundation.PWSTR* ppszNameLocal = &ppszName)
				@this.GetDisplayName(sigdnName, ppszNameLocal);
		}

		/// <inheritdoc cref="IShellItem2.GetAttributes(SFGAO_FLAGS, SFGAO_FLAGS*)"/>
		public static unsafe void GetAttributes(this Windows.Win32.UI.Shell.IShellItem2 @this, global::Windows.Win32.System.SystemServices.SFGAO_FLAGS sfgaoMask, out global::Windows.Win32.System.SystemServices.SFGAO_FLAGS psfgaoAttribs)
		{
			fixed (global::Windows.Win32.System.SystemServices.SFGAO_FLAGS* psfgaoAttribsLocal = &psfgaoAttribs)
				@this.GetAttributes(sfgaoMask, psfgaoAttribsLocal);
		}

		/// <inheritdoc cref="IShellItem2.GetPropertyStore(GETPROPERTYSTOREFLAGS, Guid*, void**)"/>
		public static unsafe void GetPropertyStore(this Windows.Win32.UI.Shell.IShellItem2 @this, global::Windows.Win32.UI.Shell.PropertiesSystem.GETPROPERTYSTOREFLAGS flags, in global::System.Guid riid, out nint ppv)
		{
			fixed (global::System.Guid* riidLocal = &riid)
				@this.GetPropertyStore(flags, riidLocal, out ppv);
		}

		/// <inheritdoc cref="IShellItem2.GetPropertyStoreWithCreateObject(GETPROPERTYSTOREFLAGS, IUnknown, Guid*, void**)"/>
		public static unsafe void GetPropertyStoreWithCreateObject(this Windows.Win32.UI.Shell.IShellItem2 @this, global::Windows.Win32.UI.Shell.PropertiesSystem.GETPROPERTYSTOREFLAGS flags, object punkCreateObject, in global::System.Guid riid, out nint ppv)
		{
			fixed (global::System.Guid* riidLocal = &riid)
				@this.GetPropertyStoreWithCreateObject(flags, punkCreateObject, riidLocal, out ppv);
		}

		[OverloadResolutionPriority(1)]
		public static unsafe void GetPropertyStoreForKeys(this Windows.Win32.UI.Shell.IShellItem2 @this, global::System.ReadOnlySpan<global::Windows.Win32.Foundation.PROPERTYKEY> rgKeys, global::Windows.Win32.UI.Shell.PropertiesSystem.GETPROPERTYSTOREFLAGS flags, in global::System.Guid riid, out nint ppv)
		{
			fixed (global::System.Guid* riidLocal = &riid)
			fixed (global::Windows.Win32.Foundation.PROPERTYKEY* rgKeysLocal = &rgKeys.GetPinnableReference())
				@this.GetPropertyStoreForKeys(rgKeysLocal, (uint)rgKeys.Length, flags, riidLocal, out ppv);
		}

		/// <inheritdoc cref="IShellItem2.GetPropertyDescriptionList(PROPERTYKEY*, Guid*, void**)"/>
		public static unsafe void GetPropertyDescriptionList(this Windows.Win32.UI.Shell.IShellItem2 @this, in global::Windows.Win32.Foundation.PROPERTYKEY keyType, in global::System.Guid riid, out nint ppv)
		{
			fixed (global::System.Guid* riidLocal = &riid)
			fixed (global::Windows.Win32.Foundation.PROPERTYKEY* keyTypeLocal = &keyType)
				@this.GetPropertyDescriptionList(keyTypeLocal, riidLocal, out ppv);
		}

		/// <inheritdoc cref="IShellItem2.GetProperty(PROPERTYKEY*, PROPVARIANT*)"/>
		public static unsafe void GetProperty(this Windows.Win32.UI.Shell.IShellItem2 @this, in global::Windows.Win32.Foundation.PROPERTYKEY key, out global::Windows.Win32.System.Com.StructuredStorage.PROPVARIANT ppropvar)
		{
			fixed (global::Windows.Win32.Foundation.PROPERTYKEY* keyLocal = &key)
				@this.GetProperty(keyLocal, out ppropvar);
		}

		/// <inheritdoc cref="IShellItem2.GetCLSID(PROPERTYKEY*, Guid*)"/>
		public static unsafe void GetCLSID(this Windows.Win32.UI.Shell.IShellItem2 @this, in global::Windows.Win32.Foundation.PROPERTYKEY key, out global::System.Guid pclsid)
		{
			fixed (global::System.Guid* pclsidLocal = &pclsid)
			fixed (global::Windows.Win32.Foundation.PROPERTYKEY* keyLocal = &key)
				@this.GetCLSID(keyLocal, pclsidLocal);
		}

		/// <inheritdoc cref="IShellItem2.GetFileTime(PROPERTYKEY*, FILETIME*)"/>
		public static unsafe void GetFileTime(this Windows.Win32.UI.Shell.IShellItem2 @this, in global::Windows.Win32.Foundation.PROPERTYKEY key, out global::System.Runtime.InteropServices.ComTypes.FILETIME pft)
		{
			fixed (global::System.Runtime.InteropServices.ComTypes.FILETIME* pftLocal = &pft)
			fixed (global::Windows.Win32.Foundation.PROPERTYKEY* keyLocal = &key)
				@this.GetFileTime(keyLocal, pftLocal);
		}

		/// <inheritdoc cref="IShellItem2.GetInt32(PROPERTYKEY*, int*)"/>
		public static unsafe void GetInt32(this Windows.Win32.UI.Shell.IShellItem2 @this, in global::Windows.Win32.Foundation.PROPERTYKEY key, out int pi)
		{
			fixed (global::Windows.Win32.Foundation.PROPERTYKEY* keyLocal = &key)
				@this.GetInt32(keyLocal, out pi);
		}

		/// <inheritdoc cref="IShellItem2.GetString(PROPERTYKEY*, PWSTR*)"/>
		public static unsafe void GetString(this Windows.Win32.UI.Shell.IShellItem2 @this, in global::Windows.Win32.Foundation.PROPERTYKEY key, out global::Windows.Win32.Foundation.PWSTR ppsz)
		{
			fixed (global::Windows.Win32.Foundation.PWSTR* ppszLocal = &ppsz)
			fixed (global::Windows.Win32.Foundation.PROPERTYKEY* keyLocal = &key)
				@this.GetString(keyLocal, ppszLocal);
		}

		/// <inheritdoc cref="IShellItem2.GetUInt32(PROPERTYKEY*, uint*)"/>
		public static unsafe void GetUInt32(this Windows.Win32.UI.Shell.IShellItem2 @this, in global::Windows.Win32.Foundation.PROPERTYKEY key, out uint pui)
		{
			fixed (global::Windows.Win32.Foundation.PROPERTYKEY* keyLocal = &key)
				@this.GetUInt32(keyLocal, out pui);
		}

		/// <inheritdoc cref="IShellItem2.GetUInt64(PROPERTYKEY*, ulong*)"/>
		public static unsafe void GetUInt64(this Windows.Win32.UI.Shell.IShellItem2 @this, in global::Windows.Win32.Foundation.PROPERTYKEY key, out ulong pull)
		{
			fixed (global::Windows.Win32.Foundation.PROPERTYKEY* keyLocal = &key)
				@this.GetUInt64(keyLocal, out pull);
		}

		/// <inheritdoc cref="IShellItem2.GetBool(PROPERTYKEY*, BOOL*)"/>
		public static unsafe void GetBool(this Windows.Win32.UI.Shell.IShellItem2 @this, in global::Windows.Win32.Foundation.PROPERTYKEY key, out global::Windows.Win32.Foundation.BOOL pf)
		{
			fixed (global::Windows.Win32.Foundation.BOOL* pfLocal = &pf)
			fixed (global::Windows.Win32.Foundation.PROPERTYKEY* keyLocal = &key)
				@this.GetBool(keyLocal, pfLocal);
		}
	}

	[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
	public static class UI_Shell_IShellItemArray_Extensions
	{
		/// <inheritdoc cref="IShellItemArray.BindToHandler(IBindCtx, Guid*, Guid*, void**)"/>
		public static unsafe void BindToHandler(this Windows.Win32.UI.Shell.IShellItemArray @this, global::Windows.Win32.System.Com.IBindCtx pbc, in global::System.Guid bhid, in global::System.Guid riid, out nint ppvOut)
		{
			fixed (global::System.Guid* riidLocal = &riid)
			fixed (global::System.Guid* bhidLocal = &bhid)
				@this.BindToHandler(pbc, bhidLocal, riidLocal, out ppvOut);
		}

		/// <inheritdoc cref="IShellItemArray.GetPropertyStore(GETPROPERTYSTOREFLAGS, Guid*, void**)"/>
		public static unsafe void GetPropertyStore(this Windows.Win32.UI.Shell.IShellItemArray @this, global::Windows.Win32.UI.Shell.PropertiesSystem.GETPROPERTYSTOREFLAGS flags, in global::System.Guid riid, out nint ppv)
		{
			fixed (global::System.Guid* riidLocal = &riid)
				@this.GetPropertyStore(flags, riidLocal, out ppv);
		}

		/// <inheritdoc cref="IShellItemArray.GetPropertyDescriptionList(PROPERTYKEY*, Guid*, void**)"/>
		public static unsafe void GetPropertyDescriptionList(this Windows.Win32.UI.Shell.IShellItemArray @this, in global::Windows.Win32.Foundation.PROPERTYKEY keyType, in global::System.Guid riid, out nint ppv)
		{
			fixed (global::System.Guid* riidLocal = &riid)
			fixed (global::Windows.Win32.Foundation.PROPERTYKEY* keyTypeLocal = &keyType)
				@this.GetPropertyDescriptionList(keyTypeLocal, riidLocal, out ppv);
		}

		/// <inheritdoc cref="IShellItemArray.GetAttributes(SIATTRIBFLAGS, SFGAO_FLAGS, SFGAO_FLAGS*)"/>
		public static unsafe void GetAttributes(this Windows.Win32.UI.Shell.IShellItemArray @this, Windows.Win32.UI.Shell.SIATTRIBFLAGS AttribFlags, global::Windows.Win32.System.SystemServices.SFGAO_FLAGS sfgaoMask, out global::Windows.Win32.System.SystemServices.SFGAO_FLAGS psfgaoAttribs)
		{
			fixed (global::Windows.Win32.System.SystemServices.SFGAO_FLAGS* psfgaoAttribsLocal = &psfgaoAttribs)
				@this.GetAttributes(AttribFlags, sfgaoMask, psfgaoAttribsLocal);
		}
	}

	[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
	public static class UI_Shell_IShellItem_Extensions
	{
		/// <inheritdoc cref="IShellItem.BindToHandler(IBindCtx, Guid*, Guid*, void**)"/>
		public static unsafe void BindToHandler(this Windows.Win32.UI.Shell.IShellItem @this, global::Windows.Win32.System.Com.IBindCtx pbc, in global::System.Guid bhid, in global::System.Guid riid, out nint ppv)
		{
			fixed (global::System.Guid* riidLocal = &riid)
			fixed (global::System.Guid* bhidLocal = &bhid)
				@this.BindToHandler(pbc, bhidLocal, riidLocal, out ppv);
		}

		/// <inheritdoc cref="IShellItem.GetDisplayName(SIGDN, PWSTR*)"/>
		public static unsafe void GetDisplayName(this Windows.Win32.UI.Shell.IShellItem @this, Windows.Win32.UI.Shell.SIGDN sigdnName, out global::Windows.Win32.Foundation.PWSTR ppszName)
		{
			fixed (global::Windows.Win32.Foundation.PWSTR* ppszNameLocal = &ppszName)
				@this.GetDisplayName(sigdnName, ppszNameLocal);
		}

		/// <inheritdoc cref="IShellItem.GetAttributes(Windows.Win32.System.SystemServices.SFGAO_FLAGS, Windows.Win32.System.SystemServices.SFGAO_FLAGS*)"/>
		public static unsafe void GetAttributes(this Windows.Win32.UI.Shell.IShellItem @this, global::Windows.Win32.System.SystemServices.SFGAO_FLAGS sfgaoMask, out global::Windows.Win32.System.SystemServices.SFGAO_FLAGS psfgaoAttribs)
		{
			fixed (global::Windows.Win32.System.SystemServices.SFGAO_FLAGS* psfgaoAttribsLocal = &psfgaoAttribs)
				@this.GetAttributes(sfgaoMask, psfgaoAttribsLocal);
		}
	}

	[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
	public static class UI_Shell_IStorageProviderCopyHook_Extensions
	{
		/// <inheritdoc cref="IStorageProviderCopyHook.CopyCallback(HWND, uint, uint, PCWSTR, uint, PCWSTR, uint, uint*)"/>
		public static unsafe void CopyCallback(this Windows.Win32.UI.Shell.IStorageProviderCopyHook @this, global::Windows.Win32.Foundation.HWND hwnd, uint operation, uint flags, string srcFile, uint srcAttribs, string destFile, uint destAttribs, out uint result)
		{
			fixed (char* destFileLocal = destFile)
			fixed (char* srcFileLocal = srcFile)
				@this.CopyCallback(hwnd, operation, flags, srcFileLocal, srcAttribs, destFileLocal, destAttribs, out result);
		}
	}

	[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
	public static class UI_Shell_IThumbnailProvider_Extensions
	{
		/// <inheritdoc cref="IThumbnailProvider.GetThumbnail(uint, HBITMAP*, WTS_ALPHATYPE*)"/>
		public static unsafe void GetThumbnail(this Windows.Win32.UI.Shell.IThumbnailProvider @this, uint cx, out global::Windows.Win32.DeleteObjectSafeHandle phbmp, out Windows.Win32.UI.Shell.WTS_ALPHATYPE pdwAlpha)
		{
			fixed (Windows.Win32.UI.Shell.WTS_ALPHATYPE* pdwAlphaLocal = &pdwAlpha)
			{
				phbmp = new global::Windows.Win32.DeleteObjectSafeHandle((nint)0, true);
				global::Windows.Win32.Graphics.Gdi.HBITMAP HBITMAPLocal;
				@this.GetThumbnail(cx, &HBITMAPLocal, pdwAlphaLocal);
				Marshal.InitHandle(phbmp, (nint)HBITMAPLocal);
			}
		}
	}

	[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
	public static class UI_Shell_PropertiesSystem_IInitializeWithFile_Extensions
	{
		/// <inheritdoc cref="IInitializeWithFile.Initialize(PCWSTR, uint)"/>
		public static unsafe void Initialize(this Windows.Win32.UI.Shell.PropertiesSystem.IInitializeWithFile @this, string pszFilePath, uint grfMode)
		{
			fixed (char* pszFilePathLocal = pszFilePath)
				@this.Initialize(pszFilePathLocal, grfMode);
		}
	}

	[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
	public static class UI_Shell_PropertiesSystem_IPropertyStore_Extensions
	{
		/// <inheritdoc cref="IPropertyStore.GetAt(uint, PROPERTYKEY*)"/>
		public static unsafe void GetAt(this Windows.Win32.UI.Shell.PropertiesSystem.IPropertyStore @this, uint iProp, out global::Windows.Win32.Foundation.PROPERTYKEY pkey)
		{
			fixed (global::Windows.Win32.Foundation.PROPERTYKEY* pkeyLocal = &pkey)
				@this.GetAt(iProp, pkeyLocal);
		}

		/// <inheritdoc cref="IPropertyStore.GetValue(PROPERTYKEY*, PROPVARIANT*)"/>
		public static unsafe void GetValue(this Windows.Win32.UI.Shell.PropertiesSystem.IPropertyStore @this, in global::Windows.Win32.Foundation.PROPERTYKEY key, out global::Windows.Win32.System.Com.StructuredStorage.PROPVARIANT pv)
		{
			fixed (global::Windows.Win32.Foundation.PROPERTYKEY* keyLocal = &key)
				@this.GetValue(keyLocal, out pv);
		}

		/// <inheritdoc cref="IPropertyStore.SetValue(PROPERTYKEY*, PROPVARIANT*)"/>
		public static unsafe void SetValue(this Windows.Win32.UI.Shell.PropertiesSystem.IPropertyStore @this, in global::Windows.Win32.Foundation.PROPERTYKEY key, in global::Windows.Win32.System.Com.StructuredStorage.PROPVARIANT propvar)
		{
			fixed (global::Windows.Win32.Foundation.PROPERTYKEY* keyLocal = &key)
				@this.SetValue(keyLocal, propvar);
		}
	}
}
