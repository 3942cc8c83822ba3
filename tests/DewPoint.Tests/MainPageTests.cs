/*
 * Drives the main page through the commands a user would give: taps, typed entries, picks from the
 * mode list, and ok or cancel on alerts, all passed to Do. It then checks the rounded results in
 * the entries and labels, the saved Settings, and where the gauge arrows stand. Each test begins
 * with Start, so any Settings written before Start shape the first screen. Gauge positions are
 * read through Along as a fraction of a colour bar's width. Alerts are found in the screen text
 * that Do returns, as ALERT followed by the alert's title.
 */
using System;
using DewPoint;
using Syncfusion.XForms.Accordion;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xunit;

namespace DewPoint.Tests
{
    // The main page's calculations, typed in on the device as a user does.
    public class MainPageTests : PhoneTest
    {
        /// <summary>
        /// Gives an arrow's horizontal offset as a fraction of its bar's width; for example, an
        /// offset of 150 on a bar 300 wide yields 0.5.
        /// </summary>
        double Along(string pointer, string bar)
        {
            return View<BoxView>(pointer).TranslationX / View<BoxView>(bar).Width;
        }

        [Fact]
        public void DewPointFromTemperatureAndHumidityInBothScales()
        {
            Start();
            // At 70 °F and 50 % the dew point shows as 51, and at 21 °C and 50 % it shows as 10;
            // the scale is chosen by tapping its radio button before typing.
            Do("tap rbF", "type Temperature 70", "type RelHumidity 50");
            Assert.Equal("51", Text("DewPoint"));
            Do("tap rbC", "type Temperature 21", "type RelHumidity 50");
            Assert.Equal("10", Text("DewPoint"));
        }

        [Fact]
        public void HumidityOutOfRangeAndMissingTemperatureGiveTheirAlerts()
        {
            Start();
            // Typing a humidity while the temperature is still empty raises the
            // temperature-required alert, which the next step dismisses with ok.
            Assert.Contains("ALERT " + Resources.AppResource.TitleTempRequired, Do("type RelHumidity 50"));
            Do("ok", "type Temperature 21", "type RelHumidity 50");
            // 120 % is outside the accepted range: the alert appears, the entry keeps the typed
            // 120, and the comfort arrow is dimmed below half opacity.
            string screen = Do("type RelHumidity 120");
            Assert.Contains("ALERT " + Resources.AppResource.TitleRelativeHumidityOOR, screen);
            Do("ok");
            Assert.Equal("120", Text("RelHumidity"));
            Assert.True(View<BoxView>("Arrow").Opacity < 0.5);
        }

        [Fact]
        public void HumidityFromTemperatureAndDewPoint()
        {
            Start();
            // 70 °F with a dew point of 50 °F yields 49 % humidity.
            Do("tap rbF", "type Temperature 70", "type DewPoint 50");
            Assert.Equal("49", Text("RelHumidity"));
        }

        [Fact]
        public void DewPointAboveTemperatureIsRejectedAndClearsTheOutputs()
        {
            Start();
            Do("type Temperature 20", "type DewPoint 10");
            // A dew point of 25 above the temperature of 20 is refused with an alert, and the
            // humidity worked out earlier from the dew point of 10 is cleared to empty.
            Assert.Contains("ALERT " + Resources.AppResource.TitleDewPointOOR, Do("type DewPoint 25"));
            Do("ok");
            Assert.Equal("", Text("RelHumidity"));
        }

        [Fact]
        public void WetBulbModeSwitchesBothCalculationsAndBack()
        {
            Start();
            // Turning on the wet-bulb option in Settings and going back makes the mode picker
            // visible.
            Do("tap Settings", "tap cbShowWetBulbOption", "back");
            Assert.True(View<View>("comboMode").IsVisible);
            Do("tap rbF", "type Temperature 70", "type DewPoint 60");
            Assert.Equal("71", Text("RelHumidity"));
            // Picking Wet Bulb: stores the choice, and the same 60 now counts as a wet-bulb
            // reading, so the humidity drops from 71 to 55. Typing 55 back gives 60 in that field,
            // and picking Dew Point: returns the humidity to 71.
            Do("pick comboMode Wet Bulb:");
            Assert.Equal("Wet Bulb:", Settings.CurrnetModeChoice);
            Assert.Equal("55", Text("RelHumidity"));
            Do("type RelHumidity 55");
            Assert.Equal("60", Text("DewPoint"));
            Do("pick comboMode Dew Point:");
            Assert.Equal("71", Text("RelHumidity"));
        }

