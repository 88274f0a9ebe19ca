using System.Diagnostics.CodeAnalysis;

namespace Configuration.Model
{
    /// <summary>
    /// Only InProgress is non-terminal. The other three end an operation.
    /// </summary>
    public enum OperationState
    {
        InProgress,
        Completed,
        Failed,
        Aborted
    }
}
