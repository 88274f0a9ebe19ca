/*
 * A filter that reports every event, whatever its content or path.
 */
namespace MonitorService.Model.Filters
{
    public class AlwaysPassFilter : IFilter
    {
        public FilterResult CheckEvent(IActivityEvent e, string path)
        {
            return FilterResult.ReportEvent;
        }
    }
}
