/*
 * Turns a provider of raw timestamps into a paged list of time buckets (hours, days, months or
 * years) covering the span from the first to the last raw item. FetchCount reads the raw count,
 * fetches the first and last items as the span's ends, and UpdateCount picks a scale from the
 * span's length, recounting buckets only when the ends or the like text changed. GenerateValues
 * walks bucket starts from the truncated start, titles each in local time, and keeps those whose
 * title contains the like text. FetchRange pages over that same sequence, reading the like text
 * from the raw provider's filter.
 */
using System;
using System.Collections.Generic;
using Configuration.Utils;
using NLog;
using Dalsanor.Common;

namespace Configuration.Management.Database.Data
{
    public class DateTimeRange
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public string Title { get; set; }
    }

    public class DateTimeRangeProvider : IItemsProvider<DateTimeRange>, IDisposable
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private enum Scale
        {
            Hours,
            Days,
            Months,
            Years
        }

        /// <summary>
        /// Owned by this provider: Dispose disposes it and then sets it to null.
        /// </summary>
        private IItemsProvider<DateTime> _raw_provider;
        private bool _disposed = false;

        private Scale _currentScale;

        /// <summary>
        /// Both start at DateTime.MinValue, so any other boundary seen on the first UpdateCount
        /// counts as a change and forces a recount.
        /// </summary>
        private DateTime _from = DateTime.MinValue;
        private DateTime _to = DateTime.MinValue;

        /// <summary>
        /// Overwritten by every GenerateValues call; they hold the truncated bounds of the most
        /// recent generation.
        /// </summary>
        private DateTime _fromScaled;
        private DateTime _toScaled;

        /// <summary>
        /// Cached bucket count, returned unchanged while the boundaries and the like text stay the
        /// same.
        /// </summary>
        private int _count;

        private string FieldName { get; set; }
        /// <summary>
        /// Last like text seen by UpdateCount, compared with the current one to detect a filter
        /// change.
        /// </summary>
        private string _prev_like = "";

        public DateTimeRangeProvider(IItemsProvider<DateTime> provider, string field)
        {
            this.FieldName = field;
            _raw_provider = provider;
            // Re-raises the raw provider's filter-change event with the same sender and args, so
            // listeners of this provider hear about it.
            _raw_provider.OnItemsProviderFilterChanged += (o, e) =>
            {
                if (OnItemsProviderFilterChanged != null)
                    OnItemsProviderFilterChanged.Invoke(o, e);
            };
            // The like text on this shared filter is matched against bucket titles, not raw
            // timestamps.
            _raw_provider.Filter.Enabled = false;
        }

        public IItemsProviderFilter Filter
        {
            get { return _raw_provider.Filter; }
        }

        public event ItemsProviderFilterChangedDelegate OnItemsProviderFilterChanged;

        public int FetchCount(bool force)
        {
            if (_disposed) return 0;

            // We have to have boundaries of the dates, in order to calculate the full count.
            // We won't cache these values since events are logged continuously and the boundary may shift. Also we already cache internally in Events tab query model.
            int overallRawCount = _raw_provider.FetchCount(force);
            Log.Trace("Raw count {0}", overallRawCount);
            if (overallRawCount <= 0) return 0;

            int count;
            // The first and last raw items are taken as the earliest and latest timestamps, so the
            // raw provider's ordering decides the span.
            IList<DateTime> min = _raw_provider.FetchRange(0, 1, out count);
            if (min.Count <= 0) return 0;
            count = 0; // don't care about another count.....
            // A single item fetched from the end; its out count is discarded.
            IList<DateTime> max = _raw_provider.FetchRange(overallRawCount - 1, 1, out count);
            if (max.Count <= 0) return 0;

            return UpdateCount(min[0], max[0]);
        }

        private int UpdateCount(DateTime min, DateTime max)
        {
            bool dataChanged = false;

            // Three triggers for a recount: a new start, a new end, or a changed like text;
            // otherwise the cached _count is returned.
            if (min != _from)
            {
                _from = min;
                dataChanged = true;
            }
            if (max != _to)
            {
                _to = max;
                dataChanged = true;
            }
            if (_prev_like != Filter.GetLike(FieldName))
            {
                _prev_like = Filter.GetLike(FieldName);
                dataChanged = true;
            }

            if (!dataChanged) return _count;

            // Example: a 45-day span is over 30 but not over 365, so Months; a 20-hour span is not
            // over 1 day, so Hours; exactly 365 days stays Months.
            TimeSpan diff = _to - _from;

            if (diff.TotalDays > 365)
            {
                _currentScale = Scale.Years;
            }
            else if (diff.TotalDays > 30)
            {
                _currentScale = Scale.Months;
            }
            else if (diff.TotalDays > 1)
            {
                _currentScale = Scale.Days;
            }
            else
            {
                _currentScale = Scale.Hours;
            }

            // The count is the number of generated buckets after filtering, not an arithmetic span
            // length.
            _count = CalculateCountFiltered();
            Log.Trace("New count {0}", _count);
            return _count;
        }

        /// <summary>
        /// Computes an unfiltered bucket count from truncated bounds; at Days scale, 3rd 10:00 to
        /// 5th 08:00 becomes 3rd 00:00 to 6th 00:00, three buckets.
        /// </summary>
        private int CalculateCount()
        {
            string pattern = this.Filter.GetLike(this.FieldName);
            List<DateTimeRange> values = new List<DateTimeRange>();

            switch (_currentScale)
            {
                case Scale.Hours:
                    _fromScaled = new DateTime(_from.Year, _from.Month, _from.Day, _from.Hour, 0, 0, _from.Kind);
                    _toScaled = new DateTime(_to.Year, _to.Month, _to.Day, _to.Hour, 0, 0, _to.Kind).AddHours(1);

                    return (int)Math.Ceiling((_toScaled - _fromScaled).TotalHours);


                case Scale.Days:
                    _fromScaled = new DateTime(_from.Year, _from.Month, _from.Day, 0, 0, 0, _from.Kind);
                    _toScaled = new DateTime(_to.Year, _to.Month, _to.Day, 0, 0, 0, _to.Kind).AddDays(1);

                    return (int)Math.Ceiling((_toScaled - _fromScaled).TotalDays);


                case Scale.Months:
                    _fromScaled = new DateTime(_from.Year, _from.Month, 1, 0, 0, 0, _from.Kind);
                    _toScaled = new DateTime(_to.Year, _to.Month, 1, 0, 0, 0, _to.Kind).AddMonths(1);

                    return DateTimeSpan.CompareDates(_fromScaled, _toScaled).Months;


                case Scale.Years:
                    _fromScaled = new DateTime(_from.Year, 1, 1, 0, 0, 0, _from.Kind);
                    _toScaled = new DateTime(_to.Year + 1, 1, 1, 0, 0, 0, _to.Kind);

                    return DateTimeSpan.CompareDates(_fromScaled, _toScaled).Years;
                default:
                    return 0;
            }
        }

        private int CalculateCountFiltered()
        {
            // At most 1000 buckets are generated, so any span or filter yielding more reports
            // 1000.
            return GenerateValues(0, 1000).Count;
        }

        /// <summary>
        /// Generates time snapshots within the range of
        /// <code>from</code> and <code>to</code>
        /// by given <code>offset</code> and <code>size</code>
        /// according to current <code>scale</code> and <code>filterPattern</code>
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private List<DateTimeRange> GenerateValues(int offset, int size)
        {
            string pattern = this.Filter.GetLike(this.FieldName);
            DateTime current;
            List<DateTimeRange> values = new List<DateTimeRange>();

            Scale scale = _currentScale;
            switch (scale)
            {
                case Scale.Hours:
                    // offset is added to the truncated start, and the end is the truncated last
                    // hour plus one so the hour holding the latest timestamp is included; 09:40 to
                    // 13:05 with offset 2 gives 11:00, 12:00 and 13:00.
                    _fromScaled = new DateTime(_from.Year, _from.Month, _from.Day, _from.Hour, 0, 0, _from.Kind).AddHours(offset);
                    _toScaled = new DateTime(_to.Year, _to.Month, _to.Day, _to.Hour, 0, 0, _to.Kind).AddHours(1);

                    current = _toScaled;
                    // When the hours cross a calendar date, titles carry the date too so hours on
                    // different days stay distinguishable.
                    bool longForm = _fromScaled.Date != _toScaled.Date;

                    // offset skips unfiltered buckets, while size counts only buckets that pass
                    // the filter.
                    for (var item = _fromScaled; item < current && values.Count < size; item = item.AddHours(1))
                    {
                        // Titles use local time while From and To keep the original DateTime kind.
                        string res = longForm ? "{0} {1}".FormatWith(item.ToLocalTime().ToShortDateString(),  item.ToLocalTime().ToShortTimeString()) : item.ToLocalTime().ToShortTimeString();
                        if (pattern.IsNullOrEmpty() || res.Contains(pattern))
                        {
                            values.Add(new DateTimeRange() { From = item, To = item.AddHours(1), Title = res });
                        }
                    }
                    break;

                case Scale.Days:
                    _fromScaled = new DateTime(_from.Year, _from.Month, _from.Day, 0, 0, 0, _from.Kind).AddDays(offset);
                    _toScaled = new DateTime(_to.Year, _to.Month, _to.Day, 0, 0, 0, _to.Kind).AddDays(1);

                    current = _toScaled;
                    for (var item = _fromScaled; item < current && values.Count < size; item = item.AddDays(1))
                    {
                        string res = item.ToLocalTime().ToShortDateString();
                        if (pattern.IsNullOrEmpty() || res.Contains(pattern))
                        {
                            values.Add(new DateTimeRange() { From = item, To = item.AddDays(1), Title = res });
                        }
                    }
                    break;

                case Scale.Months:
                    _fromScaled = new DateTime(_from.Year, _from.Month, 1, 0, 0, 0, _from.Kind).AddMonths(offset);
                    // Month buckets start on the first of the month; 15 January to 2 March gives
                    // January, February and March.
                    _toScaled = new DateTime(_to.Year, _to.Month, 1, 0, 0, 0, _to.Kind).AddMonths(1);

                    current = _toScaled;
                    for (var item = _fromScaled; item < current && values.Count < size; item = item.AddMonths(1))
                    {
                        // "Y" is the standard year-month format, so the filter matches text such
                        // as a month name and year in the current culture.
                        string res = item.ToLocalTime().ToString("Y");
                        if (pattern.IsNullOrEmpty() || res.Contains(pattern))
                        {
                            values.Add(new DateTimeRange() { From = item, To = item.AddMonths(1), Title = res });
                        }
                    }
                    break;

                case Scale.Years:
                    _fromScaled = new DateTime(_from.Year, 1, 1, 0, 0, 0, _from.Kind).AddYears(offset);
                    // The end is 1 January of the year after _to, so the latest year is included.
                    _toScaled = new DateTime(_to.Year + 1, 1, 1, 0, 0, 0, _to.Kind);

                    current = _toScaled;
                    for (var item = _fromScaled; item < current && values.Count < size; item = item.AddYears(1))
                    {
                        // No like test is made at this scale; every year in the span is returned
                        // with the year number as its title.
                        values.Add(new DateTimeRange() { From = item, To = item.AddYears(1), Title = "{0}".FormatWith(item.ToLocalTime().Year) });
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return values;
        }


        public IList<DateTimeRange> FetchRange(int startIndex, int pageSize, out int overallCount)
        {
            if (_disposed)
            {
                overallCount = 0;
                return new List<DateTimeRange>();
            }

            string like = Filter.GetLike(FieldName);
            // Without a filter, startIndex can skip unfiltered buckets directly. With one, the
            // index counts matching buckets, so it generates startIndex + pageSize matches from
            // the start and drops the first startIndex; startIndex 20, pageSize 10 returns matches
            // 20 to 29.
            List<DateTimeRange> list = like.IsNullOrEmpty() ? GenerateValues(startIndex, pageSize) : GenerateValues(0, startIndex + pageSize);
            if (!like.IsNullOrEmpty()) list.RemoveRange(0, Math.Min(startIndex, list.Count));
            // FetchCount(false) re-reads the raw boundaries on every page fetch.
            overallCount = FetchCount(false);

            return list;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Disposing this provider also disposes the raw provider it wraps.
                _raw_provider.Dispose();
                _raw_provider = null;
            }

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }

    }

}
