/*
 * Checks how Run reads its words. Missing or unknown words do nothing and still exit 0, and "base"
 * needs a product word. The lite word skips the DcsFcSli driver and the FibreChannel move. Several
 * option words can also run in one call, and a missing log file is the sign that no job started.
 */
using System.IO;
using Xunit;

namespace InstallTasks.Tests
{
	/// <summary>
	/// The command line's rules: which words run which tasks.
	/// </summary>
	public class CommandLineTests : MachineTest
	{
		static readonly string s_log = Path.Combine(s_product, "InstallLog.txt");

		[Fact]
		public void NoArgumentsOrNoKnownWordDoNothing()
		{
			Assert.Equal(0, Run());
			Assert.Equal(0, Run("install", "everything"));

			Assert.False(File.Exists(s_log));
		}

		[Fact]
		public void BaseWithoutProductRunsNothingElse()
		{
			Assert.Equal(0, Run("base", "nmv", "aim", "preinstall"));

			Assert.False(File.Exists(s_log));
			// DcsStart starts out Running, so this shows that preinstall never ran.
			Assert.Equal("Running", Value(c_services + "DcsStart", "Status"));
		}

		[Fact]
		public void LiteSkipsTheFcDrivers()
		{
			Assert.Equal(0, Run("sanmelodylite", "base", "postinstall"));

			// The lite word still installs DcsIsBus.sys, but DcsFcSli.sys never appears in the
			// log.
			Assert.Contains("DcsIsBus.sys, the driver is installed successfully", Log);
			Assert.DoesNotContain("DcsFcSli.sys", Log);
		}

		[Fact]
		public void LiteLeavesTheFcParametersInPlace()
		{
			SetValue(c_services + @"DcsFcEng\Parameters", "D", "4");

			Assert.Equal(0, Run("sanmelodylite", "base", "preupgrademovereg"));

			Assert.Equal("4", Value(c_services + @"DcsFcEng\Parameters", "D"));
			Assert.False(KeyExists(c_transports + "FibreChannel"));
		}

		[Fact]
		public void IscsiTimeoutWithoutNumberUses30()
		{
			Assert.Equal(0, Run("sanmelody", "base", "iscsitimeout"));

			Assert.Equal(30, Value(c_initiator, "MaxRequestHoldTime"));
		}

		[Fact]
		public void OptionsCombine()
		{
			Assert.Equal(0, Run("sanmelody", "base", "nmv", "postinstall"));

			// Both headings appear, so the base product and the module each ran postinstall in one
			// call.
			Assert.Contains("SANmelody post-install tasks", Log);
			Assert.Contains("NMV post-install tasks", Log);
		}
	}
}
