/*
 * Wraps the same Cloud Filter calls for a fixed FileIdentity struct, whose length is always passed
 * as CloudFilterConstants.FILE_IDENTITY_SIZE. Handle-based methods do the native work. Path-based
 * overloads open a SafeWin32FileHandle, delegate to them, and dispose the handle on return. Native
 * failures throw through ThrowOnFailure; only GetBasicPlaceholderInfo turns the not-a-cloud-file
 * result into a null return.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.CloudFilter.Constants;
using EvriLix.CloudFilter.Models;
using EvriLix.CloudFilter.Utilities;
using EvriLix.CloudFilter.Wrappers.MemoryWrappers;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Utility.Handles;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.CloudFilters;
using CF_FS_METADATA = Windows.Win32.Storage.CloudFilters.CF_FS_METADATA;

namespace EvriLix.CloudFilter.Services
{
	[ExcludeFromCodeCoverage]
	internal class CloudFilterApi : ICloudFilterApi
	{
		/// <summary>
		/// Compared only in GetBasicPlaceholderInfo. Every other method throws on this result.
		/// </summary>
		private const int HResultNotACloudFile = unchecked((int)0x80070178);

		public unsafe void UpdatePlaceholder(SafeFileHandle fileHandle, PlaceholderUpdateData placeholderUpdateData)
		{

			// The identity is copied to unmanaged memory, then passed as a pointer with an
			// explicit constant length, not a length derived from the struct.
			using var cFileIdentity = new UnmanagedStruct<FileIdentity>(placeholderUpdateData.FileIdentity);
			var hr = PInvoke.CfUpdatePlaceholder(fileHandle,
				placeholderUpdateData.FileMetadata?.ToCfFsMetadata(),
				(FileIdentity*)cFileIdentity,
				(uint)CloudFilterConstants.FILE_IDENTITY_SIZE,
				default,
				placeholderUpdateData.MarkInSync ? CF_UPDATE_FLAGS.CF_UPDATE_FLAG_MARK_IN_SYNC : CF_UPDATE_FLAGS.CF_UPDATE_FLAG_NONE, null, null);

			hr.ThrowOnFailure();

			// The pin is reset before dehydrating, here with the Dehydrate pin flag, and only
			// after the update succeeded.
			if (placeholderUpdateData.PerformDehydration)
			{
				SetPinState(fileHandle, FilePinState.Unspecified, FilePinFlags.Dehydrate);
				DehydratePlaceholder(fileHandle);
			}
		}

		/// <summary>
		/// Offset 0 and length -1 cover the whole file, dehydrated with the background flag.
		/// </summary>
		public unsafe void DehydratePlaceholder(SafeFileHandle fileHandle)
			=>
				PInvoke.CfDehydratePlaceholder(fileHandle, 0, -1, CF_DEHYDRATE_FLAGS.CF_DEHYDRATE_FLAG_BACKGROUND, null).ThrowOnFailure();

		public unsafe void ConvertToPlaceholder(SafeFileHandle fileHandle, FileIdentity fileIdentity, bool markInSync)
		{
			using var cFileIdentity = new UnmanagedStruct<FileIdentity>(fileIdentity);
			PInvoke.CfConvertToPlaceholder(
				fileHandle,
				(FileIdentity*)cFileIdentity,
				(uint)CloudFilterConstants.FILE_IDENTITY_SIZE,
				markInSync ? CF_CONVERT_FLAGS.CF_CONVERT_FLAG_MARK_IN_SYNC : CF_CONVERT_FLAGS.CF_CONVERT_FLAG_NONE, null, null
				).ThrowOnFailure();
		}

		public unsafe BasicPlaceholderInfo GetBasicPlaceholderInfo(SafeFileHandle fileHandle)
		{
			// The buffer is the header size plus FILE_IDENTITY_SIZE for the trailing identity.
			var size = Marshal.SizeOf<CF_PLACEHOLDER_BASIC_INFO>() + CloudFilterConstants.FILE_IDENTITY_SIZE;
			using var basicInfo = new UnmanagedMemory(size);

			uint returnedLength;
			var hr = PInvoke.CfGetPlaceholderInfo(fileHandle, CF_PLACEHOLDER_INFO_CLASS.CF_PLACEHOLDER_INFO_BASIC, (void*)basicInfo, basicInfo.Size, &returnedLength);

			// The placeholder can be reverted at any time,
			// so a file that is no longer a cloud file yields no info.
			if (hr.Value == HResultNotACloudFile)
				return null!;

			hr.ThrowOnFailure();

			// Reads the fixed header, then the FileIdentity found at its field offset in the same
			// buffer.
			var phBasicInfo = Marshal.PtrToStructure<CF_PLACEHOLDER_BASIC_INFO>((nint)basicInfo.Pointer);

			var fileIdentityOffset = Marshal.OffsetOf<CF_PLACEHOLDER_BASIC_INFO>(nameof(CF_PLACEHOLDER_BASIC_INFO.FileIdentity));
			var rawFileIdentity = Marshal.PtrToStructure<FileIdentity>((nint)basicInfo.Pointer + fileIdentityOffset);

			return new BasicPlaceholderInfo
			{
				PinState = phBasicInfo.PinState.ToFilePinState(),
				InSyncState = phBasicInfo.InSyncState.ToFileInSyncState(),
				FileId = phBasicInfo.FileId,
				SyncRootFileId = phBasicInfo.SyncRootFileId,
				FileIdentity = rawFileIdentity
			};
		}

		public unsafe StandardPlaceholderInfo GetStandardPlaceholderInfo(SafeFileHandle fileHandle)
		{
			// Same layout as the basic read. There is no not-a-cloud-file check here, so that
			// result throws like any other failure.
			var size = Marshal.SizeOf<CF_PLACEHOLDER_STANDARD_INFO>() + CloudFilterConstants.FILE_IDENTITY_SIZE;
			using var buffer = new UnmanagedMemory(size);

			uint returnedLength;
			var hr = PInvoke.CfGetPlaceholderInfo(fileHandle, CF_PLACEHOLDER_INFO_CLASS.CF_PLACEHOLDER_INFO_STANDARD, (void*)buffer, buffer.Size, &returnedLength);
			hr.ThrowOnFailure();

			var phStandardInfo = Marshal.PtrToStructure<CF_PLACEHOLDER_STANDARD_INFO>((nint)buffer.Pointer);

			var fileIdentityOffset = Marshal.OffsetOf<CF_PLACEHOLDER_STANDARD_INFO>(nameof(CF_PLACEHOLDER_STANDARD_INFO.FileIdentity));
			var rawFileIdentity = Marshal.PtrToStructure<FileIdentity>((nint)buffer.Pointer + fileIdentityOffset);

			return new StandardPlaceholderInfo
			{
				OnDiskDataSize = phStandardInfo.OnDiskDataSize,
				ValidatedDataSize = phStandardInfo.ValidatedDataSize,
				ModifiedDataSize = phStandardInfo.ModifiedDataSize,
				PropertiesSize = phStandardInfo.PropertiesSize,
				PinState = phStandardInfo.PinState.ToFilePinState(),
				InSyncState = phStandardInfo.InSyncState.ToFileInSyncState(),
				FileId = phStandardInfo.FileId,
				SyncRootFileId = phStandardInfo.SyncRootFileId,
				FileIdentity = rawFileIdentity
			};
		}

		public unsafe void SetPinState(SafeFileHandle fileHandle, FilePinState pinState, FilePinFlags pinFlags) => PInvoke.CfSetPinState(fileHandle, pinState.ToCfFilePinState(), pinFlags.ToCfSetPinFlags(), null).ThrowOnFailure();

		/// <summary>
		/// The handle is opened with no access rights and no sharing, then used to hydrate the
		/// whole file.
		/// </summary>
		public unsafe void HydratePlaceholder(string placeholderPath)
		{
			using var fileHandle = new SafeWin32FileHandle(placeholderPath, DesiredAccess.None, FileShare.None);
			PInvoke.CfHydratePlaceholder(fileHandle, 0, -1, CF_HYDRATE_FLAGS.CF_HYDRATE_FLAG_NONE, null).ThrowOnFailure();
		}

		public void DehydratePlaceholder(string placeholderPath)
		{
			using var fileHandle = new SafeWin32FileHandle(placeholderPath, DesiredAccess.None, FileShare.None);
			this.DehydratePlaceholder(fileHandle);
		}

		public void UpdatePlaceholder(string placeholderPath, PlaceholderUpdateData placeholderUpdateData)
		{
			using var fileHandle = new SafeWin32FileHandle(placeholderPath, DesiredAccess.None, FileShare.None);
			UpdatePlaceholder(fileHandle, placeholderUpdateData);
		}

		public void SetPinState(string placeholderPath, FilePinState pinState, FilePinFlags pinFlags)
		{
			using var fileHandle = new SafeWin32FileHandle(placeholderPath, DesiredAccess.None, FileShare.None);
			SetPinState(fileHandle, pinState, pinFlags);
		}

		public void ConvertToPlaceholder(string filePath, FileIdentity fileIdentity, bool markInSync)
		{
			// Opened through the constructor's default access and sharing, unlike the update and
			// pin overloads.
			using var fileHandle = new SafeWin32FileHandle(filePath);
			ConvertToPlaceholder(fileHandle, fileIdentity, markInSync);
		}

		public unsafe void RevertPlaceholder(string filePath)
		{
			using var fileHandle = new SafeWin32FileHandle(filePath);
			// Any failure throws here, including on a file that is not a placeholder.
			PInvoke.CfRevertPlaceholder(fileHandle, CF_REVERT_FLAGS.CF_REVERT_FLAG_NONE, null).ThrowOnFailure();
		}

		public unsafe FailedPlaceholderCreate[] CreatePlaceholders(FileTreeNode[] files, string dirWithinRoot)
		{
			// Keeps each CfPlaceholderCreateInfo's native memory alive until CfCreatePlaceholders
			// has returned.
			using var disposer = new CompositeDisposable();

			var nativePlaceholderCreateInfos = new CF_PLACEHOLDER_CREATE_INFO[files.Length];
			for (var i = 0; i < files.Length; i++)
			{
				var nativeCFPlaceholderInfo = new CfPlaceholderCreateInfo(files[i]);
				disposer.Add(nativeCFPlaceholderInfo); // free memory when done.
				nativePlaceholderCreateInfos[i] = nativeCFPlaceholderInfo.NativePlaceholderCreateInfo;
			}

			const CF_CREATE_FLAGS flags = CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE;
			uint entriesProcessed;
			var hr = PInvoke.CfCreatePlaceholders(dirWithinRoot, nativePlaceholderCreateInfos, flags, &entriesProcessed);

			// Success returns an empty array. Per-entry results are inspected only when the
			// overall call failed.
			if (!hr.Failed)
				return Array.Empty<FailedPlaceholderCreate>();

			// PInvoke.CfCreatePlaceholders sets the Result in each CfPlaceholderCreateInfo.
			// we can then zip to get failures
			return nativePlaceholderCreateInfos.Select(x => Marshal.GetExceptionForHR((int)x.Result.Value))
				.Zip(files)
				.Where(x => x.First != null)
				.Select(x => new FailedPlaceholderCreate
				{
					Node = x.Second,
					Result = x.First
				})
				.ToArray()!;
		}

		public BasicPlaceholderInfo GetBasicPlaceholderInfo(string placeholderPath)
		{
			// Opened allowing shared reads, while the other path overloads open without sharing.
			using var fileHandle = new SafeWin32FileHandle(placeholderPath, DesiredAccess.None, FileShare.Read);
			return GetBasicPlaceholderInfo(fileHandle);
		}

		public unsafe void SetInSyncState(string placeholderPath, bool isInSync)
		{
			using var fileHandle = new SafeWin32FileHandle(placeholderPath, DesiredAccess.None, FileShare.None);
			// Maps the bool onto the two in-sync states before the native call, which throws on
			// failure.
			var inSyncState = isInSync ? CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC : CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_NOT_IN_SYNC;
			PInvoke.CfSetInSyncState(fileHandle, inSyncState, CF_SET_IN_SYNC_FLAGS.CF_SET_IN_SYNC_FLAG_NONE, null).ThrowOnFailure();
		}
	}
}
