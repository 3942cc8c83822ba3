/*
 * Holds wind speed and direction in degrees. The speed units follow the request's units parameter.
 */
using Newtonsoft.Json;

namespace DewPoint.Models
{
    public class Wind
    {
        [JsonProperty("speed")]
        public double Speed { get; set; }

        [JsonProperty("deg")]
        public double WindDirectionDegrees { get; set; }
    }
}
