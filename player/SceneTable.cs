// The scenes of the game, as the Unity editor held them: for each scene name that
// Application.LoadLevel uses, its root objects and their components. Scenes are not
// written; the engine stand-in fills every other serialized field as the editor would.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Multispin.Player
{
	public static class SceneTable
	{
		public const string FirstScene = "Persistence";

		// scene name -> root objects: object name, then the class names of its components
		// (or, in place of them, a prefab in src/Resources that the object is an instance of)
		static readonly Dictionary<string, string[][]> scenes = new Dictionary<string, string[][]>
		{
			{ FirstScene, new[]
			{
				new[] { "PersistedLogicManager", "PersistedLogicManager" },
				new[] { "SlotsAudioManager", "SlotsAudioManager" },
				new[] { "PushHandler", "PushHandler" },
				new[] { "DelayedAssetList", "DelayedAssetList" },
				new[] { "ParseInitialize", "DynamicParseInitializeBehaviour" },
				new[] { "AdmobCustomEventListener", "AdmobCustomEventListener" },
				new[] { "PersistenceSceneLogic", "PersistenceSceneLogic" },
			} },
			{ "LobbyLoader", new[]
			{
				new[] { "PreLobbyLogic", "PreLobbyLogic" },
			} },
			{ "Slot", new[]
			{
				new[] { "UI", "SlotUI" },
				new[] { "SlotMachineLoader", "SlotMachineLoader" },
			} },
			{ "MultiSlot", new[]
			{
				new[] { "MultiSlotLoader", "MultiSlotLoader" },
				new[] { "UI", "SlotUI" },
			} },
			{ "SimpleSlot", new[]
			{
				new[] { "UI", "SlotUI" },
				new[] { "SimpleMachine", "SimpleMachine" },
				new[] { "Reels", "SimpleMachineView" },
			} },
		};

		static Assembly game;

		/// <summary>Hands the table to the engine: Application.LoadLevel builds scenes from it.</summary>
		public static void Install()
		{
			game = Assembly.Load("Multispin");
			PlayerLoop.SceneNames = new List<string>(scenes.Keys).ToArray();
			PlayerLoop.SceneLoader = Build;
		}

		/// <summary>Builds the root objects of a scene; the caller holds the build open.</summary>
		static void Build(string scene)
		{
			string[][] roots;
			if (!scenes.TryGetValue(scene, out roots))
			{
				Console.Error.WriteLine("[Player] no scene named " + scene);
				return;
			}
			foreach (string[] root in roots)
			{
				GameObject prefab = game.GetType(root[1]) == null ? Resources.Load<GameObject>(root[1]) : null;
				if (prefab != null)
				{
					UnityEngine.Object.Instantiate(prefab).name = root[0];
					continue;
				}
				List<Type> types = new List<Type>();
				for (int i = 1; i < root.Length; i++)
				{
					Type type = game.GetType(root[i]);
					if (type == null)
					{
						Console.Error.WriteLine("[Player] scene " + scene + ": no class " + root[i] + " in the build");
						continue;
					}
					types.Add(type);
				}
				if (types.Count == 0)
				{
					continue;
				}
				GameObject go = new GameObject(root[0]);
				foreach (Type type in types)
				{
					go.AddComponent(type);
				}
			}
		}
	}
}