        [Fact]
        public void SwitchingWetBulbOffRecomputesHumidityFromTheDewPoint()
        {
            // The wet-bulb mode is saved before Start, so the first calculation already reads 60
            // as a wet bulb and gives 55 %. Switching the option off recomputes 71 % from the same
            // 60, now read as a dew point.
            Settings.ShowWetBulbOption = true;
            Settings.CurrnetModeChoice = "Wet Bulb:";
            Start();
            Do("tap rbF", "type Temperature 70", "type DewPoint 60");
            Assert.Equal("55", Text("RelHumidity"));
            Do("tap Settings", "tap cbShowWetBulbOption", "back");
            Assert.Equal("71", Text("RelHumidity"));
        }

        [Fact]
        public void ComfortGaugePointsAtTheHumidity()
        {
            Start();
            // A comfort reading expands the comfort item, and at 50 % humidity its arrow stands
            // halfway along the bar.
            Do("type Temperature 20", "type RelHumidity 50");
            Assert.True(View<AccordionItem>("AccItemComfortLevelGraphic").IsExpanded);
            Assert.Equal(0.5, Along("Arrow", "ColorBar"), 3);
        }

        /// <summary>
        /// Each row gives a temperature and humidity in °F, the expected heat index, and the band
        /// whose warning text the label starts with.
        /// </summary>
        [Theory]
        [InlineData("80", "40", "80", "Caution")]
        [InlineData("90", "60", "100", "Extreme Caution")]
        [InlineData("95", "60", "113", "Danger")]
        [InlineData("100", "70", "143", "Extreme Danger")]
        public void HeatIndexFromEightyDegreesWithItsWarningBand(string temperature, string humidity, string heatIndex, string band)
        {
            Start();
            Do("tap rbF", "type Temperature " + temperature, "type RelHumidity " + humidity);
            Assert.True(View<AccordionItem>("AccItemHeatIndexGraphic").IsExpanded);
            Assert.Equal(heatIndex, View<Label>("LblHeatIndex").Text);
            Assert.StartsWith(band switch
            {
                "Caution" => Resources.AppResource.HeatIndexWarningCaution,
                "Extreme Caution" => Resources.AppResource.HeatIndexWarningExtremeCaution,
                "Danger" => Resources.AppResource.HeatIndexWarningDanger,
                _ => Resources.AppResource.HeatIndexWarningExtremeDanger
            }, View<Label>("LblHeatIndexWarning").Text);
            // The gauge maps 80 to 130 onto 0 to 1 and stops at 0.98. For example, 100 gives (100
            // − 80) / 50 = 0.4, while 143 would give 1.26 and is held at 0.98.
            Assert.Equal(Math.Min((double.Parse(heatIndex) - 80) / 50, 0.98), Along("ArrowHI", "ColorBarHI"), 3);
        }

