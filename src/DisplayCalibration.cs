/*
 * Lets the user type four measured distances for the horizontal and vertical on-screen scales and
 * stores them in displaycalib.xml. The constructor builds the controls, hooks validation, then
 * loads the saved values into the text boxes. Each text change re-parses its box and records pass
 * or fail in the box's Tag. Save is enabled only while all four boxes pass. Save writes a new
 * displaycalib and closes; Abort closes without writing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization; 

namespace EnvoyWatch
{
	/// <summary>
	/// Summary description for DisplayCalibration.
	/// </summary>
	[XmlRoot("displaycalib")]
	public class displaycalib: XmlSerializationBase 
	{ 
		/// <summary>
		/// These values come from the text boxes; a new instance, used when loading fails, keeps
		/// them all at 0.0.
		/// </summary>
		[XmlElement("horiz100")] public double horiz100 = 0.0;
		[XmlElement("horiz200")] public double horiz200 = 0.0;
		[XmlElement("vert100")] public double vert100 = 0.0;
		[XmlElement("vert200")] public double vert200 = 0.0;

		public displaycalib()
		{}

	}

	public class DisplayCalibration : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button b_Save;
		private System.Windows.Forms.Button b_Abort;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.ComponentModel.IContainer components;
		private CalibControl VertScale;
		private CalibControl HorizScale;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tb_Vert200;
		private System.Windows.Forms.TextBox tb_Vert100;
		private System.Windows.Forms.TextBox tb_Horiz200;
		private System.Windows.Forms.TextBox tb_Horiz100;
		private System.Windows.Forms.ErrorProvider errorProvider1;
		private System.Windows.Forms.ToolTip toolTip1;
		private ReSizer rs;
		
		public DisplayCalibration()
		{
			this.InitializeComponent();
			rs = new ReSizer(this, toolTip1);

			// Must run before LoadSettings so that filling the boxes fires textBox_TextChanged and
			// marks the loaded values valid; in the reverse order Save would stay disabled until
			// every box was edited.
			SetValidators();
			LoadSettings();
			HorizScale.horizontal = true;
		}

		private void LoadSettings()
		{
			displaycalib di;
			// A missing or unreadable file shows its error and falls back to a default
			// displaycalib, so the boxes show 0.000 and the form still opens.
			try 
			{ di = (displaycalib)displaycalib.Load("displaycalib.xml",typeof(displaycalib)); }
			catch (Exception e)
			{
				MessageBox.Show(this,e.Message); 
				di = new displaycalib();
			}
			
			
			// N3 gives three decimals with group separators, e.g. 1234.5 becomes "1,234.500" under
			// an en-US culture; double.Parse reads that back because its default style allows
			// thousands separators.
			this.tb_Horiz100.Text = di.horiz100.ToString("N3");
			this.tb_Horiz200.Text = di.horiz200.ToString("N3");
			this.tb_Vert100.Text = di.vert100.ToString("N3");
			this.tb_Vert200.Text = di.vert200.ToString("N3");
		}

		private void SetValidators()
		{
			// Tag holds each box's validity as a bool; setting it to false first lets ValidateAll
			// cast it before any text has been checked.
			tb_Horiz100.Tag = false;
			tb_Horiz200.Tag = false;
			tb_Vert100.Tag = false;
			tb_Vert200.Tag = false;

			tb_Horiz100.TextChanged += new EventHandler(textBox_TextChanged);
			tb_Horiz200.TextChanged += new EventHandler(textBox_TextChanged);
			tb_Vert100.TextChanged += new EventHandler(textBox_TextChanged);
			tb_Vert200.TextChanged += new EventHandler(textBox_TextChanged);
		}

		private void textBox_TextChanged(object sender, EventArgs e)
		{
			TextBox temp = (TextBox)sender;

			// Only a lone space is caught here; other blank or non-numeric text fails in
			// double.Parse below and gets the same error.
			if(temp.Text.Length <= 0 || temp.Text == " ")
			{
				errorProvider1.SetError(temp, "Please enter a value");
				errorProvider1.SetIconAlignment(temp, ErrorIconAlignment.MiddleLeft);
				temp.Tag = false;
			}
			else
			{
				try
				{
					double.Parse(temp.Text);
					// An empty message removes the error icon.
					errorProvider1.SetError(temp, "");
					temp.Tag = true;
				}
				catch
				{
					errorProvider1.SetError(temp, "Please enter a value");
					errorProvider1.SetIconAlignment(temp, ErrorIconAlignment.MiddleLeft);
					temp.Tag = false;
				}
			}
			this.ValidateAll();
		}

		private void ValidateAll()
		{
			// Runs after every edit and once on Load, so Save is enabled only while every box
			// holds a number.
			b_Save.Enabled = (bool)tb_Horiz100.Tag && (bool)tb_Horiz200.Tag &&
				(bool)tb_Vert100.Tag && (bool)tb_Vert200.Tag;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}


		#region InitializeComponent...

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.VertScale = new CalibControl();
			this.b_Save = new System.Windows.Forms.Button();
			this.b_Abort = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.tb_Vert200 = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.tb_Vert100 = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.HorizScale = new CalibControl();
			this.tb_Horiz200 = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.tb_Horiz100 = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// VertScale
			// 
			this.VertScale.Location = new System.Drawing.Point(8, 24);
			this.VertScale.Name = "VertScale";
			this.VertScale.Size = new System.Drawing.Size(70, 220);
			this.VertScale.TabIndex = 0;
			this.VertScale.UseHorizontal = false;
			// 
			// b_Save
			// 
			this.b_Save.Location = new System.Drawing.Point(8, 288);
			this.b_Save.Name = "b_Save";
			this.b_Save.Size = new System.Drawing.Size(280, 23);
			this.b_Save.TabIndex = 1;
			this.b_Save.Text = "Save";
			this.toolTip1.SetToolTip(this.b_Save, "Save new display calibration settings and close window.");
			this.b_Save.Click += new System.EventHandler(this.b_Save_Click);
			// 
			// b_Abort
			// 
			this.b_Abort.Location = new System.Drawing.Point(288, 288);
			this.b_Abort.Name = "b_Abort";
			this.b_Abort.Size = new System.Drawing.Size(288, 23);
			this.b_Abort.TabIndex = 2;
			this.b_Abort.Text = "Abort";
			this.toolTip1.SetToolTip(this.b_Abort, "Close window without making changes.");
			this.b_Abort.Click += new System.EventHandler(this.b_Abort_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.tb_Vert200);
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Controls.Add(this.tb_Vert100);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Controls.Add(this.HorizScale);
			this.groupBox2.Controls.Add(this.tb_Horiz200);
			this.groupBox2.Controls.Add(this.label5);
			this.groupBox2.Controls.Add(this.label6);
			this.groupBox2.Controls.Add(this.tb_Horiz100);
			this.groupBox2.Controls.Add(this.label7);
			this.groupBox2.Controls.Add(this.label8);
			this.groupBox2.Controls.Add(this.VertScale);
			this.groupBox2.Location = new System.Drawing.Point(8, 8);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(568, 272);
			this.groupBox2.TabIndex = 0;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Display Size Calibration";
			// 
			// tb_Vert200
			// 
			this.tb_Vert200.Location = new System.Drawing.Point(464, 240);
			this.tb_Vert200.Name = "tb_Vert200";
			this.tb_Vert200.TabIndex = 13;
			this.tb_Vert200.Text = "";
			this.toolTip1.SetToolTip(this.tb_Vert200, "The measurement in mm between 0 and 200 vertical");
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(368, 240);
			this.label3.Name = "label3";
			this.label3.TabIndex = 12;
			this.label3.Text = "Enter result here";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(88, 232);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(280, 32);
			this.label4.TabIndex = 11;
			this.label4.Text = "On the scale to the left, use a P.D. rule to measure the distance between the poi" +
				"nt 0 and the point 200.";
			// 
			// tb_Vert100
			// 
			this.tb_Vert100.Location = new System.Drawing.Point(464, 192);
			this.tb_Vert100.Name = "tb_Vert100";
			this.tb_Vert100.TabIndex = 10;
			this.tb_Vert100.Text = "";
			this.toolTip1.SetToolTip(this.tb_Vert100, "The measurement in mm between 0 and 100 vertical");
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(368, 192);
			this.label2.Name = "label2";
			this.label2.TabIndex = 9;
			this.label2.Text = "Enter result here";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(88, 184);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(280, 32);
			this.label1.TabIndex = 8;
			this.label1.Text = "On the scale to the left, use a P.D. rule to measure the distance between the poi" +
				"nt 0 and the point 100.";
			// 
			// HorizScale
			// 
			this.HorizScale.Location = new System.Drawing.Point(176, 16);
			this.HorizScale.Name = "HorizScale";
			this.HorizScale.Size = new System.Drawing.Size(220, 70);
			this.HorizScale.TabIndex = 1;
			this.HorizScale.UseHorizontal = false;
			// 
			// tb_Horiz200
			// 
			this.tb_Horiz200.Location = new System.Drawing.Point(464, 144);
			this.tb_Horiz200.Name = "tb_Horiz200";
			this.tb_Horiz200.TabIndex = 7;
			this.tb_Horiz200.Text = "";
			this.toolTip1.SetToolTip(this.tb_Horiz200, "The measurement in mm between 0 and 200 horizontal");
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(368, 144);
			this.label5.Name = "label5";
			this.label5.TabIndex = 6;
			this.label5.Text = "Enter result here";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(88, 136);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(280, 32);
			this.label6.TabIndex = 5;
			this.label6.Text = "Use a P.D. rule to measure the distance between the point 0 and the point 200 on " +
				"the scale above.";
			this.toolTip1.SetToolTip(this.label6, "The measurement in mm between 0 and 200 horizontal");
			// 
			// tb_Horiz100
			// 
			this.tb_Horiz100.Location = new System.Drawing.Point(464, 96);
			this.tb_Horiz100.Name = "tb_Horiz100";
			this.tb_Horiz100.TabIndex = 4;
			this.tb_Horiz100.Text = "";
			this.toolTip1.SetToolTip(this.tb_Horiz100, "The measurement in mm between 0 and 100 horizontal");
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(368, 96);
			this.label7.Name = "label7";
			this.label7.TabIndex = 3;
			this.label7.Text = "Enter result here";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(88, 88);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(280, 32);
			this.label8.TabIndex = 2;
			this.label8.Text = "Use a P.D. rule to measure the distance between the point 0 and the point 100 on " +
				"the scale above.";
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			this.errorProvider1.DataMember = "";
			// 
			// DisplayCalibration
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(584, 320);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.b_Abort);
			this.Controls.Add(this.b_Save);
			this.Name = "DisplayCalibration";
			this.Text = "DisplayCalibration";
			this.Load += new System.EventHandler(this.DisplayCalibration_Load);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private void b_Save_Click(object sender, System.EventArgs e)
		{
			displaycalib d = new displaycalib();
			// Parsing cannot fail as long as Save is enabled only when all four boxes parsed.
			d.horiz100 = Double.Parse(tb_Horiz100.Text);
			d.horiz200 = Double.Parse(tb_Horiz200.Text);
			d.vert100 = Double.Parse(tb_Vert100.Text);
			d.vert200 = Double.Parse(tb_Vert200.Text);
			// Overwrites any earlier file through XmlSerializationBase.Save.
			d.Save("displaycalib.xml");
			this.Close();
		}

		private void DisplayCalibration_Load(object sender, System.EventArgs e)
		{
			this.ValidateAll();
			this.tb_Horiz100.Focus();
		}

		private void b_Abort_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

	}
}
