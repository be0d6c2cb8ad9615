using System;
using System.IO;

namespace InstallTasks
{
  // Installation log
  public class InstallLog
  {

  protected string m_strLogFilename;
  protected StreamWriter m_sw;

    // Constructor

    public InstallLog()
    {
    }

    // Log file name

    public void SetLogFilename(String inLogFilename)
    {
      // Only stores the name; no file is opened or checked here.
      m_strLogFilename = inLogFilename;
    }

    // Every task appends to the same log file; each line is written through at once

    public void OpenStreamWrite()
    {
      m_sw = new StreamWriter(m_strLogFilename, true);
      m_sw.AutoFlush = true;
    }

    // Nothing is written while no log is open

    public void LogMessages(String inMsg)
    {
      if (m_sw != null)
      {
        m_sw.WriteLine(inMsg);
      }
    }

    public void CloseStreamWrite()
    {
      if (m_sw != null)
      {
        m_sw.Close();
        m_sw = null;
      }
    }
  }
}
