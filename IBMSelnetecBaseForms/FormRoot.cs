using System.Windows.Forms;

namespace IBM.Selnetec.BaseForms
{
    /// <summary>
    /// Base of every wizard page: the bottom bar with Back, Next and Cancel. Shown with ShowDialog,
    /// a page returns Yes for Next, No for Back and Cancel for Cancel; a page whose check fails
    /// sets DialogResult back to None in its Next handler and stays open.
    /// </summary>
    public partial class FormRoot : Form
    {
        private string productDisplayName;

        public FormRoot()
        {
            InitializeComponent();
        }

        /// <summary>Result of the Next click in progress; a page's Next handler may change it.</summary>
        private DialogResult nextResult;
        private bool inNextClick;

        /// <summary>
        /// The Next button: it ends the page with Yes once the page's own Click handlers have run,
        /// unless one of them set DialogResult to None to keep the page open.
        /// </summary>
        private class NextButton : Button
        {
            protected override void OnClick(System.EventArgs e)
            {
                FormRoot form = FindForm() as FormRoot;

                if (form == null)
                {
                    base.OnClick(e);
                    return;
                }

                form.nextResult = DialogResult.Yes;
                form.inNextClick = true;
                try
                {
                    base.OnClick(e);
                }
                finally
                {
                    form.inNextClick = false;
                }

                form.DialogResult = form.nextResult;
            }
        }

        /// <summary>
        /// The page's result. Set from a Next handler it decides what the Next click does (None
        /// stays on the page); the form closes only after all of the page's handlers have run.
        /// </summary>
        public new DialogResult DialogResult
        {
            get { return base.DialogResult; }
            set
            {
                if (inNextClick)
                    nextResult = value;
                else
                    base.DialogResult = value;
            }
        }

        /// <summary>Name of the product being installed, shown in the title bar.</summary>
        public virtual string ProductDisplayName
        {
            get { return productDisplayName; }
            set
            {
                productDisplayName = value;
                this.Text = value;
            }
        }
    }
}
