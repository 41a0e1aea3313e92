using System;
using System.Data;
using System.Collections.Specialized;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Net.Sockets;

using System.Xml.Serialization;

using System.Runtime.InteropServices;



namespace EnvoyWatch
{
	/// <summary>
	/// XmlSerializer maps each public field by name. Renaming one makes saved files fall back to
	/// that field's default.
	/// </summary>
	[System.Serializable()]
	public class MyPrinterSettings
	{
		public String szPrinterName = "";
		public String PaperSize = "";
		public String PaperSource = "";
		public int  Copies=1;
		public Boolean Landscape=false;
		public Boolean FastPrint=false;
		public String tpf="";
		public float marginLeft=0;
		public float marginTop=0;
		public float marginRight=0;
		public float marginBottom=0;
	}
	
	internal sealed class Common
	{
			
		// Disable default public constructor
		private Common()
		{
		}
		
		/// <summary>
		/// Resamples a closed outline, given as radii at srcpoints even angles, into dstpoints
		/// radii. src must hold at least srcpoints values and dstpoints must be at least 1.
		/// </summary>
		public static void ConvertShapes(out double[] dst, int dstpoints, double[] src, int srcpoints)
		{
			dst = new double[dstpoints];
			dst[0] = src[0];
			if(srcpoints == dstpoints)
			{
				for(int i = 0; i < srcpoints; i++)
				{
					dst[i] = src[i];
				}
			}
			else
			{
				GraphicsPath gp = new GraphicsPath();
				Point[] pts = new Point[srcpoints];
				int workingSize=50;
				
				
				double minvalue = 900000;
				for(int i = 0; i < srcpoints; i++)
				{
					// Keeps the window painting and responding to input during the scan, so other
					// handlers can run here.
					Application.DoEvents();
				          
					// Each source value is a radius at an even angle step, scaled by 50 to whole
					// pixels, so a radius of 2.0 becomes 100 pixels and detail under 0.02 is lost.
					pts[i].X = (int)(MySin(i, srcpoints) * src[i] * workingSize);
					pts[i].Y = (int)(MyCos(i, srcpoints) * src[i] * workingSize);
					double val=System.Math.Sqrt( System.Math.Pow(pts[i].X,2) + System.Math.Pow(pts[i].Y,2) );
					
					// Find the input point closest to the origin
					if( val < minvalue )
						minvalue = val;
				}
               

				// Start just inside the closest value, with code to prevent negatives and /0's
				if(minvalue > 10)
					minvalue-=10;

				gp.AddPolygon(pts);
				gp.CloseAllFigures();
				// The filled path itself is tested: Mono's libgdiplus cannot turn a path this
				// large into a Region and aborts.
             
				// Scan for boundary points at a granular level
				double j;
				bool valid=false;
				Point p = new Point();
				for(int i = 0; i < dstpoints; i++)
				{
					Application.DoEvents();
					// The ray walks outward one pixel at a time from just inside the nearest
					// source point, and stops at the first pixel outside the outline or at 2500
					// pixels (radius 50).
					valid=true;
	              
					// start with the smallest of the inner boundary
					// whatever valid boundary value we get next will be
					// minimum value of that of the previous boundary points
					// +/- a fraction of a pixel. That enables faster searching
					// inside the current boundary because we are already inside the
					// boundary polygon to a fraction of a pixel.
					
					for(j = minvalue; j < workingSize*50 && valid != false; j++)
					{
						p.X = (int)(MySin(i, dstpoints) * j);
						p.Y = (int)(MyCos(i, dstpoints) * j);
                   
						// IsVisible tests against the filled polygon, so on a concave outline the
						// ray stops at its first edge crossing from the centre.
						valid = gp.IsVisible(p);
					}
				
					// The loop steps j once more after the first pixel found outside the region,
					// so j is that pixel plus one; 101 steps gives a radius of 2.02.
					dst[i] = j / workingSize;
				
				}

				gp.Dispose();
			}
		}


		

