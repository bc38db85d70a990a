// Stand-in for Android's contacts provider (authority com.android.contacts) and its contract: the
// phone's contacts as in-memory tables of raw contacts and data rows, each raw contact one contact.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Database;
using Android.Provider;
using Uri = Android.Net.Uri;

namespace Android.Database
{
    public interface ICursor
    {
        int Count { get; }
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        int GetInt(int columnIndex);
        void Close();
    }
}

namespace Android.Provider
{
    public enum PhoneDataKind
    {
        Custom, Home, Mobile, Work, FaxWork, FaxHome, Pager, Other, Callback, Car, CompanyMain, Isdn, Main,
        OtherFax, Radio, Telex, TtyTdd, WorkMobile, WorkPager, Assistant, Mms
    }

    public enum EmailDataKind { Custom, Home, Work, Other, Mobile }

    public static class ContactsContract
    {
        internal const string Base = "content://com.android.contacts/";

        /// <summary>The kind's words, e.g. "Work Mobile"; Custom gives the label passed in.</summary>
        private static string TypeLabel(Enum kind, string label) =>
            Convert.ToInt32(kind) == 0 ? label : Regex.Replace(kind.ToString(), "(?<=[a-z])(?=[A-Z])", " ");

        public static class Contacts
        {
            public static Uri ContentUri { get; } = Uri.Parse(Base + "contacts");
            public static Uri ContentLookupUri { get; } = Uri.Parse(Base + "contacts/lookup");

            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string DisplayName = "display_name";
                public const string HasPhoneNumber = "has_phone_number";
                public const string Starred = "starred";
                public const string LookupKey = "lookup";
            }
        }

        public static class RawContacts { public static Uri ContentUri { get; } = Uri.Parse(Base + "raw_contacts"); }

        public static class RawContactsColumns
        {
            public static class InterfaceConsts { public const string AccountType = "account_type"; public const string AccountName = "account_name"; }
        }

        public static class Data { public static Uri ContentUri { get; } = Uri.Parse(Base + "data"); }

        public static class DataColumns
        {
            public static class InterfaceConsts { public const string RawContactId = "raw_contact_id"; public const string Mimetype = "mimetype"; }
        }

        public static class CommonDataKinds
        {
            public static class StructuredName
            {
                public const string ContentItemType = "vnd.android.cursor.item/name";
                public static class InterfaceConsts { public const string DisplayName = "data1"; }
            }

            public static class Phone
            {
                public const string ContentItemType = "vnd.android.cursor.item/phone_v2";
                public static Uri ContentUri { get; } = Uri.Parse(Base + "data/phones");
                /// <summary>
                /// The resources are not read here, so labels come from the enum names, and Custom
                /// returns the given label even when it is empty, whereas Android falls back to its
                /// localized Custom text.
                /// </summary>
                public static string GetTypeLabel(Content.Res.Resources res, PhoneDataKind type, string label) => TypeLabel(type, label);
                public static class InterfaceConsts
                {
                    public const string Number = "data1"; public const string Data = "data1"; public const string Type = "data2";
                    public const string ContactId = "contact_id";
                }
            }

            public static class Email
            {
                public const string ContentItemType = "vnd.android.cursor.item/email_v2";
                public static Uri ContentUri { get; } = Uri.Parse(Base + "data/emails");
                public static string GetTypeLabel(Content.Res.Resources res, EmailDataKind type, string label) => TypeLabel(type, label);
                public static class InterfaceConsts { public const string Data = "data1"; public const string Type = "data2"; public const string ContactId = "contact_id"; }
            }
        }
    }
}

namespace Android.StandIn
{
    using Row = Dictionary<string, object>;

    internal sealed class ContactsProvider
    {
        private readonly List<Row> _raw = new List<Row>();
        private readonly List<Row> _data = new List<Row>();
        private long _nextId = 1;

        /// <summary>Rows of a table; a selection is "column = ?".</summary>
        public ICursor Query(Uri uri, string selection, string[] selectionArgs)
        {
            lock (this)
            {
                IEnumerable<Row> rows = Table(uri) switch
                {
                    "contacts" => _raw.Select(ContactRow),
                    "raw_contacts" => _raw,
                    "data" => _data,
                    "data/phones" => Kind(ContactsContract.CommonDataKinds.Phone.ContentItemType),
                    "data/emails" => Kind(ContactsContract.CommonDataKinds.Email.ContentItemType),
                    _ => throw new ArgumentException("Unknown URI " + uri),
                };
                if (selection != null)
                {
                    // Only a single "column = ?" selection works here, compared as text with the
                    // first argument, whereas Android's provider takes any SQL where clause.
                    var column = selection.Split('=')[0].Trim();
                    rows = rows.Where(r => r.TryGetValue(column, out var v) && Convert.ToString(v) == selectionArgs[0]);
                }
                return new Cursor(rows.Select(r => new Row(r)).ToList());
            }
        }