        /// <summary>
        /// Each row gives a temperature and wind speed in °F units, the expected wind chill, and
        /// the frostbite zone; zone A has no precaution text.
        /// </summary>
        [Theory]
        [InlineData("0", "15", "-19", "B")]
        [InlineData("-30", "20", "-61", "C")]
        [InlineData("-40", "40", "-84", "D")]
        [InlineData("30", "5", "25", "A")]
        public void WindChillAtFortyDegreesAndBelowWithItsZoneWarnings(string temperature, string wind, string chill, string zone)
        {
            Start();
            Do("tap rbF", "type Temperature " + temperature, "type EntWindSpeed " + wind);
            Assert.Equal(chill, View<Label>("LblWindChill").Text);
            // The precaution is read by reflection from the resource property named
            // FrostbiteWarning plus the zone letter. A letter with no such property would fail
            // here with a null reference. The second warning label should be visible exactly when
            // a precaution exists.
            string precaution = zone == "A" ? null : (string)typeof(Resources.AppResource).GetProperty("FrostbiteWarning" + zone).GetValue(null);
            Assert.Equal(precaution != null, View<Label>("LblWindChillWarning2").IsVisible);
            if (precaution != null)
            {
                Assert.Equal(precaution, View<Label>("LblWindChillWarning2").Text);
            }
        }

        [Fact]
        public void WindChillGaugeStandsAtTheSamePlaceInBothScales()
        {
            Start();
            // -40 is the same in both scales, so a wind chill of -40 (wind 1 in °F, 0 in °C) must
            // place the arrow at the same fraction on both, 50/130 ≈ 0.385.
            Do("tap rbF", "type Temperature -40", "type EntWindSpeed 1");
            Assert.Equal("-40", View<Label>("LblWindChill").Text);
            double fahrenheit = Along("ArrowWindChill", "ColorBarWindChill");
            Do("tap rbC", "type EntWindSpeed 0");
            Assert.Equal("-40", View<Label>("LblWindChill").Text);
            Assert.Equal(50.0 / 130, fahrenheit, 3);
            Assert.Equal(fahrenheit, Along("ArrowWindChill", "ColorBarWindChill"), 3);
        }

        [Fact]
        public void ScaleSwitchConvertsInPlaceAndIsRemembered()
        {
            Start();
            Do("tap rbF", "type Temperature 70", "type RelHumidity 50");
            // Switching to °C converts the entries in place, 70 °F becoming 21 (21.1 rounded) and
            // the dew point 11, and saves C as the unit.
            Do("tap rbC");
            Assert.Equal("21", Text("Temperature"));
            Assert.Equal("11", Text("DewPoint"));
            Assert.Equal("C", Settings.sUnits);
            Do("tap rbF");
            // After switching back to °F and restarting, the F button starts checked.
            Restart();
            Assert.True(View<SfRadioButton>("rbF").IsChecked);
        }

        [Fact]
        public void LastCalculatedFieldIsRecomputedFromTheOther()
        {
            Start();
            // With humidity typed last, changing the temperature to 80 keeps 50 % and recomputes
            // the dew point as 60. Once the dew point is typed instead, a new temperature of 75
            // keeps it and recomputes the humidity as 41.
            Do("tap rbF", "type Temperature 70", "type RelHumidity 50", "type Temperature 80");
            Assert.Equal("50", Text("RelHumidity"));
            Assert.Equal("60", Text("DewPoint"));
            Do("type DewPoint 50", "type Temperature 75");
            Assert.Equal("50", Text("DewPoint"));
            Assert.Equal("41", Text("RelHumidity"));
        }

        /// <summary>
        /// In either scale, the mode follows the temperature in °F: 40 and below is wind chill, 41
        /// to 79 is comfort, 80 and above is heat index. 26 °C is 78.8 °F and stays comfort, while
        /// 27 °C is 80.6 °F and becomes heat index.
        /// </summary>
        [Theory]
        [InlineData("F", "40", "AccItemWindChillGraphic")]
        [InlineData("F", "41", "AccItemComfortLevelGraphic")]
        [InlineData("F", "79", "AccItemComfortLevelGraphic")]
        [InlineData("F", "80", "AccItemHeatIndexGraphic")]
        [InlineData("C", "26", "AccItemComfortLevelGraphic")]
        [InlineData("C", "27", "AccItemHeatIndexGraphic")]
        public void DisplayModeFollowsTheTemperatureInFahrenheit(string scale, string temperature, string expanded)
        {
            Start();
            Do("tap rb" + scale, "type Temperature " + temperature);
            Assert.True(View<AccordionItem>(expanded).IsExpanded);
            Assert.Equal(expanded == "AccItemComfortLevelGraphic", View<AccordionItem>("AccItemComfortLevelGraphic").IsExpanded);
            Assert.Equal(expanded == "AccItemWindChillGraphic", View<AccordionItem>("AccItemWindChillGraphic").IsExpanded);
        }

