using System;
using System.Net;
using System.Net.Http;
using DewPoint.Resources;
using Xamarin.Forms;
using Xunit;

namespace DewPoint.Tests
{
    // Weather at the device's location from the weather service's stand-in, and the trial's limits.
    public class WeatherTests : PhoneTest
    {
        const string Miami = "25.8,-80.2";

        static void Locate(string location)
        {
            Environment.SetEnvironmentVariable("DEVICE_LOCATION", location);
        }

        /// <summary>
        /// File name of the Locate toolbar icon. The tests expect gray once the day's limit is
        /// reached and black while retrievals remain.
        /// </summary>
        string LocateIcon
        {
            get { return ((FileImageSource)View<ToolbarItem>("tlbrLocate").IconImageSource).File; }
        }

        [Fact]
        public void WeatherFillsTheFieldsWhenTheMainPageAppearsAndOnLocate()
        {
            Locate(Miami);
            Assert.Contains("ALERT " + AppResource.TitleGetWeathDataTrial, Start(autoWeather: true));
            Do("cancel");
            Assert.Equal("32", Text("Temperature"));
            Assert.Equal("70", Text("RelHumidity"));
            Assert.Equal("4", Text("EntWindSpeed"));
            Assert.Equal("26", Text("DewPoint"));
            Assert.Equal("Weather for: Miami", View<Label>("lblLocation").Text);
            // Clearing the last retrieval time forces a fresh fetch instead of reusing the
            // previous weather.
            Settings.LastDateRetrieval = DateTime.MinValue;
            Do("tap rbF", "tap Locate");
            Assert.Equal("89", Text("Temperature"));
            Assert.Equal("9", Text("EntWindSpeed"));
            Assert.Equal("78", Text("DewPoint"));
            // Both the automatic fill at start and the Locate tap count as retrievals.
            Assert.Equal(2, Settings.NumberUsedToday);
        }

        [Fact]
        public void WeatherIsReusedForTwentyMinutesInTheSameUnits()
        {
            Locate(Miami);
            Start();
            Do("tap Locate", "cancel");
            Locate("39.7,-105.0");
            // Within twenty minutes the Miami weather is reused: the moved location is ignored and
            // the typed 30 is overwritten with 32.
            Do("type Temperature 30", "tap Locate");
            Assert.Equal("Weather for: Miami", View<Label>("lblLocation").Text);
            Assert.Equal("32", Text("Temperature"));
            Assert.Equal("4", Text("EntWindSpeed"));
            // Twenty-one minutes back is past the reuse window, so the next tap fetches Denver.
            Settings.LastDateRetrieval = DateTime.Now.AddMinutes(-21);
            Do("tap Locate");
            Assert.Equal("Weather for: Denver", View<Label>("lblLocation").Text);
        }

        [Theory]
        [InlineData(null, false, "ErrorLocationAlertTitle")]
        [InlineData(Miami, true, "ErrorConnectionAlertTitle")]
        [InlineData("nowhere", false, "ErrorNoWeatherDataAlertTitle")]
        public void FailedRetrievalsAlertAndAreNotCounted(string location, bool offline, string alert)
        {
            Locate(location);
            if (offline)
            {
                // The service isn't on this port, so requests through the proxy fail as a
                // connection error.
                HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
            }
            Start();
            string screen = Do("tap Locate", "cancel");
            // The expected alert title is read by reflection from the AppResource property named
            // in the case.
            Assert.Contains("ALERT " + typeof(AppResource).GetProperty(alert).GetValue(null), screen);
            Assert.Equal(0, Settings.NumberUsedToday);
            // Null and blank both count as an empty field.
            Assert.Equal("", Text("Temperature") ?? "");
        }

        [Fact]
        public void FirstRetrievalStartsTheTrialAndAfterItThreeADayAreAllowed()
        {
            Locate(Miami);
            Start();
            Do("tap Locate");
            // The first-location notice is marked hidden only once it is dismissed.
            Assert.False(Settings.HideFirstLocationNag);
            Do("cancel");
            Assert.True(Settings.HideFirstLocationNag);
            Assert.True((DateTime.Now - Settings.DateFirstWeatherDataRequest.ToLocalTime()).TotalMinutes < 1);

            // Eight days back puts the trial behind. With two used today the third is still
            // allowed, and the icon then turns gray.
            Settings.DateFirstWeatherDataRequest = DateTime.Now.AddDays(-8);
            Settings.DateLastDayRequest = DateTime.Now;
            Settings.NumberUsedToday = 2;
            Do("tap Locate");
            Assert.Equal(3, Settings.NumberUsedToday);
            Assert.Equal("ic_pin_drop_gray_48dp.png", LocateIcon);

            // Offline and with reuse cleared, a request would fail. The test expects only the
            // expiry alert, no count change, and the earlier Miami weather put back over the typed
            // 30.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
            Settings.LastDateRetrieval = DateTime.MinValue;
            Do("type Temperature 30");
            Assert.Contains("ALERT " + AppResource.TitleWeatherTrialExpired, Do("tap Locate"));
            string screen = Do("ok");
            Assert.DoesNotContain("ALERT", screen);
            Assert.Equal(3, Settings.NumberUsedToday);
            Assert.Equal("32", Text("Temperature"));
            Assert.Equal(AppResource.WeatherDataCityText1 + "Miami" + AppResource.WeatherDataCityText2, View<Label>("lblLocation").Text);
            // Going to Settings and back must not reset the icon.
            Do("tap Settings", "back");
            Assert.Equal("ic_pin_drop_gray_48dp.png", LocateIcon);
        }

        [Fact]
        public void DailyCountStartsAgainOnTheNextDay()
        {
            Locate(Miami);
            Settings.HideFirstLocationNag = true;
            Settings.DateFirstWeatherDataRequest = DateTime.Now.AddDays(-8);
            // Yesterday's three uses don't count today: the icon starts black and the next tap
            // makes the count 1.
            Settings.DateLastDayRequest = DateTime.Now.AddDays(-1);
            Settings.NumberUsedToday = 3;
            Start();
            Assert.Equal("ic_pin_drop_black_48dp.png", LocateIcon);
            Do("tap Locate");
            Assert.Equal(1, Settings.NumberUsedToday);
            Assert.Equal(DateTime.Now.Date, Settings.DateLastDayRequest.ToLocalTime().Date);
            Assert.Equal("Weather for: Miami", View<Label>("lblLocation").Text);
        }
    }
}
