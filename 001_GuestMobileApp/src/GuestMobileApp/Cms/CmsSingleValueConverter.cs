/*
 * Reads CMS fields that come wrapped in a JSON array as a single plain value, and writes values
 * back wrapped in a one-element array.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace GuestMobileApp.Cms
{
	public class CmsSingleValueConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return !typeof(IEnumerable).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo());
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			object returningObject = null;
			JToken loaded = JToken.Load(reader);
			try
			{
				foreach (JToken token in (JArray)loaded)
				{
					// An object whose only property is value is unwrapped, so [{"value":"Sale"}]
					// gives "Sale". Any other first element, such as an image object with several
					// fields, is converted whole, and an empty array returns null.
					if (token.HasValues && token["value"] != null && token.Children().Count() == 1)
					{
						returningObject = token["value"].ToObject(objectType);
						break;
					}else{
						returningObject = token.ToObject(objectType);
						break;
					}
				}
			}
			catch (Exception)
			{
				// A token that is not an array, such as a bare string, fails the cast and is
				// converted as it stands.
				returningObject = loaded.ToObject(objectType);
			}
			return returningObject;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Writing "Sale" produces ["Sale"], which ReadJson reads back through its second
			// branch.
			writer.WriteStartArray();
			writer.WriteRawValue(JsonConvert.SerializeObject(value));
			writer.WriteEndArray();
		}
	}
}
