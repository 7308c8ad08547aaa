/*
 * Runs machine operations as coroutines in priority groups, one foreground group at a time. Append
 * adds an operation to the current priority group, Push starts a new group, and Insert places it
 * at a given priority. Execute takes the leading operations that share the first one's priority,
 * plus any background ones among them, and starts them on UnityRunner. When the last foreground
 * operation completes, OnOperationComplete either raises OnQueueEmpty or calls Execute for the
 * next group. Background operations never block later groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Engine;
using Engine.Config;

public class MachineOperationQueue
{
	/// <summary>
	/// Waiting operations, kept in ascending Priority order by Insert's sort.
	/// </summary>
	private List<MachineOperation> Queue = new List<MachineOperation>();
	/// <summary>
	/// The foreground operations now running; Execute starts nothing new while this is non-empty.
	/// </summary>
	private List<MachineOperation> Active = new List<MachineOperation>();
	private List<MachineOperation> Background = new List<MachineOperation>();

	public MachineOperationQueue()
	{
		// The first 8 hex digits of a fresh GUID, used only to tell queues apart in debug logs.
		DebugId = Guid.NewGuid().ToString("N").Substring(0, 8);
	}

	public Action OnQueueEmpty { get; set; }

	public bool DebugEnabled { get; set; }

	private string DebugId { get; set; }

	/// <summary>
	/// Background operations do not count, so the queue can report empty while they still run.
	/// </summary>
	public bool IsEmpty()
	{
		return Queue.Count == 0 && Active.Count == 0;
	}

	private int NextPriority { get; set; }

	public void Append(MachineOperation operation)
	{
		// Appended operations reuse the current priority, so Execute starts them together. For
		// example, Append, Append, Push gives priorities 0, 0, 1: the first two run at once and
		// the third waits.
		operation.Priority = NextPriority;

		Queue.Add(operation);

		if (DebugEnabled)
		{
			DebugMessage("Appending {0} to queue {1}", operation.GetType().Name, DebugId);
		}
	}

	public void Push(MachineOperation operation)
	{
		// The counter goes up before the append, so this operation opens a new group that runs
		// after everything queued earlier.
		NextPriority++;
		Append(operation);

		if (DebugEnabled)
		{
			DebugMessage("Pushing {0} to queue {1}", operation.GetType().Name, DebugId);
		}
	}

	public void Insert(MachineOperation operation, int priority)
	{
		operation.Priority = priority;

		Queue.Add(operation);

		// A sort is needed only when the new priority is below the previous last one. List.Sort is
		// not stable, so equal priorities may change order after it.
		if ((Queue.Count > 1) && (operation.Priority < Queue[Queue.Count - 2].Priority))
		{
			Queue.Sort(PrioritySort);
		}

		if (DebugEnabled)
		{
			DebugMessage("Inserting {0} at priority {1} to queue {2}", operation.GetType().Name, priority, DebugId);
		}
	}

	public void Execute()
	{
		if (Queue.Count == 0)
		{
			return;
		}

		// Only one foreground group runs at a time. OnOperationComplete calls Execute again once
		// Active drains.
		if (Active.Count != 0)
		{
			return;
		}

		// If we are skipping, lets drain out the queue until we hit a skip block, or the queue is empty.
		if (IsSkipping)
		{
			while (Queue.Count > 0)
			{
				MachineOperation operation = Queue[0];

				if (operation.SkipBlock)
				{
					break;
				}

				if (operation.Skip())
				{
					Queue.RemoveAt(0);
					
					if (DebugEnabled)
					{
						DebugMessage("Skipping {0} to queue {1}", operation.GetType().Name, DebugId);
					}
				}
				else
				{
					break;
				}
			}

			// early out because we melted the queue down.
			if (Queue.Count == 0)
			{
				return;
			}
		}

		List<MachineOperation> operations = new List<MachineOperation>();
		MachineOperation current = Queue.First();
		MachineOperation next = current;

		// The loop stops at the first operation with a different priority that is not a background
		// one. Background operations behind the first one are pulled into this batch even when
		// their priority differs.
		while ((next != null) && (next.Priority == current.Priority || next.RunInBackground))
		{
			Queue.Remove(next);
			operations.Add(next);

			next = Queue.FirstOrDefault();
		}

		var runner = UnityRunner.Instance;

		foreach (MachineOperation operation in operations)
		{
			if (operation.RunInBackground)
			{
				// The callback is set before the coroutine starts so that an operation finishing
				// at once still reaches the right list.
				operation.OnCompleteCallback = OnBackgroundOperationComplete;
				Background.Add(operation);
			}
			else
			{
				operation.OnCompleteCallback = OnOperationComplete;
				Active.Add(operation);
			}

			runner.StartCoroutine(operation.Execute());

			if (DebugEnabled)
			{
				DebugMessage("Executing {0} in queue {1}", operation.GetType().Name, DebugId);
			}
		}
	}

	public void ClearBackgroundQueue()
	{
		if (Background.Count == 0)
		{
			return;
		}

		// A copy is iterated because Skip may complete an operation, and
		// OnBackgroundOperationComplete then removes it from Background.
		var copy = new List<MachineOperation>(Background);
		foreach (MachineOperation operation in copy)
		{
			bool result = operation.Skip();
			if(!result)
			{
				Debug.LogError("Failed to SKIP background queue item " + operation.GetType().Name);
				continue;
			}


			if (DebugEnabled)
			{
				DebugMessage("Clearing {0} from background queue in queue {1}", operation.GetType().Name, DebugId);
			}
		}

		// The list is cleared even for operations whose Skip returned false.
		Background.Clear();
	}

	private bool IsSkipping { get; set; }

	public void Skip()
	{
		if (IsSkipping)
		{
			return;
		}

		IsSkipping = true;

		// A copy is iterated because a skipped operation may complete and be removed from Active
		// while the loop runs.
		var copy = new List<MachineOperation>(Active);

		foreach (MachineOperation operation in copy)
		{
			operation.Skip();
			if (DebugEnabled)
			{
				DebugMessage("Skipping active {0} in queue {1}", operation.GetType().Name, DebugId);
			}
		}

		IsSkipping = false;
	}

	private void OnBackgroundOperationComplete(MachineOperation operation)
	{
		operation.OnCompleteCallback = null;

		Background.Remove(operation);
	}

	private void OnOperationComplete(MachineOperation operation)
	{
		operation.OnCompleteCallback = null;
		Active.Remove(operation);

		if (DebugEnabled)
		{
			DebugMessage("{0} completed in queue {1}", operation.GetType().Name, DebugId);
		}
		
		// Queue and Active are checked, so a group that finished while more waits starts the next
		// group through Execute.
		if (IsEmpty())
		{
			if (OnQueueEmpty != null)
			{
				OnQueueEmpty();
			}

			if (DebugEnabled)
			{
				DebugMessage("Queue empty in queue {0}", DebugId);
			}
		}
		else
		{
			Execute();
		}
	}

	private int PrioritySort(MachineOperation x, MachineOperation y)
	{
		if (x.Priority < y.Priority)
		{
			return -1;
		}

		if (x.Priority > y.Priority)
		{
			return 1;
		}

		return 0;
	}

	private void DebugMessage(string message, params object[] args)
	{
		if ((args == null) || (args.Length == 0))
		{
			Debug.Log(message);
		}

		Debug.Log(string.Format(message, args));
	}
}
