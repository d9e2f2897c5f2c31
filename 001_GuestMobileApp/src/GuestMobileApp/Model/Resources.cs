/*
 * Unpaged collection and single-item wrappers that inherit _links. The collection reads _embedded
 * through the same converter as PagedResources and takes the first embedded array.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GuestMobileApp.Model
{
    public class Resources<T> : ResourceSupport
    {
        [JsonProperty("_embedded")]
        [JsonConverter(typeof(EmbeddedResourcesConverter))]
        public List<T> Content { get; set; } = new List<T>();

        public Resources()
        {
        }

        public Resources(List<T> content)
        {
            Content = content;
        }
    }

    public class Resource<T> : ResourceSupport
    {
        public T Content { get; set; }
    }
}
