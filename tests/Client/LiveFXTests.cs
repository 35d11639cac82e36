using System;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.LiveFX.Client;
using Microsoft.LiveFX.ResourceModel;
using Xunit;

namespace Tests.Client
{
    public class LiveFXTests
    {
        const string ServiceUrl = "http://127.0.0.1:8797/livefx/";

        public LiveFXTests()
        {
            Service.Start();
        }

        static LiveOperatingEnvironment Connect(string user)
        {
            string token = new NetworkCredential(user + "@hotmail.example", user + "-pw", ServiceUrl).GetWindowsLiveAuthenticationToken();
            var env = new LiveOperatingEnvironment();
            env.Connect(token, AuthenticationTokenType.UserToken, new Uri(ServiceUrl), new LiveItemAccessOptions(true));
            return env;
        }

        /// <summary>Waits for an async call's completion event; returns its error.</summary>
        static Exception Wait(Action<Action<Exception>> start)
        {
            Exception error = null;
            using (var done = new ManualResetEvent(false))
            {
                start(e => { error = e; done.Set(); });
                Assert.True(done.WaitOne(10000), "no completion");
            }
            return error;
        }

        [Fact]
        public void ReadmeExampleListsContacts()
        {
            var output = new System.IO.StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // The README's library example:
                string serviceUrl = "http://127.0.0.1:8797/livefx/";
                string token = new NetworkCredential("dave@hotmail.example", "dave-pw", serviceUrl).GetWindowsLiveAuthenticationToken();
                var env = new LiveOperatingEnvironment();
                env.Connect(token, AuthenticationTokenType.UserToken, new Uri(serviceUrl), new LiveItemAccessOptions(true));
                foreach (Contact contact in env.Contacts.Entries)
                    Console.WriteLine(contact.Resource.Emails[0].Value);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal(new[] { "quinn.quarles@mail.example", "rosa.reyes@mail.example", "sam.stone@mail.example", "tess.turner@mail.example" },
                output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).OrderBy(e => e));
        }

        [Fact]
        public void SignInRules()
        {
            string ticket = null;
            Assert.Null(Wait(done => new NetworkCredential("erin@hotmail.example", "erin-pw", ServiceUrl).GetWindowsLiveAuthenticationTokenAsync((t, e) => { ticket = t; done(e); })));
            Assert.StartsWith("LFX", ticket);

            Assert.Throws<ArgumentException>(() => new NetworkCredential("", "x", ServiceUrl).GetWindowsLiveAuthenticationToken());
            Assert.Throws<ArgumentException>(() => new NetworkCredential("erin@hotmail.example", "", ServiceUrl).GetWindowsLiveAuthenticationTokenAsync((t, e) => { }));
            Assert.Equal("The user name or password is incorrect.", Assert.Throws<ApplicationException>(() => new NetworkCredential("erin@hotmail.example", "wrong", ServiceUrl).GetWindowsLiveAuthenticationToken()).Message);
            var refused = Wait(done => new NetworkCredential("erin@hotmail.example", "wrong", ServiceUrl).GetWindowsLiveAuthenticationTokenAsync((t, e) => done(e)));
            Assert.Equal("The user name or password is incorrect.", refused.Message);
        }

        [Fact]
        public void LoadAsyncListsTheContacts()
        {
            var contacts = Connect("dave").Contacts;
            Assert.Null(Wait(done => { contacts.LoadCompleted += (s, e) => done(e.Error); contacts.LoadAsync(null); }));
            Assert.True(contacts.IsLoaded);
            Assert.Equal(4, contacts.Entries.Count());
        }

