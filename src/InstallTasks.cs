/*
 * Runs the install, uninstall, upgrade and reboot phases for four components by calling steps on
 * an InstallTaskBasicSvr helper in a fixed order. Each public method builds its own fresh helper,
 * usually opens InstallLog.txt through BasicInitialize, runs its steps and ends with BasicClose.
 * Most methods return 0 on success, or 1 when initialization or a checked step fails. Only
 * InstallTaskSM keeps state: m_bLite, which SetProductType(bool) sets and most phases pass on to
 * the helper. No helper is shared between calls, so each phase depends on what earlier phases left
 * on the machine rather than on in-memory data.
 */
using System;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Management;
using System.Xml.Serialization;
using System.ServiceProcess;
using System.Net.NetworkInformation;

namespace InstallTasks
{
    /// <summary>
    /// The class derives from InstallTaskBasicSvr, but every method works through a new local
    /// instance. Only m_bLite carries over from one call to the next.
    /// </summary>
    public class InstallTaskSM : InstallTaskBasicSvr
    {
        /// <summary>
        /// Product flavour flag, passed as the second argument of the helper's SetProductType(true,
        /// m_bLite). It stays false until SetProductType(bool) is called, so callers wanting the
        /// lite flavour must set it before running a phase.
        /// </summary>
        public Boolean m_bLite;

        /// <summary>
        /// Stops the console and monitor processes, then the services, and removes performance
        /// counters. It returns 1 only when the log cannot be opened; the results of the later
        /// steps are ignored.
        /// </summary>
        public int PreInstallTask()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            // A nonzero result means the helper did not initialize, so the method returns early
            // without calling BasicClose.
            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;

            itb.LogMessages("SANmelody pre-install tasks");
            // Called before the Basic* steps so they act on the flavour selected by m_bLite.
            itb.SetProductType(true, m_bLite);
            
            itb.StopMMCProgram(12000000);

            itb.StopDcsShMon(12000000);

            itb.BasicStopServices();
            itb.BasicRemovePerfmonCounters();
            itb.BasicClose();
            return 0;
        }

        /// <summary>
        /// Configures newly copied files: registry import, a registry value set to 30, a path
        /// entry, drivers, services and counters. Driver installation is the only checked step. On
        /// failure it rolls the drivers back and returns 1 before any service is installed.
        /// </summary>
        public int PostInstallTask()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;

            itb.LogMessages("SANmelody post-install tasks");
            itb.SetProductType(true, m_bLite);
            
            itb.BasicImportRegFiles();
            itb.BasicSetWINISCSIRegValue(30);
            itb.BasicAddEnvironmentPath();
            
            if (0 != itb.BasicInstallDrivers())
            {
                itb.BasicUninstallDrivers();
                itb.BasicClose();
                return 1;
            }

            itb.BasicInstallServices();
            itb.BasicAddPerfmonCounters();
            itb.BasicCleanTemp();

            // Opens the vendor key under HKLM SOFTWARE read-only. If the key is missing,
            // strSilentInstall keeps its initial empty string.
            RegistryKey regSilentInstall;
            regSilentInstall = Registry.LocalMachine.OpenSubKey("SOFTWARE\\EvveVex Software", false);
            String strSilentInstall = "";

            if(null != regSilentInstall)
            {
                // The as cast gives null when the value is absent or is not a string.
                // String.Compare treats null as less than "Yes", so that case still counts as not
                // silent.
                strSilentInstall = regSilentInstall.GetValue("SilentInstall") as String;               
                regSilentInstall.Close();
            }

            // The compare ignores case: "yes" or "YES" skip the wait. "", null or "No" give a
            // nonzero result, and the method blocks in WaitFoundNewHardwareWizardClose.
            if (0 != String.Compare(strSilentInstall, "Yes", true))
            {
                itb.WaitFoundNewHardwareWizardClose();
            }

