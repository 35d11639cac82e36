/*
 * Stands in for the Google data client (Google.GData.Client, Google.Contacts,
 * Google.GData.Extensions): the members BelvaTo calls to read an account's contacts. GetContacts
 * signs in at {GoogleUrl}accounts/ClientLogin (a refused sign-in throws) and reads the Atom contacts
 * feed at {GoogleUrl}m8/feeds/contacts/default/full, following its "next" links when AutoPaging is
 * set. GoogleUrl is the program's appSettings key of that name, by default https://www.google.com/.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.Client
{
    public class RequestSettings
    {
        internal string Application, User, Password;

        public RequestSettings(string applicationName, string userName, string passWord)
        {
            Application = applicationName; User = userName; Password = passWord;
        }

        public bool AutoPaging { get; set; }
    }

    public class Feed<T>
    {
        public IEnumerable<T> Entries { get; internal set; }
    }
}

namespace Google.GData.Extensions
{
    public class EMail
    {
        public string Address { get; internal set; }
    }
}

namespace Google.Contacts
{
    public class Contact
    {
        public IList<EMail> Emails { get; internal set; }
    }

    public class ContactsRequest
    {
        RequestSettings settings;

        public ContactsRequest(RequestSettings settings) { this.settings = settings; }

        public Feed<Contact> GetContacts()
        {
            string site = ConfigurationManager.AppSettings["GoogleUrl"] ?? "https://www.google.com/";
            var client = new WebClient();
            string login = Encoding.UTF8.GetString(client.UploadValues(site + "accounts/ClientLogin", new NameValueCollection {
                { "accountType", "HOSTED_OR_GOOGLE" }, { "Email", settings.User }, { "Passwd", settings.Password },
                { "service", "cp" }, { "source", settings.Application } }));
            client.Headers["Authorization"] = "GoogleLogin auth=" + login.Split('\n').First(l => l.StartsWith("Auth=")).Substring(5);
            XNamespace atom = "http://www.w3.org/2005/Atom", gd = "http://schemas.google.com/g/2005";
            var contacts = new List<Contact>();
            for (string url = site + "m8/feeds/contacts/default/full"; url != null; )
            {
                XElement feed = XElement.Parse(client.DownloadString(url));
                contacts.AddRange(feed.Elements(atom + "entry").Select(e => new Contact {
                    Emails = e.Elements(gd + "email").Select(m => new EMail { Address = (string)m.Attribute("address") }).ToList() }));
                url = settings.AutoPaging ? feed.Elements(atom + "link").Where(l => (string)l.Attribute("rel") == "next").Select(l => (string)l.Attribute("href")).FirstOrDefault() : null;
            }
            return new Feed<Contact> { Entries = contacts };
        }
    }
}
