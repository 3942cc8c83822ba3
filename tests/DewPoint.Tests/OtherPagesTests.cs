/*
 * Checks the pages beside the calculator with the same Do commands: Settings changes are saved on
 * leaving and take effect on the main page, and the information, About and Share pages show their
 * texts. It also checks how an upgrade bought through the test store, or already held there,
 * removes the ad banner and lifts the limit on weather requests. The device position comes from
 * the DEVICE_LOCATION variable, and Settings written between commands set up each state under
 * test.
 */
using System;
using DewPoint.Controls;
using DewPoint.Resources;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xunit;

namespace DewPoint.Tests
{
    // Settings, the information pages, Upgrade, Share and the ad banner.
    public class OtherPagesTests : PhoneTest
    {
        /// <summary>
        /// The product id that the store holds or sells in the upgrade tests.
        /// </summary>
        const string Upgrade = "com.kinetic.dewpoint.upgrade1";

        [Fact]
        public void SettingsAreSavedOnLeavingAndAppliedOnTheMainPage()
        {
            Start();
            Do("tap Settings");
            // m/s is the wind unit checked by default.
            Assert.True(View<SfRadioButton>("rbMPS").IsChecked);
            Do("tap rbKPH", "tap cbHideHumidityEst", "back");
            Assert.Equal("KPH", Settings.WindUnits);
            Assert.Equal("Wind (K/h):", View<Label>("LblWindUnit").Text);
            Assert.False(View<StackLayout>("slEstHumidity").IsVisible);
            // At 0 °F a wind of 10 becomes 16 on switching to °C: 10 mph converted to km/h (16.1)
            // because KPH was chosen.
            Do("tap rbF", "type Temperature 0", "type EntWindSpeed 10", "tap rbC");
            Assert.Equal("16", Text("EntWindSpeed"));
        }

        [Fact]
        public void AutomaticWeatherOffStopsTheRetrievalOnAppearing()
        {
            Environment.SetEnvironmentVariable("DEVICE_LOCATION", "25.8,-80.2");
            Start(autoWeather: true);
            // The first start, with a position and automatic weather on, raises a prompt that is
            // cancelled, and then the option is switched off.
            Do("cancel", "tap Settings", "tap cbEnableAutoData", "back");
            Assert.False(Settings.EnableAutoWeatherDataFill);
            // Clearing the last retrieval date means a retrieval today does not excuse the
            // restart. The daily count staying at 1 and the empty temperature show that no new
            // retrieval ran.
            Settings.LastDateRetrieval = DateTime.MinValue;
            Restart();
            Assert.Equal(1, Settings.NumberUsedToday);
            Assert.Null(Text("Temperature"));
        }

        [Fact]
        public void InformationPagesShowTheirTexts()
        {
            Start();
            string screen = Do("tap " + AppResource.MoreItem1);
            // Each information page opens under a title line framed by ====.
            Assert.StartsWith("==== " + AppResource.MoreItem1 + " ====", screen);
            Assert.Contains(AppResource.InfoPage1, screen);
            screen = Do("back", "tap ImgInfo");
            Assert.StartsWith("==== Estimated Humidity ====", screen);
            Assert.Contains(AppResource.EstIndoorHumidity, screen);
            screen = Do("back", "tap About");
            Assert.Contains("Version " + Xamarin.Essentials.VersionTracking.CurrentVersion, screen);
        }

        [Fact]
        public void UpgradeIsOfferedUnpaidAndAPurchaseDropsTheBannerAndTheLimit()
        {
            Start();
            // Before the store completes purchases, tapping Upgrade buys nothing: the button stays
            // and the upgraded label stays hidden.
            Do("tap " + AppResource.Upgrade, "tap btnUpgrade");
            Assert.True(View<Button>("btnUpgrade").IsVisible);
            Assert.False(View<Label>("lblUpgraded1").IsVisible);
            Assert.False(Settings.UpgradePurchased);

            // Once the store completes purchases, the same tap records the purchase, its state and
            // a token, and going back shows no banner.
            Store.CompletePurchases();
            Do("tap btnUpgrade");
            Assert.True(Settings.UpgradePurchased);
            Assert.Equal("Purchased", Settings.PurchaseState);
            Assert.NotEqual("", Settings.PurchaseToken);
            Assert.DoesNotContain("[ ad banner ]", Do("back"));
            Do("tap " + AppResource.Upgrade);
            Assert.False(View<Button>("btnUpgrade").IsVisible);
            Assert.True(View<Label>("lblUpgraded1").IsVisible);

            Environment.SetEnvironmentVariable("DEVICE_LOCATION", "25.8,-80.2");
            // Eight days since the first request and five requests today set the usage that the
            // purchase lifts. Locate still gives the weather for Miami at 25.8,-80.2 and shows the
            // pin icon.
            Settings.DateFirstWeatherDataRequest = DateTime.Now.AddDays(-8);
            Settings.DateLastDayRequest = DateTime.Now;
            Settings.NumberUsedToday = 5;
            Do("back", "tap Locate");
            Assert.Equal("Weather for: Miami", View<Label>("lblLocation").Text);
            Assert.Equal("ic_pin_drop_black_48dp.png", ((FileImageSource)View<ToolbarItem>("tlbrLocate").IconImageSource).File);
        }

        [Fact]
        public void PurchaseTheStoreHoldsIsFound()
        {
            // The purchase is held in the store before Start, so locating finds it with no alert
            // and drops the banner. After the flag is cleared, opening the Upgrade page finds the
            // purchase again.
            Store.HoldPurchase(Upgrade);
            Environment.SetEnvironmentVariable("DEVICE_LOCATION", "25.8,-80.2");
            Start();
            Assert.DoesNotContain("ALERT", Do("tap Locate"));
            Assert.True(Settings.UpgradePurchased);
            Assert.DoesNotContain("[ ad banner ]", Phone.Screen());
            Settings.UpgradePurchased = false;
            Do("tap " + AppResource.Upgrade);
            Assert.True(Settings.UpgradePurchased);
            Assert.True(View<Label>("lblUpgraded1").IsVisible);
        }

        [Fact]
        public void ShareCopiesTheStoreLink()
        {
            Start();
            string screen = Do("tap " + AppResource.ShareApp);
            // Sharing puts the store link on the clipboard and confirms with an alert.
            Assert.Contains("Clipboard: https://play.google.com/store/apps/details?id=YOUR_APP_ID", screen);
            Assert.Contains("ALERT " + AppResource.ShareMessageTitle, screen);
        }

        [Fact]
        public void AdBannerRefreshesAfterACalculationUntilPaid()
        {
            // The banner shows while unpaid. One calculation refreshes the ad once, and after the
            // upgrade flag is set a further calculation does not.
            Assert.Contains("[ ad banner ]", Start());
            int refreshes = 0;
            View<AdControlView>("AdView").RaiseRefreshAd += () => refreshes++;
            Do("type Temperature 20", "type RelHumidity 50");
            Assert.Equal(1, refreshes);
            Settings.UpgradePurchased = true;
            Do("type RelHumidity 40");
            Assert.Equal(1, refreshes);
        }
    }
}
