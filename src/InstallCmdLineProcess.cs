using System;
using System.Diagnostics;

namespace InstallTasks
{
  // Command line wrapper
  public class InstallCmdLineProcess
  {
  protected Process m_pro;

    // Constructor

    public InstallCmdLineProcess()
    {
      m_pro = new Process();
      // Only CreateNoWindow is set here; call SetCommandNoWindow(true) to also turn off
      // UseShellExecute and hide the window.
      m_pro.StartInfo.CreateNoWindow = true;    // the console window is hidden
    }

    public void Close()
    {
      if(m_pro != null)
      {
        m_pro.Close();
      }
    }

    public int SetCommandName(string inCmdName)
    {
      if(m_pro == null)
      {
        return -1;
      }
      m_pro.StartInfo.FileName = inCmdName;
      return 0;
    }

    public int SetCommandArgument(string inCmdArgument)
    {
      if(m_pro == null)
      {
        return -1;
      }
      m_pro.StartInfo.Arguments = inCmdArgument;
      return 0;
    }

    public int SetCommandNoWindow(Boolean inNoWindow)
    {
      if(m_pro == null)
      {
        return -1;
      }

      m_pro.StartInfo.CreateNoWindow = inNoWindow;
      // Passing false leaves UseShellExecute and WindowStyle as a previous true call set them.
      if(inNoWindow == true)
      {
        // If create no window is true, then hidden is true
        // Set UseShellExecute to false and WindosStyle to Hidden
        m_pro.StartInfo.UseShellExecute = false;
        m_pro.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
      }

      return 0;
    }

    /// <summary>
    /// The timeout is in milliseconds. With zero or less, it returns true right after starting
    /// without waiting. True never means the exit code was 0.
    /// </summary>
    public Boolean StartCmd(Int32 inTimeout, ref string outMsg)
    {
      if(m_pro == null)
      {
        outMsg = "NULL parameter";
        return false;
      }

      // 0=: set error message
      if(m_pro.StartInfo.FileName == null || m_pro.StartInfo.FileName.Trim().Length == 0)
      {
        outMsg = "Empty command name";
        return false;
      }

      try
      {
        // 1= start the process
        m_pro.Start();

        // 2= wait for some time if needed
        if(m_pro.HasExited == false && inTimeout > 0)
        {
          // False here leaves the process running; it is not killed.
          if(m_pro.WaitForExit(inTimeout) == true)
          {
            // 3= process exited successfully
            return true;
          }
          else
          {
            // 4= process did not exit
            outMsg = "Timeout";
            return false;
          }
        }
      }

      // 5= failure starting and running process
      catch(Exception e)
      {
        outMsg = e.Message;
        return false;
      }

      return true;
    }

    /// <summary>
    /// Returns true when no matching process is found, or when every match has exited after being
    /// killed, whatever its exit code. Stops at the first process that times out, so later matches
    /// are left alone.
    /// </summary>
    public Boolean AbortCmd(Int32 inTimeout, ref string outMsg)
    {
      if(m_pro == null)
      {
        outMsg = "NULL parameter";
        return false;
      }

      // 0=: set error message
      if(m_pro.StartInfo.FileName == null || m_pro.StartInfo.FileName.Trim().Length == 0)
      {
        outMsg = "Empty command name";
        return false;
      }

      try
      {
        // 1= Find the running processes, by the file name without its folder and extension
        Process[] processes = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(m_pro.StartInfo.FileName));
        Int32 nProcesses = processes.GetLength(0);
        if(nProcesses == 0)
        {
          return true;
        }

        Int32 i;
        for(i = 0; i < nProcesses; i++)
        {
          Process pro = processes[i];
          // 3= Kill the process
          pro.Kill();

          // 4= wait for some time if needed
          if(pro.HasExited == false && inTimeout > 0)
          {
            if(pro.WaitForExit(inTimeout) == true)
            {
              // 5= the killed process has exited
              continue;
            }
            else
            {
              // 4= process did not exit
              outMsg = "Timeout";
              return false;
            }
          }
        }

      }

      // 5= failure finding or killing process
      catch(Exception e)
      {
        outMsg = e.Message;
        return false;
      }

      return true;
    }

    /// <summary>
    /// True when the current process runs in session 0, the session of the services.
    /// </summary>
    public Boolean VerifyCurrentProcessSessionID()
    {
      return Process.GetCurrentProcess().SessionId == 0;
    }

  }
}
