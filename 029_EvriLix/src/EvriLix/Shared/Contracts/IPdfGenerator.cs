/*
 * Declares the contract for writing a recovery key PDF to a file path.
 */
namespace EvriLix.Shared.Contracts;

public interface IPdfGenerator
{
    void GenerateRecoveryKeyPdf(string recoveryKey, string userEmail, string filePath);
}
