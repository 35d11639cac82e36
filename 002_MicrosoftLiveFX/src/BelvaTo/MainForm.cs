/*
 * Runs one referral window. On load it reads a customer number and an affiliate ID from the local
 * machine registry. If no ID is stored, it asks the vendor's server for a new one once the user
 * accepts the terms, and it quits if either value is still missing. The user picks a local or web
 * source, loads addresses into the sorted Available list, and moves them into the Recipients list,
 * which holds at most 100 unique addresses. Source radio handlers clear the Available list and
 * fill the profile combo box and profiles folder that the local load button reads. Finishing opens
 * the vendor's send page with the affiliate ID and recipients, then exits.
 */
using System;
using Google.GData.Client;
using Google.Contacts;
using Google.GData.Extensions;
using YahooAddressBookExtractor;
using System.Net;
using System.Windows.Forms;
using Shell32;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Net.Mail;
using System.Diagnostics;
using System.Configuration;

namespace BelvaTo
{
	public class MainForm : System.Windows.Forms.Form {
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnloadwebcontacts;
		private System.Windows.Forms.Button btloadlocalcontacts;
		private System.Windows.Forms.TextBox txtpassword;
		private System.Windows.Forms.TextBox txtusername;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TextBox txtcustomernumber;
		private System.Windows.Forms.TextBox txtaid;
		private System.Windows.Forms.ComboBox cboprofile;
		private System.Windows.Forms.ListBox lboselectedrecipients;
		private System.Windows.Forms.ListBox lboavailable;
		private System.Windows.Forms.RadioButton rdoyahoo;
		private System.Windows.Forms.RadioButton rdohotmail;
		private System.Windows.Forms.RadioButton rdogmail;
		private System.Windows.Forms.RadioButton rdooutlook;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.GroupBox grpwebservices;
		private System.Windows.Forms.GroupBox grplocal;
		private System.Windows.Forms.GroupBox grpweb;
		private System.Windows.Forms.RadioButton rdomycomputer;
		private System.Windows.Forms.RadioButton rdoweb;
		private System.Windows.Forms.Button btnpreview;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.PictureBox pictureBox3;
		private System.Windows.Forms.RadioButton rdothunderbird;
		private System.Windows.Forms.Label label3;
		
		/// <summary>
		/// Shown by MainForm_Load when no customer number can be read from either registry
		/// location; the application then exits.
		/// </summary>
		private string nocustomernumbermessage = "Please assure that your Customer Number is entered into\nthe Obvavo Settings category 'User Information'. If\nyou do not have a Customer Number, you can sign up for a\nfree trial by going to www.vendor.example and clicking \nthe download button at the top. If you do not want a \nCustomer Number and just want to be an Affiliate, goto\nwww.vendor.example and click 'Become A Partner' on the left.";
		private string emailpreviewpage = ConfigurationManager.AppSettings["emailpreviewpage"] ?? "http://www.vendor.example/tellafriend/sendemails.php";
		private string createautoaffiliatepage = ConfigurationManager.AppSettings["createautoaffiliatepage"] ?? "http://www.vendor.example/php/autoaffiliate.php";
		private string referral_terms_and_conditions_url = ConfigurationManager.AppSettings["referral_terms_and_conditions_url"] ?? "http://www.vendor.example/affiliate-program/affiliate-terms-and-conditions-2.html";

		
		public MainForm() {
			InitializeComponent();

		}

		

		void label2_Click(object sender, EventArgs e)
		{
			
		}
		
		void btncancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}


		/// <summary>
		/// The two source buttons share groupBox1, so switching fires this handler either way; the
		/// enabled groups follow whether "From My Computer" is now checked.
		/// </summary>
		void rdomycomputer_CheckedChanged(object sender, EventArgs e)
		{
			this.lboavailable.Items.Clear();
			if(((RadioButton)(sender)).Checked){
				grpweb.Enabled = false;
				grplocal.Enabled = true;
			}else{
				grpweb.Enabled = true;
				grplocal.Enabled = false;
			}
		}
		
