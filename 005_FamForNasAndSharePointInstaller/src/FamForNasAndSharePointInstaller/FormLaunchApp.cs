/*
 * Asks whether to launch the scan configuration utility, on a wizard page whose Next button reads
 * "Install >". The check box and the launchExe field stay in step through CheckedChanged, and the
 * caller reads the choice through LaunchExe.
 */
namespace FamForNasAndSharePointInstaller
{
    using IBM.Selnetec.BaseForms;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Reflection;
    using System.Resources;
    using System.Windows.Forms;

    public class FormLaunchApp : FormBase
    {
        private CheckBox checkBox1;
        private IContainer components = null;
        private ErrorProvider errorProvider;
        private GroupBox groupBox1;
        private Label labelSoftwareOptions;
        private bool launchExe = true;
        private ResourceManager rm;

        public FormLaunchApp()
        {
            this.InitializeComponent();
            this.rm = new ResourceManager("FamForNasAndSharePointInstaller.Properties.Resources", Assembly.GetAssembly(typeof(FormLaunchApp)));
            // This must follow InitializeComponent, because checkBox1 is only created there.
            // Setting Checked to true fires checkBox1_CheckedChanged, which writes the same true
            // back into launchExe, so the page opens with the box ticked.
            checkBox1.Checked = this.launchExe;

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void FormLaunchApp_Load(object sender, EventArgs e)
        {
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.labelSoftwareOptions = new Label();
            this.errorProvider = new ErrorProvider(this.components);
            this.groupBox1 = new GroupBox();
            this.checkBox1 = new CheckBox();
            this.panelTop.SuspendLayout();
            this.groupBoxBottom.SuspendLayout();
            ((ISupportInitialize)this.errorProvider).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            this.panelTop.Controls.Add(this.labelSoftwareOptions);
            this.panelTop.Size = new Size(470, 50);
            this.panelTop.Controls.SetChildIndex(this.labelSoftwareOptions, 0);
            this.buttonCancel.Location = new Point(0x175, 0x13);
            this.buttonNext.Location = new Point(280, 0x13);
            this.buttonNext.Text = "Install >";
            this.buttonBack.Location = new Point(0xbb, 0x13);

            this.groupBoxBottom.Location = new Point(0, 220);
            this.groupBoxBottom.Size = new Size(470, 0x3a);

            this.labelSoftwareOptions.AutoSize = true;
            this.labelSoftwareOptions.Font = new Font("Microsoft Sans Serif", 7.8f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.labelSoftwareOptions.Location = new Point(12, 9);
            this.labelSoftwareOptions.Name = "labelSoftwareOptions";
            this.labelSoftwareOptions.Size = new Size(0x166, 0x11);
            this.labelSoftwareOptions.TabIndex = 3;
            this.labelSoftwareOptions.Text = "Launch FamForNasAndSharePoint Configuration";
            this.errorProvider.ContainerControl = this;
            this.groupBox1.Controls.Add(this.checkBox1);
            this.groupBox1.Location = new Point(62, 0x56);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(0x165, 0x59);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Action";
            this.groupBox1.Enter += new EventHandler(this.groupBox1_Enter);
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new Point(0x35, 0x27);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(0xef, 0x15);
            this.checkBox1.TabIndex = 0;
            this.checkBox1.Text = "Launch Scan Configuration Utility";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new EventHandler(this.checkBox1_CheckedChanged);
            base.AutoScaleDimensions = new SizeF(8f, 16f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(470, 0x116);
            base.Controls.Add(this.groupBox1);
            base.Name = "FormLaunchApp";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FormLaunchApp";
            base.TopMost = true;
            base.Load += new EventHandler(this.FormLaunchApp_Load);
            base.Controls.SetChildIndex(this.groupBox1, 0);
            base.Controls.SetChildIndex(this.panelTop, 0);
            base.Controls.SetChildIndex(this.groupBoxBottom, 0);
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            this.groupBoxBottom.ResumeLayout(false);
            ((ISupportInitialize)this.errorProvider).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            this.launchExe = checkBox1.Checked;
        }

        private void groupBox1_Enter(object sender, EventArgs e)
        {

        }

        public bool LaunchExe
        {
            get
            {
                return this.launchExe;
            }
            set
            {
                this.launchExe = value;
            }
        }
    }
}
