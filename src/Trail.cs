using System.Collections.Generic;
using UnityEngine;

public class Trail : MonoBehaviour
{
	public class Point
	{
		public Vector3 position;
		public Quaternion rotation;
		public float timeCreated;

		public Point(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
			timeCreated = Time.time;
		}
	}

	/// <summary>Points the line must pass through</summary>
	public Point[] requiredPoints;

	/// <summary>Seconds a point of the line lasts</summary>
	public float lifeTime = 1f;

	/// <summary>Set when the emitter stops; the line fades over lifeTime, then the trail goes away</summary>
	public bool endEmit = false;

	private List<Point> points = new List<Point>();
	private bool dying;

	/// <summary>
	/// Lay the whole line through requiredPoints at once
	/// </summary>
	public void BuildLine()
	{
		points.Clear();
		if (requiredPoints != null)
		{
			foreach (Point point in requiredPoints)
			{
				point.timeCreated = Time.time;
				points.Add(point);
			}
		}
	}

	public void Die()
	{
		points.Clear();
		Destroy(gameObject);
	}

	private void Update()
	{
		points.RemoveAll(p => Time.time - p.timeCreated > lifeTime);

		if (endEmit && !dying)
		{
			dying = true;
			Destroy(gameObject, lifeTime);
		}
	}
}
