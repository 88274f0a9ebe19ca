namespace IBM.Selnetec.BaseForms
{
    partial class FormBase
    {
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.panelTop = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            this.panelTop.BackColor = System.Drawing.Color.White;
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(674, 50);
            this.panelTop.TabIndex = 11;
            // 
            // FormBase
            // 
            this.ClientSize = new System.Drawing.Size(674, 392);
            this.Controls.Add(this.panelTop);
            this.Name = "FormBase";
            this.ResumeLayout(false);

        }

        #endregion

        protected System.Windows.Forms.Panel panelTop;
    }
}
