/*
 * Fluent builder for ExecutionDataflowBlockOptions: set parallelism and capacity in any order,
 * then call Create.
 */
using System.Threading.Tasks.Dataflow;

namespace EvriLix.JobsModule;
internal class DataflowBlockOptionsBuilder
{
    ExecutionDataflowBlockOptions _options = new ExecutionDataflowBlockOptions();

    public DataflowBlockOptionsBuilder WithParallelism(int maxDegreeOfParallelism) {
        _options.MaxDegreeOfParallelism = maxDegreeOfParallelism;
        return this;
    }

    public DataflowBlockOptionsBuilder WithCapacity(int capacity) {
        _options.BoundedCapacity = capacity;
        return this;
    }

    /// <summary>
    /// Returns the configured instance and starts a fresh one, so later builder calls never alter
    /// options already handed out.
    /// </summary>
    public ExecutionDataflowBlockOptions Create() {
        var result = _options;
        _options = new ExecutionDataflowBlockOptions();
        return result;
    }
}
