using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FileSystem.Shared.Services.FileAssociation;

/// <summary>
/// Tells whether files open with one program: the shell's associated executable of each file's
/// extension is the same for all, and every one has one.
/// </summary>
[AppScope(Scope.Global, shouldLog: true)]
public class FileAssociationService : IFileAssociationService
{
    private const int ASSOCSTR_EXECUTABLE = 2;

    public Task<bool> CheckIfFilesHaveTheSameAssociation(FileStructureItem[]? items)
    {
        if (items == null || items.Length == 0 || items.Any(i => i.IsContainer))
            return Task.FromResult(false);

        return Task.Run(() =>
        {
            var programs = items.Select(i => GetAssociatedProgram(i.Extension)).ToArray();
            return programs.All(p => !string.IsNullOrEmpty(p))
                && programs.Distinct(StringComparer.OrdinalIgnoreCase).Count() == 1;
        });
    }

    private static string GetAssociatedProgram(string extension)
    {
        if (string.IsNullOrEmpty(extension))
            return string.Empty;

        uint length = 0;
        AssocQueryString(0, ASSOCSTR_EXECUTABLE, extension, null, null, ref length);
        if (length == 0)
            return string.Empty;

        var program = new StringBuilder((int)length);
        return AssocQueryString(0, ASSOCSTR_EXECUTABLE, extension, null, program, ref length) == 0 ? program.ToString() : string.Empty;
    }

    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
    private static extern int AssocQueryString(int flags, int str, string assoc, string? extra, StringBuilder? outBuffer, ref uint outLength);
}