            itb.BasicClose();
            return 0;
        }

        /// <summary>
        /// Reverses PostInstallTask: processes, region membership, services, drivers, counters, DLL
        /// registrations, services and the path entry. If the driver uninstall fails it returns 1,
        /// leaving counters, DLLs, services and the path in place.
        /// </summary>
        public int PreUninstallTask()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();
            
            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;

            itb.LogMessages("SANmelody pre-uninstall tasks");
            itb.SetProductType(true, m_bLite);
            
            itb.StopMMCProgram(12000000);

            itb.StopDcsShMon(12000000);

            //Leave the region
            itb.BasicLeaveRegion();
            
            itb.BasicStopServices();
            
            if (0 != itb.BasicUninstallDrivers())
            {
                itb.BasicClose();
                return 1;
            }

            itb.BasicRemovePerfmonCounters();
            // The product-specific DLLs are unregistered before the shared set, the reverse of the
            // order used in PostRebootTasks.
            itb.SANmelodyUnregisterDlls();
            itb.BasicUnregisterDlls();
            itb.BasicUninstallServices();
            itb.BasicRemoveEnvironmentPath();
            itb.BasicClose();

            return 0;
        }

        /// <summary>
        /// Skips BasicInitialize and ignores every step result, so it returns 0 whatever happens.
        /// </summary>
        public int PostUninstallTask()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            itb.BasicDeleteDcsApp();           
            itb.BasicUninstallCleanup();

            itb.BasicClose();
            return 0;
        }

        /// <summary>
        /// Switching to the lite flavour removes only the FC DLL registrations and FC drivers; the
        /// DLLs are unregistered before the drivers are removed. It does not call the helper's
        /// SetProductType. It returns 1 if the driver removal fails.
        /// </summary>
        public int PreUpgradeToLite()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;

            itb.LogMessages("SANmelody pre-upgrade to lite tasks");

            itb.StopMMCProgram(12000000);

            itb.BasicUnregisterDllsFC();            
            if (0 != itb.BasicUninstallDriversFC())
            {
                itb.BasicClose();
                return 1;
            }
            itb.BasicClose();

            return 0;
        }

        /// <summary>
        /// Reverses PreUpgradeToLite. It installs the FC drivers, rolling them back and returning 1
        /// on failure, and registers the FC DLLs only after the drivers succeed.
        /// </summary>
        public int PostUpgradeToNormal()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;

            itb.LogMessages("SANmelody post-upgrade to normal tasks");
			if (0 != itb.BasicInstallDriversFC())
            {
				itb.BasicUninstallDriversFC();
				itb.BasicClose();
                return 1;
            }            
            itb.BasicRegisterDllsFC();            
            itb.BasicClose();

            return 0;
        }

        /// <summary>
        /// Registers DLLs after a reboot, with the shared set first and then the product-specific
        /// set.
        /// </summary>
        public int PostRebootTasks()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;

            itb.LogMessages("SANmelody post-reboot tasks");
            itb.SetProductType(true, m_bLite);
            itb.BasicRegisterDlls();
            itb.SANmelodyRegisterDlls();
            itb.BasicClose();

            return 0;
        }

        /// <summary>
        /// Passes the caller's address string straight to BasicResolveiSNSConfig. The success
        /// message is logged only when that call returns 0; otherwise the method returns 1.
        /// </summary>
        public int PreInstallResolveiSNSConfig(String inIPAddress)
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;
            
            if (0 != itb.BasicResolveiSNSConfig(inIPAddress))
            {
                itb.BasicClose();
                return 1;
            }

            itb.LogMessages("iSNS server has been configured.");
            itb.BasicClose();

            return 0;
        }

        /// <summary>
        /// Returns BasicCheckSessionName's result unchanged and never initializes or closes the
        /// helper.
        /// </summary>
        public int PreInstallCheckSessionName()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            return itb.BasicCheckSessionName();
        }

        /// <summary>
        /// Runs the same deletion as PostUninstallTask, but ahead of install, with no log step and
        /// no result.
        /// </summary>
        public void PreInstallDeleteDcsApp()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            itb.BasicDeleteDcsApp();
        }

        /// <summary>
        /// Moves registry data only when the log opens. If it does not open, nothing happens and
        /// nothing is reported, since the method returns void.
        /// </summary>
        public void PreUpgradeMoveReg()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            if (0 == itb.BasicInitialize("InstallLog.txt"))
            {
                itb.SetProductType(true, m_bLite);
                itb.BasicMoveReg();
                itb.BasicClose();
            }
        }

        /// <summary>
        /// Only stores the flag; it takes effect when a later phase passes m_bLite to the helper.
        /// </summary>
        public void SetProductType(bool inSANmelodyLite)
        {
            m_bLite = inSANmelodyLite;
        }

        /// <summary>
        /// FC201 drivers are installed only when m_bLite is false, and their result is ignored.
        /// Unlike PostInstallTask, the wizard wait always happens, whatever the SilentInstall
        /// value.
        /// </summary>
        public int PostUpgrade200()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;

            itb.LogMessages("SANmelody post-install tasks");

            if(!m_bLite)
                itb.BasicInstallDriversFC201();

            itb.BasicCleanTemp();

            itb.WaitFoundNewHardwareWizardClose();
            itb.BasicClose();
            return 0;
        }

        /// <summary>
        /// Reloads counters after an upgrade. The shared set is always added; each optional set is
        /// added only if its subkey exists under the vendor key. For example, with only the NMV
        /// subkey present, the Basic and NMV counters are added and the AIM steps are skipped.
        /// </summary>
        public int PostUpgradeLoadPerfCounter()
        {
            // Printed to the console, in addition to what the helper logs.
            System.Console.WriteLine("EvveVex SANmelody - Loading performance counters.");

            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;

            itb.LogMessages("SANmelody post-reboot tasks");
            itb.BasicAddPerfmonCounters();

            String strKeyName = "SOFTWARE\\EvveVex Software" + "\\NMV";
            RegistryKey regKey;
            regKey = Registry.LocalMachine.OpenSubKey(strKeyName);

            // The key is opened only to test that it exists and is closed straight away.
            if (null != regKey)
            {
                regKey.Close();
                itb.NMVAddPerfmonCounters();
            }

            strKeyName = "SOFTWARE\\EvveVex Software" + "\\AIM";
            regKey = Registry.LocalMachine.OpenSubKey(strKeyName);

            if (null != regKey)
            {
                regKey.Close();
                // AIMGetInstallType runs ahead of the other AIM steps here, as in every
                // InstallTasksAIM phase except PostUninstallTask.
                itb.AIMGetInstallType();
                itb.AIMAddPerfmonCounters();
            }

            itb.BasicClose();
            return 0;
        }
    }

    /// <summary>
    /// Stateless phases for the NMV component. Each method that initializes returns 1 only if the
    /// log cannot be opened and ignores the results of its steps.
    /// </summary>
    public class InstallTasksNMV
    {
        public InstallTasksNMV()
        {
            // Nothing here.
        }

        public int PreInstallTask()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;

            itb.LogMessages("NMV pre-install tasks");
            
            itb.StopMMCProgram(12000000);

            itb.NMVRemovePerfmonCounters();
            itb.BasicClose();
            return 0;
        }

        public int PostInstallTask()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;

            itb.LogMessages("NMV post-install tasks");
            itb.BasicImportRegFiles();
            // The driver result is not checked, unlike in InstallTaskSM.PostInstallTask, so
            // counters are still added after a failed driver install.
            itb.NMVInstallDrivers();
            itb.NMVAddPerfmonCounters();
            itb.BasicClose();
            return 0;
        }

        public int PreUninstallTask()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;

            itb.LogMessages("NMV pre-uninstall tasks");

            itb.StopMMCProgram(12000000);

            // Counters are removed before the drivers, the reverse of the order in
            // PostInstallTask.
            itb.NMVRemovePerfmonCounters();
            itb.NMVUninstallDrivers();
            itb.BasicClose();
            return 0;
        }

        /// <summary>
        /// Skips BasicInitialize and returns 0 whatever the cleanup does.
        /// </summary>
        public int PostUninstallTask()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            itb.NMVUninstallCleanup();
            itb.BasicClose();
            return 0;
        }
    }

    /// <summary>
    /// Snapshot phases handle only registry import, path entries and DLL registration. Registration
    /// happens in PostRebootTasks, not in PostInstallTask.
    /// </summary>
    public class InstallTasksSnapshot
    {
        public InstallTasksSnapshot()
        {
            // Nothing here.
        }

        public int PreInstallTask()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;

            itb.LogMessages("Snapshot pre-install tasks");
            
            itb.StopMMCProgram(12000000);
            
            itb.BasicClose();
            return 0;
        }

        public int PostInstallTask()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;

            itb.LogMessages("Snapshot post-install tasks");
            itb.SnapshotImportRegFiles();
            itb.SnapshotAddEnvironmentPath();
            itb.BasicClose();
            return 0;
        }

        public int PreUninstallTask()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;

            itb.LogMessages("Snapshot pre-uninstall tasks");
            
            itb.StopMMCProgram(12000000);

            // Undoes the path entry from PostInstallTask and the DLL registration from
            // PostRebootTasks.
            itb.SnapshotRemoveEnvironmentPath();
            itb.SnapshotUnregisterDlls();            
            itb.BasicClose();
            return 0;
        }

        public int PostUninstallTask()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            itb.SnapshotUninstallCleanup();
            itb.BasicClose();
            
            return 0;
        }

        public int PostRebootTasks()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;

            itb.LogMessages("Snapshot post-reboot tasks");
            itb.SnapshotRegisterDlls();
            itb.BasicClose();            
            return 0;
        }
    }

    /// <summary>
    /// AIM phases follow the same pattern, plus a service install and removal pair and a counter
    /// add and removal pair.
    /// </summary>
    public class InstallTasksAIM
    {
        public InstallTasksAIM()
        {
            // Nothing here.
        }

        public int PreInstallTask()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;

            itb.LogMessages("AIM pre-install tasks");
            // Called first, ahead of the other AIM steps, in each AIM phase that initializes the
            // helper.
            itb.AIMGetInstallType();                        
            
            itb.StopMMCProgram(12000000);
            
            itb.AIMStopServices();
            itb.AIMRemovePerfmonCounters();            
            itb.BasicClose();
            return 0;
        }

        public int PostInstallTask()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;

            itb.LogMessages("AIM post-install tasks");
            itb.AIMGetInstallType();            
            itb.AIMImportRegFiles();

            itb.AIMInstallServices();
            itb.AIMAddPerfmonCounters();
            itb.BasicClose();
            return 0;
        }

        public int PreUninstallTask()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;

            itb.LogMessages("AIM pre-uninstall tasks");
            itb.AIMGetInstallType();
            
            itb.StopMMCProgram(12000000);
            
            // Services are stopped before their DLLs are unregistered and the services are
            // removed.
            itb.AIMStopServices();          
            itb.AIMRemovePerfmonCounters();
            itb.AIMUnregisterDlls();
            itb.AIMUninstallServices();
            itb.BasicClose();
            return 0;
        }

        public int PostUninstallTask()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            // Skips BasicInitialize and always returns 0.
            itb.AIMUninstallCleanup();
            itb.BasicClose();
            return 0;
        }

        public int PostRebootTasks()
        {
            InstallTaskBasicSvr itb = new InstallTaskBasicSvr();

            if (0 != itb.BasicInitialize("InstallLog.txt"))
                return 1;

            itb.LogMessages("AIM post-reboot tasks");
            itb.AIMGetInstallType();
            itb.AIMRegisterDlls();
            itb.BasicClose();
            return 0;
        }        
    }
}
