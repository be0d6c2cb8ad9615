// Stand-in for Windows' service control manager, compiled in place of System.ServiceProcess where
// the OS is not Windows (Mono's ServiceController throws NotImplementedException from every
// member). A service exists when SYSTEM\CurrentControlSet\Services\NAME exists in the registry;
// its state is that key's "Status" string value (Running, Stopped, ...). Start and Stop set it.
using System;
using Microsoft.Win32;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		StartPending = 2,
		StopPending = 3,
		Running = 4,
		ContinuePending = 5,
		PausePending = 6,
		Paused = 7
	}

	public class TimeoutException : SystemException
	{
		public TimeoutException(string inMessage) : base(inMessage)
		{
		}
	}

	public class ServiceController
	{
		public string MachineName { get; set; }
		public string ServiceName { get; set; }

		public ServiceControllerStatus Status
		{
			get
			{
				using (RegistryKey key = OpenServiceKey(false))
				{
					return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), key.GetValue("Status", "Stopped") as String);
				}
			}
		}

		public void Refresh()
		{
		}

		public void Start()
		{
			SetStatus(ServiceControllerStatus.Running);
		}

		public void Stop()
		{
			SetStatus(ServiceControllerStatus.Stopped);
		}

		public void WaitForStatus(ServiceControllerStatus inDesiredStatus, TimeSpan inTimeout)
		{
			if (Status != inDesiredStatus)
				throw new TimeoutException("Time out has expired and the operation has not been completed.");
		}

		public void Close()
		{
		}

		void SetStatus(ServiceControllerStatus inStatus)
		{
			using (RegistryKey key = OpenServiceKey(true))
			{
				key.SetValue("Status", inStatus.ToString());
			}
		}

		RegistryKey OpenServiceKey(bool inWritable)
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + ServiceName, inWritable);
			if (key == null)
				throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '" + (MachineName ?? ".") + "'.");
			return key;
		}
	}
}
