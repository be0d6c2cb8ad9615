/*
 * Each test removes one prerequisite, runs a job, then checks the exit code and what was written
 * or kept. A missing install path stops the job before any log exists, and a missing driver tool
 * makes it undo the drivers. An unresolvable server writes nothing, and a failed import keeps its
 * files.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace InstallTasks.Tests
{
	/// <summary>
	/// The failures the tasks check for, and what each leaves behind.
	/// </summary>
	public class ErrorPathTests : MachineTest
	{
		[Fact]
		public void PostInstallWithoutInstallPathFailsWithoutLog()
		{
			// Without this value, postinstall returns 1 and never creates the log in the product
			// folder.
			using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\EvveVex Software", true))
				key.DeleteValue("Install Path");

			Assert.Equal(1, Run("sanmelody", "base", "postinstall"));

			Assert.False(File.Exists(Path.Combine(s_product, "InstallLog.txt")));
		}

		[Fact]
		public void FailedDriverInstallRemovesTheDriversAndRegistersNoService()
		{
			// With PnPInstall.exe gone the first driver install fails, the job then tries to
			// uninstall the other drivers with the same cause logged, and service registration is
			// never reached.
			File.Delete(Path.Combine(s_product, "inf/PnPInstall.exe"));
			Tool("DcsSds.exe");

			Assert.Equal(1, Run("sanmelody", "base", "postinstall"));

			Assert.Contains("DcsSup.sys, failed to install the driver. PnPInstall.exe not found.", Log);
			Assert.Contains("DcsNull.sys, failed to uninstall the driver. PnPInstall.exe not found.", Log);
			Assert.DoesNotContain("DcsSds.exe", Log);
			// A later job that installs drivers fails the same way.
			Assert.Equal(1, Run("sanmelody", "base", "postupgradetonormal"));
		}

		[Fact]
		public void UnresolvableIsnsServerFailsAndWritesNothing()
		{
			// A name under .invalid never resolves, so not even the iSCSI key is created.
			Assert.Equal(1, Run("sanmelody", "base", "preisnsconfig", "no-such-host.invalid"));

			Assert.False(KeyExists(c_transports + "iSCSI"));
		}

		[Fact]
		public void FailedImportStopsTheFolderAndKeepsItsFiles()
		{
			// Pointing windir at the product folder means Regedit.exe is not found there.
			Environment.SetEnvironmentVariable("windir", s_product);
			RegFile("a.reg", @"SOFTWARE\EvveVex Software\A", "Version", "1");
			RegFile("b.reg", @"SOFTWARE\EvveVex Software\B", "Version", "1");

			// The import failure leaves the exit code at 0.
			Assert.Equal(0, Run("nmv", "postinstall"));

			// A single failure message for two files shows that the job stops at the first failed
			// import and deletes neither file.
			Assert.Single(Regex.Matches(Log, "failed to import the registry file. Regedit.exe not found."));
			Assert.True(File.Exists(Path.Combine(s_product, "a.reg")));
			Assert.True(File.Exists(Path.Combine(s_product, "b.reg")));
		}
	}
}
