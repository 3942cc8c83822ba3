/*
 * Holds the country field, which defaults to an empty string when the JSON omits it.
 */
using Newtonsoft.Json;

namespace DewPoint.Models
{
    public class Sys
    {
        [JsonProperty("country")]
        public string Country { get; set; } = string.Empty;
    }
}
