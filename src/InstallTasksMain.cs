/*
 * Parses each command-line word into a product type, a set of option bits and a task number kept
 * in static fields, then runs that task for each selected component. The base component is handled
 * first, and its tasks 8 to 14, or a missing product type, return from Main at once, so nmv,
 * snapshot and aim run only after base tasks 1 to 7 or when base is not selected. Each of those
 * three components runs only the task numbers it knows and skips the rest. Words that match
 * nothing are ignored.
 */
using System;

namespace InstallTasks
{
  // Entry point: parses the command line and runs the requested install tasks
  internal class InstallTasksMain
  {
    // product type: 1 = normal, 2 = lite, 3 = evaluation
    static int gProductType;
    // option bits: 1 = base, 2 = nmv, 4 = snapshot, 8 = aim
    static int gOption;
    // task to run
    static int gInstallTask;

    /// <summary>
    /// Returns 0 when no arguments or nothing recognized. Returns 1 only when a base post-install,
    /// pre-uninstall or post-upgrade to normal task fails. Tasks 8 and 9 pass back their own result.
    /// </summary>
    public static int Main(string[] args)
    {
      // The fields are static, so they are reset here so that a run does not depend on values left
      // by an earlier call.
      gProductType = 0;
      gOption = 0;
      gInstallTask = 0;

      if (args.Length == 0)
      {
        return 0;
      }

      // Words are matched one by one in any order. A later product or task word replaces an
      // earlier one, while option words add bits; for example "base snapshot postinstall
      // sanmelody" gives option 5, task 2 and product type 1.
      for (int i = 0; i < args.Length; i++)
      {
        ParseCommandlineArgs(args[i]);
      }

      // Only reached with nothing set when every word was unrecognized.
      if (gProductType == 0 && gOption == 0 && gInstallTask == 0)
      {
        return 0;
      }

      // base product
      if ((gOption & 1) == 1)
      {
        InstallTaskSM sm = new InstallTaskSM();
        // Normal and evaluation products both pass false and lite passes true. With no product
        // word the method returns 0 at once, so no other option runs either.
        if (gProductType == 1 || gProductType == 3)
        {
          sm.SetProductType(false);
        }
        else if (gProductType == 2)
        {
          sm.SetProductType(true);
        }
        else
        {
          return 0;
        }

        // Tasks 1 to 7 break and let the other selected options run the same task number, and a
        // failing task 2, 3 or 6 returns 1 before they do. Tasks 8 to 14 return straight away. Any
        // other task number falls through unchanged.
        switch (gInstallTask)
        {
          case 1:
            sm.PreInstallTask();
            break;
          case 2:
            if (sm.PostInstallTask() != 0)
            {
              return 1;
            }
            break;
          case 3:
            if (sm.PreUninstallTask() != 0)
            {
              return 1;
            }
            break;
          case 4:
            sm.PostUninstallTask();
            break;
          case 5:
            sm.PreUpgradeToLite();
            break;
          case 6:
            if (sm.PostUpgradeToNormal() != 0)
            {
              return 1;
            }
            break;
          case 7:
            sm.PostRebootTasks();
            break;
          case 8:
            // The last word of the whole command line is passed, whatever it is; when nothing
            // follows the task word, that is the task word itself.
            return sm.PreInstallResolveiSNSConfig(args[args.Length - 1]);
          case 9:
            return sm.PreInstallCheckSessionName();
          case 10:
            sm.PreInstallDeleteDcsApp();
            return 0;
          case 11:
            sm.PreUpgradeMoveReg();
            return 0;
          case 12:
            int timeout;
            // A number can only come as a fourth word, since base, a product word and the task
            // word are already needed to get here; "base sanmelody iscsitimeout 60" gives 60.
            if (args.Length < 4)
            {
              timeout = 30;
            }
            else
            {
              // Words come in any order, so the number is the word that reads as one; with none,
              // the default of 30 stays.
              timeout = 30;
              // Every word that parses as an integer overwrites the value, so the last numeric
              // word wins, and negative numbers are taken as they are.
              foreach (string arg in args)
              {
                int number;
                if (Int32.TryParse(arg, out number))
                {
                  timeout = number;
                }
              }
            }
            sm.BasicSetWINISCSIRegValue(timeout);
            return 0;
          case 13:
            sm.PostUpgrade200();
            return 0;
          case 14:
            sm.PostUpgradeLoadPerfCounter();
            return 0;
        }
      }

      // nmv option
      if ((gOption & 2) == 2)
      {
        // Only tasks 1 to 4 are handled for nmv, so postreboot does nothing here.
        InstallTasksNMV nmv = new InstallTasksNMV();
        if (gInstallTask == 1)
        {
          nmv.PreInstallTask();
        }
        else if (gInstallTask == 2)
        {
          nmv.PostInstallTask();
        }
        else if (gInstallTask == 3)
        {
          nmv.PreUninstallTask();
        }
        else if (gInstallTask == 4)
        {
          nmv.PostUninstallTask();
        }
      }

      // snapshot option
      if ((gOption & 4) == 4)
      {
        // Snapshot and aim handle tasks 1 to 4 and also the postreboot task 7.
        InstallTasksSnapshot snapshot = new InstallTasksSnapshot();
        if (gInstallTask == 1)
        {
          snapshot.PreInstallTask();
        }
        else if (gInstallTask == 2)
        {
          snapshot.PostInstallTask();
        }
        else if (gInstallTask == 3)
        {
          snapshot.PreUninstallTask();
        }
        else if (gInstallTask == 4)
        {
          snapshot.PostUninstallTask();
        }
        else if (gInstallTask == 7)
        {
          snapshot.PostRebootTasks();
        }
      }

      // aim option
      if ((gOption & 8) == 8)
      {
        InstallTasksAIM aim = new InstallTasksAIM();
        if (gInstallTask == 1)
        {
          aim.PreInstallTask();
        }
        else if (gInstallTask == 2)
        {
          aim.PostInstallTask();
        }
        else if (gInstallTask == 3)
        {
          aim.PreUninstallTask();
        }
        else if (gInstallTask == 4)
        {
          aim.PostUninstallTask();
        }
        else if (gInstallTask == 7)
        {
          aim.PostRebootTasks();
        }
      }

      // Results of the nmv, snapshot and aim tasks are not read, so 0 is returned once they have
      // run.
      return 0;
    }

