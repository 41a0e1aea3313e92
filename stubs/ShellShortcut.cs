// Stand-in for the Windows shell's shortcut (.lnk) object, which needs COM. Save() writes the
// shortcut's properties to the given file as "name=value" lines; a new ShellShortcut on an
// existing file reads them back, and Path is empty when there is no file.
using System;
using System.Diagnostics;
using System.IO;

namespace EnvoyWatch
{
	public class ShellShortcut : IDisposable
	{
		private string file;
		public string Path = "";
		public string IconPath = "";
		public string Description = "";
		public string WorkingDirectory = "";
		public ProcessWindowStyle WindowStyle = ProcessWindowStyle.Normal;
		public int IconIndex = 0;

		public ShellShortcut(string linkPath)
		{
			file = linkPath;
			try
			{
				foreach (string line in File.ReadAllLines(file))
					if (line.StartsWith("Path="))
						Path = line.Substring(5);
			}
			catch (IOException)
			{
			}
		}

		public void Save()
		{
			File.WriteAllLines(file, new string[] { "Path=" + Path, "IconPath=" + IconPath, "Description=" + Description,
				"WorkingDirectory=" + WorkingDirectory, "WindowStyle=" + WindowStyle, "IconIndex=" + IconIndex });
		}

		public void Dispose()
		{
		}
	}
}
