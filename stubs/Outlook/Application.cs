/*
 * Stands in for the mail client's interop assembly (Microsoft.Office.Interop.Outlook): the members
 * BelvaTo calls to walk the default contacts folder. The folder is the text file that the
 * OUTLOOK_CONTACTS environment variable names, one contact's e-mail address a line (an empty line
 * is a contact without one). Without that file, creating the Application throws, as on a machine
 * without the mail client.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderContacts = 10 }

    public interface _Application
    {
        NameSpace GetNamespace(string Type);
    }

    public class Application : _Application
    {
        internal static string DataFile => Environment.GetEnvironmentVariable("OUTLOOK_CONTACTS");

        public Application()
        {
            if (!File.Exists(DataFile))
                throw new COMException("The mail client is not installed (no OUTLOOK_CONTACTS file).");
        }

        public NameSpace GetNamespace(string Type) { return new NameSpace(); }
    }

    public class NameSpace
    {
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) { return new MAPIFolder(); }
    }

    public class MAPIFolder
    {
        public Items Items { get { return new Items(); } }
    }

    /* The folder's contacts, read when the folder's Items are asked for, walked with GetFirst/GetNext. */
    public class Items
    {
        string[] lines = File.ReadAllLines(Application.DataFile);
        int next;

        public object GetFirst() { next = 0; return GetNext(); }

        public object GetNext() { return next < lines.Length ? new ContactItem { Email1Address = lines[next++] } : null; }
    }

    public class ContactItem
    {
        public string Email1Address { get; set; }
    }
}
