using System.Diagnostics.CodeAnalysis;

namespace Configuration.Model
{
    /// <summary>
    /// Only InProgress is non-terminal. The other three end an operation; Idle is also the
    /// state of a searcher that has not run yet.
    /// </summary>
    public enum OperationState
    {
        InProgress,
        Idle,
        Failed,
        Cancelled
    }
}
