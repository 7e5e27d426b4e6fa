/*
 * Asynchronously supplies the SecureKeyPair used for the index.
 */
using System.Threading.Tasks;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Shared.Data;

namespace EvriLix.Services.Index.Contracts;

public interface IIndexKeysService
{
  Task<SecureKeyPair> GetIndexKeyPair();
}
