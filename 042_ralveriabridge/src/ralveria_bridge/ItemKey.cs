/*
 * Immutable record of one user's key for an item. It holds who has the key and who shared it,
 * encrypted private keys and signatures as byte arrays, status, version and timestamp strings, the
 * item's access roles, a folder id and two optional user ids. All 23 values are set once through
 * one positional constructor and read back through getters, with nothing validated or converted.
 */
using System;

namespace ralveria_bridge
{
	[Serializable()]
	public class ItemKey
	{
/* private data members */
		private string @_email;
		private string @_organizationUserStatus;
		private string @_identityKeyId;
		private string @_sharerEmail;
		private string @_sharerOrganizationUserStatus;
		private string @_sharerIdentityKeyId;
		/// <summary>
		/// Byte array fields are stored by reference, so the getters hand out the same arrays the
		/// constructor received.
		/// </summary>
		private byte[] @_encryptedItemPrivateKey;
		/// <summary>
		/// Status is a free-form string, as are OrganizationUserStatus and
		/// SharerOrganizationUserStatus; no set of allowed values is enforced here.
		/// </summary>
		private string @_status;
		private byte[] @_itemSignature;
		private byte[] @_sharerSignature;
		private string @_dekInfo;
		private string @_version;
		/// <summary>
		/// UpdatedAt and DeletedAt are kept as strings, and nothing here parses them.
		/// </summary>
		private string @_updatedAt;
		private string @_deletedAt;
		/// <summary>
		/// The ACL list is held by reference, so entries added through ItemAcls change this object.
		/// </summary>
		private System.Collections.Generic.List<ShareRole> @_itemAcls;
		private string @_folderId;
		private byte[] @_publicKey;
		/// <summary>
		/// The two user ids are nullable, and a missing value stays null rather than becoming zero.
		/// </summary>
		private System.Nullable<long> @_sharerUserId;
		private System.Nullable<long> @_userId;
		private byte[] @_encryptedSecretPrivateKey;
		private byte[] @_secretSignature;
		private byte[] @_itemSecretSignature;
		private byte[] @_secretSharerSignature;

/* public properties */
		public string @Email
		{
			get
			{
				return (this._email);
			}
		}
		public string @OrganizationUserStatus
		{
			get
			{
				return (this._organizationUserStatus);
			}
		}
		public string @IdentityKeyId
		{
			get
			{
				return (this._identityKeyId);
			}
		}
		public string @SharerEmail
		{
			get
			{
				return (this._sharerEmail);
			}
		}
		public string @SharerOrganizationUserStatus
		{
			get
			{
				return (this._sharerOrganizationUserStatus);
			}
		}
		public string @SharerIdentityKeyId
		{
			get
			{
				return (this._sharerIdentityKeyId);
			}
		}
		public byte[] @EncryptedItemPrivateKey
		{
			get
			{
				return (this._encryptedItemPrivateKey);
			}
		}
		public string @Status
		{
			get
			{
				return (this._status);
			}
		}
		public byte[] @ItemSignature
		{
			get
			{
				return (this._itemSignature);
			}
		}
		public byte[] @SharerSignature
		{
			get
			{
				return (this._sharerSignature);
			}
		}
		public string @DekInfo
		{
			get
			{
				return (this._dekInfo);
			}
		}
		public string @Version
		{
			get
			{
				return (this._version);
			}
		}
		public string @UpdatedAt
		{
			get
			{
				return (this._updatedAt);
			}
		}
		public string @DeletedAt
		{
			get
			{
				return (this._deletedAt);
			}
		}
		public System.Collections.Generic.List<ShareRole> @ItemAcls
		{
			get
			{
				return (this._itemAcls);
			}
		}
		public string @FolderId
		{
			get
			{
				return (this._folderId);
			}
		}
		public byte[] @PublicKey
		{
			get
			{
				return (this._publicKey);
			}
		}
		public System.Nullable<long> @SharerUserId
		{
			// Returns the nullable as stored, so callers must check HasValue before reading Value.
			get
			{
				return (this._sharerUserId);
			}
		}
		public System.Nullable<long> @UserId
		{
			get
			{
				return (this._userId);
			}
		}
		public byte[] @EncryptedSecretPrivateKey
		{
			get
			{
				return (this._encryptedSecretPrivateKey);
			}
		}
		public byte[] @SecretSignature
		{
			get
			{
				return (this._secretSignature);
			}
		}
		public byte[] @ItemSecretSignature
		{
			get
			{
				return (this._itemSecretSignature);
			}
		}
		public byte[] @SecretSharerSignature
		{
			get
			{
				return (this._secretSharerSignature);
			}
		}

/* public constructors */
		public ItemKey(string @email, string @organizationUserStatus, string @identityKeyId, string @sharerEmail, string @sharerOrganizationUserStatus, string @sharerIdentityKeyId, byte[] @encryptedItemPrivateKey, string @status, byte[] @itemSignature, byte[] @sharerSignature, string @dekInfo, string @version, string @updatedAt, string @deletedAt, System.Collections.Generic.List<ShareRole> @itemAcls, string @folderId, byte[] @publicKey, System.Nullable<long> @sharerUserId, System.Nullable<long> @userId, byte[] @encryptedSecretPrivateKey, byte[] @secretSignature, byte[] @itemSecretSignature, byte[] @secretSharerSignature)
		{
			/* managed construction */
			this._email = @email;
			// Arguments are assigned in declaration order. Neighbouring parameters of the same
			// type, such as the six leading strings, can be swapped by a caller without a compile
			// error.
			this._organizationUserStatus = @organizationUserStatus;
			this._identityKeyId = @identityKeyId;
			this._sharerEmail = @sharerEmail;
			this._sharerOrganizationUserStatus = @sharerOrganizationUserStatus;
			this._sharerIdentityKeyId = @sharerIdentityKeyId;
			this._encryptedItemPrivateKey = @encryptedItemPrivateKey;
			this._status = @status;
			this._itemSignature = @itemSignature;
			this._sharerSignature = @sharerSignature;
			this._dekInfo = @dekInfo;
			this._version = @version;
			this._updatedAt = @updatedAt;
			this._deletedAt = @deletedAt;
			this._itemAcls = @itemAcls;
			this._folderId = @folderId;
			this._publicKey = @publicKey;
			this._sharerUserId = @sharerUserId;
			this._userId = @userId;
			this._encryptedSecretPrivateKey = @encryptedSecretPrivateKey;
			this._secretSignature = @secretSignature;
			this._itemSecretSignature = @itemSecretSignature;
			this._secretSharerSignature = @secretSharerSignature;
		}


/* public methods */
		public override string ToString()
		{
			System.String @result;
			System.Nullable<long> @sharerUserId;
			System.Nullable<long> @userId;

			// The nullables are copied into locals and boxed for Format, and one without a value
			// boxes to null and prints as empty. So UserId 42 gives "UserId42", and a missing one
			// gives "UserId".
			@sharerUserId = this._sharerUserId;
			@userId = this._userId;
			// Byte arrays print as "System.Byte[]" and ItemAcls as the list's type name, so no key
			// or signature bytes and no individual roles appear. The 23 placeholders match the 23
			// arguments in order.
			@result = System.String.Format("ItemKey {{Email{0}, OrganizationUserStatus{1}, IdentityKeyId{2}, SharerEmail{3}, SharerOrganizationUserStatus{4}, SharerIdentityKeyId{5}, EncryptedItemPrivateKey{6}, Status{7}, ItemSignature{8}, SharerSignature{9}, DekInfo{10}, Version{11}, UpdatedAt{12}, DeletedAt{13}, ItemAcls{14}, FolderId{15}, PublicKey{16}, SharerUserId{17}, UserId{18}, EncryptedSecretPrivateKey{19}, SecretSignature{20}, ItemSecretSignature{21}, SecretSharerSignature{22}}}", this._email, this._organizationUserStatus, this._identityKeyId, this._sharerEmail, this._sharerOrganizationUserStatus, this._sharerIdentityKeyId, this._encryptedItemPrivateKey, this._status, this._itemSignature, this._sharerSignature, this._dekInfo, this._version, this._updatedAt, this._deletedAt, this._itemAcls, this._folderId, this._publicKey, @sharerUserId, @userId, this._encryptedSecretPrivateKey, this._secretSignature, this._itemSecretSignature, this._secretSharerSignature);

			// KeepAlive keeps the instance reachable until formatting of its fields finishes.
			GC.KeepAlive(this);
			return (@result);
		}
	}
}
