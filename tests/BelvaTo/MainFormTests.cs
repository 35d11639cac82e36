using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BelvaTo;
using Microsoft.Win32;
using Xunit;

namespace Tests.BelvaTo
{
    /// <summary>Drives MainForm as the program creates it (test.sh puts stubs/bin's xdg-open on PATH, with stubs/urlopen preloaded);
    /// the registry key, Outlook file and opened-page log are set per test, the key put back afterwards.</summary>
    public class MainFormTests : IDisposable
    {
        const string Key = "SOFTWARE\\ObvaVo8";
        /// <summary>
        /// Values present before the test are captured here so Dispose can put them back after Open
        /// has overwritten or deleted them.
        /// </summary>
        readonly object cid = Registry.LocalMachine.OpenSubKey(Key)?.GetValue("CustomerNum"), aid = Registry.LocalMachine.OpenSubKey(Key)?.GetValue("MyAffiliateID");
        /// <summary>
        /// A new folder per test instance keeps logs, contact files and profiles from leaking
        /// between tests.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "belvato-" + Guid.NewGuid().ToString("N"))).FullName;
        MainForm form;

        public MainFormTests()
        {
            Service.Start();
            Environment.SetEnvironmentVariable("XDG_OPEN_LOG", Path.Combine(dir, "opened.log"));
            Environment.SetEnvironmentVariable("OUTLOOK_CONTACTS", Path.Combine(dir, "contacts.txt"));
            // Profile paths resolve under the temporary folder, which is why the profile test
            // builds AppData/Roaming inside dir.
            Environment.SetEnvironmentVariable("userprofile", dir);
        }

        public void Dispose()
        {
            form?.Dispose();
            // false lets the delete pass when the key is already gone; the key is recreated only
            // if one of the captured values existed.
            Registry.LocalMachine.DeleteSubKeyTree(Key, false);
            if (cid != null || aid != null)
            {
                RegistryKey key = Registry.LocalMachine.CreateSubKey(Key);
                if (cid != null) key.SetValue("CustomerNum", cid);
                if (aid != null) key.SetValue("MyAffiliateID", aid);
            }
            Directory.Delete(dir, true);
        }

        /// <summary>Stores the IDs (null: none) and Outlook's contacts (null: no Outlook), then shows a new MainForm so its Load runs.</summary>
        void Open(string customer = "C1042", string affiliate = "AFF7", params string[] outlook)
        {
            Registry.LocalMachine.DeleteSubKeyTree(Key, false);
            RegistryKey key = Registry.LocalMachine.CreateSubKey(Key);
            if (customer != null) key.SetValue("CustomerNum", customer);
            if (affiliate != null) key.SetValue("MyAffiliateID", affiliate);
            File.Delete(Path.Combine(dir, "contacts.txt"));
            // outlook is null only when passed as null explicitly; Open() gets an empty array and
            // so writes an empty contacts file, while null leaves no file at all.
            if (outlook != null) File.WriteAllLines(Path.Combine(dir, "contacts.txt"), outlook);
            // A test may call Open twice; the earlier form is disposed so only one instance reads
            // the registry.
            form?.Dispose();
            form = new MainForm();
            form.Show();
            TakeQuit();
        }

        /// <summary>Each Application.Exit the form ran (the program may run two) leaves Mono a quit message that would end the next modal loop at once; each DoEvents takes one.</summary>
        static void TakeQuit()
        {
            Application.DoEvents();
            Application.DoEvents();
        }

        /// <summary>
        /// Reads a private field of the current form, so a renamed field fails here with a null
        /// reference rather than at compile time.
        /// </summary>
        T Get<T>(string name) => (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        /// <summary>
        /// Invokes a private event handler with a null sender and the given event args, as the
        /// control would.
        /// </summary>
        void Call(string handler, object e = null) => typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new[] { null, e });

        string[] Available => Get<ListBox>("lboavailable").Items.Cast<string>().ToArray();

        string[] Recipients => Get<ListBox>("lboselectedrecipients").Items.Cast<string>().ToArray();

