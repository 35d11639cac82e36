using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using Microsoft.LiveFX.ResourceModel;
using Microsoft.LiveFX.ResourceModel.Scripting;
using Xunit;

namespace Tests.Scripting
{
    public class ResourceScriptTests
    {
        static readonly Uri Contacts = new Uri(Service.Base, "livefx/Contacts");
        static readonly NetworkCredential Dave = new NetworkCredential("dave@hotmail.example", "dave-pw");

        /// <summary>
        /// Creates a contact, then loops twice: read the collection, and under a conditional on the
        /// iteration's data either rename the contact (assign + update) or delete it.
        /// </summary>
        static SequenceStatement Crud(string name)
        {
            // The first Assign puts the name into the create statement's request before
            // CreateResource runs. The loop's iteration data ("update", "delete") gives two
            // passes. In the condition, s is the conditional; its parent is the body sequence,
            // whose parent is the loop, so CurrentIterationData selects the branch. The update's
            // Assign first binds the whole created response as the request, then binds a new
            // DisplayName. The delete is bound to the created entry's SelfLink.
            return Statement.Sequence("root",
                Statement.Assign(Statement.Bind("create", "Request.DisplayName", Expression.Constant(name))),
                Statement.CreateResource("create", Contacts, new ContactResource()),
                Statement.Loop("loop", Statement.Sequence("body",
                    Statement.ReadResourceCollection<ContactResource>("read", Contacts, null, false),
                    Statement.Conditional("check", s => (string)((LoopStatement)s.Parent.Parent).CurrentIterationData == "update",
                        Statement.Sequence("change",
                            Statement.Assign(Statement.Bind("update", "Request", "create", "Response"),
                                Statement.Bind("update", "Request.DisplayName", Expression.Constant(name + " II"))),
                            Statement.UpdateResource<ContactResource>("update")),
                        Statement.DeleteResource("delete", Statement.Bind("EntryUrl", "create", "Response.SelfLink")))),
                    2, null, new object[] { "update", "delete" }));
        }

        /// <summary>The display names in the service's Contacts collection, read by a script of its own.</summary>
        static string[] Names()
        {
            // A separate script reads the collection, so the check sees the service state after
            // the main script has finished.
            var script = Statement.Sequence(Statement.ReadResourceCollection<ContactResource>("all", Contacts, null, false)).Compile();
            script.Run(Dave);
            return ((ReadResourceCollectionStatement<ContactResource>)script.Result.Children.Single()).Response.Items.Select(c => c.DisplayName).ToArray();
        }

        static T Child<T>(CompoundStatement parent, int index) where T : Statement
        {
            // Only works when the parent is a SequenceStatement. The index follows the order the
            // children were passed to Statement.Sequence.
            return (T)((SequenceStatement)parent).Children.ElementAt(index);
        }

        /// <summary>Each step's result: created, read back, renamed, read back renamed, deleted, and gone from the service.</summary>
        static void Check(ResourceScript<SequenceStatement> script, string name)
        {
            Assert.Null(script.Error);
            // Index 0 of the root is the Assign, so the create is at 1 and the loop at 2.
            var create = Child<CreateResourceStatement<ContactResource>>(script.Result, 1);
            Assert.Equal(HttpStatusCode.Created, create.StatusCode);
            var loop = Child<LoopStatement>(script.Result, 2);
            Assert.Equal(2, loop.Iterations.Count);
            // Each iteration holds its own body sequence, with the read at 0 and the conditional
            // at 1.
            var first = (SequenceStatement)loop.Iterations[0];
            var second = (SequenceStatement)loop.Iterations[1];
            Assert.Contains(name, Child<ReadResourceCollectionStatement<ContactResource>>(first, 0).Response.Items.Select(c => c.DisplayName));
            // In the first pass the condition holds, so IfBranch is the "change" sequence; its
            // Assign is at 0 and the update at 1.
            var update = Child<UpdateResourceStatement<ContactResource>>((CompoundStatement)Child<ConditionalStatement>(first, 1).IfBranch, 1);
            Assert.Equal(name + " II", update.Response.DisplayName);
            // A matching SelfLink shows the update renamed the created contact rather than making
            // a new one.
            Assert.Equal(create.Response.SelfLink, update.Response.SelfLink);
            var names = Child<ReadResourceCollectionStatement<ContactResource>>(second, 0).Response.Items.Select(c => c.DisplayName).ToList();
            Assert.Contains(name + " II", names);
            // The read in the second pass follows the rename, so only the new name may appear.
            Assert.DoesNotContain(name, names);
            // The second pass carries "delete", so the condition fails and ElseBranch, the delete,
            // runs.
            var delete = (DeleteResourceStatement)Child<ConditionalStatement>(second, 1).ElseBranch;
            Assert.True(delete.WasOperationSuccessful);
            Assert.Equal(create.Response.SelfLink, delete.EntryUrl);
            // Names reads the service again after the script, so the renamed contact must be gone.
            Assert.DoesNotContain(name + " II", Names());
        }

