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
  }
}