        /// <summary>Waits for the xdg-open stand-in to log the address it was given and the page it fetched.</summary>
        string Opened()
        {
            string log = Path.Combine(dir, "opened.log");
            // Polls up to 100 times, 100 ms apart, for about ten seconds in all, until the log
            // holds a full page; DoEvents keeps the form's messages flowing meanwhile.
            for (int i = 0; i < 100 && !(File.Exists(log) && File.ReadAllText(log).Contains("</html>")); i++) { Application.DoEvents(); Thread.Sleep(100); }
            // An empty string when nothing was logged makes the Contains checks fail instead of
            // throwing.
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        /// <summary>Selects just these items, as a click (or Ctrl+click) does.</summary>
        void Select(string list, params int[] items)
        {
            ListBox box = Get<ListBox>(list);
            // Clearing first matters because SetSelected only adds to a multi-selection.
            box.ClearSelected();
            foreach (int i in items) box.SetSelected(i, true);
        }

        static string Box(MessageBoxes boxes) => string.Join(" | ", boxes.Shown);

        void LoadWeb(string source, string user, string password)
        {
            // The web radio is checked before the source radio, so the source choice is made
            // within the web group.
            Get<RadioButton>("rdoweb").Checked = true;
            Get<RadioButton>(source).Checked = true;
            Get<TextBox>("txtusername").Text = user;
            Get<TextBox>("txtpassword").Text = password;
            Get<Button>("btnloadwebcontacts").PerformClick();
        }

        [Fact]
        public void NoAffiliateIdOpensTermsAndStoresTheVendorsNewId()
        {
            using (var boxes = new MessageBoxes("Yes"))
                Open(affiliate: null);
            string id = Get<TextBox>("txtaid").Text;
            Assert.StartsWith("AFF", id);
            Assert.Equal(id, Registry.LocalMachine.OpenSubKey(Key).GetValue("MyAffiliateID"));
            Assert.Equal("C1042", Get<TextBox>("txtcustomernumber").Text);
            Assert.Contains("== " + Service.Base + "affiliate-program/affiliate-terms-and-conditions-2.html", Opened());
        }

        [Fact]
        public void MissingOrRefusedIdsEndTheProgramWithoutAnId()
        {
            foreach (var c in new[] { new[] { null, "Yes", "Customer Number Not Found" }, new[] { "C5555", "Yes", "Invalid Customer Number" },
                new[] { "C1099", "Yes", "Error Creating Affiliate Account" }, new[] { "C1042", "No", "Terms and Conditions" } })
                using (var boxes = new MessageBoxes(c[1]))
                {
                    Open(c[0], null);
                    Assert.StartsWith(c[2], boxes.Shown.Last());
                    Assert.Null(Registry.LocalMachine.OpenSubKey(Key).GetValue("MyAffiliateID"));
                    Assert.Equal("", Get<TextBox>("txtaid").Text);
                }
        }

        [Fact]
        public void OutlookLoadsEveryEmail1Address()
        {
            using (var boxes = new MessageBoxes())
            {
                // The empty line is skipped and the list comes back sorted: ben, "", ann gives
                // ann, ben.
                Open(outlook: new[] { "ben@example.com", "", "ann@example.com" });
                Get<Button>("btloadlocalcontacts").PerformClick();
                Assert.Equal(new[] { "ann@example.com", "ben@example.com" }, Available);
                Open(outlook: null);
                Assert.Contains("Please assure Outlook is installed", Box(boxes));
            }
        }

        [Fact]
        public void ThunderbirdLoadsTheChosenProfilesAddressBooks()
        {
            string profiles = Path.Combine(dir, "AppData/Roaming/Thunderbird/Profiles");
            // The profile folder name is what the profile box is expected to show; the address
            // book holds the two addresses as values.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(profiles, "ab12.default")).FullName, "abook.mab"),
                "<(80=Ann)(81=ann@example.com)(82=ben@example.com)>");
            using (var boxes = new MessageBoxes())
            {
                Open();
                Get<RadioButton>("rdothunderbird").Checked = true;
                Assert.Equal("ab12.default", Get<ComboBox>("cboprofile").Text);
                Get<Button>("btloadlocalcontacts").PerformClick();
                Assert.Equal(new[] { "ann@example.com", "ben@example.com" }, Available);
                Directory.Delete(profiles, true);
                Directory.CreateDirectory(profiles);
                Get<RadioButton>("rdooutlook").Checked = true;
                // Toggling away and back makes the form read the now empty profiles folder again,
                // leaving no profile to choose.
                Get<RadioButton>("rdothunderbird").Checked = true;
                Get<Button>("btloadlocalcontacts").PerformClick();
                Assert.Contains("You must choose a profile", Box(boxes));
            }
        }

        [Fact]
        public void GmailLoadsEveryAddressOfEveryPage()
        {
            using (var boxes = new MessageBoxes())
            {
                Open();
                LoadWeb("rdogmail", "alice@gmail.example", "alice-pw");
                Assert.Equal(31, Available.Length);
                Assert.Contains("beth.baker@work.example", Available);
                LoadWeb("rdogmail", "alice@gmail.example", "wrong");
                // Wrong credentials must clear the list, and the box count then reads 0.
                Assert.Empty(Available);
                Assert.StartsWith("Contact Importer: 31 contacts found", boxes.Shown[0]);
                Assert.StartsWith("Contact Importer: 0 contacts found", boxes.Shown[1]);
            }
        }

