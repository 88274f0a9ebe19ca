/*
 * Form: FormNewUser
 * Description: Asks user for information to create a new user.
 *
 */

using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Resources;
using System.Reflection;
using IBM.Selnetec.Interop;

namespace IBM.Selnetec.Installer
{
	/// <summary>
	/// Modal dialog that checks the entered account details, creates the account through
	/// UserAccount and stays open until creation succeeds or the user cancels; the caller reads
	/// UserName, DomainName and Password only after a Yes result.
	/// </summary>
	public class FormNewUser : System.Windows.Forms.Form
	{
		#region Private Data Members
		/// <summary>
		/// Looks up the localized error texts and captions from the assembly's
		/// Properties.Resources; it is created after InitializeComponent, and the OK handler
		/// depends on it.
		/// </summary>
		private System.Resources.ResourceManager rm;
		private string userName;
		/// <summary>
		/// Holds the domain detected in Load, which may be null; after a successful create it is
		/// replaced by the entry chosen in the combo box.
		/// </summary>
		private string domainName;
		/// <summary>
		/// Filled only through the out parameter of UserAccount.GetDomain in Load.
		/// </summary>
		private string domainController;
		/// <summary>
		/// Set together with userName only after Create returns, so these keep their earlier values
		/// whenever creation fails.
		/// </summary>
		private string password;
		#endregion

		#region Windows Forms Designer Generated Code

		public FormNewUser()
		{		
			InitializeComponent();
			rm = new System.Resources.ResourceManager("IBM.Selnetec.Installer.Properties.Resources", Assembly.GetAssembly(typeof(FormNewUser)));		
		}

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.GroupBox groupBoxUserInformation;
		private System.Windows.Forms.Label labelScriptPath;
		private System.Windows.Forms.Label labelComment;
		private System.Windows.Forms.Label labelHomeDirectory;
		private System.Windows.Forms.Label labelConfirmPassword;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.Label labelUsername;
		private System.Windows.Forms.GroupBox groupBoxInstaller;
		private System.Windows.Forms.TextBox textBoxUsername;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.TextBox textBoxConfirmPassword;
		private System.Windows.Forms.TextBox textBoxComment;
		private System.Windows.Forms.TextBox textBoxScriptPath;
		private System.Windows.Forms.TextBox textBoxHomeDirectory;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.ComboBox comboBoxDomain;
		private System.Windows.Forms.Label labelDomain;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.RadioButton radioButtonUser;
		private System.Windows.Forms.RadioButton radioButtonAdministrator;

		#endregion
		
		/// <summary>
		/// Gets the user name
		/// </summary>

		public string UserName
		{
			get {
				return userName;
			}
		}

		/// <summary>
		/// Gets the domain name
		/// </summary>

		public string DomainName
		{
			get {
				return domainName;
			}
		}

		/// <summary>
		/// Gets the password
		/// </summary>

		public string Password
		{
			get {
				return password;
			}
		}

		/// <summary>
		/// These four setters are write-only, so the caller can preselect or lock the privilege
		/// choice before showing the dialog; the designer starts with Administrator checked and the
		/// user radio button hidden.
		/// </summary>
		public bool AdministratorSelected
		{
			set {
				radioButtonAdministrator.Checked = value;
			}
		}

		public bool UserSelected
		{
			set {
				radioButtonUser.Checked = value;
			}
		}

		public bool AdministratorEnabled
		{
			set {
				radioButtonAdministrator.Enabled = value;
			}
		}

		public bool UserEnabled
		{
			set {
				radioButtonUser.Enabled = value;
			}
		}

		/// <summary>
		/// Clear error providers
		/// </summary>
		
		private void ClearErrorProviders()
		{
			errorProvider.SetError(labelUsername, "");
			errorProvider.SetError(labelPassword, "");
			errorProvider.SetError(labelConfirmPassword, "");
			errorProvider.SetError(labelHomeDirectory, "");
			errorProvider.SetError(labelScriptPath, "");
		}
		
		/// <summary>
		/// Checks for invalid characters, an unrooted path or a trailing file name
		/// </summary>
		/// <param name="path">the path</param>
		/// <returns>true if invalid</returns>

		private bool InvalidPath(string path)
		{
			bool invalid = false;
			
			// Invalid characters are tested first, so the later Path calls only see strings free
			// of them; a valid path must be rooted and end in a separator, e.g. "C:\Users\bob\"
			// passes, while "C:\Users\bob" (file name "bob") and "Users\" (unrooted) are invalid.
			if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
				invalid = true;
			else if (!Path.IsPathRooted(path))
				invalid = true;
			else if (Path.GetFileName(path) != "")
				invalid = true;

			return invalid;			
		}