        /// <summary>Deletes a contact through its lookup URI, with its raw contact and data.</summary>
        public int Delete(Uri uri)
        {
            lock (this)
            {
                // Only lookup URIs can be deleted in this stub, whereas Android's provider also
                // deletes through contact, raw contact and data URIs.
                var key = System.Uri.UnescapeDataString(Table(uri).Substring("contacts/lookup/".Length));
                var gone = _raw.Where(r => LookupKey(r) == key).ToList();
                _raw.RemoveAll(gone.Contains);
                _data.RemoveAll(d => gone.Any(r => Equals(r["_id"], d["raw_contact_id"])));
                return gone.Count;
            }
        }

        /// <summary>Inserts, with back references to the ids of earlier results.</summary>
        public ContentProviderResult[] ApplyBatch(IList<ContentProviderOperation> operations)
        {
            lock (this)
            {
                var results = new List<ContentProviderResult>();
                foreach (var op in operations)
                {
                    var row = new Row(op.Values);
                    foreach (var back in op.BackReferences)
                    {
                        var uri = results[back.Value].Uri.ToString();
                        row[back.Key] = long.Parse(uri.Substring(uri.LastIndexOf('/') + 1));
                    }
                    var id = row["_id"] = _nextId++;
                    if (Table(op.Uri) == "raw_contacts") { _raw.Add(row); }
                    else { row["contact_id"] = row["raw_contact_id"]; _data.Add(row); }
                    results.Add(new ContentProviderResult(Uri.Parse(op.Uri + "/" + id)));
                }
                return results.ToArray();
            }
        }

        private static string Table(Uri uri) => uri.ToString().Substring(ContactsContract.Base.Length);
        private static string LookupKey(Row raw) => "0r" + raw["_id"];
        private IEnumerable<Row> Kind(string mimetype) => _data.Where(d => (string)d["mimetype"] == mimetype);

        /// <summary>The display name is the structured name's, else a number's, else an email's.</summary>
        private Row ContactRow(Row raw)
        {
            var mine = _data.Where(d => Equals(d["raw_contact_id"], raw["_id"])).ToList();
            string First(string mimetype) => mine.Where(d => (string)d["mimetype"] == mimetype).Select(d => d["data1"] as string).FirstOrDefault();
            var phone = First(ContactsContract.CommonDataKinds.Phone.ContentItemType);
            return new Row
            {
                ["_id"] = raw["_id"],
                ["display_name"] = First(ContactsContract.CommonDataKinds.StructuredName.ContentItemType) ?? phone
                    ?? First(ContactsContract.CommonDataKinds.Email.ContentItemType),
                ["has_phone_number"] = phone == null ? 0 : 1,
                ["starred"] = raw.GetValueOrDefault("starred") ?? 0,
                ["lookup"] = LookupKey(raw),
            };
        }

        private sealed class Cursor : Java.Lang.Object, ICursor
        {
            private readonly List<Row> _rows;
            private readonly List<string> _columns;
            private int _position = -1;

            public Cursor(List<Row> rows)
            {
                _rows = rows;
                // Columns come only from the rows' keys, so a cursor with no rows has no columns
                // and GetColumnIndex gives -1, whereas Android's cursor keeps its columns when it
                // is empty.
                _columns = rows.SelectMany(r => r.Keys).Distinct().ToList();
            }

            public int Count => _rows.Count;
            public bool MoveToNext() => ++_position < _rows.Count;
            public int GetColumnIndex(string columnName) => _columns.IndexOf(columnName);
            public string GetString(int columnIndex) => At(columnIndex) is object v ? Convert.ToString(v) : null;
            public int GetInt(int columnIndex) => Convert.ToInt32(At(columnIndex) ?? 0);
            public void Close() { }

            private object At(int columnIndex) => _rows[_position].GetValueOrDefault(_columns[columnIndex]);
        }
    }
}
