/*
 * Sets or clears an error marker for a path string.
 */
namespace EvriLix.Shared.Contracts;

public interface ISyncErrorBadgeWriter
{
    void SetError(string path);

    void Clear(string path);
}