        [Fact]
        public void CrudScriptRunsInProcess()
        {
            Service.Start();
            var script = Crud("Uma Upton").Compile();
            script.Run(Dave);
            Check(script, "Uma Upton");
        }

        [Fact]
        public void CrudScriptRunsAtServer()
        {
            Service.Start();
            var script = Crud("Vic Vance").Compile();
            // Check is the same as in process, so a script run at the server must give back
            // results of the same shape.
            script.RunAtServer(Dave);
            Check(script, "Vic Vance");
        }

        /// <summary>A filter keeps the contacts starting with "R" and a condition on the first one's Title picks the if branch, in process and at the server.</summary>
        [Fact]
        public void FilterAndConditionReadResourceProperties()
        {
            Service.Start();
            var profiles = new Uri(Service.Base, "livefx/Profiles");
            // A fresh script is built for each mode, since a compiled script may run only once.
            foreach (bool atServer in new[] { false, true })
            {
                var script = Statement.Sequence(
                    Statement.ReadResourceCollection<ContactResource>("r", Contacts, q => q.Where(c => c.DisplayName.StartsWith("R")), false),
                    Statement.Conditional(s => ((ReadResourceCollectionStatement<ContactResource>)s.FindStatement("r")).Response.Items[0].Title == "Rosa Reyes",
                        Statement.ReadResourceCollection<ProfileResource>("yes", profiles, null, false),
                        Statement.ReadResourceCollection<ProfileResource>("no", profiles, null, false))).Compile();
                if (atServer) script.RunAtServer(Dave); else script.Run(Dave);
                Assert.Null(script.Error);
                Assert.Equal(new[] { "Rosa Reyes" }, Child<ReadResourceCollectionStatement<ContactResource>>(script.Result, 0).Response.Items.Select(c => c.DisplayName));
                var check = Child<ConditionalStatement>(script.Result, 1);
                // Only the chosen branch runs, so the else branch keeps a null Response.
                Assert.NotNull(((ReadResourceCollectionStatement<ProfileResource>)check.IfBranch).Response);
                Assert.Null(((ReadResourceCollectionStatement<ProfileResource>)check.ElseBranch).Response);
            }
        }

        /// <summary>Media link entry made from an outside page, its media read, replaced by another page, read again and deleted.</summary>
        [Fact]
        public void MediaScriptCreatesReadsUpdatesAndDeletes()
        {
            Service.Start();
            var terms = new Uri(Service.Base, "affiliate-program/affiliate-terms-and-conditions-2.html");
            var page = new Uri(Service.Base, "tellafriend/sendemails.php?AID=7&emails=x@mail.example");
            // Each media statement gets its own binding object, all pointing at the created
            // entry's EditMediaLink.
            Func<StatementBinding> media = () => Statement.Bind("MediaResourceUrl", "add", "Response.EditMediaLink");
            var script = Statement.Sequence(
                Statement.CreateMediaResource("add", new Uri(Service.Base, "livefx/Mesh/MeshObjects/Media/Entries"), terms, "terms.html"),
                Statement.ReadMediaResource("get", media()),
                Statement.UpdateMediaResource("put", null, page, "send.html", media()),
                Statement.ReadMediaResource("again", media()),
                Statement.DeleteMediaResource("del", media())).Compile();
            script.Run(Dave);
            Assert.Null(script.Error);
            var steps = script.Result.Children.ToList();
            var web = new WebClient();
            // Media read through the script must match the bytes downloaded directly from the
            // source page, first for the original and then for the replacement.
            Assert.Equal(web.DownloadData(terms), ((ReadMediaResourceStatement)steps[1]).Response);
            Assert.Equal(web.DownloadData(page), ((ReadMediaResourceStatement)steps[3]).Response);
            Assert.True(((WebOperationStatement)steps[4]).WasOperationSuccessful);
            // The deleted entry is read again in a new script, since the first has already run;
            // its error must report NotFound.
            var gone = Statement.Sequence(Statement.ReadMediaResource(((CreateMediaResourceStatement)steps[0]).Response.EditMediaLink)).Compile();
            gone.Run(Dave);
            Assert.Contains("NotFound", gone.Error.Message);
        }

        /// <summary>Saved as XML and as JSON, a compiled script loads back as the same script.</summary>
        [Fact]
        public void SavedAndLoadedBackEqual()
        {
            var script = Crud("Wes Wong").Compile();
            var xml = new MemoryStream();
            // The saved bytes are loaded, saved again and compared byte for byte, for XML and then
            // JSON, each stream rewound before loading.
            script.SaveAsPlainOldXml(xml);
            xml.Position = 0;
            var again = new MemoryStream();
            ResourceScript<SequenceStatement>.LoadFromPlainOldXml(xml).SaveAsPlainOldXml(again);
            Assert.Equal(xml.ToArray(), again.ToArray());
            var json = new MemoryStream();
            script.SaveAsJSon(json);
            json.Position = 0;
            again = new MemoryStream();
            ResourceScript<SequenceStatement>.LoadFromJSon(json).SaveAsJSon(again);
            Assert.Equal(json.ToArray(), again.ToArray());
        }

