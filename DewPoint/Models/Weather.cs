/*
 * Describes one weather condition: id, group, description and icon. The string fields start empty,
 * so an absent JSON field leaves them empty instead of null.
 */
using Newtonsoft.Json;

namespace DewPoint.Models
{
    public class Weather
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("main")]
        public string Main { get; set; } = string.Empty;

        [JsonProperty("description")]
        public string Description { get; set; } = string.Empty;

        [JsonProperty("icon")]
        public string Icon { get; set; } = string.Empty;
    }
   
}