		/// <summary>
		/// Load the form
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>

		private void FormNewUser_Load(object sender, System.EventArgs e)
		{
			// Set Icon alignments

			errorProvider.SetIconAlignment(labelUsername, ErrorIconAlignment.MiddleLeft);
			errorProvider.SetIconPadding(labelUsername, 5);
			errorProvider.SetIconAlignment(labelPassword, ErrorIconAlignment.MiddleLeft);
			errorProvider.SetIconPadding(labelPassword, 5);
			errorProvider.SetIconAlignment(labelConfirmPassword, ErrorIconAlignment.MiddleLeft);
			errorProvider.SetIconPadding(labelConfirmPassword, 5);
			errorProvider.SetIconAlignment(labelHomeDirectory, ErrorIconAlignment.MiddleLeft);
			errorProvider.SetIconPadding(labelHomeDirectory, 5);
			errorProvider.SetIconAlignment(labelScriptPath, ErrorIconAlignment.MiddleLeft);
			errorProvider.SetIconPadding(labelScriptPath, 5);

			// Clear error providers

			ClearErrorProviders();
			
			// Detect the local machine name and domain name

			domainName = UserAccount.GetDomain(out domainController); 
				
			// The list is rebuilt each load: index 0 is always the local machine name, so a local
			// account is preselected, and the detected domain is added second only when GetDomain
			// returned a non-null name.
			comboBoxDomain.Items.Clear();
			comboBoxDomain.Items.Add(Environment.MachineName);
			if (domainName != null)
				comboBoxDomain.Items.Add(domainName);

			comboBoxDomain.SelectedIndex = 0;
		}

		/// <summary>
		/// user clicked ok
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			UserAccount account;
			// Every check below runs on its own and sets its own error icon, so all problems show
			// at once; any single failure leaves error true.
			bool error = false;
			
			// Check that a username was entered  

			if (textBoxUsername.Text == "")
			{
				errorProvider.SetError(labelUsername, rm.GetString("MissingAccount"));
				error = true;
			}

			// A password is required and must match the confirmation

			if (textBoxPassword.Text == "")
			{
				errorProvider.SetError(labelPassword, rm.GetString("MissingPassword"));
				error = true;
			}

			// With both password boxes empty only MissingPassword is flagged, because two empty
			// strings match; "abc" against "abd" flags only the mismatch.
			if (textBoxPassword.Text != textBoxConfirmPassword.Text)
			{
				errorProvider.SetError(labelConfirmPassword, rm.GetString("PasswordMismatch"));
				error = true;
			}
			
			// Does home directory path have any carots or invalid chars?
			
			if (textBoxHomeDirectory.Text != "")
			{
				// Blank optional fields skip validation and are later passed on as null.
				if (InvalidPath(textBoxHomeDirectory.Text))
				{
					errorProvider.SetError(labelHomeDirectory, rm.GetString("InvalidPath"));
					error = true;
				}
			}
			
			// Does script path have any carots or invalid chars?
			
