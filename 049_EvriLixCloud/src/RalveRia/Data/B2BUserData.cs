/*
 * Holds an organization's and a root folder's ids and key byte arrays, then packs them into a
 * B2bData for the bridge. Each byte[] setter stores value?.Copy(), so setting null stores null in
 * place of the empty-array default. GetData sends every Guid for which IsEmpty() holds as an empty
 * string and passes the current key arrays as they are. Dispose overwrites all six key arrays in
 * place with SecureByteArray.Zero and leaves both Guids unchanged.
 */
using System;
using ralveria_bridge;
using Melranex.SecureData;
using EvriLix.Core.Extensions;

namespace EvriLix.Cloud.RalveRia.Data
{
    public class B2BUserData : IDisposable
    {
        /// <summary>
        /// GetData turns this into an empty string when IsEmpty() holds, otherwise into its
        /// ToString() text.
        /// </summary>
        private Guid _organizationKeyId = Guid.Empty;
        public Guid OrganizationKeyId
        {
            get => _organizationKeyId;
            set => _organizationKeyId = value;
        }

        private byte[] _organizationPublicKey = Array.Empty<byte>();
        /// <summary>
        /// The getter returns the stored array itself, so a caller holding it sees the bytes that
        /// Dispose later zeroes.
        /// </summary>
        public byte[] OrganizationPublicKey
        {
            get => _organizationPublicKey;
            set => _organizationPublicKey = value?.Copy();
        }

        private byte[] _organizationSecretPublicKey = Array.Empty<byte>();
        public byte[] OrganizationSecretPublicKey
        {
            get => _organizationSecretPublicKey;
            set => _organizationSecretPublicKey = value?.Copy();
        }

        private Guid _rootFolderId = Guid.Empty;
        public Guid RootFolderId
        {
            get => _rootFolderId;
            set => _rootFolderId = value;
        }

        private byte[] _rootFolderPublicKey = Array.Empty<byte>();
        public byte[] RootFolderPublicKey
        {
            get => _rootFolderPublicKey;
            set => _rootFolderPublicKey = value?.Copy();
        }

        private byte[] _rootFolderPrivateKey = Array.Empty<byte>();
        public byte[] RootFolderPrivateKey
        {
            get => _rootFolderPrivateKey;
            set => _rootFolderPrivateKey = value?.Copy();
        }

        private byte[] _rootFolderSecretPublicKey = Array.Empty<byte>();
        public byte[] RootFolderSecretPublicKey
        {
            get => _rootFolderSecretPublicKey;
            set => _rootFolderSecretPublicKey = value?.Copy();
        }

        private byte[] _rootFolderSecretPrivateKey = Array.Empty<byte>();
        public byte[] RootFolderSecretPrivateKey
        {
            get => _rootFolderSecretPrivateKey;
            set => _rootFolderSecretPrivateKey = value?.Copy();
        }

        /// <summary>
        /// These are the same array references the getters return; neither GetData nor B2bData's
        /// constructor call is followed by any zeroing here.
        /// </summary>
        public B2bData GetData()
        {
            return new B2bData(
                organizationKeyId: _organizationKeyId.IsEmpty() ? string.Empty : _organizationKeyId.ToString(),
                organizationPublicKey: _organizationPublicKey,
                organizationSecretPublicKey: _organizationSecretPublicKey,
                rootFolderId: _rootFolderId.IsEmpty() ? string.Empty : _rootFolderId.ToString(),
                rootFolderPublicKey: _rootFolderPublicKey,
                rootFolderPrivateKey: _rootFolderPrivateKey,
                rootFolderSecretPublicKey: _rootFolderSecretPublicKey,
                rootFolderSecretPrivateKey: _rootFolderSecretPrivateKey
            );
        }

        /// <summary>
        /// Only the byte arrays are zeroed, in place; the Guid fields keep their values and nothing
        /// is set to null.
        /// </summary>
        public void Dispose()
        {
            SecureByteArray.Zero(_organizationPublicKey);
            SecureByteArray.Zero(_organizationSecretPublicKey);
            SecureByteArray.Zero(_rootFolderPublicKey);
            SecureByteArray.Zero(_rootFolderPrivateKey);
            SecureByteArray.Zero(_rootFolderSecretPublicKey);
            SecureByteArray.Zero(_rootFolderSecretPrivateKey);
        }
    }
}
