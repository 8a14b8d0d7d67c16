namespace Tortador.Taldeto.OutlookDesktop.Forms
{
    partial class formSidebarContacts
    {
        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.activeApp = new Tortador.Taldeto.OutlookDesktop.Controls.ActiveBrowser();
            this.SuspendLayout();
            // 
            // activeApp
            // 
            this.activeApp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.activeApp.Location = new System.Drawing.Point(0, 0);
            this.activeApp.Name = "activeApp";
            this.activeApp.Size = new System.Drawing.Size(584, 200);
            this.activeApp.TabIndex = 0;
            // 
            // formSidebarContacts
            // 
            this.ClientSize = new System.Drawing.Size(584, 200);
            this.Controls.Add(this.activeApp);
            this.Name = "formSidebarContacts";
            this.Text = "MatrixPlace";
            this.Activated += this.formSidebarContacts_Activated;
            this.ResumeLayout(false);
        }

        #endregion
    }
}
