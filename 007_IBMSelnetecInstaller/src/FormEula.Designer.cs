namespace IBM.Selnetec.Installer
{
    partial class FormEula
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
			this.panelMain = new System.Windows.Forms.Panel();
			this.LanguageComboBox = new System.Windows.Forms.ComboBox();
			this.buttonPrint = new System.Windows.Forms.Button();
			this.radioButtonDecline = new System.Windows.Forms.RadioButton();
			this.radioButtonAccept = new System.Windows.Forms.RadioButton();
			this.textBoxEula = new System.Windows.Forms.TextBox();
			this.labelLicense = new System.Windows.Forms.Label();
			this.printDialog = new System.Windows.Forms.PrintDialog();
			this.panelTop.SuspendLayout();
			this.groupBoxBottom.SuspendLayout();
			this.panelMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelTop
			// 
			this.panelTop.Controls.Add(this.labelLicense);
			this.panelTop.Controls.SetChildIndex(this.labelLicense, 0);
			// 
			// panelMain
			// 
			this.panelMain.Controls.Add(this.LanguageComboBox);
			this.panelMain.Controls.Add(this.buttonPrint);
			this.panelMain.Controls.Add(this.radioButtonDecline);
			this.panelMain.Controls.Add(this.radioButtonAccept);
			this.panelMain.Controls.Add(this.textBoxEula);
			this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelMain.Location = new System.Drawing.Point(0, 50);
			this.panelMain.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.panelMain.Name = "panelMain";
			this.panelMain.Size = new System.Drawing.Size(674, 274);
			this.panelMain.TabIndex = 2;
			// 
			// LanguageComboBox
			// 
			this.LanguageComboBox.FormattingEnabled = true;
			this.LanguageComboBox.Location = new System.Drawing.Point(513, 205);
			this.LanguageComboBox.Name = "LanguageComboBox";
			this.LanguageComboBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.LanguageComboBox.Size = new System.Drawing.Size(138, 24);
			this.LanguageComboBox.TabIndex = 4;
			this.LanguageComboBox.Text = "Select Language";
			this.LanguageComboBox.Visible = false;
			this.LanguageComboBox.SelectedIndexChanged += new System.EventHandler(this.LanguageComboBox_SelectedIndexChanged);
			// 
			// buttonPrint
			// 
			this.buttonPrint.Location = new System.Drawing.Point(564, 234);
			this.buttonPrint.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.buttonPrint.Name = "buttonPrint";
			this.buttonPrint.Size = new System.Drawing.Size(87, 31);
			this.buttonPrint.TabIndex = 2;
			this.buttonPrint.Text = "Print";
			this.buttonPrint.UseVisualStyleBackColor = true;
			this.buttonPrint.Click += new System.EventHandler(this.buttonPrint_Click);
			// 
			// radioButtonDecline
			// 
			this.radioButtonDecline.AutoSize = true;
			this.radioButtonDecline.Checked = true;
			this.radioButtonDecline.Location = new System.Drawing.Point(20, 230);
			this.radioButtonDecline.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.radioButtonDecline.Name = "radioButtonDecline";
			this.radioButtonDecline.Size = new System.Drawing.Size(345, 21);
			this.radioButtonDecline.TabIndex = 1;
			this.radioButtonDecline.TabStop = true;
			this.radioButtonDecline.Text = "I do not accept the terms of the license agreement";
			this.radioButtonDecline.UseVisualStyleBackColor = true;
			this.radioButtonDecline.Click += new System.EventHandler(this.radioButtonDecline_Click);
			// 
			// radioButtonAccept
			// 
			this.radioButtonAccept.AutoSize = true;
			this.radioButtonAccept.Location = new System.Drawing.Point(20, 206);
			this.radioButtonAccept.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.radioButtonAccept.Name = "radioButtonAccept";
			this.radioButtonAccept.Size = new System.Drawing.Size(301, 21);
			this.radioButtonAccept.TabIndex = 1;
			this.radioButtonAccept.Text = "I accept the terms of the license agreement";
			this.radioButtonAccept.UseVisualStyleBackColor = true;
			this.radioButtonAccept.Click += new System.EventHandler(this.radioButtonAccept_Click);
			// 
			// textBoxEula
			// 
			this.textBoxEula.BackColor = System.Drawing.Color.White;
			this.textBoxEula.Location = new System.Drawing.Point(20, 20);
			this.textBoxEula.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.textBoxEula.Multiline = true;
			this.textBoxEula.Name = "textBoxEula";
			this.textBoxEula.ReadOnly = true;
			this.textBoxEula.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxEula.Size = new System.Drawing.Size(631, 176);
			this.textBoxEula.TabIndex = 0;
			this.textBoxEula.TabStop = false;
			// 
			// labelLicense
			// 
			this.labelLicense.AutoSize = true;
			this.labelLicense.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelLicense.Location = new System.Drawing.Point(24, 12);
			this.labelLicense.Name = "labelLicense";
			this.labelLicense.Size = new System.Drawing.Size(139, 17);
			this.labelLicense.TabIndex = 1;
			this.labelLicense.Text = "Selnetec License";
			// 
			// printDialog
			// 
			this.printDialog.UseEXDialog = true;
			// 
			// FormEula
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.ClientSize = new System.Drawing.Size(674, 392);
			this.Controls.Add(this.panelMain);
			this.Name = "FormEula";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "FormEula";
			this.TopMost = true;
			this.Controls.SetChildIndex(this.groupBoxBottom, 0);
			this.Controls.SetChildIndex(this.panelTop, 0);
			this.Controls.SetChildIndex(this.panelMain, 0);
			this.panelTop.ResumeLayout(false);
			this.panelTop.PerformLayout();
			this.groupBoxBottom.ResumeLayout(false);
			this.panelMain.ResumeLayout(false);
			this.panelMain.PerformLayout();
			this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panelMain;
        private System.Windows.Forms.Label labelLicense;
        private System.Windows.Forms.Button buttonPrint;
        private System.Windows.Forms.RadioButton radioButtonDecline;
        private System.Windows.Forms.RadioButton radioButtonAccept;
        private System.Windows.Forms.TextBox textBoxEula;
        private System.Drawing.Printing.PrintDocument document;
        private System.Windows.Forms.PrintDialog printDialog;
        private string documentText;
        private string licenseFolderNamePath;
        private System.Windows.Forms.ComboBox LanguageComboBox;
        private string[] allLanguages = new string[] { "Czech", "German", "Greek", "English", "Spanish", "French", "Indonesian", "Italian", "Japanese", "Korean", "Lithuanian", "Polish", "Portuguese", "Russian", "Slovenian", "Turkish", "Chinese", "Chinese (T)" };
        private string[] allLanguagesFileName = new string[] { "CS", "de", "el", "en", "es", "fr", "in", "it", "ja", "ko", "lt", "pl", "pt", "ru", "sl", "tr", "zh", "zh_TW" };

    }
}
