/*
 * A fixed dialog with a prompt, one text box, and OK and Cancel buttons. DefaultResponse and
 * ReturnValue both use the same text box, so the result is whatever text is in it at close. The
 * buttons' DialogResult values tell OK from Cancel.
 */
namespace Tortador.Library.Ui
{
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	///   Asks for one line of text; ReturnValue holds it after OK.
	/// </summary>
	public class InputBoxForm : Form
	{
		private Label labelPrompt;
		private TextBox textResponse;
		private Button buttonOk;
		private Button buttonCancel;

		public InputBoxForm()
		{
			this.InitializeComponent();
		}

		public string Title
		{
			get { return this.Text; }
			set { this.Text = value; }
		}

		public string Prompt
		{
			get { return this.labelPrompt.Text; }
			set { this.labelPrompt.Text = value; }
		}

		public string DefaultResponse
		{
			get { return this.textResponse.Text; }
			set { this.textResponse.Text = value; }
		}

		public string ReturnValue
		{
			get { return this.textResponse.Text; }
		}

		private void InitializeComponent()
		{
			this.labelPrompt = new Label();
			this.textResponse = new TextBox();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();

			this.labelPrompt.Location = new Point(12, 9);
			this.labelPrompt.Name = "labelPrompt";
			this.labelPrompt.Size = new Size(400, 36);

			this.textResponse.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.textResponse.Location = new Point(12, 50);
			this.textResponse.Name = "textResponse";
			this.textResponse.Size = new Size(400, 20);
			this.textResponse.TabIndex = 0;

			this.buttonOk.DialogResult = DialogResult.OK;
			this.buttonOk.Location = new Point(256, 82);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new Size(75, 23);
			this.buttonOk.TabIndex = 1;
			this.buttonOk.Text = "OK";

			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(337, 82);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";

			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(424, 117);
			this.Controls.Add(this.labelPrompt);
			this.Controls.Add(this.textResponse);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InputBoxForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
