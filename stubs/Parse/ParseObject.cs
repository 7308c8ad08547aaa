// Stand-in for Parse.ParseObject (Parse SDK, the game's server): an object's fields kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
	public class ParseObject
	{
		private static int lastId;
		private readonly Dictionary<string, object> fields = new Dictionary<string, object>();

		internal ParseObject(string className)
		{
			ClassName = className;
		}

		internal string ClassName { get; private set; }

		public string ObjectId { get; internal set; }

		/// <summary>Throws KeyNotFoundException for a key that was never set, as the SDK does.</summary>
		public object this[string key]
		{
			get
			{
				lock (fields)
				{
					object value;
					if (!fields.TryGetValue(key, out value))
					{
						throw new KeyNotFoundException("Key '" + key + "' not found in " + ClassName + ".");
					}
					return value;
				}
			}
			set
			{
				lock (fields)
				{
					fields[key] = value;
				}
			}
		}

		public bool ContainsKey(string key)
		{
			lock (fields)
			{
				return fields.ContainsKey(key);
			}
		}

		/// <summary>The field converted to T (numbers convert between kinds); KeyNotFoundException or InvalidCastException otherwise.</summary>
		public T Get<T>(string key)
		{
			object value = this[key];
			if (value is T)
			{
				return (T)value;
			}
			if (value == null && default(T) == null)
			{
				return default(T);
			}
			Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
			{
				return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
			}
			throw new InvalidCastException("Field '" + key + "' of " + ClassName + " is " + (value == null ? "null" : value.GetType().Name) + ", not " + typeof(T).Name + ".");
		}

		/// <summary>Keeps the object on the in-memory server (it gets an ObjectId) and completes on a worker thread.</summary>
		public Task SaveAsync()
		{
			AssignObjectId();
			List<string> keys;
			lock (fields)
			{
				keys = new List<string>(fields.Keys);
			}
			Debug.Log("Parse: saving " + ClassName + " " + ObjectId + " (" + string.Join(", ", keys.ToArray()) + ")");
			return Task.Run(() => { });
		}

		internal void AssignObjectId()
		{
			if (ObjectId == null)
			{
				ObjectId = "obj" + Interlocked.Increment(ref lastId).ToString("D7", CultureInfo.InvariantCulture);
			}
		}
	}
}
