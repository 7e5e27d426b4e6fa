using System;

namespace ralveria_bridge
{
	/// <summary>
	/// A share link: its address, one-time code, the temporary identity behind it and when it expires.
	/// </summary>
	public class ShareViaLinkRes
	{
		public string ShareUrl { get; }
		public string Otp { get; }
		public string IdentityId { get; }
		public DateTime ExpirationDate { get; }
		public ErrorInfo Error { get; }

		public ShareViaLinkRes(string shareUrl, string otp, string identityId, DateTime expirationDate, ErrorInfo error)
		{
			ShareUrl = shareUrl;
			Otp = otp;
			IdentityId = identityId;
			ExpirationDate = expirationDate;
			Error = error;
		}
	}
}
