namespace WelvaTra
{
    partial class ADXOlForm1
    {
        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.activeBrowser1 = new Tortador.Taldeto.OutlookDesktop.Controls.ActiveBrowser();
            this.SuspendLayout();
            // 
            // activeBrowser1
            // 
            this.activeBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.activeBrowser1.Location = new System.Drawing.Point(0, 0);
            this.activeBrowser1.Name = "activeBrowser1";
            this.activeBrowser1.Size = new System.Drawing.Size(342, 608);
            this.activeBrowser1.TabIndex = 0;
            // 
            // ADXOlForm1
            // 
            this.ClientSize = new System.Drawing.Size(342, 608);
            this.Controls.Add(this.activeBrowser1);
            this.Name = "ADXOlForm1";
            this.Text = "MatrixPlace";
            this.Activated += this.ADXOlForm1_Activated;
            this.Deactivate += this.ADXOlForm1_Deactivate;
            this.ADXSelectionChange += this.ADXOlForm1_ADXSelectionChange;
            this.VisibleChanged += this.ADXOlForm1_VisibleChanged;
            this.ADXBeforeFormShow += this.ADXOlForm1_ADXBeforeFormShow;
            this.RegionChanged += this.ADXOlForm1_RegionChanged;
            this.ADXAfterFormHide += this.ADXOlForm1_ADXAfterFormHide;
            this.ResumeLayout(false);
        }

        #endregion
    }
}
