using System.Collections.Generic;
using System.Linq;

namespace Engine
{
	/// <summary>
	/// A multi-machine: several single-line machines played together at one bet. Read with Newtonsoft
	/// from the resource "&lt;machine&gt;Config":
	/// <code>{ "Name": "TripleSevens", "MachineLayout": [ [ "LuckyLine", "LuckyLine", "LuckyLine" ] ] }</code>
	/// MachineLayout holds rows of machine names, left to right; each name is the single-line machine
	/// whose config is the resource "&lt;name&gt;_config_new".
	/// </summary>
	public class MultiMachineConfig
	{
		public MultiMachineConfig()
		{
			MachineLayout = new List<List<string>>();
		}

		public string Name { get; set; }

		public List<List<string>> MachineLayout { get; set; }

		/// <summary>The names of the machines the layout holds, each once, in layout order.</summary>
		public string[] GetMachineNames()
		{
			if (MachineLayout == null)
			{
				return new string[0];
			}
			return MachineLayout.Where(row => row != null).SelectMany(row => row).Where(name => !string.IsNullOrEmpty(name)).Distinct().ToArray();
		}
	}
}