		/// <summary>
		/// Loads addresses from whichever web service is checked, using the typed credentials. Any
		/// exception from any provider is caught by the outer catch and ends loading at that point.
		/// The count message still reports how many were added before that.
		/// </summary>
		void btnconnectweb_Click(object sender, EventArgs e)
		{
			this.lboavailable.Items.Clear();
			
			int contactcount = 0;
			
			try{
			if(rdogmail.Checked) {
				
				RequestSettings requestSettings = new RequestSettings(this.Name, txtusername.Text, txtpassword.Text);
				// AutoPaging makes the feed fetch every page, not just the first. Each address of
				// a contact is added and counted separately, so a contact with two addresses
				// counts twice.
				requestSettings.AutoPaging = true;
				ContactsRequest cr = new ContactsRequest(requestSettings);
				
				Feed<Contact> f = cr.GetContacts();
				
				foreach (Contact entry in f.Entries) {
					foreach (EMail email in entry.Emails) {
						
						this.lboavailable.Items.Add(email.Address);
						contactcount++;
					}
				}
			}
			
			if (rdoyahoo.Checked){
				YahooExtract extractor = new YahooExtract();
				MailContactList list = null;
				extractor.Extract(new System.Net.NetworkCredential(txtusername.Text.Trim(), txtpassword.Text.Trim()), out list);
				
				for(int i=0;i<list.Count;i++) {
					if (list[i].Email.Trim() != ""){
						// A result containing "select-multiple" is treated as a timed-out
						// response: the list is emptied and the user may retry. A retry reruns
						// this handler with the same username and password, and the count message
						// is skipped for this call.
						if(list[i].Email.Contains("select-multiple")){
							//Yahoo timed out. Prompt to try again.
							this.lboavailable.Items.Clear();
							DialogResult dialogResult = MessageBox.Show("Yahoo has timed out connecting, would you like to try again?", "Problem Connecting", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
							if(dialogResult == DialogResult.Yes){
								btnconnectweb_Click(null, null);
							}
							return;
						}
						
						this.lboavailable.Items.Add(list[i].Email);
						contactcount++;
					}
				}
			}
			
			if(rdohotmail.Checked){
				
				Microsoft.LiveFX.Client.LiveOperatingEnvironment env = new Microsoft.LiveFX.Client.LiveOperatingEnvironment();

      			string serviceUrl = ConfigurationManager.AppSettings["ServiceUrl"] ?? "https://user-ctp.windows.net/";
      			
      			string token = Microsoft.LiveFX.ResourceModel.WindowsLiveIdentityExtension.GetWindowsLiveAuthenticationToken(new NetworkCredential(txtusername.Text, txtpassword.Text, serviceUrl));

      			Uri scope = new Uri(serviceUrl);
     			
      			Microsoft.LiveFX.Client.LiveItemAccessOptions options = new Microsoft.LiveFX.Client.LiveItemAccessOptions(true);
 				env.Connect(token, Microsoft.LiveFX.ResourceModel.AuthenticationTokenType.UserToken, scope, options );
 				
				foreach (Microsoft.LiveFX.Client.Contact c in env.Contacts.Entries)
				{
					// Only the first address of each contact is taken. A contact without one
					// throws, which the outer catch turns into an early stop.
					this.lboavailable.Items.Add(c.Resource.Emails[0].Value);
					contactcount++;
				}
			}
		}catch(Exception){}
			
			
			MessageBox.Show(contactcount +" contacts found with the specified username and password.", "Contact Importer", MessageBoxButtons.OK, MessageBoxIcon.Information);
			
		}
		
		
		void lboavailable_SelectedIndexChanged(object sender, EventArgs e)
		{
			
		}
		
		/// <summary>
		/// Copies the selected Available items into Recipients, skipping any already there. The
		/// limit is checked before each add. With 98 recipients and 5 new selections, two are
		/// added, then the limit message appears and the method returns. The duplicates message is
		/// then not shown. Also called with null arguments by the Enter key and Button1Click, which
		/// is safe because neither argument is read.
		/// </summary>
		void lboavailable_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			try{
				String previousAddedRecips = "";
				foreach (object o in  this.lboavailable.SelectedItems) {
					if (this.lboselectedrecipients.Items.IndexOf(o.ToString()) == -1){
						
						if (this.lboselectedrecipients.Items.Count >= spamlimitnumber){
							MessageBox.Show("You have reached the email limit of " + spamlimitnumber + ". If you have a long list of\nemails to refer please call in to 1-800-555-0100 option 2,\nand someone can assist you.", "Limit of Emails Reached", MessageBoxButtons.OK, MessageBoxIcon.Information);
							return;
						}
						
						this.lboselectedrecipients.Items.Add(o.ToString());
					}else{
						previousAddedRecips += o.ToString() + "\n";
					}
				}
				
				if(previousAddedRecips.Length > 0)
					MessageBox.Show("Did not add the following contact(s) because they were already on the list.\n\n" + previousAddedRecips, "Some Contact(s) Already Found", MessageBoxButtons.OK, MessageBoxIcon.Information);
				
			}catch(Exception ex){
				MessageBox.Show("Could not add the contact.\n\n"+ex.ToString(), "Error Loading Contacts", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
		
		/// <summary>
		/// Writes the affiliate ID under the 32-bit registry key first. If that open or write
		/// throws, it tries the Wow6432Node key, and a second failure is ignored.
		/// </summary>
		void setSystemAID(string input){
			try{
				RegistryKey obvavo = Registry.LocalMachine;
			    obvavo = obvavo.OpenSubKey("SOFTWARE\\ObvaVo8", true);
			    
			    obvavo.SetValue("MyAffiliateID", input);
		    }catch(Exception){
				try{ //try 64bit
					RegistryKey obvavo = Registry.LocalMachine;
				    obvavo = obvavo.OpenSubKey("SOFTWARE\\Wow6432Node\\ObvaVo8", true);
				    
				    obvavo.SetValue("MyAffiliateID", input);
			    }catch(Exception){}
			}
		}
		
		private const int spamlimitnumber = 100;
		private string thunderbirdprofilesdir;
		
		
		
		/// <summary>
		/// Returns "" when the key or value is missing, because the null value's ToString throws
		/// and is caught. The Wow6432Node key is read only when the first lookup yields "".
		/// </summary>
		string getSystemAID(){
			
			string AID = "";
			try{
				RegistryKey obvavo = Registry.LocalMachine;
			    obvavo = obvavo.OpenSubKey("SOFTWARE\\ObvaVo8", false);
			    
			    AID = obvavo.GetValue("MyAffiliateID").ToString();
		    }catch(Exception){
				AID = "";
			}

			if(AID == ""){
				try{ //try 64bit
					RegistryKey obvavo = Registry.LocalMachine;
				    obvavo = obvavo.OpenSubKey("SOFTWARE\\Wow6432Node\\ObvaVo8", false);
				    
				    AID = obvavo.GetValue("MyAffiliateID").ToString();
			    }catch(Exception){
					AID = "";
				}
			}
			
			return AID;
		}
		
		/// <summary>
		/// Same two-location lookup as getSystemAID, for the "CustomerNum" value.
		/// </summary>
		string getSystemCID(){
			
			string CID = "";
			try{
				RegistryKey obvavo = Registry.LocalMachine;
			    obvavo = obvavo.OpenSubKey("SOFTWARE\\ObvaVo8", true);

			    CID = obvavo.GetValue("CustomerNum").ToString();
		    }catch(Exception){
				CID = "";
			}
			
			if(CID == ""){
				try{ //try 64bit
					RegistryKey obvavo = Registry.LocalMachine;
				    obvavo = obvavo.OpenSubKey("SOFTWARE\\Wow6432Node\\ObvaVo8", true);
				    
				    CID = obvavo.GetValue("CustomerNum").ToString();
			    }catch(Exception){
					CID = "";
				}
			}
			
			return CID;
		}
		
		/// <summary>
		/// Requests a new affiliate ID from the vendor and returns the whole response body as the
		/// ID. MainForm_Load calls it only after confirming the customer number is non-empty, so
		/// Substring(1) cannot fail there; a stored "C1042" is sent as cid=1042.
		/// </summary>
		string getNewAid(){
			string CID = getSystemCID();
			
			string AID = "";
			
			string url = createautoaffiliatepage+"?cid="+CID.Substring(1);
			
			string ua = "Mozilla/5.0 (Windows; U; Windows NT 5.1; en-US; rv:1.8.1.3) Gecko/20070309 Firefox/2.0.0.3";
			
			var wc = new WebClient();
			wc.Headers[HttpRequestHeader.UserAgent] = ua;
			wc.Encoding = System.Text.Encoding.UTF8;
			byte[] byteresult = null;
			
			// A download failure shows the exception and leaves byteresult null, so "" is returned
			// and MainForm_Load exits.
			try{
				byteresult = wc.DownloadData(url);	
			}catch(Exception ex){
				
				MessageBox.Show(ex.ToString());
			}
			
			if(byteresult == null)
				return "";
			
			AID = System.Text.Encoding.UTF8.GetString(byteresult);
			
			// A body starting with "error", or exactly "cidnotfound", is reported and the
			// application is told to exit. Anything else, including surrounding whitespace,
			// becomes the ID.
			if(AID.StartsWith("error")){
				MessageBox.Show("Please contact technical support. Here is the error message.\n\n" + AID, "Error Creating Affiliate Account", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Application.Exit();
				return "";
			}else if(AID == "cidnotfound"){
				MessageBox.Show("Please assure that the Customer Number entered into the\nObvavo Settings category 'User Information' is valid.", "Invalid Customer Number", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Application.Exit();
				return "";
			}
			
			return AID;
		}
		
		string getFormAID(){
			return this.txtaid.Text;
		}
		
		string getFormCID(){
			return this.txtcustomernumber.Text;
		}
		
		/// <summary>
		/// Order matters: the customer number is required first, because getNewAid builds its
		/// request from it. A missing ID is fetched only after the terms are accepted. The ID is
		/// then written back to the registry, even when it was read from there. The return after
		/// each Application.Exit stops the rest of the load from running.
		/// </summary>
		void MainForm_Load(object sender, EventArgs e)
		{
			string AID = getSystemAID();
			string CID = getSystemCID();
			if(CID == ""){
				MessageBox.Show(nocustomernumbermessage, "Customer Number Not Found", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Application.Exit();
				return;
			}
			
			if (AID == ""){
				if(acceptLicense())
					AID = getNewAid();
			}
			
			if (AID == ""){
				Application.Exit();
				return;
			}
			
			setSystemAID(AID);
			
			this.txtaid.Text = AID;
			this.txtcustomernumber.Text = CID;
			
			rdomycomputer.Focus();
			//'initiate' the first radiobutton
			rdooutlook.Checked = false;
			// The designer already checks Outlook, so setting true alone raises no event.
			// Unchecking first makes the second change fire rdooutlook_CheckedChanged with Checked
			// true, which fills the profile box.
			rdooutlook.Checked = true;
		}
		
		/// <summary>
		/// Opens the terms URL through the shell, so the default browser shows it, then asks
		/// Yes/No. Only No returns false, which leaves the ID empty and ends the load.
		/// </summary>
		bool acceptLicense(){
				System.Diagnostics.Process.Start(new ProcessStartInfo(referral_terms_and_conditions_url ) {  CreateNoWindow = true, UseShellExecute = true });
				DialogResult result = MessageBox.Show("By using this program you are agreeing to the ZenraVik Terms and Conditions. \nDo you agree with the terms?", "Terms and Conditions", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
				if(result == DialogResult.No){
					return false;
				}
				return true;
		}
		
		void TxtpasswordKeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter triggers the web load button.
			if(e.KeyChar == (char)Keys.Enter){
				btnloadwebcontacts.PerformClick();
			}
		}
		
		void TxtusernameKeyPress(object sender, KeyPressEventArgs e)
		{
			if(e.KeyChar == (char)Keys.Enter){
				this.txtpassword.Focus();
			}
		}
		
		void LboavailableKeyPress(object sender, KeyPressEventArgs e)
		{
			if(e.KeyChar == (char)Keys.Enter){
				lboavailable_MouseDoubleClick(null, null);
			}
		}
		
		void LboselectedrecipientsKeyPress(object sender, KeyPressEventArgs e)
		{
			
		}
		
		/// <summary>
		/// Removes SelectedItems[0] until none remain. Each removal changes the selection
		/// collection, so it cannot be walked with foreach while items are removed.
		/// </summary>
		void LboselectedrecipientsKeyDown(object sender, KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Delete){
				while(this.lboselectedrecipients.SelectedItems.Count>0)
					this.lboselectedrecipients.Items.Remove(this.lboselectedrecipients.SelectedItems[0]);
			}
		}
		
		
		void label3_Click(object sender, EventArgs e)
		{
			
		}
		
		/// <summary>
		/// Loads local addresses for the checked client into Available, clearing it first.
		/// </summary>
		void btloadlocalcontacts_Click(object sender, EventArgs e)
		{
			this.lboavailable.Items.Clear();
			
			if(rdooutlook.Checked){
				string outlookmessage = "If asked by outlook to allow the connection, please checkbox 'Allow Access for' and then click 'Yes'.";
				MessageBox.Show(outlookmessage, "Preparing to connect to Outlook", MessageBoxButtons.OK, MessageBoxIcon.Information);
				
				// "Default" is the only entry rdooutlook_CheckedChanged adds, so this branch runs
				// whenever that box was filled.
				if(this.cboprofile.Text == "Default"){
					Microsoft.Office.Interop.Outlook.Items contacts = null;
					
					try{
						 Microsoft.Office.Interop.Outlook.Application app = null;
						    
						    app = new Microsoft.Office.Interop.Outlook.Application();
						    Microsoft.Office.Interop.Outlook._Application _app = app;
						    Microsoft.Office.Interop.Outlook.NameSpace ns = null;
						    Microsoft.Office.Interop.Outlook.MAPIFolder contactsFolder = null;
						    
						    ns = _app.GetNamespace("MAPI");
						    contactsFolder = ns.GetDefaultFolder(
						            Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts);
						    contacts = contactsFolder.Items;
					} catch (Exception) {
						MessageBox.Show("Please assure Outlook is installed on your system.", "Error Connecting To Outlook", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}
					
					try{
						Microsoft.Office.Interop.Outlook.ContactItem item;
						
						// Walks the default contacts folder with GetFirst/GetNext, keeping only
						// non-empty Email1Address values. An item that is not a ContactItem makes
						// the cast throw, which ends the walk with what was already added.
						item = (Microsoft.Office.Interop.Outlook.ContactItem)contacts.GetFirst();
						while (item!=null){
							
							string emailaddress = item.Email1Address;
							if(emailaddress!=null && emailaddress != ""){
								this.lboavailable.Items.Add(emailaddress);
							}
							
							item = (Microsoft.Office.Interop.Outlook.ContactItem)contacts.GetNext();
						}
					}catch(Exception){}
					
				}
			}
			
			if (rdothunderbird.Checked){
				string tbprofile = this.cboprofile.Text;
					
				if (this.cboprofile.Text == ""){
					MessageBox.Show("You must choose a profile to load from the Profiles drop-down box.\nIf no profiles are specifed, then the Profiles folder selected is invalid.", "No Profile Selected", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
				
				try{	
					
					// Reads every .mab file directly inside the chosen profile folder as text.
					// thunderbirdprofilesdir comes from rdothunderbird_CheckedChanged.
					foreach(String contactpath in System.IO.Directory.GetFiles(thunderbirdprofilesdir+"/"+tbprofile)){
						
						
						if (contactpath.EndsWith(".mab")){
							string readtext = System.IO.File.ReadAllText(contactpath);
							
							const string MatchEmailPattern = @"[=][^)]*[@][^)]*";
							
							MatchCollection matches = Regex.Matches(readtext, MatchEmailPattern);
							foreach (Match emailmatch in matches) {
								try{
									this.lboavailable.Items.Add(emailmatch.Captures[0].Value.Substring(1));
								}catch(Exception){}
							}
							
						}
					}

				}catch (System.Exception e2) {
					MessageBox.Show("Could not read the address book.\n\n" + e2.Message, "Error Loading Contacts", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}
		
		void lboselectedrecipients_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			while(this.lboselectedrecipients.SelectedItems.Count>0)
				this.lboselectedrecipients.Items.Remove(this.lboselectedrecipients.SelectedItems[0]);
			
		}
		
		
		void Label5_Click(object sender, EventArgs e)
		{
			
		}
		
		void clearlogin(){
			this.lboavailable.Items.Clear();
			this.txtpassword.Clear();
			this.txtusername.Clear();
		}
		
		void rdowebgmail_CheckedChanged(object sender, EventArgs e)
		{
			clearlogin();
		}
		
		void rdowebyahoo_CheckedChanged(object sender, EventArgs e)
		{
			clearlogin();
			if(this.rdoyahoo.Checked){
				MessageBox.Show("Before loading Yahoo contacts, please login to your Yahoo Mail.", "Yahoo Contacts", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}
		
		void rdowebhotmail_CheckedChanged(object sender, EventArgs e)
		{
			clearlogin();
		}
		
		
		void clearProfiles(){
			this.cboprofile.Items.Clear();
			this.cboprofile.Text = "";
		}
		
		/// <summary>
		/// Resets the profile folder and combo box, then, when checked, locates the profiles folder
		/// and lists its subfolders as profile names.
		/// </summary>
		void rdothunderbird_CheckedChanged(object sender, EventArgs e)
		{
			
			this.lboavailable.Items.Clear();
			this.thunderbirdprofilesdir  = "";
			
			//populate profiles.
			clearProfiles();
			
			if(!rdothunderbird.Checked){
				return;
			}
			
			
			string path = System.Environment.GetEnvironmentVariable("userprofile");
			
			
			
			// A user folder without an AppData subfolder selects the older "Application Data"
			// layout.
			bool xp = Directory.Exists(path + "/AppData")==false;
			bool foundit = true;
			
			
			string finaldir = "/AppData/Roaming/Thunderbird/Profiles";
			if(xp) finaldir = "/Application Data/Thunderbird/Profiles";
			
			path = path + finaldir;
			
			
			if(System.IO.Directory.Exists(path)){
			}else{
				foundit = false;
			}
			
			
			
			try{
				if(!foundit){
					DialogResult trybrowserdlg = MessageBox.Show("The Thunderbird \"Profiles\" folder was not found on your system in the default location. Would you like to specify a custom \"Profiles\" folder path?", "Thunderbird not found", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
					if(trybrowserdlg == DialogResult.No){
						return;
					}
					foundit = true;

					Shell32.ShellClass shClass = new Shell32.ShellClass();
					
					// The folder browser starts at the drives view. If it is cancelled, path keeps
					// the missing default, thunderbirdprofilesdir stays "", and GetDirectories
					// throws into the catch, leaving the combo empty.
					Shell32.Folder2  profilesFolder = (Shell32.Folder2 )shClass.BrowseForFolder(this.Handle.ToInt32(), "Select \"Profiles\" Folder...", 0, Shell32.ShellSpecialFolderConstants.ssfDRIVES);
					
					if (profilesFolder != null) {
						path = profilesFolder.Self.Path;
					}
				}
				if(foundit){
					if(System.IO.Directory.Exists(path)){
						thunderbirdprofilesdir = path;
					}
					
					foreach(String profiledir in System.IO.Directory.GetDirectories(thunderbirdprofilesdir)){
						// The profile name is the folder's own name (after the last path separator);
						// an empty name is shown as "Default".
						string profileName = Path.GetFileName(profiledir);
						if(profileName == ""){
							profileName = "Default";
						}
						this.cboprofile.Items.Add(profileName);
					}
					// Throws when no subfolder was found; the catch leaves the combo empty.
					this.cboprofile.SelectedIndex = 0;
				}
			}catch(System.Exception){
			}
		}
		
		/// <summary>
		/// Creating the Outlook application and reading its contacts folder only checks that
		/// Outlook is reachable. No contacts are read here. On failure the combo box stays empty.
		/// </summary>
		void rdooutlook_CheckedChanged(object sender, EventArgs e)
		{
			
			this.lboavailable.Items.Clear();
			
			//populate profiles.
			clearProfiles();
			
			if(!rdooutlook.Checked){
				return;
			}
			
			try{
				Microsoft.Office.Interop.Outlook.Application app = null;
			    
			    app = new Microsoft.Office.Interop.Outlook.Application();
			    Microsoft.Office.Interop.Outlook._Application _app = app;
			    Microsoft.Office.Interop.Outlook.NameSpace ns = null;
			    Microsoft.Office.Interop.Outlook.MAPIFolder folder = null;
			    
			    ns = _app.GetNamespace("MAPI");
			    folder = ns.GetDefaultFolder(
			            Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts);
			    Microsoft.Office.Interop.Outlook.Items contacts = folder.Items;
			}catch (Exception) {
				MessageBox.Show("Please assure Outlook is installed on your system.", "Error Connecting To Outlook", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			
			this.cboprofile.Items.Add("Default");
			
			try{
				this.cboprofile.SelectedIndex = 0;
			}catch(Exception){}
		}
		
		
		void rdoweb_CheckedChanged(object sender, EventArgs e)
		{
			this.lboavailable.Items.Clear();
			
		}
		
		void btnpreview_Click(object sender, EventArgs e)
		{
		    string sendaddy = emailpreviewpage + "?AID=" + this.getFormAID();
			sendaddy += "&emails=";
			foreach (object o in  this.lboselectedrecipients.Items) {
					sendaddy += Uri.EscapeDataString(o.ToString()) + "\\n";
			}
			
			System.Diagnostics.Process.Start(sendaddy);
			
		    Application.Exit();
		}
		
		void label10_Click(object sender, EventArgs e)
		{
			
		}
		
		void GroupBox4Enter(object sender, EventArgs e)
		{
			
		}
		
		void Button1Click(object sender, EventArgs e)
		{
			lboavailable_MouseDoubleClick(null, null);
		}
		
		/// <summary>
		/// Add All: the same duplicate and 100-recipient rules as lboavailable_MouseDoubleClick,
		/// applied to every Available item rather than the selection.
		/// </summary>
		void Button2Click(object sender, EventArgs e)
		{
			try{
				String previousAddedRecips = "";
				foreach (object o in  this.lboavailable.Items) {
					if (this.lboselectedrecipients.Items.IndexOf(o.ToString()) == -1){
						
						if (this.lboselectedrecipients.Items.Count >= spamlimitnumber){
							MessageBox.Show("You have reached the email limit of " + spamlimitnumber + ". If you have a long list of\nemails to refer please call in to 1-800-555-0100 option 2,\nand someone can assist you.", "Limit of Emails Reached", MessageBoxButtons.OK, MessageBoxIcon.Information);
							return;
						}
						
						this.lboselectedrecipients.Items.Add(o.ToString());
					}else{
						previousAddedRecips += o.ToString() + "\n";
					}
				}
				
				if(previousAddedRecips.Length > 0)
					MessageBox.Show("Did not add the following contact(s) because they were already on the list.\n\n" + previousAddedRecips, "Some Contact(s) Already Found", MessageBoxButtons.OK, MessageBoxIcon.Information);
				
			}catch(Exception ex){
				MessageBox.Show("Could not add the contact.\n\n"+ex.ToString(), "Error Loading Contacts", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Starts with Outlook, Gmail and "From My Computer" checked and the web group disabled.
		/// Both lists allow extended multi-selection, and only Available is sorted. The ID and
		/// customer number boxes are read-only.
		/// </summary>
		void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.lboselectedrecipients = new System.Windows.Forms.ListBox();
            this.lboavailable = new System.Windows.Forms.ListBox();
            this.rdoyahoo = new System.Windows.Forms.RadioButton();
            this.rdohotmail = new System.Windows.Forms.RadioButton();
            this.rdogmail = new System.Windows.Forms.RadioButton();
            this.btnloadwebcontacts = new System.Windows.Forms.Button();
            this.btloadlocalcontacts = new System.Windows.Forms.Button();
            this.txtpassword = new System.Windows.Forms.TextBox();
            this.txtusername = new System.Windows.Forms.TextBox();
            this.rdooutlook = new System.Windows.Forms.RadioButton();
            this.btnpreview = new System.Windows.Forms.Button();
            this.cboprofile = new System.Windows.Forms.ComboBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.rdothunderbird = new System.Windows.Forms.RadioButton();
            this.grpwebservices = new System.Windows.Forms.GroupBox();
            this.grplocal = new System.Windows.Forms.GroupBox();
            this.grpweb = new System.Windows.Forms.GroupBox();
            this.rdomycomputer = new System.Windows.Forms.RadioButton();
            this.rdoweb = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.txtcustomernumber = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.txtaid = new System.Windows.Forms.TextBox();
            this.button2 = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.groupBox4.SuspendLayout();
            this.grplocal.SuspendLayout();
            this.grpweb.SuspendLayout();
            this.grpwebservices.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // lboselectedrecipients
            // 
            this.lboselectedrecipients.FormattingEnabled = true;
            this.lboselectedrecipients.Location = new System.Drawing.Point(6, 16);
            this.lboselectedrecipients.Name = "lboselectedrecipients";
            this.lboselectedrecipients.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lboselectedrecipients.Size = new System.Drawing.Size(214, 264);
            this.lboselectedrecipients.TabIndex = 1;
            this.lboselectedrecipients.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lboselectedrecipients_MouseDoubleClick);
            this.lboselectedrecipients.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.LboselectedrecipientsKeyPress);
            this.lboselectedrecipients.KeyDown += new System.Windows.Forms.KeyEventHandler(this.LboselectedrecipientsKeyDown);
            // 
            // lboavailable
            // 
            this.lboavailable.FormattingEnabled = true;
            this.lboavailable.Location = new System.Drawing.Point(6, 16);
            this.lboavailable.Name = "lboavailable";
            this.lboavailable.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lboavailable.Size = new System.Drawing.Size(225, 264);
            this.lboavailable.Sorted = true;
            this.lboavailable.TabIndex = 0;
            this.lboavailable.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lboavailable_MouseDoubleClick);
            this.lboavailable.SelectedIndexChanged += new System.EventHandler(this.lboavailable_SelectedIndexChanged);
            this.lboavailable.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.LboavailableKeyPress);
            // 
            // rdoyahoo
            // 
            this.rdoyahoo.Location = new System.Drawing.Point(6, 49);
            this.rdoyahoo.Name = "rdoyahoo";
            this.rdoyahoo.Size = new System.Drawing.Size(62, 24);
            this.rdoyahoo.TabIndex = 3;
            this.rdoyahoo.Text = "Yahoo";
            this.rdoyahoo.UseVisualStyleBackColor = true;
            this.rdoyahoo.CheckedChanged += new System.EventHandler(this.rdowebyahoo_CheckedChanged);
            // 
            // rdohotmail
            // 
            this.rdohotmail.Location = new System.Drawing.Point(61, 19);
            this.rdohotmail.Name = "rdohotmail";
            this.rdohotmail.Size = new System.Drawing.Size(60, 24);
            this.rdohotmail.TabIndex = 2;
            this.rdohotmail.Text = "Hotmail";
            this.rdohotmail.UseVisualStyleBackColor = true;
            this.rdohotmail.CheckedChanged += new System.EventHandler(this.rdowebhotmail_CheckedChanged);
            // 
            // rdogmail
            // 
            this.rdogmail.Checked = true;
            this.rdogmail.Location = new System.Drawing.Point(6, 19);
            this.rdogmail.Name = "rdogmail";
            this.rdogmail.Size = new System.Drawing.Size(52, 24);
            this.rdogmail.TabIndex = 1;
            this.rdogmail.TabStop = true;
            this.rdogmail.Text = "Gmail";
            this.rdogmail.UseVisualStyleBackColor = true;
            this.rdogmail.CheckedChanged += new System.EventHandler(this.rdowebgmail_CheckedChanged);
            // 
            // btnloadwebcontacts
            // 
            this.btnloadwebcontacts.Location = new System.Drawing.Point(44, 199);
            this.btnloadwebcontacts.Name = "btnloadwebcontacts";
            this.btnloadwebcontacts.Size = new System.Drawing.Size(85, 23);
            this.btnloadwebcontacts.TabIndex = 7;
            this.btnloadwebcontacts.Text = "Load Contacts";
            this.btnloadwebcontacts.UseVisualStyleBackColor = true;
            this.btnloadwebcontacts.Click += new System.EventHandler(this.btnconnectweb_Click);
            // 
            // btloadlocalcontacts
            // 
            this.btloadlocalcontacts.Location = new System.Drawing.Point(36, 199);
            this.btloadlocalcontacts.Name = "btloadlocalcontacts";
            this.btloadlocalcontacts.Size = new System.Drawing.Size(88, 23);
            this.btloadlocalcontacts.TabIndex = 4;
            this.btloadlocalcontacts.Text = "Load Contacts";
            this.btloadlocalcontacts.UseVisualStyleBackColor = true;
            this.btloadlocalcontacts.Click += new System.EventHandler(this.btloadlocalcontacts_Click);
            // 
            // txtpassword
            // 
            this.txtpassword.Location = new System.Drawing.Point(7, 173);
            this.txtpassword.Name = "txtpassword";
            this.txtpassword.PasswordChar = '*';
            this.txtpassword.Size = new System.Drawing.Size(122, 20);
            this.txtpassword.TabIndex = 6;
            this.txtpassword.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TxtpasswordKeyPress);
            // 
            // txtusername
            // 
            this.txtusername.Location = new System.Drawing.Point(7, 129);
            this.txtusername.Name = "txtusername";
            this.txtusername.Size = new System.Drawing.Size(122, 20);
            this.txtusername.TabIndex = 5;
            this.txtusername.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TxtusernameKeyPress);
            // 
            // rdooutlook
            // 
            this.rdooutlook.Checked = true;
            this.rdooutlook.Location = new System.Drawing.Point(13, 19);
            this.rdooutlook.Name = "rdooutlook";
            this.rdooutlook.Size = new System.Drawing.Size(69, 24);
            this.rdooutlook.TabIndex = 0;
            this.rdooutlook.TabStop = true;
            this.rdooutlook.Text = "Outlook";
            this.rdooutlook.UseVisualStyleBackColor = true;
            this.rdooutlook.CheckedChanged += new System.EventHandler(this.rdooutlook_CheckedChanged);
            // 
            // btnpreview
            // 
            this.btnpreview.Location = new System.Drawing.Point(634, 374);
            this.btnpreview.Name = "btnpreview";
            this.btnpreview.Size = new System.Drawing.Size(214, 23);
            this.btnpreview.TabIndex = 100;
            this.btnpreview.Text = "Finished Selecting Recipients";
            this.btnpreview.UseVisualStyleBackColor = true;
            this.btnpreview.Click += new System.EventHandler(this.btnpreview_Click);
            // 
            // cboprofile
            // 
            this.cboprofile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboprofile.FormattingEnabled = true;
            this.cboprofile.Location = new System.Drawing.Point(6, 154);
            this.cboprofile.Name = "cboprofile";
            this.cboprofile.Size = new System.Drawing.Size(121, 21);
            this.cboprofile.TabIndex = 3;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.rdothunderbird);
            this.groupBox4.Controls.Add(this.rdooutlook);
            this.groupBox4.Location = new System.Drawing.Point(6, 19);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(118, 83);
            this.groupBox4.TabIndex = 0;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Source";
            this.groupBox4.Enter += new System.EventHandler(this.GroupBox4Enter);
            // 
            // rdothunderbird
            // 
            this.rdothunderbird.Location = new System.Drawing.Point(13, 49);
            this.rdothunderbird.Name = "rdothunderbird";
            this.rdothunderbird.Size = new System.Drawing.Size(99, 24);
            this.rdothunderbird.TabIndex = 0;
            this.rdothunderbird.Text = "Thunderbird";
            this.rdothunderbird.UseVisualStyleBackColor = true;
            this.rdothunderbird.CheckedChanged += new System.EventHandler(this.rdothunderbird_CheckedChanged);
            // 
            // grpwebservices
            // 
            this.grpwebservices.Controls.Add(this.rdoyahoo);
            this.grpwebservices.Controls.Add(this.rdohotmail);
            this.grpwebservices.Controls.Add(this.rdogmail);
            this.grpwebservices.Location = new System.Drawing.Point(6, 19);
            this.grpwebservices.Name = "grpwebservices";
            this.grpwebservices.Size = new System.Drawing.Size(123, 83);
            this.grpwebservices.TabIndex = 4;
            this.grpwebservices.TabStop = false;
            this.grpwebservices.Text = "Source";
            // 
            // grplocal
            // 
            this.grplocal.Controls.Add(this.btloadlocalcontacts);
            this.grplocal.Controls.Add(this.cboprofile);
            this.grplocal.Controls.Add(this.label9);
            this.grplocal.Controls.Add(this.groupBox4);
            this.grplocal.Location = new System.Drawing.Point(6, 49);
            this.grplocal.Name = "grplocal";
            this.grplocal.Size = new System.Drawing.Size(130, 231);
            this.grplocal.TabIndex = 4;
            this.grplocal.TabStop = false;
            this.grplocal.Text = "Local Contacts";
            // 
            // grpweb
            // 
            this.grpweb.Controls.Add(this.txtpassword);
            this.grpweb.Controls.Add(this.label8);
            this.grpweb.Controls.Add(this.txtusername);
            this.grpweb.Controls.Add(this.label7);
            this.grpweb.Controls.Add(this.grpwebservices);
            this.grpweb.Controls.Add(this.btnloadwebcontacts);
            this.grpweb.Enabled = false;
            this.grpweb.Location = new System.Drawing.Point(142, 49);
            this.grpweb.Name = "grpweb";
            this.grpweb.Size = new System.Drawing.Size(135, 231);
            this.grpweb.TabIndex = 2;
            this.grpweb.TabStop = false;
            this.grpweb.Text = "Web Contacts";
            // 
            // rdomycomputer
            // 
            this.rdomycomputer.Checked = true;
            this.rdomycomputer.Location = new System.Drawing.Point(16, 19);
            this.rdomycomputer.Name = "rdomycomputer";
            this.rdomycomputer.Size = new System.Drawing.Size(125, 24);
            this.rdomycomputer.TabIndex = 0;
            this.rdomycomputer.TabStop = true;
            this.rdomycomputer.Text = "From My Computer";
            this.rdomycomputer.UseVisualStyleBackColor = true;
            this.rdomycomputer.CheckedChanged += new System.EventHandler(this.rdomycomputer_CheckedChanged);
            // 
            // rdoweb
            // 
            this.rdoweb.Location = new System.Drawing.Point(160, 19);
            this.rdoweb.Name = "rdoweb";
            this.rdoweb.Size = new System.Drawing.Size(111, 24);
            this.rdoweb.TabIndex = 0;
            this.rdoweb.Text = "From The Web";
            this.rdoweb.UseVisualStyleBackColor = true;
            this.rdoweb.CheckedChanged += new System.EventHandler(this.rdoweb_CheckedChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.lboselectedrecipients);
            this.groupBox3.Location = new System.Drawing.Point(628, 82);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(227, 286);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Recipients List";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lboavailable);
            this.groupBox2.Location = new System.Drawing.Point(301, 82);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(237, 286);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Available Recipients";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.grplocal);
            this.groupBox1.Controls.Add(this.grpweb);
            this.groupBox1.Controls.Add(this.rdoweb);
            this.groupBox1.Controls.Add(this.rdomycomputer);
            this.groupBox1.Location = new System.Drawing.Point(12, 82);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(283, 286);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Mail Providers";
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(7, 134);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(90, 17);
            this.label9.TabIndex = 6;
            this.label9.Text = "Profile/Account:";
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(5, 153);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(59, 17);
            this.label8.TabIndex = 7;
            this.label8.Text = "Password:";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(5, 109);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(59, 17);
            this.label7.TabIndex = 5;
            this.label7.Text = "Username:";
            // 
            // label10
            // 
            this.label10.Location = new System.Drawing.Point(130, 379);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(88, 23);
            this.label10.TabIndex = 101;
            this.label10.Text = "My Affiliate ID:";
            this.label10.Click += new System.EventHandler(this.label10_Click);
            // 
            // txtcustomernumber
            // 
            this.txtcustomernumber.Location = new System.Drawing.Point(76, 376);
            this.txtcustomernumber.Name = "txtcustomernumber";
            this.txtcustomernumber.ReadOnly = true;
            this.txtcustomernumber.Size = new System.Drawing.Size(47, 20);
            this.txtcustomernumber.TabIndex = 104;
            // 
            // label11
            // 
            this.label11.Location = new System.Drawing.Point(11, 379);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(64, 23);
            this.label11.TabIndex = 103;
            this.label11.Text = "Customer #:";
            // 
            // txtaid
            // 
            this.txtaid.Location = new System.Drawing.Point(206, 376);
            this.txtaid.Name = "txtaid";
            this.txtaid.ReadOnly = true;
            this.txtaid.Size = new System.Drawing.Size(47, 20);
            this.txtaid.TabIndex = 102;
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(544, 189);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(78, 68);
            this.button2.TabIndex = 109;
            this.button2.Text = "Add All -->";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.Button2Click);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(645, 10);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(235, 85);
            this.label5.TabIndex = 8;
            this.label5.Text = resources.GetString("label5.Text");
            this.label5.Click += new System.EventHandler(this.Label5_Click);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(352, 10);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(174, 69);
            this.label3.TabIndex = 6;
            this.label3.Text = "Double-Click the Contact(s) to add to the Recipients List. Once added, you can th" +
                "en load more Contacts from another Mail Provider.";
            this.label3.Click += new System.EventHandler(this.label3_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(88, 10);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(203, 53);
            this.label2.TabIndex = 4;
            this.label2.Text = "Choose a Mail Provider to load your Contacts from.";
            this.label2.Click += new System.EventHandler(this.label2_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(-10, -14);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(125, 111);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 110;
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(258, -14);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(115, 111);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox2.TabIndex = 111;
            this.pictureBox2.TabStop = false;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
            this.pictureBox3.Location = new System.Drawing.Point(545, -14);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(125, 111);
            this.pictureBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox3.TabIndex = 111;
            this.pictureBox3.TabStop = false;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(885, 409);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.txtcustomernumber);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.txtaid);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.btnpreview);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ZenraVik";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.groupBox4.ResumeLayout(false);
            this.grplocal.ResumeLayout(false);
            this.grpweb.ResumeLayout(false);
            this.grpweb.PerformLayout();
            this.grpwebservices.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
	}
}
