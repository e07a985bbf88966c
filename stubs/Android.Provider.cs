// Stand-in for Xamarin.Android's Mono.Android (Android.Provider, Android.Database, Android.Net); not the
// real library. See README.md.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string _text;
        private Uri(string text) { _text = text; }
        public static Uri Parse(string uriString) { return new Uri(uriString); }
        public override string ToString() { return _text; }
    }
}

namespace Android.Provider
{
    public enum PhoneDataKind { Custom = 0, Home = 1, Mobile = 2, Work = 3, FaxWork = 4, FaxHome = 5, Pager = 6, Other = 7 }

    public static class BaseColumns
    {
        public const string Id = "_id";
    }

    public static class ContactsContract
    {
        public static class ContactsColumns
        {
            public const string HasPhoneNumber = "has_phone_number";
        }

        public static class Contacts
        {
            public static readonly Net.Uri ContentUri = Net.Uri.Parse("content://com.android.contacts/contacts");
            public static class InterfaceConsts { public const string DisplayName = "display_name"; }
        }

        public static class CommonDataKinds
        {
            public static class Phone
            {
                public static readonly Net.Uri ContentUri = Net.Uri.Parse("content://com.android.contacts/data/phones");
                public const string Number = "data1";
                public static class InterfaceConsts { public const string ContactId = "contact_id", Type = "data2"; }
            }
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool IsAfterLast { get; }
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        int GetInt(int columnIndex);
    }

    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        private readonly string[] _columns;
        private readonly List<object[]> _rows = new List<object[]>();
        private int _position = -1;

        public MatrixCursor(string[] columnNames) { _columns = columnNames; }
        /// <summary>
        /// Rows are not checked against the column count, unlike Android's MatrixCursor, which
        /// throws an IllegalArgumentException when the lengths differ.
        /// </summary>
        public void AddRow(object[] columnValues) { _rows.Add(columnValues); }

        public bool IsAfterLast { get { return _rows.Count == 0 || _position >= _rows.Count; } }
        public bool MoveToFirst() { _position = 0; return _rows.Count > 0; }
        public bool MoveToNext() { _position = Math.Min(_position + 1, _rows.Count); return _position < _rows.Count; }
        public int GetColumnIndex(string columnName) { return Array.IndexOf(_columns, columnName); }
        /// <summary>
        /// Reading before the first or after the last row fails here with
        /// ArgumentOutOfRangeException from the list, where Android's MatrixCursor throws
        /// CursorIndexOutOfBoundsException.
        /// </summary>
        public string GetString(int columnIndex) { return Convert.ToString(_rows[_position][columnIndex], CultureInfo.InvariantCulture); }
        public int GetInt(int columnIndex) { object value = _rows[_position][columnIndex]; return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture); }
    }
}
