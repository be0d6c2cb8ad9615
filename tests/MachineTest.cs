using System;
using System.IO;
using Microsoft.Win32;

namespace InstallTasks.Tests
{
	/// <summary>
	/// Lays a stand-in Windows machine anew for each test: a registry of the tests' own (never the
	/// machine's store) and the product folder in a temporary folder.
	/// </summary>
	public abstract class MachineTest
	{
		protected static readonly string s_root = Path.Combine(Path.GetTempPath(), "InstallTasks.Tests");
		protected static readonly string s_product = Path.Combine(s_root, "product");

		static MachineTest()
		{
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(s_root, "registry"));
		}

		protected MachineTest()
		{
			foreach (string key in Registry.LocalMachine.GetSubKeyNames())
				Registry.LocalMachine.DeleteSubKeyTree(key);
			if (Directory.Exists(s_product))
				Directory.Delete(s_product, true);
			Directory.CreateDirectory(s_product);

			SetValue(@"SOFTWARE\EvveVex Software", "Install Path", s_product);
			SetValue(@"SOFTWARE\Microsoft\.NETFramework", "InstallRoot", s_root);
			SetValue(@"SYSTEM\CurrentControlSet\Services\DcsStart", "Status", "Running");
			SetValue(@"SYSTEM\CurrentControlSet\Services\DcsSds", "Status", "Running");
		}

		protected static string Log
		{
			get { return File.ReadAllText(Path.Combine(s_product, "InstallLog.txt")); }
		}

		protected static object Value(string inKey, string inName)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(inKey))
				return key == null ? null : key.GetValue(inName);
		}

		protected static void SetValue(string inKey, string inName, object inValue)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(inKey))
				key.SetValue(inName, inValue);
		}
	}
}
