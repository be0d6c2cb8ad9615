/*
 * Drives each job of the base product through Run with a product word, "base" and the job word,
 * then checks the exit code and what the job left in the registry, the file system and Log. Every
 * test here expects exit code 0. Service state is read back as a Status value under the service
 * key. Steps that call out to tools are checked by their log lines rather than by what the tools
 * did.
 */
using System.IO;
using Xunit;

namespace InstallTasks.Tests
{
	/// <summary>
	/// One test a base job, through the command line as setup gives it.
	/// </summary>
	public class BaseTaskTests : MachineTest
	{
		[Fact]
		public void PreInstallStopsTheServices()
		{
			// Both the product word and "base" are needed, since "base" alone runs nothing.
			Assert.Equal(0, Run("sanmelody", "base", "preinstall"));

			// Both services must end Stopped, and the cache counter is unloaded in the same run.
			Assert.Equal("Stopped", Value(c_services + "DcsStart", "Status"));
			Assert.Equal("Stopped", Value(c_services + "DcsSds", "Status"));
			Assert.Contains("SANmelody pre-install tasks", Log);
			Assert.Contains("dcscache, successfully unload the performance counter", Log);
		}

		[Fact]
		public void PostInstallImportsInstallsAndRegisters()
		{
			// The .reg file is written into the product folder so postinstall imports it; the test
			// then expects the value in the registry and the file deleted.
			RegFile("product.reg", @"SOFTWARE\EvveVex Software\Imported", "Name", "value");
			Tool("DcsSds.exe");
			// Lay returns the path of the file it placed, so GetDirectoryName gives the pft12
			// folder under the Windows Temp folder, which postinstall must remove as a whole.
			string pft = Path.GetDirectoryName(Lay(s_windows + "/Temp/pft12/x"));

			Assert.Equal(0, Run("sanmelody", "base", "postinstall"));

			Assert.Equal("value", Value(@"SOFTWARE\EvveVex Software\Imported", "Name"));
			Assert.False(File.Exists(Path.Combine(s_product, "product.reg")));
			// 30 is the same hold time that iscsitimeout writes when it is given no number.
			Assert.Equal(30, Value(c_initiator, "MaxRequestHoldTime"));
			// The product folder and its Samples folder are appended at the end of the existing
			// path, each with a trailing backslash and separator.
			Assert.EndsWith(";" + s_product + "\\;" + s_product + "\\Samples;", (string)Value(c_environment, "path"));
			Assert.Contains("DcsSup.sys, the driver is installed successfully", Log);
			Assert.Contains("DcsFcSli.sys, the driver is installed successfully", Log);
			Assert.Contains("DcsNull.sys, the driver is installed successfully", Log);
			// The WWN string is compared exactly, so any change in how the job forms it fails
			// here.
			Assert.Equal("20000060160A2B3C", Value(c_services + @"DcsNULL\Parameters", "BaseWWN"));
			Assert.Contains("DcsSds.exe, the service is registered successfully", Log);
			// A Configuration Flags value of 1 under Perflib is what both this job and
			// loadperfcounter leave after loading the counters.
			Assert.Equal(1, Value(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Perflib", "Configuration Flags"));
			Assert.False(Directory.Exists(pft));
		}

		[Fact]
		public void PreUninstallStopsRemovesAndUnregisters()
		{
			// The preuninstall job copies these laid files to .lkg names beside them.
			Lay("SANmanager/SANmapperGen.txt");
			Lay("SANmanager/SANMapper.dat");
			Tool("DcsSds.exe");
			// The path starts with an unrelated /bin entry, so the test can show that only the two
			// product entries and their separators are removed.
			SetValue(c_environment, "path", "/bin;" + s_product + "\\;" + s_product + "\\Samples;");

			Assert.Equal(0, Run("sanmelody", "base", "preuninstall"));

			Assert.True(File.Exists(Path.Combine(s_product, "SANmanager/SANmapperGen.txt.lkg")));
			Assert.True(File.Exists(Path.Combine(s_product, "SANmanager/SANMapper.dat.lkg")));
			Assert.Equal("Stopped", Value(c_services + "DcsStart", "Status"));
			Assert.Contains("DcsSup.sys, the driver is uninstalled successfully", Log);
			Assert.Contains("DcsSds.exe, the service is unregistered successfully", Log);
			Assert.Equal("/bin;", Value(c_environment, "path"));
		}

		[Fact]
		public void PostUninstallDeletesTheLeftovers()
		{
			// A file under the DcsApp profile folder makes the folder exist, so its deletion can
			// be seen.
			string dcsApp = Path.GetDirectoryName(Lay(s_windows + "/Documents and Settings/DcsApp/x"));
			// Setting any value creates the event log key, which postuninstall must delete.
			SetValue(c_services + @"Eventlog\System\DcsCache", "x", "1");

			Assert.Equal(0, Run("sanmelody", "base", "postuninstall"));

			Assert.False(Directory.Exists(dcsApp));
			// The vendor key under SOFTWARE and the service keys are deleted whole, not just
			// emptied of values.
			Assert.False(KeyExists(@"SOFTWARE\EvveVex Software"));
			Assert.False(KeyExists(c_services + "DcsStart"));
			Assert.False(KeyExists(c_services + @"Eventlog\System\DcsCache"));
		}

		[Fact]
		public void PreUpgradeToLiteRemovesTheFcDrivers()
		{
			// This job and postupgradetonormal mirror each other: one uninstalls DcsMpt and
			// DcsFcSli, the other installs them again.
			Assert.Equal(0, Run("sanmelody", "base", "preupgradetolite"));

			Assert.Contains("DcsMpt.sys, the driver is uninstalled successfully", Log);
			Assert.Contains("DcsFcSli.sys, the driver is uninstalled successfully", Log);
		}

		[Fact]
		public void PostUpgradeToNormalInstallsTheFcDrivers()
		{
			Assert.Equal(0, Run("sanmelody", "base", "postupgradetonormal"));

			Assert.Contains("DcsFcSli.sys, the driver is installed successfully", Log);
			Assert.Contains("DcsMpt.sys, the driver is installed successfully", Log);
		}

		[Fact]
		public void PostRebootRegistersTheDlls()
		{
			Lay("DcsSANsnapin.dll");

			Assert.Equal(0, Run("sanmelody", "base", "postreboot"));

			// Whether Regsvr32.exe is in the system folder (the file-system root under Mono) or not, the DLL is tried.
			Assert.Matches(@"DcsSANsnapin\.dll, (failed to register |the dll is registered )", Log);
		}

		[Fact]
		public void PreIsnsConfigWritesTheResolvedServer()
		{
			// The name given on the command line is resolved, and the address is stored rather
			// than the name; no port is passed, so 3205 is a value the job supplies itself.
			Assert.Equal(0, Run("sanmelody", "base", "preisnsconfig", "localhost"));

			Assert.Equal("127.0.0.1", Value(c_transports + "iSCSI", "DefaultiSNSServerAddress"));
			Assert.Equal(3205, Value(c_transports + "iSCSI", "DefaultiSNSServerTcpPort"));
			Assert.Contains("iSNS server has been configured.", Log);
		}

		[Fact]
		public void PreCheckSessionFindsTheServicesSession()
		{
			// Only the exit code is checked; the job writes nothing this test looks at.
			Assert.Equal(0, Run("sanmelody", "base", "prechecksession"));
		}

		[Fact]
		public void PreDeleteDcsAppDeletesTheProfileFolder()
		{
			string dcsApp = Path.GetDirectoryName(Lay(s_windows + "/Documents and Settings/DcsApp/x"));

			Assert.Equal(0, Run("sanmelody", "base", "predeletedcsapp"));

			Assert.False(Directory.Exists(dcsApp));
		}

		[Fact]
		public void PreUpgradeMoveRegMovesTheParameters()
		{
			// A nested subkey holding a DWORD checks that the move copies whole trees and keeps
			// value types.
			SetValue(c_services + @"DcsSP\Parameters", "A", "1");
			SetValue(c_services + @"DcsSP\Parameters\Sub", "B", 2);
			SetValue(c_services + @"DcsImgr\Parameters", "C", "3");
			SetValue(c_services + @"DcsFcEng\Parameters", "D", "4");

			Assert.Equal(0, Run("sanmelody", "base", "preupgrademovereg"));

			// DcsSP goes to Initiator\Parameters, DcsImgr to iSCSI and DcsFcEng to FibreChannel;
			// only the DcsSP and DcsFcEng sources are checked as deleted.
			Assert.Equal("1", Value(c_transports + @"Initiator\Parameters", "A"));
			Assert.Equal(2, Value(c_transports + @"Initiator\Parameters\Sub", "B"));
			Assert.Equal("3", Value(c_transports + "iSCSI", "C"));
			Assert.Equal("4", Value(c_transports + "FibreChannel", "D"));
			Assert.False(KeyExists(c_services + @"DcsSP\Parameters"));
			Assert.False(KeyExists(c_services + @"DcsFcEng\Parameters"));
		}

		[Fact]
		public void IscsiTimeoutSetsTheHoldTime()
		{
			// The number after the job word becomes the DWORD hold time.
			Assert.Equal(0, Run("sanmelody", "base", "iscsitimeout", "45"));

			Assert.Equal(45, Value(c_initiator, "MaxRequestHoldTime"));
		}

		[Fact]
		public void PostInstallUpdate200InstallsTheFc201Drivers()
		{
			string pft = Path.GetDirectoryName(Lay(s_windows + "/Temp/pft3/x"));

			// This update job clears its pft3 temp folder the same way postinstall clears pft12.
			Assert.Equal(0, Run("sanmelody", "base", "postinstallupdate200"));

			Assert.Contains("DcsIsp4k.sys, the driver is installed successfully", Log);
			Assert.False(Directory.Exists(pft));
		}

		[Fact]
		public void LoadPerfCounterLoadsTheCounters()
		{
			Assert.Equal(0, Run("sanmelody", "base", "loadperfcounter"));

			Assert.Equal(1, Value(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Perflib", "Configuration Flags"));
			// This job writes its log lines under the post-reboot heading.
			Assert.Contains("SANmelody post-reboot tasks", Log);
		}
	}
}
