namespace IBM.Selnetec.BaseForms
{
    /// <summary>
    /// Wizard page with a white header panel above the page's own controls, over FormRoot's bottom
    /// bar.
    /// </summary>
    public partial class FormBase : FormRoot
    {
        public FormBase()
        {
            InitializeComponent();
        }
    }
}
