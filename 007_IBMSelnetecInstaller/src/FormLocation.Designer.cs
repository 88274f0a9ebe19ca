namespace IBM.Selnetec.Installer
{
    partial class FormLocation
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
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
			this.labelChoose = new System.Windows.Forms.Label();
			this.labelSelectFolder = new System.Windows.Forms.Label();
			this.labelInstallFolder = new System.Windows.Forms.Label();
			this.labelDescription = new System.Windows.Forms.Label();
			this.groupBoxMain = new System.Windows.Forms.GroupBox();
			this.DestFolderTextBox = new System.Windows.Forms.TextBox();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			this.panelTop.SuspendLayout();
			this.groupBoxBottom.SuspendLayout();
			this.groupBoxMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.SuspendLayout();
			// 
			// panelTop
			// 
			this.panelTop.Controls.Add(this.labelSelectFolder);
			this.panelTop.Controls.Add(this.labelChoose);
			this.panelTop.Controls.SetChildIndex(this.labelChoose, 0);
			this.panelTop.Controls.SetChildIndex(this.labelSelectFolder, 0);
			// 
			// labelChoose
			// 
			this.labelChoose.AutoSize = true;
			this.labelChoose.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelChoose.Location = new System.Drawing.Point(43, 10);
			this.labelChoose.Name = "labelChoose";
			this.labelChoose.Size = new System.Drawing.Size(216, 17);
			this.labelChoose.TabIndex = 1;
			this.labelChoose.Text = "Choose Destination Location";
			// 
			// labelSelectFolder
			// 
			this.labelSelectFolder.AutoSize = true;
			this.labelSelectFolder.Location = new System.Drawing.Point(57, 30);
			this.labelSelectFolder.Name = "labelSelectFolder";
			this.labelSelectFolder.Size = new System.Drawing.Size(263, 17);
			this.labelSelectFolder.TabIndex = 1;
			this.labelSelectFolder.Text = "Select folder where setup will install files.";
			// 
			// labelInstallFolder
			// 
			this.labelInstallFolder.AutoSize = true;
			this.labelInstallFolder.Location = new System.Drawing.Point(57, 76);
			this.labelInstallFolder.Name = "labelInstallFolder";
			this.labelInstallFolder.Size = new System.Drawing.Size(0, 17);
			this.labelInstallFolder.TabIndex = 1;
			// 
			// labelDescription
			// 
			this.labelDescription.Location = new System.Drawing.Point(57, 118);
			this.labelDescription.Name = "labelDescription";
			this.labelDescription.Size = new System.Drawing.Size(518, 39);
			this.labelDescription.TabIndex = 1;
			this.labelDescription.Text = "To install to this folder, click Next.  To install to a different folder, click B" +
    "rowse and select another folder.";
			// 
			// groupBoxMain
			// 
			this.groupBoxMain.Controls.Add(this.DestFolderTextBox);
			this.groupBoxMain.Controls.Add(this.buttonBrowse);
			this.groupBoxMain.Location = new System.Drawing.Point(60, 234);
			this.groupBoxMain.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.groupBoxMain.Name = "groupBoxMain";
			this.groupBoxMain.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.groupBoxMain.Size = new System.Drawing.Size(556, 85);
			this.groupBoxMain.TabIndex = 2;
			this.groupBoxMain.TabStop = false;
			this.groupBoxMain.Text = "Destination Folder";
			// 
			// buttonNext
			this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
			this.buttonNext.Leave += new System.EventHandler(this.buttonNext_Leave);
			// 
			// DestFolderTextBox
			// 
			this.DestFolderTextBox.Location = new System.Drawing.Point(6, 38);
			this.DestFolderTextBox.Name = "DestFolderTextBox";
			this.DestFolderTextBox.Size = new System.Drawing.Size(443, 22);
			this.DestFolderTextBox.TabIndex = 5;
			// 
			// buttonBrowse
			// 
			this.buttonBrowse.Location = new System.Drawing.Point(455, 34);
			this.buttonBrowse.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.Size = new System.Drawing.Size(87, 31);
			this.buttonBrowse.TabIndex = 4;
			this.buttonBrowse.Text = "Browse";
			this.buttonBrowse.UseVisualStyleBackColor = true;
			this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
			// 
			// folderBrowserDialog
			// 
			this.folderBrowserDialog.Description = "Please select the installation folder.";
			this.folderBrowserDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			// 
			// FormLocation
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.ClientSize = new System.Drawing.Size(674, 392);
			this.Controls.Add(this.labelInstallFolder);
			this.Controls.Add(this.groupBoxMain);
			this.Controls.Add(this.labelDescription);
			this.Name = "FormLocation";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.Controls.SetChildIndex(this.labelDescription, 0);
			this.Controls.SetChildIndex(this.groupBoxMain, 0);
			this.Controls.SetChildIndex(this.labelInstallFolder, 0);
			this.Controls.SetChildIndex(this.panelTop, 0);
			this.Controls.SetChildIndex(this.groupBoxBottom, 0);
			this.panelTop.ResumeLayout(false);
			this.panelTop.PerformLayout();
			this.groupBoxBottom.ResumeLayout(false);
			this.groupBoxMain.ResumeLayout(false);
			this.groupBoxMain.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelChoose;
        private System.Windows.Forms.Label labelSelectFolder;
        private System.Windows.Forms.Label labelInstallFolder;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.GroupBox groupBoxMain;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        private System.Windows.Forms.TextBox DestFolderTextBox;
        private System.Windows.Forms.ErrorProvider errorProvider1;
    }
}
