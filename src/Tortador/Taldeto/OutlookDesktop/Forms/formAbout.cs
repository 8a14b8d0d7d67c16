/*
 * Small fixed dialog showing the product name and version, set once in the constructor. Close is
 * both the accept and the cancel button and carries DialogResult.Cancel, so Enter, Escape and the
 * button all close the dialog with Cancel.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace Tortador.Taldeto.OutlookDesktop.Forms
{
    /// <summary>
    /// The backstage "About DaldeTia": product name and version of the add-in.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class formAbout : Form
    {
        private Label labelProduct;
        private Button btnClose;

        public formAbout()
        {
            InitializeComponent();

            // Control.ProductName/ProductVersion read the attributes of the add-in's own assembly.
            labelProduct.Text = this.ProductName + Environment.NewLine + "Version " + this.ProductVersion;
        }

        void InitializeComponent()
        {
            this.labelProduct = new Label();
            this.btnClose = new Button();
            this.SuspendLayout();
            // 
            // labelProduct
            // 
            this.labelProduct.Location = new Point(12, 12);
            this.labelProduct.Name = "labelProduct";
            this.labelProduct.Size = new Size(280, 40);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(217, 62);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "Close";
            // 
            // formAbout
            // 
            this.AcceptButton = this.btnClose;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(304, 97);
            this.Controls.Add(this.labelProduct);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formAbout";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About DaldeTia";
            this.ResumeLayout(false);
        }
    }
}
