using Xunit;

namespace InstallTasks.Tests
{
	public class BaseTaskTests : MachineTest
	{
		[Fact]
		public void PreInstallStopsTheServices()
		{
			Assert.Equal(0, InstallTasksMain.Main(new[] { "sanmelody", "base", "preinstall" }));

			Assert.Equal("Stopped", Value(@"SYSTEM\CurrentControlSet\Services\DcsStart", "Status"));
			Assert.Equal("Stopped", Value(@"SYSTEM\CurrentControlSet\Services\DcsSds", "Status"));
			Assert.Contains("SANmelody pre-install tasks", Log);
		}
	}
}
