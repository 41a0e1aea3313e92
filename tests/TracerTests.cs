using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace EnvoyWatch.Tests
{
	public class TracerTests
	{
		/// <summary>
		/// Checks the last export against the stand-in's ellipse, and that e.lens was started
		/// with /TRACING on the file that elens.ini names.
		/// </summary>
		private static void CheckExport(ProgramRun run, int lenscount, double dbl, double a, double b, double tolerance)
		{
			string lens = run.Lens(lenscount)[lenscount - 1];
			string file = run.Dir + "/envoywch.tmp";
			Assert.Equal("args:/TRACING tracefile:" + file + " dbl:" + dbl * 100 + " points:512", lens);
			Assert.Contains("tracefile=" + run.Dir + "\\envoywch.tmp", File.ReadAllText("elens.ini"));
			double[] export = run.Export();
			Assert.Equal(dbl * 100, export[0]);
			foreach (int k in new int[] { 0, 50, 128, 200, 256, 300, 384, 470 })
				Assert.InRange(export[k + 1], ProgramRun.Ellipse(a, b, k) * 100 - tolerance, ProgramRun.Ellipse(a, b, k) * 100 + tolerance);
		}

		[Fact]
		public void WecoTraceIsAnsweredExportedAndOpened()
		{
			using (ProgramRun run = new ProgramRun().Start())
			{
				run.Click("Weco Trace I/II");
				run.WaitFor("Ready...", 2);
				// With the window shown, the reader's status lines and shape are drawn on the
				// form's thread only.
				run.ClickIcon();
				Thread ui = Thread.CurrentThread;
				bool elsewhere = false;
				run.Get<LensViewSimple>("LV").Paint += (s, e) => elsewhere |= Thread.CurrentThread != ui;
				run.Get<ListBox>("lb_Status").Invalidated += (s, e) => elsewhere |= Thread.CurrentThread != ui;
				Assert.Equal("got 06 17 19\n", run.RunDevice("weco DEV --dbl 18 --a 50 --b 40"));
				CheckExport(run, 1, 18, 50, 40, 0.51);
				Assert.False(elsewhere);
				// A packet that runs past the struct's size with no EOM is dropped; the next one
				// comes through.
				Assert.Equal("got 06 17 19\n", run.RunDevice("weco DEV --dbl 17.5 --a 46 --b 30 --overrun"));
				CheckExport(run, 2, 17.5, 46, 30, 0.51);
				Assert.Contains("Incorrect packet size", run.Status);
			}
		}

		[Theory]
		[InlineData("Optronics ASCII", "ascii", "01", 1234, 18, 52, 38)]
		// Radii from 33.28 mm on are words whose high byte is a CR.
		[InlineData("Optronics Binary", "binary", "02", 99, 16.5, 70, 56)]
		public void OptronicsTraceIsExportedAndOpened(string item, string mode, string start, int job, double dbl, double a, double b)
		{
			using (ProgramRun run = new ProgramRun().Start())
			{
				run.Click(item);
				run.WaitFor("Ready...", 2);
				// The job before, with an empty DBL line (and in ASCII a shape line that is no
				// number), is dropped.
				Assert.Equal("got " + start + "\nsent 400 values\n", run.RunDevice(mode + " DEV --garbled --job " + job + " --dbl " + dbl + " --a " + a + " --b " + b));
				CheckExport(run, 1, dbl, a, b, 8);
				Assert.Contains("Receiving job " + job, run.Status);
			}
		}

		[Fact]
		public void FtxTraceIsExportedAndAStrayLineIsSkipped()
		{
			// The radii come with a decimal point, also where the culture writes a comma.
			using (ProgramRun run = new ProgramRun("de-DE").Start())
			{
				run.Click("Gerber FTX");
				run.WaitFor("Ready...", 2);
				// The job before, with an empty DBL line, is dropped.
				run.RunDevice("ftx DEV --garbled --job 77 --dbl 17 --a 48 --b 36");
				CheckExport(run, 1, 17, 48, 36, 8);
				string first = File.ReadAllText("envoywch.tmp");
				// With no Run value the trace is written and nothing is started.
				RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"Software\ElbeTra\elens");
				rk.DeleteValue("Run");
				run.RunDevice("ftx DEV --job 78 --dbl 17 --a 44 --b 36");
				run.WaitFor("Writing export file", 2);
				// A Run value with no space is the lens program alone.
				rk.SetValue("Run", ProgramRun.Stubs + "/elens");
				run.RunDevice("ftx DEV --job 77 --dbl 17 --a 48 --b 36 --stray");
				Assert.StartsWith("args: tracefile:", run.Lens(2)[1]);
				Assert.Equal(first, File.ReadAllText("envoywch.tmp"));
			}
		}

		[Fact]
		public void OmaExchangeIsAnsweredAndItsTraceExported()
		{
			// DBL comes with a decimal point, also where the culture writes a comma.
			using (ProgramRun run = new ProgramRun("de-DE").Start())
			{
				// The device refuses the answer to its first ANS=INI and sends it again.
				string[] answers = run.RunDevice("oma DEV --refuse --job 4711 --dbl 19 --a 54 --b 40 --points 360 --zero").Split('\n');
				Assert.Equal("ACK, answer: ANS=INI | STATUS=0 | ", answers[0]);
				Assert.Equal("ACK, answer: ANS=INI | STATUS=0 | DEF=VEN;TRACER;1;0 | TRCFMT=1;360;E;B;F | ", answers[1]);
				Assert.Equal("ACK, answer: ANS=TRACER | JOB=4711 | STATUS=0 | TRCFMT=1;360;E;B;F | ", answers[2]);
				Assert.Equal("ACK, answer: ANS=TRACER | JOB=4711 | STATUS=0 | ", answers[3]);
				CheckExport(run, 1, 19, 54, 40, 8);
				// An R value that is no number is skipped, and a missing DBL is 0.
				run.RunDevice("oma DEV --garbled --job 4712 --a 50 --b 44 --points 360");
				CheckExport(run, 2, 0, 50, 44, 8);
				// A trace in no format the program reads is answered and not exported.
				answers = run.RunDevice("oma DEV --format 2 --job 4713 --points 360").Split('\n');
				Assert.Equal("ACK, answer: ANS=TRACER | JOB=4713 | STATUS=0 | ", answers[3]);
				Assert.Equal(2, run.Lens(2).Length);
			}
		}

		[Fact]
		public void BlockerGetsTheJobsStepOneAndTwoLines()
		{
			using (ProgramRun run = new ProgramRun().Start())
			{
				run.Click("Step One/Two Blocker");
				run.WaitFor("Ready...", 2);
				File.Copy(ProgramRun.Stubs + "/JOB1.job", "JOB1.job");
				string[] one = run.RunDevice("blocker DEV --job JOB1 --step 1").Split('\n');
				Assert.Equal(new[] { "ACK", "JOB JOB1", "DIAM 65.00 65.00", "AXIS 90 85", "SEGIN 2.50 2.00" }, one.Take(5));
				Assert.Contains("PAL 2.25 2.25", one);
				Assert.Equal(new[] { "EDB 4 5", "20.00" }, one.SkipWhile(l => !l.StartsWith("EDB")).Take(2));
				Assert.Equal(100, one.SkipWhile(l => !l.StartsWith("EDB")).Skip(1).TakeWhile(l => l != "EOT").Count());
				string[] two = run.RunDevice("blocker DEV --job JOB1 --step 2").Split('\n');
				Assert.Contains("A 50.00 50.00", two);
				Assert.Contains("B 40.00 40.00", two);
				Assert.Contains("DBL 18.00 18.00", two);
				Assert.Contains("SPHP -1.25 -1.00", two);
				Assert.Equal("ACK\nNAK\n", run.RunDevice("blocker DEV --job NOSUCH --step 1"));
				Assert.Equal("NAK\n", run.RunDevice("blocker DEV --job JOB1 --first HELLO"));
			}
		}
	}
}
