/*
 * Gets the install folder and expands it so that it ends in vendor\product. It rejects a path that
 * cannot be parsed or a folder that already has content. The two-argument constructor supplies the
 * vendor and product names, and the resource manager supplies the label texts. Clicking Next sets
 * DialogResult to Yes, or to None to keep the form open, and shows an error next to the folder
 * group. Leaving the Next button clears that error.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace IBM.Selnetec.Installer
{
    [System.Diagnostics.DebuggerDisplay("FormLocation")]
    public partial class FormLocation : BaseForms.FormBase
    {
        public FormLocation()
        {
            InitializeComponent();

            rm = new ResourceManager("IBM.Selnetec.Installer.Properties.Resources", Assembly.GetAssembly(typeof(FormLocation)));

            this.labelInstallFolder.Text = rm.GetString("SetWillInstallProduct");
        }

        public FormLocation(string _vendor, string _product)
        {
            InitializeComponent();

            rm = new ResourceManager("IBM.Selnetec.Installer.Properties.Resources", Assembly.GetAssembly(typeof(FormLocation)));
            this.labelInstallFolder.Text = rm.GetString("SetWillInstallProduct");
            m_vendor = _vendor;
            m_product = _product;
        }

        public String DestinationFolder
        {
            get { return this.DestFolderTextBox.Text; }
            set { this.DestFolderTextBox.Text = value; }
        }

        public override string ProductDisplayName
        {
            set
            {
                base.ProductDisplayName = value;
                // This replaces the generic text that the constructor set with the product name
                // placed between two resource strings.
                this.labelInstallFolder.Text = rm.GetString("SetupWillInstall") + " " + value + " " + rm.GetString("InTheFolder");
            }
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            DialogResult result = this.folderBrowserDialog.ShowDialog();
            if (result == DialogResult.OK) this.DestFolderTextBox.Text = this.folderBrowserDialog.SelectedPath;   
        }

        private void buttonNext_Click(object sender, EventArgs e)
        {
            bool isProblem = false;
            string tempPath = "";
            try
            {
                // The comparisons ignore case. With vendor V and product P, "C:\A\v\p\x" is kept
                // as it is, "C:\A\V\" becomes "C:\A\V\P", and "C:\A" becomes "C:\A\V\P".
                if (DestFolderTextBox.Text.ToUpper().Contains(m_vendor.ToUpper() + "\\" + m_product.ToUpper()))
                {
                    tempPath = DestFolderTextBox.Text;
                }
                else if (DestFolderTextBox.Text.ToUpper().EndsWith(m_vendor.ToUpper()) || DestFolderTextBox.Text.ToUpper().EndsWith(m_vendor.ToUpper()+"\\"))
                {
                    tempPath = Path.Combine(DestFolderTextBox.Text, m_product);
                }
                else
                {
                    tempPath = DestFolderTextBox.Text;
                    if (!DestFolderTextBox.Text.EndsWith("\\")) tempPath += "\\";
                    tempPath = Path.Combine(tempPath, m_vendor + "\\" + m_product);
                }
                // The Length read is there only for the exceptions it raises. A path that cannot
                // be parsed reaches the general catch, while a path with no file behind it,
                // folders included, raises FileNotFoundException and is accepted.
                var fi = new FileInfo(tempPath);
                if (fi.Length == -1){}

            }catch (FileNotFoundException){}// in case file not exists
              catch (Exception ex)
            {
                errorProvider1.SetError(groupBoxMain, " The specified path is invalid: " + ex.Message);
                isProblem = true;
            }

            if (!isProblem)
            {
                if (Directory.Exists(tempPath))
                {
                    // An existing folder is accepted only if it has no files and no subfolders. A
                    // folder that does not exist yet passes.
                    if (Directory.GetFiles(tempPath).Length > 0 || Directory.GetDirectories(tempPath).Length > 0)
                    {
                        errorProvider1.SetError(groupBoxMain, tempPath + " is not empty! please choose empty directory or non-exist directory");
                        isProblem = true;
                    }
                }
            }
            // The completed path is kept, so DestinationFolder reports it.
            if (!isProblem) DestFolderTextBox.Text = tempPath;
            // With None a modal form stays open so the user can correct the path.
            DialogResult = isProblem ? DialogResult.None : DialogResult.Yes;
        }

        private void buttonNext_Leave(object sender, EventArgs e)
        {
            errorProvider1.SetError(groupBoxMain, "");
        }

        ResourceManager rm;
        /// <summary>
        /// Only the two-argument constructor sets the vendor and product names.
        /// </summary>
        string m_vendor;
        string m_product;
    }
}
