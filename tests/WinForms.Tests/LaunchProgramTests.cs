/*
 * Runs the built Launch.exe under mono in a scratch folder. It then checks that Launch moved the
 * staged __data.txt over the read-only data.txt, deleted both sct.common files and started Mako.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace WinForms.Tests
{
	public class LaunchProgramTests
	{
		[Fact]
		public void LaunchReplacesStagedFilesDeletesSctCommonAndStartsMako()
		{
			string bin = System.AppDomain.CurrentDomain.BaseDirectory;
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			try
			{
				// Mako.exe is copied from the test's own output folder, so it has to be built
				// there alongside the tests.
				File.Copy(Path.Combine(bin, "Mako.exe"), Path.Combine(dir, "Mako.exe"));
				File.WriteAllText(Path.Combine(dir, "data.txt"), "old");
				// The read-only flag checks that Launch can still overwrite a protected target.
				File.SetAttributes(Path.Combine(dir, "data.txt"), FileAttributes.ReadOnly);
				File.WriteAllText(Path.Combine(dir, "__data.txt"), "new");
				File.WriteAllText(Path.Combine(dir, "sct.common.dlx"), "");
				File.WriteAllText(Path.Combine(dir, "sct.common.dll"), "");

				ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "Launch.exe") + "\"")
				{
					WorkingDirectory = dir,
					UseShellExecute = false,
				};
				using (Process launch = Process.Start(start))
					Assert.True(launch.WaitForExit(30000));

				Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "data.txt")));
				Assert.False(File.Exists(Path.Combine(dir, "__data.txt")));
				Assert.False(File.Exists(Path.Combine(dir, "sct.common.dlx")));
				Assert.False(File.Exists(Path.Combine(dir, "sct.common.dll")));
				// Mako runs on after Launch has closed: wait for its line, not for its file.
				string log = Path.Combine(dir, "Mako.log");
				// Polls up to 100 times at 100 ms, about 10 s in all, for Mako to log "started".
				for (int i = 0; i < 100 && !(File.Exists(log) && File.ReadAllText(log).Contains("started")); i++)
					Thread.Sleep(100);
				Assert.Contains("started", File.ReadAllText(log));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
