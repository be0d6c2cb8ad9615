/*
 * Runs each module's jobs through Run with the module word alone, often the pre and post jobs in
 * one test so both halves are checked against one log. Registry keys are created first wherever an
 * uninstall job is expected to delete them. Snap-in registration is checked only as an attempt,
 * since it may succeed or fail. The AIM tests set AIMSetupType first, because it decides which
 * service and snap-ins each job touches.
 */
using System.IO;
using Xunit;

namespace InstallTasks.Tests
{
	/// <summary>
	/// One test a job of the NMV, Snapshot and AIM modules.
	/// </summary>
	public class ModuleTaskTests : MachineTest
	{

		[Fact]
		public void NmvInstallUnloadsCountersImportsAndInstallsTheDriver()
		{
			Assert.Equal(0, Run("nmv", "preinstall"));
			// Each module unloads its own counter: dcsvlvpool here and dcsvlvdisk on uninstall.
			Assert.Contains("dcsvlvpool, successfully unload the performance counter", Log);

			// The .reg file is made only after preinstall, so the first run has nothing to import.
			RegFile("nmv.reg", @"SOFTWARE\EvveVex Software\NMV", "Version", "1");
			Assert.Equal(0, Run("nmv", "postinstall"));
			Assert.Equal("1", Value(@"SOFTWARE\EvveVex Software\NMV", "Version"));
			Assert.Contains("DcsVlv.sys, the driver is installed successfully", Log);
		}

		[Fact]
		public void NmvUninstallRemovesTheDriverAndItsKeys()
		{
			// Creating this key gives postuninstall something to delete.
			SetValue(c_services + "DcsVlvDisk", "Start", 1);

			Assert.Equal(0, Run("nmv", "preuninstall"));
			Assert.Contains("dcsvlvdisk, successfully unload the performance counter", Log);
			Assert.Contains("DcsVlv.sys, the driver is uninstalled successfully", Log);

			Assert.Equal(0, Run("nmv", "postuninstall"));
			Assert.False(KeyExists(c_services + "DcsVlvDisk"));
		}

		[Fact]
		public void SnapshotInstallImportsAndAddsThePath()
		{
			Assert.Equal(0, Run("snapshot", "preinstall"));
			// Joining with NewLine asserts that the stop message comes directly after the heading.
			Assert.Contains("Snapshot pre-install tasks" + System.Environment.NewLine + "The mmc program has been stopped", Log);

			// This module's .reg file lives in its Snapshot subfolder, and the path entry it adds
			// is that subfolder with a trailing backslash and separator.
			RegFile("Snapshot/snapshot.reg", @"SOFTWARE\EvveVex Software\Snapshot", "Version", "1");
			Assert.Equal(0, Run("snapshot", "postinstall"));
			Assert.Equal("1", Value(@"SOFTWARE\EvveVex Software\Snapshot", "Version"));
			Assert.False(File.Exists(Path.Combine(s_product, "Snapshot/snapshot.reg")));
			Assert.Contains(s_product + "\\Snapshot\\;", (string)Value(c_environment, "path"));
		}

		[Fact]
		public void SnapshotUninstallRemovesThePathSnapInAndKeys()
		{
			Lay("Snapshot/DcsSnapshotSnapIn.dll");
			// Both the Snapshot entry and its Samples entry are removed, leaving only /bin.
			SetValue(c_environment, "path", "/bin;" + s_product + "\\Snapshot\\;" + s_product + "\\Snapshot\\Samples;");
			// Creating the DcsBFF key gives postuninstall a key to delete.
			SetValue(c_services + "DcsBFF", "Start", 1);

			Assert.Equal(0, Run("snapshot", "preuninstall"));
			Assert.Equal("/bin;", Value(c_environment, "path"));
			Assert.Matches(@"DcsSnapshotSnapIn\.dll, (failed to unregister |the dll is unregistered )", Log);

			Assert.Equal(0, Run("snapshot", "postuninstall"));
			Assert.False(KeyExists(c_services + "DcsBFF"));
		}

		[Fact]
		public void SnapshotPostRebootRegistersTheSnapIn()
		{
			Lay("Snapshot/DcsSnapshotSnapIn.dll");

			Assert.Equal(0, Run("snapshot", "postreboot"));

			Assert.Matches(@"DcsSnapshotSnapIn\.dll, (failed to register |the dll is registered )", Log);
		}

		[Fact]
		public void AimInstallFollowsTheSetupType()
		{
			// With Source, only DcsAimSrcService is stopped and registered; DcsAimService.exe is
			// laid as a tool too but must never appear in the log.
			SetValue(@"SOFTWARE\EvveVex Software", "AIMSetupType", "Source");
			SetValue(c_services + "DcsAimSrcService", "Status", "Running");
			Tool("AIM/DcsAimSrcService.exe");
			Tool("AIM/DcsAimService.exe");

			Assert.Equal(0, Run("aim", "preinstall"));
			Assert.Equal("Stopped", Value(c_services + "DcsAimSrcService", "Status"));
			Assert.Contains("dcsaim, successfully unload the performance counter", Log);

			RegFile("AIM/aim.reg", @"SOFTWARE\EvveVex Software\AIM", "Version", "1");
			Assert.Equal(0, Run("aim", "postinstall"));
			Assert.Equal("1", Value(@"SOFTWARE\EvveVex Software\AIM", "Version"));
			Assert.Contains("DcsAimSrcService.exe, the service is registered successfully", Log);
			Assert.DoesNotContain("DcsAimService.exe", Log);
		}

		[Fact]
		public void AimUninstallStopsUnregistersAndDeletesTheKeys()
		{
			// With Destination, DcsAimService is the one stopped, unregistered and then deleted.
			SetValue(@"SOFTWARE\EvveVex Software", "AIMSetupType", "Destination");
			SetValue(c_services + "DcsAimService", "Status", "Running");
			Tool("AIM/DcsAimService.exe");

			Assert.Equal(0, Run("aim", "preuninstall"));
			Assert.Equal("Stopped", Value(c_services + "DcsAimService", "Status"));
			Assert.Contains("DcsAimService.exe, the service is unregistered successfully", Log);

			Assert.Equal(0, Run("aim", "postuninstall"));
			Assert.False(KeyExists(c_services + "DcsAimService"));
		}

		[Fact]
		public void AimPostRebootRegistersTheSnapIns()
		{
			// Both makes postreboot register the management and monitor snap-ins together.
			SetValue(@"SOFTWARE\EvveVex Software", "AIMSetupType", "Both");
			Lay("AIM/DcsAimMgmtSnapIn.dll");
			Lay("AIM/DcsAimMonitorSnapin.dll");

			Assert.Equal(0, Run("aim", "postreboot"));

			Assert.Matches(@"DcsAimMgmtSnapIn\.dll, (failed to register |the dll is registered )", Log);
			Assert.Matches(@"DcsAimMonitorSnapin\.dll, (failed to register |the dll is registered )", Log);
		}
	}
}
