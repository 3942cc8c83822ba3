/*
 * Maps the JSON "all" field, cloud cover as a percentage, onto CloudinessPercent.
 */
using Newtonsoft.Json;

namespace DewPoint.Models
{
    public  class Clouds
    {
        [JsonProperty("all")]
        public int CloudinessPercent { get; set; }
    }
}
