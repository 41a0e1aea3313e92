using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EnvoyWatch.Tests
{
	/// <summary>
	/// Runs the program as Main does, in a working directory of its own, with its port on one end
	/// of a socat pty pair; the device stand-in (stubs/tracer.py) plays the tracer on the other.
	/// </summary>
	public class ProgramRun : IDisposable
	{
		public static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "ew-" + Guid.NewGuid().ToString("N"));
		public readonly string Device;
		public WecoForm Form;
		private Process socat;
		private static Exception unexpected;

		static ProgramRun()
		{
			// Mono may still send a paint to the windows of a form that was just closed; that is
			// no fault of the program.
			Application.ThreadException += (s, e) => { if (!(e.Exception is ObjectDisposedException)) unexpected = e.Exception; };
		}

		/// <summary>Culture, when given, is the one the program's threads run in.</summary>
		public ProgramRun(string culture = null)
		{
			CultureInfo.DefaultThreadCurrentCulture = culture == null ? null : new CultureInfo(culture);
			Directory.CreateDirectory(Dir);
			Environment.CurrentDirectory = Dir;
			Device = Path.Combine(Dir, "device");
			socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Dir + "/port pty,raw,echo=0,link=" + Device) { UseShellExecute = false });
			Pump(() => File.Exists(Device) && File.Exists(Dir + "/port"), 10);
			CommBase.CommBaseSettings port = new CommBase.CommBaseSettings();
			port.portName = Dir + "/port";
			port.SaveAsXML("EnvoyWatch.xml");
			RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"Software\ElbeTra\elens");
			rk.SetValue("Run", Stubs + "/elens /NEW");
			rk.DeleteValue("EnvoyWatchType", false);
		}

		/// <summary>
		/// Creates and shows the main form as Main does, then waits until it has hidden itself and
		/// its reader is ready.
		/// </summary>
		public ProgramRun Start()
		{
			Form = new WecoForm();
			Form.Show();
			Pump(() => !Form.Visible, 10);
			WaitFor("Ready...");
			return this;
		}

		public T Get<T>(string field)
		{
			return (T)typeof(WecoForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
		}

		/// <summary>Clicks the tray menu item with this text, as a user would.</summary>
		public void Click(string text)
		{
			NotifyIcon icon = Get<NotifyIcon>("notifyIcon1");
			MenuItem item = icon.ContextMenu.MenuItems.Cast<MenuItem>().Concat(icon.ContextMenu.MenuItems[0].MenuItems.Cast<MenuItem>()).First(m => m.Text == text);
			item.PerformClick();
		}

		/// <summary>Clicks the tray icon itself.</summary>
		public void ClickIcon()
		{
			typeof(NotifyIcon).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Get<NotifyIcon>("notifyIcon1"), new object[] { EventArgs.Empty });
		}

		/// <summary>
		/// Runs act, from inside the modal loop that shows it, on the first visible form whose
		/// type is named typename.
		/// </summary>
		public static void OnDialog(string typename, Action<Form> act)
		{
			System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
			t.Interval = 100;
			t.Tick += (s, e) =>
			{
				Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && x.GetType().Name == typename);
				if (f == null)
					return;
				t.Stop();
				act(f);
			};
			t.Start();
		}

		public static Button Button(Form f, string text)
		{
			return f.Controls.OfType<Button>().First(b => b.Text == text);
		}

		/// <summary>The status list, oldest line first, without the time stamps.</summary>
		public string[] Status
		{
			get { return Get<ListBox>("lb_Status").Items.Cast<object>().Reverse().Select(o => o.ToString().Substring(9)).ToArray(); }
		}

		public void WaitFor(string status, int count = 1)
		{
			Pump(() => Status.Count(s => s.StartsWith(status)) >= count, 60);
		}

		/// <summary>Pumps messages until done() holds; fails after seconds.</summary>
		public static void Pump(Func<bool> done, double seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done())
			{
				Assert.True(DateTime.Now < end, "timed out");
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		/// <summary>Runs the device stand-in to its end, pumping messages, and returns what it printed.</summary>
		public string RunDevice(string args)
		{
			Process p = Process.Start(new ProcessStartInfo("python3", Stubs + "/tracer.py " + args.Replace("DEV", Device)) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			string output = "";
			p.OutputDataReceived += (s, e) => { if (e.Data != null) output += e.Data + "\n"; };
			p.BeginOutputReadLine();
			Pump(() => p.HasExited, 120);
			p.WaitForExit();
			Assert.True(p.ExitCode == 0, p.StandardError.ReadToEnd() + output);
			return output;
		}

		/// <summary>The lines the lens program stand-in wrote, once count of them are there.</summary>
		public string[] Lens(int count)
		{
			Pump(() => File.Exists("elens.log") && File.ReadAllLines("elens.log").Length >= count, 60);
			return File.ReadAllLines("elens.log");
		}

		/// <summary>DBL and the 512 values of the exported trace file.</summary>
		public double[] Export()
		{
			return File.ReadAllLines(Dir + "/envoywch.tmp").Select(double.Parse).ToArray();
		}

		/// <summary>The radius in mm that the stand-in's ellipse has at exported index k.</summary>
		public static double Ellipse(double a, double b, int k)
		{
			double t = 2 * Math.PI * (k - 128) / 512;
			return 1 / Math.Sqrt(Math.Pow(Math.Cos(t) / (a / 2), 2) + Math.Pow(Math.Sin(t) / (b / 2), 2));
		}

		public void Dispose()
		{
			if (Form != null && !Form.IsDisposed)
				Form.Close();
			if (!socat.HasExited)
				socat.Kill();
			Environment.CurrentDirectory = Path.GetTempPath();
			CultureInfo.DefaultThreadCurrentCulture = null;
			Exception e = unexpected;
			unexpected = null;
			Assert.True(e == null, e == null ? "" : e.ToString());
		}
	}
}
