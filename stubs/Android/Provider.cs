// Stand-in for Android.Provider (the device's Android id, the calendar provider's contract) and
// Android.Database (cursors over the rows the ContentResolver keeps in a file per table in the
// device's data folder).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Android.Content;

namespace Android.Provider
{
    /// <summary>
    /// Answers only the Android id and calendar-style queries over the ContentResolver's rows, and
    /// RowCursor.Query filters and projects those rows into a fixed list that the cursor then walks
    /// by position.
    /// </summary>
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            // The Android id is made once per installed device (from its data folder) and kept there.
            public static string GetString(ContentResolver resolver, string name)
            {
                // Other names give null here, even ones Android keeps a value for.
                if (name != AndroidId)
                {
                    return null;
                }
                string sPath = Path.Combine(Host.DataDir, "android_id");
                if (!File.Exists(sPath))
                {
                    // The id is the first 8 bytes of a SHA-256 of the data folder's full path, so
                    // each folder keeps its own id.
                    byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Path.GetFullPath(Host.DataDir)));
                    File.WriteAllText(sPath, Convert.ToHexString(hash, 0, 8).ToLowerInvariant());
                }
                return File.ReadAllText(sPath).Trim();
            }
        }
    }

    public enum RemindersMethod { Default = 0, Alert = 1, Email = 2, Sms = 3, Alarm = 4 }

    public static class CalendarContract
    {
        public const string Authority = "com.android.calendar";
        public const string ExtraEventBeginTime = "beginTime";
        public const string ExtraEventEndTime = "endTime";

        public static class Events
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://" + Authority + "/events");

            public static class InterfaceConsts
            {
                public const string CalendarId = "calendar_id";
                public const string Title = "title";
                public const string Description = "description";
                public const string Dtstart = "dtstart";
                public const string Dtend = "dtend";
                public const string AllDay = "allDay";
                public const string HasAlarm = "hasAlarm";
                public const string EventTimezone = "eventTimezone";
                public const string EventEndTimezone = "eventEndTimezone";
            }
        }

        public static class Calendars
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://" + Authority + "/calendars");
        }

        public static class Reminders
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://" + Authority + "/reminders");

            public static class InterfaceConsts
            {
                public const string EventId = "event_id";
                public const string Minutes = "minutes";
                public const string Method = "method";
            }
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        int Position { get; }
        int ColumnCount { get; }
        bool IsAfterLast { get; }
        bool IsClosed { get; }
        bool MoveToPosition(int position);
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        int GetInt(int columnIndex);
        long GetLong(int columnIndex);
        bool IsNull(int columnIndex);
        void Close();
    }

    public class CursorIndexOutOfBoundsException : Exception
    {
        public CursorIndexOutOfBoundsException(string message) : base(message) { }
    }

    // A query's result over the provider's rows, read as SQLite would give them: numbers from text,
    // 0 for a missing value.
    internal class RowCursor : Java.Lang.Object, ICursor
    {
        private readonly string[] m_columns;
        private readonly List<string[]> m_rows;
        private int m_iPosition = -1;

        private RowCursor(string[] columns, List<string[]> rows)
        {
            m_columns = columns;
            m_rows = rows;
        }

        // ContentResolver.Query / Activity.ManagedQuery: the rows of the uri's table, the projection's
        // columns (all when null), a selection of "column = ?" terms joined by AND, no sort order.
        internal static ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            if (uri.ToString().StartsWith("content://" + Android.Provider.CalendarContract.Authority + "/") && Host.DeniedPermissions.Contains(Android.Manifest.Permission.ReadCalendar))
            {
                throw new System.Security.SecurityException("Permission Denial: reading com.android.providers.calendar.CalendarProvider2 requires android.permission.READ_CALENDAR");
            }
            // Any sort order throws here, unlike Android, which sorts the rows by it.
            if (!string.IsNullOrEmpty(sortOrder))
            {
                throw new NotSupportedException("sort order: " + sortOrder);
            }
            // A phone comes with its own calendar (id 1) holding an event: a fresh device's events table is not empty.
            if (uri.ToString() == Android.Provider.CalendarContract.Events.ContentUri.ToString() && ContentResolver.Rows(uri).Count == 0)
            {
                ContentValues phoneEvent = new ContentValues();
                phoneEvent.Put(Android.Provider.CalendarContract.Events.InterfaceConsts.CalendarId, 1);
                phoneEvent.Put(Android.Provider.CalendarContract.Events.InterfaceConsts.Title, "New Year's Day");
                phoneEvent.Put(Android.Provider.CalendarContract.Events.InterfaceConsts.AllDay, 1);
                ContentResolver.Instance.Insert(uri, phoneEvent);
            }
            // ... and that calendar (id 1) is in its calendars table.
            if (uri.ToString() == Android.Provider.CalendarContract.Calendars.ContentUri.ToString() && ContentResolver.Rows(uri).Count == 0)
            {
                ContentValues phoneCalendar = new ContentValues();
                phoneCalendar.Put("calendar_displayName", "Phone");
                ContentResolver.Instance.Insert(uri, phoneCalendar);
            }
            List<Dictionary<string, string>> rows = ContentResolver.Rows(uri);
            if (!string.IsNullOrWhiteSpace(selection))
            {
                string[] terms = Regex.Split(selection.Trim(), "\\s+AND\\s+", RegexOptions.IgnoreCase);
                for (int i = 0; i < terms.Length; i++)
                {
                    Match m = Regex.Match(terms[i], "^\\(?\\s*(\\w+)\\s*=\\s*\\?\\s*\\)?$");
                    if (!m.Success || selectionArgs == null || i >= selectionArgs.Length)
                    {
                        throw new NotSupportedException("selection: " + selection);
                    }
                    string sColumn = m.Groups[1].Value;
                    string sValue = selectionArgs[i];
                    rows = rows.Where(r => r.ContainsKey(sColumn) && r[sColumn] == sValue).ToList();
                }
            }
            // A null projection yields only the keys found in the selected rows, so with no rows
            // there are no columns and GetColumnIndex gives -1, unlike Android, which returns all
            // of the table's columns.
            string[] columns = projection ?? rows.SelectMany(r => r.Keys).Distinct().ToArray();
            return new RowCursor(columns, rows.Select(r => columns.Select(c => r.ContainsKey(c) ? r[c] : null).ToArray()).ToList());
        }

        public int Count { get { return m_rows.Count; } }
        public int Position { get { return m_iPosition; } }
        public int ColumnCount { get { return m_columns.Length; } }
        public bool IsAfterLast { get { return m_rows.Count == 0 || m_iPosition >= m_rows.Count; } }
        public bool IsClosed { get; private set; }

        public bool MoveToPosition(int position)
        {
            m_iPosition = Math.Max(-1, Math.Min(m_rows.Count, position));
            return position >= 0 && position < m_rows.Count;
        }

        public bool MoveToFirst() { return MoveToPosition(0); }
        public bool MoveToNext() { return MoveToPosition(m_iPosition + 1); }

        public int GetColumnIndex(string columnName) { return Array.IndexOf(m_columns, columnName); }

        public string GetString(int columnIndex)
        {
            if (m_iPosition < 0 || m_iPosition >= m_rows.Count)
            {
                throw new CursorIndexOutOfBoundsException("Index " + m_iPosition + " requested, with a size of " + m_rows.Count);
            }
            if (columnIndex < 0 || columnIndex >= m_columns.Length)
            {
                throw new InvalidOperationException("Couldn't read row " + m_iPosition + ", col " + columnIndex + " from CursorWindow.");
            }
            return m_rows[m_iPosition][columnIndex];
        }

        public long GetLong(int columnIndex)
        {
            string s = GetString(columnIndex);
            long l;
            double d;
            if (s == null) return 0;
            if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return (long)d;
            if (s == "True") return 1;
            return 0;
        }

        public int GetInt(int columnIndex) { return (int)GetLong(columnIndex); }
        public bool IsNull(int columnIndex) { return GetString(columnIndex) == null; }
        /// <summary>
        /// Reads still work after Close here, unlike Android, where a closed cursor throws.
        /// </summary>
        public void Close() { IsClosed = true; }
        public override void Dispose() { Close(); }
    }
}
