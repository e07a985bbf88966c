/*
 * Loads the phone numbers of a contact chosen through a content URI and serves them from a static
 * cache. Update runs the queries and stores the rows in _data. The GetContacts and GetContact
 * accessors then filter that cache, skipping rows without a name or a number, and can also filter
 * by phone kind. Before any Update, or after one given a null argument, the array accessors return
 * null and GetContact returns a cleared ContactInfo.
 */
using System;
using System.Collections.Generic;

namespace Aquarius
{
    using Android.App;
    using Android.Net;
    using Android.Provider;
    using Android.Database;

    public static class AppContacts
    {
        /// <summary>
        /// One phone row: display name, number and phone kind.
        /// </summary>
        public struct ContactInfo
        {
            public string Name;
            public string Phone;
            public PhoneDataKind Type;

            public void Clear()
            {
                Name = string.Empty;
                Phone = string.Empty;
                Type = PhoneDataKind.Other;
            }

            /// <summary>
            /// A row is empty when either its name or its number is null or empty.
            /// </summary>
            public bool IsEmpty { get { return string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Phone); } }
        }

        /// <summary>
        /// Null means no successful Update has run. An empty array means the query ran but found no
        /// usable numbers.
        /// </summary>
        private static ContactInfo[] _data = null;

        /// <summary>
        /// Returns true even when the contact has no numbers, because the private query returns an
        /// empty array rather than null. Callers must check the length themselves.
        /// </summary>
        public static bool Update(Activity context, Uri data)
        {
            _data = null;

            if (context != null && data != null)
            {
                _data = GetContacts(context, data);
            }

            return _data != null;
        }

        /// <summary>
        /// An index past the end is clamped to the last match, so with 3 matches an index of 7
        /// gives entry 2. With no match, the result is a cleared contact whose IsEmpty is true.
        /// </summary>
        public static ContactInfo GetContact(PhoneDataKind Type, ushort index)
        {
            ContactInfo contact = new ContactInfo();
            contact.Clear();

            ContactInfo[] contacts = GetContacts(Type);
            if (contacts != null && contacts.Length > 0)
            {
                // The length check above ensures Length - 1 is at least 0, so the ushort cast
                // cannot wrap.
                index = Math.Min(index, (ushort)(contacts.Length - 1));
                contact = contacts[index];
            }

            return contact;
        }

        public static ContactInfo GetContact(ushort index)
        {
            ContactInfo contact = new ContactInfo();
            contact.Clear();

            ContactInfo[] contacts = GetContacts();
            if (contacts != null && contacts.Length > 0)
            {
                index = Math.Min(index, (ushort)(contacts.Length - 1));
                contact = contacts[index];
            }

            return contact;
        }

        /// <summary>
        /// Builds a new array on each call. It returns null only when the cache itself is null.
        /// </summary>
        public static ContactInfo[] GetContacts(PhoneDataKind Type)
        {
            if (_data != null)
            {
                List<ContactInfo> contacts = new List<ContactInfo>();
                foreach(ContactInfo contact in _data)
                {
                    if (!contact.IsEmpty && contact.Type == Type)
                    {
                        contacts.Add(contact);
                    }
                }

                return contacts.ToArray();
            }

            return null;
        }

        public static ContactInfo[] GetContacts()
        {
            if (_data != null)
            {
                List<ContactInfo> contacts = new List<ContactInfo>();
                foreach (ContactInfo contact in _data)
                {
                    if (!contact.IsEmpty)
                    {
                        contacts.Add(contact);
                    }
                }

                return contacts.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Reads only the first row behind the URI. If that contact has a phone number, it queries
        /// the phone data table for every row with that contact id. It keeps the rows that have
        /// both a number and a display name, storing the number uppercased and trimmed and casting
        /// the stored type integer to PhoneDataKind.
        /// </summary>
        private static ContactInfo[] GetContacts(Activity context, Uri data)
        {
            List<ContactInfo> contacts = new List<ContactInfo>();

            if (context == null || data == null) return contacts.ToArray();

            String[] PhoneCol = new String[] { ContactsContract.ContactsColumns.HasPhoneNumber, Android.Provider.BaseColumns.Id };
            ICursor ContactCursor = context.ManagedQuery(data, PhoneCol, null, null, null);
            if (ContactCursor == null || !ContactCursor.MoveToFirst()) return contacts.ToArray();

            Int32 colHasPhone = ContactCursor.GetColumnIndex(PhoneCol[0]);
            Int32 flagHasPhone = ContactCursor.GetInt(colHasPhone);
            // Only a positive has-phone flag leads to the second query. Otherwise the result is an
            // empty array, not null.
            if (flagHasPhone > 0)
            {
                Int32 colId = ContactCursor.GetColumnIndex(PhoneCol[1]);
                string strContactId = ContactCursor.GetString(colId);
                String strConditionUri = ContactsContract.CommonDataKinds.Phone.InterfaceConsts.ContactId + " = ?";
                ICursor PhoneCursor = context.ManagedQuery(ContactsContract.CommonDataKinds.Phone.ContentUri, null, strConditionUri, new String[] { strContactId }, null);
                if (PhoneCursor.MoveToFirst())
                {
                    while (!PhoneCursor.IsAfterLast)
                    {
                        Int32 colData = PhoneCursor.GetColumnIndex(ContactsContract.CommonDataKinds.Phone.Number);
                        Int32 colType = PhoneCursor.GetColumnIndex(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Type);
                        Int32 colName = PhoneCursor.GetColumnIndex(ContactsContract.Contacts.InterfaceConsts.DisplayName);

                        string PhoneNumber = PhoneCursor.GetString(colData);
                        int PhoneType = PhoneCursor.GetInt(colType);
                        string PhoneName = PhoneCursor.GetString(colName);
                        if (!string.IsNullOrEmpty(PhoneNumber) && !string.IsNullOrEmpty(PhoneName))
                        {
                            ContactInfo info = new ContactInfo();
                            info.Clear();
                            info.Name = PhoneName;
                            info.Phone = PhoneNumber.ToUpper().Trim();
                            info.Type = (PhoneDataKind)PhoneType;
                            contacts.Add(info);
                        }

                        PhoneCursor.MoveToNext();
                    }
                }
            }

            return contacts.ToArray();
        }
    }
}
