/*
 * Lets an external app host run the app: InitializeAsync answers RunAndExit at once, and Run sets
 * IsRunningInWrapper, then returns Program.Main's result.
 */
using System.Threading.Tasks;
using BrareVan.AppHost.Common.Abstract;
using BrareVan.AppHost.Common.Data;
using EvriLix.Shared;

namespace EvriLix.App
{
    public class DalneRiolication : ISynchronousApplication
    {
        public Task<ContinuationOptions> InitializeAsync(string[] arguments)
        {
            return Task.FromResult(ContinuationOptions.RunAndExit);
        }

        public int Run(string[] arguments)
        {
            RuntimeInformation.IsRunningInWrapper = true;

            return Program.Main(arguments);
        }
    }
}
