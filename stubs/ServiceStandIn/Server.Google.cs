/*
 * Service stand-in, Google part: ClientLogin sign-in for the accounts in data/google.xml (a token
 * per sign-in) and the account's contacts as Atom feed pages (start-index, max-results, next link).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace ServiceStandIn
{
    public partial class Server
    {
        /// <summary>
        /// Only Email and Passwd are read from the form; the accountType and service fields that
        /// ClientLogin takes are ignored, so one token opens every route here.
        /// </summary>
        readonly Dictionary<string, string> googleTokens = new Dictionary<string, string>();

        partial void RegisterGoogle()
        {
            Route("/google/accounts/ClientLogin", GoogleLogin);
            Route("/google/m8/feeds/contacts/", GoogleContacts);
        }

        XElement GoogleAccount(string email)
        {
            return XDocument.Load(DataFile("google.xml")).Root.Elements("account")
                .FirstOrDefault(a => string.Equals((string)a.Attribute("email"), email, StringComparison.OrdinalIgnoreCase));
        }

        void GoogleLogin(HttpListenerContext context)
        {
            var form = ParseForm(ReadBody(context));
            XElement account = GoogleAccount(form["Email"]);
            if (account == null || (string)account.Attribute("password") != form["Passwd"])
            {
                Reply(context, 403, "text/plain", "Error=BadAuthentication\n");
                return;
            }
            string token = Guid.NewGuid().ToString("N");
            lock (googleTokens) googleTokens[token] = (string)account.Attribute("email");
            Reply(context, 200, "text/plain", "SID=" + Guid.NewGuid().ToString("N") + "\nLSID=" + Guid.NewGuid().ToString("N") + "\nAuth=" + token + "\n");
        }

        void GoogleContacts(HttpListenerContext context)
        {
            string auth = context.Request.Headers["Authorization"] ?? "", email = null;
            int at = auth.IndexOf("auth=", StringComparison.Ordinal);
            lock (googleTokens) if (at >= 0) googleTokens.TryGetValue(auth.Substring(at + 5).Trim(), out email);
            XElement account = email == null ? null : GoogleAccount(email);
            if (account == null)
            {
                Reply(context, 401, "text/plain", "Token invalid");
                return;
            }
            int start = int.Parse(context.Request.QueryString["start-index"] ?? "1"), max = int.Parse(context.Request.QueryString["max-results"] ?? "25");
            var contacts = account.Elements("contact").ToList();
            XNamespace atom = "http://www.w3.org/2005/Atom", gd = "http://schemas.google.com/g/2005";
            string path = context.Request.Url.GetLeftPart(UriPartial.Path), updated = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            // Google's GData feeds carry openSearch totalResults, startIndex and itemsPerPage
            // elements; this feed has none of them, so a client can page only by following the
            // next link.
            var feed = new XElement(atom + "feed", new XAttribute(XNamespace.Xmlns + "gd", gd.NamespaceName),
                new XElement(atom + "id", email), new XElement(atom + "updated", updated), new XElement(atom + "title", email + " Contacts"));
            if (start - 1 + max < contacts.Count)
                feed.Add(new XElement(atom + "link", new XAttribute("rel", "next"), new XAttribute("href", path + "?start-index=" + (start + max) + "&max-results=" + max)));
            int index = Math.Max(start, 1);
            foreach (XElement contact in contacts.Skip(index - 1).Take(max))
                feed.Add(new XElement(atom + "entry", new XElement(atom + "id", path + "/" + index++), new XElement(atom + "updated", updated),
                    new XElement(atom + "title", (string)contact.Attribute("title")),
                    contact.Elements("email").Select(e => new XElement(gd + "email", new XAttribute("address", e.Value)))));
            Reply(context, 200, "application/atom+xml", feed.ToString());
        }
    }
}
