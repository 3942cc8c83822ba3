/*
 * Builds the dew point and humidity calculator page: the user's temperature, dew point (or
 * wet-bulb) and humidity entries, plus optional fetched weather, drive a humidity gauge, a
 * heat-index gauge and a wind-chill gauge. Focus-loss handlers validate an entry, then call
 * SetDisplayItems to pick a display mode from the temperature, CheckTempAndCalcRHorDP to fill
 * whichever of dew point or humidity was not typed, and the Evaluate methods to update labels and
 * arrows. LastCalced and displayMode are the shared state that carry these choices between events.
 * RetrieveWeatherData fills the entries from a weather service or from cached Settings, after the
 * permission and trial checks in CheckPurchaseOr7DayTrial. Temperatures are converted to
 * Fahrenheit for the mode, heat-index and wind-chill thresholds, and to Celsius for the humidity
 * formulas.
 */
using System;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using System.Threading;
using Xamarin.Essentials;
using System.Threading.Tasks;
using DewPoint.Models;
using DewPoint.Resources;
using Newtonsoft.Json;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.Accordion;
using Microsoft.AppCenter.Analytics;
using System.Collections.ObjectModel;

namespace DewPoint
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Lets MainPage_SizeChanged skip the first size event, which arrives while the page is
        /// laid out for the first time; every later event repositions the humidity arrow.
        /// </summary>
        bool openingPage = true;
        /// <summary>
        /// Holds "RelHumidity" when humidity is the derived value, so it is recomputed from dew
        /// point, or "DewPoint" when dew point is derived from humidity. CheckTempAndCalcRHorDP
        /// reads it to decide which way to calculate.
        /// </summary>
        private string LastCalced;
        /// <summary>
        /// Static, so one timer is shared by all instances of the page; it hides the save icon 15
        /// seconds after it is shown and is disposed and replaced whenever it is restarted.
        /// </summary>
        private static Timer Timer15Sec;

        /// <summary>
        /// Magnus-form constants, used with temperatures in °C by CalcRelHumidity and CalcDewPoint.
        /// </summary>
        private static readonly double DpK1 = 17.626;       // Constant for Dew Point claculations
        private static readonly double DpK2 = 243.04;       // Constant for Dew Point claculations
        /// <summary>
        /// WbK1–WbK4 feed the humidity-from-wet-bulb formula in CalcRelHumidity; WbK5–WbK10 feed
        /// the wet-bulb-from-humidity formula in CalcDewPoint.
        /// </summary>
        private static readonly double WbK1 = 6.112;        // Constant for Wet Bulb claculations
        private static readonly double WbK2 = 17.502;       // Constant for Wet Bulb claculations
        private static readonly double WbK3 = 240.97;       // Constant for Wet Bulb claculations
        private static readonly double WbK4 = 0.6687451584; // Constant for Wet Bulb claculations
        private static readonly double WbK5 = 0.151977;     // Constant for Wet Bulb claculations
        private static readonly double WbK6 = 8.313659;     // Constant for Wet Bulb claculations
        private static readonly double WbK7 = 1.676331;     // Constant for Wet Bulb claculations
        private static readonly double WbK8 = 0.00391838;   // Constant for Wet Bulb claculations
        private static readonly double WbK9 = 0.023101;     // Constant for Wet Bulb claculations
        private static readonly double WbK10 = 4.68605;     // Constant for Wet Bulb claculations

        /// <summary>
        /// The trial window is counted from Settings.DateFirstWeatherDataRequest; once it has
        /// passed, weather retrievals are limited per calendar day unless the upgrade was bought.
        /// </summary>
        private readonly int NumberOfDaysTrialAllowed = 7;
        private readonly int NumberOfRetrievalsPerDayAllowed = 3;
        /// <summary>
        /// OnAppearing auto-fills weather again only if the last auto-fill was at least this many
        /// minutes ago, or if the app has just started.
        /// </summary>
        private readonly int AutoUpdateMinutes = 5;

        /// <summary>
        /// Last mode chosen by SetDisplayItems; it starts as the enum's default value and is
        /// compared there so the accordion panels are only rearranged when the mode changes.
        /// </summary>
        DisplayMode displayMode;

        /// <summary>
        /// Restores the saved unit choice and hooks the size handler; the startup event is sent to
        /// App Center Analytics.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();

            // Track is called before IsFirstLaunchForCurrentVersion is read, so that property
            // reflects this launch.
            VersionTracking.Track();

            // Setting IsChecked here can raise the radio buttons' StateChanged handlers, which
            // only convert fields that already hold numbers.
            if (Settings.sUnits == "C") rbC.IsChecked = true;
            else rbF.IsChecked = true;

            SizeChanged += MainPage_SizeChanged;

            // Clearing HideNewFeatures makes OnAppearing show the new-features alert once after
            // each new version is installed.
            if (VersionTracking.IsFirstLaunchForCurrentVersion) Settings.HideNewFeatures = false;
            Analytics.TrackEvent("Weather Feel started");
        }

        /// <summary>
        /// Runs each time the page becomes visible, including on return from the settings, info and
        /// upgrade pages, so every settings-driven part of the UI is refreshed here.
        /// </summary>
        protected override async void OnAppearing()
        {
            AccItemHeatIndexGraphic.IsExpanded = false;
            AccItemWindChillGraphic.IsExpanded = false;
            SfAccordianGraphic.AnimationDuration = 1000;

            // The alert is awaited before the flag is set, so it is shown again if the page closes
            // before the user dismisses it.
            if (!Settings.HideNewFeatures)
            {
                await DisplayAlert(AppResource.TitleNewFeature, AppResource.NewFeatureText, AppResource.ConfirmOK);
                Settings.HideNewFeatures = true;
            }

            // When the wet-bulb option is on, a combo box replaces the fixed "Dew Point:" label
            // and restores the last chosen mode; the mode string is compared literally in
            // CalcRelHumidity and CalcDewPoint.
            if (Settings.ShowWetBulbOption)
            {
                LblDewPoint.IsVisible = false;
                comboMode.IsVisible = true;

                if (Settings.CurrnetModeChoice == "Dew Point:") comboMode.SelectedIndex = 0;
                else comboMode.SelectedIndex = 1;
            }
            else
            {
                LblDewPoint.IsVisible = true;
                comboMode.IsVisible = false;
                customLabel.Text = "Dew Point:";
                Settings.CurrnetModeChoice = "Dew Point:";
                if (DewPoint.IsNumber && Temperature.IsNumber)
                {
                    // When wet-bulb mode becomes unavailable, humidity is recomputed as a dew
                    // point calculation, for a dew point that does not exceed the temperature.
                    if (Convert.ToDouble(DewPoint.Text) <= Convert.ToDouble(Temperature.Text))
                    {
                        RelHumidity.Text = CalcRelHumidity();
                        await SetArrow();
                    }
                }
            }

            // A purchased upgrade removes the ad view from the grid; CheckPurchaseOr7DayTrial does
            // the same when it detects a purchase.
            if (Settings.UpgradePurchased) MainGrid.Children.Remove(AdView);

            // Greys the locate icon when the trial is over and today's retrievals have reached the
            // daily limit. With a first request on day 0, the limit applies from day 8 onward, and
            // with 3 allowed the icon is grey after the third retrieval that day.
            bool locateUsedUp = false;
            if (!Settings.UpgradePurchased)
            {
                DateTime dtToday = DateTime.Now.Date;
                // The stored dates are converted to local time, so the day comparisons follow the
                // device's calendar day.
                DateTime dtEndDate = Settings.DateFirstWeatherDataRequest.AddDays(NumberOfDaysTrialAllowed).ToLocalTime();
                if (dtToday > dtEndDate.Date)
                {
                    DateTime dtRequestDay = Settings.DateLastDayRequest.ToLocalTime();
                    if (dtRequestDay.Date == DateTime.Now.Date)
                    {
                        if (Settings.NumberUsedToday >= NumberOfRetrievalsPerDayAllowed) 
                        {
                            locateUsedUp = true;
                        }
                    }
                }
            }

            if (locateUsedUp)
                tlbrLocate.IconImageSource = "ic_pin_drop_gray_48dp.png";
            else
                tlbrLocate.IconImageSource = "ic_pin_drop_black_48dp.png";

            // The estimate-indoor-humidity row is shown unless the user turned it off in settings.
            slEstHumidity.IsVisible = !Settings.HideEstimateIndoorHumidity;

            // Celsius users get km/h or m/s depending on Settings.WindUnits; Fahrenheit users
            // always see mph.
            if ((bool)rbC.IsChecked)
            {
                if (Settings.WindUnits == "KPH")
                    LblWindUnit.Text = "Wind (K/h):";
                else
                    LblWindUnit.Text = "Wind (m/s):";
            }
            else
            {
                LblWindUnit.Text = "Wind (mph):";
            }

            if (Settings.EnableAutoWeatherDataFill)
            {

                // Equivalent to App.IsAppStarted or the last auto-load being more than
                // AutoUpdateMinutes old. For example, coming back to the page 3 minutes after an
                // auto-load fetches nothing, while 6 minutes later it fetches again and resets the
                // timestamp.
                if (!(!App.IsAppStarted && App.AutoLoadTime >= DateTime.Now.AddMinutes(-AutoUpdateMinutes)))
                {
                    RetrieveWeatherData();
                    App.IsAppStarted = false;
                    App.AutoLoadTime = DateTime.Now;
                }
            }

            // The two strings must match Settings.CurrnetModeChoice exactly, because the mode
            // checks compare against "Dew Point:".
            ObservableCollection<string> comboSourceList = new ObservableCollection<string>() { "Dew Point:", "Wet Bulb:" };
            comboMode.DataSource = comboSourceList;
        }

        /// <summary>
        /// Runs on a thread-pool thread, so hiding the save icon is marshalled to the main thread;
        /// the timer is disposed after its first tick, so its 15-second period never repeats.
        /// </summary>
        private void TimerFinished(Object state)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                ImgSave.IsVisible = false;
            });

            Timer15Sec.Dispose();
        }

        /// <summary>
        /// After the first layout, any size change (such as rotation) changes ColorBar.Width, so
        /// the humidity arrow is moved to match the new width.
        /// </summary>
        private async void MainPage_SizeChanged(object sender, EventArgs e)
        {
            if(openingPage)
            {
                openingPage = false;
            }
            else
            {
                await SetArrow();
            }
        }

        /// <summary>
        /// Switching between dew point and wet-bulb changes how the same DewPoint entry is read, so
        /// humidity is recomputed from it with the newly selected formula.
        /// </summary>
        private async void comboMode_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            customLabel.Text = e.Value.ToString();
            Settings.CurrnetModeChoice = e.Value.ToString();
            if (DewPoint.IsNumber && Temperature.IsNumber)
            {
                RelHumidity.Text = CalcRelHumidity();
                await SetArrow();
            }
        }

        /// <summary>
        /// A missing temperature clears every gauge. Otherwise the display mode is chosen first,
        /// because the humidity calculation and the evaluation that follows depend on it.
        /// </summary>
        private async void Temperature_Unfocused(object sender, FocusEventArgs e)
        {
            if (!Temperature.IsNumber)
            {
                await DisplayAlert(AppResource.TitleTempRequired, AppResource.TempRequiredText, AppResource.ConfirmOK);
                ResetDisplayedData();
            }
            else
            {
                displayMode = await SetDisplayItems();

                // Wind chill needs no humidity, so that mode is evaluated even when neither dew
                // point nor humidity has been entered. The Error mode, which SetDisplayItems
                // returns for a non-numeric temperature, falls to default and does nothing.
                if (await CheckTempAndCalcRHorDP() || displayMode == DisplayMode.WindChill)
                {
                    switch (displayMode)
                    {
                        case DisplayMode.Comfort:
                            await EvaluateComfort();
                            break;

                        case DisplayMode.HeatIndex:
                            await EvaluateHeatIndex();
                            break;

                        case DisplayMode.WindChill:
                            await EvaluateWindChill();
                            break;

                        default:
                            break;
                    }

                    // The ad is refreshed and the "Weather for" location label is hidden, since
                    // the values are now the user's own rather than fetched data.
                    if (!Settings.UpgradePurchased) AdView.RefreshAd();
                    lblLocation.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// While the save icon is shown, each edit of the temperature restarts its 15-second
        /// countdown, so the icon stays visible while the user adjusts the value.
        /// </summary>
        private void Temperature_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(ImgSave.IsVisible)
            {
                // Stop timer and clear.
                if (Timer15Sec != null)
                {
                    Timer15Sec.Dispose();
                    Timer15Sec = null;
                }

                // Start up timer.
                AutoResetEvent autoEvent = new AutoResetEvent(false);
                Timer15Sec = new Timer(TimerFinished, autoEvent, 15000, 15000);
            }
        }

        /// <summary>
        /// Wind speed only affects wind chill, so leaving the wind field re-evaluates just that
        /// gauge.
        /// </summary>
        private async void EntWindSpeed_Unfocused(object sender, FocusEventArgs e)
        {
            await EvaluateWindChill();
        }

        /// <summary>
        /// A typed dew point makes humidity the derived value. The dew point must not exceed the
        /// temperature; both are compared in the same displayed unit, so no conversion is needed.
        /// </summary>
        private async void DewPoint_Unfocused(object sender, FocusEventArgs e)
        {
            LastCalced = "RelHumidity";

            if (!DewPoint.IsNumber)
                ResetDisplayedData("NotWindChill");
            else if (!Temperature.IsNumber)
                await DisplayAlert(AppResource.TitleTempRequired, AppResource.TempRequiredText, AppResource.ConfirmOK);
            else
            {
                // An out-of-range dew point clears only the humidity and heat-index displays;
                // "NotWindChill" keeps the wind-chill gauge, which does not depend on humidity.
                if (Convert.ToDouble(DewPoint.Text) > Convert.ToDouble(Temperature.Text))
                {
                    await DisplayAlert(AppResource.TitleDewPointOOR, AppResource.DewPointOORText, AppResource.ConfirmOK);
                    ResetDisplayedData("NotWindChill");
                }
                else
                {
                    // CheckTempAndCalcRHorDP sees LastCalced as "RelHumidity" and recomputes
                    // humidity; EvaluateComfort then moves the humidity arrow, and the heat index
                    // is refreshed as well when that mode is active.
                    if (await CheckTempAndCalcRHorDP())
                    {
                        await EvaluateComfort();
                        if(displayMode == DisplayMode.HeatIndex) await EvaluateHeatIndex();

                        if (!Settings.UpgradePurchased) AdView.RefreshAd();
                        lblLocation.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// The estimate-indoor-humidity button is drawn black, as usable, only when a dew point
        /// exists and the temperature is at most 68 °F; otherwise it is greyed.
        /// </summary>
        private void DewPoint_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (DewPoint.IsNumber && Temperature.ToDoubleF(rbC, rbF) <= 68)
                btnEstHumidity.TextColor = Color.Black;
            else
                btnEstHumidity.TextColor = Color.FromHex("#FFB0B0B0");
        }

        /// <summary>
        /// A typed humidity makes dew point the derived value; it must lie between 0 and 100
        /// inclusive.
        /// </summary>
        private async void RelHumidity_Unfocused(object sender, FocusEventArgs e)
        {
            LastCalced = "DewPoint";

            if (!RelHumidity.IsNumber)
                ResetDisplayedData("NotWindChill");
            else if (Convert.ToDouble(RelHumidity.Text) > 100 || Convert.ToDouble(RelHumidity.Text) < 0)
            {
                await DisplayAlert(AppResource.TitleRelativeHumidityOOR, AppResource.RelativeHumidityOORText, AppResource.ConfirmOK);
                // For an out-of-range humidity the typed text is kept so the user can correct it,
                // while the gauges are cleared and the humidity arrow is dimmed.
                ResetDisplayedData("NotWindChill", clearRelHumudity: "No");
                await SetArrow(true);
            }
            else if (!Temperature.IsNumber)
                await DisplayAlert(AppResource.TitleTempRequired, AppResource.TempRequiredText, AppResource.ConfirmOK);
            else
            {
                 if (await CheckTempAndCalcRHorDP())
                {
                    await EvaluateComfort();
                    if (displayMode == DisplayMode.HeatIndex) await EvaluateHeatIndex();

                    if (!Settings.UpgradePurchased) AdView.RefreshAd();
                    lblLocation.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Only the stored unit is updated on tap; converting the displayed values is left to the
        /// StateChanged handlers.
        /// </summary>
        private void rbCelcius_Tapped(object sender, EventArgs e)
        {
            Settings.sUnits = "C";
        }

        private void rbFarenheit_Tapped(object sender, EventArgs e)
        {
            Settings.sUnits = "F";
        }

        /// <summary>
        /// IsChecked is nullable, so the test passes for true and for null. Every numeric field and
        /// label is converted to Celsius and rounded to a whole number, so repeated switching can
        /// shift a value by a degree.
        /// </summary>
        private void RbC_StateChanged(object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
            if (rbC.IsChecked != false)
            {
                if(Temperature.IsNumber) Temperature.Text = Utils.FtoC(Convert.ToDouble(Temperature.Text)).ToString("0");
                if(DewPoint.IsNumber) DewPoint.Text = Utils.FtoC(Convert.ToDouble(DewPoint.Text)).ToString("0");
                // The heat-index label is converted only when it holds text. The wind label
                // follows Settings.WindUnits as in OnAppearing.
                if(LblHeatIndex.Text != "") LblHeatIndex.Text = Utils.sFtoC(LblHeatIndex.Text);
                if (Settings.WindUnits == "KPH")
                    LblWindUnit.Text = "Wind (K/h):";
                else
                    LblWindUnit.Text = "Wind (m/s):";
                if (EntWindSpeed.IsNumber) EntWindSpeed.Text = Utils.WindtoC(Convert.ToDouble(EntWindSpeed.Text)).ToString("0");
                LblWindChill.Text = Utils.sFtoC(LblWindChill.Text);
                Settings.sUnits = "C";
            }
        }

        /// <summary>
        /// Mirror of RbC_StateChanged: displayed values are converted to Fahrenheit and mph and
        /// rounded to whole numbers.
        /// </summary>
        private void RbF_StateChanged(object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
            if (rbF.IsChecked != false)
            {
                if (Temperature.IsNumber) Temperature.Text = Utils.CtoF(Convert.ToDouble(Temperature.Text)).ToString("0");
                if (DewPoint.IsNumber) DewPoint.Text = Utils.CtoF(Convert.ToDouble(DewPoint.Text)).ToString("0");
                if (LblHeatIndex.Text != "") LblHeatIndex.Text = Utils.sCtoF(LblHeatIndex.Text);
                LblWindUnit.Text = "Wind (mph):";
                if (EntWindSpeed.IsNumber) EntWindSpeed.Text = Utils.WindtoMPH(Convert.ToDouble(EntWindSpeed.Text)).ToString("0");
                LblWindChill.Text = Utils.sCtoF(LblWindChill.Text);
                Settings.sUnits = "F";
            }
        }

        private void SfRbTempScale_CheckedChanged(object sender, Syncfusion.XForms.Buttons.CheckedChangedEventArgs e)
        {
        }
        
        /// <summary>
        /// The toolbar items share this handler and are told apart by their Priority values 0 to 4;
        /// any other value does nothing.
        /// </summary>
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if(((ToolbarItem)sender).Priority == 0)
            {
                await Navigation.PushAsync(new InfoPage());
            }
            else if (((ToolbarItem)sender).Priority == 1)
            {
                await Navigation.PushAsync(new SettingsPage());
            }
            else if (((ToolbarItem)sender).Priority == 2)
            {
                // The share action copies a store link to the clipboard, then tells the user and
                // logs the event.
                await Clipboard.SetTextAsync("https://play.google.com/store/apps/details?id=YOUR_APP_ID");
                await DisplayAlert(AppResource.ShareMessageTitle, AppResource.ShareMessageText, AppResource.ConfirmOK);
                Analytics.TrackEvent("App Shared");
            }
            else if (((ToolbarItem)sender).Priority == 3)
            {
                await Navigation.PushAsync(new UpgradePage());
            }
            else if (((ToolbarItem)sender).Priority == 4)
            {
                await Navigation.PushAsync(new AboutPage());
            }

        }

        /// <summary>
        /// The locate button performs the same retrieval as the automatic fill, including its
        /// permission and trial checks.
        /// </summary>
        private void TlbrLocate_Clicked(object sender, EventArgs e)
        {
            RetrieveWeatherData();
        }

        /// <summary>
        /// Estimates indoor humidity by keeping the outdoor dew point and replacing the temperature
        /// with the saved indoor temperature. For example, a 15 °C dew point with a 25 °C room
        /// gives 54%.
        /// </summary>
        private async void btnEstHumidity_Clicked(object sender, EventArgs e)
        {
            // Snaps the wind-chill arrow to the right end of the bar with no animation before the
            // estimate replaces the temperature.
            await ArrowWindChill.TranslateTo(1 * ColorBarHI.Width, 0, 0, Easing.Linear);

            if (Temperature.IsNumber)
                if (Temperature.ToDoubleF(rbC, rbF) > 68)
                {
                    // DisplayAlert returns true for its first button, which here is labelled
                    // Cancel, so choosing Cancel aborts the estimate for rooms warmer than 68 °F.
                    if (await DisplayAlert(AppResource.EstimatedIndoorHumidityWarningTitle, AppResource.EstimatedIndoorHumidityWarningText, AppResource.ConfirmCancel, AppResource.ConfirmCalculate))
                        return;
                }

            if (!DewPoint.IsNumber)
                await DisplayAlert(AppResource.EstHumidityAlertTitle, AppResource.EstHumidityAlertMessage, AppResource.ConfirmOK);
            else
            {
                // The saved indoor temperature is kept in °F and converted when Celsius is
                // selected.
                Temperature.Text = ((bool)rbC.IsChecked) ? Utils.sFtoC(Settings.LastIndoorTemp) : Settings.LastIndoorTemp;
                // Humidity is computed before the mode is chosen, so SetArrow has a number to
                // place.
                RelHumidity.Text = CalcRelHumidity();
                displayMode = await SetDisplayItems();
                await SetArrow();
                lblLocation.IsVisible = false;

                double temp = Temperature.ToDoubleF(rbC, rbF);
                if (DewPoint.IsNumber && temp <= 68)
                    btnEstHumidity.TextColor = Color.Black;
                else
                    btnEstHumidity.TextColor = Color.FromHex("#FFB0B0B0");
                // Shows the save icon, which lets the user store this temperature as the default,
                // and hides it again after 15 seconds.
                ImgSave.IsVisible = true;

                // Start up timer.
                Timer15Sec?.Dispose();
                AutoResetEvent autoEvent = new AutoResetEvent(false);
                Timer15Sec = new Timer(TimerFinished, autoEvent, 15000, 15000);
            }
        }

        /// <summary>
        /// The value is stored in °F and rounded, whatever unit is displayed, to match how
        /// btnEstHumidity_Clicked reads it back.
        /// </summary>
        private async void SaveImage_Tapped(object sender, EventArgs e)
        {
            if (await DisplayAlert("Save Default Room Temperature", "Do you want to save " + Temperature.Text + " as your default room temperature?", "OK", "Cancel"))
            {
                Settings.LastIndoorTemp = Temperature.ToDoubleF(rbC, rbF).ToString("0");
                ImgSave.IsVisible = false;
                Timer15Sec.Dispose();
            }
        }

        private async void InfoImage_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new IndoorHumidityInfoPage());
        }

        /// <summary>
        /// Returns false only when the trial is over, today's limit is used up and the user still
        /// has not upgraded; in that case it shows cached weather itself. Every other path returns
        /// true and lets RetrieveWeatherData continue.
        /// </summary>
        private async Task<bool> CheckPurchaseOr7DayTrial()
        {
            if (!Settings.UpgradePurchased)
            {
                // A purchase found in the store is saved to Settings, so later calls skip the
                // store check.
                if (await InAppBilling.WasItemPurchased())
                {
                    Settings.UpgradePurchased = true;
                    MainGrid.Children.Remove(AdView);
                }
                else
                {
                    // Display 7 day trial.
                    if (!Settings.HideFirstLocationNag)
                    {
                        // The first-use notice starts the trial clock: DateFirstWeatherDataRequest
                        // is set to now whatever the user answers, and the notice is not shown
                        // again.
                        string sAlertMessage = AppResource.FirstLocationNag1 + Environment.NewLine + Environment.NewLine;
                        sAlertMessage += AppResource.FirstLocationNag2 + Environment.NewLine + Environment.NewLine + AppResource.ThankYou;
                        bool answer = await DisplayAlert(AppResource.TitleGetWeathDataTrial, sAlertMessage, AppResource.ConfirmUpgrade, AppResource.ConfirmCancel);
                        Settings.DateFirstWeatherDataRequest = DateTime.Now;
                        Settings.HideFirstLocationNag = true;

                        if (answer)
                        {
                            await InAppBilling.Process();
                        }
                    }

                    // Trial end is the first request date plus NumberOfDaysTrialAllowed days, and
                    // limits apply only on days after that end date.
                    DateTime dtToday = DateTime.Now.Date;
                    DateTime dtEndDate = Settings.DateFirstWeatherDataRequest.AddDays(NumberOfDaysTrialAllowed).ToLocalTime();
                    if (dtToday > dtEndDate.Date && !Settings.UpgradePurchased)
                    {
                        DateTime dtRequestDay = Settings.DateLastDayRequest.ToLocalTime();
                        // The first request on a new day resets the daily counter and stamps
                        // today's date; the counter is reset only here, after the trial has ended.
                        if (dtRequestDay.Date < DateTime.Now.Date)
                        {
                            Settings.TodayAlreadyRequested = false;
                            Settings.NumberUsedToday = 0;
                            Settings.DateLastDayRequest = DateTime.Now;
                        }
                        else
                        {
                            DateTime dtRequest = Settings.DateLastDayRequest.ToLocalTime();
                            if (dtRequest.Date == DateTime.Now.Date)
                            {
                                // With 3 retrievals allowed, this branch is reached from the
                                // fourth attempt on that day, because RetrieveWeatherData counts
                                // each one after it completes.
                                if (Settings.NumberUsedToday >= NumberOfRetrievalsPerDayAllowed) 
                                {
                                    tlbrLocate.IconImageSource = "ic_pin_drop_gray_48dp.png";
                                    string sAlertMessage = AppResource.WeatherTrialExpiredText1 + Environment.NewLine + Environment.NewLine;
                                    sAlertMessage += AppResource.WeatherTrialExpiredText2;
                                    if (await DisplayAlert(AppResource.TitleWeatherTrialExpired, sAlertMessage, AppResource.ConfirmUpgrade, AppResource.ConfirmCancel))
                                        await InAppBilling.Process();

                                    // While the limit is reached and the user has not upgraded,
                                    // the last cached weather is shown instead, and false stops
                                    // RetrieveWeatherData before it fetches or counts.
                                    if (!Settings.UpgradePurchased)
                                    {
                                        Temperature.Text = ((bool)rbF.IsChecked) ? Settings.sTemp : Utils.sFtoC(Settings.sTemp);
                                        RelHumidity.Text = Settings.sRelHum;
                                        EntWindSpeed.Text = ((bool)rbF.IsChecked) ? Settings.sWindSpeed : Utils.WindtoC(Convert.ToDouble(Settings.sWindSpeed)).ToString("0");
                                        lblLocation.Text = AppResource.WeatherDataCityText1 + Settings.sLocation + AppResource.WeatherDataCityText2;
                                        lblLocation.IsVisible = true;
                                        DewPoint.Text = CalcDewPoint();
                                        LastCalced = "RelHumidity";
                                        await SetArrow();
                                        return false;
                                    }
                                    // Reached only when the upgrade dialog just led to a purchase,
                                    // so the locate icon is shown as active again.
                                    tlbrLocate.IconImageSource = "ic_pin_drop_black_48dp.png";
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the heat index in °F, the temperature itself when the formula adds nothing, or
        /// -1 when the temperature is below 80 °F. Humidity is the raw entry as a percentage.
        /// </summary>
        private double CalcHeatIndexF()
        {
            double tempF = Convert.ToDouble(Temperature.Text);
            if ((bool)rbC.IsChecked) 
                tempF = Utils.CtoF(tempF);

            double RelHum = Convert.ToDouble(RelHumidity.Text);

            // Regression in °F and percent humidity. For 90 °F and 50% it gives about 94.6, shown
            // as 95 in the Extreme Caution band.
            double dHIF = -42.379 + 2.04901523 * tempF + 10.14333127 * RelHum - 0.22475541 * tempF * RelHum - 0.00683783 * tempF * tempF - 0.05481717 * RelHum * RelHum + 0.00122874 * tempF * tempF * RelHum + 0.00085282 * tempF * RelHum * RelHum - 0.00000199 * tempF * tempF * RelHum * RelHum;

            // Below 40% humidity, or when the formula does not exceed the temperature, the
            // temperature is returned. The -1 result makes EvaluateHeatIndex leave the display
            // unchanged.
            if (tempF >= 80 && RelHum >= 40 && dHIF > tempF)
                return dHIF;
            else if (tempF >= 80)
                return tempF;
            else
                return -1;
        }

        /// <summary>
        /// Derives humidity from temperature and the DewPoint entry, which in wet-bulb mode holds
        /// the wet-bulb temperature. Inputs are converted to °C first because the constants are
        /// Celsius-based.
        /// </summary>
        private string CalcRelHumidity()
        {
            // Constants for August – Roche – Magnus Equation
            // K1, K2 from http://en.wikipedia.org/wiki/Dew_point
            // K1 = 17.625 & K2 = 243.04 for liquid water from http://en.wikipedia.org/wiki/Vapour_pressure_of_water
            // K5,K6,K7,K8,K9,K10,K11 from: Bolton, D. (1980), Mon. Wea. Rev., Vol 108, 
            // pg. 1046 Computation of equivalent potential temperature calculation

            double dRelHum = 0;
            double dTemp = Convert.ToDouble(Temperature.Text);
            double dDewPt = Convert.ToDouble(DewPoint.Text);
            if(Convert.ToBoolean(rbF.IsChecked))
            {
                dTemp = Utils.FtoC(dTemp);
                dDewPt = Utils.FtoC(dDewPt);
            }

            // Magnus ratio of saturation at the dew point to saturation at the air temperature.
            // For 25 °C and a 15 °C dew point, exp(1.0246)/exp(1.6440) ≈ 0.538, returned as "54".
            if (Settings.CurrnetModeChoice == "Dew Point:")
            {
                dRelHum = 100 * Math.Exp(DpK1 * dDewPt / (DpK2 + dDewPt)) / Math.Exp(DpK1 * dTemp / (DpK2 + dTemp));
            }
            else
            {
                // Saturation vapour pressure at the air temperature; the next line subtracts a
                // term proportional to the wet-bulb depression from the saturation value at the
                // wet-bulb temperature and divides by this one.
                double dSatVapPress = WbK1 * Math.Exp(WbK2 * dTemp / (WbK3 + dTemp));
                dRelHum = (WbK1 * Math.Exp(WbK2 * dDewPt / (WbK3 + dDewPt)) - WbK4 * (1 + 0.00115 * dDewPt) * (dTemp - dDewPt)) / dSatVapPress * 100;
            }

            LastCalced = "RelHumidity";
            // The result is rounded to a whole percent; this string is what SetArrow and the
            // heat-index formula read back.
            return dRelHum.ToString("0");
        }

        /// <summary>
        /// Inverse of CalcRelHumidity: from temperature and humidity it gives the dew point, or in
        /// wet-bulb mode the wet-bulb temperature, in the displayed unit and rounded to a whole
        /// number.
        /// </summary>
        private string CalcDewPoint()
        {
            // Constants for August – Roche – Magnus Equation
            // K1, K2 from http://en.wikipedia.org/wiki/Dew_point
            // K1 = 17.625 & K2 = 243.04 for liquid water from http://en.wikipedia.org/wiki/Vapour_pressure_of_water
            // K5,K6,K7,K8,K9,K10,K11 from: Bolton, D. (1980), Mon. Wea. Rev., Vol 108, 
            // pg. 1046 Computation of equivalent potential temperature calculation

            double dResult = 0;
            double dTemp = Convert.ToDouble(Temperature.Text);
            if (Convert.ToBoolean(rbF.IsChecked))
                dTemp = Utils.FtoC(dTemp);

            double dRelHum = Convert.ToDouble(RelHumidity.Text);

            if (Settings.CurrnetModeChoice == "Dew Point:")
            {
                // Magnus inversion. For 25 °C and 54%, ln(0.54) + 1.6440 = 1.0278, and 243.04 ×
                // 1.0278 / (17.626 − 1.0278) ≈ 15.0, giving "15".
                dResult = DpK2 * (Math.Log(dRelHum / 100) + DpK1 * dTemp / (DpK2 + dTemp)) / (DpK1 - Math.Log(dRelHum / 100) - DpK1 * dTemp / (DpK2 + dTemp));
            }
            else
            {
                // Empirical wet-bulb fit that takes the air temperature in °C and the humidity as
                // a percentage.
                dResult = dTemp * Math.Atan(WbK5 * Math.Pow((dRelHum + WbK6), 0.5)) + Math.Atan(dTemp + dRelHum) - Math.Atan(dRelHum - WbK7) + WbK8 * Math.Pow(dRelHum, 1.5) * Math.Atan(WbK9 * dRelHum) - WbK10;
            }

            // The °C result is converted back to °F when Fahrenheit is selected, so it can go
            // straight into the DewPoint entry.
            if (Convert.ToBoolean(rbF.IsChecked))
                dResult = Utils.CtoF(dResult);

            LastCalced = "DewPoint";
            return dResult.ToString("0");
        }

        /// <summary>
        /// Returns wind chill in °F, or -5000 meaning that no value should be shown.
        /// </summary>
        private double CalcWindChillF()
        {
            double dTempF = Temperature.ToDoubleF(rbC, rbF);
            double dWindMPH = EntWindSpeed.ToDoubleMPH(rbC);
            // The -5000 temperature and -1 wind values returned by the conversion helpers are
            // treated as missing input and passed on as -5000.
            if (dTempF == -5000 || dWindMPH == -1) return -5000;

            // At 2 mph or less the wind chill equals the air temperature.
            if (dWindMPH <= 2) return dTempF;

            // Wind-chill formula in °F and mph. For 20 °F and 10 mph, 10^0.16 ≈ 1.445, giving
            // about 8.9 °F, shown as 9.
            double dResult = 35.74 + 0.6215 * dTempF - 35.75 * Math.Pow(dWindMPH, 0.16) + 0.4275 * dTempF * Math.Pow(dWindMPH, 0.16);
            // Above 40 °F no wind chill is given and -5000 clears the gauge.
            if (dTempF <= 40)
                return dResult;
            else
                return -5000;
        }

        /// <summary>
        /// The humidity arrow moves in proportion to the percentage, e.g. 54% places it at 0.54 of
        /// ColorBar.Width; clearing slides it back to the left and dims it to 0.1 opacity.
        /// </summary>
        private async Task SetArrow(bool clear = false)
        {
            if (!clear)
            {
                Arrow.Opacity = 1;
                // RelHumidity must hold a number when this runs, which is why callers set it
                // before calling.
                await Arrow.TranslateTo((Convert.ToDouble(RelHumidity.Text) * ColorBar.Width) / 100.0, 0, 400, Easing.CubicInOut);
            }
            else
            {
                await Arrow.TranslateTo(0, 0, 400, Easing.CubicInOut);
                Arrow.Opacity = 0.1;
            }
        }

        /// <summary>
        /// The heat-index gauge spans 80–130 °F (26.67–54.44 °C). For example, 95 °F gives (95 −
        /// 80) / 50 = 0.3 of the bar width.
        /// </summary>
        private async Task SetArrowHI(bool clear = false)
        {
            if (!clear)
            {
                ArrowHI.Opacity = 1;

                double HIMax = 0;
                double HIMin = 0;

                HIMax = ((bool)rbC.IsChecked) ? 54.44 : 130;
                HIMin = ((bool)rbC.IsChecked) ? 26.67 : 80;

                double relLocation = (Convert.ToDouble(LblHeatIndex.Text) - HIMin) / (HIMax - HIMin);
                // Values past the top are pinned at 0.98 so the arrow stays within the bar.
                if(relLocation > 1) relLocation = .98;

                await ArrowHI.TranslateTo(relLocation * ColorBarHI.Width, 0, 400, Easing.CubicInOut);
            }
            else
            {
                await ArrowHI.TranslateTo(0, 0, 400, Easing.CubicInOut);
                ArrowHI.Opacity = 0.1;
            }
        }

        /// <summary>
        /// Places the wind-chill arrow on its gauge, or with clear set parks it near the right end
        /// and dims it; initial makes that move immediate instead of animated.
        /// </summary>
        private async Task SetArrowWindChill(bool clear = false, bool initial = false)
        {
            if (!clear)
            {
                ArrowWindChill.Opacity = 1;

                double WChillMaxAxis = 0;
                double WChillMinAxis = 0;

                // Gauge spans -90–40 °F (-67.78–4.444 °C), and colder values are clamped to the
                // bottom. For example, -25 °F gives 1 - (65 / 130) = 0.5 of the bar width.
                WChillMaxAxis = ((bool)rbC.IsChecked) ? 4.444 : 40;
                WChillMinAxis = ((bool)rbC.IsChecked) ? -67.78 : -90;
                double dWindChill = Convert.ToDouble(LblWindChill.Text);
                if (dWindChill < WChillMinAxis) dWindChill = WChillMinAxis;

                double relLocation = 1 - ((WChillMaxAxis - dWindChill) / (WChillMaxAxis - WChillMinAxis));
                if (relLocation > 1) relLocation = .98;

                // Lower wind chill moves the arrow toward the left edge, where the clamp above
                // holds very cold values.
                await ArrowWindChill.TranslateTo(relLocation * ColorBarWindChill.Width, 0, 400, Easing.CubicInOut);
            }
            else
            {
                // The clear position is 0.98 of the bar, the same cap used above.
                if(!initial)
                    await ArrowWindChill.TranslateTo(.98 * ColorBarWindChill.Width, 0, 400, Easing.CubicInOut);
                else
                    await ArrowWindChill.TranslateTo(.98 * ColorBarWindChill.Width, 0, 0, Easing.CubicInOut);
                ArrowWindChill.Opacity = 0.1;
            }
        }

        /// <summary>
        /// Only moves the humidity arrow; the flag lets a caller skip even that.
        /// </summary>
        private async Task EvaluateComfort(bool fromEvaluateHeatIndex = false)
        {
            if (!fromEvaluateHeatIndex)
            {
                await SetArrow();
            }
        }

        /// <summary>
        /// Labels and the arrow are updated only when CalcHeatIndexF returns a value, so a
        /// temperature below 80 °F leaves the previous display as it was.
        /// </summary>
        private async Task EvaluateHeatIndex()
        {
            double HIF = CalcHeatIndexF();
            if (HIF != -1)
            {
                LblHeatIndexWarning.Text = HeatIndexWarning(HIF);
                // The warning band and bold text are chosen from the °F value before it is
                // converted for display.
                LblHeatIndexWarning.FontAttributes = HIF >= 91 ? FontAttributes.Bold : FontAttributes.None;
                if ((bool)rbC.IsChecked) HIF = Utils.FtoC(HIF);
                LblHeatIndex.Text = HIF.ToString("0");
                await SetArrowHI();
            }
        }

        /// <summary>
        /// Bands in °F: below 91 Caution, 91 to below 103 Extreme Caution, 103 to below 126 Danger,
        /// and 126 or more Extreme Danger.
        /// </summary>
        private string HeatIndexWarning(double heatIndex)
        {
            if (heatIndex < 91) return AppResource.HeatIndexWarningCaution;
            if (heatIndex >= 91 & heatIndex < 103) return AppResource.HeatIndexWarningExtremeCaution;
            if (heatIndex >= 103 & heatIndex < 126) return AppResource.HeatIndexWarningDanger;
            return AppResource.HeatIndexWarningExtremeDanger;
        }

        /// <summary>
        /// Fills the wind-chill label, arrow and warnings, or clears the label and parks the arrow
        /// at once when CalcWindChillF returns -5000.
        /// </summary>
        private async Task EvaluateWindChill()
        {
            double WindChillF = CalcWindChillF();
            if (WindChillF != -5000)
            {
                // Entry 0 is the warning message.
                // Entry 1 is the "you must take these precautions message". Default is "".
                string[] sWarning;
                // The label is written before SetArrowWindChill runs, because that method parses
                // the label to place the arrow.
                LblWindChill.Text = ((bool)rbC.IsChecked) ? Utils.FtoC(WindChillF).ToString("0") : WindChillF.ToString("0");
                await SetArrowWindChill();
                // The zone lookup takes °F and mph whatever unit is displayed.
                sWarning = WindChillWarning(WindChillF, EntWindSpeed.ToDoubleMPH(rbC));
                LblWindChillWarning.Text = sWarning[0];
                // "ZoneA" marks the mildest zone, which has no precaution text, so the second line
                // is hidden.
                if (sWarning[1] != "ZoneA")
                {
                    LblWindChillWarning2.IsVisible = true;
                    LblWindChillWarning2.Text = sWarning[1];
                }
                else
                {
                    LblWindChillWarning2.IsVisible = false;
                    LblWindChillWarning2.Text = "";
                }
            }
            else
            {
                LblWindChill.Text = "";
                await SetArrowWindChill(true, true);
            }
        }

        /// <summary>
        /// Chooses the display mode from the temperature in °F: 40 or less is wind chill, 80 or
        /// more is heat index, anything between is comfort. The accordion panels are rearranged
        /// only when the mode changes.
        /// </summary>
        private async Task<DisplayMode> SetDisplayItems()
        {
            // A non-numeric temperature returns Error, which callers pass over in their switch
            // statements.
            if (!Temperature.IsNumber) return DisplayMode.Error;

            double temp = Temperature.ToDoubleF(rbC, rbF);
            // Same enabling rule for the estimate button as in DewPoint_TextChanged.
            if (temp <= 68 && DewPoint.IsNumber) 
                btnEstHumidity.TextColor = Color.Black;
            else
                btnEstHumidity.TextColor = Color.FromHex("#FFB0B0B0");

            // For example, 35 °F gives WindChill, 85 °F gives HeatIndex and 70 °F gives Comfort.
            if (temp <= 40)
            {
                // Returning early while already in this mode keeps any panels the user opened or
                // closed by hand.
                if(displayMode == DisplayMode.WindChill)
                {
                    return DisplayMode.WindChill;
                }

                // Wind chill needs the wind-speed panel, so it is expanded along with the
                // wind-chill gauge.
                AccItemComfortLevelGraphic.IsExpanded = false;
                AccItemHeatIndexGraphic.IsExpanded = false;
                AccItemWindChillGraphic.IsExpanded = true;
                AccItemWindSpeed.IsExpanded = true;
                // Without a wind speed there is nothing to plot, so the arrow is parked and dimmed
                // at once.
                if (!EntWindSpeed.IsNumber) await SetArrowWindChill(true, true);
                return DisplayMode.WindChill;
            }
            else if (temp >= 80)
            {
                if (displayMode == DisplayMode.HeatIndex)
                {
                    return DisplayMode.HeatIndex;
                }

                AccItemComfortLevelGraphic.IsExpanded = false;
                AccItemWindChillGraphic.IsExpanded = false;
                AccItemHeatIndexGraphic.IsExpanded = true;
                AccItemWindSpeed.IsExpanded = false;
                return DisplayMode.HeatIndex;
            }
            else
            {
                if (displayMode == DisplayMode.Comfort)
                {
                    return DisplayMode.Comfort;
                }

                AccItemHeatIndexGraphic.IsExpanded = false;
                AccItemWindChillGraphic.IsExpanded = false;
                AccItemComfortLevelGraphic.IsExpanded = true;
                AccItemWindSpeed.IsExpanded = false;
                return DisplayMode.Comfort;
            }
        }

        /// <summary>
        /// Fills in whichever of humidity or dew point is derived and returns true, or returns
        /// false when neither is a number, when the dew point exceeds the temperature, or when no
        /// branch applies.
        /// </summary>
        private async Task<bool> CheckTempAndCalcRHorDP()
        {
            // With both fields empty there is nothing to derive from.
            if (!DewPoint.IsNumber && !RelHumidity.IsNumber) return false;

            // Humidity is recomputed when LastCalced says so, or when only the dew point is
            // present. After a weather fetch, LastCalced is "RelHumidity", so a later temperature
            // edit keeps the dew point and changes the humidity.
            if (LastCalced == "RelHumidity" || ((DewPoint.IsNumber && !RelHumidity.IsNumber)))
            {
                // Both values are in the displayed unit, so they compare directly; the stale
                // humidity is cleared and its arrow dimmed.
                if (DewPoint.IsNumber && Convert.ToDouble(DewPoint.Text) > Convert.ToDouble(Temperature.Text))
                {
                    await DisplayAlert(AppResource.TitleDewPointOOR, AppResource.DewPointOORText, AppResource.ConfirmOK);
                    RelHumidity.Text = "";
                    await SetArrow(true);
                    return false;
                }
                else
                {
                    RelHumidity.Text = CalcRelHumidity();
                    return true;
                }
            }
            else if (LastCalced == "DewPoint" || (!DewPoint.IsNumber && RelHumidity.IsNumber))
            {
                // Otherwise dew point is derived from the typed humidity; no range check is needed
                // here because RelHumidity_Unfocused already rejects values outside 0–100.
                DewPoint.Text = CalcDewPoint();
                return true;
            }
            // Reached only when LastCalced holds neither value and both fields hold numbers.
            return false;
        }

        /// <summary>
        /// Fills temperature, humidity and wind from the weather service, or from the cached values
        /// when the last fetch was under 20 minutes ago, then counts the retrieval and refreshes
        /// every display.
        /// </summary>
        private async void RetrieveWeatherData()
        {
            Analytics.TrackEvent("Started Locate");

            ImgSave.IsVisible = false;

            // Location permission is checked first; if it is refused, nothing is counted or shown.
            Permisions permisions = new Permisions();
            PermissionStatus status = await permisions.CheckAndRequestLocationPermission();
            if (status != PermissionStatus.Granted)
                return;

            // Returns here when the daily limit is used up; in that case CheckPurchaseOr7DayTrial
            // has already shown the cached data.
            if (!await CheckPurchaseOr7DayTrial())
                return;

            WaitIndicator.IsVisible = true;
            WaitIndicator.IsRunning = true;

            // Never having fetched, or a fetch at least 20 minutes old, calls the service;
            // otherwise the cached Settings values are reused.
            if (Settings.LastDateRetrieval == DateTime.MinValue || DateTime.Now >= Settings.LastDateRetrieval.ToLocalTime().AddMinutes(20))
            {
                Analytics.TrackEvent("Weather request from service.");
                GetWeatherData w = new GetWeatherData();
                WeatherRoot wr = await w.GetWeather();

                // The service reports failures through reserved names; each case hides the
                // spinner, shows an alert and returns before anything is counted.
                switch (wr.Name)
                {
                    case "$$#NoLocation":
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            WaitIndicator.IsVisible = false;
                            WaitIndicator.IsRunning = false;
                            DisplayAlert(AppResource.ErrorLocationAlertTitle, AppResource.ErrorLocationAlertMessage, AppResource.ConfirmOK);
                        });
                        return;

                    case "$$#NoData":
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            WaitIndicator.IsVisible = false;
                            WaitIndicator.IsRunning = false;
                            DisplayAlert(AppResource.ErrorConnectionAlertTitle, AppResource.ErrorConnectionAlertMessage, AppResource.ConfirmOK);
                        });
                        return;

                    case "$$#NoWeather":
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            WaitIndicator.IsVisible = false;
                            WaitIndicator.IsRunning = false;
                            DisplayAlert(AppResource.ErrorNoWeatherDataAlertTitle, AppResource.ErrorNoWeatherDataAlertMessage, AppResource.ConfirmOK);
                        });
                        return;

                    default:
                        // The service temperature is used as °F and converted with FtoC for
                        // Celsius; wind is converted with WindtoC when Celsius is selected.
                        Temperature.Text = ((bool)rbF.IsChecked) ? wr.MainWeather.Temperature.ToString("0") : Utils.FtoC(wr.MainWeather.Temperature).ToString("0");
                        RelHumidity.Text = wr.MainWeather.Humidity.ToString("0");
                        EntWindSpeed.Text = ((bool)rbF.IsChecked) ? wr.Wind.Speed.ToString("0") : Utils.WindtoC(wr.Wind.Speed).ToString("0");
                        lblLocation.Text = "Weather for: " + wr.Name;
                        lblLocation.IsVisible = true;
                        DewPoint.Text = CalcDewPoint();
                        // Set after CalcDewPoint, which writes "DewPoint", so later edits
                        // recompute humidity from the fetched dew point instead.
                        LastCalced = "RelHumidity";
                        // The fetch time drives the 20-minute reuse check above.
                        Settings.LastDateRetrieval = DateTime.Now;
                        // The cache keeps temperature in °F and wind in the service's units, so
                        // either unit can be rebuilt from it.
                        Settings.sTemp = ((bool)rbC.IsChecked) ? Utils.sCtoF(Temperature.Text) : Temperature.Text;
                        Settings.sRelHum = RelHumidity.Text;
                        Settings.sWindSpeed = wr.Wind.Speed.ToString("0");
                        Settings.sLocation = wr.Name;
                        break;
                }
            }
            else
            {
                // The short delay keeps the spinner visible while the cached values are reused.
                await Task.Delay(1100);
                Temperature.Text = ((bool)rbF.IsChecked) ? Settings.sTemp : Utils.sFtoC(Settings.sTemp);
                RelHumidity.Text = Settings.sRelHum;
                EntWindSpeed.Text = ((bool)rbF.IsChecked) ? Settings.sWindSpeed : Utils.WindtoC(Convert.ToDouble(Settings.sWindSpeed)).ToString("0");
                lblLocation.Text = "Weather for: " + Settings.sLocation;
                lblLocation.IsVisible = true;
                DewPoint.Text = CalcDewPoint();
                LastCalced = "RelHumidity";
            }

            // The count rises for cached reuse as well as for service fetches.
            Settings.TodayAlreadyRequested = true;
            Settings.NumberUsedToday += 1;
            // Same used-up test as in OnAppearing, run again after the count has risen so the icon
            // greys as soon as the last allowed retrieval is done.
            bool locateUsedUp = false;
            if(!Settings.UpgradePurchased)
            {
                DateTime dtToday = DateTime.Now.Date;
                DateTime dtEndDate = Settings.DateFirstWeatherDataRequest.AddDays(NumberOfDaysTrialAllowed).ToLocalTime();
                if (dtToday > dtEndDate.Date)
                {
                    DateTime dtRequestDay = Settings.DateLastDayRequest.ToLocalTime();
                    if (dtRequestDay.Date == DateTime.Now.Date)
                        if (Settings.NumberUsedToday >= NumberOfRetrievalsPerDayAllowed)
                        {
                            locateUsedUp = true;
                        }
                }
            }

            if (locateUsedUp)
                tlbrLocate.IconImageSource = "ic_pin_drop_gray_48dp.png";
            else
                tlbrLocate.IconImageSource = "ic_pin_drop_black_48dp.png";
            
            WaitIndicator.IsVisible = false;
            WaitIndicator.IsRunning = false;

            // A fetched temperature may change the mode; Error and WindChill both reach the
            // default case and evaluate wind chill.
            displayMode = await SetDisplayItems();

            switch (displayMode)
            {
                case DisplayMode.Comfort:
                    await EvaluateComfort();
                    break;

                case DisplayMode.HeatIndex:
                    await EvaluateHeatIndex();
                    break;

                default:
                    await EvaluateWindChill();
                    break;
            }               

            if (!Settings.UpgradePurchased)
                AdView.RefreshAd();
        }

        /// <summary>
        /// Maps a wind-chill zone to a two-entry array: a severity message reused from the
        /// heat-index texts and a frostbite precaution.
        /// </summary>
        private string[] WindChillWarning(double windChillF, double windSpeedMPH)
        {
            // Entry 0 - Warning message.
            // Entry 1 - You must take these precuations message.
            string[] sWarning = new string[2] { "1", "2" };

            // Zones B, C and D get rising severity; anything else, including zone A, gets the
            // mildest message and the "ZoneA" marker that EvaluateWindChill hides.
            string sReturnChillZone = WindChill.WindChillChartZone(windChillF, windSpeedMPH);
            switch (sReturnChillZone)
            {
                case "D":
                    sWarning[0] = AppResource.HeatIndexWarningExtremeDanger;
                    sWarning[1] = AppResource.FrostbiteWarningD;
                    break;

                case "C":
                    sWarning[0] = AppResource.HeatIndexWarningDanger;
                    sWarning[1] = AppResource.FrostbiteWarningC;
                    break;

                case "B":
                    sWarning[0] = AppResource.HeatIndexWarningExtremeCaution;
                    sWarning[1] = AppResource.FrostbiteWarningB;
                    break;

                default:
                    sWarning[0] = AppResource.HeatIndexWarningCaution;
                    sWarning[1] = "ZoneA";
                    break;
            }

            return sWarning;
        }

        /// <summary>
        /// mode "NotWindChill" keeps the wind-chill display, which does not depend on humidity, and
        /// clearRelHumudity "No" keeps the typed humidity text.
        /// </summary>
        private async void ResetDisplayedData(string mode = "All", string clearRelHumudity = "Yes")
        {
            // The humidity arrow and the heat-index gauge are cleared in every case.
            if (clearRelHumudity == "Yes")
                RelHumidity.Text = "";
            await SetArrow(true);
            await SetArrowHI(true);
            LblHeatIndex.Text = "";
            LblHeatIndexWarning.Text = "";
            if (mode != "NotWindChill")
            {
                await SetArrowWindChill(true);
                LblWindChill.Text = "";
                LblWindChillWarning.Text = "";
                LblWindChillWarning2.Text = "";
            }
        }

        /// <summary>
        /// Only the Celsius wind unit can be changed in settings, so the hint is shown only when
        /// Celsius is selected.
        /// </summary>
        private async void LabelWind_Tapped(object sender, EventArgs e)
        {
            if ((bool)rbC.IsChecked)
                await DisplayAlert("Change Wind Unit", "The wind unit for Centigrade can be change in Settings.", "OK");
        }
    }
}
