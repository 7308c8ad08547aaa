using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene-independent helper that runs coroutines for plain classes and executes actions
/// queued from other threads (Parse tasks, socket callbacks) on the main thread.
/// </summary>
public class UnityRunner : MonoBehaviour
{
	private static UnityRunner instance;

	private readonly Queue<Action> queuedActions = new Queue<Action>();
	private readonly List<Action> actionsToRun = new List<Action>();

	#region Singleton

	public static UnityRunner Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<UnityRunner>();

				if (instance == null)
				{
					instance = new GameObject("UnityRunner").AddComponent<UnityRunner>();
				}
			}

			return instance;
		}
	}

	#endregion Singleton

	#region Lifecycle

	private void Awake()
	{
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}

		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	private void Update()
	{
		RunQueuedActions();

		if (UserManager.Instance.User != null)
		{
			UserManager.Instance.CheckAndRunDelayedActions();
		}
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	#endregion Lifecycle

	#region Main thread queue

	/// <summary>
	/// Queues an action to run on the main thread during the next Update. Safe to call from any thread.
	/// </summary>
	public void QueueAction(Action action)
	{
		if (action == null)
		{
			return;
		}

		lock (queuedActions)
		{
			queuedActions.Enqueue(action);
		}
	}

	private void RunQueuedActions()
	{
		lock (queuedActions)
		{
			while (queuedActions.Count > 0)
			{
				actionsToRun.Add(queuedActions.Dequeue());
			}
		}

		// Run outside the lock so an action may queue further actions (they run next frame)
		foreach (Action action in actionsToRun)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogError("UnityRunner: queued action failed: " + e);
			}
		}

		actionsToRun.Clear();
	}

	#endregion Main thread queue
}
