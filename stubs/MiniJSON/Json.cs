// Stand-in for MiniJSON.Json (MiniJSON, the small JSON reader/writer): hands on to Newtonsoft.Json and answers plain Dictionary/List/long/double/bool/string values.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>Dictionary&lt;string,object&gt;, List&lt;object&gt;, long, double, bool, string or null; null for text that is not JSON.</summary>
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (var reader = new JsonTextReader(new StringReader(json)))
				{
					reader.DateParseHandling = DateParseHandling.None;
					reader.FloatParseHandling = FloatParseHandling.Double;
					JToken token = JToken.ReadFrom(reader);
					while (reader.Read())
					{
						if (reader.TokenType != JsonToken.Comment)
						{
							return null;
						}
					}
					return ToPlain(token);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			// Newtonsoft writes any object, turning a plain class into a JSON object of its public
			// members, whereas MiniJSON writes only dictionaries, lists, strings, numbers and
			// bools this way and gives other objects as the string of their ToString().
			return JsonConvert.SerializeObject(obj, Formatting.None);
		}

		private static object ToPlain(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var dict = new Dictionary<string, object>();
					foreach (var property in ((JObject)token).Properties())
					{
						dict[property.Name] = ToPlain(property.Value);
					}
					return dict;
				case JTokenType.Array:
					var list = new List<object>();
					foreach (var item in (JArray)token)
					{
						list.Add(ToPlain(item));
					}
					return list;
				case JTokenType.Integer:
					object value = ((JValue)token).Value;
					if (value is System.Numerics.BigInteger)
					{
						return (double)(System.Numerics.BigInteger)value;
					}
					return Convert.ToInt64(value);
				case JTokenType.Float:
					return Convert.ToDouble(((JValue)token).Value);
				case JTokenType.Boolean:
					return (bool)((JValue)token).Value;
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					object other = ((JValue)token).Value;
					return other == null ? null : Convert.ToString(other, System.Globalization.CultureInfo.InvariantCulture);
			}
		}
	}
}
