// Starts the game as the player does, in a fresh data folder, and feeds it commands.
using System;
using System.IO;
using Multispin.Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Multispin.Tests
{
	public sealed class Game
	{
		public string DataFolder { get; private set; }

		public Game(string dataFolder = null)
		{
			DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "multispin-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataFolder);
			Environment.SetEnvironmentVariable("MULTISPIN_DATA", DataFolder);
			PlayerLoop.Reset();
			Program.Start();
		}

		/// <summary>Runs player commands (one a line) and returns what the player printed; 'quit' quits.</summary>
		public string Do(string commands)
		{
			StringWriter output = new StringWriter();
			Program.Run(new StringReader(commands), output, false);
			return output.ToString();
		}
	}
}
