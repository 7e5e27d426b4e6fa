using System.Threading.Tasks;
using EvriLix.Core.Functional.Cryptography;

namespace EvriLix.Services.Index.Contracts;

public interface IIndexKeysService
{
  Task<SecureKeyPair> GetIndexKeyPair();
}
