using System.Diagnostics;
using System.IO;
using Xunit;

namespace InstallTasks.Tests
{
	/// <summary>
	/// The rules under the jobs: stopping programs, the PATH entries, moving keys, the AIM setup
	/// type and the Maestro service.
	/// </summary>
	public class RuleTests : MachineTest
	{
		[Fact]
		public void AbortCmdStopsEveryProcessOfTheName()
		{
			string program = Path.Combine(s_root, "itsleeper");
			if (!File.Exists(program))
				File.Copy("/bin/sleep", program);
			Process[] started = { Process.Start(program, "60"), Process.Start(program, "60") };
			InstallCmdLineProcess cmd = new InstallCmdLineProcess();
			cmd.SetCommandName("itsleeper");
			string msg = "";

			Assert.True(cmd.AbortCmd(12000000, ref msg), msg);
			foreach (Process process in started)
				Assert.True(process.WaitForExit(5000));
		}
	}
}