        [Fact]
        public void YahooLoadsTheAddressBookAndRetriesATimeOut()
        {
            using (var boxes = new MessageBoxes("Yes"))
            {
                Open();
                LoadWeb("rdoyahoo", "carol", "carol-pw");
                Assert.Equal(new[] { "ann.adams@mail.example", "ben.brooks@mail.example", "cy.oneil@mail.example" }, Available);
                // This account is expected to time out first; with "Yes" given to the retry
                // question, the second attempt must still deliver its addresses.
                LoadWeb("rdoyahoo", "dave", "dave-pw");
                Assert.Equal(new[] { "eve.ellis@mail.example", "finn.ford@mail.example" }, Available);
                Assert.Contains("Problem Connecting: Yahoo has timed out", Box(boxes));
            }
        }

        [Fact]
        public void HotmailLoadsTheFirstAddressOfEachContact()
        {
            using (new MessageBoxes())
            {
                Open();
                LoadWeb("rdohotmail", "dave@hotmail.example", "dave-pw");
                Assert.Equal(new[] { "quinn.quarles@mail.example", "rosa.reyes@mail.example", "sam.stone@mail.example", "tess.turner@mail.example" }, Available);
            }
        }

        [Fact]
        public void SelectionIsAddedByDoubleClickEnterAndButtonAndRemovedByDeleteOrDoubleClick()
        {
            using (var boxes = new MessageBoxes())
            {
                Open(outlook: new[] { "a@x.example", "b@x.example", "c@x.example", "d@x.example" });
                Get<Button>("btloadlocalcontacts").PerformClick();
                Select("lboavailable", 0);
                Call("lboavailable_MouseDoubleClick");
                Select("lboavailable", 1);
                Call("LboavailableKeyPress", new KeyPressEventArgs('\r'));
                Select("lboavailable", 2, 3);
                Call("Button1Click");
                Assert.Equal(new[] { "a@x.example", "b@x.example", "c@x.example", "d@x.example" }, Recipients);
                Select("lboselectedrecipients", 0, 2);
                Call("LboselectedrecipientsKeyDown", new KeyEventArgs(Keys.Delete));
                Select("lboselectedrecipients", 1);
                Call("lboselectedrecipients_MouseDoubleClick");
                // Delete removes a and c, leaving b, d; index 1 is then d, so the double-click
                // leaves only b.
                Assert.Equal(new[] { "b@x.example" }, Recipients);
                // The first box comes from loading, so none may follow from adding or removing.
                Assert.Empty(boxes.Shown.Skip(1));
            }
        }

        [Fact]
        public void DuplicatesAreSkippedWithOneMessageAndTheHundredFirstGivesTheLimit()
        {
            using (var boxes = new MessageBoxes())
            {
                // Range(100, 101) yields p100 through p200, 101 addresses in the same order as the
                // sorted list.
                Open(outlook: Enumerable.Range(100, 101).Select(i => "p" + i + "@x.example").ToArray());
                Get<Button>("btloadlocalcontacts").PerformClick();
                boxes.Shown.Clear();
                Select("lboavailable", 0, 1);
                Call("lboavailable_MouseDoubleClick");
                Select("lboavailable", 0, 1, 2);
                // p100 and p101 are already recipients, so only p102 is added and both duplicates
                // appear in a single message.
                Call("lboavailable_MouseDoubleClick");
                Assert.Equal(3, Recipients.Length);
                Assert.Equal("Some Contact(s) Already Found: Did not add the following contact(s) because they were already on the list.\n\np100@x.example\np101@x.example\n", Box(boxes));
                boxes.Shown.Clear();
                Get<Button>("button2").PerformClick();
                // Adding all after three are in stops at 100, so p200, the last, is left out.
                Assert.Equal(100, Recipients.Length);
                Assert.DoesNotContain("p200@x.example", Recipients);
                Assert.StartsWith("Limit of Emails Reached: You have reached the email limit of 100.", Box(boxes));
            }
        }

        [Fact]
        public void FinishingOpensTheSendPageWithTheIdAndEveryRecipientAndExits()
        {
            using (var boxes = new MessageBoxes())
            {
                Open(outlook: new[] { "ann@example.com", "ben@example.com", "cy+news@example.com" });
                Get<Button>("btloadlocalcontacts").PerformClick();
                Get<Button>("button2").PerformClick();
                Get<Button>("btnpreview").PerformClick();
                // The finish button runs Application.Exit, so its quit messages are drained before
                // further checks.
                TakeQuit();
                Assert.False(form.Visible);
                string opened = Opened();
                Assert.Contains("== " + Service.Base + "tellafriend/sendemails.php?AID=AFF7&emails=ann%40example.com\\nben%40example.com\\ncy%2Bnews%40example.com\\n", opened);
                Assert.Contains("Affiliate ID: AFF7</p><p>Invitations sent to 3 addresses", opened);
                // The + arrives decoded and passes through HTML encoding unchanged.
                Assert.Contains("<li>cy+news@example.com</li>", opened);
            }
        }
    }
}
