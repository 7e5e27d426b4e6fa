/*
 * Fluent builder for execution dataflow block options; the setters chain and Create returns the
 * options built so far.
 */
using System.Threading.Tasks.Dataflow;

namespace EvriLix.JobsModule.Helpers;

internal class DataflowBlockOptionsBuilder
{
    private ExecutionDataflowBlockOptions _options = new();

    public DataflowBlockOptionsBuilder WithParallelism(int maxDegreeOfParallelism)
    {
        _options.MaxDegreeOfParallelism = maxDegreeOfParallelism;
        return this;
    }

    public DataflowBlockOptionsBuilder WithCapacity(int capacity)
    {
        _options.BoundedCapacity = capacity;
        return this;
    }

    public ExecutionDataflowBlockOptions Create()
    {
        // Swapping in a new instance keeps later With calls from changing options that were
        // already handed out.
        var settings = _options;
        _options = new ExecutionDataflowBlockOptions();
        return settings;
    }
}
