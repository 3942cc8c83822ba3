/*
 * Deserialization target that maps the JSON lon and lat fields onto named properties.
 */
using Newtonsoft.Json;

namespace DewPoint.Models
{
    public class Coord
    {
        [JsonProperty("lon")]
        public double Longitude { get; set; }

        [JsonProperty("lat")]
        public double Latitude { get; set; }
    }
}
