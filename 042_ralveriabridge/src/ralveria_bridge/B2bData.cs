/*
 * Immutable carrier for an organization key id, a root folder id and six raw key byte arrays, set
 * through the constructor and exposed through getters.
 */
using System;

namespace ralveria_bridge
{
	[Serializable()]
	public class B2bData
	{
/* private data members */
		private string @_organizationKeyId;
		/// <summary>
		/// The arrays are stored and returned by reference, not copied, so a caller that changes an
		/// array's contents changes what this object holds.
		/// </summary>
		private byte[] @_organizationPublicKey;
		private byte[] @_organizationSecretPublicKey;
		private string @_rootFolderId;
		private byte[] @_rootFolderPublicKey;
		private byte[] @_rootFolderPrivateKey;
		private byte[] @_rootFolderSecretPublicKey;
		private byte[] @_rootFolderSecretPrivateKey;

/* public properties */
		public string @OrganizationKeyId
		{
			get
			{
				return (this._organizationKeyId);
			}
		}
		public byte[] @OrganizationPublicKey
		{
			get
			{
				return (this._organizationPublicKey);
			}
		}
		public byte[] @OrganizationSecretPublicKey
		{
			get
			{
				return (this._organizationSecretPublicKey);
			}
		}
		public string @RootFolderId
		{
			get
			{
				return (this._rootFolderId);
			}
		}
		public byte[] @RootFolderPublicKey
		{
			get
			{
				return (this._rootFolderPublicKey);
			}
		}
		public byte[] @RootFolderPrivateKey
		{
			get
			{
				return (this._rootFolderPrivateKey);
			}
		}
		public byte[] @RootFolderSecretPublicKey
		{
			get
			{
				return (this._rootFolderSecretPublicKey);
			}
		}
		public byte[] @RootFolderSecretPrivateKey
		{
			get
			{
				return (this._rootFolderSecretPrivateKey);
			}
		}

/* public constructors */
		public B2bData(string @organizationKeyId, byte[] @organizationPublicKey, byte[] @organizationSecretPublicKey, string @rootFolderId, byte[] @rootFolderPublicKey, byte[] @rootFolderPrivateKey, byte[] @rootFolderSecretPublicKey, byte[] @rootFolderSecretPrivateKey)
		{
			/* managed construction */
			this._organizationKeyId = @organizationKeyId;
			// No null or length checks are made, and any array, including a null or empty one, is
			// kept as passed.
			this._organizationPublicKey = @organizationPublicKey;
			this._organizationSecretPublicKey = @organizationSecretPublicKey;
			this._rootFolderId = @rootFolderId;
			this._rootFolderPublicKey = @rootFolderPublicKey;
			this._rootFolderPrivateKey = @rootFolderPrivateKey;
			this._rootFolderSecretPublicKey = @rootFolderSecretPublicKey;
			this._rootFolderSecretPrivateKey = @rootFolderSecretPrivateKey;
		}


/* public methods */
		public override string ToString()
		{
			System.String @result;
			// A byte array formats as its type name, so key fields read as
			// "OrganizationPublicKeySystem.Byte[]" and a null array gives just the field name. Key
			// bytes never appear in the text, while the two id strings are shown as they are.
			@result = System.String.Format("B2bData {{OrganizationKeyId{0}, OrganizationPublicKey{1}, OrganizationSecretPublicKey{2}, RootFolderId{3}, RootFolderPublicKey{4}, RootFolderPrivateKey{5}, RootFolderSecretPublicKey{6}, RootFolderSecretPrivateKey{7}}}", this._organizationKeyId, this._organizationPublicKey, this._organizationSecretPublicKey, this._rootFolderId, this._rootFolderPublicKey, this._rootFolderPrivateKey, this._rootFolderSecretPublicKey, this._rootFolderSecretPrivateKey);

			GC.KeepAlive(this);
			return (@result);
		}
	}
}
