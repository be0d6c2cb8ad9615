/*
 * Installs and removes the drivers, services, COM and .NET registrations, performance counters,
 * registry entries and path entries of a storage product by calling helpers on the
 * InstallTaskBasic base class, such as InstallPNPDriver, InstallService, RegisterDllFile,
 * RegAsmDllFile and LaunchApp. BasicInitialize must run first: it initializes the base and derives
 * the AIM and Snapshot directories from m_strTargetDir, the root of most paths built here. Most
 * install methods have an uninstall counterpart that undoes the same steps in reverse order.
 * SetProductType and AIMGetInstallType set the flags that decide which optional FC and AIM steps
 * run. Driver methods stop at the first failed step and report 0 for success and -1 or 1 for
 * failure, while registration, service and counter methods mostly ignore helper results and return
 * 0.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Management;
using System.Net;

namespace InstallTasks
{
	/// <summary>
	/// Common installation task suite.
	/// Most methods are relate to win32 operation.
	/// 
	/// We're not concerned with speed of operation.
	/// Most functions are only called once or twice per instance.
	/// </summary>
	public class InstallTaskBasicSvr: InstallTaskBasic
	{
		/// <summary>
		/// Stored together with m_bSANmelodyLite by SetProductType.
		/// </summary>
		public bool m_bSANmelody;
		/// <summary>
		/// When true, the FC driver group, the FC console DLL and the DcsFcEng registry move are
		/// skipped. SANmelodyInstallDrivers, SANmelodyUninstallDrivers, BasicUninstallDrivers,
		/// SANmelodyRegisterDlls, SANmelodyUnregisterDlls and BasicMoveReg all test it. It defaults
		/// to false, so those steps run unless SetProductType sets it.
		/// </summary>
		public bool m_bSANmelodyLite;
		/// <summary>
		/// Set by AIMGetInstallType from the AIMSetupType registry value. It gates the source-side
		/// service, perfmon counter and snap-in steps of the AIM methods.
		/// </summary>
		public bool m_bAIMSrc;
		/// <summary>
		/// Set by AIMGetInstallType. It gates the destination-side service and snap-in steps; the
		/// AIM perfmon methods ignore it.
		/// </summary>
		public bool m_bAIMDest;
		/// <summary>
		/// Set by BasicInitialize and null until then, so every AIM method that builds a path
		/// depends on BasicInitialize having succeeded.
		/// </summary>
		public string m_strAIMTargetDir;
		/// <summary>
		/// Set by BasicInitialize alongside m_strAIMTargetDir. The Snapshot methods build all their
		/// paths from it.
		/// </summary>
		public string m_strSSTargetDir;

		/// <summary>
		/// Returns 1 without setting the two subdirectory fields when the base Initialize reports
		/// any nonzero code; otherwise returns 0. The subdirectories are plain concatenations, so
		/// m_strTargetDir must end in a backslash, as the other paths in this class also assume.
		/// For example, "C:\App\" gives "C:\App\AIM\" and "C:\App\Snapshot\".
		/// </summary>
		public int BasicInitialize( string inLogfile )
		{
			// init the task class
			if(0 != Initialize(inLogfile))
				return 1;

			// TargetDir
			m_strAIMTargetDir = m_strTargetDir + "AIM\\";
			// TargetDir
			m_strSSTargetDir = m_strTargetDir + "Snapshot\\";

			return 0;
		}

		public void BasicClose()
		{
			// close the task, shutdown
			Close();
		}

		/// <summary>
		/// Returns 0 when ImportDirRegFiles succeeds on m_strTargetDir, and -1 for any nonzero
		/// result.
		/// </summary>
		public int BasicImportRegFiles()
		{
			// Import registry
			int val = -1;
			if (ImportDirRegFiles(m_strTargetDir) == 0)
				val = ~val;
			return val;
		}    

		/// <summary>
		/// Installs drivers in the reverse of BasicUninstallDrivers. It stops at the first failure,
		/// returning -1 for a failed step or 1 when the grouped iSCSI or FC install fails.
		/// </summary>
		public int BasicInstallDrivers()
		{
			// sArgs is reused for every step. Each StringSpaceFormat call gets it by reference
			// together with the next inf path, and InstallPNPDriver receives whatever is left
			// there. The final true marks an install; every matching uninstall call in this class
			// passes false for the same driver and inf pair.
			string sArgs = String.Empty;

			StringSpaceFormat(m_strTargetDir + "inf\\" + "DcsSup.inf", ref sArgs);
			if (InstallPNPDriver("DcsSup.sys", sArgs, 12000000, true) != 0)
				return -1;
			StringSpaceFormat(m_strTargetDir + "inf\\" + "DcsPoll.inf", ref sArgs);
			if (InstallPNPDriver("DcsPoll.sys", sArgs, 12000000, true) != 0)
				return -1;
			StringSpaceFormat(m_strTargetDir + "inf\\" + "DcsTracer52.inf", ref sArgs);
			if (InstallPNPDriver("DcsTracer.sys", sArgs, 12000000, true) != 0)
				return -1;

			// Install iScsi Bus driver, then sp and fc drivers
			if (SANmelodyInstallDrivers() != 0)
				return 1;

			// Reached only after the iSCSI group and, unless m_bSANmelodyLite is set, the FC group
			// have installed. DcsFcEng and DcsSp are installed whatever the Lite flag says.
			StringSpaceFormat(m_strTargetDir + "inf\\" + "DcsFcEng.inf", ref sArgs);
			if (InstallPNPDriver("DcsFcEng.sys", sArgs, 12000000, true) != 0)
				return -1;
			StringSpaceFormat(m_strTargetDir + "inf\\" + "DcsSp.inf", ref sArgs);
			if (InstallPNPDriver("DcsSp.sys", sArgs, 12000000, true) != 0)
				return -1;

			// Install Port manager filter driver, "-V" and then "-D"
			if (LaunchApp("AddFilter.exe", m_strTargetDir, "-install DcsPMF -V", 12000000) != 0)
				return -1;
			// AddFilter.exe runs from m_strTargetDir with the same timeout value as the driver
			// installs. BasicUninstallDrivers removes the filter in the opposite order, -D before
			// -V.
			if (LaunchApp("AddFilter.exe", m_strTargetDir, "-install DcsPMF -D", 12000000) != 0)
				return -1;

			// Install NULL driver
			int val = -1;
			// The overall result is decided by the NULL driver step alone once all earlier steps
			// have passed. That step also fails when its BaseWWN registry write cannot be made.
			if (BasicInstallDriversNULL() == 0)
				val = ~val;

			return val;
		}

		/// <summary>
		/// Walks BasicInstallDrivers backwards and stops at the first failure. It returns -1 for a
		/// single failed step and 1 when the FC or iSCSI group fails. The NULL driver result is
		/// ignored, so the rest still runs when that driver is already gone.
		/// </summary>
		public int BasicUninstallDrivers()
		{
			string sArgs = String.Empty;
			// Uninstall NULL driver
			BasicUninstallDriversNULL();

			// Uninstall FC driver
			if (LaunchApp("AddFilter.exe",
                m_strTargetDir,
                "-uninstall DcsPMF -D",
                12000000) != 0)
				return -1;
			if (LaunchApp("AddFilter.exe",
                m_strTargetDir,
                "-uninstall DcsPMF -V",
                12000000) != 0)
				return -1;

			// Uninstall arguments are built like the install ones, and then an uninstall switch is
			// appended. DcsSp and DcsFcEng get " -uf", and the other drivers here get " -u".
			String strInfFile = m_strTargetDir + "inf\\" + "DcsSp.inf";
			StringSpaceFormat(strInfFile, ref sArgs);
			sArgs = sArgs + " -uf";
			// New in V2.59 (DcsSp and DcsFcEng are separate drivers - need to be uninstalled separately)
			if (InstallPNPDriver("DcsSp.sys", 
						sArgs, 
						12000000,
						false) != 0)
				return -1;
			strInfFile = m_strTargetDir + "inf\\" + "DcsFcEng.inf";
			StringSpaceFormat(strInfFile, ref sArgs);
			sArgs = sArgs + " -uf";
			if (InstallPNPDriver("DcsFcEng.sys", 
						sArgs, 
						12000000,
						false) != 0)
				return -1;

			// Uninstall sp driver, fc driver
			if (!m_bSANmelodyLite && BasicUninstallDriversFC() != 0)
				return 1;

			// Uninstall iScsi Bus driver
			if (BasicUninstallDriversISCSI() != 0)
				return 1;

			// Reached only after the FC group (skipped under m_bSANmelodyLite) and then the iSCSI
			// group are removed. The group methods are called directly in FC-then-iSCSI order,
			// whereas SANmelodyUninstallDrivers removes iSCSI first.
			strInfFile = m_strTargetDir + "inf\\" + "DcsTracer52.inf";
			StringSpaceFormat(strInfFile, ref sArgs);
			sArgs = sArgs + " -u";
			// New in V2.58
			if (InstallPNPDriver("DcsTracer.sys", 
						sArgs, 
						12000000,
						false) != 0)
				return -1;
			strInfFile = m_strTargetDir + "inf\\" + "DcsPoll.inf";
			StringSpaceFormat(strInfFile, ref sArgs);
			sArgs = sArgs + " -u";
			// New in V2.59
			if (InstallPNPDriver("DcsPoll.sys", 
						sArgs, 
						12000000,
						false) != 0)
				return -1;
			strInfFile = m_strTargetDir + "inf\\" + "DcsSup.inf";
			StringSpaceFormat(strInfFile, ref sArgs);
			sArgs = sArgs + " -u";
			// New in V2.59
			if (InstallPNPDriver("DcsSup.sys", 
						sArgs, 
						12000000,
						false) != 0)
				return -1;

			// Uninstall Port Group and Port manager filter driver
			int val = -1;
			// GroupUninstall.exe runs last. Its result alone decides between 0 and -1 once every
			// driver removal has passed.
			if(LaunchApp("GroupUninstall.exe", 
				m_strTargetDir, 
				"-uninstall",
				12000000) == 0)
				val = ~val;

			return val;
		}

		/// <summary>
		/// Installs DcsFcSli, then DcsIsp2k, then the FC201 pair, then DcsMpt, and returns -1 at
		/// the first failed required step. The FC201 result is ignored, so a failure there does not
		/// stop DcsMpt.
		/// </summary>
		public int BasicInstallDriversFC()
		{
			string sFile;
			string sArgs = String.Empty;
	
			sFile = m_strTargetDir + "inf\\" + "DcsFcSli.inf";
            StringSpaceFormat(sFile, ref sArgs);

			// Install driver FC
			if (InstallPNPDriver("DcsFcSli.sys", 
						sArgs, 
						12000000,
                        true) != 0)
				return -1;

			sFile = m_strTargetDir + "inf\\" + "DcsIsp2k.inf";
            StringSpaceFormat(sFile, ref sArgs);

			// Install driver FC port
			if (InstallPNPDriver("DcsIsp2k.sys",
						sArgs,
						12000000,
                        true) != 0)
				return -1;
	
			// Check for 2.0.1 FC drivers
			BasicInstallDriversFC201();

			sFile = m_strTargetDir + "inf\\" + "DcsMpt.inf";
            StringSpaceFormat(sFile, ref sArgs);
            // Only the DcsMpt install decides the final 0 or -1.
            int val = -1;
			if (InstallPNPDriver("DcsMpt.sys", 
						sArgs, 
						12000000,
                        true) == 0)
				val = ~val;

			return val;
		}

		/// <summary>
		/// Walks BasicInstallDriversFC in reverse: DcsMpt, the FC201 pair (result ignored),
		/// DcsIsp2k, then DcsFcSli, each with " -u" appended. Returns -1 at the first failed
		/// required step.
		/// </summary>
		public int BasicUninstallDriversFC()
		{
			string sArgs = String.Empty;

            string sFile = m_strTargetDir + "inf\\" + "DcsMpt.inf";
            StringSpaceFormat(sFile, ref sArgs);
            sArgs = sArgs + " -u";
            // Uninstall FC port driver
            if (InstallPNPDriver("DcsMpt.sys", 
						sArgs,
						12000000,
						false) != 0)
				return -1;

			// Check for 2.0.1 FC drivers
			BasicUninstallDriversFC201();

			sFile = m_strTargetDir + "inf\\" + "DcsIsp2k.inf";
			StringSpaceFormat(sFile, ref sArgs);
			sArgs = sArgs + " -u";
			// Uninstall FC port driver
			if (InstallPNPDriver("DcsIsp2k.sys",
						sArgs, 
						12000000,
						false) != 0)
				return -1;

			sFile = m_strTargetDir + "inf\\" + "DcsFcSli.inf";
			StringSpaceFormat(sFile, ref sArgs);
			sArgs = sArgs + " -u";
			// Uninstall lanpnp Fc
			int val = -1;
			if (InstallPNPDriver("DcsFcSli.sys", 
						sArgs, 
						12000000,
						false) == 0)
				val = ~val;

			return val;
		}

		/// <summary>
		/// Installs DcsShim with " -f -p", then DcsIs52 with no extra switch, then DcsIsBus with "
		/// -r", and returns -1 at the first failure. SANmelodyInstallDrivers turns any nonzero
		/// result from here into 1.
		/// </summary>
		public int BasicInstallDriversISCSI()
		{
			string sFile;
			string sArgs = String.Empty;

	
			sFile = m_strTargetDir + "inf\\" + "DcsShim.inf";
            StringSpaceFormat(sFile, ref sArgs);
			sArgs = sArgs + " -f -p";
			// Install  lanwan shim  
			if (InstallPNPDriver("DcsShim.sys", 
						sArgs, 
						12000000,
                        true) != 0)
				return -1;

			sFile = m_strTargetDir + "inf\\" + "DcsIs52.inf";
            StringSpaceFormat(sFile, ref sArgs);

			// Install native port driver ISCSI
			if (InstallPNPDriver("DcsIs52.sys",
						sArgs,
						12000000,
                        true) != 0)
				return -1;

			sFile = m_strTargetDir + "inf\\" + "DcsIsBus.inf";
            StringSpaceFormat(sFile, ref sArgs);
            sArgs = sArgs + " -r";
            int val = -1;
			if (InstallPNPDriver("DcsIsBus.sys", 
						sArgs, 
						12000000,
                        true) == 0)
				val = ~val;

			return val;
		}

		/// <summary>
		/// Removes the three iSCSI drivers in the reverse of BasicInstallDriversISCSI. It returns
		/// -1 as soon as DcsIsBus or DcsIs52 fails, and otherwise the DcsShim removal decides 0 or
		/// -1.
		/// </summary>
		public int BasicUninstallDriversISCSI()
		{
			string sArgs = String.Empty;
            
            String strInfFile = m_strTargetDir + "inf\\" + "DcsIsBus.inf";
            StringSpaceFormat(strInfFile, ref sArgs);

            sArgs = sArgs + " -u";
            if (InstallPNPDriver("DcsIsBus.sys",
                        sArgs,
                        12000000,
                        false) != 0)
                return -1;

            strInfFile = m_strTargetDir + "inf\\" + "DcsIs52.inf";
			StringSpaceFormat(strInfFile, ref sArgs);
			sArgs = sArgs + " -u";
			// Uninstall lanpnp Fc
			if (InstallPNPDriver("DcsIs52.sys", 
						sArgs, 
						12000000,
						false) != 0)
				return -1;

			strInfFile = m_strTargetDir + "inf\\" + "DcsShim.inf";
			StringSpaceFormat(strInfFile, ref sArgs);
			sArgs = sArgs + " -uf -up"; // -uf -up;  Force the removal of driver in case DcsIs52 is missing.
			int val = -1;
			if (InstallPNPDriver("DcsShim.sys", 
						sArgs, 
						12000000,
						false) == 0)
				val = ~val;

			return val;
		}

		/// <summary>
		/// Copies the Serial value from the product's SOFTWARE key into BaseWWN under the DcsNULL
		/// service Parameters key, and then installs DcsNull.sys. Returns -1 without installing
		/// when the SOFTWARE key is missing or the Parameters key can be neither opened nor
		/// created.
		/// </summary>
		public int BasicInstallDriversNULL()
		{
            RegistryKey rkDcsKey = null;
            string strSerial;
            string sArgs = String.Empty;

            // Update DCS NULL registry BASEWWN key
            rkDcsKey = Registry.LocalMachine.OpenSubKey(
                    "SOFTWARE\\EvveVex Software", false);
            if (rkDcsKey == null) 
                return -1;
            // The "as string" cast yields null when Serial is absent or is not a string value. The
            // key is closed before the second key is opened.
            strSerial = rkDcsKey.GetValue("Serial") as string;
            rkDcsKey.Close();

            // The key is opened writable, and created when it does not exist yet, so BaseWWN is
            // written before the driver install runs.
            rkDcsKey = Registry.LocalMachine.OpenSubKey(
                    "SYSTEM\\CurrentControlSet\\Services\\DcsNULL" +
                    "\\Parameters", true);
            if (rkDcsKey == null)
            {
                rkDcsKey = Registry.LocalMachine.CreateSubKey(
                    "SYSTEM\\CurrentControlSet\\Services\\DcsNULL" +
                    "\\Parameters");
                if (rkDcsKey == null)
                    return -1;
            }
            rkDcsKey.SetValue("BaseWWN", strSerial);
            rkDcsKey.Close();

			string sFile;

			sFile = m_strTargetDir + "inf\\" + "DcsNull.inf";
			StringSpaceFormat(sFile, ref sArgs);
			sArgs = sArgs + " -r";
			int val = -1;
			if (InstallPNPDriver("DcsNull.sys", 
						sArgs, 
						12000000,
                        true) == 0)
				val = ~val;

			return val;
		}
              
		/// <summary>
		/// Only the driver is uninstalled. The BaseWWN value written by BasicInstallDriversNULL
		/// stays in the registry, and BasicUninstallCleanup does not delete the DcsNULL key either.
		/// </summary>
		public int BasicUninstallDriversNULL()
		{
			string sArgs = String.Empty;
			
			String strInfFile = m_strTargetDir + "inf\\" + "DcsNull.inf";

			StringSpaceFormat(strInfFile, ref sArgs);
			sArgs = sArgs + " -u";
			int val = -1;
			if (InstallPNPDriver("DcsNull.sys", 
						sArgs, 
						12000000,
						false) == 0)
				val = ~val;

			return val;
		}

		/// <summary>
		/// Installs from DcsIsp4k52.inf, then from DcsIsp3k.inf. Returns -1 if the first fails;
		/// otherwise the second decides. Both callers ignore the result.
		/// </summary>
		public int BasicInstallDriversFC201()
		{
            string sFile;
            string sArgs = String.Empty;
	
            sFile = m_strTargetDir + "inf\\" + "DcsIsp4k52.inf";
            StringSpaceFormat(sFile, ref sArgs);

			// Install driver FC port 4k
			if (InstallPNPDriver("DcsIsp4k.sys",
						sArgs,
						12000000,
                        true) != 0)
				return -1;

			sFile = m_strTargetDir + "inf\\" + "DcsIsp3k.inf";
            StringSpaceFormat(sFile, ref sArgs);

            int val = -1;
			if (InstallPNPDriver("DcsIsp4k.sys",
						sArgs,
						12000000,
                        true) == 0)
				val = ~val;

			return val;
		}
		
		/// <summary>
		/// Removes in reverse, starting with DcsIsp3k.inf, each with " -u" appended.
		/// BasicUninstallDriversFC ignores the result.
		/// </summary>
		public int BasicUninstallDriversFC201()
		{
			string sArgs = String.Empty;
	
            String strInfFile = m_strTargetDir + "inf\\" + "DcsIsp3k.inf";
            StringSpaceFormat(strInfFile, ref sArgs);

            sArgs = sArgs + " -u";
            if (InstallPNPDriver("DcsIsp4k.sys",
                        sArgs,
                        12000000,
                        false) != 0)
                return -1;

            strInfFile = m_strTargetDir + "inf\\" + "DcsIsp4k52.inf";
            StringSpaceFormat(strInfFile, ref sArgs);

			sArgs = sArgs + " -u";
			// Uninstall FC port 4k driver
			int val = -1;
			if (InstallPNPDriver("DcsIsp4k.sys",
						sArgs,
						12000000,
						false) == 0)
				val = ~val;

			return val;
		}
		
		/// <summary>
		/// Each executable gets its own install switch ("-r", "-i" or "-install") and the same
		/// timeout value. InstallService results are ignored, and 0 is always returned.
		/// </summary>
		public int BasicInstallServices()
		{
			// Install services
			InstallService("DcsSds.exe", 
				m_strTargetDir, 
				"-r",
				10000,
				true);//StartTypeManual
			InstallService("DcsStart.exe", 
				m_strTargetDir, 
				"-i" ,
				10000,
				true);//StartTypeManual
			InstallService("DcsRcmd.exe", 
				m_strTargetDir, 
				"-i",
				10000,
				true);//StartTypeManual

			InstallService("DcsCapConfig.exe", 
				m_strTargetDir, 
				"-install",
				10000,
				true);//StartTypeManual			

			return 0;
		}
		/// <summary>
		/// Removes the four services in the reverse of BasicInstallServices, passing each
		/// executable its uninstall switch and false. Results are ignored, so one failed removal
		/// does not stop the others.
		/// </summary>
		public int BasicUninstallServices()
		{
			InstallService("DcsCapConfig.exe", 
				m_strTargetDir, 
				"-uninstall",
				10000,
				false);
			InstallService("DcsRcmd.exe", 
				m_strTargetDir, 
				"-u",
				10000,
				false);
			InstallService("DcsStart.exe", 
				m_strTargetDir, 
				"-u" ,
				10000,
				false);
			InstallService("DcsSds.exe", 
				m_strTargetDir, 
				"-u",
				10000,
				false);
			return 0;
		}
        /// <summary>
        /// DcsStart is stopped before DcsSds, each with 3 as the second argument to
        /// StopServiceBasic. A failure of either returns -1 before the later steps run. The
        /// BasicStopMaestroService call can never change the 0 result.
        /// </summary>
        public int BasicStopServices()
		{   
			// Stop the DcsStart service
			if (StopServiceBasic("DcsStart", 3) != 0)
				return -1;
			// Stop the Sds service
			if (StopServiceBasic("DcsSds", 3) != 0)
				return -1;
			// Don't bother if it fails
			BasicStopMaestroService();

			return 0;
		}

		/// <summary>
		/// Returns -1 only when the Perflib key cannot be opened for writing. Configuration Flags
		/// is set to 1 before the four counter ini files are loaded from m_strWinSysDir, and
		/// AddPerfmonCounter results are ignored.
		/// </summary>
		public int BasicAddPerfmonCounters()
		{
			RegistryKey regKey = Registry.LocalMachine.OpenSubKey(
                                    "SOFTWARE\\Microsoft\\Windows NT\\" +
                                     "CurrentVersion\\Perflib", true);
			if (regKey == null)
				return -1;

			regKey.SetValue("Configuration Flags", 1);
			regKey.Close();

			AddPerfmonCounter("DcsCachPerf.ini", m_strWinSysDir, 100000);
			AddPerfmonCounter("DcsFcPerf.ini", m_strWinSysDir, 100000);
			AddPerfmonCounter("DcsHaPerf.ini", m_strWinSysDir, 100000);
			AddPerfmonCounter("DcsPollPerf.ini", m_strWinSysDir, 100000);

			return 0;
		}

		 /// <summary>
		 /// Removes the counters by four names, given in the same order as the four ini files
		 /// loaded on install. Results are ignored, and the Perflib flag set on install is not
		 /// reset.
		 /// </summary>
		 public int BasicRemovePerfmonCounters()
		{
			RemovePerfmonCounter("dcscache", 100000);
			RemovePerfmonCounter("dcsfceng", 100000);
			RemovePerfmonCounter("dcsha", 100000);
			RemovePerfmonCounter("dcspoll", 100000);

			return 0;
		}

		/// <summary>
		/// Registers twelve files, each from either m_strWinSysDir or m_strTargetDir. Every
		/// RegisterDllFile call gets "/s " in front of its formatted path, while the two
		/// RegAsmDllFile calls get the formatted path alone. Results are ignored, and the method
		/// always returns 0.
		/// </summary>
		public int BasicRegisterDlls()
		{
			string strArgs = String.Empty;
			// Register dcs snapin
			StringSpaceFormat(m_strWinSysDir + "Richtx32.ocx", 
						ref strArgs);
			// If StringSpaceFormat leaves the text F for a path, the call below receives "/s F".
			strArgs = "/s " + strArgs;
			// New in V2.54 with rich text editor
			RegisterDllFile("Richtx32.ocx", 
					m_strWinSysDir, 
					strArgs, 
					100000,
					true);
			// Registers the help control object
			StringSpaceFormat(m_strWinSysDir + "hhctrl.ocx", 
						ref strArgs);
			strArgs = "/s " + strArgs;
			RegisterDllFile("hhctrl.ocx", 
				m_strWinSysDir, 
				strArgs, 
				100000,
				true);
			// New
			StringSpaceFormat(m_strTargetDir + "HHactivex.dll", 
						ref strArgs);
			strArgs = "/s " + strArgs;
			RegisterDllFile("HHactivex.dll", 
				m_strTargetDir, 
				strArgs, 
				100000,
				true);

			StringSpaceFormat(m_strWinSysDir + "mfc70u.dll", 
						ref strArgs);
			strArgs = "/s " + strArgs;
			RegisterDllFile("mfc70u.dll", 
				m_strWinSysDir, 
				strArgs, 
				100000,
				true);

			StringSpaceFormat(m_strWinSysDir + "msvcr70.dll", 
						ref strArgs);
			strArgs = "/s " + strArgs;
			RegisterDllFile("msvcr70.dll", 
				m_strWinSysDir, 
				strArgs, 
				100000,
				true);

			StringSpaceFormat(m_strWinSysDir + "DcsComApi.dll", 
						ref strArgs);
			strArgs = "/s " + strArgs;
			// New in V2.7
			RegisterDllFile("DcsComApi.dll", 
					m_strWinSysDir, 
					strArgs, 
					100000,
					true);

			StringSpaceFormat(m_strTargetDir + "DcsRootSnapIn.dll", 
						ref strArgs);
			strArgs = "/s " + strArgs;
			// New in V2.43
			RegisterDllFile("DcsRootSnapIn.dll", 
					m_strTargetDir, 
					strArgs, 
					100000,
					true);

			StringSpaceFormat(m_strTargetDir + "DcsDiskInfoApplet.dll", 
						ref strArgs);
			strArgs = "/s " + strArgs;
			// New in V2.42
			RegisterDllFile("DcsDiskInfoApplet.dll", 
					m_strTargetDir, 
					strArgs, 
					100000,
					true);

			StringSpaceFormat(m_strTargetDir + "DcsSpConfigSnapin.dll", 
						ref strArgs);
			strArgs = "/s " + strArgs;
			// New in V2.44
			RegisterDllFile("DcsSpConfigSnapin.dll", 
					m_strTargetDir, 
					strArgs, 
					100000,
					true);

			StringSpaceFormat(m_strWinSysDir + "DcsMmcFormsShim.dll", 
						ref strArgs);
			strArgs = "/s " + strArgs;
			// New in V2.46
			RegisterDllFile("DcsMmcFormsShim.dll", 
					m_strWinSysDir, 
					strArgs, 
					100000,
					true);

			StringSpaceFormat(m_strWinSysDir + "DcsMmcLib.dll", 
						ref strArgs);
			// RegAsmDllFile gets no "/s" prefix here. On removal, its switch is appended as " /u"
			// rather than put in front.
			RegAsmDllFile("DcsMmcLib.dll", 
				m_strWinSysDir, 
				strArgs, 
				100000,
				true);


			StringSpaceFormat(m_strWinSysDir + "DcsTraceConsole.dll", 
						ref strArgs);
			RegAsmDllFile("DcsTraceConsole.dll", 
				m_strWinSysDir, 
				strArgs, 
				100000,
				true);

            return 0;
		}

		/// <summary>
		/// Unregisters the same twelve files as BasicRegisterDlls in exactly the reverse order,
		/// passing false to each helper.
		/// </summary>
		public int BasicUnregisterDlls()
		{
			string strArgs = String.Empty;
			StringSpaceFormat(m_strWinSysDir + "DcsTraceConsole.dll",
						ref strArgs);
			strArgs = strArgs + " /u";
			RegAsmDllFile("DcsTraceConsole.dll", 
				m_strWinSysDir, 
				strArgs, 
				100000,
				false);

			StringSpaceFormat(m_strWinSysDir + "DcsMmcLib.dll", 
						ref strArgs);
			strArgs = strArgs + " /u";
			RegAsmDllFile("DcsMmcLib.dll", 
				m_strWinSysDir, 
				strArgs, 
				100000,
				false);

			StringSpaceFormat(m_strWinSysDir + "DcsMmcFormsShim.dll", 
						ref strArgs);
			// RegisterDllFile removals put "/s /u " in front of the formatted path, while the
			// RegAsmDllFile removals above append " /u". Results are ignored throughout.
			strArgs = "/s /u " + strArgs;
			// New in V2.46
			RegisterDllFile("DcsMmcFormsShim.dll", 
					m_strWinSysDir, 
					strArgs, 
					100000,
					false);

			StringSpaceFormat(m_strTargetDir + "DcsSpConfigSnapin.dll", 
						ref strArgs);
			strArgs = "/s /u " + strArgs;
			// New in V2.44
			RegisterDllFile("DcsSpConfigSnapin.dll", 
					m_strTargetDir, 
					strArgs, 
					100000,
					false);

			StringSpaceFormat(m_strTargetDir + "DcsDiskInfoApplet.dll", 
						ref strArgs);
			strArgs = "/s /u " + strArgs;
			// New in V2.42
			RegisterDllFile("DcsDiskInfoApplet.dll", 
					m_strTargetDir, 
					strArgs, 
					100000,
					false);

			StringSpaceFormat(m_strTargetDir + "DcsRootSnapIn.dll", 
						ref strArgs);
			strArgs = "/s /u " + strArgs;
			// New in V2.43
			RegisterDllFile("DcsRootSnapIn.dll", 
					m_strTargetDir, 
					strArgs, 
					100000,
					false);

			StringSpaceFormat(m_strWinSysDir + "DcsComApi.dll", 
						ref strArgs);
			strArgs = "/s /u " + strArgs;
			// New in V2.7
			RegisterDllFile("DcsComApi.dll", 
					m_strWinSysDir, 
					strArgs, 
					100000,
					false);

			StringSpaceFormat(m_strWinSysDir + "msvcr70.dll", 
						ref strArgs);
			strArgs = "/s /u " + strArgs;
			RegisterDllFile("msvcr70.dll", 
				m_strWinSysDir, 
				strArgs, 
				100000,
				false);

			StringSpaceFormat(m_strWinSysDir + "mfc70u.dll", 
						ref strArgs);
			strArgs = "/s /u " + strArgs;
			RegisterDllFile("mfc70u.dll", 
				m_strWinSysDir, 
				strArgs, 
				100000,
				false);

			StringSpaceFormat(m_strTargetDir + "HHactivex.dll", 
						ref strArgs);
			strArgs = "/s /u " + strArgs;
			RegisterDllFile("HHactivex.dll", 
				m_strTargetDir, 
				strArgs, 
				100000,
				false);

			StringSpaceFormat(m_strWinSysDir + "hhctrl.ocx", 
						ref strArgs);
			strArgs = "/s /u " + strArgs;
			RegisterDllFile("hhctrl.ocx", 
				m_strWinSysDir, 
				strArgs, 
				100000,
				false);

			StringSpaceFormat(m_strWinSysDir + "Richtx32.ocx", 
						ref strArgs);
			strArgs = "/s /u " + strArgs;
			// New in V2.54 with rich text editor
			RegisterDllFile("Richtx32.ocx", 
					m_strWinSysDir, 
					strArgs, 
					100000,
					false);

			return 0;
		}

		/// <summary>
		/// Registers the FC console assembly with the formatted path as its only argument.
		/// SANmelodyRegisterDlls calls this only when m_bSANmelodyLite is false.
		/// </summary>
		public int BasicRegisterDllsFC()
		{
			string strArgs = String.Empty;
			StringSpaceFormat(m_strWinSysDir + "DcsFcpConsole.dll", 
						ref strArgs);
			RegAsmDllFile("DcsFcpConsole.dll", 
				m_strWinSysDir, 
				strArgs, 
				100000,
				true);
			return 0;
		}

		/// <summary>
		/// Appends " /u" for removal. SANmelodyUnregisterDlls applies the same Lite check before
		/// calling it.
		/// </summary>
		public int BasicUnregisterDllsFC()
		{
			string strArgs = String.Empty;
			StringSpaceFormat(m_strWinSysDir + "DcsFcpConsole.dll", 
						ref strArgs);
			strArgs = strArgs + " /u";
			RegAsmDllFile("DcsFcpConsole.dll", 
				m_strWinSysDir, 
				strArgs, 
				100000,
				false);

			return 0;
		}

		/// <summary>
		/// Registers the two iSCSI console assemblies in this order, and BasicUnregisterDllsISCSI
		/// removes them in reverse. SANmelodyRegisterDlls calls this whatever the Lite flag says.
		/// </summary>
		public int BasicRegisterDllsISCSI()
		{
			string strArgs = String.Empty;
			StringSpaceFormat(m_strWinSysDir + "DcsiScsiConsole.dll", 
						ref strArgs);
			RegAsmDllFile("DcsiScsiConsole.dll", 
				m_strWinSysDir, 
				strArgs, 
				100000,
				true);

			StringSpaceFormat(m_strWinSysDir + "DcsMSiScsiInitConsole.dll", 
						ref strArgs);
			RegAsmDllFile("DcsMSiScsiInitConsole.dll", 
				m_strWinSysDir, 
				strArgs, 
				100000,
				true);
            return 0;
		}

		public int BasicUnregisterDllsISCSI()
		{
			string strArgs = String.Empty;
			StringSpaceFormat(m_strWinSysDir + "DcsMSiScsiInitConsole.dll", 
						ref strArgs);
			strArgs = strArgs + " /u";
			RegAsmDllFile("DcsMSiScsiInitConsole.dll", 
				m_strWinSysDir, 
				strArgs, 
				100000,
				false);

			StringSpaceFormat(m_strWinSysDir + "DcsiScsiConsole.dll", 
						ref strArgs);
			strArgs = strArgs + " /u";
			RegAsmDllFile("DcsiScsiConsole.dll", 
				m_strWinSysDir, 
				strArgs, 
				100000,
				false);

			return 0;
		}

		/// <summary>
		/// Renames two files in the SANmanager subfolder by appending ".lkg", skipping any file
		/// that is absent. File.Move throws an IOException when the ".lkg" name already exists, and
		/// nothing here catches it.
		/// </summary>
		public int BasicLeaveRegion()
		{
			string strFile_In;
            string strFile_Out;

            // Now rename the file
            strFile_In = m_strTargetDir + "SANmanager\\" + "SANmapperGen.txt";
            // For example, "...\SANmanager\SANmapperGen.txt" becomes
            // "...\SANmanager\SANmapperGen.txt.lkg".
            strFile_Out = strFile_In + ".lkg";
            if(File.Exists(strFile_In))
                File.Move(strFile_In, strFile_Out);
            
            strFile_In = m_strTargetDir + "SANmanager\\" + "SANMapper.dat";
            strFile_Out = strFile_In + ".lkg";
            if(File.Exists(strFile_In))
                File.Move(strFile_In, strFile_Out);

			return 0;
		}

		/// <summary>
		/// Deletes the product's SOFTWARE key only when it has no subkeys, so a subkey such as the
		/// Maestro one read by BasicStopMaestroService keeps it in place. Then it removes ten
		/// service keys and eight event log source keys wherever they exist, and always returns 0.
		/// </summary>
		public int BasicUninstallCleanup()
		{
			RegistryKey rkDcsKey;

			// Need to get rid of the EvveVex Software registry key when the target dir is removed
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
										"SOFTWARE\\EvveVex Software");

			// SubKeyCount counts subkeys only, so a key holding just values such as Serial or
			// AIMSetupType is deleted together with those values.
			if (rkDcsKey != null && rkDcsKey.SubKeyCount == 0)
			{
				// The handle is closed before DeleteSubKeyTree runs on the same path.
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
										"SOFTWARE\\EvveVex Software");
			}
			else if (rkDcsKey != null)
				rkDcsKey.Close();


			// Delete all services keys
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
							"SYSTEM\\CurrentControlSet\\Services\\DcsCache");
			// Each key is opened only to test whether it exists. DeleteSubKeyTree throws
			// ArgumentException for a missing key, and this null check keeps an absent key from
			// aborting the rest of the cleanup.
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
								"SYSTEM\\CurrentControlSet\\Services\\DcsCache");
			}
			// Delete all services keys
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
								"SYSTEM\\CurrentControlSet\\Services\\DcsCap");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
								"SYSTEM\\CurrentControlSet\\Services\\DcsCap");
			}
			// Delete all services keys
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
								"SYSTEM\\CurrentControlSet\\Services\\DcsCM");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
								"SYSTEM\\CurrentControlSet\\Services\\DcsCM");
			}
			// Delete all services keys
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
								"SYSTEM\\CurrentControlSet\\Services\\DcsHa");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
								"SYSTEM\\CurrentControlSet\\Services\\DcsHa");
			}
			// Delete all services keys
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
								"SYSTEM\\CurrentControlSet\\Services\\DcsPMF");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
								"SYSTEM\\CurrentControlSet\\Services\\DcsPMF");
			}
			// Delete all services keys
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
								"SYSTEM\\CurrentControlSet\\Services\\DcsRcmd");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
								"SYSTEM\\CurrentControlSet\\Services\\DcsRcmd");
			}
			// Delete all services keys
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
								"SYSTEM\\CurrentControlSet\\Services\\DcsSdc");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
								"SYSTEM\\CurrentControlSet\\Services\\DcsSdc");
			}
			// Delete all services keys
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
								"SYSTEM\\CurrentControlSet\\Services\\DcsSDS");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
								"SYSTEM\\CurrentControlSet\\Services\\DcsSDS");
			}
			// Delete all services keys
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
								"SYSTEM\\CurrentControlSet\\Services\\DcsStart");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
								"SYSTEM\\CurrentControlSet\\Services\\DcsStart");
			}
			// Delete all services keys
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
								"SYSTEM\\CurrentControlSet\\Services\\DcsState");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
								"SYSTEM\\CurrentControlSet\\Services\\DcsState");
			}

			// Delete all event log keys
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\Application\\DcsCapConfig");
			// Event log sources are removed from both the Application and System logs, each
			// guarded by the same existence check.
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\Application\\DcsCapConfig");
			}
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\Application\\DcsStart");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\Application\\DcsStart");
			}
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\System\\DcsCache");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\System\\DcsCache");
			}
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\System\\DcsCap");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\System\\DcsCap");
			}
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\System\\DcsCM");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\System\\DcsCM");
			}
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\System\\DcsHa");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\System\\DcsHa");
			}
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\System\\DcsSdc");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\System\\DcsSdc");
			}
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\System\\DcsState");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\System\\DcsState");
			}

			return 0;
		}

        /// <summary>
        /// Adds m_strTargetDir and its Samples subfolder through ChangeEnvironmentVARPathValue,
        /// ignoring both results. With m_strTargetDir "C:\App\", the second entry is
        /// "C:\App\Samples", which has no trailing backslash.
        /// </summary>
        public int BasicAddEnvironmentPath()
        {
           
            ChangeEnvironmentVARPathValue(m_strTargetDir, true);
            ChangeEnvironmentVARPathValue(m_strTargetDir + "Samples", true);

            return 0;
        }
        
        /// <summary>
        /// Passes exactly the two strings that BasicAddEnvironmentPath added, so m_strTargetDir
        /// must hold the same value it had at install time for them to match.
        /// </summary>
        public int BasicRemoveEnvironmentPath()
        {
            ChangeEnvironmentVARPathValue(m_strTargetDir, false);
            ChangeEnvironmentVARPathValue(m_strTargetDir + "Samples", false);

            return 0;
        }

       /// <summary>
       /// Must run before the driver, DLL and BasicMoveReg methods, because they read
       /// m_bSANmelodyLite when they are called rather than at initialization.
       /// </summary>
       public void SetProductType(bool inSANmelody, bool inSANmelodyLite)
		{
            m_bSANmelody = inSANmelody;
            m_bSANmelodyLite = inSANmelodyLite;
        }

		/// <summary>
		/// Returns 0 without stopping anything when the Maestro subkey is absent, or when
		/// AgentInstalled is missing or not equal to 1. Only a failed stop of DMPerfss returns -1.
		/// </summary>
		public int BasicStopMaestroService()
		{
			// Check to see if Maestro is installed
			RegistryKey rkDcsKey = Registry.LocalMachine.OpenSubKey(
											"SOFTWARE\\EvveVex Software\\Maestro", false);
			// Maestro is not installed on this machine
			if (rkDcsKey == null)
				return 0;

			// Check if we are connected to a server
			object oMaestro = rkDcsKey.GetValue("AgentInstalled");
			// The value is read before the key is closed. Convert.ToInt32 below accepts a DWORD 1
			// or the string "1", but a non-numeric string throws FormatException out of this
			// method.
			rkDcsKey.Close();

			// No need to stop it
			if (oMaestro == null || Convert.ToInt32( oMaestro ) != 1)
				return 0;

			// Cycle the service
			if (StopServiceBasic("DMPerfss", 3) != 0)
				return -1;

			return 0;
		}        

		/// <summary>
		/// Deletes, with all their contents, the subdirectories directly under TEMP whose names
		/// start with "pft". Files in TEMP and matching folders nested deeper are left alone,
		/// because GetDirectories searches only the top level here.
		/// </summary>
		public void BasicCleanTemp()
		{   
			// Remove all temporary pft* directories in the TEMP directory
			string strTemp = System.Environment.GetEnvironmentVariable("TEMP");

			// A blank TEMP value ends the method. The check below then adds a trailing backslash
			// when one is missing, turning "C:\Temp" into "C:\Temp\".
			if (strTemp.Trim().Length == 0)
				// No temp, hence can't delete
				return;
			if (!strTemp.Trim().EndsWith( "\\"))
				strTemp = strTemp + "\\";
			// Delete recursively the matching directories
			if (Directory.Exists(strTemp))
				foreach (string strDir in Directory.GetDirectories(strTemp, "pft*"))
					Directory.Delete(strDir, true);
			return;
		}
        
		/// <summary>
		/// Returns once no process shows the "Found New Hardware Wizard" window, checking once a
		/// second.
		/// </summary>
		public void WaitFoundNewHardwareWizardClose()
		{
			// The process list is taken afresh on each pass, and the window title must match
			// exactly. There is no time limit, so the call blocks for as long as such a window
			// stays open.
			while (Array.Exists(System.Diagnostics.Process.GetProcesses(),
					p => p.MainWindowTitle == "Found New Hardware Wizard"))
				System.Threading.Thread.Sleep(1000);
		}

		/// <summary>
		/// Resolves the address, writes the default iSNS settings under the StorageTransports iSCSI
		/// key, and then registers the server through WMI. Returns 1 when the name cannot be
		/// resolved or the key can be neither opened nor created, and 0 otherwise. The WMI step
		/// catches its own errors, so it cannot change the result.
		/// </summary>
		public int BasicResolveiSNSConfig(string inIPAddress)
        {
            string strRealIPAddress = BasicResolveNetAddress(inIPAddress);
            if (strRealIPAddress != null && strRealIPAddress.Length != 0)
            {
                // Update iSCSI registry - StorageTransports\iSCSI registry key
                RegistryKey rkDcsKey = Registry.LocalMachine.OpenSubKey(
                    "SYSTEM\\CurrentControlSet\\Control\\StorageTransports\\iSCSI", true);
                if (rkDcsKey == null)
                {
                    rkDcsKey = Registry.LocalMachine.CreateSubKey(
                        "SYSTEM\\CurrentControlSet\\Control\\StorageTransports\\iSCSI");
                    if (rkDcsKey == null)
                        return 1;
                }
                rkDcsKey.SetValue("DefaultiSNSMode", 1);
                // 3205 is the registered iSNS TCP port. The address stored next is the resolved
                // dotted form, not the name the caller passed in.
                rkDcsKey.SetValue("DefaultiSNSServerTcpPort", 3205);
                rkDcsKey.SetValue("DefaultiSNSServerAddress", strRealIPAddress);
                rkDcsKey.SetValue("DefaultiSNSServerAddressType", 1);
                rkDcsKey.Close();

                // Update iSCS provider via WMI
                BasicConnecttoiSNSServer(strRealIPAddress);
                return 0;
            }
            return 1;
        }

        public string BasicResolveNetAddress(string inIPAddress)
        {
            IPAddress ipAddress = null;
            try
            {
                ipAddress = IPAddress.Parse(inIPAddress);
            }
            catch (Exception)
            {
                // Try to resolve the IP Address by Host Name
                try
                {
                    ipAddress = Dns.GetHostByName(inIPAddress).AddressList[0];
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return ipAddress.ToString();
        }

        /// <summary>
        /// Creates a new instance of the iSNS server class in root\wmi, sets its iSNSServerAddress
        /// and stores it with PutType.CreateOnly, so the put fails when a matching instance already
        /// exists. Any exception, including that one, is written to the console and swallowed.
        /// </summary>
        public void BasicConnecttoiSNSServer(string inIPAddress)
        {
            try
            {
                ManagementClass managementClass = new ManagementClass(
                    "root\\wmi", "MSiSCSIInitiator_iSNSServerClass", new ObjectGetOptions());

                ManagementObject managementObj = managementClass.CreateInstance();
                PropertyDataCollection proptyColl = managementObj.Properties;

                // Enumerate the properties
                System.Collections.IEnumerator varEnum = proptyColl.GetEnumerator();
                // MoveNext is called once before the loop so that Current starts at the first
                // property. The loop advances the enumerator in its increment, and the Count bound
                // ends it after the last property.
                varEnum.MoveNext();
                PropertyData prptyData;

                for (int prop = 0; prop < proptyColl.Count; prop++, varEnum.MoveNext())
                {
                    prptyData = (PropertyData)varEnum.Current;
                    // Only a string-typed property with exactly this name is changed. Every other
                    // property keeps the default from the new instance.
                    if (prptyData.Type == CimType.String &&
                        prptyData.Name.Equals("iSNSServerAddress"))
                    {
                        // Update IP Address
                        prptyData.Value = inIPAddress;
                        break;
                    }
                }
                PutOptions putOptions = new PutOptions();
                putOptions.Type = PutType.CreateOnly;
                managementObj.Put(putOptions);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
		}


        /// <summary>
        /// Maps the boolean from m_cmd.VerifyCurrentProcessSessionID to 0 when it is true and 1
        /// when it is false.
        /// </summary>
        public int BasicCheckSessionName()
        {
            if (m_cmd.VerifyCurrentProcessSessionID())
                return 0; //Currently running as a service
            else
                return 1; //Currently NOT running as a service
        } 

		/// <summary>
		/// Builds a DcsApp path under the ProfilesDirectory value from the ProfileList key and
		/// deletes it through BasicRecursiveDeleteDir. Returns quietly when ProfileList is missing.
		/// Other errors, such as a missing ProfilesDirectory value that leaves strPath null, are
		/// caught and printed.
		/// </summary>
		public void BasicDeleteDcsApp()
		{
            // Delete recursively the directory						
            try
            {
                RegistryKey rkProfileList = Registry.LocalMachine.OpenSubKey(
                        "SOFTWARE\\Microsoft\\Windows NT\\" +
                        "CurrentVersion\\ProfileList", false);
                if (rkProfileList == null)
                    return;
                string strPath = 
                    rkProfileList.GetValue("ProfilesDirectory") as string;
                rkProfileList.Close();
                // With a ProfilesDirectory of "C:\Users", the directory removed is
                // "C:\Users\DcsApp".
                if (!strPath.Trim().EndsWith("\\"))
                    strPath = strPath + "\\";
                string strDcsApp = strPath + "DcsApp";
                BasicRecursiveDeleteDir(strDcsApp);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// For each pair, the source Parameters key is deleted only when BasicRecursiveMoveRegKey
        /// returns 0, so a failed move leaves the source in place. Under m_bSANmelodyLite, the
        /// &amp;&amp; stops the FC move from running at all.
        /// </summary>
        public void BasicMoveReg()
        {
			// Move the DcsSP registry to the Microsoft one
			if (BasicRecursiveMoveRegKey(
									"SYSTEM\\CurrentControlSet\\Services\\DcsSP\\Parameters",
									"SYSTEM\\CurrentControlSet\\Control\\StorageTransports\\Initiator\\Parameters") == 0)
				Registry.LocalMachine.DeleteSubKeyTree(
									"SYSTEM\\CurrentControlSet\\Services\\DcsSP\\Parameters");
			// Move the DcsImgr registry to the Microsoft one
			if (BasicRecursiveMoveRegKey(
									"SYSTEM\\CurrentControlSet\\Services\\DcsImgr\\Parameters",
									"SYSTEM\\CurrentControlSet\\Control\\StorageTransports\\iSCSI") == 0)
				Registry.LocalMachine.DeleteSubKeyTree(
									"SYSTEM\\CurrentControlSet\\Services\\DcsImgr\\Parameters");
			// Move the DcsFcEng registry to the Microsoft one
			if (!m_bSANmelodyLite && BasicRecursiveMoveRegKey(
									"SYSTEM\\CurrentControlSet\\Services\\DcsFcEng\\Parameters",
									"SYSTEM\\CurrentControlSet\\Control\\StorageTransports\\FibreChannel") == 0)
				Registry.LocalMachine.DeleteSubKeyTree(
									"SYSTEM\\CurrentControlSet\\Services\\DcsFcEng\\Parameters");
        }

		/// <summary>
		/// Runs the iSCSI group first, then the FC group unless m_bSANmelodyLite is set. Either
		/// failure returns 1, which hides which single step inside the group returned -1.
		/// </summary>
		public int SANmelodyInstallDrivers()
		{
			// Install iScsi Bus driver
			if (BasicInstallDriversISCSI() != 0)
				return 1;

			// Install sp bus driver and cap driver
			if (!m_bSANmelodyLite && BasicInstallDriversFC() != 0)
				return 1;

			return 0;
		}

		/// <summary>
		/// Removes the iSCSI group before the FC group and maps any failure to 1.
		/// BasicUninstallDrivers does not call this; it runs the two groups itself in FC-then-iSCSI
		/// order.
		/// </summary>
		public int SANmelodyUninstallDrivers()
		{
			// Uninstall iScsi Bus driver
			if (BasicUninstallDriversISCSI() != 0)
				return 1;

			// Uninstall sp drivers and first cap driver
			if (!m_bSANmelodyLite && BasicUninstallDriversFC() != 0)
				return 1;

			return 0;
		}

		/// <summary>
		/// Registers the two tree snap-in DLLs from m_strTargetDir with the "/s " prefix, then the
		/// FC console (skipped under m_bSANmelodyLite), then the iSCSI consoles. All results are
		/// ignored.
		/// </summary>
		public int SANmelodyRegisterDlls()
		{			
			string strArgs = String.Empty;
			// Register SANmelody tree snapin
			StringSpaceFormat(m_strTargetDir + "DcsSANsnapinax.dll", 
						ref strArgs);
			strArgs = "/s " + strArgs;
			RegisterDllFile("DcsSANsnapinax.dll", 
				m_strTargetDir, 
				strArgs, 
				100000,
				true);
			StringSpaceFormat(m_strTargetDir + "DcsSANsnapin.dll", 
						ref strArgs);
			strArgs = "/s " + strArgs;
			RegisterDllFile("DcsSANsnapin.dll", 
				m_strTargetDir, 
				strArgs, 
				100000,
				true);

			if (!m_bSANmelodyLite)
				BasicRegisterDllsFC();			
			BasicRegisterDllsISCSI();

			return 0;
		}

		/// <summary>
		/// The snap-ins are removed in reverse order, while the FC and iSCSI console groups are
		/// removed in the same FC-then-iSCSI order used when registering.
		/// </summary>
		public int SANmelodyUnregisterDlls()
		{	
			string strArgs = String.Empty;
			// Unregister SANmelody tree snapin
			StringSpaceFormat(m_strTargetDir + "DcsSANsnapin.dll", 
						ref strArgs);
			strArgs = "/s /u " + strArgs;
			RegisterDllFile("DcsSANsnapin.dll", 
				m_strTargetDir, 
				strArgs, 
				100000,
				false);
			StringSpaceFormat(m_strTargetDir + "DcsSANsnapinax.dll", 
						ref strArgs);
			strArgs = "/s /u " + strArgs;
			RegisterDllFile("DcsSANsnapinax.dll", 
				m_strTargetDir, 
				strArgs, 
				100000,
				false);

			if (!m_bSANmelodyLite)
				BasicUnregisterDllsFC();			
			BasicUnregisterDllsISCSI();

			return 0;
		}

		/// <summary>
		/// Installs DcsVlv with " -r" appended and returns 0 on success or -1 otherwise, using the
		/// same complement idiom as the other driver methods.
		/// </summary>
		public int NMVInstallDrivers()
		{
			string strArgs = String.Empty;
			string strInfFile = m_strTargetDir + "inf\\" + "DcsVlv.inf";
			StringSpaceFormat(strInfFile, ref strArgs);
			strArgs = strArgs + " -r";
			int val = -1;
			if (InstallPNPDriver("DcsVlv.sys",
						strArgs, 
						12000000,
                        true) == 0)
				val = ~val;

			return val;
		}

		/// <summary>
		/// The mirror of NMVInstallDrivers, with " -u" appended and false passed.
		/// </summary>
		public int NMVUninstallDrivers()
		{
			string strArgs = String.Empty;
			string strInfFile = m_strTargetDir + "inf\\" + "DcsVlv.inf";
			StringSpaceFormat(strInfFile, ref strArgs);
			strArgs = strArgs + " -u";
			int val = -1;
			if (InstallPNPDriver("DcsVlv.sys",
						strArgs, 
						12000000,
						false) == 0)
				val = ~val;

			return val;
		}

		/// <summary>
		/// Loads three counter ini files from m_strWinSysDir and ignores the results. Unlike
		/// BasicAddPerfmonCounters, it does not touch the Perflib key.
		/// </summary>
		public int NMVAddPerfmonCounters()
		{
			AddPerfmonCounter("DcsVlvPool.ini", 
				m_strWinSysDir, 
				100000);
			AddPerfmonCounter("DcsVlvDisk.ini", 
				m_strWinSysDir, 
				100000);
			AddPerfmonCounter("DcsVlvPhysDisk.ini", 
				m_strWinSysDir, 
				100000);

			return 0;
		}
		
		/// <summary>
		/// Removes the three counters by name and ignores the results.
		/// </summary>
		public int NMVRemovePerfmonCounters()
		{
			RemovePerfmonCounter("dcsvlvpool", 100000);
			RemovePerfmonCounter("dcsvlvdisk", 100000);
			RemovePerfmonCounter("dcsvlvphysdisk", 100000);

			return 0;
		}

		// Need to delete the virtual disk drivers from the system
		// apart from the one in C:\WINNT\system32\drivers
		public void NMVUninstallCleanup()
		{
			// Delete all services keys
			RegistryKey rkDcsKey = Registry.LocalMachine.OpenSubKey(
											"SYSTEM\\CurrentControlSet\\Services\\DcsVlvDisk");
			// Uses the same open, close and delete guard as BasicUninstallCleanup, so each of the
			// three service keys is deleted only when it exists.
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
											"SYSTEM\\CurrentControlSet\\Services\\DcsVlvDisk");
			}
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
											"SYSTEM\\CurrentControlSet\\Services\\DcsVlvPhysDisk");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
											"SYSTEM\\CurrentControlSet\\Services\\DcsVlvPhysDisk");
			}
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
											"SYSTEM\\CurrentControlSet\\Services\\DcsVlvPool");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
											"SYSTEM\\CurrentControlSet\\Services\\DcsVlvPool");
			}
		}

        // AIM functions
        public void AIMGetInstallType()
        {
            // Trims AIMSetupType and compares it case-insensitively. " source " sets only
            // m_bAIMSrc, "DESTINATION" only m_bAIMDest, "Both" sets both, and any other text or a
            // missing value clears both. A Source or Destination match leaves the other flag as it
            // was, and a missing SOFTWARE key leaves both flags unchanged.
            string strSetupType;
            RegistryKey rkDcsKey = Registry.LocalMachine.OpenSubKey(
                    "SOFTWARE\\EvveVex Software", false);
            if (rkDcsKey != null)
            {
                strSetupType = rkDcsKey.GetValue("AIMSetupType") as string;
                rkDcsKey.Close();
                if (strSetupType == null)
                    strSetupType = String.Empty;
                strSetupType = strSetupType.Trim();
                if (String.Compare(strSetupType, "Source", true) == 0)
                    m_bAIMSrc = true;
                else if (String.Compare(strSetupType, "Destination", true) == 0)
                    m_bAIMDest = true;
                else if (String.Compare(strSetupType, "Both", true) == 0)
                {
                    m_bAIMSrc = true;
                    m_bAIMDest = true;
                }
                else
                {
                    m_bAIMSrc = false;
                    m_bAIMDest = false;
                }
            }
        }

        /// <summary>
        /// Returns -1 unless ImportDirRegFiles succeeds on the AIM subfolder.
        /// </summary>
        public int AIMImportRegFiles()
        {            
            // Import registry (SRC,DEST)  
            int val = -1;
            if (ImportDirRegFiles(m_strAIMTargetDir) == 0)
                val = ~val;
            return val;
        }

        /// <summary>
        /// Installs only the services the AIM flags call for, so AIMGetInstallType must run first.
        /// With neither flag set, nothing is installed and 0 is still returned.
        /// </summary>
        public int AIMInstallServices()
        {
            // Install services (src,dest)
            if (m_bAIMSrc)
                InstallService("DcsAimSrcService.exe",
                                m_strAIMTargetDir,
                                "-i",
                                10000,
                                true);
            if (m_bAIMDest)
                InstallService("DcsAimService.exe",
                            m_strAIMTargetDir,
                            "-i",
                            10000,
                            true);
            return 0;
        }

        /// <summary>
        /// Removes only the services the current flags name. A service installed under a different
        /// setup type is left for AIMUninstallCleanup to clear from the registry.
        /// </summary>
        public int AIMUninstallServices()
        {
            if (m_bAIMSrc)
                InstallService("DcsAimSrcService.exe",
                                m_strAIMTargetDir,
                                "-u",
                                10000,
                                false);
            if (m_bAIMDest)
                InstallService("DcsAimService.exe",
                                m_strAIMTargetDir,
                                "-u",
                                10000,
                                false);
            return 0;
        }

        /// <summary>
        /// Stops the source service before the destination one. A failed stop of either returns -1
        /// and skips whatever follows.
        /// </summary>
        public int AIMStopServices()
        {
            // Stop the service
            if (m_bAIMSrc && StopServiceBasic("DcsAimSrcService", 3) != 0)
                return -1;
            // Stop the service
            if (m_bAIMDest && StopServiceBasic("DcsAimService", 3) != 0)
                return -1;
            return 0;
        }


        /// <summary>
        /// Counters exist only for a source install. For destination-only or unknown types, this
        /// returns 0 without doing anything.
        /// </summary>
        public int AIMAddPerfmonCounters()
        {
			// Add perfmon counter (src)
            if(!(m_bAIMSrc)) 
                return 0;
			
            AddPerfmonCounter("DcsAimPf.ini",   
						m_strWinSysDir, 
						100000);
            return 0;
        }

        public int AIMRemovePerfmonCounters()
        {
           // Remove performon counters (src)
            if(!(m_bAIMSrc)) 
                return 0;
			
			RemovePerfmonCounter("dcsaim", 100000);

            return 0;
        }

        /// <summary>
        /// A source install registers the management snap-in and a destination install registers
        /// the monitor snap-in; "Both" registers the two.
        /// </summary>
        public int AIMRegisterDlls()
        {
           // Register dcs snapin (src,dest)
            string strArgs = String.Empty;

            if (m_bAIMSrc)
            {
                StringSpaceFormat(m_strAIMTargetDir + "DcsAimMgmtSnapIn.dll",
                            ref strArgs);
                strArgs = "/s " + strArgs;
                RegisterDllFile("DcsAimMgmtSnapIn.dll",
                    m_strAIMTargetDir,
                    strArgs,
                    100000,
                    true);
            }

            if (m_bAIMDest)
            {
                StringSpaceFormat(m_strAIMTargetDir + "DcsAimMonitorSnapin.dll",
                            ref strArgs);
                strArgs = "/s " + strArgs;
                RegisterDllFile("DcsAimMonitorSnapin.dll",
                    m_strAIMTargetDir,
                    strArgs,
                    100000,
                    true);
            }

            return 0;
        }

        /// <summary>
        /// Uses the same flag tests as AIMRegisterDlls, with "/s /u " in front and false passed to
        /// each call.
        /// </summary>
        public int AIMUnregisterDlls()
        {
           // Remove dcs snapin (dest,src)
            string strArgs = String.Empty;
            if (m_bAIMSrc)
            {
                StringSpaceFormat(m_strAIMTargetDir + "DcsAimMgmtSnapIn.dll",
                        ref strArgs);
                strArgs = "/s /u " + strArgs;
                RegisterDllFile("DcsAimMgmtSnapIn.dll",
                    m_strAIMTargetDir,
                    strArgs,
                    100000,
                    false);
            }
            if (m_bAIMDest)
            {
                StringSpaceFormat(m_strAIMTargetDir + "DcsAimMonitorSnapin.dll",
                    ref strArgs);
                strArgs = "/s /u " + strArgs;
                RegisterDllFile("DcsAimMonitorSnapin.dll",
                    m_strAIMTargetDir,
                    strArgs,
                    100000,
                    false);
            }
            return 0;
        }

        /// <summary>
        /// Unlike the other AIM methods, it ignores the AIM flags. It removes every AIM service key
        /// and event log key that exists, three of each.
        /// </summary>
        public int AIMUninstallCleanup()
        {
			// Delete all services keys
			RegistryKey rkDcsKey = Registry.LocalMachine.OpenSubKey(
											"SYSTEM\\CurrentControlSet\\Services\\DcsAim");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
										"SYSTEM\\CurrentControlSet\\Services\\DcsAim");
			}

			// Delete all services keys
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
											"SYSTEM\\CurrentControlSet\\Services\\DcsAimSrcService");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
										"SYSTEM\\CurrentControlSet\\Services\\DcsAimSrcService");
			}

			// Delete all services keys
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
											"SYSTEM\\CurrentControlSet\\Services\\DcsAimService");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
										"SYSTEM\\CurrentControlSet\\Services\\DcsAimService");
			}

			// Delete all event log keys
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\Application\\DcsAimService");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\Application\\DcsAimService");
			}

			// Delete all event log keys
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\Application\\DcsAimSrcService");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\Application\\DcsAimSrcService");
			}

			// Delete all event log keys
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\System\\DcsAim");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\System\\DcsAim");
			}

			return 0;
        }


        // Snapshot functions
        public int SnapshotImportRegFiles()
        {            
            // Import registry (SRC,DEST)  
            int val = -1;
            // The Snapshot methods work on m_strSSTargetDir and are not gated by any flag. This
            // returns -1 unless the import succeeds.
            if (ImportDirRegFiles(m_strSSTargetDir) == 0)
                val = ~val;
            return val;
        }

        public int SnapshotRegisterDlls()
        {
           // Register dcs snapin (src,dest)
            string strArgs = String.Empty;

            StringSpaceFormat(m_strSSTargetDir + "DcsSnapshotSnapIn.dll",
                        ref strArgs);
            strArgs = "/s " + strArgs;
            // Registers the single snapshot snap-in with the "/s " prefix and ignores the result.
            RegisterDllFile("DcsSnapshotSnapIn.dll",
                m_strSSTargetDir,
                strArgs,
                100000,
                true);

            return 0;
        }

        public int SnapshotUnregisterDlls()
        {
           // Remove dcs snapin (dest,src)
            string strArgs = String.Empty;

            StringSpaceFormat(m_strSSTargetDir + "DcsSnapshotSnapIn.dll",
                    ref strArgs);
            strArgs = "/s /u " + strArgs;
            // Unregisters the single snapshot snap-in with the "/s /u " prefix and ignores the
            // result.
            RegisterDllFile("DcsSnapshotSnapIn.dll",
                m_strSSTargetDir,
                strArgs,
                100000,
                false);
            return 0;
        }

        public int SnapshotUninstallCleanup()
        {
			// Delete all services keys
			RegistryKey rkDcsKey = Registry.LocalMachine.OpenSubKey(
											"SYSTEM\\CurrentControlSet\\Services\\DcsBFF");
			// Deletes the DcsBFF service key and its System event log source, each only when it
			// exists.
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
										"SYSTEM\\CurrentControlSet\\Services\\DcsBFF");
			}

			// Delete all event log keys
			rkDcsKey = Registry.LocalMachine.OpenSubKey(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\System\\DcsBFF");
			if (rkDcsKey != null)
			{
				rkDcsKey.Close();
				Registry.LocalMachine.DeleteSubKeyTree(
							"SYSTEM\\CurrentControlSet\\Services\\Eventlog\\System\\DcsBFF");
			}

			return 0;
        }

        public int SnapshotAddEnvironmentPath()
        {
           
            // Adds the Snapshot folder and its Samples subfolder the same way
            // BasicAddEnvironmentPath does for m_strTargetDir.
            ChangeEnvironmentVARPathValue(m_strSSTargetDir, true);
            ChangeEnvironmentVARPathValue(m_strSSTargetDir + "Samples", true);

            return 0;
        }
        
        public int SnapshotRemoveEnvironmentPath()
        {
            // Passes the same two strings as SnapshotAddEnvironmentPath so the entries match for
            // removal.
            ChangeEnvironmentVARPathValue(m_strSSTargetDir, false);
            ChangeEnvironmentVARPathValue(m_strSSTargetDir + "Samples", false);

            return 0;
        }
    };
}
