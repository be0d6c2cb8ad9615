using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace InstallTasks.Tests
{
	/// <summary>
	/// Lays the stand-in Windows machine of the README anew for each test, in a temporary folder:
	/// a registry of the tests' own (never the machine's store) imported from stubs/machine.reg,
	/// the machine's folders with Regedit and Regasm, and the product folder with PnPInstall.
	/// </summary>
	public abstract class MachineTest
	{
		protected static readonly string s_root = Path.Combine(Path.GetTempPath(), "InstallTasks.Tests");
		protected static readonly string s_product = Path.Combine(s_root, "SANmelody");
		protected static readonly string s_windows = Path.Combine(s_root, "windows");
		static readonly string s_bin = AppDomain.CurrentDomain.BaseDirectory;
		protected const string c_services = @"SYSTEM\CurrentControlSet\Services\";
		protected const string c_initiator = @"SYSTEM\CurrentControlSet\Control\Class\{4D36E97B-E325-11CE-BFC1-08002BE10318}\0000\Parameters";
		protected const string c_transports = @"SYSTEM\CurrentControlSet\Control\StorageTransports\";
		protected const string c_environment = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";

		static MachineTest()
		{
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(s_root, "registry"));
			Directory.CreateDirectory(Path.Combine(s_windows, "Microsoft.NET/Framework/v1.1.4322"));
			File.Copy(Path.Combine(s_bin, "Regedit.exe"), Path.Combine(s_windows, "Regedit.exe"), true);
			File.Copy(Path.Combine(s_bin, "tool.sh"), Path.Combine(s_windows, "Microsoft.NET/Framework/v1.1.4322/Regasm.exe"), true);
			File.WriteAllText(Path.Combine(s_root, "machine.reg"), File.ReadAllText(Path.Combine(s_bin, "machine.reg"))
				.Replace("/tmp/SANmelody", s_product).Replace("/tmp/windows", s_windows));
		}

		protected MachineTest()
		{
			Environment.SetEnvironmentVariable("windir", s_windows);
			Environment.SetEnvironmentVariable("TEMP", Path.Combine(s_windows, "Temp"));
			foreach (string key in Registry.LocalMachine.GetSubKeyNames())
				Registry.LocalMachine.DeleteSubKeyTree(key);
			if (Directory.Exists(s_product))
				Directory.Delete(s_product, true);
			Tool("inf/PnPInstall.exe");
			using (Process regedit = Process.Start(new ProcessStartInfo(Path.Combine(s_windows, "Regedit.exe"), "/s " + Path.Combine(s_root, "machine.reg")) { UseShellExecute = false }))
				regedit.WaitForExit();
		}

		protected static int Run(params string[] inArgs)
		{
			return InstallTasksMain.Main(inArgs);
		}

		protected static string Log
		{
			get { return File.ReadAllText(Path.Combine(s_product, "InstallLog.txt")); }
		}

		/// <summary>Writes a file under the product folder, or under the machine's with a rooted path.</summary>
		protected static string Lay(string inPath, string inText = "")
		{
			string path = Path.Combine(s_product, inPath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, inText);
			return path;
		}

		/// <summary>Lays the tool stand-in (prints its arguments, exits 0) under the product folder.</summary>
		protected static void Tool(string inPath)
		{
			File.Copy(Path.Combine(s_bin, "tool.sh"), Lay(inPath), true);
		}

		/// <summary>Lays a .reg file that sets one string value.</summary>
		protected static void RegFile(string inPath, string inKey, string inName, string inValue)
		{
			Lay(inPath, "Windows Registry Editor Version 5.00\r\n\r\n[HKEY_LOCAL_MACHINE\\" + inKey + "]\r\n\"" + inName + "\"=\"" + inValue + "\"\r\n");
		}

		protected static object Value(string inKey, string inName)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(inKey))
				return key == null ? null : key.GetValue(inName);
		}

		protected static bool KeyExists(string inKey)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(inKey))
				return key != null;
		}

		protected static void SetValue(string inKey, string inName, object inValue)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(inKey))
				key.SetValue(inName, inValue);
		}
	}
}
