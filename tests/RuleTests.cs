/*
 * Calls the job classes' methods directly instead of going through Run, to pin down rules the jobs
 * rely on. It builds the PATH value, the AIMSetupType value and a service Status in the registry,
 * then reads them back. The last test starts real processes to check that AbortCmd ends all of
 * them by name.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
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
		public void PathEntryIsAddedOnceAndRemovedWithItsSeparator()
		{
			// The value is written as ExpandString holding a variable reference, so the method
			// must neither expand it nor change its kind.
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(c_environment))
				key.SetValue("path", "%windir%;B;C", RegistryValueKind.ExpandString);
			InstallTaskBasic task = new InstallTaskBasic();

			// Adding X twice leaves one "X;" at the end, and removing B takes its separator too:
			// "%windir%;B;C" becomes "%windir%;B;C;X;" and then "%windir%;C;X;".
			task.ChangeEnvironmentVARPathValue("X", true);
			task.ChangeEnvironmentVARPathValue("X", true);
			task.ChangeEnvironmentVARPathValue("B", false);

			// The variable reference and the expandable type stay.
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(c_environment))
			{
				Assert.Equal("%windir%;C;X;", key.GetValue("path", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
				Assert.Equal(RegistryValueKind.ExpandString, key.GetValueKind("path"));
			}
		}

		/// <summary>
		/// The " both " case shows the value is trimmed and compared without regard to case.
		/// </summary>
		[Theory]
		[InlineData("Source", true, false)]
		[InlineData("Destination", false, true)]
		[InlineData(" both ", true, true)]
		[InlineData(null, false, false)]
		public void AimSetupTypeChoosesTheSides(string inType, bool inSource, bool inDestination)
		{
			// The null case writes no value at all, and then neither side is chosen.
			if (inType != null)
				SetValue(@"SOFTWARE\EvveVex Software", "AIMSetupType", inType);
			InstallTaskBasicSvr task = new InstallTaskBasicSvr();

			task.AIMGetInstallType();

			Assert.Equal(inSource, task.m_bAIMSrc);
			Assert.Equal(inDestination, task.m_bAIMDest);
		}

		[Theory]
		[InlineData(0, "Running")]
		[InlineData(1, "Stopped")]
		public void MaestroServiceStopsOnlyWhenTheAgentIsInstalled(int inAgentInstalled, string inStatus)
		{
			// AgentInstalled 1 stops DMPerfss and 0 leaves it Running; the method returns 0 either
			// way.
			SetValue(@"SOFTWARE\EvveVex Software\Maestro", "AgentInstalled", inAgentInstalled);
			SetValue(c_services + "DMPerfss", "Status", "Running");

			Assert.Equal(0, new InstallTaskBasicSvr().BasicStopMaestroService());

			Assert.Equal(inStatus, Value(c_services + "DMPerfss", "Status"));
		}

		[Fact]
		public void AbortCmdStopsEveryProcessOfTheName()
		{
			// A copy of sleep under a name of its own means only these two processes match the
			// name.
			string program = Path.Combine(s_root, "itsleeper");
			if (!File.Exists(program))
				File.Copy("/bin/sleep", program);
			Process[] started = { Process.Start(program, "60"), Process.Start(program, "60") };
			InstallCmdLineProcess cmd = new InstallCmdLineProcess();
			cmd.SetCommandName(program);
			string msg = "";

			// msg is passed as the failure text, and the second call still returns true when no
			// process of that name is left.
			Assert.True(cmd.AbortCmd(12000000, ref msg), msg);
			foreach (Process process in started)
				Assert.True(process.WaitForExit(5000));
			// The command keeps its name for the next call.
			Assert.True(cmd.AbortCmd(12000000, ref msg), msg);
		}
	}
}
