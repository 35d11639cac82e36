/*
 * Service stand-in, vendor part: the affiliate sign-up page (a new affiliate ID per request for a
 * customer listed in data/vendor.xml), the affiliate terms page and the tell-a-friend send page.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ServiceStandIn
{
    public partial class Server
    {
        int affiliateCount = 1000;

        partial void RegisterVendor()
        {
            Route("/php/autoaffiliate.php", AutoAffiliate);
            Route("/affiliate-program/affiliate-terms-and-conditions-2.html", context => Reply(context, 200, "text/html",
                "<html><head><title>Affiliate Terms and Conditions</title></head><body><h1>Affiliate Terms and Conditions</h1>" +
                "<p>Affiliates earn a commission on every sale made through their affiliate ID.</p>" +
                "<p>Affiliates may only send invitations to people they know.</p></body></html>"));
            Route("/tellafriend/sendemails.php", SendEmails);
        }

        /// <summary>cid -> "cidnotfound", "error: ..." for a customer marked so, else a new ID from the counter.</summary>
        void AutoAffiliate(HttpListenerContext context)
        {
            string cid = context.Request.QueryString["cid"];
            XElement customer = XDocument.Load(DataFile("vendor.xml")).Root.Elements("customer").FirstOrDefault(c => (string)c.Attribute("number") == cid);
            string body = customer == null ? "cidnotfound"
                : customer.Attribute("error") != null ? "error: " + (string)customer.Attribute("error")
                : "AFF" + Interlocked.Increment(ref affiliateCount);
            Reply(context, 200, "text/plain", body);
        }

        /// <summary>Shows the affiliate ID and every address (separated by "\n" as text, new lines, commas or semicolons).</summary>
        void SendEmails(HttpListenerContext context)
        {
            string aid = context.Request.QueryString["AID"] ?? "";
            string[] emails = (context.Request.QueryString["emails"] ?? "").Split(new[] { "\\n", "\n", ",", ";" }, StringSplitOptions.RemoveEmptyEntries);
            var html = new StringBuilder("<html><head><title>Tell a Friend</title></head><body><h1>Tell a Friend</h1><p>Affiliate ID: " +
                WebUtility.HtmlEncode(aid) + "</p><p>Invitations sent to " + emails.Length + " addresses:</p><ul>");
            foreach (string email in emails) html.Append("<li>" + WebUtility.HtmlEncode(email.Trim()) + "</li>");
            Reply(context, 200, "text/html", html.Append("</ul></body></html>").ToString());
        }
    }
}