    /// <summary>
    /// Passing true makes each comparison ignore case, so "BASE" matches "base". The method returns
    /// 0 for every word, and an unknown word leaves all three fields as they were.
    /// </summary>
    public static int ParseCommandlineArgs(string inString)
    {
      if (string.Compare(inString, "sanmelody", true) == 0)
      {
        gProductType = 1;
        return 0;
      }
      if (string.Compare(inString, "sanmelodylite", true) == 0)
      {
        gProductType = 2;
        return 0;
      }
      if (string.Compare(inString, "sanmelodyeval", true) == 0)
      {
        gProductType = 3;
        return 0;
      }
      if (string.Compare(inString, "base", true) == 0)
      {
        gOption = gOption | 1;
        return 0;
      }
      if (string.Compare(inString, "nmv", true) == 0)
      {
        gOption = gOption | 2;
        return 0;
      }
      if (string.Compare(inString, "snapshot", true) == 0)
      {
        gOption = gOption | 4;
        return 0;
      }
      if (string.Compare(inString, "aim", true) == 0)
      {
        gOption = gOption | 8;
        return 0;
      }
      if (string.Compare(inString, "preinstall", true) == 0)
      {
        gInstallTask = 1;
        return 0;
      }
      if (string.Compare(inString, "postinstall", true) == 0)
      {
        gInstallTask = 2;
        return 0;
      }
      if (string.Compare(inString, "preuninstall", true) == 0)
      {
        gInstallTask = 3;
        return 0;
      }
      if (string.Compare(inString, "postuninstall", true) == 0)
      {
        gInstallTask = 4;
        return 0;
      }
      if (string.Compare(inString, "preupgradetolite", true) == 0)
      {
        gInstallTask = 5;
        return 0;
      }
      if (string.Compare(inString, "postupgradetonormal", true) == 0)
      {
        gInstallTask = 6;
        return 0;
      }
      if (string.Compare(inString, "postreboot", true) == 0)
      {
        gInstallTask = 7;
        return 0;
      }
      if (string.Compare(inString, "preisnsconfig", true) == 0)
      {
        gInstallTask = 8;
        return 0;
      }
      if (string.Compare(inString, "prechecksession", true) == 0)
      {
        gInstallTask = 9;
        return 0;
      }
      if (string.Compare(inString, "predeletedcsapp", true) == 0)
      {
        gInstallTask = 10;
        return 0;
      }
      if (string.Compare(inString, "preupgrademovereg", true) == 0)
      {
        gInstallTask = 11;
        return 0;
      }
      if (string.Compare(inString, "iscsitimeout", true) == 0)
      {
        gInstallTask = 12;
        return 0;
      }
      if (string.Compare(inString, "postinstallupdate200", true) == 0)
      {
        gInstallTask = 13;
        return 0;
      }
      if (string.Compare(inString, "loadperfcounter", true) == 0)
      {
        gInstallTask = 14;
        return 0;
      }
      return 0;
    }
  }
}