			if (textBoxScriptPath.Text != "")
			{
				// The script path gets only the character check, so a relative value such as
				// "logon.bat" is accepted here, unlike the home directory.
				if (textBoxScriptPath.Text.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
				{
					errorProvider.SetError(labelScriptPath, rm.GetString("InvalidPath"));
					error = true;
				}
			}
			
			if (!error)
			{
				// The account is built only when every check passed, so Create never sees a field
				// rejected above.
				account = new UserAccount();
			
				account.UserName = textBoxUsername.Text;
				account.DomainName = (string) comboBoxDomain.SelectedItem;
				account.Password = textBoxPassword.Text;
				// These flags are combined bitwise and are the same for every account made here.
				account.Flags = UserFlags.Script | UserFlags.NormalAccount | UserFlags.DontExpirePassword; 	
				// Administrator is chosen only when its radio button is checked; any other state
				// gives User.
				account.Privilege = (radioButtonAdministrator.Checked) ? UserPrivilege.Administrator : UserPrivilege.User;

				// Check for filled in fields

				account.HomeDirectory = (textBoxHomeDirectory.Text != "") ? textBoxHomeDirectory.Text : null;
				account.ScripPath = (textBoxScriptPath.Text != "") ? textBoxScriptPath.Text : null;
				account.Comment = (textBoxComment.Text != "") ? textBoxComment.Text : null;							

				// Create account

				try
				{
					// The result fields are assigned after Create, so an exception leaves them
					// unchanged and the catch keeps the dialog open.
					account.Create();	
					userName = textBoxUsername.Text;
					domainName = (string) comboBoxDomain.SelectedItem;
					password = textBoxPassword.Text;
				}
				catch(Exception ex)
				{
					// Joins the resource text and the exception message with a blank line between
					// them.
					string messageText = rm.GetString("CantCreateAccount") + "\n\n" + ex.Message;

					MessageBox.Show(messageText,
						            rm.GetString("CaptionCreateAccount"),						            
						            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					error = true;
				}
			}
			
			// Yes closes the dialog. Setting None keeps the dialog open so the user can correct
			// input or retry.
			this.DialogResult = (error) ? DialogResult.None : DialogResult.Yes;
		}
		
		/// <summary>
		/// OK button lost focus
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>

		private void buttonOK_Leave(object sender, System.EventArgs e)
		{
			// Error icons stay visible until focus leaves the OK button, for example when the user
			// tabs back into a field to correct it.
			ClearErrorProviders();
		}
		#region Windows Forms Designer generated code 

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer puts toolTip and errorProvider in components, so disposing the
			// container releases them as well.
			if( disposing )
			{
				if(components != null)
				{
				  components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.groupBoxUserInformation = new System.Windows.Forms.GroupBox();
			this.radioButtonUser = new System.Windows.Forms.RadioButton();
			this.radioButtonAdministrator = new System.Windows.Forms.RadioButton();
			this.comboBoxDomain = new System.Windows.Forms.ComboBox();
			this.textBoxConfirmPassword = new System.Windows.Forms.TextBox();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.textBoxComment = new System.Windows.Forms.TextBox();
			this.textBoxScriptPath = new System.Windows.Forms.TextBox();
			this.textBoxHomeDirectory = new System.Windows.Forms.TextBox();
			this.textBoxUsername = new System.Windows.Forms.TextBox();
			this.labelScriptPath = new System.Windows.Forms.Label();
			this.labelComment = new System.Windows.Forms.Label();
			this.labelHomeDirectory = new System.Windows.Forms.Label();
			this.labelConfirmPassword = new System.Windows.Forms.Label();
			this.labelPassword = new System.Windows.Forms.Label();
			this.labelDomain = new System.Windows.Forms.Label();
			this.labelUsername = new System.Windows.Forms.Label();
			this.groupBoxInstaller = new System.Windows.Forms.GroupBox();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.groupBoxUserInformation.SuspendLayout();
			this.groupBoxInstaller.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBoxUserInformation
			// 
			this.groupBoxUserInformation.Controls.Add(this.radioButtonUser);
			this.groupBoxUserInformation.Controls.Add(this.radioButtonAdministrator);
			this.groupBoxUserInformation.Controls.Add(this.comboBoxDomain);
			this.groupBoxUserInformation.Controls.Add(this.textBoxConfirmPassword);
			this.groupBoxUserInformation.Controls.Add(this.textBoxPassword);
			this.groupBoxUserInformation.Controls.Add(this.textBoxComment);
			this.groupBoxUserInformation.Controls.Add(this.textBoxScriptPath);
			this.groupBoxUserInformation.Controls.Add(this.textBoxHomeDirectory);
			this.groupBoxUserInformation.Controls.Add(this.textBoxUsername);
			this.groupBoxUserInformation.Controls.Add(this.labelScriptPath);
			this.groupBoxUserInformation.Controls.Add(this.labelComment);
			this.groupBoxUserInformation.Controls.Add(this.labelHomeDirectory);
			this.groupBoxUserInformation.Controls.Add(this.labelConfirmPassword);
			this.groupBoxUserInformation.Controls.Add(this.labelPassword);
			this.groupBoxUserInformation.Controls.Add(this.labelDomain);
			this.groupBoxUserInformation.Controls.Add(this.labelUsername);
			this.groupBoxUserInformation.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxUserInformation.Location = new System.Drawing.Point(0, 0);
			this.groupBoxUserInformation.Name = "groupBoxUserInformation";
			this.groupBoxUserInformation.Size = new System.Drawing.Size(566, 341);
			this.groupBoxUserInformation.TabIndex = 1;
			this.groupBoxUserInformation.TabStop = false;
			this.groupBoxUserInformation.Text = "User Information";
			// 
			// radioButtonUser
			// 
			this.radioButtonUser.AutoSize = true;
			this.radioButtonUser.Location = new System.Drawing.Point(386, 77);
			this.radioButtonUser.Name = "radioButtonUser";
			this.radioButtonUser.Size = new System.Drawing.Size(121, 21);
			this.radioButtonUser.TabIndex = 0;
			this.radioButtonUser.Text = "Standard User";
			this.radioButtonUser.UseVisualStyleBackColor = true;
			this.radioButtonUser.Visible = false;
			// 
			// radioButtonAdministrator
			// 
			this.radioButtonAdministrator.AutoSize = true;
			this.radioButtonAdministrator.Checked = true;
			this.radioButtonAdministrator.Location = new System.Drawing.Point(386, 50);
			this.radioButtonAdministrator.Name = "radioButtonAdministrator";
			this.radioButtonAdministrator.Size = new System.Drawing.Size(112, 21);
			this.radioButtonAdministrator.TabIndex = 0;
			this.radioButtonAdministrator.TabStop = true;
			this.radioButtonAdministrator.Text = "Administrator";
			this.radioButtonAdministrator.UseVisualStyleBackColor = true;
			// 
			// comboBoxDomain
			// 
			this.comboBoxDomain.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxDomain.FormattingEnabled = true;
			this.comboBoxDomain.Location = new System.Drawing.Point(159, 36);
			this.comboBoxDomain.Name = "comboBoxDomain";
			this.comboBoxDomain.Size = new System.Drawing.Size(186, 24);
			this.comboBoxDomain.TabIndex = 1;
			// 
			// textBoxConfirmPassword
			// 
			this.textBoxConfirmPassword.Location = new System.Drawing.Point(159, 118);
			this.textBoxConfirmPassword.Name = "textBoxConfirmPassword";
			this.textBoxConfirmPassword.Size = new System.Drawing.Size(186, 22);
			this.textBoxConfirmPassword.TabIndex = 4;
			this.textBoxConfirmPassword.UseSystemPasswordChar = true;
			this.textBoxConfirmPassword.WordWrap = false;
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(159, 90);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.Size = new System.Drawing.Size(186, 22);
			this.textBoxPassword.TabIndex = 3;
			this.textBoxPassword.UseSystemPasswordChar = true;
			this.textBoxPassword.WordWrap = false;
			// 
			// textBoxComment
			// 
			this.textBoxComment.Location = new System.Drawing.Point(159, 201);
			this.textBoxComment.Name = "textBoxComment";
			this.textBoxComment.Size = new System.Drawing.Size(348, 22);
			this.textBoxComment.TabIndex = 7;
			this.textBoxComment.WordWrap = false;
			// 
			// textBoxScriptPath
			// 
			this.textBoxScriptPath.Location = new System.Drawing.Point(159, 173);
			this.textBoxScriptPath.Name = "textBoxScriptPath";
			this.textBoxScriptPath.Size = new System.Drawing.Size(348, 22);
			this.textBoxScriptPath.TabIndex = 6;
			this.textBoxScriptPath.WordWrap = false;
			// 
			// textBoxHomeDirectory
			// 
			this.textBoxHomeDirectory.Location = new System.Drawing.Point(159, 145);
			this.textBoxHomeDirectory.Name = "textBoxHomeDirectory";
			this.textBoxHomeDirectory.Size = new System.Drawing.Size(348, 22);
			this.textBoxHomeDirectory.TabIndex = 5;
			this.textBoxHomeDirectory.WordWrap = false;
			// 
			// textBoxUsername
			// 
			this.textBoxUsername.Location = new System.Drawing.Point(159, 62);
			this.textBoxUsername.Name = "textBoxUsername";
			this.textBoxUsername.Size = new System.Drawing.Size(186, 22);
			this.textBoxUsername.TabIndex = 2;
			this.textBoxUsername.WordWrap = false;
			// 
			// labelScriptPath
			// 
			this.labelScriptPath.AutoSize = true;
			this.labelScriptPath.Location = new System.Drawing.Point(76, 173);
			this.labelScriptPath.Name = "labelScriptPath";
			this.labelScriptPath.Size = new System.Drawing.Size(77, 17);
			this.labelScriptPath.TabIndex = 0;
			this.labelScriptPath.Text = "Script Path";
			// 
			// labelComment
			// 
			this.labelComment.AutoSize = true;
			this.labelComment.Location = new System.Drawing.Point(86, 201);
			this.labelComment.Name = "labelComment";
			this.labelComment.Size = new System.Drawing.Size(67, 17);
			this.labelComment.TabIndex = 0;
			this.labelComment.Text = "Comment";
			// 
			// labelHomeDirectory
			// 
			this.labelHomeDirectory.AutoSize = true;
			this.labelHomeDirectory.Location = new System.Drawing.Point(47, 145);
			this.labelHomeDirectory.Name = "labelHomeDirectory";
			this.labelHomeDirectory.Size = new System.Drawing.Size(106, 17);
			this.labelHomeDirectory.TabIndex = 0;
			this.labelHomeDirectory.Text = "Home Directory";
			// 
			// labelConfirmPassword
			// 
			this.labelConfirmPassword.AutoSize = true;
			this.labelConfirmPassword.Location = new System.Drawing.Point(32, 118);
			this.labelConfirmPassword.Name = "labelConfirmPassword";
			this.labelConfirmPassword.Size = new System.Drawing.Size(121, 17);
			this.labelConfirmPassword.TabIndex = 0;
			this.labelConfirmPassword.Text = "Confirm Password";
			// 
			// labelPassword
			// 
			this.labelPassword.AutoSize = true;
			this.labelPassword.Location = new System.Drawing.Point(84, 90);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size(69, 17);
			this.labelPassword.TabIndex = 0;
			this.labelPassword.Text = "Password";
			// 
			// labelDomain
			// 
			this.labelDomain.AutoSize = true;
			this.labelDomain.Location = new System.Drawing.Point(97, 39);
			this.labelDomain.Name = "labelDomain";
			this.labelDomain.Size = new System.Drawing.Size(56, 17);
			this.labelDomain.TabIndex = 0;
			this.labelDomain.Text = "Domain";
			// 
			// labelUsername
			// 
			this.labelUsername.AutoSize = true;
			this.labelUsername.Location = new System.Drawing.Point(80, 62);
			this.labelUsername.Name = "labelUsername";
			this.labelUsername.Size = new System.Drawing.Size(73, 17);
			this.labelUsername.TabIndex = 0;
			this.labelUsername.Text = "Username";
			// 
			// groupBoxInstaller
			// 
			this.groupBoxInstaller.Controls.Add(this.buttonCancel);
			this.groupBoxInstaller.Controls.Add(this.buttonOK);
			this.groupBoxInstaller.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.groupBoxInstaller.ForeColor = System.Drawing.SystemColors.ControlText;
			this.groupBoxInstaller.Location = new System.Drawing.Point(0, 273);
			this.groupBoxInstaller.Name = "groupBoxInstaller";
			this.groupBoxInstaller.Size = new System.Drawing.Size(566, 68);
			this.groupBoxInstaller.TabIndex = 2;
			this.groupBoxInstaller.TabStop = false;
			this.groupBoxInstaller.Text = "Installer";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.No;
			this.buttonCancel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonCancel.Location = new System.Drawing.Point(453, 25);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(87, 31);
			this.buttonCancel.TabIndex = 9;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// buttonOK
			// 
			this.buttonOK.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonOK.Location = new System.Drawing.Point(360, 25);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(87, 31);
			this.buttonOK.TabIndex = 8;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			this.buttonOK.Leave += new System.EventHandler(this.buttonOK_Leave);
			// 
			// toolTip
			// 
			this.toolTip.IsBalloon = true;
			this.toolTip.SetToolTip(this.comboBoxDomain, "Select either the local machine or domain name.");
			this.toolTip.SetToolTip(this.textBoxUsername, "Please enter a user name (no domain prefix).");
			this.toolTip.SetToolTip(this.textBoxPassword, "Please enter a secure password.");
			this.toolTip.SetToolTip(this.textBoxConfirmPassword, "Please confirm the password entered above.");
			this.toolTip.SetToolTip(this.textBoxHomeDirectory, "Enter the user\'s home directory.  May leave blank.");
			this.toolTip.SetToolTip(this.textBoxScriptPath, "Please enter the user\'s logon script path.  May leave blank.");
			this.toolTip.SetToolTip(this.textBoxComment, "Please enter a comment about the user.  May leave blank.");
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// FormNewUser
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Gainsboro;
			this.ClientSize = new System.Drawing.Size(566, 341);
			this.ControlBox = false;
			this.Controls.Add(this.groupBoxInstaller);
			this.Controls.Add(this.groupBoxUserInformation);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Name = "FormNewUser";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "New User Information";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.FormNewUser_Load);
			this.groupBoxUserInformation.ResumeLayout(false);
			this.groupBoxUserInformation.PerformLayout();
			this.groupBoxInstaller.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

	}
}
