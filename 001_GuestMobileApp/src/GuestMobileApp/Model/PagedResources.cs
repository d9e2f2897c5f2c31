/*
 * Shapes for paged server responses. PagedResources reads the _links, page and _embedded keys, and
 * EmbeddedResourcesConverter turns the _embedded object into a typed list. Page holds a flat page
 * with its own counters. Content starts as an empty list, so callers can enumerate it when the
 * response carries no items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GuestMobileApp.Model
{
    public class PageMetadata
    {
        public long Size { get; set; }
        public long TotalElements { get; set; }
        public long TotalPages { get; set; }
        public long Number { get; set; }
    }

    public class Page<T>
    {
        public List<T> Content { get; set; } = new List<T>();
        public int Size { get; set; }
        public bool Last { get; set; }
        public long TotalElements { get; set; }
        public long TotalPages { get; set; }
        public bool First { get; set; }
        public long NumberOfElements { get; set; }
        public long Number { get; set; }
    }

    public class PagedResources<T> : ResourceSupport
    {
        [JsonProperty("page")]
        public PageMetadata Metadata { get; set; }

        [JsonProperty("_embedded")]
        [JsonConverter(typeof(EmbeddedResourcesConverter))]
        public List<T> Content { get; set; } = new List<T>();

        public PagedResources()
        {
        }

        public PagedResources(PageMetadata metadata, List<T> content)
        {
            Metadata = metadata;
            Content = content;
        }
    }

    /// <summary>
    /// Reads an _embedded object whose first property holds an array and ignores that property's
    /// name; CanWrite turns writing off.
    /// </summary>
    public class EmbeddedResourcesConverter : JsonConverter
    {
        public override bool CanWrite => false;

        /// <summary>
        /// Accepts only constructed List types, because ReadJson instantiates objectType and takes
        /// its first generic argument as the element type.
        /// </summary>
        public override bool CanConvert(System.Type objectType)
        {
            var type = objectType.GetGenericTypeDefinition();
            return type != null && type == typeof(List<>);
        }

        /// <summary>
        /// Example: {"products": [a, b]} becomes a List&lt;T&gt; holding a and b, each converted to
        /// T by ToObject; properties after the first are not read.
        /// </summary>
        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Load the JsonObject
            var jObject = JObject.Load(reader);

            // Find and save the prop-name.
            var valueProp = jObject.First.Value<JProperty>();

            // Find the Values in the JsonObject
            var itemsArray = jObject[valueProp.Name].Value<JArray>();

            // determine the Generic Type in the dest. IList-object.
            var type = objectType.GenericTypeArguments[0];

            // create dest. list
            var result = (System.Collections.IList)System.Activator.CreateInstance(objectType);

            // convert JsonItems
            foreach (var item in itemsArray)
            {
                result.Add(item.ToObject(type));
            }

            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new System.NotImplementedException();
        }
    }
}
