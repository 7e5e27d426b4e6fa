/*
 * Builds the native CF_PLACEHOLDER_CREATE_INFO for one FileTreeNode. The constructor fills the
 * struct once and copies the node's identity and leaf file name into unmanaged buffers that this
 * object owns. Those buffers are only valid until Dispose or the finalizer frees them, and
 * NativePlaceholderCreateInfo throws after that happens.
 */
using System;
using System.IO;
using System.Linq;
using EvriLix.Shared;
using EvriLix.Shared.Data;
using R3;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.CloudFilters;

namespace EvriLix.CloudFilter;

internal class CfPlaceholderCreateInfo : IDisposable
{
	private readonly CF_PLACEHOLDER_CREATE_INFO _createInfo;

	private readonly CompositeDisposable _disposables = new CompositeDisposable();

	private bool _disposedValue;

	public CfPlaceholderCreateInfo(FileTreeNode item)
	{
		_createInfo = GetPlaceholderCreateInfo(item);
	}

	/// <summary>
	/// A native reference to the underlying native struct.
	/// </summary>
	/// <remarks>
	/// The returned struct points into unmanaged memory owned by this object and is only valid until it is disposed.
	/// </remarks>
	public CF_PLACEHOLDER_CREATE_INFO NativePlaceholderCreateInfo
	{
		get
		{
			if (_disposedValue)
			{
				throw new ObjectDisposedException(GetType().FullName, "The memory for the placeholder is disposed.");
			}

			return _createInfo;
		}
	}

	/// <summary>
	/// Only FileTreeFile nodes report a real size; directories and any other node type get 0.
	/// </summary>
	private static long GetSize(FileTreeNode node)
	{
		return node switch
		{
			FileTreeDirectory => 0L,
			FileTreeFile fileTreeFile => fileTreeFile.Size,
			_ => 0L,
		};
	}

	private unsafe CF_PLACEHOLDER_CREATE_INFO GetPlaceholderCreateInfo(FileTreeNode node)
	{
		// Takes the segment after the last '/', so "docs/a.txt" gives "a.txt", while a path with
		// no '/' is used whole.
		string fileName = node.Path.Split('/').Last();
		long fileSize = GetSize(node);
		var fileAttributes = (node is FileTreeDirectory) ? FileAttributes.Directory : FileAttributes.Normal;
		var fileIdentity = new UnmanagedStruct<FileIdentity>(new FileIdentity
		{
			Id = node.Id,
			LockerId = node.LockerId,
			ModTime = node.ModTime,
		});
		var unmanagedFileName = new UnmanagedString(fileName);
		// Registering both buffers ties their lifetime to this object, so the pointers stored in
		// the returned struct stay valid until disposal.
		_disposables.Add(fileIdentity);
		_disposables.Add(unmanagedFileName);
		long fileTime;
		// If the Unix-seconds conversion throws, the current UTC time is used instead for all four
		// timestamps.
		try
		{
			fileTime = FileSystemHelper.FromUnixTimeSecondsToFileTime(node.ModTime);
		}
		catch
		{
			fileTime = DateTimeOffset.UtcNow.ToFileTime();
		}

		// Directories get on-demand population disabled and are marked in sync; files are only
		// marked in sync.
		return new CF_PLACEHOLDER_CREATE_INFO
		{
			FileIdentity = (FileIdentity*)fileIdentity,
			FileIdentityLength = fileIdentity.Size,
			RelativeFileName = (PCWSTR)unmanagedFileName,
			FsMetadata = new CF_FS_METADATA
			{
				FileSize = fileSize,
				BasicInfo = new Windows.Win32.Storage.FileSystem.FILE_BASIC_INFO
				{
					FileAttributes = (uint)fileAttributes,
					CreationTime = fileTime,
					LastWriteTime = fileTime,
					LastAccessTime = fileTime,
					ChangeTime = fileTime
				}
			},
			Flags = ((fileAttributes == FileAttributes.Directory) ? (CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_DISABLE_ON_DEMAND_POPULATION | CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_MARK_IN_SYNC) : CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_MARK_IN_SYNC)
		};
	}

	protected virtual void Dispose(bool disposing)
	{
		// The flag lets Dispose and the finalizer both run safely, because the second call frees
		// nothing.
		if (!_disposedValue)
		{
			_disposables.Dispose();
			_disposedValue = true;
		}
	}

	~CfPlaceholderCreateInfo()
	{
		Dispose(disposing: false);
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		// The finalizer is skipped because the buffers are already freed.
		GC.SuppressFinalize(this);
	}
}
