using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace Engine
{
	/// <summary>
	/// The prepared results a managed machine draws from, read from the machine's "Results" file:
	/// <code>
	/// &lt;Results&gt;
	///   &lt;Result Stops="4,17,9" Weight="3" /&gt;
	/// &lt;/Results&gt;
	/// </code>
	/// </summary>
	public class MachineResultCollection
	{
		public MachineResultCollection()
		{
			Results = new List<MachineResult>();
		}

		public List<MachineResult> Results { get; private set; }

		public void ReadFromFile(Stream stream)
		{
			XElement root = XDocument.Load(stream).Root;
			foreach (XElement element in root.Elements("Result"))
			{
				MachineResult result = new MachineResult();
				string stops = (string)element.Attribute("Stops") ?? element.Value;
				foreach (string stop in stops.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					result.Stops.Add(int.Parse(stop.Trim(), CultureInfo.InvariantCulture));
				}
				result.Weight = (double?)element.Attribute("Weight") ?? 1;
				if (result.Stops.Count > 0 && result.Weight > 0)
				{
					Results.Add(result);
				}
			}
		}

		/// <summary>The result whose weight range holds the roll, a number in [0, 1); null when there are none.</summary>
		public MachineResult Pick(double roll)
		{
			double total = 0;
			foreach (MachineResult result in Results)
			{
				total += result.Weight;
			}
			if (total <= 0)
			{
				return null;
			}

			double target = roll * total;
			double sum = 0;
			foreach (MachineResult result in Results)
			{
				sum += result.Weight;
				if (target < sum)
				{
					return result;
				}
			}
			return Results[Results.Count - 1];
		}
	}
}
