/*
 * Shows the license text, keeps the Next button enabled only while the accept option is chosen,
 * and can load the text from per-language files in a folder. Printing runs in three steps that
 * share the documentText and document fields: the Print click copies the text and attaches
 * handlers, each PrintPage call draws one page and removes what it drew, and EndPrint detaches the
 * handlers and re-enables Print.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;

namespace IBM.Selnetec.Installer
{
    [System.Diagnostics.DebuggerDisplay("FormEula")]
    public partial class FormEula : BaseForms.FormBase
    {
        public FormEula()
        {
            InitializeComponent();
            // Next starts disabled because the decline option is checked when the form opens.
            buttonNext.Enabled = false;
        }

        public FormEula(string licenseFolder, bool withDropBox=true)
        {
            InitializeComponent();
            buttonNext.Enabled = false;
            // Without the drop-down the combo box stays hidden, the folder is never stored, and
            // the text has to come through EulaText.
            if (withDropBox)
            {
                LanguageComboBox.Visible = true;
                this.licenseFolderNamePath = licenseFolder;
                addLanguageList();
            }
        }

        public string EulaText
        {
            set { textBoxEula.Text = value; }
        }
        private void addLanguageList()
        {
            // The combo index must match the position in allLanguagesFileName, so both arrays have
            // to keep the same order and length.
            foreach (string languageName in allLanguages)
                this.LanguageComboBox.Items.Add(languageName);
        }
        /// <summary>
        /// Handles radio button checking and UI updates.
        /// </summary>
        /// <param name="sender">Reference to sending object.</param>
        /// <param name="e">Event Arguments.</param>
        private void radioButtonAccept_Click(object sender, EventArgs e)
        {
            buttonNext.Enabled = true;
        }

        private void radioButtonDecline_Click(object sender, EventArgs e)
        {
            buttonNext.Enabled = false;
        }

        private void buttonPrint_Click(object sender, EventArgs e)
        {
            DialogResult result = printDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                documentText = textBoxEula.Text;
                document = new PrintDocument();
                document.DocumentName = "EULA.txt";
                document.PrinterSettings = printDialog.PrinterSettings;
                document.PrintPage += new PrintPageEventHandler(document_PrintPage);
                document.EndPrint += new PrintEventHandler(document_EndPrint);
                // Print stays disabled until EndPrint runs, so a second job cannot start while
                // this one uses documentText.
                buttonPrint.Enabled = false;
                document.Print();
                
            }

        }

        private void document_PrintPage(object sender, PrintPageEventArgs args)
        {
            int chars;
            int lines;
            // chars receives how many characters fit inside the margins. For example, with 5000
            // characters and 3200 fitting, the Substring below leaves 1800 and a second page is
            // requested.
            args.Graphics.MeasureString(documentText, Font, args.MarginBounds.Size, StringFormat.GenericTypographic, out chars, out lines);
            args.Graphics.DrawString(documentText, Font, Brushes.Black, args.MarginBounds, StringFormat.GenericTypographic);
            documentText = documentText.Substring(chars);
            args.HasMorePages = (documentText.Length > 0);
        }

        private void document_EndPrint(object sender, PrintEventArgs args)
        {
            // Detaching here keeps handlers from stacking up on a document that is reused.
            document.PrintPage -= new PrintPageEventHandler(document_PrintPage);
            document.EndPrint -= new PrintEventHandler(document_EndPrint);
            buttonPrint.Enabled = true;
        }

        private void LanguageComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // From the first selection on, the box becomes a non-editable list.
            LanguageComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            int selectedIndex= LanguageComboBox.SelectedIndex;
            string selectedLanguageName = allLanguagesFileName[selectedIndex];

            // For example, "German" at index 1 maps to "de", and the text becomes the file LA_de
            // followed by the file LI_de.
            this.textBoxEula.Text = File.ReadAllText(Path.Combine(licenseFolderNamePath, "LA_" + selectedLanguageName)) + File.ReadAllText(Path.Combine(licenseFolderNamePath, "LI_" + selectedLanguageName));

        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // The Up arrow behaves like choosing accept and the Down arrow like choosing decline.
            // The key is still passed to the base handler afterwards.
            if (keyData == Keys.Up)
            {
                buttonNext.Enabled = true;
                radioButtonAccept.Checked = true;
                radioButtonDecline.Checked = false;
            }
            else if (keyData == Keys.Down)
            {
                buttonNext.Enabled = false;
                radioButtonAccept.Checked = false;
                radioButtonDecline.Checked = true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
