/*
 * Lays out five labelled rows 28 pixels apart in InitializeComponent and fills them from the
 * settings in the constructor. Only b_OK_Click writes them back; Cancel closes through its preset
 * DialogResult.
 */
using System.IO.Ports;
using System.Windows.Forms;

namespace EnvoyWatch
{
	/// <summary>
	/// Edits the port settings. OK writes the values into the settings object; Cancel leaves it
	/// as it was.
	/// </summary>
	public class SettingsForm : System.Windows.Forms.Form
	{
		private CommBase.CommBaseSettings settings;
		private System.Windows.Forms.TextBox tb_Port;
		private System.Windows.Forms.NumericUpDown nud_Baud;
		private System.Windows.Forms.NumericUpDown nud_DataBits;
		private System.Windows.Forms.ComboBox cb_Parity;
		private System.Windows.Forms.ComboBox cb_StopBits;
		private System.Windows.Forms.Button b_OK;
		private System.Windows.Forms.Button b_Cancel;

		public SettingsForm(CommBase.CommBaseSettings settings)
		{
			this.settings = settings;
			InitializeComponent();
			tb_Port.Text = settings.portName;
			nud_Baud.Value = settings.baudRate;
			nud_DataBits.Value = settings.dataBits;
			// The lists hold the enum values themselves, so SelectedItem matches the stored value
			// and casts straight back in b_OK_Click.
			cb_Parity.SelectedItem = settings.parity;
			cb_StopBits.SelectedItem = settings.stopBits;
		}

		private void InitializeComponent()
		{
			this.tb_Port = new System.Windows.Forms.TextBox();
			this.nud_Baud = new System.Windows.Forms.NumericUpDown();
			this.nud_DataBits = new System.Windows.Forms.NumericUpDown();
			this.cb_Parity = new System.Windows.Forms.ComboBox();
			this.cb_StopBits = new System.Windows.Forms.ComboBox();
			this.b_OK = new System.Windows.Forms.Button();
			this.b_Cancel = new System.Windows.Forms.Button();
			string[] labels = { "Port", "Baud rate", "Data bits", "Parity", "Stop bits" };
			Control[] boxes = { tb_Port, nud_Baud, nud_DataBits, cb_Parity, cb_StopBits };
			for (int i = 0; i < boxes.Length; i++)
			{
				Label l = new Label();
				l.Text = labels[i];
				l.Location = new System.Drawing.Point(8, 12 + i * 28);
				l.Size = new System.Drawing.Size(72, 20);
				boxes[i].Location = new System.Drawing.Point(88, 8 + i * 28);
				boxes[i].Size = new System.Drawing.Size(144, 21);
				boxes[i].TabIndex = i;
				this.Controls.Add(l);
				this.Controls.Add(boxes[i]);
			}
			this.nud_Baud.Maximum = 921600;
			this.nud_DataBits.Minimum = 5;
			this.nud_DataBits.Maximum = 8;
			this.cb_Parity.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cb_Parity.Items.AddRange(new object[] { Parity.None, Parity.Odd, Parity.Even, Parity.Mark, Parity.Space });
			this.cb_StopBits.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cb_StopBits.Items.AddRange(new object[] { StopBits.One, StopBits.OnePointFive, StopBits.Two });
			this.b_OK.Text = "OK";
			this.b_OK.Location = new System.Drawing.Point(8, 152);
			this.b_OK.Click += new System.EventHandler(this.b_OK_Click);
			this.b_Cancel.Text = "Cancel";
			this.b_Cancel.Location = new System.Drawing.Point(157, 152);
			this.b_Cancel.DialogResult = DialogResult.Cancel;
			this.Controls.Add(this.b_OK);
			this.Controls.Add(this.b_Cancel);
			this.AcceptButton = this.b_OK;
			this.CancelButton = this.b_Cancel;
			this.ClientSize = new System.Drawing.Size(240, 184);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Text = "Port Config";
		}

		private void b_OK_Click(object sender, System.EventArgs e)
		{
			settings.portName = tb_Port.Text;
			settings.baudRate = (int)nud_Baud.Value;
			settings.dataBits = (int)nud_DataBits.Value;
			settings.parity = (Parity)cb_Parity.SelectedItem;
			settings.stopBits = (StopBits)cb_StopBits.SelectedItem;
			// Setting DialogResult closes the modal dialog, and ShowDialog returns OK.
			this.DialogResult = DialogResult.OK;
		}
	}
}