        /// <summary>Compile lists every validation error of a broken script.</summary>
        [Fact]
        public void BrokenScriptReportsItsValidationErrors()
        {
            // Each statement carries its own mistake: a read with no entry URL, an update with no
            // request, a delete reusing the name "read", a binding from a statement that doesn't
            // exist, a binding of a whole Response to EntryUrl, and a loop whose condition calls
            // File and which binds Count as a target.
            var broken = Statement.Sequence("root",
                Statement.ReadResource<ContactResource>("read", null, false),
                Statement.UpdateResource<ContactResource>("update"),
                Statement.Assign(Statement.Bind("update", "Request", "read", "Response")),
                Statement.DeleteResource("read", Statement.Bind("EntryUrl", "nobody", "Response.SelfLink")),
                Statement.DeleteResource("gone", Statement.Bind("EntryUrl", "update", "Response")),
                Statement.Loop("loop", Statement.Sequence(Statement.ReadResourceCollection<ContactResource>(Contacts, false)), 2,
                    s => File.Exists("x"), Statement.Bind("Count", Expression.Constant(3))));
            // Compile throws once, and its single message must contain every validation error.
            string errors = Assert.Throws<InvalidOperationException>(() => broken.Compile()).Message;
            Assert.Contains("'EntryUrl' property cannot be empty", errors);
            Assert.Contains("'Request' property cannot be empty", errors);
            Assert.Contains("There already exists a statement with name 'read'", errors);
            Assert.Contains("Statement 'nobody' specified as source", errors);
            Assert.Contains("'EntryUrl' specified in binding for statement 'gone' can not be bound to source property 'Response'", errors);
            Assert.Contains("Type 'System.IO.File' is not supported", errors);
            Assert.Contains("'Count' property can not be target property", errors);
        }

        /// <summary>
        /// The executor: interleaved branches all run; a loop stops when its terminate condition holds on
        /// the finished iteration; a failure that may not throw leaves its status and the sequence goes on;
        /// one that throws faults the sequence, skips the rest and becomes the script's error; a script runs once.
        /// </summary>
        [Fact]
        public void ExecutorRules()
        {
            Service.Start();
            var missing = new Uri(Contacts, "Contacts/none");
            var script = Statement.Sequence(
                Statement.Interleave("both", Statement.ReadResourceCollection<ContactResource>("contacts", Contacts, null, false),
                    Statement.ReadResourceCollection<ProfileResource>("profiles", new Uri(Service.Base, "livefx/Profiles"), null, false)),
                Statement.Loop("loop", Statement.ReadResourceCollection<ContactResource>("again", Contacts, null, false), 5,
                    s => ((ReadResourceCollectionStatement<ContactResource>)s).Response != null),
                Statement.ReadResource<ContactResource>("soft", missing, false, null, false),
                Statement.ReadResource<ContactResource>("hard", missing, false),
                Statement.ReadResourceCollection<ContactResource>("never", Contacts, null, false)).Compile();
            script.Run(Dave);
            var steps = script.Result.Children.ToList();
            var both = ((InterleaveStatement)steps[0]).Branches.ToList();
            Assert.NotEmpty(((ReadResourceCollectionStatement<ContactResource>)both[0]).Response.Items);
            Assert.Equal("General", ((ReadResourceCollectionStatement<ProfileResource>)both[1]).Response.Items.Single().Title);
            Assert.Single(((LoopStatement)steps[1]).Iterations);
            var soft = (WebOperationStatement)steps[2];
            Assert.Equal(HttpStatusCode.NotFound, soft.StatusCode);
            Assert.Contains("Not Found", soft.Error.Message);
            Assert.Equal(HttpStatusCode.NotFound, ((WebOperationStatement)steps[3]).StatusCode);
            // The statement after the failing read never ran, so its Response stays null.
            Assert.Null(((ReadResourceCollectionStatement<ContactResource>)steps[4]).Response);
            Assert.Contains("NotFound", script.Error.Message);
            // The script's error also carries an error resource whose Code the test checks.
            Assert.Equal(600, script.ErrorResource.Code);
            // A second Run on the same script throws.
            Assert.Throws<InvalidOperationException>(() => script.Run(Dave));
        }

        /// <summary>A root parameter's value reaches the statement bound to it.</summary>
        [Fact]
        public void ParameterBindingFeedsTheStatement()
        {
            Service.Start();
            // The root parameter "where" holds the Contacts address, is passed to
            // Statement.Sequence and is bound to the read's CollectionUrl.
            var where = Statement.ObjectParameter("where", Contacts);
            var script = Statement.Sequence(new Statement[] {
                Statement.ReadResourceCollection<ContactResource>("read", Statement.Bind("CollectionUrl", where)) }, where).Compile();
            script.Run(Dave);
            Assert.Null(script.Error);
            // The read's CollectionUrl after the run must equal the parameter's value.
            Assert.Equal(Contacts, ((ReadResourceCollectionStatement<ContactResource>)script.Result.Children.Single()).CollectionUrl);
        }
    }
}
