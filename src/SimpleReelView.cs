using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// A reel of a simple machine: a strip of symbols shown VisibleSymbolHeight at a time. It spins down at
/// VelocityY symbols a second until told where to stop, lands there (OnReelStopped) and may then play a
/// bounce curve.
/// </summary>
public class SimpleReelView : MonoBehaviour
{
	/// <summary>
	/// Height of one symbol in the reel's space
	/// </summary>
	public float SymbolHeight = 1f;

	public event Action<SimpleReelView> OnReelStopped;

	private List<SimpleSymbol> Symbols = new List<SimpleSymbol>();
	private WeightedReelLayout Strip;
	private float position;
	private bool Spinning;
	private bool Stopping;
	private int StopTarget;
	private float DistanceToStop;
	private AnimationCurve Curve;
	private float CurveTime;
	private Action CurveDone;

	/// <summary>
	/// Speed of the spin in symbols a second; 0 when still
	/// </summary>
	public float VelocityY { get; set; }

	/// <summary>
	/// Rows of symbols shown
	/// </summary>
	public int VisibleSymbolHeight { get; private set; }

	/// <summary>
	/// Shows the strip from a stop: one symbol object per visible row.
	/// </summary>
	public void Setup(WeightedReelLayout strip, int visibleSymbols, int startPosition)
	{
		Strip = strip;
		VisibleSymbolHeight = visibleSymbols;

		foreach (SimpleSymbol symbol in Symbols)
		{
			Destroy(symbol.gameObject);
		}
		Symbols.Clear();

		for (int row = 0; row < visibleSymbols; row++)
		{
			GameObject go = new GameObject("Row" + (row + 1));
			go.transform.SetParent(transform, false);
			go.transform.localPosition = new Vector3(0f, -row * SymbolHeight, 0f);
			Symbols.Add(go.AddComponent<SimpleSymbol>());
		}

		position = Wrap(startPosition);
		Spinning = false;
		Stopping = false;
		VelocityY = 0f;
		Refresh();
	}

	public void Spin(float speed)
	{
		VelocityY = speed;
		if (!Spinning)
		{
			Spinning = true;
			Stopping = false;
		}
	}

	/// <summary>
	/// Lands the reel with the stop on its top row, after at least a reel's height of travel.
	/// </summary>
	public void StopAt(int target)
	{
		if (Strip == null || Strip.Count == 0)
		{
			return;
		}

		StopTarget = (int)Wrap(target);
		if (!Spinning)
		{
			position = StopTarget;
			Refresh();
			Landed();
			return;
		}

		DistanceToStop = Wrap(position - StopTarget);
		while (DistanceToStop < VisibleSymbolHeight)
		{
			DistanceToStop += Strip.Count;
		}
		Stopping = true;
	}

	/// <summary>
	/// Moves the symbols by the curve's value (in symbols, down positive) over its time, then calls onDone.
	/// </summary>
	public void FollowCurve(AnimationCurve curve, Action onDone)
	{
		if (curve == null || curve.length == 0)
		{
			if (onDone != null)
			{
				onDone();
			}
			return;
		}

		Curve = curve;
		CurveTime = 0f;
		CurveDone = onDone;
	}

	public SimpleSymbol GetSymbolAtIndex(int row)
	{
		return row >= 0 && row < Symbols.Count ? Symbols[row] : null;
	}

	void Update()
	{
		if (Spinning)
		{
			float step = Mathf.Abs(VelocityY) * Time.deltaTime;
			if (Stopping && step >= DistanceToStop)
			{
				position = StopTarget;
				Refresh();
				Landed();
			}
			else
			{
				if (Stopping)
				{
					DistanceToStop -= step;
				}
				position = Wrap(position - step);
				Refresh();
			}
		}

		if (Curve != null)
		{
			CurveTime += Time.deltaTime;
			float end = Curve.keys[Curve.length - 1].time;
			bool done = CurveTime >= end;
			Offset(done ? 0f : Curve.Evaluate(CurveTime));

			if (done)
			{
				Action onDone = CurveDone;
				Curve = null;
				CurveDone = null;
				if (onDone != null)
				{
					onDone();
				}
			}
		}
	}

	private void Landed()
	{
		Spinning = false;
		Stopping = false;
		VelocityY = 0f;

		if (OnReelStopped != null)
		{
			OnReelStopped(this);
		}
	}

	private void Refresh()
	{
		if (Strip == null || Strip.Count == 0)
		{
			return;
		}

		int top = (int)Math.Floor(position);
		float fraction = position - top;
		for (int row = 0; row < Symbols.Count; row++)
		{
			Symbols[row].SetSymbol(Strip.SymbolAt(top + row));
			Symbols[row].transform.localPosition = new Vector3(0f, (fraction - row) * SymbolHeight, 0f);
		}
	}

	private void Offset(float symbols)
	{
		for (int row = 0; row < Symbols.Count; row++)
		{
			Symbols[row].transform.localPosition = new Vector3(0f, (-row - symbols) * SymbolHeight, 0f);
		}
	}

	private float Wrap(float value)
	{
		int count = Strip != null ? Strip.Count : 0;
		if (count == 0)
		{
			return 0f;
		}

		value %= count;
		if (value < 0)
		{
			value += count;
		}
		return value;
	}
}