        [Fact]
        public void RefusedCallsThrowTheServiceError()
        {
            var env = new LiveOperatingEnvironment();
            Assert.Equal("The authentication token is missing or not valid.", Assert.Throws<InvalidOperationException>(() => env.Connect("bad", AuthenticationTokenType.UserToken, new Uri(ServiceUrl), new LiveItemAccessOptions(true))).Message);

            var contacts = Connect("erin").Contacts;
            var contact = new Contact(new ContactResource { GivenName = "Xan" + Guid.NewGuid() });
            contacts.Add(ref contact);
            contacts.Remove(contact);
            Assert.StartsWith("There is no resource at Contacts/", Assert.Throws<InvalidOperationException>(() => contacts.Remove(contact)).Message);
            Assert.StartsWith("There is no resource at Contacts/", Assert.Throws<InvalidOperationException>(() => contact.Update()).Message);

            string token = new NetworkCredential("dave@hotmail.example", "dave-pw", ServiceUrl).GetWindowsLiveAuthenticationToken();
            env = new LiveOperatingEnvironment();
            env.Connect(token, AuthenticationTokenType.UserToken, new Uri(ServiceUrl), new LiveItemAccessOptions(false));
            Assert.Throws<InvalidOperationException>(() => env.Contacts.Entries);
            env.Contacts.Load();
            Assert.Equal(4, env.Contacts.Entries.Count());
        }

        [Fact]
        public void LinqQueryFetchesWhatItsAddressAsks()
        {
            var env = Connect("dave");
            var query = env.CreateQuery<Contact, ContactResource>(new Uri(ServiceUrl + "Contacts"))
                .Where(c => c.Resource.DisplayName != "Quinn Quarles").OrderByDescending(c => c.Resource.DisplayName).Skip(1).Take(2);
            Assert.Equal(new[] { "Sam Stone", "Rosa Reyes" }, query.ToList().Select(c => c.Resource.DisplayName));
        }

        static ContactResource Find(LiveItemCollection<Contact, ContactResource> contacts, string name)
        {
            contacts.Load();
            return contacts.Entries.Select(c => c.Resource).FirstOrDefault(r => r.GivenName == name);
        }

        [Fact]
        public void AddUpdateRemoveAreSeenInTheNextLoad()
        {
            var contacts = Connect("erin").Contacts;
            string name = "Una" + Guid.NewGuid();
            var contact = new Contact(new ContactResource { GivenName = name });
            contacts.Add(ref contact);
            contact.Resource.NickName = "u";
            contact.Update();
            Assert.Equal("u", Find(contacts, name).NickName);
            contacts.Remove(contact);
            Assert.Null(Find(contacts, name));
        }

        [Fact]
        public void AsyncAddUpdateRemoveComplete()
        {
            var contacts = Connect("erin").Contacts;
            string name = "Vic" + Guid.NewGuid();
            Contact contact = null;
            Assert.Null(Wait(done => { contacts.AddCompleted += (s, e) => { contact = e.Item; done(e.Error); }; contacts.AddAsync(new Contact(new ContactResource { GivenName = name }), null); }));
            contact.Resource.NickName = "v";
            Assert.Null(Wait(done => { contact.UpdateCompleted += (s, e) => done(e.Error); contact.UpdateAsync(null); }));
            Assert.Equal("v", Find(contacts, name).NickName);
            Assert.Null(Wait(done => { contacts.RemoveCompleted += (s, e) => done(e.Error); contacts.RemoveAsync(contact, null); }));
            Assert.Null(Find(contacts, name));
        }

        /// <summary>A live item for resources the client has no item type for (mesh objects, data feeds).</summary>
        class Item<T> : LiveItem<T> where T : Resource, new()
        {
            public Item() { }
            public Item(T resource) : base(resource) { }
        }

        static T Post<T>(LiveOperatingEnvironment env, Uri feed, T resource) where T : Resource, new()
        {
            var item = new Item<T>(resource);
            new LiveItemCollection<Item<T>, T>(feed, env).Add(ref item);
            return item.Resource;
        }

        [Fact]
        public void NewsMessageIsPosted()
        {
            var env = Connect("erin");
            var meshObject = Post(env, new Uri(ServiceUrl + "Mesh/MeshObjects"), new MeshObjectResource { Title = "Board" });
            var news = new NewsItemCollection(new LiveItemCollection<NewsItem, NewsItemResource>(meshObject.NewsFeedLink, env), meshObject);
            news.AddNewsMessage("Gone fishing");
            news.Load();
            var posted = news.Entries.Single().Resource;
            Assert.Equal("LiveMesh.UserMessagePost", posted.Title);
            Assert.Equal(new[] { "Board", "Gone fishing" }, posted.Contexts.Select(c => c.Text));
        }

