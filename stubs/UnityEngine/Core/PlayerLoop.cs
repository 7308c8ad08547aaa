// Stand-in only: what the Unity player itself does: the live world, the lifecycle calls, the frame loop in simulated
// time, scene loading and scene building. The console player (player/) drives it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		const double Epsilon = 1e-6;

		// Set by the player: builds the root objects of the named scene. Called when a LoadLevel takes effect, after the
		// old scene's objects (except DontDestroyOnLoad ones) are destroyed, inside BeginBuild/EndBuild.
		public static Action<string> SceneLoader;

		// Set by the player: scene names by build index, for LoadLevel(int) and loadedLevelName before any LoadLevel.
		public static string[] SceneNames;

		internal static double time;
		internal static double levelLoadTime;
		internal static float deltaTime = 1f / 60f;
		internal static int frame;
		internal static string levelName;

		static readonly List<GameObject> objects = new List<GameObject>();        // live, in creation order
		static readonly List<Behaviour> behaviours = new List<Behaviour>();       // live, in creation order
		static readonly List<Behaviour> startQueue = new List<Behaviour>();
		static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
		static readonly List<BuildContext> contexts = new List<BuildContext>();
		static readonly List<KeyValuePair<string, AsyncOperation>> additiveLoads = new List<KeyValuePair<string, AsyncOperation>>();
		static string pendingLevel;
		static bool quitSent;

		public static bool QuitRequested { get; internal set; }

		// Live root objects in creation order (the player prints the screen from these).
		public static IEnumerable<GameObject> RootObjects
		{
			get { return objects.FindAll(go => !go.isDestroyed && go.transform.parentTransform == null); }
		}

		internal static bool CreatingLive
		{
			get { return contexts.Count == 0 || !contexts[contexts.Count - 1].template; }
		}

		static float FrameDelta
		{
			get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60); }
		}

		// From here, new GameObjects and components hold back Awake/OnEnable...
		public static void BeginBuild()
		{
			contexts.Add(new BuildContext(false));
		}

		// ...until here: null serialized fields of every component created since BeginBuild get the editor's defaults
		// (see EditorDefaults), then Awake and OnEnable run on them in creation order (active ones only).
		public static void EndBuild()
		{
			BuildContext ctx = contexts.FindLast(c => !c.template);
			if (ctx == null)
			{
				Debug.LogError("PlayerLoop.EndBuild without BeginBuild");
				return;
			}
			EditorDefaults.Fill(ctx.created);
			contexts.Remove(ctx);
			Release(ctx.created);
		}

		internal static void BeginTemplate()
		{
			contexts.Add(new BuildContext(true));
		}

		internal static void EndTemplate()
		{
			BuildContext ctx = contexts[contexts.Count - 1];
			EditorDefaults.Fill(ctx.created);
			contexts.RemoveAt(contexts.Count - 1);
		}

		// Cloning outside a build holds the clone's lifecycle until its fields are copied.
		internal static BuildContext BeginClone()
		{
			if (contexts.Count > 0 && !contexts[contexts.Count - 1].template)
			{
				return null;
			}
			BuildContext ctx = new BuildContext(false);
			contexts.Add(ctx);
			return ctx;
		}

		internal static void EndClone(BuildContext ctx)
		{
			if (ctx != null)
			{
				contexts.Remove(ctx);
				Release(ctx.created);
			}
		}

		static void Release(List<Component> created)
		{
			foreach (Component c in created)
			{
				if (c is Behaviour)
				{
					((Behaviour)c).held = false;
				}
			}
			foreach (Component c in created.ToArray())
			{
				if (c is Behaviour)
				{
					Activate((Behaviour)c);
				}
			}
		}

		// Stand-in only: the editor wiring of a tk2dUIItem's message target (a public handler no code subscribes):
		// clicking the item on 'button' calls 'method' on 'target'. The wiring is cloned with the objects.
		public static void WireClick(GameObject button, Component target, string method)
		{
			if (button.GetComponent<tk2dUIItem>() == null)
			{
				button.AddComponent<tk2dUIItem>();
			}
			ClickBinding binding = button.AddComponent<ClickBinding>();
			binding.target = target;
			binding.method = method;
		}

		// Runs one frame: Start for new behaviours, FixedUpdate, Update, coroutines, LateUpdate, due Invokes,
		// end-of-frame coroutines, deferred destroys, then a requested level load.
		public static void Frame()
		{
			WWW.WaitForPending();
			frame++;
			deltaTime = FrameDelta;
			time += deltaTime;
			WWW.ReceiveAll(deltaTime);
			RunStarts();
			CallEach(b => b.fixedUpdate);
			Scheduler.ResumeAfterFixedUpdate();
			CallEach(b => b.update);
			Scheduler.ResumeAfterUpdate();
			CallEach(b => b.lateUpdate);
			Scheduler.RunInvokes();
			Scheduler.ResumeAtEndOfFrame();
			ProcessDestroys();
			ProcessLevelLoads();
			objects.RemoveAll(go => go.isDestroyed);
			behaviours.RemoveAll(b => b.isDestroyed);
		}

		// Runs frames for that much simulated time (stops early once the game asked to quit).
		// Frames are paced to the wall clock, as on a device: the game also waits on DateTime.Now.
		public static void Run(double seconds)
		{
			double start = time;
			double end = time + seconds;
			System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
			while (!QuitRequested && time + FrameDelta / 2 <= end)
			{
				Frame();
				double ahead = (time - start) - clock.Elapsed.TotalSeconds;
				if (ahead > 0.001)
				{
					System.Threading.Thread.Sleep(TimeSpan.FromSeconds(ahead));
				}
			}
		}

		// OnApplicationQuit to every live behaviour, once.
		public static void Quit()
		{
			if (quitSent)
			{
				return;
			}
			quitSent = true;
			foreach (Behaviour b in behaviours.ToArray())
			{
				if (!b.isDestroyed && b.awoken && b.methods.OnApplicationQuit != null)
				{
					ScriptMethods.Invoke(b, b.methods.OnApplicationQuit);
				}
			}
		}

		internal static void RequestQuit()
		{
			QuitRequested = true;
			Quit();
		}

		// Stand-in only: the application goes to the background (true) or comes back (false): OnApplicationPause.
		public static void Pause(bool paused)
		{
			foreach (Behaviour b in behaviours.ToArray())
			{
				if (!b.isDestroyed && b.awoken && b.methods.OnApplicationPause != null)
				{
					ScriptMethods.Invoke(b, b.methods.OnApplicationPause, paused);
				}
			}
		}

		// Destroys everything (OnDisable/OnDestroy as usual) and clears time and state; SceneLoader and SceneNames stay.
		public static void Reset()
		{
			contexts.Clear();
			for (int pass = 0; pass < 10 && objects.Exists(go => !go.isDestroyed); pass++)
			{
				foreach (GameObject go in objects.ToArray())
				{
					DestroyTree(go.transform.Root.gameObject);
				}
			}
			objects.Clear();
			behaviours.Clear();
			startQueue.Clear();
			destroyQueue.Clear();
			additiveLoads.Clear();
			Scheduler.Clear();
			Resources.ClearCache();
			WWW.ForgetPending();
			pendingLevel = null;
			levelName = null;
			quitSent = false;
			QuitRequested = false;
			time = levelLoadTime = 0;
			frame = 0;
			deltaTime = 1f / 60f;
			Application.targetFrameRate = -1;
		}

		internal static void Register(GameObject go)
		{
			if (go.live)
			{
				objects.Add(go);
			}
		}

		internal static void Register(Component c)
		{
			BuildContext ctx = contexts.Count > 0 ? contexts[contexts.Count - 1] : null;
			if (ctx != null)
			{
				ctx.created.Add(c);
			}
			Behaviour b = c as Behaviour;
			if (b == null || !c.gameObject.live)
			{
				return;
			}
			b.methods = ScriptMethods.Of(b.GetType());
			b.update = ScriptMethods.Bind(b, b.methods.Update);
			b.lateUpdate = ScriptMethods.Bind(b, b.methods.LateUpdate);
			b.fixedUpdate = ScriptMethods.Bind(b, b.methods.FixedUpdate);
			behaviours.Add(b);
			if (ctx != null && !ctx.template)
			{
				b.held = true;
			}
			else
			{
				Activate(b);
			}
		}

		internal static IEnumerable<GameObject> LiveObjects()
		{
			return objects.FindAll(go => !go.isDestroyed);
		}

		// Components of that type on live active objects, in creation order.
		internal static IEnumerable<Object> FindLive(Type type)
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.isDestroyed && go.activeCached)
				{
					foreach (Component c in go.components.ToArray())
					{
						if (type.IsInstanceOfType(c) && !c.isDestroyed)
						{
							yield return c;
						}
					}
				}
			}
		}

		// Awake if never awoken, then OnEnable if enabled, for a behaviour on an active object.
		static void Activate(Behaviour b)
		{
			if (b.held || b.isDestroyed || !b.gameObject.activeCached)
			{
				return;
			}
			if (!b.awoken)
			{
				b.awoken = true;
				if (b.methods.Awake != null)
				{
					ScriptMethods.Invoke(b, b.methods.Awake);
				}
				if (b.isDestroyed || !b.gameObject.activeCached)
				{
					return;
				}
			}
			Enable(b);
		}

		static void Enable(Behaviour b)
		{
			if (b.isEnabled && !b.enabledState)
			{
				b.enabledState = true;
				if (!b.started)
				{
					startQueue.Add(b);
				}
				if (b.methods.OnEnable != null)
				{
					ScriptMethods.Invoke(b, b.methods.OnEnable);
				}
			}
		}

		static void Disable(Behaviour b)
		{
			if (b.enabledState)
			{
				b.enabledState = false;
				if (b.methods.OnDisable != null)
				{
					ScriptMethods.Invoke(b, b.methods.OnDisable);
				}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b.held || !b.awoken || b.isDestroyed || !b.gameObject.activeCached)
			{
				return;
			}
			if (b.isEnabled)
			{
				Enable(b);
			}
			else
			{
				Disable(b);
			}
		}

		// After SetActive or SetParent: objects whose activeInHierarchy changed get Awake/OnEnable or OnDisable
		// (and lose their coroutines, as in Unity).
		internal static void RefreshActive(GameObject go)
		{
			Transform parent = go.transform.parentTransform;
			List<GameObject> changed = new List<GameObject>();
			Propagate(go, parent == null || parent.gameObject.activeCached, changed);
			foreach (GameObject g in changed)
			{
				foreach (Component c in g.components.ToArray())
				{
					Behaviour b = c as Behaviour;
					if (b == null || b.held)
					{
						continue;
					}
					if (g.activeCached)
					{
						Activate(b);
					}
					else if (!c.isDestroyed)
					{
						Disable(b);
						if (b is MonoBehaviour)
						{
							Scheduler.StopAll((MonoBehaviour)b);
						}
					}
				}
			}
		}

		static void Propagate(GameObject go, bool parentActive, List<GameObject> changed)
		{
			bool now = go.live && !go.isDestroyed && go.activeSelf && parentActive;
			if (now == go.activeCached)
			{
				return;
			}
			go.activeCached = now;
			changed.Add(go);
			foreach (Transform child in go.transform.children.ToArray())
			{
				Propagate(child.gameObject, now, changed);
			}
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 100 && startQueue.Count > 0; pass++)
			{
				Behaviour[] batch = startQueue.ToArray();
				startQueue.Clear();
				foreach (Behaviour b in batch)
				{
					if (b.started || !b.enabledState || b.isDestroyed)
					{
						continue;
					}
					b.started = true;
					if (b.methods.Start != null)
					{
						IEnumerator routine = ScriptMethods.Invoke(b, b.methods.Start) as IEnumerator;
						if (routine != null && b is MonoBehaviour)
						{
							Scheduler.Start((MonoBehaviour)b, routine, null);
						}
					}
				}
			}
		}

		static void CallEach(Func<Behaviour, Action> method)
		{
			foreach (Behaviour b in behaviours.ToArray())
			{
				Action call = method(b);
				if (call != null && b.started && b.enabledState && !b.isDestroyed)
				{
					try
					{
						call();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			destroyQueue.Add(new KeyValuePair<Object, double>(obj, time + delay));
		}

		static void ProcessDestroys()
		{
			for (int pass = 0; pass < 100; pass++)
			{
				List<KeyValuePair<Object, double>> due = destroyQueue.FindAll(d => d.Value <= time + Epsilon);
				if (due.Count == 0)
				{
					return;
				}
				destroyQueue.RemoveAll(d => d.Value <= time + Epsilon);
				foreach (KeyValuePair<Object, double> d in due)
				{
					DestroyNow(d.Key);
				}
			}
		}

		static void DestroyNow(Object obj)
		{
			if (obj.isDestroyed)
			{
				return;
			}
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if (go != null && !go.live)
			{
				Debug.LogError("Destroying assets is not permitted to avoid data loss (" + go.name + ")");
			}
			else if (go != null)
			{
				DestroyTree(go);
			}
			else if (obj is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + component.name + "'. Destroy the game object instead.");
			}
			else if (component != null)
			{
				Behaviour b = component as Behaviour;
				if (b != null)
				{
					Disable(b);
					if (b.awoken && b.methods != null && b.methods.OnDestroy != null)
					{
						ScriptMethods.Invoke(b, b.methods.OnDestroy);
					}
				}
				Forget(component);
				component.gameObject.components.Remove(component);
			}
			else
			{
				obj.isDestroyed = true;
			}
		}

		// OnDisable, then OnDestroy, over the whole tree; then it is gone.
		static void DestroyTree(GameObject root)
		{
			if (root.isDestroyed)
			{
				return;
			}
			List<GameObject> tree = new List<GameObject>();
			Collect(root, tree);
			foreach (GameObject g in tree)
			{
				g.activeCached = false;
				foreach (Component c in g.components.ToArray())
				{
					if (c is Behaviour)
					{
						Disable((Behaviour)c);
						if (c is MonoBehaviour)
						{
							Scheduler.StopAll((MonoBehaviour)c);
						}
					}
				}
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.components.ToArray())
				{
					Behaviour b = c as Behaviour;
					if (b != null && b.awoken && b.methods.OnDestroy != null)
					{
						ScriptMethods.Invoke(b, b.methods.OnDestroy);
					}
				}
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.components)
				{
					Forget(c);
				}
				g.isDestroyed = true;
			}
			if (root.transform.parentTransform != null)
			{
				root.transform.parentTransform.children.Remove(root.transform);
			}
		}

		static void Collect(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.transform.children)
			{
				Collect(child.gameObject, tree);
			}
		}

		static void Forget(Component c)
		{
			c.isDestroyed = true;
			if (c is MonoBehaviour)
			{
				Scheduler.StopAll((MonoBehaviour)c);
				Scheduler.CancelInvokes((MonoBehaviour)c, null);
			}
		}

		internal static void RequestLevel(string name)
		{
			pendingLevel = name;
		}

		internal static AsyncOperation RequestAdditiveLevel(string name)
		{
			AsyncOperation op = new AsyncOperation();
			additiveLoads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
			return op;
		}

		internal static string SceneName(int index)
		{
			if (SceneNames == null || index < 0 || index >= SceneNames.Length)
			{
				Debug.LogError("No scene with build index " + index);
				return null;
			}
			return SceneNames[index];
		}

		static void ProcessLevelLoads()
		{
			if (pendingLevel != null)
			{
				string name = pendingLevel;
				pendingLevel = null;
				foreach (GameObject root in RootObjects)
				{
					if (!root.dontDestroyOnLoad)
					{
						DestroyTree(root);
					}
				}
				levelName = name;
				levelLoadTime = time;
				BuildScene(name);
				int index = SceneNames == null ? -1 : Array.IndexOf(SceneNames, name);
				foreach (Behaviour b in behaviours.ToArray())
				{
					if (!b.isDestroyed && b.awoken && b.methods.OnLevelWasLoaded != null)
					{
						ScriptMethods.Invoke(b, b.methods.OnLevelWasLoaded, index);
					}
				}
			}
			foreach (KeyValuePair<string, AsyncOperation> load in additiveLoads.ToArray())
			{
				additiveLoads.Remove(load);
				BuildScene(load.Key);
				load.Value.done = true;
			}
		}

		static void BuildScene(string name)
		{
			if (SceneLoader == null)
			{
				Debug.LogError("No scene loader: cannot load scene " + name);
				return;
			}
			BeginBuild();
			try
			{
				SceneLoader(name);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				EndBuild();
			}
		}
	}
}
