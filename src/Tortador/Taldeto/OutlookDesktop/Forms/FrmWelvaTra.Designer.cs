namespace Tortador.Taldeto.OutlookDesktop.Forms
{
    partial class FrmWelvaTra
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmWelvaTra));
            this.btnClose = new System.Windows.Forms.Button();
            this.activeBrowser1 = new Tortador.Taldeto.OutlookDesktop.Controls.ActiveBrowser();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(0, 0);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Visible = false;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // activeBrowser1
            // 
            this.activeBrowser1.AppUrlBase = null;
            this.activeBrowser1.AppUrlSuffix = null;
            this.activeBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.activeBrowser1.Location = new System.Drawing.Point(0, 0);
            this.activeBrowser1.Name = "activeBrowser1";
            this.activeBrowser1.PreloadUrl = true;
            this.activeBrowser1.Size = new System.Drawing.Size(584, 262);
            this.activeBrowser1.TabIndex = 0;
            this.activeBrowser1.VisibleChanged += new System.EventHandler(this.activeBrowser1_VisibleChanged);
            // 
            // FrmWelvaTra
            // 
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(584, 262);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.activeBrowser1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmWelvaTra";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "MatrixPlace :: Loading...";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmWelvaTra_FormClosing);
            this.ResizeBegin += new System.EventHandler(this.FrmWelvaTra_ResizeBegin);
            this.ResizeEnd += new System.EventHandler(this.FrmWelvaTra_ResizeEnd);
            this.VisibleChanged += new System.EventHandler(this.FrmWelvaTra_VisibleChanged);
            this.Resize += new System.EventHandler(this.FrmWelvaTra_Resize);
            this.ResumeLayout(false);

        }

        #endregion

        private Controls.ActiveBrowser activeBrowser1;
        private System.Windows.Forms.Button btnClose;
    }
}
