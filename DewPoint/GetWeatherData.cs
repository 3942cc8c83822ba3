/*
 * Finds the device's position and fetches the current weather there from the OpenWeatherMap API,
 * deserializing the JSON into WeatherRoot. Failures do not throw to the caller. They return a
 * WeatherRoot whose Name holds a "$$#" marker, so callers must check Name before using the data.
 */
using DewPoint.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DewPoint
{
    public class GetWeatherData
    {
        private enum Units
        {
            Imperial,
            Metric
        }

        public async Task<WeatherRoot> GetWeather()
        {
            try
            {
                // The cached last-known fix is tried first. A fresh medium-accuracy fix with a
                // 5-second timeout is requested only when none is cached.
                Location location = await Geolocation.GetLastKnownLocationAsync();
                if (location == null)
                {
                    location = await Geolocation.GetLocationAsync(new GeolocationRequest
                    {
                        DesiredAccuracy = GeolocationAccuracy.Medium,
                        Timeout = TimeSpan.FromSeconds(5)
                    });
                }
                if (location == null)
                {
                    return new WeatherRoot() { Name = "$$#NoLocation" };
                }
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        // Invariant formatting keeps "." as the decimal separator in the
                        // coordinates whatever the device culture is. Units.Imperial lowercased
                        // gives "imperial".
                        string url = FormattableString.Invariant($"http://api.openweathermap.org/data/2.5/weather?lat={location.Latitude}&lon={location.Longitude}&units={Units.Imperial.ToString().ToLower()}&appid=YOUR_OPENWEATHERMAP_APP_ID");
                        string json = await client.GetStringAsync(url);
                        if (string.IsNullOrWhiteSpace(json))
                        {
                            return new WeatherRoot() { Name = "$$#NoData" };
                        }
                        return JsonConvert.DeserializeObject<WeatherRoot>(json);
                    }
                }
                catch (Exception)
                {
                    // Request or parse failures map to "$$#NoData", the same as an empty body.
                    // Earlier failures, such as in the location lookup, reach the outer catch and
                    // give "$$#NoWeather".
                    return new WeatherRoot() { Name = "$$#NoData" };
                }
            }
            catch (Exception)
            {
                return new WeatherRoot() { Name = "$$#NoWeather" };
            }
        }
    }
}