		/// <summary>
		/// Function to build linear gradient coloured backgrounds for the headers
		/// </summary>
		public static void GradientFill(PaintEventArgs e, Control c)
		{
			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			// clear if for any reason it wasn't already done
			e.Graphics.Clear(c.BackColor);
               
			// Midpoint of gradient
			int h = c.Height / 2;
			// rectangle defining height and width of gradient
			Rectangle r = new Rectangle(0,0,c.Width, h*2);
               
			// FORE and BACK are really switched here for a reason because we start the gradient at the top
			// and the control background and control text values are the edges of the gradient
			LinearGradientBrush br =
				new LinearGradientBrush(r, c.BackColor, c.ForeColor, LinearGradientMode.Vertical);
			// Both brushes span twice the half height, so each half only reaches the 50/50 blend
			// at the middle and the two halves meet on the same colour.
			e.Graphics.FillRectangle(br, 0, 0, c.Width, h) ;
			br.Dispose();
			br = new LinearGradientBrush(r, c.ForeColor, c.BackColor, LinearGradientMode.Vertical);
			// The bottom half starts one row early to overlap the top. With height 41, h is 20,
			// the top fills rows 0-19 and the bottom fills rows 19-40.
			r = new Rectangle(0, h-1, c.Width, c.Height - h+1);
			e.Graphics.FillRectangle(br, r);
			br.Dispose();
                
		}

		/// <summary>
		/// X coordinate on a unit circle for step a of Length steps
		/// </summary>
		public static double MySin(double a, int Length)
		{
			// A zero or negative step count gives 0 rather than dividing by zero.
			if(Length <=0)
				return (0);
			else
				return(System.Math.Sin( 2 * System.Math.PI * (a  / Length) ));
		}

		/// <summary>
		/// Y coordinate on a unit circle for step a of Length steps
		/// </summary>
		public static double MyCos(double a, int Length)
		{
			if(Length <=0)
				return (0);
			else
				return(System.Math.Cos( 2 * System.Math.PI * (a  / Length) ));
		}

		/// <summary>
		/// Find the position of the nth delimiter
		/// </summary>
		public static int GrabPositionOfDelimiter(string Name, char c, int num)
		{
			int pos = -1;
                
			for(int i = 0; i < num; i++)
			{
				// num 0 returns -1. For "a,b,c" and num 2 the result is 3. With fewer than num
				// delimiters the result is -1.
				pos = Name.IndexOf(c, pos +1);
				if (pos == -1)
					break;
			}
			return(pos);
		}
 

		/// <summary>
		/// Get the printer settings for this user from the client
		/// </summary>
		public static MyPrinterSettings GetPrinterSettings(string filename)
		{
			MyPrinterSettings mps = new MyPrinterSettings();
			try {
				// The path is relative, so it resolves against the current working directory. Any
				// failure, such as a missing file or bad XML, yields default settings.
				using (StreamReader sr = new StreamReader("JobSlip_Printer_" + filename + ".xml"))
				{
					XmlSerializer x =new XmlSerializer(mps.GetType());
					mps = (MyPrinterSettings)x.Deserialize(sr);
				}
			} catch {
				mps = new MyPrinterSettings();
			}

			return mps;
		}

