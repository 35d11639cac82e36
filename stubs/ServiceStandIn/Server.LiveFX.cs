/*
 * Service stand-in, LiveFX part (everything under /livefx/). Sign-in tickets for the accounts in
 * data/livefx.xml; the service documents the data lists; and per account one AtomPub store keyed by
 * path that serves every collection: a posted entry is stored (and gets the links the data names
 * for entries of that collection), put replaces it, delete removes it with everything below it, a
 * GET lists a collection with $filter, $orderby, $skip and $top. Entity tags are checked against
 * If-Match. A non-Atom post stores the bytes as a media resource behind a new media link entry; a
 * posted Atom feed is merged by FeedSync id. A change to a collection or entry with subscriptions
 * adds a notification to each subscriber's queue; putting the queue back with a watermark removes
 * the notifications up to it. Every request but the sign-in carries a ticket (Authorization,
 * AppDelegationToken header or cookie); a media address with ?preauth=key needs none. A resource
 * script posted to the script path is loaded and run here with the caller's ticket, and answered
 * with the script holding its result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Microsoft.LiveFX.ResourceModel;
using Microsoft.LiveFX.ResourceModel.Scripting;

namespace ServiceStandIn
{
    public partial class Server
    {
        static readonly XNamespace Atom = "http://www.w3.org/2005/Atom", App = "http://www.w3.org/2007/app", Wn = "http://user.windows.net", Sx = "http://feedsync.org/2007/feedsync";
        XElement liveData;
        readonly List<LiveAccount> liveAccounts = new List<LiveAccount>();
        readonly Dictionary<string, LiveAccount> tickets = new Dictionary<string, LiveAccount>();

        class LiveAccount { public string User, Password; public int Seq; public List<LiveNode> Nodes = new List<LiveNode>(); public Dictionary<string, int> Tags = new Dictionary<string, int>(); }

        /// <summary>An entry (Entry set) or a media resource (Bytes set) at Path, listed in the collection Parent.</summary>
        class LiveNode { public string Path, Parent, Type, Key; public XElement Entry; public byte[] Bytes; public int Tag; }

        partial void RegisterLiveFX()
        {
            // Everything the store holds lives in this process's memory and is rebuilt from
            // livefx.xml at each start, so nothing a client posts, puts or deletes outlasts the
            // run, as it would on the hosted service.
            liveData = XElement.Load(DataFile("livefx.xml"));
            liveBase = BaseAddress.AbsoluteUri + "livefx/";
            foreach (var a in liveData.Elements("account"))
            {
                var account = new LiveAccount { User = (string)a.Attribute("user"), Password = (string)a.Attribute("password") };
                liveAccounts.Add(account);
                foreach (var c in a.Elements("contact"))
                    Create(account, "Contacts", new XElement(Atom + "entry", new XElement(Atom + "title", (string)c.Attribute("name")),
                        new XElement(Atom + "content", new XAttribute("type", "application/xml"), new XElement(Wn + "ContactContent",
                            new XElement(Wn + "DisplayName", (string)c.Attribute("name")),
                            new XElement(Wn + "Emails", c.Elements("email").Select(e => new XElement(Wn + "ContactEmail", new XElement(Wn + "Value", e.Value))))))));
                foreach (var e in a.Elements("entries"))
                    foreach (var entry in e.Elements(Atom + "entry")) Create(account, (string)e.Attribute("path"), new XElement(entry));
                foreach (var m in a.Elements("media"))
                    account.Nodes.Add(new LiveNode { Path = (string)m.Attribute("path"), Parent = "", Type = (string)m.Attribute("type"), Bytes = Convert.FromBase64String(m.Value.Trim()), Key = NewId() });
            }
            Route("/livefx/", LiveFX);
        }

        void LiveFX(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string path = Uri.UnescapeDataString(req.Url.AbsolutePath.Substring(8)).Trim('/');
            if (path == "auth/ticket" && req.HttpMethod == "POST")
            {
                var form = ParseForm(ReadBody(ctx));
                var known = liveAccounts.FirstOrDefault(a => string.Equals(a.User, form["user"], StringComparison.OrdinalIgnoreCase) && a.Password == form["password"]);
                if (known == null) { Reply(ctx, 401, "text/plain", "The user name or password is incorrect."); return; }
                string ticket = "LFX" + NewId();
                lock (tickets) tickets[ticket] = known;
                Reply(ctx, 200, "text/plain", ticket);
                return;
            }
            var query = ParseForm(req.Url.Query.TrimStart('?'));
            string preauth = query["preauth"];
            LiveAccount account = preauth != null ? liveAccounts.FirstOrDefault(a => a.Nodes.Any(n => n.Key == preauth && n.Path == path)) : Caller(req);
            if (account == null) { LiveError(ctx, 401, "The authentication token is missing or not valid."); return; }
            if (path == (string)liveData.Attribute("script") && req.HttpMethod == "POST") RunScript(ctx, account);
            else lock (account) LiveRequest(ctx, account, path, query);
        }

        /// <summary>Runs a posted resource script with the caller's ticket (its requests come back here) and answers with the script holding its result.</summary>
        void RunScript(HttpListenerContext ctx, LiveAccount account)
        {
            string ticket;
            lock (tickets) ticket = tickets.First(t => t.Value == account).Key;
            var body = new MemoryStream();
            ctx.Request.InputStream.CopyTo(body);
            body.Position = 0;
            string root = (string)XElement.Load(body).Attribute(XName.Get("type", "http://www.w3.org/2001/XMLSchema-instance")) ?? "";
            root = root.Substring(root.IndexOf(':') + 1);
            body.Position = 0;
            if (root == "ResourceScriptOfSequence") RunScript<SequenceStatement>(ctx, body, ticket);
            else if (root == "ResourceScriptOfLoop") RunScript<LoopStatement>(ctx, body, ticket);
            else if (root == "ResourceScriptOfConditional") RunScript<ConditionalStatement>(ctx, body, ticket);
            else if (root == "ResourceScriptOfInterleave") RunScript<InterleaveStatement>(ctx, body, ticket);
            else LiveError(ctx, 400, "The body is not a resource script.");
        }

        void RunScript<T>(HttpListenerContext ctx, Stream body, string ticket) where T : Statement
        {
            ResourceScript<T> script;
            try { script = ResourceScript<T>.LoadFromPlainOldXml(body); }
            catch (InvalidOperationException e) { LiveError(ctx, 400, (e.InnerException ?? e).Message); return; }
            script.Run(ticket, AuthenticationTokenType.UserToken);
            if (script.Error != null) { LiveError(ctx, 500, script.Error.Message); return; }
            var output = new MemoryStream();
            script.SaveAsPlainOldXml(output);
            Reply(ctx, 200, "application/resourceScript+xml", output.ToArray());
        }

        LiveAccount Caller(HttpListenerRequest req)
        {
            var values = new List<string> { req.Headers["Authorization"], req.Headers["AppDelegationToken"] };
            foreach (Cookie c in req.Cookies) values.Add(c.Value);
            LiveAccount account;
            lock (tickets)
                foreach (string word in values.Where(v => v != null).SelectMany(v => v.Split(' ', '=', '"', ',')))
                    if (tickets.TryGetValue(word, out account)) return account;
            return null;
        }

        void LiveRequest(HttpListenerContext ctx, LiveAccount account, string path, System.Collections.Specialized.NameValueCollection query)
        {
            var req = ctx.Request;
            string method = req.HttpMethod;
            var service = liveData.Elements("service").FirstOrDefault(s => (string)s.Attribute("path") == path);
            if (service != null && method == "GET")
            {
                Reply(ctx, 200, "application/atomsvc+xml", new XElement(App + "service", new XAttribute(XNamespace.Xmlns + "atom", Atom), new XAttribute(XNamespace.Xml + "base", Url("")),
                    new XElement(App + "workspace", new XElement(Atom + "title", "LiveFX"), service.Elements("collection").Select(c =>
                        new XElement(App + "collection", new XAttribute("href", Url((string)c.Attribute("href"))), new XElement(Atom + "title", (string)c.Attribute("title")))))).ToString());
                return;
            }
            LiveNode node = account.Nodes.FirstOrDefault(n => n.Path == path);
            // Tags come from one rising counter, so a tag (the entry's, or its feed's) at least as new as the
            // entry's last change (a media resource's entry's) shows the caller saw the current version.
            string ifMatch = req.Headers["If-Match"];
            var owner = node == null || node.Entry != null ? node : account.Nodes.FirstOrDefault(n => n.Path == node.Parent) ?? node;
            int seen;
            // HTTP's If-Match matches only a tag equal to the resource's current strong tag; here
            // a W/ prefix and the quotes are stripped, and any number not below the owner's tag
            // passes, including the tag of the feed the entry sits in.
            if (owner != null && ifMatch != null && ifMatch != "*" && !(int.TryParse(ifMatch.Trim('W', '/', '"'), out seen) && seen >= owner.Tag))
            {
                LiveError(ctx, 412, "The entity tag does not match the resource's current one.");
                return;
            }
            if (method == "GET" || method == "HEAD")
            {
                if (node == null && !account.Tags.ContainsKey(path) && !liveData.Descendants("collection").Any(c => (string)c.Attribute("href") == path)
                    && !account.Nodes.Any(n => n.Entry != null && n.Entry.Elements(Atom + "link").Any(l => PathOf(l) == path)))
                    LiveError(ctx, 404, "There is no resource at " + path + ".");
                else if (node == null) Feed(ctx, account, path, query);
                else if (node.Entry != null) ReplyEntry(ctx, 200, node);
                else
                {
                    if (method == "HEAD") ctx.Response.AddHeader("Location", Url(path) + "?preauth=" + node.Key);
                    ctx.Response.AddHeader("ETag", Tag(node.Tag));
                    Reply(ctx, 200, node.Type, method == "HEAD" ? new byte[0] : node.Bytes);
                }
                return;
            }
            if (method == "DELETE")
            {
                if (node == null) { LiveError(ctx, 404, "There is no resource at " + path + "."); return; }
                // Deleting a media resource deletes its media link entry with it.
                if (owner != node) { node = owner; path = node.Path; }
                account.Nodes.RemoveAll(n => n.Path == path || n.Path.StartsWith(path + "/"));
                account.Tags[node.Parent] = ++account.Seq;
                Changed(account, node.Parent, null);
                Reply(ctx, 204, "text/plain", "");
                return;
            }
            var body = new MemoryStream();
            req.InputStream.CopyTo(body);
            body.Position = 0;
            string type = req.ContentType ?? "application/octet-stream";
            bool atom = type.StartsWith("application/atom+xml");
            if (method == "PUT")
            {
                if (node == null) { LiveError(ctx, 404, "There is no resource at " + path + "."); return; }
                if (node.Entry == null)
                {
                    node.Bytes = body.ToArray();
                    node.Type = type;
                    node.Tag = ++account.Seq;
                    if (owner.Entry == null) { ctx.Response.AddHeader("ETag", Tag(node.Tag)); Reply(ctx, 204, "text/plain", ""); return; }
                    MediaLink(owner.Entry, node, (string)owner.Entry.Descendants(Wn + "Name").FirstOrDefault());
                    Store(account, owner, owner.Entry);
                    node = owner;
                }
                else
                {
                    var entry = XElement.Load(body);
                    Store(account, node, entry);
                    string notes = PathOf(entry, "LiveFX/Notifications");
                    var mark = entry.Descendants().FirstOrDefault(e => e.Name.LocalName == "Watermark");
                    int upTo;
                    if (notes != null && mark != null && int.TryParse(mark.Value, out upTo))
                        account.Nodes.RemoveAll(n => n.Parent == notes && n.Entry != null && (int?)n.Entry.Descendants(Wn + "Watermark").FirstOrDefault() <= upTo);
                }
                Changed(account, node.Parent, node.Path);
                ReplyEntry(ctx, 200, node);
                return;
            }
            if (method != "POST") { LiveError(ctx, 405, method + " is not supported."); return; }
            if (atom)
            {
                var posted = XElement.Load(body);
                if (posted.Name == Atom + "feed")
                {
                    Synchronize(account, path, posted);
                    Changed(account, path, null);
                    Feed(ctx, account, path, query);
                    return;
                }
                node = Create(account, path, posted);
            }
            else
            {
                string slug = req.Headers["Slug"] ?? "", parentId = req.Headers["LiveFX-Parent-Id"], category = req.Headers["LiveFX-Default-Category"];
                // RFC 5023 defines Slug as percent-encoded UTF-8; this stub decodes only the
                // base64 encoded-word form matched below and keeps percent escapes as literal text
                // in the title.
                var m = Regex.Match(slug, @"^=\?([^?]+)\?B\?(.*)\?=$", RegexOptions.IgnoreCase);
                if (m.Success) slug = Encoding.GetEncoding(m.Groups[1].Value).GetString(Convert.FromBase64String(m.Groups[2].Value));
                var entry = new XElement(Atom + "entry", new XElement(Atom + "title", slug));
                if (category != null) entry.Add(new XElement(Atom + "category", new XAttribute("term", category), new XAttribute("label", category), new XAttribute("scheme", "http://user.windows.net/DataEntry")));
                if (parentId != null) entry.Add(new XElement(Atom + "content", new XAttribute("type", "application/xml"), new XElement(Wn + "DataEntryContent", new XElement(Wn + "ParentId", parentId))));
                node = Create(account, path, entry);
                var media = new LiveNode { Path = node.Path + "/Media", Parent = node.Path, Type = type, Bytes = body.ToArray(), Key = NewId(), Tag = ++account.Seq };
                account.Nodes.Add(media);
                MediaLink(entry, media, slug);
            }
            Changed(account, path, null);
            ctx.Response.AddHeader("Location", Url(node.Path));
            ReplyEntry(ctx, 201, node);
        }

        /// <summary>Stores a new entry in the collection, with a new id and the links the data gives entries of that collection.</summary>
        LiveNode Create(LiveAccount account, string collection, XElement entry)
        {
            string id = NewId();
            var node = new LiveNode { Path = collection + "/" + id, Parent = collection, Key = NewId() };
            entry.Elements(Atom + "id").Remove();
            entry.AddFirst(new XElement(Atom + "id", "urn:uuid:" + new Guid(id)));
            foreach (var link in liveData.Elements("children").Where(c => (string)c.Attribute("of") == collection.Substring(collection.LastIndexOf('/') + 1)).Elements("link"))
                SetLink(entry, (string)link.Attribute("rel"), Url(node.Path + "/" + (string)link.Attribute("href")));
            account.Nodes.Add(node);
            Store(account, node, entry);
            return node;
        }

        /// <summary>Makes entry the node's entry: absolute links, the id and server links of the one it replaces, media it links to moved under it, a new tag.</summary>
        void Store(LiveAccount account, LiveNode node, XElement entry)
        {
            foreach (var link in entry.Elements(Atom + "link").ToList())
            {
                link.SetAttributeValue("href", Absolute(entry, (string)link.Attribute("href") ?? ""));
                string target = PathOf(link);
                var staged = account.Nodes.FirstOrDefault(n => n.Path == target && n.Bytes != null && n.Parent != node.Path);
                if (staged == null) continue;
                link.Remove();
                var media = new LiveNode { Path = node.Path + "/Media", Parent = node.Path, Type = staged.Type, Bytes = staged.Bytes, Key = NewId(), Tag = ++account.Seq };
                account.Nodes.RemoveAll(n => n.Path == media.Path);
                account.Nodes.Add(media);
                MediaLink(entry, media, (string)entry.Element(Atom + "title"));
            }
            entry.SetAttributeValue(XNamespace.Xml + "base", null);
            if (node.Entry != null && node.Entry != entry)
            {
                entry.Elements(Atom + "id").Remove();
                entry.AddFirst(new XElement(node.Entry.Element(Atom + "id")));
                foreach (var link in node.Entry.Elements(Atom + "link"))
                    if (entry.Elements(Atom + "link").All(l => (string)l.Attribute("rel") != (string)link.Attribute("rel"))) entry.Add(new XElement(link));
            }
            var own = account.Nodes.FirstOrDefault(n => n.Path == node.Path + "/Media");
            if (own != null && entry.Element(Wn + "Properties") == null) MediaLink(entry, own, (string)entry.Element(Atom + "title"));
            if (entry.Element(Atom + "title") == null) entry.Add(new XElement(Atom + "title"));
            entry.SetElementValue(Atom + "updated", XmlConvert.ToString(DateTimeOffset.UtcNow));
            SetLink(entry, "self", Url(node.Path));
            SetLink(entry, "edit", Url(node.Path));
            node.Entry = entry;
            node.Tag = account.Tags[node.Parent] = ++account.Seq;
        }

        /// <summary>Turns entry into the media link entry of media: edit-media link, content src, and its other content in a Properties element with the MediaResource.</summary>
        void MediaLink(XElement entry, LiveNode media, string name)
        {
            SetLink(entry, "edit-media", Url(media.Path));
            var old = entry.Element(Atom + "content");
            var properties = entry.Element(Wn + "Properties") ?? new XElement(Wn + "Properties", old == null ? null : old.Elements().Elements());
            properties.Elements(Wn + "MediaResource").Remove();
            var parentId = properties.Element(Wn + "ParentId");
            if (parentId != null) parentId.Remove();
            properties.Add(new XElement(Wn + "MediaResource", new XElement(Wn + "Id", Guid.NewGuid()), new XElement(Wn + "Length", media.Bytes.Length),
                new XElement(Wn + "MediaType", media.Type), new XElement(Wn + "Name", name)), parentId);
            if (old != null) old.Remove();
            if (properties.Parent == null) entry.Add(properties);
            entry.Add(new XElement(Atom + "content", new XAttribute("type", media.Type), new XAttribute("src", Url(media.Path))));
        }

        /// <summary>FeedSync merge: a new sync id is added, more updates replace, the same count with another history is kept as a conflict of the stored one.</summary>
        void Synchronize(LiveAccount account, string collection, XElement feed)
        {
            foreach (var entry in feed.Elements(Atom + "entry"))
            {
                var sync = entry.Element(Sx + "sync");
                var old = sync == null ? null : account.Nodes.FirstOrDefault(n => n.Parent == collection && n.Entry != null && n.Entry.Element(Sx + "sync") != null && (string)n.Entry.Element(Sx + "sync").Attribute("id") == (string)sync.Attribute("id"));
                if (old == null) { Create(account, collection, new XElement(entry)); continue; }
                var stored = old.Entry.Element(Sx + "sync");
                int updates = (int?)sync.Attribute("updates") ?? 0, current = (int?)stored.Attribute("updates") ?? 0;
                if (updates > current) Store(account, old, new XElement(entry));
                else if (updates == current && Latest(sync) != Latest(stored))
                {
                    if (stored.Element(Sx + "conflicts") == null) stored.Add(new XElement(Sx + "conflicts"));
                    stored.Element(Sx + "conflicts").Add(new XElement(entry));
                    old.Tag = account.Tags[collection] = ++account.Seq;
                }
            }
        }

        static string Latest(XElement sync)
        {
            var history = sync.Element(Sx + "history");
            return history == null ? "" : (string)history.Attribute("by") + "/" + (string)history.Attribute("sequence");
        }

        /// <summary>Adds a notification for each subscription on the collection or the entry to the queue the subscription names.</summary>
        void Changed(LiveAccount account, string collection, string entry)
        {
            foreach (string watched in new[] { collection, entry }.Where(w => w != null))
                foreach (var subscription in account.Nodes.Where(n => n.Parent == watched + "/Subscriptions" && n.Entry != null).ToList())
                {
                    var queue = account.Nodes.FirstOrDefault(n => n.Entry != null && n.Path == PathOf(subscription.Entry, "LiveFX/Notifications"));
                    string notifications = queue == null ? null : PathOf(queue.Entry, "LiveFX/Notifications");
                    if (notifications != null)
                        Create(account, notifications, new XElement(Atom + "entry", new XElement(Atom + "title", "ResourceChanged"),
                            new XElement(Atom + "link", new XAttribute("rel", "LiveFX/Resource"), new XAttribute("href", Url(watched))),
                            new XElement(Atom + "content", new XAttribute("type", "application/xml"), new XElement(Wn + "NotificationContent",
                                new XElement(Wn + "NotificationType", "ResourceChanged"), new XElement(Wn + "Watermark", ++account.Seq)))));
                }
        }

        void Feed(HttpListenerContext ctx, LiveAccount account, string collection, System.Collections.Specialized.NameValueCollection query)
        {
            IEnumerable<LiveNode> items = account.Nodes.Where(n => n.Parent == collection && n.Entry != null);
            if (query["$filter"] != null) items = items.Where(n => LiveQuery.Truth(new LiveQuery(query["$filter"], n.Entry).Parse(0)));
            if (query["$orderby"] != null)
                foreach (string key in LiveQuery.Split(query["$orderby"]).Reverse())
                {
                    bool descending = key.EndsWith(" desc");
                    string expression = descending ? key.Substring(0, key.Length - 5) : key;
                    Func<LiveNode, object> value = n => new LiveQuery(expression, n.Entry).Parse(0);
                    items = descending ? items.ToList().OrderByDescending(value, LiveQuery.Comparer) : items.ToList().OrderBy(value, LiveQuery.Comparer);
                }
            var list = items.ToList();
            int skip, top;
            var page = list.Skip(int.TryParse(query["$skip"], out skip) ? skip : 0);
            if (int.TryParse(query["$top"], out top)) page = page.Take(top);
            int tag;
            account.Tags.TryGetValue(collection, out tag);
            ctx.Response.AddHeader("ETag", Tag(tag));
            ctx.Response.AddHeader("LiveFX-Total-Item-Count", list.Count.ToString());
            Reply(ctx, 200, "application/atom+xml;type=feed", new XElement(Atom + "feed", new XAttribute(XNamespace.Xml + "base", Url("")),
                new XElement(Atom + "id", Url(collection)), new XElement(Atom + "title", collection.Substring(collection.LastIndexOf('/') + 1)),
                new XElement(Atom + "updated", XmlConvert.ToString(DateTimeOffset.UtcNow)),
                new XElement(Atom + "link", new XAttribute("rel", "self"), new XAttribute("href", Url(collection))), page.Select(n => n.Entry)).ToString());
        }

        void ReplyEntry(HttpListenerContext ctx, int status, LiveNode node)
        {
            ctx.Response.AddHeader("ETag", Tag(node.Tag));
            var entry = new XElement(node.Entry);
            entry.SetAttributeValue(XNamespace.Xml + "base", Url(""));
            Reply(ctx, status, "application/atom+xml;type=entry", entry.ToString());
        }

        /// <summary>Errors are Atom entries with the error content the client reads (code and message).</summary>
        static void LiveError(HttpListenerContext ctx, int status, string message)
        {
            Reply(ctx, status, "application/atom+xml;type=entry", new XElement(Atom + "entry", new XElement(Atom + "id", "urn:uuid:" + Guid.NewGuid()),
                new XElement(Atom + "title", "Error"), new XElement(Atom + "updated", XmlConvert.ToString(DateTimeOffset.UtcNow)),
                new XElement(Atom + "content", new XAttribute("type", "application/xml"), new XElement(Wn + "ErrorContent",
                    new XElement(Wn + "Code", status), new XElement(Wn + "Message", message)))).ToString());
        }

        string liveBase;
        string Url(string path) { return liveBase + path; }
        static string Tag(int tag) { return "\"" + tag + "\""; }
        static string NewId() { return Guid.NewGuid().ToString("N"); }

        static void SetLink(XElement entry, string rel, string href)
        {
            entry.Elements(Atom + "link").Where(l => (string)l.Attribute("rel") == rel).Remove();
            entry.Add(new XElement(Atom + "link", new XAttribute("rel", rel), new XAttribute("href", href)));
        }

        string Absolute(XElement entry, string href)
        {
            var xmlBase = entry.Attribute(XNamespace.Xml + "base");
            return new Uri(new Uri(xmlBase != null ? xmlBase.Value : Url("")), href).AbsoluteUri;
        }

        /// <summary>The store path of the first link with the relation rel, or null.</summary>
        string PathOf(XElement entry, string rel)
        {
            return PathOf(entry.Elements(Atom + "link").FirstOrDefault(l => string.Equals((string)l.Attribute("rel"), rel, StringComparison.OrdinalIgnoreCase)));
        }

        string PathOf(XElement link)
        {
            if (link == null) return null;
            string path = Uri.UnescapeDataString(new Uri(Absolute(link.Parent, (string)link.Attribute("href") ?? "")).AbsolutePath);
            return path.StartsWith("/livefx/") ? path.Substring(8).Trim('/') : null;
        }

        /// <summary>Evaluates a $filter or $orderby expression as the query classes write it against one entry.</summary>
        class LiveQuery
        {
            static readonly string[][] Operators = { new[] { "or" }, new[] { "and" }, new[] { "eq", "ne", "lt", "le", "gt", "ge" }, new[] { "add", "sub" }, new[] { "mul", "div", "mod" } };
            public static readonly IComparer<object> Comparer = Comparer<object>.Create(Compare);
            readonly List<string> tokens = new List<string>();
            readonly XElement entry;
            int at;

            public LiveQuery(string text, XElement entry)
            {
                this.entry = entry;
                foreach (Match m in Regex.Matches(text, @"\w*'(?:[^']|'')*'|[\w.:/-]+|\S")) tokens.Add(m.Value);
            }

            string Next { get { return at < tokens.Count ? tokens[at] : ""; } }

            public object Parse(int level)
            {
                if (level == Operators.Length) return Operand();
                object left = Parse(level + 1);
                while (Operators[level].Contains(Next))
                {
                    string op = tokens[at++];
                    left = Apply(op, left, Parse(level + 1));
                }
                return left;
            }

            object Operand()
            {
                string token = tokens[at++];
                int quote = token.IndexOf('\'');
                double number;
                if (token == "(") { object value = Parse(0); at++; return value; }
                if (token == "not") return !Truth(Operand());
                if (token == "-") return -Number(Operand());
                if (quote >= 0) return token.Substring(quote + 1, token.Length - quote - 2).Replace("''", "'");
                if (token == "null") return null;
                if (token == "true" || token == "false") return token == "true";
                if (double.TryParse(token.TrimEnd('L', 'M', 'D', 'F', 'l', 'm', 'd', 'f'), NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return number;
                if (Next != "(") return Member(token.Substring(token.LastIndexOf('/') + 1));
                at++;
                var args = new List<string>();
                while (Next != ")" && Next != "") { args.Add(Convert.ToString(Parse(0), CultureInfo.InvariantCulture) ?? ""); if (Next == ",") at++; }
                at++;
                switch (token)
                {
                    case "contains": return args[0].Contains(args[1]);
                    case "startswith": return args[0].StartsWith(args[1], StringComparison.Ordinal);
                    case "endswith": return args[0].EndsWith(args[1], StringComparison.Ordinal);
                    case "indexof": return (double)args[0].IndexOf(args[1], StringComparison.Ordinal);
                    case "tolower": return args[0].ToLowerInvariant();
                    case "toupper": return args[0].ToUpperInvariant();
                    case "trim": return args[0].Trim();
                    case "concat": return args[0] + args[1];
                    case "substring": return args.Count > 2 ? args[0].Substring((int)Number(args[1]), (int)Number(args[2])) : args[0].Substring((int)Number(args[1]));
                    default: throw new NotSupportedException("The query function " + token + " is not supported.");
                }
            }

            /// <summary>An Atom element of the entry with that name (LastUpdatedTime and PublishDate map to updated and published), else any element below it.</summary>
            object Member(string name)
            {
                name = name == "LastUpdatedTime" ? "updated" : name == "PublishDate" ? "published" : name;
                var element = entry.Elements().FirstOrDefault(e => e.Name.Namespace == Atom && string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase))
                    ?? entry.Descendants().FirstOrDefault(e => e.Name.LocalName == name);
                return element == null ? null : element.Value;
            }

            static object Apply(string op, object a, object b)
            {
                switch (op)
                {
                    case "or": return Truth(a) || Truth(b);
                    case "and": return Truth(a) && Truth(b);
                    case "add": return Number(a) + Number(b);
                    case "sub": return Number(a) - Number(b);
                    case "mul": return Number(a) * Number(b);
                    case "div": return Number(a) / Number(b);
                    case "mod": return Number(a) % Number(b);
                }
                int c = a is bool || b is bool ? Truth(a).CompareTo(Truth(b)) : Compare(a, b);
                return op == "eq" ? c == 0 : op == "ne" ? c != 0 : op == "lt" ? c < 0 : op == "le" ? c <= 0 : op == "gt" ? c > 0 : c >= 0;
            }

            /// <summary>Numbers compare as numbers, dates as dates, anything else as ordinal text; null sorts first.</summary>
            static int Compare(object a, object b)
            {
                if (a == null || b == null) return (a == null ? 0 : 1) - (b == null ? 0 : 1);
                string x = Convert.ToString(a, CultureInfo.InvariantCulture), y = Convert.ToString(b, CultureInfo.InvariantCulture);
                double dx, dy;
                DateTimeOffset tx, ty;
                if (double.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out dx) && double.TryParse(y, NumberStyles.Float, CultureInfo.InvariantCulture, out dy)) return dx.CompareTo(dy);
                if (DateTimeOffset.TryParse(x, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out tx) && DateTimeOffset.TryParse(y, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out ty)) return tx.CompareTo(ty);
                return string.CompareOrdinal(x, y);
            }

            static double Number(object value) { return Convert.ToDouble(value, CultureInfo.InvariantCulture); }

            public static bool Truth(object value) { return value is bool ? (bool)value : string.Equals(value as string, "true", StringComparison.OrdinalIgnoreCase); }

            /// <summary>Splits an $orderby list at the commas outside parentheses and quotes.</summary>
            public static IEnumerable<string> Split(string text)
            {
                int depth = 0, start = 0;
                bool quoted = false;
                for (int i = 0; i <= text.Length; i++)
                {
                    char c = i < text.Length ? text[i] : ',';
                    if (c == '\'') quoted = !quoted;
                    else if (!quoted && c == '(') depth++;
                    else if (!quoted && c == ')') depth--;
                    else if (!quoted && depth == 0 && c == ',') { yield return text.Substring(start, i - start).Trim(); start = i + 1; }
                }
            }
        }
    }
}
