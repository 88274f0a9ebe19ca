/*
 * Lets the user pick the account that services will run under: Local System, Local Service,
 * Network Service, or a custom account typed in, picked from a browsed list, or created through
 * FormNewUser. The private userName and password fields are the shared state. The radio-button
 * CheckedChanged handlers and the text-box TextChanged handlers keep those fields in step with the
 * controls, and the caller reads them back through UserName and Password after the dialog returns.
 * buttonNext_Click validates only the custom choice: first for empty or mismatched fields, then
 * through ServiceCredentialChecker. It sets DialogResult to Yes only when every check passes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.ServiceProcess;

using IBM.Selnetec.BaseForms;
using IBM.Selnetec.Interop;

namespace IBM.Selnetec.Installer
{
    public class FormUserAccount : FormBase
    {
        /// <summary>
        /// Supplies the localized strings for the validation messages and for the warning shown
        /// when domain accounts cannot be listed.
        /// </summary>
        private ResourceManager rm;

        /// <summary>
        /// Holds the current account choice: null for Local System, a fixed NT AUTHORITY name for
        /// either service account, or whatever textBoxAccount holds for a custom account.
        /// </summary>
        private string userName = null;
        /// <summary>
        /// Null for the three built-in accounts; otherwise mirrors textBoxPassword. The
        /// confirmation box is never copied here, only compared in buttonNext_Click.
        /// </summary>
        private string password = null;
        /// <summary>
        /// Lists the privilege levels an account must have to appear in the browse list, and
        /// decides which account types FormNewUser offers. The constructor defaults it to
        /// Administrator, User and Guest, and UserTypes replaces the whole array.
        /// </summary>
        private UserPrivilege[] userFilter;
        private System.Windows.Forms.ListView listViewAccounts;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ColumnHeader columnHeaderUser;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.ColumnHeader columnHeaderComment;
        private System.Windows.Forms.GroupBox groupBox;
        private System.Windows.Forms.Label labelConfirmPassword;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.Label labelAccount;
        private System.Windows.Forms.TextBox textBoxConfirmPassword;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.TextBox textBoxAccount;
        private System.Windows.Forms.RadioButton radioButtonCustomAccount;
        private System.Windows.Forms.RadioButton radioButtonLocalSystem;
        private System.Windows.Forms.Button buttonNew;
        private System.Windows.Forms.Label labelPlease;
        private System.Windows.Forms.Label labelServiceAccount;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.RadioButton radioButtonNetworkService;
        private System.Windows.Forms.RadioButton radioButtonLocalService;
        private System.Windows.Forms.ToolTip toolTip;

        public FormUserAccount()
        {
            InitializeComponent();

            // The base name must match the embedded resource set's full name, or the later
            // GetString calls throw MissingManifestResourceException.
            rm = new ResourceManager("IBM.Selnetec.Installer.Properties.Resources", Assembly.GetAssembly(typeof(FormUserAccount)));

            userFilter = new UserPrivilege[] { UserPrivilege.Administrator, UserPrivilege.User, UserPrivilege.Guest };
        }

        /// <summary>
        /// Qualifies a bare or dot-prefixed name with the machine name: "svc" becomes "HOST\svc"
        /// and ".\svc" becomes "HOST\svc". "DOM\svc" and "NT AUTHORITY\LocalService" come back
        /// unchanged, and null (Local System) stays null.
        /// </summary>
        public string UserName
        {
            get
            {
                if (this.userName != null)
                {
                    if (userName.IndexOf('\\') < 0)
                        return Environment.MachineName + @"\" + userName;
                    else if (userName.Split('\\')[0] == ".")
                        return Environment.MachineName + @"\" + userName.Split('\\')[1];
                    else
                        return userName;
                }
                else
                    return this.userName;
            }
            set
            {
                this.userName = value;
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }

        /// <summary>
        /// Write-only; set it before the user presses Browse or New, because both read userFilter
        /// at click time.
        /// </summary>
        public UserPrivilege[] UserTypes
        {
            set
            {
                userFilter = value;
            }
        }

        public bool LocalSystemEnabled
        {
            set
            {
                radioButtonLocalSystem.Enabled = value;
            }
        }

        /// <summary>
        /// Setting Checked raises the radio button's CheckedChanged handler, so these setters also
        /// rewrite userName and password. Checking one auto-check radio button in groupBox also
        /// clears the others.
        /// </summary>
        public bool LocalSystemSelected
        {
            set
            {
                radioButtonLocalSystem.Checked = value;
            }
        }

        public bool LocalServiceEnabled
        {
            set
            {
                radioButtonLocalService.Enabled = value;
            }
        }

        public bool LocalServiceSelected
        {
            set
            {
                radioButtonLocalService.Checked = value;
            }
        }

        public bool NetworkServiceEnabled
        {
            set
            {
                radioButtonNetworkService.Enabled = value;
            }
        }

        public bool NetworkServiceChecked
        {
            set
            {
                radioButtonNetworkService.Checked = value;
            }
        }

        public bool CustomAccountEnabled
        {
            set
            {
                radioButtonCustomAccount.Enabled = value;
            }
        }

        public bool CustomAccountChecked
        {
            set
            {
                radioButtonCustomAccount.Checked = value;
            }
        }

        /// <summary>
        /// Empty text removes the ErrorProvider icon from each of the three labels that validation
        /// can mark.
        /// </summary>
        private void ClearErrorProviders()
        {
            this.errorProvider.SetError(labelAccount, "");
            this.errorProvider.SetError(labelPassword, "");
            this.errorProvider.SetError(labelConfirmPassword, "");
        }

        /// <summary>
        /// Refill the custom fields only when that option is chosen. Assigning the text boxes
        /// raises TextChanged, which writes the same values back.
        /// </summary>
        private void FormUserAccount_Load(object sender, EventArgs e)
        {
            this.ClearErrorProviders();

            if (radioButtonCustomAccount.Checked)
            {
                this.textBoxAccount.Text = this.userName;
                this.textBoxPassword.Text = this.password;
                this.textBoxConfirmPassword.Text = this.password;
            }
        }

        /// <summary>
        /// Enables the custom-account inputs and list only while this option is selected. On
        /// selection it copies the text already in the boxes back into the fields, because the
        /// other options overwrite them while they are chosen.
        /// </summary>
        private void radioButtonCustomAccount_CheckedChanged(object sender, EventArgs e)
        {
            if (this.radioButtonCustomAccount.Checked)
            {
                buttonBrowse.Enabled = true;
                buttonNew.Enabled = true;
                labelAccount.Enabled = true;
                labelPassword.Enabled = true;
                labelConfirmPassword.Enabled = true;
                textBoxAccount.Enabled = true;
                textBoxPassword.Enabled = true;
                textBoxConfirmPassword.Enabled = true;
                listViewAccounts.Enabled = true;

                this.userName = this.textBoxAccount.Text;
                this.password = this.textBoxPassword.Text;
            }
            else
            {
                buttonBrowse.Enabled = false;
                buttonNew.Enabled = false;
                labelAccount.Enabled = false;
                labelPassword.Enabled = false;
                labelConfirmPassword.Enabled = false;
                textBoxAccount.Enabled = false;
                textBoxPassword.Enabled = false;
                textBoxConfirmPassword.Enabled = false;
                listViewAccounts.Enabled = false;
            }
        }

        private void radioButtonLocalSystem_CheckedChanged(object sender, EventArgs e)
        {
            if (this.radioButtonLocalSystem.Checked)
            {
                // Null user and password are how the caller sees the Local System choice; UserName
                // also returns null in this case.
                this.userName = null;
                this.password = null;
            }
        }

        private void radioButtonLocalService_CheckedChanged(object sender, EventArgs e)
        {
            if (this.radioButtonLocalService.Checked)
            {
                // The name contains a backslash, so the UserName getter returns it unchanged; no
                // password is stored for this choice.
                this.userName = @"NT AUTHORITY\LocalService";
                this.password = null;
            }
        }

        private void radioButtonNetworkService_CheckedChanged(object sender, EventArgs e)
        {
            if (this.radioButtonNetworkService.Checked)
            {
                this.userName = @"NT AUTHORITY\NetworkService";
                this.password = null;
            }
        }

        /// <summary>
        /// All three field checks run before deciding, so every problem is flagged at once. The
        /// credential lookup runs only when they all pass.
        /// </summary>
        private void buttonNext_Click(object sender, EventArgs e)
        {
            bool errorOccurred = false;

            if (radioButtonCustomAccount.Checked)
            {
                if (textBoxAccount.Text == "")
                {
                    errorProvider.SetError(labelAccount, rm.GetString("MissingAccount"));
                    errorOccurred = true;
                }

                if (textBoxPassword.Text == "")
                {
                    errorProvider.SetError(labelPassword, rm.GetString("MissingPassword"));
                    errorOccurred = true;
                }

                if (textBoxConfirmPassword.Text != textBoxPassword.Text)
                {
                    errorProvider.SetError(labelConfirmPassword, rm.GetString("PasswordMismatch"));
                    errorOccurred = true;
                }

                if (!errorOccurred)
                {
                    if (isInsufficientAccount())
                    {
                        errorOccurred = true;
                    }
                }

                // DialogResult.None keeps a modal form open so the user can correct the inputs;
                // Yes closes it.
                this.DialogResult = errorOccurred ? DialogResult.None : DialogResult.Yes;
            }
            else
                this.DialogResult = DialogResult.Yes;
        }

        /// <summary>
        /// Returns true when the account cannot be used, after setting the matching ErrorProvider
        /// message. The existence check runs first and receives userDomainName by ref, so the
        /// checker may replace it. The resulting value is what validateCredential gets, and the
        /// password is tested only after the lookup succeeds.
        /// </summary>
        private bool isInsufficientAccount()
        {
            bool errorOccurred = false;

            ServiceCredentialChecker s = new ServiceCredentialChecker();
            // The checker gets its own Administrator-only filter; userFilter is not consulted in
            // this method.
            s.UserTypes = new UserPrivilege[] { UserPrivilege.Administrator };
            string userDomainName = "domain";
            
            //Perform all checks for credential validation
            this.Cursor = Cursors.WaitCursor;
            if (!errorOccurred && !s.isUserExists(this.textBoxAccount.Text, ref userDomainName))
            {
                errorProvider.SetError(labelAccount, "The provided user either does not exist or has insufficient privileges in the local system or domain");
                errorOccurred = true;
            }
            this.Cursor = Cursors.Default;

            if (!errorOccurred && !s.validateCredential(this.textBoxAccount.Text, this.textBoxPassword.Text, userDomainName))
            {
                errorProvider.SetError(labelPassword, "Password is incorrect");
                errorOccurred = true;
            }
            return errorOccurred;
        }

        /// <summary>
        /// Removes the icons left by a rejected Next click once focus moves off the button, so they
        /// do not linger while the user edits.
        /// </summary>
        private void buttonNext_Leave(object sender, EventArgs e)
        {
            ClearErrorProviders();
        }

        /// <summary>
        /// Keeps userName in step with the box, including text set by a list selection, by New, or
        /// by the Load handler.
        /// </summary>
        private void textBoxAccount_TextChanged(object sender, EventArgs e)
        {
            this.userName = this.textBoxAccount.Text;
        }

        private void textBoxPassword_TextChanged(object sender, EventArgs e)
        {
            this.password = this.textBoxPassword.Text;
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            // Clear the listview
            listViewAccounts.Items.Clear();

            // Get the array of local accounts
            UserAccount[] list = UserAccount.GetLocalAccounts();
            ListViewItem item;

            for (int i = 0; i < list.Length; i++)
            {
                for (int j = 0; j < userFilter.Length; j++)
                {
                    if (list[i].Privilege == userFilter[j])
                    {
                        item = new ListViewItem(list[i].UserName);
                        item.SubItems.Add(list[i].Comment);
                        listViewAccounts.Items.Add(item);
                        break;
                    }
                }
            }

            // Only the domain lookup is guarded. A failure shows a warning with the exception
            // message and keeps the local accounts already listed.
            try
            {
                // Next get the array of domain accounts
                list = UserAccount.GetDomainAccounts();

                for (int i = 0; i < list.Length; i++)
                {
                    for (int j = 0; j < userFilter.Length; j++)
                    {
                        if (list[i].Privilege == userFilter[j])
                        {
                            item = new ListViewItem(list[i].DomainName + "\\" + list[i].UserName);
                            item.SubItems.Add(list[i].Comment);
                            listViewAccounts.Items.Add(item);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string message = rm.GetString("ErrorDomainAccounts");
                string caption = rm.GetString("CaptionDomainAccounts");
                message += "\n\n" + ex.Message;
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// MultiSelect is off, so at most one item is selected. Copying its text into
        /// textBoxAccount also updates userName through TextChanged, while the password boxes are
        /// left for the user to fill.
        /// </summary>
        private void listViewAccounts_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listViewAccounts.SelectedItems.Count > 0)
            {
                ListViewItem item = this.listViewAccounts.SelectedItems[0];
                textBoxAccount.Text = item.Text;
            }
        }

        /// <summary>
        /// Offers the Administrator and User types in FormNewUser only when userFilter contains
        /// them; Guest is never offered.
        /// </summary>
        private void buttonNew_Click(object sender, EventArgs e)
        {
            FormNewUser fnu = new FormNewUser();
            fnu.AdministratorEnabled = false;
            fnu.UserEnabled = false;

            for (int i = 0; i < userFilter.Length; i++)
            {
                if (userFilter[i] == UserPrivilege.Administrator)
                    fnu.AdministratorEnabled = true;

                if (userFilter[i] == UserPrivilege.User)
                    fnu.UserEnabled = true;
            }

            DialogResult rc = fnu.ShowDialog();

            if (rc == DialogResult.Yes)
            {
                // The comparison ignores case. An account created on this machine is entered bare,
                // and UserName later qualifies it; any other domain is prefixed. Browse is then
                // re-run so the new account appears in the list.
                if (fnu.DomainName.ToUpper() != Environment.MachineName.ToUpper())
                    textBoxAccount.Text = fnu.DomainName + "\\" + fnu.UserName;
                else
                    textBoxAccount.Text = fnu.UserName;

                textBoxPassword.Text = fnu.Password;
                textBoxConfirmPassword.Text = fnu.Password;
                buttonBrowse.PerformClick();
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components owns the ErrorProvider and ToolTip created in InitializeComponent, so
            // disposing it releases both.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.listViewAccounts = new System.Windows.Forms.ListView();
            this.columnHeaderUser = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderComment = new System.Windows.Forms.ColumnHeader();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.groupBox = new System.Windows.Forms.GroupBox();
            this.labelConfirmPassword = new System.Windows.Forms.Label();
            this.labelPassword = new System.Windows.Forms.Label();
            this.labelAccount = new System.Windows.Forms.Label();
            this.textBoxConfirmPassword = new System.Windows.Forms.TextBox();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.textBoxAccount = new System.Windows.Forms.TextBox();
            this.radioButtonNetworkService = new System.Windows.Forms.RadioButton();
            this.radioButtonLocalService = new System.Windows.Forms.RadioButton();
            this.radioButtonCustomAccount = new System.Windows.Forms.RadioButton();
            this.radioButtonLocalSystem = new System.Windows.Forms.RadioButton();
            this.buttonNew = new System.Windows.Forms.Button();
            this.labelServiceAccount = new System.Windows.Forms.Label();
            this.labelPlease = new System.Windows.Forms.Label();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.panelTop.SuspendLayout();
            this.groupBoxBottom.SuspendLayout();
            this.groupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.labelPlease);
            this.panelTop.Controls.Add(this.labelServiceAccount);
            this.panelTop.Controls.SetChildIndex(this.labelServiceAccount, 0);
            this.panelTop.Controls.SetChildIndex(this.labelPlease, 0);
            // 
            // buttonCancel
            // 
            this.buttonCancel.TabIndex = 6;
            // 
            // buttonNext
            // 
            this.buttonNext.TabIndex = 4;
            this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
            this.buttonNext.Leave += new System.EventHandler(this.buttonNext_Leave);
            // 
            // buttonBack
            // 
            this.buttonBack.TabIndex = 5;
            // 
            // groupBoxBottom
            // 
            this.groupBoxBottom.Location = new System.Drawing.Point(0, 353);
            // 
            // listViewAccounts
            // 
            this.listViewAccounts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderUser,
            this.columnHeaderComment});
            this.listViewAccounts.Enabled = false;
            this.listViewAccounts.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewAccounts.Location = new System.Drawing.Point(12, 65);
            this.listViewAccounts.MultiSelect = false;
            this.listViewAccounts.Name = "listViewAccounts";
            this.listViewAccounts.Size = new System.Drawing.Size(549, 141);
            this.listViewAccounts.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listViewAccounts.TabIndex = 0;
            this.listViewAccounts.UseCompatibleStateImageBehavior = false;
            this.listViewAccounts.View = System.Windows.Forms.View.Details;
            this.listViewAccounts.SelectedIndexChanged += new System.EventHandler(this.listViewAccounts_SelectedIndexChanged);
            // 
            // columnHeaderUser
            // 
            this.columnHeaderUser.Text = "User";
            this.columnHeaderUser.Width = 150;
            // 
            // columnHeaderComment
            // 
            this.columnHeaderComment.Text = "Comment";
            this.columnHeaderComment.Width = 400;
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Enabled = false;
            this.buttonBrowse.Location = new System.Drawing.Point(574, 65);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(87, 31);
            this.buttonBrowse.TabIndex = 0;
            this.buttonBrowse.Text = "Browse";
            this.toolTip.SetToolTip(this.buttonBrowse, "Gets a listing of the available Administrative accounts on the system.");
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // groupBox
            // 
            this.groupBox.Controls.Add(this.labelConfirmPassword);
            this.groupBox.Controls.Add(this.labelPassword);
            this.groupBox.Controls.Add(this.labelAccount);
            this.groupBox.Controls.Add(this.textBoxConfirmPassword);
            this.groupBox.Controls.Add(this.textBoxPassword);
            this.groupBox.Controls.Add(this.textBoxAccount);
            this.groupBox.Controls.Add(this.radioButtonNetworkService);
            this.groupBox.Controls.Add(this.radioButtonLocalService);
            this.groupBox.Controls.Add(this.radioButtonCustomAccount);
            this.groupBox.Controls.Add(this.radioButtonLocalSystem);
            this.groupBox.Location = new System.Drawing.Point(12, 212);
            this.groupBox.Name = "groupBox";
            this.groupBox.Size = new System.Drawing.Size(549, 131);
            this.groupBox.TabIndex = 4;
            this.groupBox.TabStop = false;
            this.groupBox.Text = "User Account For Services";
            // 
            // labelConfirmPassword
            // 
            this.labelConfirmPassword.AutoSize = true;
            this.labelConfirmPassword.Enabled = false;
            this.errorProvider.SetIconAlignment(this.labelConfirmPassword, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.errorProvider.SetIconPadding(this.labelConfirmPassword, 5);
            this.labelConfirmPassword.Location = new System.Drawing.Point(192, 87);
            this.labelConfirmPassword.Name = "labelConfirmPassword";
            this.labelConfirmPassword.Size = new System.Drawing.Size(121, 17);
            this.labelConfirmPassword.TabIndex = 2;
            this.labelConfirmPassword.Text = "Confirm Password";
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Enabled = false;
            this.errorProvider.SetIconAlignment(this.labelPassword, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.errorProvider.SetIconPadding(this.labelPassword, 5);
            this.labelPassword.Location = new System.Drawing.Point(244, 59);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(69, 17);
            this.labelPassword.TabIndex = 2;
            this.labelPassword.Text = "Password";
            // 
            // labelAccount
            // 
            this.labelAccount.AutoSize = true;
            this.labelAccount.Enabled = false;
            this.errorProvider.SetIconAlignment(this.labelAccount, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.errorProvider.SetIconPadding(this.labelAccount, 5);
            this.labelAccount.Location = new System.Drawing.Point(223, 31);
            this.labelAccount.Name = "labelAccount";
            this.labelAccount.Size = new System.Drawing.Size(90, 17);
            this.labelAccount.TabIndex = 2;
            this.labelAccount.Text = "Domain\\User";
            // 
            // textBoxConfirmPassword
            // 
            this.textBoxConfirmPassword.Enabled = false;
            this.textBoxConfirmPassword.Location = new System.Drawing.Point(319, 87);
            this.textBoxConfirmPassword.Name = "textBoxConfirmPassword";
            this.textBoxConfirmPassword.PasswordChar = '*';
            this.textBoxConfirmPassword.Size = new System.Drawing.Size(210, 22);
            this.textBoxConfirmPassword.TabIndex = 3;
            this.textBoxConfirmPassword.UseSystemPasswordChar = true;
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Enabled = false;
            this.textBoxPassword.Location = new System.Drawing.Point(319, 59);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(210, 22);
            this.textBoxPassword.TabIndex = 2;
            this.textBoxPassword.UseSystemPasswordChar = true;
            this.textBoxPassword.TextChanged += new System.EventHandler(this.textBoxPassword_TextChanged);
            // 
            // textBoxAccount
            // 
            this.textBoxAccount.Enabled = false;
            this.textBoxAccount.Location = new System.Drawing.Point(319, 31);
            this.textBoxAccount.Name = "textBoxAccount";
            this.textBoxAccount.Size = new System.Drawing.Size(210, 22);
            this.textBoxAccount.TabIndex = 1;
            this.textBoxAccount.TextChanged += new System.EventHandler(this.textBoxAccount_TextChanged);
            // 
            // radioButtonNetworkService
            // 
            this.radioButtonNetworkService.AutoSize = true;
            this.radioButtonNetworkService.Location = new System.Drawing.Point(6, 80);
            this.radioButtonNetworkService.Name = "radioButtonNetworkService";
            this.radioButtonNetworkService.Size = new System.Drawing.Size(131, 21);
            this.radioButtonNetworkService.TabIndex = 0;
            this.radioButtonNetworkService.Text = "Network Service";
            this.toolTip.SetToolTip(this.radioButtonNetworkService, "A system account tht presents credentials to the network.");
            this.radioButtonNetworkService.UseVisualStyleBackColor = true;
            this.radioButtonNetworkService.CheckedChanged += new System.EventHandler(this.radioButtonNetworkService_CheckedChanged);
            // 
            // radioButtonLocalService
            // 
            this.radioButtonLocalService.AutoSize = true;
            this.radioButtonLocalService.Location = new System.Drawing.Point(6, 55);
            this.radioButtonLocalService.Name = "radioButtonLocalService";
            this.radioButtonLocalService.Size = new System.Drawing.Size(114, 21);
            this.radioButtonLocalService.TabIndex = 0;
            this.radioButtonLocalService.Text = "Local Service";
            this.toolTip.SetToolTip(this.radioButtonLocalService, "A system account with only the required privileges enabled.");
            this.radioButtonLocalService.UseVisualStyleBackColor = true;
            this.radioButtonLocalService.CheckedChanged += new System.EventHandler(this.radioButtonLocalService_CheckedChanged);
            // 
            // radioButtonCustomAccount
            // 
            this.radioButtonCustomAccount.AutoSize = true;
            this.radioButtonCustomAccount.Location = new System.Drawing.Point(6, 104);
            this.radioButtonCustomAccount.Name = "radioButtonCustomAccount";
            this.radioButtonCustomAccount.Size = new System.Drawing.Size(131, 21);
            this.radioButtonCustomAccount.TabIndex = 0;
            this.radioButtonCustomAccount.Text = "Custom Account";
            this.toolTip.SetToolTip(this.radioButtonCustomAccount, "A custom account based on a valid username and password.");
            this.radioButtonCustomAccount.UseVisualStyleBackColor = true;
            this.radioButtonCustomAccount.CheckedChanged += new System.EventHandler(this.radioButtonCustomAccount_CheckedChanged);
            // 
            // radioButtonLocalSystem
            // 
            this.radioButtonLocalSystem.AutoSize = true;
            this.radioButtonLocalSystem.Checked = true;
            this.radioButtonLocalSystem.Location = new System.Drawing.Point(6, 31);
            this.radioButtonLocalSystem.Name = "radioButtonLocalSystem";
            this.radioButtonLocalSystem.Size = new System.Drawing.Size(113, 21);
            this.radioButtonLocalSystem.TabIndex = 0;
            this.radioButtonLocalSystem.TabStop = true;
            this.radioButtonLocalSystem.Text = "Local System";
            this.toolTip.SetToolTip(this.radioButtonLocalSystem, "A system account with all privileges enabled.");
            this.radioButtonLocalSystem.UseVisualStyleBackColor = true;
            this.radioButtonLocalSystem.CheckedChanged += new System.EventHandler(this.radioButtonLocalSystem_CheckedChanged);
            // 
            // buttonNew
            // 
            this.buttonNew.Enabled = false;
            this.buttonNew.Location = new System.Drawing.Point(574, 102);
            this.buttonNew.Name = "buttonNew";
            this.buttonNew.Size = new System.Drawing.Size(87, 31);
            this.buttonNew.TabIndex = 0;
            this.buttonNew.Text = "New";
            this.toolTip.SetToolTip(this.buttonNew, "Create a new Administrative user for use as the custom account.");
            this.buttonNew.UseVisualStyleBackColor = true;
            this.buttonNew.Click += new System.EventHandler(this.buttonNew_Click);
            // 
            // labelServiceAccount
            // 
            this.labelServiceAccount.AutoSize = true;
            this.labelServiceAccount.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelServiceAccount.Location = new System.Drawing.Point(27, 9);
            this.labelServiceAccount.Name = "labelServiceAccount";
            this.labelServiceAccount.Size = new System.Drawing.Size(133, 17);
            this.labelServiceAccount.TabIndex = 1;
            this.labelServiceAccount.Text = "Services Account";
            // 
            // labelPlease
            // 
            this.labelPlease.AutoSize = true;
            this.labelPlease.Location = new System.Drawing.Point(48, 26);
            this.labelPlease.Name = "labelPlease";
            this.labelPlease.Size = new System.Drawing.Size(366, 17);
            this.labelPlease.TabIndex = 2;
            this.labelPlease.Text = "Please choose which account the services will run under.";
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // toolTip
            // 
            this.toolTip.IsBalloon = true;
            // 
            // FormUserAccount
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(674, 421);
            this.Controls.Add(this.groupBox);
            this.Controls.Add(this.buttonNew);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.listViewAccounts);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Name = "FormUserAccount";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FormUserAccount";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.FormUserAccount_Load);
            this.Controls.SetChildIndex(this.listViewAccounts, 0);
            this.Controls.SetChildIndex(this.buttonBrowse, 0);
            this.Controls.SetChildIndex(this.buttonNew, 0);
            this.Controls.SetChildIndex(this.groupBox, 0);
            this.Controls.SetChildIndex(this.panelTop, 0);
            this.Controls.SetChildIndex(this.groupBoxBottom, 0);
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            this.groupBoxBottom.ResumeLayout(false);
            this.groupBox.ResumeLayout(false);
            this.groupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
