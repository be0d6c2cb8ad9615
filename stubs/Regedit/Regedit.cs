// Stand-in for Windows' Regedit.exe. "Regedit /s FILE.reg" imports the file's
// [HKEY_LOCAL_MACHINE\...] keys with their "name"="text", @="text" and "name"=dword:XXXXXXXX
// values into the registry (under Mono, the store MONO_REGISTRY_PATH names). Other hives, value
// types and lines are passed over. A file it cannot read exits 1.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

internal static class Regedit
{
	static readonly Regex s_key = new Regex(@"^\[HKEY_LOCAL_MACHINE\\(.+)\]$");
	static readonly Regex s_value = new Regex(@"^(@|""((?:[^""\\]|\\.)*)"")=(?:""((?:[^""\\]|\\.)*)""|dword:([0-9a-fA-F]{8}))$");

	static int Main(string[] args)
	{
		string[] lines;
		try
		{
			lines = File.ReadAllLines(args[args.Length - 1]);
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("Regedit: " + e.Message);
			return 1;
		}

		RegistryKey key = null;
		foreach (string line in lines)
		{
			string text = line.Trim();
			Match m = s_key.Match(text);
			if (m.Success || text.StartsWith("["))
			{
				if (key != null)
					key.Close();
				key = m.Success ? Registry.LocalMachine.CreateSubKey(m.Groups[1].Value) : null;
				continue;
			}

			m = s_value.Match(text);
			if (key == null || !m.Success)
				continue;
			string name = m.Groups[1].Value == "@" ? "" : Unescape(m.Groups[2].Value);
			if (m.Groups[4].Success)
				key.SetValue(name, unchecked((int)Convert.ToUInt32(m.Groups[4].Value, 16)), RegistryValueKind.DWord);
			else
				key.SetValue(name, Unescape(m.Groups[3].Value));
		}
		if (key != null)
			key.Close();
		return 0;
	}

	static string Unescape(string inText)
	{
		return Regex.Replace(inText, @"\\(.)", "$1");
	}
}
