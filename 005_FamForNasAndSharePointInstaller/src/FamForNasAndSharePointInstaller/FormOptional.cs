/*
 * Lets the user pick which feature to install, NAS or SharePoint, on a wizard page built on
 * FormBase. The radio buttons' CheckedChanged handlers record the pick in scanOption as "1" for
 * NAS or "2" for SharePoint, and the caller reads it through ScanOption. Clicking Next keeps the
 * page open, with error icons on both buttons, until one is checked, then closes it with
 * DialogResult.Yes. Leaving Next clears the icons.
 */
namespace FamForNasAndSharePointInstaller
{
    using IBM.Selnetec.BaseForms;
    using IBM.Selnetec.Diagnostics;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;

    [DebuggerDisplay("FormOptional")]
    public class FormOptional : FormBase
    {
        private string scanOption;

        private IContainer components = null;
        private ErrorProvider errorProvider;
        private Label labelNas;
        private Label labelSetupExplanation;
        private Label labelSetupPrefer;
        private Label labelSetupType;
        private Label labelSharePoint;
        private RadioButton radioButtonNas;
        private RadioButton radioButtonSharePoint;

        public FormOptional()
        {
            this.InitializeComponent();
            // Neither radio button starts checked, so ScanOption returns this default if it is
            // read before the user picks. Next will not close the page in that state.
            scanOption = "1";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.labelSetupType = new Label();
            this.labelSetupExplanation = new Label();
            this.labelSetupPrefer = new Label();
            this.radioButtonNas = new RadioButton();
            this.radioButtonSharePoint = new RadioButton();
            this.labelNas = new Label();
            this.labelSharePoint = new Label();
            this.errorProvider = new ErrorProvider(this.components);
            this.panelTop.SuspendLayout();
            this.groupBoxBottom.SuspendLayout();
            ((ISupportInitialize)this.errorProvider).BeginInit();
            this.SuspendLayout();
            this.panelTop.Controls.Add(this.labelSetupExplanation);
            this.panelTop.Controls.Add(this.labelSetupType);
            this.panelTop.Controls.SetChildIndex(this.labelSetupType, 0);
            this.panelTop.Controls.SetChildIndex(this.labelSetupExplanation, 0);
            this.buttonNext.Click += new EventHandler(this.buttonNext_Click);
            this.buttonNext.Leave += new EventHandler(this.buttonNext_Leave);
            this.labelSetupType.AutoSize = true;
            this.labelSetupType.Font = new Font("Microsoft Sans Serif", 8f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.labelSetupType.Location = new Point(0x27, 7);
            this.labelSetupType.Name = "labelSetupType";
            this.labelSetupType.Size = new Size(0x75, 0x11);
            this.labelSetupType.TabIndex = 1;
            this.labelSetupType.Text = "Feature Option";
            this.labelSetupExplanation.AutoSize = true;
            this.labelSetupExplanation.Location = new Point(0x39, 0x1c);
            this.labelSetupExplanation.Name = "labelSetupExplanation";
            this.labelSetupExplanation.Size = new Size(180, 0x11);
            this.labelSetupExplanation.TabIndex = 1;
            this.labelSetupExplanation.Text = "Select the feature to install.";
            this.labelSetupPrefer.AutoSize = true;
            this.labelSetupPrefer.Location = new Point(0x39, 0x41);
            this.labelSetupPrefer.Name = "labelSetupPrefer";
            this.labelSetupPrefer.Size = new Size(0x149, 0x11);
            this.labelSetupPrefer.TabIndex = 1;
            this.labelSetupPrefer.Text = "Click the type of feature you prefer, then click Next.";
            this.radioButtonNas.AutoSize = true;
            this.radioButtonNas.Location = new Point(60, 140);
            this.radioButtonNas.Margin = new Padding(3, 2, 3, 2);
            this.radioButtonNas.Name = "radioButtonNas";
            this.radioButtonNas.Size = new Size(0x39, 0x15);
            this.radioButtonNas.TabIndex = 2;
            this.radioButtonNas.Text = "NAS";
            this.radioButtonNas.UseVisualStyleBackColor = true;
            this.radioButtonNas.CheckedChanged += new EventHandler(this.radioButtonCompact_CheckedChanged);
            this.radioButtonSharePoint.AutoSize = true;
            this.radioButtonSharePoint.Location = new Point(60, 0xdd);
            this.radioButtonSharePoint.Margin = new Padding(3, 2, 3, 2);
            this.radioButtonSharePoint.Name = "radioButtonSharePoint";
            this.radioButtonSharePoint.Size = new Size(0x63, 0x15);
            this.radioButtonSharePoint.TabIndex = 2;
            this.radioButtonSharePoint.Text = "SharePoint";
            this.radioButtonSharePoint.UseVisualStyleBackColor = true;
            this.radioButtonSharePoint.CheckedChanged += new EventHandler(this.radioButtonCustom_CheckedChanged);
            this.labelNas.Location = new Point(0xb3, 0x8e);
            this.labelNas.Name = "labelNas";
            this.labelNas.Size = new Size(0x1d4, 0x29);
            this.labelNas.TabIndex = 1;
            this.labelNas.Text = "Entitlement and Classification for NAS";
            this.labelSharePoint.Location = new Point(0xb3, 0xdd);
            this.labelSharePoint.Name = "labelSharePoint";
            this.labelSharePoint.Size = new Size(0x1d4, 0x29);
            this.labelSharePoint.TabIndex = 1;
            this.labelSharePoint.Text = "Entitlement and Classification for SharePoint";
            this.errorProvider.ContainerControl = this;
            base.AutoScaleDimensions = new SizeF(8f, 16f);
            base.ClientSize = new Size(0x2a2, 0x188);
            base.Controls.Add(this.labelSetupPrefer);
            base.Controls.Add(this.labelNas);
            base.Controls.Add(this.labelSharePoint);
            base.Controls.Add(this.radioButtonNas);
            base.Controls.Add(this.radioButtonSharePoint);
            base.Name = "FormOptional";
            base.StartPosition = FormStartPosition.CenterScreen;
            base.TopMost = true;
            base.Controls.SetChildIndex(this.panelTop, 0);
            base.Controls.SetChildIndex(this.radioButtonSharePoint, 0);
            base.Controls.SetChildIndex(this.radioButtonNas, 0);
            base.Controls.SetChildIndex(this.labelSharePoint, 0);
            base.Controls.SetChildIndex(this.labelNas, 0);
            base.Controls.SetChildIndex(this.labelSetupPrefer, 0);
            base.Controls.SetChildIndex(this.groupBoxBottom, 0);
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            this.groupBoxBottom.ResumeLayout(false);
            ((ISupportInitialize)this.errorProvider).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void radioButtonCompact_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires on the button being unchecked as well as on the one being
            // checked, so each handler writes only when its own button is now checked.
            if (radioButtonNas.Checked)
            {
                scanOption = "1";
            }
        }

        private void radioButtonCustom_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonSharePoint.Checked)
            {
                scanOption = "2";

            }
        }

        private void buttonNext_Click(object sender, EventArgs e)
        {
            bool hasErrors = false;

            // Setting the error on both buttons shows an icon beside each, since either one would
            // satisfy the check.
            if (!radioButtonNas.Checked && !radioButtonSharePoint.Checked)
            {
                errorProvider.SetError(radioButtonSharePoint, "Pick either Nas or SharePoint");
                errorProvider.SetError(radioButtonNas, "Pick either Nas or SharePoint");
                hasErrors = true;
            }

            this.DialogResult = hasErrors ? DialogResult.None : DialogResult.Yes;
        }

        private void buttonNext_Leave(object sender, EventArgs e)
        {
            errorProvider.SetError(radioButtonSharePoint, "");
            errorProvider.SetError(radioButtonNas, "");
        }

        public string ScanOption
        {
            get
            {
                return this.scanOption;
            }
            set
            {
                this.scanOption = value;
            }
        }
    }
}
