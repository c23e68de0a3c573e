// Stand-in for Java.Util (Calendar, CalendarField, TimeZone) and Java.Util.Regex (Pattern, Matcher)
// on .NET's TimeZoneInfo and System.Text.RegularExpressions, keeping Java's semantics: a lenient
// calendar whose fields are resolved when the time is read, and Matcher.Matches() matching the
// whole input.
using System;

namespace Java.Util
{
    public enum CalendarField
    {
        Era = 0, Year = 1, Month = 2, WeekOfYear = 3, WeekOfMonth = 4, Date = 5, DayOfMonth = 5, DayOfYear = 6, DayOfWeek = 7,
        DayOfWeekInMonth = 8, AmPm = 9, Hour = 10, HourOfDay = 11, Minute = 12, Second = 13, Millisecond = 14, ZoneOffset = 15, DstOffset = 16
    }

    public class TimeZone : Java.Lang.Object
    {
        internal readonly TimeZoneInfo Info;

        private TimeZone(TimeZoneInfo info) { Info = info; }

        public static TimeZone Default { get { return new TimeZone(TimeZoneInfo.Local); } }

        // Java gives GMT for an id it does not know.
        public static TimeZone GetTimeZone(string id)
        {
            try
            {
                return new TimeZone(TimeZoneInfo.FindSystemTimeZoneById(id));
            }
            catch (Exception)
            {
                // The fallback's ID reads UTC, while Java's reads GMT.
                return new TimeZone(TimeZoneInfo.Utc);
            }
        }

        public string ID { get { return Info.Id; } }
        public int RawOffset { get { return (int)Info.BaseUtcOffset.TotalMilliseconds; } }
    }

    // A Gregorian calendar in a time zone. Set() only stores the field; reading the time combines the
    // fields leniently (day 31 of month 1 is 3 March), as Java does.
    public class Calendar : Java.Lang.Object
    {
        private static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly TimeZoneInfo m_zone;
        private int m_iYear, m_iMonth, m_iDay, m_iHour, m_iMinute, m_iSecond, m_iMillisecond;

        private Calendar(TimeZoneInfo zone)
        {
            m_zone = zone;
            TimeInMillis = (long)(DateTime.UtcNow - s_epoch).TotalMilliseconds;
        }

        public static Calendar GetInstance() { return new Calendar(TimeZoneInfo.Local); }
        public static Calendar GetInstance(TimeZone zone) { return new Calendar(zone.Info); }

        public long TimeInMillis
        {
            get
            {
                // Fields that lead outside DateTime's range, such as a year before 1, throw
                // ArgumentOutOfRangeException here; Java's lenient calendar resolves them.
                DateTime local = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Unspecified).AddYears(m_iYear - 1970).AddMonths(m_iMonth).AddDays(m_iDay - 1)
                    .AddHours(m_iHour).AddMinutes(m_iMinute).AddSeconds(m_iSecond).AddMilliseconds(m_iMillisecond);
                // A wall time skipped by a daylight-saving change is read in standard time, as Java's.
                DateTime utc = m_zone.IsInvalidTime(local) ? DateTime.SpecifyKind(local - m_zone.BaseUtcOffset, DateTimeKind.Utc) : TimeZoneInfo.ConvertTimeToUtc(local, m_zone);
                return (utc.Ticks - s_epoch.Ticks) / TimeSpan.TicksPerMillisecond;
            }
            set
            {
                DateTime local = TimeZoneInfo.ConvertTimeFromUtc(s_epoch.AddMilliseconds(value), m_zone);
                m_iYear = local.Year;
                m_iMonth = local.Month - 1;
                m_iDay = local.Day;
                m_iHour = local.Hour;
                m_iMinute = local.Minute;
                m_iSecond = local.Second;
                m_iMillisecond = local.Millisecond;
            }
        }

        public void Set(CalendarField field, int value)
        {
            switch (field)
            {
                case CalendarField.Year: m_iYear = value; break;
                case CalendarField.Month: m_iMonth = value; break;
                case CalendarField.DayOfMonth: m_iDay = value; break;
                case CalendarField.HourOfDay: m_iHour = value; break;
                case CalendarField.Minute: m_iMinute = value; break;
                case CalendarField.Second: m_iSecond = value; break;
                case CalendarField.Millisecond: m_iMillisecond = value; break;
                // Only these fields can be set; Java also accepts the others, such as AmPm or
                // DayOfWeek.
                default: throw new NotSupportedException("Calendar.Set " + field);
            }
        }

        public int Get(CalendarField field)
        {
            TimeInMillis = TimeInMillis;
            switch (field)
            {
                case CalendarField.Year: return m_iYear;
                case CalendarField.Month: return m_iMonth;
                case CalendarField.DayOfMonth: return m_iDay;
                case CalendarField.HourOfDay: return m_iHour;
                case CalendarField.Minute: return m_iMinute;
                case CalendarField.Second: return m_iSecond;
                case CalendarField.Millisecond: return m_iMillisecond;
                case CalendarField.DayOfWeek: return (int)new DateTime(m_iYear, m_iMonth + 1, m_iDay).DayOfWeek + 1;
                case CalendarField.DayOfYear: return new DateTime(m_iYear, m_iMonth + 1, m_iDay).DayOfYear;
            }
            // Era, week, AmPm, Hour and offset fields throw here; Java returns them.
            throw new NotSupportedException("Calendar.Get " + field);
        }
    }
}

namespace Java.Util.Regex
{
    public sealed class Pattern : Java.Lang.Object
    {
        private readonly string m_sPattern;
        internal readonly System.Text.RegularExpressions.Regex Whole;

        private Pattern(string sPattern)
        {
            m_sPattern = sPattern;
            // The pattern is compiled by .NET's engine, so Java-only syntax such as possessive
            // quantifiers throws or reads differently.
            Whole = new System.Text.RegularExpressions.Regex("\\A(?:" + sPattern + ")\\z", System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        }

        public static Pattern Compile(string regex) { return new Pattern(regex); }

        public Matcher Matcher(string input) { return new Matcher(this, input); }

        public override string ToString() { return m_sPattern; }
    }

    public sealed class Matcher : Java.Lang.Object
    {
        private readonly Pattern m_pattern;
        private readonly string m_sInput;

        internal Matcher(Pattern pattern, string input)
        {
            m_pattern = pattern;
            // A null input throws ArgumentNullException here; Java throws NullPointerException.
            m_sInput = input ?? throw new ArgumentNullException(nameof(input));
        }

        // Java's matches(): the whole input, not a part of it.
        public bool Matches() { return m_pattern.Whole.IsMatch(m_sInput); }
    }
}
