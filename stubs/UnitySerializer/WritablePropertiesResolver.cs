// Part of the UnitySerializer stand-in (namespace Serialization): lets Newtonsoft.Json restore public properties whose setter is not public, as UnitySerializer did.
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Serialization
{
	internal sealed class WritablePropertiesResolver : DefaultContractResolver
	{
		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);
			var info = member as PropertyInfo;
			if (!property.Writable && info != null && info.GetSetMethod(true) != null)
			{
				property.Writable = true;
			}
			return property;
		}
	}
}
