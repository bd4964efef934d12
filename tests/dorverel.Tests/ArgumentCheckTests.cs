using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WelraLia.Tests
{
	/// <summary>
	/// The argument checks of dorverel.exe end the process (usage, exit code 1), so each case runs
	/// the built exe as a child process.
	/// </summary>
	public class ArgumentCheckTests
	{
		private static int run(string arguments, out string output)
		{
			string exe = typeof(WilyMsi).Assembly.Location;
			bool onMono = Type.GetType("Mono.Runtime") != null;
			ProcessStartInfo info = new ProcessStartInfo(onMono ? "mono" : exe, onMono ? "\"" + exe + "\" " + arguments : arguments);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			using (Process p = Process.Start(info))
			{
				output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return p.ExitCode;
			}
		}

		[Fact]
		public void MissingFolderIsRefused()
		{
			string missing = Path.Combine(Path.GetTempPath(), "dorverel-missing-" + Guid.NewGuid().ToString("N"));
			string output;
			Assert.Equal(1, run("\"" + missing + "\" w3wp.exe", out output));
			Assert.Contains("The specified wily directory, " + missing + ", could not be found.", output);
			Assert.Contains("Usage:\t dorverel.exe path_to_wily_dir [process name]", output);
		}

		[Fact]
		public void UnknownPlatformHasNoDefaultProcessName()
		{
			// Holds where the OS is none of the Windows versions getOsName knows (e.g. Mono on Linux).
			string output;
			Assert.Equal(1, run("\"" + Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar) + "\"", out output));
			Assert.Contains("Could not determine a default IIS process name for the detected platform,UNKNOWN.", output);
		}
	}
}
