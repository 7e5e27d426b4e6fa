// Stand-in for the maker's BrareVan.AppHost.Common (not served): what an application that a wrapper host starts
// hands the host. The host is not part of this project; DalneRiolication is the application side.
using System.Threading.Tasks;

namespace BrareVan.AppHost.Common.Data
{
    /// <summary>What the host does after InitializeAsync: run the application and exit when it returns.</summary>
    public enum ContinuationOptions
    {
        RunAndExit,
    }
}

namespace BrareVan.AppHost.Common.Abstract
{
    using BrareVan.AppHost.Common.Data;

    /// <summary>An application that the host initializes, then runs on the calling thread.</summary>
    public interface ISynchronousApplication
    {
        Task<ContinuationOptions> InitializeAsync(string[] arguments);

        int Run(string[] arguments);
    }
}
