/*
 * ReSizer scales every control on a form in proportion to the form's client area, and also sets up
 * focus behaviour: highlight colours on focus, Enter acting as Tab, select-all on focus, cleared
 * tab stops, system flat style and a form icon. The constructor defers all work to the form's
 * first Load. DefaultLoad then runs FixFlatStyle and walks the control tree with AddStuff, storing
 * each control's size, position, font and parent client size as a DefLocation in the hash. Each
 * later SizeChanged runs Form_Resize, which walks the same tree with ResizeStuff and rescales from
 * the stored values. DataGrid column widths are recorded in DefLocation.TStyles and refitted by
 * DataGrid_Resize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace EnvoyWatch
{
	public class ReSizer
	{
		/// <summary>
		/// Manifest resource name that FixFlatStyle loads as the form icon; a missing or bad
		/// resource is swallowed and the icon is left unchanged.
		/// </summary>
		public string defaulticonresource;
		/// <summary>
		/// Written into the name attribute of the generated manifest; a null value concatenates as
		/// an empty string.
		/// </summary>
		public string defaultprogramname;

		/// <summary>
		/// Form size at the last handled resize; Form_Resize compares against it and returns early
		/// when the size has not changed.
		/// </summary>
		private Size LastSize;
		/// <summary>
		/// Maps each recorded control to its DefLocation. ResizeStuff returns before recursing when
		/// a control is absent, so the children of unrecorded controls are not scaled either.
		/// </summary>
		Hashtable hash;
		Control myForm;
		/// <summary>
		/// The delegate DefaultLoad adds to the form's SizeChanged; this same instance is what
		/// removing the handler needs.
		/// </summary>
		public EventHandler eh;
		/// <summary>
		/// When set, stretched PictureBoxes and PrintEnginePreview controls scale by the smaller of
		/// the width and height factors, keeping their aspect ratio.
		/// </summary>
		public bool picturefix = false;
		/// <summary>
		/// When set, RecursiveFixFlatStyle does not make Enter move to the next control in
		/// single-line TextBoxes.
		/// </summary>
		public bool dontfixenterkey = false;
		/// <summary>
		/// Re-entrancy guard for Form_Resize; sizing controls during a pass can raise events that
		/// are wired back to Form_Resize.
		/// </summary>
		public bool runningresize = false;
		/// <summary>
		/// Grids that DataGrid_Resize is currently fitting. Setting column widths raises
		/// WidthChanged, which calls DataGrid_Resize again; the containment check returns on those
		/// nested calls.
		/// </summary>
		Hashtable ReSizingDataGridHash;
		/// <summary>
		/// Counter appended to the grid name so each key added to ReSizingDataGridHash is unique.
		/// </summary>
		int ReSizingDataGridHashNum;
		/// <summary>
		/// Guard that stops FocusBestControl from running again while an earlier call is still
		/// focusing a control.
		/// </summary>
		bool focusbestbusy = false;

		/// <summary>
		/// Nothing is measured here. defaulticonresource and defaultprogramname must be set before
		/// the form's first Load, because DefaultLoad reads them through FixFlatStyle.
		/// </summary>
		public ReSizer(Form f)
		{
			myForm = f;
			hash = new Hashtable();
			ReSizingDataGridHash = new Hashtable();
			// DefaultLoad records the sizes at the form's first Load, after Mono has scaled the
			// form for its font; Mono raises Load again on every handle re-creation.
			f.Load += new EventHandler(FirstLoad);
		}

		/// <summary>
		/// Tooltips are copied at construction time, before Load, so they must already be assigned
		/// to the controls.
		/// </summary>
		public ReSizer(Form f, ToolTip tt) : this(f)
		{
			FixToolTips(f, tt);
		}

		/// <summary>
		/// Removing a new delegate works because delegates compare equal by target and method, so
		/// FirstLoad unhooks itself and DefaultLoad runs once.
		/// </summary>
		void FirstLoad(object sender, EventArgs e)
		{
			((Form)sender).Load -= new EventHandler(FirstLoad);
			DefaultLoad();
		}

		/// <summary>
		/// Attached only to single-line TextBoxes. Sending Tab moves focus forward, so Enter
		/// behaves like Tab.
		/// </summary>
		void FixEnterKey(object sender, KeyEventArgs e)
		{
			if (e.KeyCode.Equals(Keys.Enter))
				SendKeys.Send("{TAB}");
		}

		/// <summary>
		/// Runs a resize pass directly, but Form_Resize still does nothing unless the form size
		/// differs from LastSize.
		/// </summary>
		void FixSize()
		{
			Form_Resize(null, null);
		}

		/// <summary>
		/// LastSize is set before SizeChanged is hooked, and recording finishes before the hook is
		/// added, so no resize pass can run against an empty hash.
		/// </summary>
		void DefaultLoad()
		{
			LastSize = myForm.Size;
			FixFlatStyle(myForm);
			foreach (Control ctl in myForm.Controls)
				AddStuff(myForm.ClientSize.Width, myForm.ClientSize.Height, ctl);
			eh = new EventHandler(Form_Resize);
			myForm.SizeChanged += eh;
			myForm.Invalidate();
			myForm.Update();
		}

        /// <summary>
        /// Gives each direct child of c the same tip, so the tip also appears over a
        /// NumericUpDown's inner edit and button parts.
        /// </summary>
        public void FixToolTip(Control c, ToolTip tt, string tipText)
        {
            for (int ii = 0; ii < c.Controls.Count; ii++)
            {
                tt.SetToolTip(c.Controls[ii], tipText);
            }
        }

	    /// <summary>
	    /// Only NumericUpDown controls get their tip copied; other containers are searched
	    /// recursively, and a NumericUpDown's own children are not searched.
	    /// </summary>
	    public void FixToolTips(Control c, ToolTip tt)
        {
            for (int ii = 0; ii < c.Controls.Count; ii++)
            {
                if (c.Controls[ii].GetType().Name == "NumericUpDown")
                {
                    var s = tt.GetToolTip(c.Controls[ii]);
                    FixToolTip(c.Controls[ii], tt, s);
                }
                else if (c.Controls[ii].Controls.Count > 0)
                    FixToolTips(c.Controls[ii], tt);
            }
        }

        /// <summary>
        /// w and h are the client size of cl's parent at recording time; ResizeStuff later divides
        /// the new parent client size by them. Each child is recorded against cl's own client size,
        /// so scaling is relative at every level.
        /// </summary>
        public void AddStuff(int w, int h, Control cl)
		{
			// HScrollBar and VScrollBar have different type names and pass this check. The
			// lowercase test before hash.Add keeps them out of the hash instead, although their
			// children are still visited.
			if (cl.GetType().ToString() == "System.Windows.Forms.ScrollBar") return;
			DefLocation defLocation = new DefLocation();
			defLocation.setDefW(cl.Width);
			defLocation.setDefH(cl.Height);
			defLocation.setDefCX(cl.Location.X);
			defLocation.setDefCY(cl.Location.Y);
			defLocation.setFont(cl.Font);
			defLocation.setStartW(w);
			defLocation.setStartH(h);
			// Changing tabs calls Form_Resize, which returns unless the form size has also changed
			// since LastSize.
			if (cl.GetType().ToString() == "System.Windows.Forms.TabControl")
			{
				TabControl tc = (TabControl)cl;
				tc.SelectedIndexChanged += new EventHandler(this.Form_Resize);
			}
			// Column widths go into TStyles in one flat list, table style by table style and
			// column by column; ResizeStuff reads them back in the same order. A failed cast is
			// logged and the grid is recorded without widths.
			if (cl.GetType().ToString().IndexOf("CustDataGrid") != -1 || cl.GetType().ToString() == "System.Windows.Forms.CustDataGrid")
			{
				try
				{
					DataGrid dg = (DataGrid)cl;
					for (int i = 0; i < dg.TableStyles.Count; i++)
						for (int j = 0; j < dg.TableStyles[i].GridColumnStyles.Count; j++)
						{
							defLocation.TStyles.Add(dg.TableStyles[i].GridColumnStyles[j].Width);
							dg.TableStyles[i].GridColumnStyles[j].WidthChanged += new EventHandler(DataGrid_Resize);
						}
					dg.FontChanged += new EventHandler(DataGrid_Resize);
					dg.SizeChanged += new EventHandler(DataGrid_Resize);
				}
				catch (Exception e)
				{
				    Common.writeError(e);
				}
			}
			// Hashtable.Add throws on a duplicate key, so recording the same control a second time
			// fails.
			if (cl.GetType().ToString().ToLower().IndexOf("scrollbar") == -1)
				hash.Add(cl, defLocation);
			foreach (Control ctl in cl.Controls)
				AddStuff(cl.ClientSize.Width, cl.ClientSize.Height, ctl);
		}

		/// <summary>
		/// Scales each recorded control from its stored values against the form's current client
		/// size. runningresize and the LastSize check together stop nested and redundant passes.
		/// </summary>
		public void Form_Resize(object sender, EventArgs e)
		{
			if (runningresize) return;
			if (myForm.Size.Height == LastSize.Height && myForm.Size.Width == LastSize.Width) return;
			runningresize = true;
			LastSize = myForm.Size;
			// Suspending layout prevents a layout pass after each individual size or location
			// change.
			myForm.SuspendLayout();
			foreach (Control ctl in myForm.Controls)
				ResizeStuff(myForm.ClientSize.Width, myForm.ClientSize.Height, ctl);
			myForm.ResumeLayout();
			runningresize = false;
		}

		/// <summary>
		/// Fits a grid's columns to its width minus 4 pixels. Sender is either the grid itself
		/// (font or size change) or a column style (width change).
		/// </summary>
		public void DataGrid_Resize(object sender, EventArgs e)
		{
			DataGridColumnStyle DGts;
			DataGrid dg;
			if (sender.GetType().ToString() == "System.Windows.Forms.DataGrid" || sender.GetType().ToString().IndexOf("CustDataGrid") != -1)
			{
				dg = (DataGrid)sender;
				if (dg.TableStyles.Count == 0) return;
				DGts = dg.TableStyles[0].GridColumnStyles[0];
			}
			else if (sender.GetType().ToString().IndexOf("Column") != -1)
			{
				DGts = (DataGridColumnStyle)sender;
				dg = DGts.DataGridTableStyle.DataGrid;
			}
			else return;
			// Returns if this grid is already being fitted, which stops the WidthChanged events
			// raised by the width changes below.
			if (ReSizingDataGridHash.Count > 0 && ReSizingDataGridHash.ContainsValue(dg)) return;
			// Prevent recursion
			string safename = dg.Name + ++ReSizingDataGridHashNum;
			ReSizingDataGridHash.Add(safename, dg);

			// set each column width
			int w = dg.Width;
			// f is 1, so the scaling at 185 keeps each width and the loop only adds them up.
			double f = 1;
			for (int i = 0; i < dg.TableStyles.Count; i++)
				if (dg.TableStyles[i].GridColumnStyles.Count == 1 && w > 4)
					dg.TableStyles[i].GridColumnStyles[0].Width = (w - 4);
				else if (dg.TableStyles[i].GridColumnStyles.Count > 0)
				{
					// Example: columns of 100 and 150 in a 300-pixel grid give tw = 250, so the
					// last column grows by 300 - 250 - 4 = 46, to 196.
					int tw = 0;
					int j = 0;
					for (; j < dg.TableStyles[i].GridColumnStyles.Count; j++)
					{
						dg.TableStyles[i].GridColumnStyles[j].Width = (int)(dg.TableStyles[i].GridColumnStyles[j].Width * f);
						tw += dg.TableStyles[i].GridColumnStyles[j].Width;
						// Text box columns have their editing TextBox hidden.
						if (dg.TableStyles[i].GridColumnStyles[j].GetType().ToString().IndexOf("TextBox") != -1)
						{
							var dt = (DataGridTextBoxColumn)dg.TableStyles[i].GridColumnStyles[j];
							dt.TextBox.Visible = false;
						}
					}
					// Compensate for round off errors, etc.
					if (tw != w - 4 && w > 4)
						dg.TableStyles[i].GridColumnStyles[j - 1].Width = dg.TableStyles[i].GridColumnStyles[j - 1].Width + (w - tw - 4);
				}
			// Removing the key allows later events to fit this grid again.
			ReSizingDataGridHash.Remove(safename);
		}

		/// <summary>
		/// wf and hf are percentages of the recorded parent client size. Example: recorded 400x300,
		/// now 600x300 gives wf 150 and hf 100. A control at (40,20) sized 100x30 becomes (60,20)
		/// sized 150x30, and a 10pt font stays 10pt because the smaller factor is used.
		/// </summary>
		private void ResizeStuff(int w, int h, Control ctl)
		{
			if (!hash.ContainsKey(ctl)) return;
			DefLocation loc = (DefLocation)hash[ctl];
			// If the parent had no client area when recorded, scaling is skipped to avoid dividing
			// by zero, but children are still visited.
			if (loc.getDefStartW() != 0 && loc.getDefStartH() != 0)
			{
				int xoffset = 0;
				int yoffset = 0;
				double wf = ((double)w * 100 / loc.getDefStartW());
				double hf = ((double)h * 100 / loc.getDefStartH());
				if (ctl.GetType().ToString().IndexOf("PrintEnginePreview") != -1 && picturefix)
					if (wf < hf)
						hf = wf;
					else
						wf = hf;

				// A stretched picture uses the smaller factor for both sides and is centred by
				// half the space lost. Example: recorded height 100, wf 120, hf 150 gives oh 150,
				// nh 120 and yoffset 15.
				if (ctl.GetType().ToString().IndexOf("PictureBox") != -1 && picturefix)
				{
					PictureBox pb = (PictureBox)ctl;
					if (pb.SizeMode == PictureBoxSizeMode.StretchImage)
						if (wf < hf)
						{
							int oh = (int)(loc.getDefH() * hf / 100);
							hf = wf;
							int nh = (int)(loc.getDefH() * hf / 100);
							yoffset = (oh - nh) / 2;
						}
						else
						{
							int ow = (int)(loc.getDefW() * wf / 100);
							wf = hf;
							int nw = (int)(loc.getDefW() * wf / 100);
							xoffset = (ow - nw) / 2;
						}
				}
				// dg.Width here is still the width from before this pass, because ctl.Width is set
				// below. If the new width differs, SizeChanged runs DataGrid_Resize, which refits
				// the columns.
				if (ctl.GetType().ToString().IndexOf("CustDataGrid") != -1 || ctl.GetType().ToString() == "System.Windows.Forms.DataGrid")
				{
					if (loc.TStyles.Count != 0)
					{
						int idx = 0;
						DataGrid dg = (DataGrid)ctl;
						for (int idx2 = 0; idx2 < dg.TableStyles.Count; idx2++)
						{
							int tw = dg.Width;
							int j = 0;
							for (; j < dg.TableStyles[idx2].GridColumnStyles.Count - 1; j++)
							{
								// idx walks TStyles across all table styles, so the grid's table
								// styles and columns must match what AddStuff recorded.
								dg.TableStyles[idx2].GridColumnStyles[j].Width = (int)((int)loc.TStyles[idx] * wf / 100);
								tw -= dg.TableStyles[idx2].GridColumnStyles[j].Width;
								idx++;
							}
							// Compensate for round off errors, etc. The last column's stored
							// width is skipped too, so idx starts the next table style.
							if (j < dg.TableStyles[idx2].GridColumnStyles.Count)
							{
								dg.TableStyles[idx2].GridColumnStyles[j].Width = tw;
								idx++;
							}
						}
					}
				}
				Point pp = new Point((int)(loc.getDefCX() * wf / 100) + xoffset, (int)(loc.getDefCY() * hf / 100) + yoffset);
				int width = (int)(loc.getDefW() * wf / 100);
				// Width and height are clamped to at least 1 pixel.
				if (width <= 0) width = 1;
				ctl.Width = width;
				int height = (int)(loc.getDefH() * hf / 100);
				if (height <= 0) height = 1;
				ctl.Height = height;
				ctl.Location = pp;
				double fontSize;
				// The smaller factor keeps text inside both dimensions; the result is never below
				// 1pt. Example: 9pt at wf 80 and hf 120 becomes 7.2pt.
				if (wf < hf)
					fontSize = loc.getFont().Size * wf / 100;
				else
					fontSize = loc.getFont().Size * hf / 100;
				if (fontSize < 1) fontSize = 1.0f;
				// The font is rebuilt each pass from the recorded font, so repeated resizes do not
				// build up rounding errors.
				ctl.Font = new Font(loc.getFont().FontFamily, (float)fontSize, loc.getFont().Style);
			}
			// Clears any text selection in the combo box; this also runs when scaling was skipped.
			if (ctl.GetType().ToString().IndexOf("ComboBox") != -1)
			{
				ComboBox cb = (ComboBox)ctl;
				cb.Select(0, 0);
			}

			// Children use this control's new client size, matching the sizes AddStuff recorded
			// them against.
			foreach (Control ctl2 in ctl.Controls)
				ResizeStuff(ctl.ClientSize.Width, ctl.ClientSize.Height, ctl2);
		}
		/// <summary>
		/// Clears TabStop on controls whose type name contains GroupBox, Panel or Label, both FRM
		/// itself and each child, so tabbing skips them. Each child is handled in the loop and
		/// again as FRM in the recursive call.
		/// </summary>
		void RecursiveFixGroupTabOrder(Control FRM)
		{
			if (FRM.GetType().ToString().IndexOf("GroupBox") != -1)
			{
				GroupBox gb = (GroupBox)FRM;
				gb.TabStop = false;
			}
			else if (FRM.GetType().ToString().IndexOf("Panel") != -1)
			{
				Panel p = (Panel)FRM;
				p.TabStop = false;
			}
			else if (FRM.GetType().ToString().IndexOf("Label") != -1)
			{
				Label l = (Label)FRM;
				l.TabStop = false;
			}
			for (int i = 0; i < FRM.Controls.Count; i++)
			{
				if (FRM.Controls[i].GetType().ToString().IndexOf("GroupBox") != -1)
				{
					GroupBox gb = (GroupBox)FRM.Controls[i];
					gb.TabStop = false;
				}
				else if (FRM.Controls[i].GetType().ToString().IndexOf("Panel") != -1)
				{
					Panel p = (Panel)FRM.Controls[i];
					p.TabStop = false;
				}
				else if (FRM.Controls[i].GetType().ToString().IndexOf("Label") != -1)
				{
					Label l = (Label)FRM.Controls[i];
					l.TabStop = false;
				}
				if (FRM.Controls.Count > 0)
					RecursiveFixGroupTabOrder(FRM.Controls[i]);
			}
		}

		/// <summary>
		/// Wires the focus and colour handlers to combo boxes, NumericUpDowns, TextBoxes and
		/// RichTextBoxes, makes Enter act as Tab, and sets FlatStyle.System, all recursively
		/// through the control tree.
		/// </summary>
		void RecursiveFixFlatStyle(Control FRM)
		{
			for (int i = 0; i < FRM.Controls.Count; i++)
			{
				if (FRM.Controls[i].GetType().ToString().IndexOf("ComboBox") != -1)
					try
					{
						ComboBox cb = (ComboBox)FRM.Controls[i];
						cb.Enter += new EventHandler(c_Enter);
						cb.Leave += new EventHandler(c_Leave);
						cb.EnabledChanged += new EventHandler(c_Leave);
					}
					catch (Exception e)
					{
						Common.writeError(e);
					}
				else
					if (FRM.Controls[i].GetType().ToString().IndexOf("NumericUpDown") != -1)
						try
						{
							NumericUpDown nud = (NumericUpDown)FRM.Controls[i];
							nud.GotFocus += new EventHandler(c_GotFocus);
							nud.Click += new EventHandler(c_GotFocus);
							nud.Enter += new EventHandler(c_Enter);
							nud.Leave += new EventHandler(c_Leave);
							nud.EnabledChanged += new EventHandler(c_Leave);
						}
						catch (Exception e)
						{
							Common.writeError(e);
						}
					else if (FRM.Controls[i].GetType().ToString().IndexOf("TextBox") != -1)
						if (FRM.Controls[i].GetType().ToString().ToLower().Equals("system.windows.forms.textbox"))
						{
							try
							{
								TextBox tb = (TextBox)FRM.Controls[i];
								tb.GotFocus += new EventHandler(c_GotFocus);
								tb.Click += new EventHandler(c_GotFocus);
								tb.Enter += new EventHandler(c_Enter);
								tb.Leave += new EventHandler(c_Leave);
								tb.EnabledChanged += new EventHandler(c_Leave);
							}
							catch (Exception e)
							{
								Common.writeError(e);
							}
						}
						else if(FRM.Controls[i].GetType().ToString().ToLower().Equals("system.windows.forms.richtextbox"))
						{
							try
							{
								RichTextBox tb = (RichTextBox)FRM.Controls[i];
								tb.GotFocus += new EventHandler(c_GotFocus);
								tb.Click += new EventHandler(c_GotFocus);
								tb.Enter += new EventHandler(c_Enter);
								tb.Leave += new EventHandler(c_Leave);
								tb.EnabledChanged += new EventHandler(c_Leave);
							}
							catch (Exception e)
							{
								Common.writeError(e);
							}
						}
				// Enter acts as Tab only in exact TextBox instances that are single-line, and only
				// when dontfixenterkey is false.
				if (!dontfixenterkey && FRM.Controls[i].GetType().ToString() == "System.Windows.Forms.TextBox")
				{
					try
					{
						TextBox z = (TextBox)FRM.Controls[i];
						if (!z.Multiline)
							FRM.Controls[i].KeyDown += new KeyEventHandler(FixEnterKey);
					}
					catch
					{ }
				}
				// Looking the property up by name reaches every control that exposes FlatStyle
				// without casting to each type.
				PropertyDescriptor flatStylePropertyDescriptor = TypeDescriptor.GetProperties(FRM.Controls[i]).Find("FlatStyle", false);
				if (flatStylePropertyDescriptor != null)
				{
					bool nochange = false;
					// Labels aligned centre or right, and Buttons that have an Image, keep their
					// current flat style.
					if (FRM.Controls[i].GetType().ToString() == "System.Windows.Forms.Label")
					{
						PropertyDescriptor ta = TypeDescriptor.GetProperties(FRM.Controls[i]).Find("TextAlign", false);
						if (ta != null)
							if (ta.GetValue(FRM.Controls[i]).ToString().IndexOf("Center") != -1 || ta.GetValue(FRM.Controls[i]).ToString().IndexOf("Right") != -1)
								nochange = true;
					}
					if (FRM.Controls[i].GetType().ToString() == "System.Windows.Forms.Button")
					{
						PropertyDescriptor ta = TypeDescriptor.GetProperties(FRM.Controls[i]).Find("Image", false);
						if (ta != null)
							if (ta.GetValue(FRM.Controls[i]) != null)
								nochange = true;
					}
					if (!nochange)
						flatStylePropertyDescriptor.SetValue(FRM.Controls[i], FlatStyle.System);
				}
				if (FRM.Controls.Count > 0)
					RecursiveFixFlatStyle(FRM.Controls[i]);
			}
		}

		/// <summary>
		/// Called from DefaultLoad before any sizes are recorded. The version test passes for 5.1
		/// and above (5.0 fails, 6.0 passes) and writes a manifest next to the executable if none
		/// exists.
		/// </summary>
		public void FixFlatStyle(Control FRM)
		{
			FRM.GotFocus += new EventHandler(FRM_Enter);
			RecursiveFixGroupTabOrder(FRM);
			if (Environment.OSVersion.Version.Major > 5 || (Environment.OSVersion.Version.Major > 4 && Environment.OSVersion.Version.Minor > 0))
				if (!File.Exists(System.Windows.Forms.Application.ExecutablePath + ".manifest"))
				{
					// A folder the user cannot write to leaves the program without a manifest.
					try
					{
						// The manifest declares a dependency on the common-controls assembly,
						// which enables visual styles. Windows reads it when the process starts,
						// so it affects only later runs.
						StreamWriter oStreamWriter = File.CreateText(System.Windows.Forms.Application.ExecutablePath + ".manifest");
						oStreamWriter.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
						oStreamWriter.WriteLine("<assembly xmlns=\"urn:schemas-microsoft-com:asm.v1\" manifestVersion=\"1.0\">");
						oStreamWriter.WriteLine("<assemblyIdentity");
						oStreamWriter.WriteLine("version=\"" + System.Windows.Forms.Application.ProductVersion + "\"");
						oStreamWriter.WriteLine("processorArchitecture=\"X86\"");
						oStreamWriter.WriteLine("name=\"" + defaultprogramname + "\"");
						oStreamWriter.WriteLine("type=\"win32\"");
						oStreamWriter.WriteLine("/>");
						oStreamWriter.WriteLine("<description>.NET control deployment tool</description>");
						oStreamWriter.WriteLine("<dependency>");
						oStreamWriter.WriteLine("<dependentAssembly>");
						oStreamWriter.WriteLine("<assemblyIdentity");
						oStreamWriter.WriteLine("type=\"win32\"");
						oStreamWriter.WriteLine("name=\"Microsoft.Windows.Common-Controls\"");
						oStreamWriter.WriteLine("version=\"6.0.0.0\"");
						oStreamWriter.WriteLine("processorArchitecture=\"X86\"");
						oStreamWriter.WriteLine("publicKeyToken=\"6595b64144ccf1df\"");
						oStreamWriter.WriteLine("language=\"*\"");
						oStreamWriter.WriteLine("/>");
						oStreamWriter.WriteLine("</dependentAssembly>");
						oStreamWriter.WriteLine("</dependency>");
						oStreamWriter.WriteLine("</assembly>");
						oStreamWriter.Close();
					}
					catch (UnauthorizedAccessException)
					{
					}
				}
            // Forms of either of these two type names get no icon and no flat-style walk. A
            // missing resource or a non-Form control makes the icon step throw, and the error is
            // swallowed.
            if (FRM.GetType().ToString() != "JobSlip.ButtonBar" && FRM.GetType().ToString() != "JobSlip.StartPage")
			{
				try
				{
					Assembly a = this.GetType().Assembly;
					Stream s = a.GetManifestResourceStream(defaulticonresource);
					((Form)FRM).Icon = new Icon(s);
				}
				catch { }
				RecursiveFixFlatStyle(FRM);
			}
		}

		/// <summary>
		/// When a grid's horizontal scrollbar becomes visible, its parent grid is refitted; the
		/// parent must be a DataGrid.
		/// </summary>
		private void HorizontalScrollBar_VisibleChanged(object sender, EventArgs e)
		{
			ScrollBar hsb = (ScrollBar)sender;
			if (hsb.Visible)
			{
				DataGrid dg = (DataGrid)hsb.Parent;
				DataGrid_Resize(dg, null);
			}
		}

		/// <summary>
		/// Also runs on Click. An UpDown always selects all its text; a text box selects all only
		/// when nothing is selected, so an existing selection is kept.
		/// </summary>
		void c_GotFocus(object sender, EventArgs e)
		{
			Control c = (Control)(sender);
			if (c.GetType().ToString().IndexOf("UpDown") != -1)
			{
				UpDownBase ne = (UpDownBase)(c);
				ne.Select(0, ne.Text.Length);
			}
			else if (c.GetType().ToString().IndexOf("TextBox") != -1)
			{
				TextBoxBase tb = (TextBoxBase)(c);
				if (tb.SelectionLength == 0)
					tb.Select(0, tb.Text.Length);
			}
		}

		/// <summary>
		/// An enabled control gets a light yellow background. If the system window-text colour is
		/// itself white or light yellow, the Window and WindowText colours are swapped instead. A
		/// disabled control is greyed. Direct children receive the same colours.
		/// </summary>
		void c_Enter(object sender, EventArgs e)
		{
			Control c = (Control)(sender);
			if (c.Enabled)
				if (SystemColors.WindowText.ToArgb() == Color.White.ToArgb() || SystemColors.WindowText.ToArgb() == Color.LightYellow.ToArgb())
				{
					c.BackColor = SystemColors.WindowText;
					c.ForeColor = SystemColors.Window;
				}
				else
				{
					c.BackColor = Color.LightYellow;
					c.ForeColor = SystemColors.WindowText;
				}
			else
			{
				c.BackColor = SystemColors.Control;
				c.ForeColor = SystemColors.GrayText;
			}
			for (int i = 0; i < c.Controls.Count; i++)
				if (c.Controls[i].Enabled)
					if (SystemColors.WindowText.ToArgb() == Color.White.ToArgb() || SystemColors.WindowText.ToArgb() == Color.LightYellow.ToArgb())
					{
						c.Controls[i].BackColor = SystemColors.WindowText;
						c.Controls[i].ForeColor = SystemColors.Window;
					}
					else
					{
						c.Controls[i].BackColor = Color.LightYellow;
						c.Controls[i].ForeColor = SystemColors.WindowText;
					}
				else
				{
					c.Controls[i].BackColor = SystemColors.Control;
					c.Controls[i].ForeColor = SystemColors.GrayText;
				}
		}

		/// <summary>
		/// Restores the normal window colours, or grey when disabled. It is also wired to
		/// EnabledChanged, so enabling or disabling a control updates its colours.
		/// </summary>
		void c_Leave(object sender, EventArgs e)
		{
			Control c = (Control)(sender);
			if (c.Enabled)
			{
				c.BackColor = SystemColors.Window;
				c.ForeColor = SystemColors.WindowText;
			}
			else
			{
				c.BackColor = SystemColors.Control;
				c.ForeColor = SystemColors.GrayText;
			}
			for (int i = 0; i < c.Controls.Count; i++)
				if (c.Controls[i].Enabled)
				{
					c.Controls[i].BackColor = SystemColors.Window;
					c.Controls[i].ForeColor = SystemColors.WindowText;
				}
				else
				{
					c.Controls[i].BackColor = SystemColors.Control;
					c.Controls[i].ForeColor = SystemColors.GrayText;
				}
		}

		/// <summary>
		/// Returns false without doing anything for null, hidden or disabled controls, for names
		/// containing ButtonBar, and while an earlier call is still running; otherwise it returns
		/// whether a control received focus.
		/// </summary>
		public bool FocusBestControl(Control c)
		{
			if (c == null) return false;
			if (focusbestbusy) return false;
			if (c.Name != null && c.Name.IndexOf("ButtonBar") != -1) return false;
			if (!c.Visible) return false;
			if (!c.Enabled) return false;
			focusbestbusy = true;
			bool res = FocusBestControlReCursive(c);
			focusbestbusy = false;
			return res;
		}

		/// <summary>
		/// Radio buttons, check boxes and pictures are skipped. A TabPage counts only if it is the
		/// selected tab; a TabControl descends into its selected tab; a text box, combo box or grid
		/// is focused directly. Any exception gives false.
		/// </summary>
		private bool FocusBestControlReCursive(Control c)
		{
			try
			{
				if (c.GetType().ToString().IndexOf("RadioButton") != -1 || c.GetType().ToString().IndexOf("CheckBox") != -1 || c.GetType().ToString().IndexOf("PictureBox") != -1)
					return false;
				if (c.GetType().ToString().IndexOf("TabPage") != -1)
				{
					TabPage tp = (TabPage)c;
					TabControl tc = (TabControl)(tp.Parent);
					if (tc.SelectedTab != tp)
						return false;
				}
				else if (c.GetType().ToString().IndexOf("TabControl") != -1)
				{
					if (c.Enabled && c.Visible)
					{
						TabControl tc = (TabControl)c;
						if (FocusBestControlReCursive(tc.SelectedTab))
							return true;
					}
				}
				else if (c.GetType().ToString().IndexOf("TextBox") != -1 || c.GetType().ToString().IndexOf("ComboBox") != -1 || c.GetType().ToString().IndexOf("DataGrid") != -1)
				{
					if (c.Enabled && c.Visible)
					{
						c.Focus();
						if (c.GetType().ToString().IndexOf("TextBox") != -1)
						{
							TextBox tb = (TextBox)c;
							tb.SelectAll();
						}
						return true;
					}
				}
				// GetNextControl called with c itself returns c's first control in tab order, then
				// steps forward through nested controls. The first visible, enabled field found is
				// focused, descending into tab controls, group boxes and panels along the way.
				for (Control c2 = c.GetNextControl(c, true); c2 != null; c2 = c.GetNextControl(c2, true))
					if (c2.Enabled && c2.Visible)
						if (c2.GetType().ToString().IndexOf("TabControl") != -1)
						{
							TabControl tc = (TabControl)c2;
							if (FocusBestControlReCursive(tc.SelectedTab))
								return true;
						}
						else if (c2.GetType().ToString().IndexOf("GroupBox") != -1 || c2.GetType().ToString().IndexOf("Panel") != -1)
						{
							if (FocusBestControlReCursive(c2)) return true;
						}
						else
							if (c2.GetType().ToString().IndexOf("TextBox") != -1 || c2.GetType().ToString().IndexOf("ComboBox") != -1 || c2.GetType().ToString().IndexOf("DataGrid") != -1)
							{
								c2.Focus();
								if (c2.GetType().ToString().IndexOf("TextBox") != -1)
								{
									TextBox tb = (TextBox)c2;
									tb.SelectAll();
								}
								return true;
							}
				return false;
			}
			catch { return false; }
		}

		/// <summary>
		/// FixFlatStyle attaches this to the form's GotFocus, so focusing a visible form moves
		/// focus to its first suitable field.
		/// </summary>
		public void FRM_Enter(object sender, EventArgs e)
		{
			Control FRM = (Control)(sender);
			if (FRM.Visible)
				FocusBestControl(FRM);
		}
	}

	/// <summary>
	/// Holds one control's recorded size, location, font and parent client size, as stored by
	/// AddStuff. TStyles holds boxed int column widths for grids.
	/// </summary>
	public class DefLocation
	{
		int defW;
		int defH;
		int defCX;
		int defCY;
		int defstartH;
		int defstartW;
		System.Drawing.Font f;
		public ArrayList TStyles = new ArrayList();

		public void setDefW(int dw)
		{
			defW = dw;
		}
		public void setDefH(int dh)
		{
			defH = dh;
		}
		public void setDefCX(int dcx)
		{
			defCX = dcx;
		}
		public void setDefCY(int dcy)
		{
			defCY = dcy;
		}
		public void setStartW(int w)
		{
			defstartW = w;
		}
		public void setStartH(int h)
		{
			defstartH = h;
		}
		public void setFont(System.Drawing.Font df)
		{
			f = df;
		}
		public int getDefW()
		{
			return defW;
		}
		public int getDefH()
		{
			return defH;
		}
		public int getDefCX()
		{
			return defCX;
		}
		public int getDefCY()
		{
			return defCY;
		}
		public int getDefStartH()
		{
			return defstartH;
		}
		public int getDefStartW()
		{
			return defstartW;
		}
		public System.Drawing.Font getFont()
		{
			return f;
		}
	}
}
