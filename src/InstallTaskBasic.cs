/*
 * Drives Windows install and uninstall steps: it runs helper executables, imports registry files,
 * loads performance counters, starts and stops services, edits the machine PATH and copies
 * registry keys. Initialize resolves the system, install and framework directories, each ending in
 * a backslash, and then opens a log file in the install directory. It must succeed before the
 * other methods run, because they build paths by appending file names to those fields and write to
 * that log. Each program launch goes through the one shared command helper, so every caller resets
 * its name, argument and window setting first. Most methods return 0 for success or skipped work
 * and a nonzero code on failure.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// P/Invoke declarations for the performance-counter text loader; each function takes a
/// null-terminated UTF-16 command line and returns 0 on success.
/// </summary>
internal class LoadPerf {
	[DllImport("loadperf.dll")]
	public static extern unsafe uint UnloadPerfCounterTextStringsW(ushort* typeNames, bool isQuietMode);

	[DllImport("loadperf.dll")]
	public static extern unsafe uint LoadPerfCounterTextStringsW(ushort* typeNames, bool isQuietMode);
}
namespace InstallTasks
{
	public class InstallTaskBasic
	{
		/// <summary>
		/// Shared runner for external programs; it keeps the last command name, argument and window
		/// flag, so each caller sets all three before starting.
		/// </summary>
		protected InstallCmdLineProcess m_cmd;
		protected InstallServiceController m_sv;
		protected InstallLog m_log;
		/// <summary>
		/// The three directory fields stay null until the matching Get method finds them; once set,
		/// each ends in a backslash so that file names can be appended directly.
		/// </summary>
		protected String m_strWinSysDir;
		protected String m_strTargetDir;
		protected String m_strNetFrameDir;

		public InstallTaskBasic()
		{
			m_cmd = new InstallCmdLineProcess();
			m_sv = new InstallServiceController();
			m_log = new InstallLog();
		}

		/// <summary>
		/// Returns 0 after opening the log, or 1 if any directory is missing; with 1 the log stays
		/// unopened. Example: install path "C:\App" and "setup.log" give the log file
		/// "C:\App\setup.log".
		/// </summary>
		public int Initialize(String inLogFilename)
		{
			// These lookups must come first, since the log file name is built from the target
			// directory.
			GetWinSysDir();
			GetTargetDir();
			GetNetFrameDir();

			if (m_strWinSysDir != null && m_strTargetDir != null && m_strNetFrameDir != null)
			{
				String lfile;

				lfile = m_strTargetDir + inLogFilename;

				m_log.SetLogFilename(lfile);
				m_log.OpenStreamWrite();

				m_log.LogMessages(m_strWinSysDir);
				m_log.LogMessages(m_strTargetDir);
				m_log.LogMessages(m_strNetFrameDir);
				
				return 0;
			}

			return 1;
		}

		public void GetWinSysDir()
		{
			m_strWinSysDir = Environment.SystemDirectory;

			// The trimmed copy is used only for the test. Example: "C:\Windows\system32" becomes
			// "C:\Windows\system32\".
			if (!(m_strWinSysDir.Trim().EndsWith("\\")))
				m_strWinSysDir = m_strWinSysDir + "\\";
		}

		public void GetTargetDir()
		{
			RegistryKey dcsreg;

			dcsreg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\EvveVex Software", false);

			if (dcsreg != null)
			{
				// A missing value, or one that is not a string, leaves the field null, and
				// Initialize then fails.
				m_strTargetDir = dcsreg.GetValue("Install Path") as String;
				dcsreg.Close();

				if (m_strTargetDir != null && !(m_strTargetDir.Trim().EndsWith("\\")))
					m_strTargetDir = m_strTargetDir + "\\";
			}
		}

		public void GetNetFrameDir()
		{
			RegistryKey netreg;

			netreg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework", false);

			if (netreg != null)
			{
				m_strNetFrameDir = netreg.GetValue("InstallRoot") as String;
				netreg.Close();

				if (m_strNetFrameDir != null && !(m_strNetFrameDir.Trim().EndsWith("\\")))
					m_strNetFrameDir = m_strNetFrameDir + "\\";
			}
		}

		public void Close()
		{
			m_cmd.Close();
			m_sv.Close();
			m_log.CloseStreamWrite();
		}

		/// <summary>
		/// Runs PnPInstall.exe from the inf folder under the install directory with inCmdLine;
		/// inInstall only picks the wording of the log message. Unlike the other runners, a missing
		/// tool returns -1 here rather than 0.
		/// </summary>
		public int InstallPNPDriver(String inDriverName, String inCmdLine, int inTimeout, bool inInstall)
		{
			String msg, installCommand, realInstallCommand, cmdOutput;

			cmdOutput = "";
			if (inInstall == false)
				installCommand = "uninstall";
			else
				installCommand = "install";

			realInstallCommand = m_strTargetDir + @"inf\" + "PnPInstall.exe";

			// The existence check must use the unquoted path, so it runs before StringSpaceFormat
			// adds quotes.
			if (File.Exists(realInstallCommand) == false)
			{
				msg = inDriverName + ", failed to " + installCommand + " the driver. " + "PnPInstall.exe" + " not found.";
				m_log.LogMessages(msg);
				return -1;
			}
							
			realInstallCommand = "";	
			StringSpaceFormat(m_strTargetDir + @"inf\" + "PnPInstall.exe", ref realInstallCommand);

			m_cmd.SetCommandName(realInstallCommand);
			m_cmd.SetCommandArgument(inCmdLine);
			m_cmd.SetCommandNoWindow(true);

			if (m_cmd.StartCmd(inTimeout, ref cmdOutput))
			{
				// The verb plus "ed" gives "installed" or "uninstalled" in the log.
				msg = inDriverName + ", the driver is " + installCommand + "ed successfully";
				m_log.LogMessages(msg);
				return 0;
			}
			else
			{
				msg = inDriverName + ", failed to " + installCommand + " the driver. The error message: " + cmdOutput;
				m_log.LogMessages(msg);
				return -1;
			}
		}

		/// <summary>
		/// Runs the service executable itself at inSVPath + inSVName with inCmdLine. A missing
		/// executable returns 0 and logs nothing, so an absent optional component counts as
		/// success.
		/// </summary>
		public int InstallService(String inSVName, String inSVPath, String inCmdLine, int inTimeout, bool inInstall)
		{
			String msg, cmdOutput, installCommand, realcommand;
			String realReg;

			realcommand = inSVPath + inSVName;

			if (File.Exists(realcommand) == false)
				return 0;

			cmdOutput = "";

			if (inInstall)
				installCommand = "register";
			else
				installCommand = "unregister";

			realReg = "";

			StringSpaceFormat(realcommand, ref realReg);

			m_cmd.SetCommandName(realReg);
			m_cmd.SetCommandArgument(inCmdLine);
			m_cmd.SetCommandNoWindow(true);
			
			if (m_cmd.StartCmd(inTimeout, ref cmdOutput))
			{
				msg = inSVName + ", the service is " + installCommand + "ed successfully";
				m_log.LogMessages(msg);
				return 0;
			}
			else
			{
				msg = inSVName + ", failed to " + installCommand + " the service. The error message: " + cmdOutput;
				m_log.LogMessages(msg);
				return -1;
			}
		}

		/// <summary>
		/// Only checks that the DLL exists; the DLL path for Regsvr32 must be part of inCmdLine,
		/// because only the tool path is set as the command.
		/// </summary>
		public int RegisterDllFile(String inDllName, String inDllPath, String inCmdLine, int inTimeout, bool inRegister)
		{
			String msg, cmdOutput, registerCommand, realcommand;
			String realReg;

			if (File.Exists(inDllPath + inDllName) == false)
				return 0;

			cmdOutput = "";

			if (inRegister)
				registerCommand = "register";
			else
				registerCommand = "unregister";

			realcommand = m_strWinSysDir + "Regsvr32.exe";

			if (File.Exists(realcommand) == false)
			{
				msg = inDllName + ", failed to " + registerCommand + " the dll. Regsvr32.exe not found.";
				m_log.LogMessages(msg);
				return -1;
			}

			realReg = "";

			StringSpaceFormat(realcommand, ref realReg);

			m_cmd.SetCommandName(realReg);
			m_cmd.SetCommandArgument(inCmdLine);
			m_cmd.SetCommandNoWindow(true);
			
			if (m_cmd.StartCmd(inTimeout, ref cmdOutput))
			{
				msg = inDllName + ", the dll is " + registerCommand + "ed successfully";
				m_log.LogMessages(msg);
				return 0;
			}
			else
			{
				msg = inDllName + ", failed to " + registerCommand + " the Dll. The error message: " + cmdOutput;
				m_log.LogMessages(msg);
				return -1;
			}

		}

		public int RegAsmDllFile(String inDllName, String inDllPath, String inCmdLine, int inTimeout, bool inRegister)
		{
			String msg, cmdOutput, registerCommand, realcommand;
			String realReg;

			if (File.Exists(inDllPath + inDllName) == false)
				return 0;

			cmdOutput = "";

			if (inRegister)
				registerCommand = "register";
			else
				registerCommand = "unregister";

			// Depends on m_strNetFrameDir ending in a backslash, as GetNetFrameDir ensures.
			realcommand = m_strNetFrameDir + "v1.1.4322\\Regasm.exe";

			if (File.Exists(realcommand) == false)
			{
				msg = inDllName + ", failed to " + registerCommand + " the dll. Regasm.exe not found.";
				m_log.LogMessages(msg);
				return -1;
			}

			realReg = "";

			StringSpaceFormat(realcommand, ref realReg);
			
			m_cmd.SetCommandName(realReg);
			m_cmd.SetCommandArgument(inCmdLine);
			m_cmd.SetCommandNoWindow(true);
			
			if (m_cmd.StartCmd(inTimeout, ref cmdOutput))
			{
				msg = inDllName + ", the dll is " + registerCommand + "ed successfully";
				m_log.LogMessages(msg);
				return 0;
			}
			else
			{
				msg = inDllName + ", failed to " + registerCommand + " the Dll. The error message: " + cmdOutput;
				m_log.LogMessages(msg);
				return -1;
			}

		}

		public int ImportRegFile(String inRegName, String inRegFullName, int inTimeout)
		{			
			String msg, cmdOutput;
			String strRealCmd, strRealReg;
			String strRealCmdLine;

			if (File.Exists(inRegFullName) == false)
				return 0;

			strRealReg = "";
			StringSpaceFormat(inRegFullName, ref strRealReg);
			// The "/s" switch makes Regedit import silently, and the .reg path is quoted first if
			// it contains a space.
			strRealReg = "/s " + strRealReg;

			cmdOutput = "";
			strRealCmd = Environment.GetEnvironmentVariable("windir") + "\\Regedit.exe";
			
			if (File.Exists(strRealCmd) == false)
			{
				msg = inRegName + ", failed to import the registry file. Regedit.exe not found.";
			
				m_log.LogMessages(msg);
				return -1;
			}
			
			strRealCmdLine = strRealCmd;
			StringSpaceFormat(strRealCmd, ref strRealCmdLine);

			m_cmd.SetCommandName(strRealCmdLine);
			m_cmd.SetCommandArgument(strRealReg);
			m_cmd.SetCommandNoWindow(true);
			
			if (m_cmd.StartCmd(inTimeout, ref cmdOutput))
			{
				msg = inRegName + ", the registry file is imported successfully";
				m_log.LogMessages(msg);
				return 0;
			}
			else
			{
				msg = inRegName + ", failed to import the registry file. The error message: " + cmdOutput;
				m_log.LogMessages(msg);
				return -1;
			}
		}

		/// <summary>
		/// Imports every *.reg file in the top level of inDir and stops at the first failure. Each
		/// file is deleted only after it imports, so a second run retries only the files that
		/// remain. Missing directories and delete errors are caught, logged and return -1.
		/// </summary>
		public int ImportDirRegFiles(String inDir)
		{
			DirectoryInfo di;
			FileInfo [] fi;
			String msg;

			try
			{
				di = new DirectoryInfo(inDir);
				fi = di.GetFiles("*.reg");

				if (fi.Length == 0)
					return 0;

				foreach (FileInfo f in fi)
				{
					if (ImportRegFile(f.Name, f.FullName, 100000) != 0)
					{
						return -1;
					}
					File.Delete(f.FullName);
				}
			}
			catch (Exception ex)
			{
				msg = "Failed to import the registry file. The error message: " + ex.Message;
				m_log.LogMessages(msg);
				return -1;
			}

			return 0;
		}

		/// <summary>
		/// Loads counter text from the file at inAppPath + inAppName. The result always returns 0,
		/// even when loading fails; only the log records the outcome.
		/// </summary>
		unsafe public int AddPerfmonCounter(String inAppName, String inAppPath, int inTimeout)
		{			
			String msg;
			String realApp;
			IntPtr ptrApp;
			uint ret;

			realApp = inAppPath + inAppName;

			if (File.Exists(realApp) == false)
				return 0;

			// The API reads this string as a command line whose first token stands for the program
			// name, so a token is put in front of the path.
			realApp = "xx " + realApp;

			// The unmanaged copy is freed right after the call, so the pointer is never used after
			// the native function returns.
			ptrApp = Marshal.StringToHGlobalUni(realApp);

			ret = LoadPerf.LoadPerfCounterTextStringsW((ushort*)ptrApp.ToPointer(), true);
			Marshal.FreeHGlobal(ptrApp);

			if (ret == 0)
				msg = inAppName + ", successfully load the performance counter";
			else
				msg = inAppName + ", failed to load the performance counter";

			m_log.LogMessages(msg);

			return 0;
		}

		unsafe public int RemovePerfmonCounter(String inAppName, int inTimeout)
		{
			String msg;
			IntPtr ptrApp;
			uint ret;
			
			ptrApp = Marshal.StringToHGlobalUni("xx " + inAppName);
			
			ret = LoadPerf.UnloadPerfCounterTextStringsW((ushort*)ptrApp.ToPointer(), true);
			Marshal.FreeHGlobal(ptrApp);

			if (ret == 0)
				msg = inAppName + ", successfully unload the performance counter";
			else
				msg = inAppName + ", failed to unload the performance counter";

			m_log.LogMessages(msg);

			return 0;
		}

		/// <summary>
		/// Starts the service only when it is stopped. If it is in any other state and no error was
		/// reported, it returns 0 without acting. A nonempty SvError from the state query counts as
		/// a failure.
		/// </summary>
		public int StartServiceBasic(String inSVName, int inTimeout)
		{
			String msg;
			String SvError = null;

			m_sv.SetServiceName(inSVName);

			// Reset before the query, so that a text left in SvError afterwards can only come from
			// this call.
			SvError = "";

			if (m_sv.IsServiceStopped(ref SvError))
			{
				if (m_sv.StartService(inTimeout, ref SvError))
				{
					msg = inSVName + ", the service is started";
					m_log.LogMessages(msg);
					return 0;
				}
				else
				{
					msg = inSVName + ", failed to start the service. The error message: " + SvError;
					m_log.LogMessages(msg);
					return -1;
				}
			}
			else
			{
				if (SvError != "") 
				{
					msg = inSVName + ", failed to start the service. The error message: " + SvError;
					m_log.LogMessages(msg);
					return -1;
				}
			}

			return 0;
		}

		public int StopServiceBasic(String inSVName, int inTimeout)
		{
			String msg;
			String SvError = null;

			m_sv.SetServiceName(inSVName);

			SvError = "";

			if (m_sv.IsServiceRunning(ref SvError))
			{
				if (m_sv.StopService(inTimeout, ref SvError))
				{
					msg = inSVName + ", the service is stopped";
					m_log.LogMessages(msg);
					return 0;
				}
				else
				{
					msg = inSVName + ", failed to stop the service. The error message: " + SvError;
					m_log.LogMessages(msg);
					return -1;
				}
			}
			else
			{
				if (SvError != "")
				{
					msg = inSVName + ", failed to stop the service. The error message: " + SvError;
					m_log.LogMessages(msg);
					return -1;
				}
			}

			return 0;
		}
		
		/// <summary>
		/// Asks the command helper to abort by the name "mmc"; the argument is cleared so that an
		/// earlier command's argument is not reused.
		/// </summary>
		public int StopMMCProgram(int inTimeout)
		{
			String msg;
			String cmdOutput;

			cmdOutput = "";
			m_cmd.SetCommandName("mmc");
			m_cmd.SetCommandArgument("");
			m_cmd.SetCommandNoWindow(true);

			if (m_cmd.AbortCmd(inTimeout, ref cmdOutput))
			{
				m_log.LogMessages("The mmc program has been stopped");
			}
			else
			{
				msg = "Failed to stop the mmc program. The error message: " + cmdOutput;
				m_log.LogMessages(msg);
				return -1;
			}

			return 0;
		}

		public void LogMessages(String inMsg)
		{
			m_log.LogMessages(inMsg);
		}

		public int LaunchApp(String inAppName, String inAppPath, String inCmdLine, int inTimeout)
		{
			String msg, realApp;
			String cmdOutput = null;

			realApp = inAppPath + inAppName;

			if (File.Exists(realApp) == false)
				return 0;

			String realFmt = "";

			StringSpaceFormat(realApp, ref realFmt);

			cmdOutput = "";

			m_cmd.SetCommandName(realFmt);
			m_cmd.SetCommandArgument(inCmdLine);
			m_cmd.SetCommandNoWindow(true);

			if (m_cmd.StartCmd(inTimeout, ref cmdOutput))
			{
				msg = inAppName +  ", the application is launched successfully";
				m_log.LogMessages(msg);
			}
			else
			{
				msg = inAppName + ", failed to launch the application. The error message: " + cmdOutput;
				m_log.LogMessages(msg);
				return -1;
			}

			return 0;
		}

		/// <summary>
		/// Quotes inStr only if its trimmed form contains a space. Example: C:\Program Files\a.exe
		/// becomes "C:\Program Files\a.exe", while C:\Tools\a.exe stays as it is.
		/// </summary>
		public void StringSpaceFormat(String inStr, ref String outStr)
		{
			if (inStr.Trim().IndexOf(" ") != -1)
				outStr = '\"' + inStr + '\"';
			else
				outStr = inStr;
		}

		/// <summary>
		/// Adds or removes one entry in the machine-wide PATH. Blank input and a missing key do
		/// nothing.
		/// </summary>
		public void ChangeEnvironmentVARPathValue(String inStr, bool inAdd)
		{
			RegistryKey envreg;

			if (inStr.Trim().Length == 0)
				return;

			envreg = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment", true);
				
			if (envreg != null)
			{
				// Read as stored, so variable references such as %SystemRoot% are kept, and written
				// back with the value type it had.
				String path = envreg.GetValue("path", null, RegistryValueOptions.DoNotExpandEnvironmentNames) as String;
				// Searches case-sensitively for the entry followed by ';', so only an entry with a
				// separator after it matches.
				int rIndex = path.IndexOf(inStr + ";");

				if (inAdd)
				{
					if (rIndex == -1)
					{
						// Example of adding: "A;B" plus "C" becomes "A;B;C;". An entry already
						// present is not added again.
						if (!path.EndsWith(";"))
							path = path + ";";

						path = path + inStr + ";";
						envreg.SetValue("path", path, envreg.GetValueKind("path"));
					}
				}
				else
				{
					if (rIndex != -1)
					{
						int length = inStr.Length;
						int dIndex;
						// Example of removing "B" from "A;B;C;": rIndex is 2, removing the text
						// gives "A;;C;", and the ';' at index 1 is then dropped, giving "A;C;".
						path = path.Remove(rIndex, length);

						if (rIndex != 0)
						{
							dIndex = rIndex - 1;
							if (path[dIndex] == ';')
								path = path.Remove(dIndex, 1);
						}
						envreg.SetValue("path", path, envreg.GetValueKind("path"));
					}
				}
				envreg.Close();
			}
		}

		public void SetNetworkSharing(String inDir)
		{
		}

		/// <summary>
		/// Copies a key under HKLM depth-first: each subkey is handled before the key's own values.
		/// The source is opened read-only and left in place. Returns 1 on any failure, and
		/// exceptions go to the console rather than the log.
		/// </summary>
		public int BasicRecursiveMoveRegKey(String inKey, String inNewKey)
		{

			RegistryKey oldReg, newReg;

			String msg;
			int i;

			try
			{
				oldReg = Registry.LocalMachine.OpenSubKey(inKey, false);

				if (oldReg == null)
				{
					msg = "Failed to move " + inKey + " to the new location. The key is not found.";
					m_log.LogMessages(msg);
					return 1;
				}

				if (oldReg.SubKeyCount > 0)
				{
					String [] subkey;

					subkey = oldReg.GetSubKeyNames();

					for (i = 0; i < subkey.Length; i++)
					{
						String oldSSReg, newSSReg;

						oldSSReg = inKey + "\\" + subkey[i];
						// Example: inKey "SOFTWARE\A" with subkey "B" recurses on "SOFTWARE\A\B"
						// to inNewKey + "\B".
						newSSReg = inNewKey + "\\" + subkey[i];

						if (BasicRecursiveMoveRegKey(oldSSReg, newSSReg) != 0)
						{
							oldReg.Close();
							return 1;
						}
					}
				}

				newReg = Registry.LocalMachine.OpenSubKey(inNewKey, true);

				if (newReg == null)
				{
					// CreateSubKey also creates any missing parent keys, so the recursion does not
					// need to create them top-down.
					newReg = Registry.LocalMachine.CreateSubKey(inNewKey);
					if (newReg == null)
					{
						msg = "Failed to move " + inKey + " to the new location. The new key cannot be created.";
						m_log.LogMessages(msg);
						oldReg.Close();

						return 1;
					}
				}

				if (oldReg.ValueCount > 0)
				{
					String [] value;

					// The list includes the default value, whose name is the empty string, so that
					// value is copied too.
					value = oldReg.GetValueNames();

					for (i = 0; i < value.Length; i++)
					{
						Object v;

						v = oldReg.GetValue(value[i]);

						newReg.SetValue(value[i], v);
					}
				}

				newReg.Close();
				oldReg.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);

				return 1;	
			}

			msg = "Successfully move " + inKey + " to the new location.";
			m_log.LogMessages(msg);

			return 0;
			
		}
		
		public int StopDcsShMon(int inTimeout)
		{
			String msg;
			String cmdOutput;

			cmdOutput = "";
			m_cmd.SetCommandName("dcsshmon");
			m_cmd.SetCommandArgument("");
			m_cmd.SetCommandNoWindow(true);

			if (m_cmd.AbortCmd(inTimeout, ref cmdOutput))
			{
				m_log.LogMessages("The dcsshmon program has been stopped");
			}
			else
			{
				msg = "Failed to stop the dcsshmon program. The error message: " + cmdOutput;
				m_log.LogMessages(msg);
				return -1;
			}

			return 0;
		}
		
		/// <summary>
		/// Deletes subfolders before the folder itself. It always returns 0: a missing folder is a
		/// no-op, and errors are only written to the console.
		/// </summary>
		public int BasicRecursiveDeleteDir(String inDir)
		{
			try
			{
				if (System.IO.Directory.Exists(inDir) == true)
				{
					String [] subDirs = System.IO.Directory.GetDirectories(inDir);

					int i;
					for (i = 0; i < subDirs.Length; i++)
					{
						BasicRecursiveDeleteDir(subDirs[i]);
					}
					System.IO.Directory.Delete(inDir, true);
				}
				return 0;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				return 0;
			}
		}

		/// <summary>
		/// Sets MaxRequestHoldTime as an integer in the Parameters subkey of every instance under
		/// the class key whose DriverDesc matches case-insensitively. It returns 0 even when no
		/// instance matches, and 1 if the class key, an instance key or a matching Parameters key
		/// cannot be opened, or on an exception.
		/// </summary>
		public int BasicSetWINISCSIRegValue(int inValue)
		{
			RegistryKey sReg, rReg;

			try
			{
				String path = @"SYSTEM\CurrentControlSet\Control\Class" + @"\{4D36E97B-E325-11CE-BFC1-08002BE10318}";

				sReg = Registry.LocalMachine.OpenSubKey(path, false);
				if (sReg == null)
					return 1;
				
				if (sReg.SubKeyCount > 0)
				{
					String [] subkey;
					int i;

					subkey = sReg.GetSubKeyNames();

					for (i = 0; i < subkey.Length; i++)
					{
						// "Properties" is not an instance key, so it is skipped
						// case-insensitively.
						if (String.Compare(subkey[i], "Properties", true) == 0)					
							continue;

						String sKeyName;
						RegistryKey rNext;

						sKeyName = path + "\\" + subkey[i];

						rNext = Registry.LocalMachine.OpenSubKey(sKeyName, false);
						if (rNext == null)
						{
							sReg.Close();
							return 1;
						}

						// A missing DriverDesc is null, which compares as nonzero, so that
						// instance is skipped.
						if (String.Compare(rNext.GetValue("DriverDesc") as String, "Microsoft iSCSI Initiator", true) != 0)
						{
							rNext.Close();
							continue;
						}

						sKeyName = sKeyName + "\\Parameters";

						rReg = Registry.LocalMachine.OpenSubKey(sKeyName, true);

						if (rReg == null)
						{
							rNext.Close();
							sReg.Close();
							return 1;
						}

						rReg.SetValue("MaxRequestHoldTime", inValue);
						rReg.Close();
						rNext.Close();
					}
				}
				sReg.Close();			
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				return 1;
			}

			return 0;
		}
	}
}
