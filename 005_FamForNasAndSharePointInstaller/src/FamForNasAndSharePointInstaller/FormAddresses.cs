/*
 * Collects the appliance network address on a wizard page built on FormBase. Each edit of the text
 * box is copied into the applianceAddress field, and the caller reads it through ApplianceAddress.
 * Clicking Next checks that field. It then either closes the page with DialogResult.Yes or keeps
 * it open and flags the label through the ErrorProvider. Leaving the Next button clears that flag.
 */
namespace FamForNasAndSharePointInstaller
{
    using IBM.Selnetec.BaseForms;
    using IBM.Selnetec.Interop;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Reflection;
    using System.Resources;
    using System.Windows.Forms;

    public class FormAddresses : FormBase
    {
        private string applianceAddress = "";
        private IContainer components = null;
        private ErrorProvider errorProvider;
        private GroupBox groupBoxAddresses;
        private Label labelApplianceAddresses;
        private Label labelExplanation;
        private Label labelNetworkAddresses;
        private ResourceManager rm;
        private TextBox ApplianceTextBox;

        public FormAddresses()
        {
            this.InitializeComponent();
            this.rm = new ResourceManager("FamForNasAndSharePointInstaller.Properties.Resources", Assembly.GetAssembly(typeof(FormAddresses)));

        }

        private void buttonNext_Click(object sender, EventArgs e)
        {
            bool flag = false;
            // Only emptiness is checked, so an address made of spaces, or one in any format,
            // passes.
            if (applianceAddress.Length == 0)
            {
                errorProvider.SetError(labelApplianceAddresses, "Appliance address is required");
                flag = true;
            }
            // DialogResult.None keeps a modal form open; any other value closes it and is returned
            // from ShowDialog.
            DialogResult = flag ? DialogResult.None : DialogResult.Yes;
        }

        private void buttonNext_Leave(object sender, EventArgs e)
        {
            // An empty message removes the error icon that buttonNext_Click set on the label.
            errorProvider.SetError(labelApplianceAddresses, "");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void FormAddresses_Load(object sender, EventArgs e)
        {
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.groupBoxAddresses = new GroupBox();
            this.ApplianceTextBox = new TextBox();
            this.labelApplianceAddresses = new Label();
            this.labelNetworkAddresses = new Label();
            this.labelExplanation = new Label();
            this.errorProvider = new ErrorProvider(this.components);
            this.panelTop.SuspendLayout();
            this.groupBoxBottom.SuspendLayout();
            this.groupBoxAddresses.SuspendLayout();
            ((ISupportInitialize)this.errorProvider).BeginInit();
            this.SuspendLayout();
            this.panelTop.Controls.Add(this.labelExplanation);
            this.panelTop.Controls.Add(this.labelNetworkAddresses);
            this.panelTop.Size = new Size(0x1db, 50);
            this.panelTop.Controls.SetChildIndex(this.labelNetworkAddresses, 0);
            this.panelTop.Controls.SetChildIndex(this.labelExplanation, 0);
            this.buttonCancel.Location = new Point(0x175, 0x20);
            this.buttonNext.Location = new Point(0x10f, 0x20);
            this.buttonNext.Click += new EventHandler(this.buttonNext_Click);
            this.buttonNext.Leave += new EventHandler(this.buttonNext_Leave);
            this.buttonBack.Location = new Point(0xb9, 0x20);
            this.groupBoxBottom.Location = new Point(0, 0xbd);
            this.groupBoxBottom.Size = new Size(0x1db, 0x4a);
            this.groupBoxAddresses.Controls.Add(this.ApplianceTextBox);
            this.groupBoxAddresses.Controls.Add(this.labelApplianceAddresses);
            this.groupBoxAddresses.Location = new Point(12, 0x43);
            this.groupBoxAddresses.Name = "groupBoxAddresses";
            this.groupBoxAddresses.Size = new Size(0x1d5, 0x77);
            this.groupBoxAddresses.TabIndex = 2;
            this.groupBoxAddresses.TabStop = false;
            this.groupBoxAddresses.Text = "Tcp/Ip Network Addresses";
            this.ApplianceTextBox.Location = new Point(0xe8, 0x39);
            this.ApplianceTextBox.Name = "ApplianceTextBox";
            this.ApplianceTextBox.Size = new Size(0xc4, 0x16);
            this.ApplianceTextBox.TabIndex = 2;
            this.ApplianceTextBox.TextChanged += new EventHandler(this.ApplianceTextBox_TextChanged);
            this.labelApplianceAddresses.AutoSize = true;
            this.errorProvider.SetIconAlignment(this.labelApplianceAddresses, ErrorIconAlignment.MiddleLeft);
            this.errorProvider.SetIconPadding(this.labelApplianceAddresses, 2);
            this.labelApplianceAddresses.Location = new Point(0x20, 0x39);
            this.labelApplianceAddresses.Name = "labelApplianceAddresses";
            this.labelApplianceAddresses.Size = new Size(0x7e, 0x11);
            this.labelApplianceAddresses.TabIndex = 1;
            this.labelApplianceAddresses.Text = "Appliance Address";
            this.labelNetworkAddresses.AutoSize = true;
            this.labelNetworkAddresses.Font = new Font("Microsoft Sans Serif", 7.8f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.labelNetworkAddresses.Location = new Point(0x1c, 9);
            this.labelNetworkAddresses.Name = "labelNetworkAddresses";
            this.labelNetworkAddresses.Size = new Size(0x93, 0x11);
            this.labelNetworkAddresses.TabIndex = 1;
            this.labelNetworkAddresses.Text = "Network Addresses";
            this.labelExplanation.AutoSize = true;
            this.labelExplanation.Location = new Point(58, 0x1a);
            this.labelExplanation.Name = "labelExplanation";
            this.labelExplanation.Size = new Size(0x15f, 0x11);
            this.labelExplanation.TabIndex = 2;
            this.labelExplanation.Text = "Please enter the network address Selnetec appliance";
            this.errorProvider.ContainerControl = this;
            base.AutoScaleDimensions = new SizeF(8f, 16f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x1db, 0x107);
            base.Controls.Add(this.groupBoxAddresses);
            base.Name = "FormAddresses";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FormAddresses";
            base.TopMost = true;
            base.Load += new EventHandler(this.FormAddresses_Load);
            base.Controls.SetChildIndex(this.panelTop, 0);
            base.Controls.SetChildIndex(this.groupBoxBottom, 0);
            base.Controls.SetChildIndex(this.groupBoxAddresses, 0);
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            this.groupBoxBottom.ResumeLayout(false);
            this.groupBoxAddresses.ResumeLayout(false);
            this.groupBoxAddresses.PerformLayout();
            ((ISupportInitialize)this.errorProvider).EndInit();
            this.ResumeLayout(false);
        }

        public string ApplianceAddress
        {
            get
            {
                return this.applianceAddress;
            }
            set
            {
                this.applianceAddress = value;
            }
        }

        private void ApplianceTextBox_TextChanged(object sender, EventArgs e)
        {
            // Keeps the field in step with the text box so that buttonNext_Click and
            // ApplianceAddress see the latest text.
            this.applianceAddress = ApplianceTextBox.Text;
        }
    }
}
