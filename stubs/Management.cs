// Stand-in for WMI's iSCSI initiator provider, compiled in place of System.Management where the OS
// is not Windows (Mono's System.Management throws NotImplementedException). A class's instances
// have the one string property of the iSNS server class, iSNSServerAddress; Put prints the
// instance it creates with its property values.
using System;
using System.Collections.Generic;

namespace System.Management
{
	public enum CimType
	{
		String = 8
	}

	public enum PutType
	{
		None = 0,
		UpdateOnly = 1,
		CreateOnly = 2,
		UpdateOrCreate = 3
	}

	public class ObjectGetOptions
	{
	}

	public class PutOptions
	{
		public PutType Type { get; set; }
	}

	public class PropertyData
	{
		public string Name { get; set; }
		public CimType Type { get; set; }
		public object Value { get; set; }
	}

	public class PropertyDataCollection : List<PropertyData>
	{
	}

	public class ManagementObject
	{
		public string Path { get; set; }
		public PropertyDataCollection Properties { get; } = new PropertyDataCollection();

		public void Put(PutOptions inOptions)
		{
			Console.WriteLine("instance of " + Path);
			foreach (PropertyData property in Properties)
				Console.WriteLine("  " + property.Name + " = \"" + property.Value + "\"");
		}
	}

	public class ManagementClass
	{
		string m_path;

		public ManagementClass(string inScope, string inPath, ObjectGetOptions inOptions)
		{
			m_path = inScope + ":" + inPath;
		}

		public ManagementObject CreateInstance()
		{
			ManagementObject instance = new ManagementObject { Path = m_path };
			instance.Properties.Add(new PropertyData { Name = "iSNSServerAddress", Type = CimType.String });
			return instance;
		}
	}
}
