/*
 * Maps the top-level object of the current-weather JSON reply onto typed sections through
 * Newtonsoft.Json key attributes; each section starts as an empty instance, so a key absent from
 * the reply leaves a usable default rather than null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DewPoint.Models
{
    /// <summary>
    /// The root of the current-weather JSON; GetWeatherData also uses Name for its failure markers.
    /// </summary>
    public class WeatherRoot
    {
        [JsonProperty("coord")]
        public Coord Coordinates { get; set; } = new Coord();

        [JsonProperty("sys")]
        public Sys Sys { get; set; } = new Sys();

        /// <summary>
        /// The reply's "weather" key holds an array, so it maps to a list, which stays empty when
        /// the key is absent.
        /// </summary>
        [JsonProperty("weather")]
        public List<Weather> Weather { get; set; } = new List<Weather>();

        [JsonProperty("main")]
        public Main MainWeather { get; set; } = new Main();

        [JsonProperty("wind")]
        public Wind Wind { get; set; } = new Wind();

        [JsonProperty("clouds")]
        public Clouds Clouds { get; set; } = new Clouds();

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
    }
}
