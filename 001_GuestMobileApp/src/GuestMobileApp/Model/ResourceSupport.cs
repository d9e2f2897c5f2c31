/*
 * Base for responses carrying a _links map, which starts empty when the JSON has no _links.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GuestMobileApp.Model
{
    public class ResourceSupport
    {
        [JsonProperty("_links")]
        public Dictionary<string, Link> Links { get; set; } = new Dictionary<string, Link>();
    }
}
