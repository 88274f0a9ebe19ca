/*
 * Shows the first wizard page: a stretched logo image on the left and two labels whose text comes
 * from the assembly's resource strings. The constructor fills in generic welcome text. Setting
 * ProductDisplayName afterwards replaces both labels with wording that names the product.
 */
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using IBM.Selnetec.BaseForms;

namespace IBM.Selnetec.Installer
{
	[System.Diagnostics.DebuggerDisplay("FormWelcome")]
	public class FormWelcome : FormRoot
    {
        private ResourceManager rm;

        private System.Windows.Forms.Panel panelMain;
        private System.Windows.Forms.PictureBox pictureBoxLogo;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.Label labelMain;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public FormWelcome()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // InitializeComponent must run first because the labels written here are created
            // there.
            rm = new ResourceManager("IBM.Selnetec.Installer.Properties.Resources", Assembly.GetAssembly(typeof(FormWelcome)));
            labelMain.Text = rm.GetString("WelcomeInstallWizard");
            labelDescription.Text = rm.GetString("WizardWillInstall") + "\n\n" + rm.GetString("ClickNext");
        }

        /// <summary>
        /// Write-only override that hands the name to the base class, then rebuilds both labels.
        /// labelMain becomes the WelcomeInstallWizardFor string, a space, the name and a period,
        /// and labelDescription wraps the name between two resource strings before the ClickNext
        /// line.
        /// </summary>
        public override string ProductDisplayName
        {
            set
            {
                base.ProductDisplayName = value;
                labelMain.Text = rm.GetString("WelcomeInstallWizardFor") + " " + value + ".";
                labelDescription.Text = rm.GetString("WizardWillInstallProduct") + " " + value + " " + rm.GetString("OnYourComputer") + "\n\n" + rm.GetString("ClickNext");
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent here never creates components, so it stays null and only
            // base.Dispose does any work.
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
            this.labelDescription = new System.Windows.Forms.Label();
            this.labelMain = new System.Windows.Forms.Label();
            this.pictureBoxLogo = new System.Windows.Forms.PictureBox();
            this.groupBoxBottom.SuspendLayout();
            this.panelMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(572, 26);
            // 
            // buttonNext
            // 
            this.buttonNext.Location = new System.Drawing.Point(470, 26);
            // 
            // buttonBack
            // 
            this.buttonBack.Location = new System.Drawing.Point(384, 26);
            // 
            // groupBoxBottom
            // 
            this.groupBoxBottom.Location = new System.Drawing.Point(0, 324);
            this.groupBoxBottom.Size = new System.Drawing.Size(674, 68);
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(this.labelDescription);
            this.panelMain.Controls.Add(this.labelMain);
            this.panelMain.Controls.Add(this.pictureBoxLogo);
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(0, 0);
            this.panelMain.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(674, 392);
            this.panelMain.TabIndex = 1;
            // 
            // labelDescription
            // 
            this.labelDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDescription.Location = new System.Drawing.Point(262, 109);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(400, 195);
            this.labelDescription.TabIndex = 1;
            // 
            // labelMain
            // 
            this.labelMain.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelMain.Location = new System.Drawing.Point(262, 67);
            this.labelMain.Name = "labelMain";
            this.labelMain.Size = new System.Drawing.Size(400, 42);
            this.labelMain.TabIndex = 1;
            // 
            // pictureBoxLogo
            // 
            this.pictureBoxLogo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.pictureBoxLogo.BackgroundImage = global::IBM.Selnetec.Installer.Properties.Resources.Left2;
            this.pictureBoxLogo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBoxLogo.Location = new System.Drawing.Point(0, 0);
            this.pictureBoxLogo.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.pictureBoxLogo.Name = "pictureBoxLogo";
            this.pictureBoxLogo.Size = new System.Drawing.Size(185, 326);
            this.pictureBoxLogo.TabIndex = 0;
            this.pictureBoxLogo.TabStop = false;
            // 
            // FormWelcome
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(674, 392);
            this.Controls.Add(this.panelMain);
            this.Name = "FormWelcome";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.Controls.SetChildIndex(this.panelMain, 0);
            this.Controls.SetChildIndex(this.groupBoxBottom, 0);
            this.groupBoxBottom.ResumeLayout(false);
            this.panelMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion
	}
}