        [Fact]
        public void ProfileAndThumbnail()
        {
            var profiles = Connect("dave").Profiles;
            Assert.Equal("Out fishing", profiles.GetProfile<GeneralProfile>().PersonalStatusMessage);
            Assert.Null(profiles.GetProfile<WorkProfile>());
            var thumbnail = new System.IO.MemoryStream();
            profiles.Entries.Single().GetThumbnailImage().CopyTo(thumbnail);
            Assert.Equal("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==", Convert.ToBase64String(thumbnail.ToArray()));
        }

        static DataFeedResource NewFeed(LiveOperatingEnvironment env)
        {
            var meshObject = Post(env, new Uri(ServiceUrl + "Mesh/MeshObjects"), new MeshObjectResource { Title = "Files" });
            return Post(env, meshObject.DataFeedsLink, new DataFeedResource { Title = "Files" });
        }

        [Fact]
        public void MediaUploadedIsReadBackAndPreAuthenticated()
        {
            var env = Connect("erin");
            var feed = NewFeed(env);
            var entries = new DataEntryCollection(feed.DataEntriesLink, env) { MediaResourcesUrl = feed.MediaResourcesLink };
            byte[] bytes = { 0, 1, 2, 254, 255 };
            var entry = entries.Add(new System.IO.MemoryStream(bytes), "a.bin", "application/octet-stream");
            var read = new System.IO.MemoryStream();
            entry.ReadMediaResource(read);
            Assert.Equal(bytes, read.ToArray());
            Assert.Equal(bytes, new WebClient().DownloadData(entry.GetPreAuthMediaUrl()));
            Assert.Equal(1, entries.Count);
        }

        [Fact]
        public void SyncEntriesKeepHistoryAndResolveConflicts()
        {
            var env = Connect("erin");
            var feed = NewFeed(env);
            Func<string, SyncEntryCollection> open = by => new SyncEntryCollection(new LiveItemCollection<DataEntry, DataEntryResource>(feed.SyncEntriesLink, env)) { By = by };
            var ann = open("ann");
            ann.Load();
            var entry = new DataEntry("note");
            ann.Add(ref entry);
            ann.Synchronize();
            var mine = ann.Entries.Single();
            Assert.Equal("ann", mine.Resource.Sync.Histories.Single().By);

            var bob = open("bob");
            var theirs = bob.Entries.Single();
            mine.Resource.Title = "note by ann";
            mine.Update();
            ann.Synchronize();
            theirs.Resource.Title = "note by bob";
            theirs.Update();
            bob.Synchronize();
            var conflicted = bob.Entries.Single();
            Assert.Equal("note by ann", conflicted.Resource.Title);
            conflicted.ResolveConflict(conflicted.Resource.Sync.Conflicts.Single());
            bob.Synchronize();

            var merged = open("cy").Entries.Single().Resource.Sync;
            Assert.Empty(merged.Conflicts);
            Assert.Equal(3u, merged.Updates);
            Assert.Equal(new[] { "bob", "ann" }, merged.Histories.Select(h => h.By).Distinct());
        }

        [Fact]
        public void ChangeByAnotherClientIsNotified()
        {
            // The notification manager keeps an async operation open for its life; xunit's context would wait for it.
            SynchronizationContext.SetSynchronizationContext(null);
            var watched = Connect("erin").Contacts;
            var notified = new ManualResetEvent(false);
            watched.ChangeNotificationReceived += (s, e) => notified.Set();
            var contact = new Contact(new ContactResource { GivenName = "Wes" + Guid.NewGuid() });
            var other = Connect("erin").Contacts;
            other.Add(ref contact);
            Assert.True(notified.WaitOne(20000));
            other.Remove(contact);
        }

        [Fact]
        public void MediaTypesBothWays()
        {
            Assert.Equal("image/jpeg", MeshContentType.GetContentType(".JPG"));
            Assert.Equal("image/png", MeshContentType.GetContentType(MeshContentType.GetFileType("image/png")));
            Assert.Equal("", MeshContentType.GetContentType(".nosuch"));
            Assert.Equal("", MeshContentType.GetFileType("application/x-nosuch"));
        }
    }
}