		/// <summary>
		/// Set the printer settings for this user in the client users directory
		/// </summary>
		public static void SetPrinterSettings(string filename, MyPrinterSettings myps)
		{
			try {
				StreamWriter sw=new StreamWriter("JobSlip_Printer_" + filename + ".xml");
				XmlSerializer x =new XmlSerializer(myps.GetType());
				x.Serialize(sw, myps);
				sw.Close();
			}	catch (Exception e) {
				// Save failures are shown to the user, not thrown.
				MessageBox.Show(e.Message, "Saving print settings error!", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}


		/// <summary>
		/// Measure the length of the string pixel by pixel
		/// </summary>
		public static int MeasureDisplayStringWidth(string text, Font font)
		{
			using(Control dummy=new Control())
			{
				Graphics objGraphics=dummy.CreateGraphics();
				StringFormat objStringFormat = new StringFormat();
				CharacterRange[] arrCharRange ={
												   new CharacterRange(0, text.Length)
											   };
				// Text is measured within a 1000-pixel box, and the width is truncated to whole
				// pixels.
				RectangleF layoutRect = new RectangleF(0,0,1000,1000);
		
				objStringFormat.SetMeasurableCharacterRanges(arrCharRange);

				Region[] arrRegion = objGraphics.MeasureCharacterRanges(text, font, layoutRect, objStringFormat);

				layoutRect = arrRegion[0].GetBounds(objGraphics);
				arrRegion[0].Dispose();
				objStringFormat.Dispose();
				objGraphics.Dispose();
				return (int)layoutRect.Width;
			}
		}

		public static int CountChars(string s, char c)
		{
			int cnt=0;
			int pos;
			// Counts every occurrence, e.g. 3 commas in "a,b,,c".
			while((pos = s.IndexOf(c)) != -1)
			{
				cnt++;
				s = s.Substring(pos + 1);
			}
			return cnt;
		}

		public static void ComboBoxSelectByValue(ComboBox cb, string val)
		{
			if(cb.Items.Count == 0)
				return;

			if(cb.SelectedIndex != -1) 
			{
				// Every item must be a Descriptor, or the cast throws.
				Descriptor d=(Descriptor)(cb.SelectedItem);
				if(d.Value == val)
					return; // it is already selected
			}
             
			for(int i = 0; i < cb.Items.Count; i++)
			{
				Descriptor d=(Descriptor)(cb.Items[i]);
				if(d.Value == val)
				{
					cb.SelectedIndex = i;
					return;
				}
			}
			// No match clears the selection.
			cb.SelectedIndex = -1;
		}

		public static string ComboBoxGetSelectedValue(ComboBox cb)
		{
			if(cb.SelectedIndex != -1) 
			{
				Descriptor d=(Descriptor)(cb.SelectedItem);
				return d.Value;
			} 
			else
				return "";
		}
		
		public static void ComboBoxSelectByData3(ComboBox cb, object val)
		{
			if(cb.Items.Count == 0)
				return;

			if(cb.SelectedIndex != -1) 
			{
				Descriptor d=(Descriptor)(cb.SelectedItem);
				// == on object compares references, so val must be the same object stored in
				// Data3. An equal boxed number or a copied string does not match.
				if(d.Data3 == val)
					return; // it is already selected
			}
             
			for(int i = 0; i < cb.Items.Count; i++)
			{
				Descriptor d=(Descriptor)(cb.Items[i]);
				if(d.Data3 == val)
				{
					cb.SelectedIndex = i;
					return;
				}
			}
			cb.SelectedIndex = -1;
		}
		
		/// <summary>
		/// Returns an empty string, not null, when nothing is selected.
		/// </summary>
		public static object ComboBoxGetSelectedData3(ComboBox cb)
		{
			if(cb.SelectedIndex != -1) 
			{
				Descriptor d=(Descriptor)(cb.SelectedItem);
				return d.Data3;
			} 
			else
				return "";
		}

		public static void writeError(Exception ex)
		{
			string errorfile="error.log";
			// Opens without truncating and seeks to the end, so each entry is appended to the file
			// in the working directory.
			FileStream fs = new FileStream(errorfile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
			fs.Seek(0, SeekOrigin.End);
			StreamWriter m_streamWriter = new StreamWriter(fs);
			m_streamWriter.WriteLine(DateTime.Now + ": " + ex.ToString());
			m_streamWriter.Flush();
			m_streamWriter.Close();
			fs.Close();
		}
     
		public static void writeError(string msg)
		{
			string errorfile="error.log";
			FileStream fs = new FileStream(errorfile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
			fs.Seek(0, SeekOrigin.End);
			StreamWriter m_streamWriter = new StreamWriter(fs);
			m_streamWriter.WriteLine(DateTime.Now + ": " + msg);
			m_streamWriter.Flush();
			m_streamWriter.Close();
			fs.Close();
		}


		/// <summary>
		/// Registry key handling functions
		/// </summary>
		public static Microsoft.Win32.RegistryKey VerifyGroup_LocalMachine(string group)
		{
			Microsoft.Win32.RegistryKey rk=null;
			// Opened writable so SaveRegKey_LocalMachine can use it. A missing group is created,
			// which needs write access to HKEY_LOCAL_MACHINE.
			rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(group, true);
			if(rk == null)
				rk = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(group);
			return rk;
		}

		/// <summary>
		/// Load a value from a group
		/// </summary>
		public static string LoadRegKey_LocalMachine(string GroupName, string KeyName, string Default)
		{
			Microsoft.Win32.RegistryKey rk = VerifyGroup_LocalMachine(GroupName);
			// Default is returned when the name is absent. A value stored as a non-string type
			// makes the cast throw.
			string result = (string)(rk.GetValue(KeyName, Default));
			return(result);
		}

		/// <summary>
		/// Save a value to a group
		/// </summary>
		public static void SaveRegKey_LocalMachine(string GroupName, string KeyName, string Value)
		{
			Microsoft.Win32.RegistryKey rk = VerifyGroup_LocalMachine(GroupName);
			rk.SetValue(KeyName, Value);
		}

		/// <summary>
		/// make a string safe for SQL working inside a pair of quotes, by escaping the internal quotes
		/// </summary>
		public static string makeSQLSafe(string sqlStmt)
		{
			// Doubles each single quote, so it's becomes it''s.
			return(sqlStmt.Replace("'","''"));
		}

		/// <summary>
		/// parse numbers or strings out of a delimited line
		/// </summary>
		public static string GetPtr(int num, string line, bool isnumber)
		{
			// num is the zero-based field index. A quoted field skips its closing quote and one
			// more character, taken as the comma. For 12,"a,b",x field 1 gives a,b and field 2
			// gives x. A field past the end gives an empty string, or "0" when isnumber is set.
			int p=-1;
			int q=0;
			string s="";
			while(p < num)
			{
				s="";
                    
				if(q >= line.Length)
				{
					// not found return 0
				}
				else if(line[q] == '"')
				{
					q++;
					while(q < line.Length && line[q] != '"')
					{
						s = s + line[q];
						q++;
					}
					q++;
					q++;
				}
				else if(line[q] == '\'')
				{
					q++;
					while(q < line.Length && line[q] != '\'')
					{
						s = s + line[q];
						q++;
					}
					q++;
					q++;
				}
				else
				{
					while(q < line.Length && line[q] != ',')
					{
						s = s + line[q];
						q++;
					}
					q++;
				}
				p++;
			}
			// return 0 or null
			if(s.Length == 0 && isnumber == true)
				return("0");
			else
				return(s);
		}

		/// <summary>
		/// Evenly size all dataGrid columns
		/// </summary>
		public static void expandDataGridColumns(DataGridTableStyle gridStyle, int iDataGridWidth)
		{
			// Zero-width columns stay hidden at width 0. The rest share the width by integer
			// division, so 500 over 3 gives 166 each. With no visible column nothing is divided.
			int vis = 0;
			for (int i = 0; i < gridStyle.GridColumnStyles.Count; i++)
			{
				if(gridStyle.GridColumnStyles[i].Width != 0) vis++;
			}
			for (int i = 0; i < gridStyle.GridColumnStyles.Count; i++)
			{
				if(gridStyle.GridColumnStyles[i].Width != 0) 
					gridStyle.GridColumnStyles[i].Width = iDataGridWidth/vis;
			}
		}

 		public static bool getShapeFromHardware(string tray, int[] points)
		{
			return false;
		}      

		public static bool getShapeFromFrameDatabase(string frameman, string framename, string etc, int[] points)
		{
			return false;
		}
	}
    
     
	/// <summary>
	/// Timer that moves a DataGrid's current cell past read-only and zero-width columns in the
	/// direction the user tabbed. Button columns always count as stops.
	/// </summary>
	public class FixDataGridTabbing : System.Windows.Forms.Timer
	{
		private DataGrid dg;
		private Form f;   
		private int last_ColumnNumber = 0;
		private int last_RowNumber = 0;
		public FixDataGridTabbing(Form f, DataGrid dg)
		{
			this.f = f;
			this.dg = dg;
			this.Tick+=new System.EventHandler(FixDataGridTabbing_Tick);
			// Fires 25 ms after the cell change, so the grid has finished its own move before
			// CurrentCell is read.
			this.Interval = 25;
			dg.Enter += new System.EventHandler(dg_CurrentCellChanged);
			dg.CurrentCellChanged+=new System.EventHandler(dg_CurrentCellChanged);
		}
             
		private void dg_CurrentCellChanged(object sender, System.EventArgs e)
		{
			this.Start();
		}
  

		private void FixDataGridTabbing_Tick(object sender, System.EventArgs e)
		{
			Stop();
			if(last_ColumnNumber == -1 || last_RowNumber == -1)
			{
				last_ColumnNumber = dg.CurrentCell.ColumnNumber;
				last_RowNumber = dg.CurrentCell.RowNumber;
			}
			else
			{
				int iColumn = dg.CurrentCell.ColumnNumber;
				int iRow = dg.CurrentCell.RowNumber;
				bool bMovedPastLastColumn = false;

				// A smaller column in the same row, or any earlier row, counts as a backward move.
				// Anything else counts as forward.
				if(iColumn < last_ColumnNumber && iRow == last_RowNumber || iRow < last_RowNumber)
					bMovedPastLastColumn = true;

				
				// If the user is tabbing through, then...
				if(bMovedPastLastColumn == false)
				{
					try
					{
						bool bBreak = false;
						do
						{
							// DataSource must be a DataTable. Otherwise the cast throws and the
							// catch below leaves the cell where it is.
							DataTable d = (DataTable)dg.DataSource;                                        
                                        
							// package number is readonly, but we need to step through it
							if(dg.TableStyles[0].GridColumnStyles[iColumn].GetType().ToString().IndexOf("ButtonColumn") == -1)
							{
								// Are we still within the boundries of the datatable?
								if(dg.TableStyles[0].GridColumnStyles[iColumn].ReadOnly == true || dg.TableStyles[0].GridColumnStyles[iColumn].Width == 0)
								{
									// Past the last column of the new-row line, focus goes to the
									// next control on the form instead of wrapping.
									if(iRow >= d.Rows.Count && iColumn == dg.TableStyles[0].GridColumnStyles.Count-1)
									{
										// if so, then pass the tab along to the next form control
										f.SelectNextControl(dg, true, true, true, true);



										// We're done, get out of here
										bBreak = true;
									}
									else
									{
										// if not, then move to the next row
										if(iColumn < dg.TableStyles[0].GridColumnStyles.Count-1)
											iColumn++;
										else
										{
											iRow++;
											iColumn = 0;
										}

										// if we find editable column, then bail
										if(dg.TableStyles[0].GridColumnStyles[iColumn].GetType().ToString().IndexOf("ButtonColumn") != -1 || 
											dg.TableStyles[0].GridColumnStyles[iColumn].ReadOnly == false && dg.TableStyles[0].GridColumnStyles[iColumn].Width != 0)
										{
											bBreak = true;
											dg.CurrentCell = new DataGridCell(iRow, iColumn);
										}
									}
								}
								else
									bBreak = true;
							}
							else
								bBreak = true;
						} while (bBreak == false);
					}
					catch
					{												
					}
				}
				else
				{
					// check to see if we moved from the last column to the first
					// user is tabbing through
					if(iRow == last_RowNumber)
					{
						// Going backward, only moves within the same row are adjusted. A move to
						// an earlier row stays where the grid put it.
						try

						{
							bool bBreak = false;
							do
							{
								if(dg.TableStyles[0].GridColumnStyles[iColumn].GetType().ToString().IndexOf("ButtonColumn") == -1)
								{
									// package number is readonly, but we need to step through it
									if(dg.TableStyles[0].GridColumnStyles[iColumn].ReadOnly == true || dg.TableStyles[0].GridColumnStyles[iColumn].Width == 0)
									{									
										// At the first cell, focus goes back to the previous
										// control on the form.
										if(iColumn == 0 && iRow == 0)
										{
											// pass the tab along to the next form control
											f.SelectNextControl(dg, false, true, true, true);

											// We're done, get out of here
											bBreak = true;
										}
										else
										{
											// if not, then move to the previous column or row
											if(iColumn == 0)
											{
												iRow--;
												iColumn = dg.TableStyles[0].GridColumnStyles.Count-1;
											}
											else
											{
												if(iColumn > 0)
													iColumn--;
											}

											// if we find editable column, then bail
											if(dg.TableStyles[0].GridColumnStyles[iColumn].GetType().ToString().IndexOf("ButtonColumn") != -1 || 
												dg.TableStyles[0].GridColumnStyles[iColumn].ReadOnly == false && dg.TableStyles[0].GridColumnStyles[iColumn].Width != 0)
											{
												bBreak = true;
												dg.CurrentCell = new DataGridCell(iRow, iColumn);
											}
										}
									}
									else
										bBreak = true;
								}
								else
									bBreak = true;
							} while (bBreak == false);
						}
						catch
						{												
						}
					}
				}
				// Remembers where the cell ended up, so the next change can tell which way the
				// user moved.
				last_ColumnNumber = dg.CurrentCell.ColumnNumber;
				last_RowNumber = dg.CurrentCell.RowNumber;
			}
		}
	}

	
    
	/// <summary>
	/// Reads the command line parameters
	/// </summary>
	public class myArguments
	{
		/// <summary>
		/// StringDictionary keys are case-insensitive. A name never given reads back as null.
		/// </summary>
		private StringDictionary Parameters;
		public myArguments(string [] Args)
		{
			Parameters = new StringDictionary();
                    
			Regex Spliter = new Regex(@"^-{1,2}|^/|=|:", RegexOptions.IgnoreCase|RegexOptions.Compiled);
			// Removes one leading and one trailing quote of either kind, so 'x' gives x.
			Regex Remover = new Regex(@"^['""]?(.*?)['""]?$", RegexOptions.IgnoreCase|RegexOptions.Compiled);
        
			string Parameter = null;
			string[] Parts;
        
			// Valid parameters forms:
			// {-,/,--}param{ ,=,:}((",')value(",'))
			// Examples: 
			// -param1 value1 --param2 /param3:"Test-:-work" 
			// /param4=happy -param5 '--=nice=--'
			foreach(string Txt in Args)
			{
				// Look for new parameters (-,/ or --) and a
				// possible enclosed value (=,:)
				Parts = Spliter.Split(Txt,3);
                
				// Splits at most twice: "-a=b" gives "", "a", "b"; "-a" gives "", "a"; "b" gives
				// "b". Later ':' or '=' stay in the value. A bare value holding ':' or '=', such
				// as a drive path, splits in two and is handled as case 2.
				switch(Parts.Length)
				{
					// Found a value (for the last parameter 
					// found (space separator))
				case 1:
					if(Parameter != null)
					{
						// The first value given for a name is kept and later ones are ignored.
						if(!Parameters.ContainsKey(Parameter)) 
						{
							Parts[0] = Remover.Replace(Parts[0], "$1");
							Parameters.Add(Parameter, Parts[0]);
						}
						Parameter=null;
					}
					// else Error: no parameter waiting for a value (skipped)
					break;
                    
					// Found just a parameter
				case 2:
					// The last parameter is still waiting. 
					// With no value, set it to true.
					if(Parameter != null)
					{
						if(!Parameters.ContainsKey(Parameter))
							Parameters.Add(Parameter, "true");
					}
					Parameter=Parts[1];
					break;
                    
					// Parameter with enclosed value
				case 3:
					// The last parameter is still waiting. 
					// With no value, set it to true.
					if(Parameter != null)
					{
						if(!Parameters.ContainsKey(Parameter)) 
							Parameters.Add(Parameter, "true");
					}
                    
					Parameter = Parts[1];
                    
					// Remove possible enclosing characters (",')
					if(!Parameters.ContainsKey(Parameter))
					{
						Parts[2] = Remover.Replace(Parts[2], "$1");
						Parameters.Add(Parameter, Parts[2]);
					}
                    
					Parameter=null;
					break;
				}
			}
			// In case a parameter is still waiting
			if(Parameter != null)
			{
				if(!Parameters.ContainsKey(Parameter)) 
					Parameters.Add(Parameter, "true");
			}
		}
        
		// Retrieve a parameter value if it exists 
		// (overriding C# indexer property)
		public string this [string Param]
		{
			get
			{
				return(Parameters[Param]);
			}
		}
	}
	
}
