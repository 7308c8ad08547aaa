using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Engine
{
	// A server-side patch to one player (or a reward link), XML:
	// <UserMod Version="3" Message="...">
	//   <Absolute Name="Credits" Count="5000" />   sets the resource
	//   <Delta Name="FreeSpin" Count="5" />        adds to the resource
	//   <Experiment Name="..." Value="1" />        experiment override
	// </UserMod>
	// A version is applied to a player at most once.
	public class UserMod
	{
		public UserMod(Stream stream)
		{
			XElement root = XDocument.Load(stream).Root;

			Version = (int?)root.Attribute("Version") ?? 0;
			Message = (string)root.Attribute("Message");
			Absolutes = root.Elements("Absolute").Select(ParseResource).ToList();
			Deltas = root.Elements("Delta").Select(ParseResource).ToList();
			Experiments = root.Elements("Experiment").Select(e => new Experiment
			{
				Name = (string)e.Attribute("Name"),
				Type = "NotSplit",
				Value = (int?)e.Attribute("Value") ?? 0
			}).ToList();
		}

		public int Version { get; private set; }
		public string Message { get; private set; }
		public List<Resource> Absolutes { get; private set; }
		public List<Resource> Deltas { get; private set; }
		public IEnumerable<Experiment> Experiments { get; private set; }

		private string AppliedKey
		{
			get { return "UserModApplied_" + Version; }
		}

		/// <summary>Applies the mod unless this version was applied before; true when it was applied now.</summary>
		public bool TryExecuteMod(User user)
		{
			if (user == null || user.GetResource(AppliedKey).Count > 0)
			{
				return false;
			}

			foreach (Resource r in Absolutes)
			{
				user.SetResource(r.Name, r.Count);
			}
			foreach (Resource r in Deltas)
			{
				user.UpdateResource(r);
			}

			user.SetResource(AppliedKey, 1);
			return true;
		}

		private static Resource ParseResource(XElement e)
		{
			return new Resource
			{
				Name = (string)e.Attribute("Name"),
				Count = (double?)e.Attribute("Count") ?? 0
			};
		}
	}
}
