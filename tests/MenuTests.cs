/*
 * Drives the tray menu items and tray icon of a running WecoForm through ProgramRun, then checks
 * the results on disk, in the status list and on the form. A click that opens a dialog blocks in
 * its modal loop until the dialog closes. Each dialog is therefore handled by a
 * ProgramRun.OnDialog timer that is registered before the click.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace EnvoyWatch.Tests
{
	public class MenuTests
	{
		[Fact]
		public void PortConfigOkSavesAndRestartsTheReaderCancelSavesNothing()
		{
			using (ProgramRun run = new ProgramRun().Start())
			{
				byte[] saved = File.ReadAllBytes("EnvoyWatch.xml");
				// The first NumericUpDown among the form's controls is nud_Baud, because
				// InitializeComponent adds it before nud_DataBits.
				ProgramRun.OnDialog("SettingsForm", f => { f.Controls.OfType<NumericUpDown>().First().Value = 19200; ProgramRun.Button(f, "Cancel").PerformClick(); });
				run.Click("Port Config");
				Assert.Equal(saved, File.ReadAllBytes("EnvoyWatch.xml"));
				// Count 2, because even after Cancel the reader restarts and reopens the port at
				// the unchanged 9600.
				run.WaitFor("Opening port 9600 8 None One", 2);
				ProgramRun.OnDialog("SettingsForm", f => { f.Controls.OfType<NumericUpDown>().First().Value = 19200; ProgramRun.Button(f, "OK").PerformClick(); });
				run.Click("Port Config");
				run.WaitFor("Opening port 19200 8 None One");
				Assert.Equal(19200, CommBase.CommBaseSettings.LoadFromXML("EnvoyWatch.xml").baudRate);
				run.Form.Close();
				// Starting a new form shows that the saved rate is read back from the file.
				run.Start();
				Assert.Contains("Opening port 19200 8 None One", run.Status);
			}
		}

		[Fact]
		public void DisplayConfigSavesOnlyWhenAllFourBoxesHoldNumbers()
		{
			using (ProgramRun run = new ProgramRun().Start())
			{
				// Each flag starts as the opposite of its expected value, so a dialog that never
				// runs fails the asserts.
				bool emptyboxsaves = true, textboxsaves = true, fullsaves = false;
				string error = "";
				string[] outside = null;
				// With no displaycalib.xml yet, the dialog first tells so in a message box.
				ProgramRun.OnDialog("MessageBoxForm", m =>
				{
					m.Close();
					ProgramRun.OnDialog("DisplayCalibration", f =>
					{
						// Find with true also searches child containers, so the boxes need not sit
						// directly on the form.
						TextBox[] boxes = new[] { "tb_Horiz100", "tb_Horiz200", "tb_Vert100", "tb_Vert200" }.Select(n => (TextBox)f.Controls.Find(n, true)[0]).ToArray();
						// What the user works with lies inside the dialog.
						outside = boxes.Concat<Control>(new[] { ProgramRun.Button(f, "Save"), ProgramRun.Button(f, "Abort") }).Where(c => !f.ClientRectangle.Contains(f.RectangleToClient(c.Parent.RectangleToScreen(c.Bounds)))).Select(c => c.Name).ToArray();
						boxes[0].Text = "";
						emptyboxsaves = ProgramRun.Button(f, "Save").Enabled;
						boxes[1].Text = "abc";
						textboxsaves = ProgramRun.Button(f, "Save").Enabled;
						// The error is read for the box just emptied; errorProvider1 is private
						// and is reached through reflection.
						error = ((ErrorProvider)typeof(DisplayCalibration).GetField("errorProvider1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f)).GetError(boxes[0]);
						// Once all four boxes hold numbers, Save is enabled, and the values are
						// stored as doubles and shown again with three decimals.
						boxes[0].Text = "99";
						boxes[1].Text = "201";
						boxes[2].Text = "101";
						boxes[3].Text = "202";
						fullsaves = ProgramRun.Button(f, "Save").Enabled;
						ProgramRun.Button(f, "Save").PerformClick();
					});
				});
				run.Click("Display Config");
				Assert.Empty(outside);
				Assert.False(emptyboxsaves);
				Assert.False(textboxsaves);
				Assert.Equal("Please enter a value", error);
				Assert.True(fullsaves);
				displaycalib dc = (displaycalib)XmlSerializationBase.Load("displaycalib.xml", typeof(displaycalib));
				Assert.Equal(new[] { 99.0, 201, 101, 202 }, new[] { dc.horiz100, dc.horiz200, dc.vert100, dc.vert200 });
				string[] shown = null;
				ProgramRun.OnDialog("DisplayCalibration", f => { shown = new[] { "tb_Horiz100", "tb_Horiz200", "tb_Vert100", "tb_Vert200" }.Select(n => f.Controls.Find(n, true)[0].Text).ToArray(); ProgramRun.Button(f, "Abort").PerformClick(); });
				run.Click("Display Config");
				Assert.Equal(new[] { "99.000", "201.000", "101.000", "202.000" }, shown);
			}
		}

		[Fact]
		public void RunAtWindowsStartWritesTheShortcutAndKeepsAnExistingOne()
		{
			using (ProgramRun run = new ProgramRun().Start())
			{
				// The folder is created first, because the program writes envoywatch.lnk into it.
				string folder = "C:/Documents and Settings/All Users/Start Menu/Programs/Startup";
				Directory.CreateDirectory(folder);
				run.Click("Run at windows start");
				string[] lnk = File.ReadAllLines(folder + "/envoywatch.lnk");
				Assert.Contains("Path=" + Application.StartupPath + "\\envoywatch.exe", lnk);
				Assert.Contains("Description=e.lens Serial Communications", lnk);
				Assert.Contains("WorkingDirectory=" + Application.StartupPath, lnk);
				// A second click must leave an existing shortcut alone, so the file gets a marker
				// Path and is compared afterwards.
				File.WriteAllText(folder + "/envoywatch.lnk", "Path=/elsewhere/envoywatch.exe\n");
				run.Click("Run at windows start");
				Assert.Equal("Path=/elsewhere/envoywatch.exe\n", File.ReadAllText(folder + "/envoywatch.lnk"));
			}
		}

		[Fact]
		public void TrayIconClickShowsThenHidesTheWindow()
		{
			using (ProgramRun run = new ProgramRun().Start())
			{
				// Start has already waited for the form to hide itself.
				Assert.False(run.Form.Visible);
				run.ClickIcon();
				Assert.True(run.Form.Visible);
				run.ClickIcon();
				Assert.False(run.Form.Visible);
			}
		}

		[Fact]
		public void ExitStopsTheReaderAndEndsTheProgram()
		{
			using (ProgramRun run = new ProgramRun().Start())
			{
				run.Click("Exit");
				// The closed main form is what ends Main's Application.Run.
				Assert.True(run.Form.IsDisposed);
				// Skip(3) drops the startup lines before Ready..., so the list must end with
				// exactly the shutdown lines.
				Assert.Equal(new[] { "Ready...", "Closing port", "Communications stopped" }, run.Status.Skip(3));
			}
		}
	}
}
