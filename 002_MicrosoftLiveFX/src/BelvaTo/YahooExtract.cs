/*
 * Reads a Yahoo address book: signs in at {YahooUrl}login with the credential's user name and
 * password and downloads {YahooUrl}addressbook/export with the sign-in cookie. A CSV answer gives
 * one contact per row after the header ("First","Last","Email"); any other answer, such as the
 * sign-in page a timed-out session gets, is handed back whole as the Email of one contact. A
 * refused sign-in leaves the list empty. YahooUrl is the appSettings key of that name, by default
 * https://login.yahoo.com/.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Net;
using BelvaTo;

namespace YahooAddressBookExtractor
{
    public class YahooExtract
    {
        public void Extract(NetworkCredential credential, out MailContactList list)
        {
            list = new MailContactList();
            string site = ConfigurationManager.AppSettings["YahooUrl"] ?? "https://login.yahoo.com/";
            var client = new WebClient();
            try
            {
                client.UploadValues(site + "login", new NameValueCollection { { "login", credential.UserName }, { "passwd", credential.Password } });
            }
            catch (WebException)
            {
                return;
            }
            string cookie = client.ResponseHeaders[HttpResponseHeader.SetCookie].Split(';')[0];
            client = new WebClient();
            client.Headers[HttpRequestHeader.Cookie] = cookie;
            string page = client.DownloadString(site + "addressbook/export");
            if (!client.ResponseHeaders[HttpResponseHeader.ContentType].StartsWith("text/csv"))
            {
                list.Add(new MailContact { Email = page });
                return;
            }
            foreach (string line in page.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Skip(1))
            {
                string[] field = line.Trim('"').Split(new[] { "\",\"" }, StringSplitOptions.None);
                list.Add(new MailContact { Name = (field[0] + " " + field[1]).Trim().Replace("\"\"", "\""), Email = field[2] });
            }
        }
    }
}
