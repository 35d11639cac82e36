/*
 * Integration tests that drive the client library against the local endpoint at ServiceUrl. Each
 * test signs in through Connect or a NetworkCredential token, then loads, changes and reloads
 * contacts, mesh objects, feeds, profiles and notification subscriptions. Async calls are checked
 * through Wait, which turns a completion callback into a returned error with a ten-second limit.
 * The "dave" account is only read and is expected to hold four contacts. Tests that change data
 * use the "erin" account, and the contact tests put a fresh Guid into names so separate runs do
 * not collide.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.LiveFX.Client;
using Microsoft.LiveFX.Client.Notification;
using Microsoft.LiveFX.ResourceModel;
using Xunit;

namespace Tests.Client
{
    public class LiveFXTests
    {
        /// <summary>
        /// Shared by the helpers and most tests; the README example repeats the same address
        /// inline.
        /// </summary>
        const string ServiceUrl = "http://127.0.0.1:8797/livefx/";

        /// <summary>
        /// xunit builds a new instance of the class for each test, so Service.Start is called
        /// before every test.
        /// </summary>
        public LiveFXTests()
        {
            Service.Start();
        }

        /// <summary>
        /// Signs in with the password user + "-pw" and connects a new environment with
        /// LiveItemAccessOptions(true). With that option the tests read collections such as
        /// Contacts through Entries without an explicit Load; the false case in
        /// RefusedCallsThrowTheServiceError shows the difference.
        /// </summary>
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
            // Set by the callback, possibly on another thread, and read only after the event has
            // been signalled.
            Exception error = null;
            using (var done = new ManualResetEvent(false))
            {
                // start must call the given callback once the operation ends, passing its error or
                // null; start itself may return before then.
                start(e => { error = e; done.Set(); });
                // Fails the test rather than blocking when no completion arrives within 10000 ms.
                Assert.True(done.WaitOne(10000), "no completion");
            }
            return error;
        }

        /// <summary>
        /// Runs the README's example as written and checks what it prints. Console output is
        /// captured in a StringWriter and split into lines, which are sorted so the order of
        /// Entries plays no part.
        /// </summary>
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
                // Restoring in finally keeps later tests writing to the real console even if the
                // example throws.
                Console.SetOut(console);
            }
            Assert.Equal(new[] { "quinn.quarles@mail.example", "rosa.reyes@mail.example", "sam.stone@mail.example", "tess.turner@mail.example" },
                output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).OrderBy(e => e));
        }

        /// <summary>
        /// The async token call yields a ticket starting with "LFX". An empty user name or password
        /// throws ArgumentException at the call itself, for the async form too. A wrong password
        /// throws ApplicationException synchronously and comes back as the callback error
        /// asynchronously, with the same message both ways.
        /// </summary>
        [Fact]
        public void SignInRules()
        {
            string ticket = null;
            Assert.Null(Wait(done => new NetworkCredential("erin@hotmail.example", "erin-pw", ServiceUrl).GetWindowsLiveAuthenticationTokenAsync((t, e) => { ticket = t; done(e); })));
            // ticket is assigned in the callback before done is called, so it is set once Wait
            // returns.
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
            // The handler is attached before LoadAsync starts, so the completion cannot be missed.
            Assert.Null(Wait(done => { contacts.LoadCompleted += (s, e) => done(e.Error); contacts.LoadAsync(null); }));
            Assert.True(contacts.IsLoaded);
            Assert.Equal(4, contacts.Entries.Count());
        }

        [Fact]
        public void RefusedCallsThrowTheServiceError()
        {
            var env = new LiveOperatingEnvironment();
            // A token the service rejects makes Connect throw InvalidOperationException carrying
            // the service's message.
            Assert.Equal("The authentication token is missing or not valid.", Assert.Throws<InvalidOperationException>(() => env.Connect("bad", AuthenticationTokenType.UserToken, new Uri(ServiceUrl), new LiveItemAccessOptions(true))).Message);

            var contacts = Connect("erin").Contacts;
            var contact = new Contact(new ContactResource { GivenName = "Xan" + Guid.NewGuid() });
            contacts.Add(ref contact);
            contacts.Remove(contact);
            // Removing an already removed contact fails, and so does updating it, each with a
            // message naming its Contacts address.
            Assert.StartsWith("There is no resource at Contacts/", Assert.Throws<InvalidOperationException>(() => contacts.Remove(contact)).Message);
            Assert.StartsWith("There is no resource at Contacts/", Assert.Throws<InvalidOperationException>(() => contact.Update()).Message);

            string token = new NetworkCredential("dave@hotmail.example", "dave-pw", ServiceUrl).GetWindowsLiveAuthenticationToken();
            env = new LiveOperatingEnvironment();
            // With LiveItemAccessOptions(false), Entries throws until Load has been called, after
            // which all four contacts are there.
            env.Connect(token, AuthenticationTokenType.UserToken, new Uri(ServiceUrl), new LiveItemAccessOptions(false));
            Assert.Throws<InvalidOperationException>(() => env.Contacts.Entries);
            env.Contacts.Load();
            Assert.Equal(4, env.Contacts.Entries.Count());
        }

        [Fact]
        public void LinqQueryFetchesWhatItsAddressAsks()
        {
            var env = Connect("dave");
            // Quinn Quarles is filtered out and the rest are sorted by display name, descending.
            // Skip(1) drops the first and Take(2) keeps the next two, expected as Sam Stone then
            // Rosa Reyes.
            var query = env.CreateQuery<Contact, ContactResource>(new Uri(ServiceUrl + "Contacts"))
                .Where(c => c.Resource.DisplayName != "Quinn Quarles").OrderByDescending(c => c.Resource.DisplayName).Skip(1).Take(2);
            Assert.Equal(new[] { "Sam Stone", "Rosa Reyes" }, query.ToList().Select(c => c.Resource.DisplayName));
        }

        /// <summary>
        /// Reloads before searching so the result reflects what the service holds now, not entries
        /// seen earlier; returns null when no contact has that given name.
        /// </summary>
        static ContactResource Find(LiveItemCollection<Contact, ContactResource> contacts, string name)
        {
            contacts.Load();
            return contacts.Entries.Select(c => c.Resource).FirstOrDefault(r => r.GivenName == name);
        }

        [Fact]
        public void AddUpdateRemoveAreSeenInTheNextLoad()
        {
            var contacts = Connect("erin").Contacts;
            // The Guid suffix keeps the name unique in the shared erin account, so Find matches
            // only this contact.
            string name = "Una" + Guid.NewGuid();
            var contact = new Contact(new ContactResource { GivenName = name });
            // Add takes the contact by ref, so afterwards the variable holds whatever Add stored
            // there, and Update and Remove act on that.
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
            // contact is taken from the event before done is called, so it is set by the time Wait
            // returns.
            Assert.Null(Wait(done => { contacts.AddCompleted += (s, e) => { contact = e.Item; done(e.Error); }; contacts.AddAsync(new Contact(new ContactResource { GivenName = name }), null); }));
            contact.Resource.NickName = "v";
            Assert.Null(Wait(done => { contact.UpdateCompleted += (s, e) => done(e.Error); contact.UpdateAsync(null); }));
            Assert.Equal("v", Find(contacts, name).NickName);
            Assert.Null(Wait(done => { contacts.RemoveCompleted += (s, e) => done(e.Error); contacts.RemoveAsync(contact, null); }));
            Assert.Null(Find(contacts, name));
        }

        /// <summary>
        /// Adds a mesh object with the given title to the environment's mesh and returns the object
        /// the ref Add left in the variable.
        /// </summary>
        static MeshObject NewMeshObject(LiveOperatingEnvironment env, string title)
        {
            var meshObject = new MeshObject(new MeshObjectResource { Title = title });
            env.Mesh.MeshObjects.Add(ref meshObject);
            return meshObject;
        }

        [Fact]
        public void NewsMessageIsPosted()
        {
            var news = NewMeshObject(Connect("erin"), "Board").News;
            news.AddNewsMessage("Gone fishing");
            news.Load();
            var posted = news.Entries.Single().Resource;
            // The posted message is an entry titled LiveMesh.UserMessagePost whose contexts list
            // the mesh object's title followed by the text.
            Assert.Equal("LiveMesh.UserMessagePost", posted.Title);
            Assert.Equal(new[] { "Board", "Gone fishing" }, posted.Contexts.Select(c => c.Text));
        }

        [Fact]
        public void ProfileAndThumbnail()
        {
            var profiles = Connect("dave").Profiles;
            Assert.Equal("Out fishing", profiles.GetProfile<GeneralProfile>().PersonalStatusMessage);
            // GetProfile returns null for a profile type the user has none of.
            Assert.Null(profiles.GetProfile<WorkProfile>());
            var thumbnail = new System.IO.MemoryStream();
            profiles.Entries.Single().GetThumbnailImage().CopyTo(thumbnail);
            Assert.Equal("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==", Convert.ToBase64String(thumbnail.ToArray()));
        }

        /// <summary>
        /// Each call creates its own mesh object titled "Files", so every feed starts empty.
        /// </summary>
        static DataFeed NewFeed(LiveOperatingEnvironment env)
        {
            var feed = new DataFeed(new DataFeedResource { Title = "Files" });
            NewMeshObject(env, "Files").DataFeeds.Add(ref feed);
            return feed;
        }

        /// <summary>
        /// Copies an entry's media into memory so it can be compared as a byte array.
        /// </summary>
        static byte[] Media(DataEntry entry)
        {
            var read = new System.IO.MemoryStream();
            entry.ReadMediaResource(read);
            return read.ToArray();
        }

        [Fact]
        public void MediaIsUploadedReplacedAndPreAuthenticated()
        {
            var entries = NewFeed(Connect("erin")).DataEntries;
            // Includes 0 and the top byte values, so the test checks raw bytes and not only text.
            byte[] bytes = { 0, 1, 2, 254, 255 };
            var entry = entries.Add(new System.IO.MemoryStream(bytes), "a.bin", "application/octet-stream");
            Assert.Equal(bytes, Media(entry));
            // The pre-authenticated URL is fetched with a plain WebClient that has no sign-in, so
            // the URL alone must grant access.
            Assert.Equal(bytes, new WebClient().DownloadData(entry.GetPreAuthMediaUrl()));
            entry.UpdateMediaResource(new System.IO.MemoryStream(new byte[] { 9, 8 }), "application/octet-stream");
            entries.Load();
            Assert.Equal(new byte[] { 9, 8 }, Media(entries.Entries.Single()));
            // Replacing the media keeps one entry rather than adding a second.
            Assert.Equal(1, entries.Count);
        }

        /// <summary>
        /// ann and bob are two SyncEntries views of the same feed from separate connections of one
        /// account, told apart by By, which each history record shows. ann renames the note and
        /// synchronizes first, then bob renames his stale copy and synchronizes. Bob's entry comes
        /// back with ann's title and one conflict. After bob resolves it and synchronizes, ann
        /// reloads and sees no conflicts, an update count of 3 and both names in the history, bob's
        /// first.
        /// </summary>
        [Fact]
        public void SyncEntriesKeepHistoryResolveConflictsAndStageMedia()
        {
            var feed = NewFeed(Connect("erin"));
            var ann = feed.SyncEntries;
            ann.By = "ann";
            var entry = new DataEntry("note");
            ann.Add(ref entry);
            // The media added here is readable after Synchronize, as the next assertion checks.
            ann.Add(new System.IO.MemoryStream(new byte[] { 7, 8 }), "c.bin", "application/octet-stream");
            ann.Synchronize();
            Assert.Equal(new byte[] { 7, 8 }, Media(ann.Entries.Single(e => e.Resource.Title == "c.bin")));
            var mine = ann.Entries.Single(e => e.Resource.Title == "note");
            Assert.Equal("ann", mine.Resource.Sync.Histories.Single().By);

            // Found again by Id through a fresh connection's mesh objects, so bob shares no loaded
            // entries with ann.
            var bob = Connect("erin").Mesh.MeshObjects.Entries.SelectMany(o => o.DataFeeds.Entries).Single(f => f.Resource.Id == feed.Resource.Id).SyncEntries;
            bob.By = "bob";
            var theirs = bob.Entries.Single(e => e.Resource.Title == "note");
            mine.Resource.Title = "note by ann";
            mine.Update();
            ann.Synchronize();
            theirs.Resource.Title = "note by bob";
            theirs.Update();
            bob.Synchronize();
            var conflicted = bob.Entries.Single(e => e.Resource.Title != "c.bin");
            Assert.Equal("note by ann", conflicted.Resource.Title);
            conflicted.ResolveConflict(conflicted.Resource.Sync.Conflicts.Single());
            bob.Synchronize();

            ann.Load();
            var merged = ann.Entries.Single(e => e.Resource.Title != "c.bin").Resource.Sync;
            Assert.Empty(merged.Conflicts);
            Assert.Equal(3u, merged.Updates);
            Assert.Equal(new[] { "bob", "ann" }, merged.Histories.Select(h => h.By).Distinct());
        }

        [Fact]
        public void NewsOfAWatchedMeshObjectIsNotified()
        {
            // The notification manager keeps an async operation open for its life; xunit's context would wait for it.
            SynchronizationContext.SetSynchronizationContext(null);
            var env = Connect("erin");
            var watched = NewMeshObject(env, "Watched");
            var notified = new ManualResetEvent(false);
            watched.News.ChangeNotificationReceived += (s, e) => notified.Set();
            // Posted through a second connection, so the news reaches env's watched object from
            // outside.
            Connect("erin").Mesh.MeshObjects.Entries.Single(o => o.Resource.Id == watched.Resource.Id).News.AddNewsMessage("Hello");
            // A notification that never comes fails here after 20000 ms instead of stalling the
            // run.
            Assert.True(notified.WaitOne(20000));

            // The callback for a subscription that already exists may update it.
            var manager = env.NotificationManager;
            Uri feed = watched.Resource.NewsFeedLink;
            // Creating the subscription synchronously first means the async call below meets an
            // existing one.
            Assert.NotNull(manager.CreateSubscription(feed, new SubscriptionResource()));
            // Run on the thread pool with a 10000 ms limit, so a callback that never returns fails
            // the test instead of hanging it.
            Assert.True(Task.Run(() => manager.CreateSubscriptionAsync(feed, new SubscriptionResource(), (s, c) => manager.UpdateSubscription(feed, s))).Wait(10000));

            // A queue the service refuses fails each call in turn; none parks or waits for good.
            using (var refused = new NotificationManager(new Uri(ServiceUrl), "expired-ticket", AuthenticationTokenType.UserToken))
            {
                for (int call = 0; call < 2; call++)
                    Assert.Null(Wait(done => refused.CreateSubscriptionAsync(feed, new SubscriptionResource(), (s, c) => done(s == null ? null : new Exception("created")))));
                var created = Task.Run(() => refused.CreateSubscription(feed, new SubscriptionResource()));
                Assert.True(created.Wait(10000));
                // The synchronous form returns null instead of throwing.
                Assert.Null(created.Result);
            }
        }

        [Fact]
        public void MediaTypesBothWays()
        {
            // Extension lookup ignores case, and a type maps to an extension and back again.
            // Unknown keys in either direction give an empty string rather than null or an
            // exception.
            Assert.Equal("image/jpeg", MeshContentType.GetContentType(".JPG"));
            Assert.Equal("image/png", MeshContentType.GetContentType(MeshContentType.GetFileType("image/png")));
            Assert.Equal("application/inf", MeshContentType.GetContentType(".inf"));
            Assert.Equal(".xif", MeshContentType.GetFileType("image/vnd.xiff"));
            Assert.Equal("", MeshContentType.GetContentType(".nosuch"));
            Assert.Equal("", MeshContentType.GetFileType("application/x-nosuch"));
        }
    }
}
