// Stand-in for the interop assembly of the Windows Scripting Runtime (scrrun.dll, COM; no registry
// serves its interop assembly): the late-bound (IDispatch) shape of the FileSystemObject members
// that the callers use. The COM object itself is Windows' own, created from its CLSID.
using System.Runtime.InteropServices;

namespace Scripting
{
    [ComImport]
    [Guid("2A0B9D10-4B87-11D3-A97A-00104B365C9F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FileSystemObject
    {
        File GetFile(string FilePath);

        Folder GetFolder(string FolderPath);
    }

    [ComImport]
    [Guid("C7C3F5A4-88A3-11D0-ABCB-00A0C90FFFC0")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface File
    {
        object Size { get; }
    }

    [ComImport]
    [Guid("C7C3F5A2-88A3-11D0-ABCB-00A0C90FFFC0")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Folder
    {
        object Size { get; }
    }
}
