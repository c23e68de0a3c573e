// Stand-in for Android.Widget.DatePicker: a date (month 0-based, as Android's) kept within its
// minimum and maximum days; no spinners or calendar are drawn. The screen shows "[Date] yyyy-mm-dd",
// and the user's choice comes from the host (SetDate).
using System;
using System.Globalization;
using Android.Content;

namespace Android.Widget
{
    public class DatePicker : FrameLayout
    {
        private DateTime m_date = DateTime.Today;
        private long m_lMinDate = Millis(new DateTime(1900, 1, 1));
        private long m_lMaxDate = Millis(new DateTime(2100, 12, 31));

        public DatePicker(Context context) : base(context) { }

        public int Year { get { return m_date.Year; } }
        public int Month { get { return m_date.Month - 1; } }
        public int DayOfMonth { get { return m_date.Day; } }
        public DateTime DateTime { get { return m_date; } }

        // Milliseconds since 1970 UTC; the picker keeps to whole days in the device's time zone.
        public long MinDate
        {
            get { return m_lMinDate; }
            set { m_lMinDate = value; UpdateDate(Year, Month, DayOfMonth); }
        }

        public long MaxDate
        {
            get { return m_lMaxDate; }
            set { m_lMaxDate = value; UpdateDate(Year, Month, DayOfMonth); }
        }

        // Out-of-range fields roll over as in Java's Calendar (month 12 is January of the next year),
        // and the date is kept between MinDate and MaxDate.
        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            DateTime d = new DateTime(1, 1, 1).AddYears(year - 1).AddMonths(month).AddDays(dayOfMonth - 1);
            DateTime min = Day(m_lMinDate);
            DateTime max = Day(m_lMaxDate);
            m_date = d < min ? min : d > max ? max : d;
        }

        // What the user does: turns the spinners to this date (month 0-based).
        public void SetDate(int year, int month, int day)
        {
            UpdateDate(year, month, day);
        }

        // The same from text "yyyy-mm-dd" (month 1-based, as written), for the Device's `type`.
        public bool SetDate(string sDate)
        {
            DateTime d;
            if (!DateTime.TryParseExact((sDate ?? "").Trim(), "yyyy-M-d", CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
            {
                return false;
            }
            SetDate(d.Year, d.Month - 1, d.Day);
            return true;
        }

        private static long Millis(DateTime local)
        {
            return new DateTimeOffset(local).ToUnixTimeMilliseconds();
        }

        private static DateTime Day(long lMillis)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(lMillis).LocalDateTime.Date;
        }

        internal override string Describe()
        {
            return "[Date] " + m_date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
