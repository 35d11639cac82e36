/*
 * Service stand-in, Yahoo part: sign-in for the accounts in data/yahoo.xml (a cookie token per
 * sign-in) and the address book export as CSV. An account with timeouts="N" answers its first N
 * exports with a sign-in page instead, as a timed-out session does.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace ServiceStandIn
{
    public partial class Server
    {
        readonly Dictionary<string, string> yahooTokens = new Dictionary<string, string>();
        readonly Dictionary<string, int> yahooExports = new Dictionary<string, int>();

        partial void RegisterYahoo()
        {
            Route("/yahoo/login", YahooLogin);
            Route("/yahoo/addressbook/export", YahooExport);
        }

        /// <summary>A form body's fields. Not System.Web's HttpUtility: under Mono it swaps the process's
        /// configuration for the web one, which empties the settings of a program running the stand-in in process.</summary>
        static NameValueCollection ParseForm(string body)
        {
            var form = new NameValueCollection();
            foreach (string[] pair in body.Split('&').Select(p => p.Split('=')))
                form[WebUtility.UrlDecode(pair[0])] = WebUtility.UrlDecode(pair.Length > 1 ? pair[1] : "");
            return form;
        }

        XElement YahooAccount(string login)
        {
            return XDocument.Load(DataFile("yahoo.xml")).Root.Elements("account").FirstOrDefault(a => (string)a.Attribute("login") == login);
        }

        void YahooLogin(HttpListenerContext context)
        {
            var form = ParseForm(ReadBody(context));
            XElement account = YahooAccount(form["login"]);
            if (account == null || (string)account.Attribute("password") != form["passwd"])
            {
                Reply(context, 401, "text/plain", "Invalid ID or password.");
                return;
            }
            string token = Guid.NewGuid().ToString("N");
            lock (yahooTokens) yahooTokens[token] = form["login"];
            context.Response.AddHeader("Set-Cookie", "Y=" + token + "; path=/");
            Reply(context, 200, "text/plain", "Signed in as " + form["login"]);
        }

        void YahooExport(HttpListenerContext context)
        {
            Cookie cookie = context.Request.Cookies["Y"];
            string login = null;
            lock (yahooTokens) if (cookie != null) yahooTokens.TryGetValue(cookie.Value, out login);
            XElement account = login == null ? null : YahooAccount(login);
            if (account == null)
            {
                Reply(context, 401, "text/plain", "Not signed in.");
                return;
            }
            int exports;
            lock (yahooExports)
            {
                yahooExports.TryGetValue(login, out exports);
                yahooExports[login] = exports + 1;
            }
            if (exports < ((int?)account.Attribute("timeouts") ?? 0))
            {
                Reply(context, 200, "text/html", "<html><body><h1>Sign in to Yahoo</h1><p>Your session has timed out.</p><form action=\"../login\" method=\"post\">" +
                    "<select class=\"select-multiple\" name=\"domain\"><option>yahoo.com</option></select><input name=\"login\"/><input name=\"passwd\" type=\"password\"/></form></body></html>");
                return;
            }
            var csv = new StringBuilder("\"First\",\"Last\",\"Email\"\r\n");
            foreach (XElement contact in account.Elements("contact"))
                csv.Append(string.Join(",", new[] { "first", "last", "email" }.Select(n => "\"" + ((string)contact.Attribute(n) ?? "").Replace("\"", "\"\"") + "\""))).Append("\r\n");
            Reply(context, 200, "text/csv", csv.ToString());
        }
    }
}
