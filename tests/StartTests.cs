/*
 * Checks how WecoForm starts: its reader opening the configured port, the report when that port
 * cannot open, and the tracer type read from the registry.
 */
using Microsoft.Win32;
using System.Windows.Forms;
using Xunit;

namespace EnvoyWatch.Tests
{
	public class StartTests
	{
		[Fact]
		public void MainFormStartsItsReaderOnThePort()
		{
			using (ProgramRun run = new ProgramRun().Start())
				Assert.Contains(run.Status, s => s.StartsWith("Opening port"));
		}

		[Fact]
		public void PortThatCannotOpenIsReportedAndTheReaderStops()
		{
			using (ProgramRun run = new ProgramRun())
			{
				CommBase.CommBaseSettings port = CommBase.CommBaseSettings.LoadFromXML("EnvoyWatch.xml");
				port.portName = run.Dir + "/nosuchport";
				port.SaveAsXML("EnvoyWatch.xml");
				// Constructing the form starts the reader, so Start, which waits for Ready..., is
				// not used here.
				run.Form = new WecoForm();
				run.WaitFor("Communications stopped");
				Assert.StartsWith("Error ", run.Status[3]);
			}
		}

		[Fact]
		public void StoredTypeOutsideTheMenuSelectsWeco()
		{
			using (ProgramRun run = new ProgramRun())
			{
				// A stored type of 9 matches no menu item, so WECO is chosen.
				Registry.LocalMachine.CreateSubKey(@"Software\ElbeTra\elens").SetValue("EnvoyWatchType", "9");
				run.Start();
				Assert.True(run.Get<MenuItem>("mi_WECO").Checked);
				Assert.Contains("Initing settings for WECO", run.Status);
			}
		}
	}
}
