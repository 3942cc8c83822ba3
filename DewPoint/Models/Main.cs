/*
 * Deserialization target for temperature, pressure and humidity. Temperatures come in the units
 * the request asked for, and GetWeather asks for imperial.
 */
using Newtonsoft.Json;

namespace DewPoint.Models
{
    public class Main
    {
        [JsonProperty("temp")]
        public double Temperature { get; set; }

        [JsonProperty("pressure")]
        public double Pressure { get; set; }

        [JsonProperty("humidity")]
        public double Humidity { get; set; }

        [JsonProperty("temp_min")]
        public double MinTemperature { get; set; }

        [JsonProperty("temp_max")]
        public double MaxTemperature { get; set; }
    }
}
