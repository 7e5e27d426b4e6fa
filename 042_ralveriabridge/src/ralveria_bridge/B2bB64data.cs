/*
 * Immutable carrier for an organization key id, a root folder id and six Base64 key strings,
 * filled once through the constructor and read only through getters.
 */
using System;

namespace ralveria_bridge
{
	[Serializable()]
	public class B2bB64Data
	{
/* private data members */
		private string @_organizationKeyId;
		/// <summary>
		/// Every field is set only in the constructor, and no member changes it afterward.
		/// </summary>
		private string @_organizationPublicKeyB64;
		private string @_organizationSecretPublicKeyB64;
		private string @_rootFolderId;
		private string @_rootFolderPublicKeyB64;
		private string @_rootFolderPrivateKeyB64;
		private string @_rootFolderSecretPublicKeyB64;
		private string @_rootFolderSecretPrivateKeyB64;

/* public properties */
		public string @OrganizationKeyId
		{
			get
			{
				return (this._organizationKeyId);
			}
		}
		public string @OrganizationPublicKeyB64
		{
			get
			{
				return (this._organizationPublicKeyB64);
			}
		}
		public string @OrganizationSecretPublicKeyB64
		{
			get
			{
				return (this._organizationSecretPublicKeyB64);
			}
		}
		public string @RootFolderId
		{
			get
			{
				return (this._rootFolderId);
			}
		}
		public string @RootFolderPublicKeyB64
		{
			get
			{
				return (this._rootFolderPublicKeyB64);
			}
		}
		public string @RootFolderPrivateKeyB64
		{
			get
			{
				return (this._rootFolderPrivateKeyB64);
			}
		}
		public string @RootFolderSecretPublicKeyB64
		{
			get
			{
				return (this._rootFolderSecretPublicKeyB64);
			}
		}
		public string @RootFolderSecretPrivateKeyB64
		{
			get
			{
				return (this._rootFolderSecretPrivateKeyB64);
			}
		}

/* public constructors */
		public B2bB64Data(string @organizationKeyId, string @organizationPublicKeyB64, string @organizationSecretPublicKeyB64, string @rootFolderId, string @rootFolderPublicKeyB64, string @rootFolderPrivateKeyB64, string @rootFolderSecretPublicKeyB64, string @rootFolderSecretPrivateKeyB64)
		{
			/* managed construction */
			this._organizationKeyId = @organizationKeyId;
			// Arguments are stored as given, with no null check or Base64 validation; all eight
			// are strings, so swapping two positional arguments still compiles.
			this._organizationPublicKeyB64 = @organizationPublicKeyB64;
			this._organizationSecretPublicKeyB64 = @organizationSecretPublicKeyB64;
			this._rootFolderId = @rootFolderId;
			this._rootFolderPublicKeyB64 = @rootFolderPublicKeyB64;
			this._rootFolderPrivateKeyB64 = @rootFolderPrivateKeyB64;
			this._rootFolderSecretPublicKeyB64 = @rootFolderSecretPublicKeyB64;
			this._rootFolderSecretPrivateKeyB64 = @rootFolderSecretPrivateKeyB64;
		}


/* public methods */
		public override string ToString()
		{
			System.String @result;
			// Doubled braces yield literal braces, and each name is followed directly by its value
			// with no separator. A null field formats as empty, so OrganizationKeyId "k1" and a
			// null RootFolderId give "OrganizationKeyIdk1" and "RootFolderId". All eight strings
			// appear in the text.
			@result = System.String.Format("B2bB64Data {{OrganizationKeyId{0}, OrganizationPublicKeyB64{1}, OrganizationSecretPublicKeyB64{2}, RootFolderId{3}, RootFolderPublicKeyB64{4}, RootFolderPrivateKeyB64{5}, RootFolderSecretPublicKeyB64{6}, RootFolderSecretPrivateKeyB64{7}}}", this._organizationKeyId, this._organizationPublicKeyB64, this._organizationSecretPublicKeyB64, this._rootFolderId, this._rootFolderPublicKeyB64, this._rootFolderPrivateKeyB64, this._rootFolderSecretPublicKeyB64, this._rootFolderSecretPrivateKeyB64);

			GC.KeepAlive(this);
			return (@result);
		}
	}
}
