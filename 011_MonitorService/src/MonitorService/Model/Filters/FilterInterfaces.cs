using System;

namespace MonitorService.Model.Filters
{
    public enum FilterResult
    {
        ReportEvent,
        IgnoreEvent
    }

    /// <summary>
    /// One rule of an output's filter chain; pathUpperCase is the event path in upper case.
    /// Filters holding threads or native state also implement IDisposable.
    /// </summary>
    public interface IFilter
    {
        FilterResult CheckEvent(IActivityEvent e, string pathUpperCase);
    }

    /// <summary>
    /// The filter chain of an output.
    /// </summary>
    public interface IFilters : IDisposable
    {
        FilterResult Evaluate(IActivityEvent activityEvent);
    }

    public interface IActivityOptimizationFilter
    {
        TimeSpan Threshold { get; set; }
        bool AlsoOptimizeForNewFiles { get; set; }

        void SetOperation(Operation value);

        FilterResult CheckEvent(IActivityEvent e, string pathUpperCase);

        void Cleanup();
    }

    public interface IActivityOptimizeStrategy
    {
        bool IsAddOperation(IActivityEvent e);

        bool IsDeleteOperation(IActivityEvent e);

        string GetPath(string upperCasePath);
    }
}
