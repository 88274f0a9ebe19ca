using System;

namespace Configuration.Utils
{
    /// <summary>
    /// The difference between two dates in whole years and months (e.g. 2020-01-01 to 2021-03-01 is
    /// 1 year and 14 months in total).
    /// </summary>
    public struct DateTimeSpan
    {
        /// <summary>Whole months between the dates.</summary>
        public int Months { get; private set; }

        /// <summary>Whole years between the dates.</summary>
        public int Years { get; private set; }

        public static DateTimeSpan CompareDates(DateTime date1, DateTime date2)
        {
            if (date2 < date1)
            {
                var t = date1;
                date1 = date2;
                date2 = t;
            }
            int months = (date2.Year - date1.Year) * 12 + date2.Month - date1.Month;
            if (date1.AddMonths(months) > date2)
                months--;
            return new DateTimeSpan { Months = months, Years = months / 12 };
        }
    }
}
