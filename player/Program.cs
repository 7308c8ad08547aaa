// The start: does the Unity player's part. Builds the first scene, runs the player loop and
// reads commands from standard input, one a line (see README.md). The screen goes to
// standard output; Debug.Log goes to standard error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Multispin.Player
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Start();
			Run(Console.In, Console.Out);
			return 0;
		}

		/// <summary>Loads the first scene, as the Unity player does at launch.</summary>
		public static void Start()
		{
			SceneTable.Install();
			Application.LoadLevel(SceneTable.FirstScene);
			PlayerLoop.Frame();
		}

		/// <summary>Runs commands until 'quit', the end of input (which quits too, unless told to go on) or the game quits.</summary>
		public static void Run(TextReader input, TextWriter output, bool quitAtEnd = true)
		{
			bool quit = quitAtEnd;
			string line;
			while (!PlayerLoop.QuitRequested && (line = input.ReadLine()) != null)
			{
				string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
				{
					continue;
				}
				if (words[0] == "quit")
				{
					quit = true;
					break;
				}
				string said = Do(words);
				if (said != null)
				{
					output.WriteLine(said);
					output.Flush();
				}
			}
			if (quit && !PlayerLoop.QuitRequested)
			{
				PlayerLoop.Quit();
			}
		}

		static string Do(string[] words)
		{
			switch (words[0])
			{
				case "wait":
					PlayerLoop.Run(Seconds(words, 1));
					return null;
				case "screen":
					return Screen.Print();
				case "click":
				{
					tk2dUIItem item = Find<tk2dUIItem>(words, 2);
					if (item == null)
					{
						return "no button " + string.Join(" ", words, 1, words.Length - 1);
					}
					Touch(item.SimulateClick);
					PlayerLoop.Frame();
					return "clicked " + item.name;
				}
				case "hold":
				{
					tk2dUIItem item = Find<tk2dUIItem>(words, 0);
					if (item == null)
					{
						return "no button " + (words.Length > 1 ? words[1] : "");
					}
					Touch(item.SimulateDown);
					PlayerLoop.Run(Seconds(words, 2));
					Touch(() => item.SimulateRelease(true));
					PlayerLoop.Frame();
					return "held " + item.name;
				}
				case "type":
				{
					tk2dUITextInput input = Find<tk2dUITextInput>(words, 0);
					if (input == null)
					{
						return "no text field " + (words.Length > 1 ? words[1] : "");
					}
					string text = string.Join(" ", words, 2, words.Length - 2);
					Touch(() => input.SimulateTyping(text));
					PlayerLoop.Frame();
					return "typed " + input.name;
				}
				default:
					return "unknown command " + words[0] + " (wait S, click NAME [N], hold NAME S, type NAME TEXT, screen, quit)";
			}
		}

		static double Seconds(string[] words, int index)
		{
			double seconds;
			if (words.Length <= index || !double.TryParse(words[index], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
			{
				return 0;
			}
			return seconds;
		}

		/// <summary>Raises a touch or keyboard event; an exception from the game's handler is logged and play goes on, as in the Unity player.</summary>
		static void Touch(Action touch)
		{
			try
			{
				touch();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>The Nth (default first; N read from words[index] where index > 0) active, enabled button or text field whose object is named words[1].</summary>
		static T Find<T>(string[] words, int index) where T : Behaviour
		{
			if (words.Length < 2)
			{
				return null;
			}
			int n = 1;
			if (index > 0 && words.Length > index)
			{
				int.TryParse(words[index], out n);
			}
			List<T> found = new List<T>();
			foreach (GameObject root in PlayerLoop.RootObjects)
			{
				Collect(root, words[1], found);
			}
			return n >= 1 && n <= found.Count ? found[n - 1] : null;
		}

		static void Collect<T>(GameObject go, string name, List<T> found) where T : Behaviour
		{
			if (!go.activeSelf)
			{
				return;
			}
			T item = go.GetComponent<T>();
			if (item != null && item.enabled && go.name == name)
			{
				found.Add(item);
			}
			for (int i = 0; i < go.transform.childCount; i++)
			{
				Collect(go.transform.GetChild(i).gameObject, name, found);
			}
		}
	}
}
