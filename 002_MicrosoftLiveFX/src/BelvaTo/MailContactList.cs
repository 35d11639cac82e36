/*
 * Defines a contact with a name and an email address, both starting as empty strings rather than
 * null, and a list type that holds such contacts.
 */
using System;
using System.Collections.Generic;

namespace BelvaTo
{
    public class MailContact
    {
        private string _email = String.Empty;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }private string _name = String.Empty;
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }
        /// <summary>
        /// Returns Email unchanged.
        /// </summary>
        public string FullEmail { get { return Email; } }
    }

    public class MailContactList : List<MailContact>
    {

    }
}
