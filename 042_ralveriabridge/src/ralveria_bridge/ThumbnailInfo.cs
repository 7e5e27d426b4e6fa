using System.Collections.Generic;

namespace ralveria_bridge
{
	/// <summary>
	/// A file's thumbnail image.
	/// </summary>
	public class ThumbnailInfo
	{
		public string Id { get; }
		public byte[] Icon { get; }

		public ThumbnailInfo(string id, byte[] icon)
		{
			Id = id;
			Icon = icon;
		}
	}

	/// <summary>
	/// The thumbnails asked for, or the error that stopped them.
	/// </summary>
	public class ThumbnailInfoList
	{
		public List<ThumbnailInfo> Thumbnails { get; }
		public ErrorInfo Error { get; }

		public ThumbnailInfoList(List<ThumbnailInfo> thumbnails, ErrorInfo error)
		{
			Thumbnails = thumbnails;
			Error = error;
		}
	}
}
