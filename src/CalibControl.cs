/*
 * Paints a calibration scale on a user control: a horizontal ruler or a vertical one, marked 0,
 * 100 and 200 at 100-pixel spacing around the control's centre. OnPaint clears to BackColor and
 * draws the lines and labels in ForeColor. It calls MeasureDisplayStringWidth to place the labels
 * by their rendered width. The horizontal field, set by the constructor or UseHorizontal, picks
 * the layout.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace EnvoyWatch
{
	/// <summary>
	/// Summary description for CalibControl.
	/// </summary>
	public class CalibControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Assigning this field directly does not repaint the control, while UseHorizontal does.
		/// </summary>
		public bool horizontal=false;

		[
		Bindable(false),
		Browsable(true),
		Category("Initialization"),
		DefaultValue(true),
		Description("Set true to display a horizontal calibration grid.")
		]
		public bool UseHorizontal
		{
			get { return horizontal; }
			set {
				horizontal=value;
				// Invalidate marks the control dirty and Update paints it at once, so the new
				// layout shows immediately.
				Invalidate();
				Update();
			}
		}

		public CalibControl(bool horizontal)
		{
			this.horizontal=horizontal;
			InitializeComponent();
		}

		public CalibControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Measures the text with MeasureCharacterRanges on a throwaway control's Graphics, which
		/// gives tighter bounds than MeasureString's padded result.
		/// </summary>
		public int MeasureDisplayStringWidth(string text, Font font)
		{
			// Make a new control to have a gfx connection
			using (Control c = new Control())
			{
				Graphics gfx = c.CreateGraphics();

				StringFormat format = new StringFormat();
				RectangleF rect = new RectangleF(0,0, 1000,1000);
		
				// A single range covering the whole string, so regions[0] bounds all of the text.
				CharacterRange[] ranges = { new CharacterRange(0,text.Length) };
		
				format.SetMeasurableCharacterRanges(ranges);
		
				Region[] regions = gfx.MeasureCharacterRanges(text,font, rect,
					format);
				rect = regions[0].GetBounds(gfx);
				regions[0].Dispose();
				format.Dispose();
		
				gfx.Dispose();
		
				// The cast truncates, so a width of 23.7 returns 23.
				return (int)rect.Width;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.SmoothingMode=SmoothingMode.AntiAlias;
			e.Graphics.Clear(BackColor);
			
			if (horizontal)
			{
				// The line runs 200 px, from centre-100 to centre+100, raised by half a font
				// height. End and centre ticks drop one font height. With Width 300, Height 100
				// and Font.Height 14, the line runs from (50,43) to (250,43) and the ticks reach
				// y=57.
				e.Graphics.DrawLine(new Pen(ForeColor,1), Width/2-100,Height/2-Font.Height/2, Width/2+100,Height/2-Font.Height/2);
				e.Graphics.DrawLine(new Pen(ForeColor,1), Width/2-100,Height/2-Font.Height/2, Width/2-100,Height/2+Font.Height/2);
				e.Graphics.DrawLine(new Pen(ForeColor,1), Width/2+100,Height/2-Font.Height/2, Width/2+100,Height/2+Font.Height/2);
				e.Graphics.DrawLine(new Pen(ForeColor,1), Width/2,Height/2-Font.Height/2, Width/2,Height/2+Font.Height/2);
			
				// Each label sits under its tick and is centred by subtracting half its measured
				// width.
				e.Graphics.DrawString("0",Font, new SolidBrush(ForeColor), Width/2-100-MeasureDisplayStringWidth("0",Font)/2,Height/2+Font.Height/2);
				e.Graphics.DrawString("100",Font, new SolidBrush(ForeColor), Width/2-MeasureDisplayStringWidth("100",Font)/2,Height/2+Font.Height/2);
				e.Graphics.DrawString("200",Font, new SolidBrush(ForeColor), Width/2+100-MeasureDisplayStringWidth("200",Font)/2,Height/2+Font.Height/2);
			}
			else
			{
				// The vertical line sits half the width of "100" left of centre. Its ticks span
				// that width, so the labels fit beside them.
				e.Graphics.DrawLine(new Pen(ForeColor,1), Width/2-MeasureDisplayStringWidth("100",Font)/2,Height/2-100, Width/2-MeasureDisplayStringWidth("100",Font)/2,Height/2+100);
				e.Graphics.DrawLine(new Pen(ForeColor,1), Width/2-MeasureDisplayStringWidth("100",Font)/2,Height/2-100, Width/2+MeasureDisplayStringWidth("100",Font)/2,Height/2-100);
				e.Graphics.DrawLine(new Pen(ForeColor,1), Width/2-MeasureDisplayStringWidth("100",Font)/2,Height/2, Width/2+MeasureDisplayStringWidth("100",Font)/2,Height/2);
				e.Graphics.DrawLine(new Pen(ForeColor,1), Width/2-MeasureDisplayStringWidth("100",Font)/2,Height/2+100, Width/2+MeasureDisplayStringWidth("100",Font)/2,Height/2+100);
			
				// Labels start at each tick's right end, raised half a font height to centre on
				// it, with "0" at the top.
				e.Graphics.DrawString("0",Font, new SolidBrush(ForeColor), Width/2+MeasureDisplayStringWidth("100",Font)/2,Height/2-100-Font.Height/2);
				e.Graphics.DrawString("100",Font, new SolidBrush(ForeColor), Width/2+MeasureDisplayStringWidth("100",Font)/2,Height/2-Font.Height/2);
				e.Graphics.DrawString("200",Font, new SolidBrush(ForeColor), Width/2+MeasureDisplayStringWidth("100",Font)/2,Height/2+100-Font.Height/2);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposing is true only for an explicit Dispose call, and only then are the designer
			// components released.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