        [Fact]
        public void EntryFailureValues()
        {
            Start();
            var c = View<SfRadioButton>("rbC");
            var f = View<SfRadioButton>("rbF");
            var entry = new EntryX();
            // With no text, the temperature conversions give -5000 and the wind speed gives -1;
            // non-numeric text gives the same values.
            Assert.Equal(-5000, entry.ToDoubleF(c, f));
            Assert.Equal(-5000, entry.ToDoubleC(c));
            Assert.Equal(-1, entry.ToDoubleMPH(c));
            entry.Text = "warm";
            Assert.Equal(-5000, entry.ToDoubleF(c, f));
            Assert.Equal(-1, entry.ToDoubleMPH(c));
            entry.Text = "10";
            // "10" gives 50, the °F value of 10 °C, which implies the Celsius button is the
            // checked one after Start.
            Assert.Equal(50, entry.ToDoubleF(c, f));
        }

        [Fact]
        public void IndoorHumidityAtTheSavedRoomTemperature()
        {
            Start();
            Do("tap rbF", "type Temperature 40", "type DewPoint 30");
            // At 40 °F the Estimate Indoor Humidity button is shown; tapping it fills 75 as the
            // room temperature and 19 % as the indoor humidity.
            Assert.Contains("[ Estimate Indoor Humidity ]" + Environment.NewLine, Phone.Screen());
            Do("tap btnEstHumidity");
            Assert.Equal("75", Text("Temperature"));
            Assert.Equal("19", Text("RelHumidity"));
            // Saving a typed room temperature of 72 asks for confirmation, stores "72", and hides
            // the save icon.
            Do("type Temperature 72", "tap ImgSave");
            Assert.Contains("ALERT Save Default Room Temperature", Phone.Screen());
            Do("ok");
            Assert.Equal("72", Settings.LastIndoorTemp);
            Assert.False(View<Image>("ImgSave").IsVisible);
        }

        [Fact]
        public void IndoorEstimateWarnsAboveSixtyEightAndHidesTheSaveIconFifteenSecondsAfterTheLastEstimate()
        {
            Start();
            Do("tap rbF", "type Temperature 70", "type DewPoint 50");
            // Above 68 °F the estimate warns first: ok leaves the temperature at 70, while cancel
            // goes on and fills 75.
            Assert.Contains("ALERT " + Resources.AppResource.EstimatedIndoorHumidityWarningTitle, Do("tap btnEstHumidity"));
            Do("ok");
            Assert.Equal("70", Text("Temperature"));
            Do("tap btnEstHumidity", "cancel");
            Assert.Equal("75", Text("Temperature"));
            Assert.True(View<Image>("ImgSave").IsVisible);
            // The icon's 15 seconds count from the latest estimate: 16 s after the first but 6 s
            // after the second it still shows, and 16 s after the second it is gone.
            Phone.Wait(TimeSpan.FromSeconds(10));
            Do("tap btnEstHumidity", "cancel");
            Phone.Wait(TimeSpan.FromSeconds(6));
            Assert.True(View<Image>("ImgSave").IsVisible);
            Phone.Wait(TimeSpan.FromSeconds(10));
            Assert.False(View<Image>("ImgSave").IsVisible);
        }

        [Fact]
        public void NewFeatureNoticeShowsOnceForEachVersion()
        {
            // Automatic weather is turned off so that only the new-feature alert appears on the
            // first start; a restart of the same version shows no alert at all.
            Settings.EnableAutoWeatherDataFill = false;
            Assert.Contains("ALERT " + Resources.AppResource.TitleNewFeature, Phone.Start());
            Do("ok");
            Assert.DoesNotContain("ALERT", Restart());
        }
    }
}
