/*
 * Dialog telling the user that required configuration is missing. The constructor's flag shows or
 * hides a read-only box filled with the trimmed text from
 * TaldetoGlobal.CheckifRequiredRegKeyDefined. OK is both the accept and the cancel button, so
 * Enter and Escape both close the dialog with DialogResult.OK.
 */
#region Using Directives

using System.Drawing;
using System.Windows.Forms;

#endregion

namespace Tortador.Taldeto.OutlookDesktop.Forms
{
    /// <summary>
    /// Tells the user that the add-in's configuration is missing; with showDiag it lists what is missing.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FrmConfigMissing : Form
    {
        private Label labelMessage;
        private TextBox textDiagnostics;
        private Button btnOk;

        public FrmConfigMissing(bool showDiag)
        {
            InitializeComponent();

            textDiagnostics.Visible = showDiag;
            if (showDiag)
                textDiagnostics.Text = TaldetoGlobal.CheckifRequiredRegKeyDefined().Trim();
        }

        void InitializeComponent()
        {
            this.labelMessage = new Label();
            this.textDiagnostics = new TextBox();
            this.btnOk = new Button();
            this.SuspendLayout();
            // 
            // labelMessage
            // 
            this.labelMessage.Location = new Point(12, 9);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new Size(360, 40);
            this.labelMessage.Text = "The WelvaTra configuration is missing. Please ask your administrator to configure the CRM category and tracking folder.";
            // 
            // textDiagnostics
            // 
            this.textDiagnostics.Location = new Point(12, 52);
            this.textDiagnostics.Multiline = true;
            this.textDiagnostics.Name = "textDiagnostics";
            this.textDiagnostics.ReadOnly = true;
            this.textDiagnostics.Size = new Size(360, 60);
            this.textDiagnostics.TabIndex = 1;
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(297, 122);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "OK";
            // 
            // FrmConfigMissing
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnOk;
            this.ClientSize = new Size(384, 157);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.textDiagnostics);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmConfigMissing";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "WelvaTra :: Configuration Missing";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
