// Stand-in for the current-weather service that GetWeatherData calls, which can't be reached from
// here. It answers GET /data/2.5/weather?lat=&lon=&units=&appid= with the current conditions of the
// place in places.json nearest to the position, in the units asked for: imperial (°F, mph), metric
// (°C, m/s) or none (kelvin, m/s). The app reaches it through the standard http_proxy setting, so the
// request may name the real host. Start it with --urls http://127.0.0.1:PORT.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace WeatherService
{
    public class Place
    {
        public string name { get; set; }
        public string country { get; set; }
        public double lat { get; set; }
        public double lon { get; set; }
        public double temp { get; set; }
        public double humidity { get; set; }
        public double pressure { get; set; }
        public double wind { get; set; }
        public double deg { get; set; }
        public int clouds { get; set; }
        public string main { get; set; }
        public string description { get; set; }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            List<Place> places = JsonSerializer.Deserialize<List<Place>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "places.json")));
            WebApplication app = WebApplication.CreateBuilder(args).Build();
            app.MapGet("/data/2.5/weather", (HttpRequest request) => Weather(places, request));
            app.Run();
        }

        static IResult Weather(List<Place> places, HttpRequest request)
        {
            if (string.IsNullOrEmpty(request.Query["appid"]))
            {
                return Results.Json(new { cod = 401, message = "Invalid API key." }, statusCode: 401);
            }
            if (!double.TryParse(request.Query["lat"], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
                || !double.TryParse(request.Query["lon"], NumberStyles.Float, CultureInfo.InvariantCulture, out double lon))
            {
                return Results.Json(new { cod = "400", message = "Nothing to geocode" }, statusCode: 400);
            }

            Place place = places.OrderBy(p => Math.Pow(p.lat - lat, 2) + Math.Pow((p.lon - lon) * Math.Cos(lat * Math.PI / 180), 2)).First();
            string units = request.Query["units"];
            Func<double, double> temperature = units == "imperial" ? c => c * 9 / 5 + 32 : units == "metric" ? c => c : c => c + 273.15;
            double wind = units == "imperial" ? place.wind * 2.23693629 : place.wind;

            return Results.Json(new
            {
                coord = new { lon = place.lon, lat = place.lat },
                weather = new[] { new { id = 800, main = place.main, description = place.description, icon = "01d" } },
                main = new { temp = temperature(place.temp), pressure = place.pressure, humidity = place.humidity, temp_min = temperature(place.temp - 1), temp_max = temperature(place.temp + 1) },
                wind = new { speed = wind, deg = place.deg },
                clouds = new { all = place.clouds },
                sys = new { country = place.country },
                name = place.name
            });
        }
    }
}
