using System;
using System.ServiceProcess;

namespace InstallTasks
{
  public class InstallServiceController
  {
    // Protected attributes
    protected ServiceController m_sv;

    // Constructor
    public InstallServiceController()
    {
      m_sv = new ServiceController();
    }

    // Methods

    public int SetComputerName(string inMachineName)
    {
      if (m_sv == null)
        {
        return -1;
        }
      m_sv.MachineName = inMachineName;
      return 0;
    }

    public int SetServiceName(string inSVName)
    {
      if (m_sv == null)
        {
        return -1;
        }
      m_sv.ServiceName = inSVName;
      return 0;
    }

    public void Close()
    {
      if(m_sv != null)
      {
        m_sv.Close();
      }
    }

    /// <summary>
    /// False covers both "not running" and a failed query. outMsg is empty in the first case and
    /// holds the exception text in the second.
    /// </summary>
    public Boolean IsServiceRunning(ref string outMsg)
    {
      if(m_sv == null)
      {
        outMsg = "NULL parameter";
        return false;
      }

      try
      {
        // 1= clear the message
        outMsg = "";

        // 1= update the service status
        m_sv.Refresh();

        // 2= test the service status
        if(m_sv.Status == ServiceControllerStatus.Running)
        {
          return true;
        }
      }

      // 3= failure updating service status
      catch ( Exception e )
      {
        outMsg = e.Message;
      }

      return false;
    }

    /// <summary>
    /// Any state other than Stopped gives false, including StopPending. outMsg stays empty unless
    /// the query throws.
    /// </summary>
    public Boolean IsServiceStopped(ref string outMsg)
    {
      if(m_sv == null)
      {
        outMsg = "NULL parameter";
        return false;
      }

      try
      {
        // 1= clear the message
        outMsg = "";

        // 1= update the service status
        m_sv.Refresh();

        // 2= test the service status
        if(m_sv.Status == ServiceControllerStatus.Stopped)
        {
          return true;
        }
      }

      // 3= failure updating service status
      catch ( Exception e )
      {
        outMsg = e.Message;
      }

      return false;
    }

    /// <summary>
    /// The timeout is in seconds. outMsg holds the exception text when the service cannot be
    /// started or does not reach Running in time.
    /// </summary>
    public Boolean StartService(int inTimeout, ref string outMsg)
    {
      if(m_sv == null)
      {
        outMsg = "NULL parameter";
        return false;
      }

      try
      {
        // 1= clear the message
        outMsg = "";

        // 2= start the service and wait for it to run
        m_sv.Start();
        m_sv.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(inTimeout));
        return true;
      }

      // 3= failure starting the service
      catch ( Exception e )
      {
        outMsg = e.Message;
      }

      return false;
    }

    /// <summary>
    /// The timeout is in seconds. outMsg holds the exception text when the service cannot be
    /// stopped or does not reach Stopped in time.
    /// </summary>
    public Boolean StopService(int inTimeout, ref string outMsg)
    {
      if(m_sv == null)
      {
        outMsg = "NULL parameter";
        return false;
      }

      try
      {
        // 1= clear the message
        outMsg = "";

        // 2= stop the service and wait for it to stop
        m_sv.Stop();
        m_sv.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(inTimeout));
        return true;
      }

      // 3= failure stopping the service
      catch ( Exception e )
      {
        outMsg = e.Message;
      }

      return false;
    }

  }
}
