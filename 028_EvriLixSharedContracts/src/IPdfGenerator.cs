namespace EvriLix.Shared.Contracts;

/// <summary>
/// A service responsible for building a PDF file.
/// </summary>
public interface IPdfGenerator
{
    /// <summary>
    /// Writes the PDF to filePath.
    /// </summary>
    void GenerateRecoveryKeyPdf(string recoveryKey, string userEmail, string filePath);
}
