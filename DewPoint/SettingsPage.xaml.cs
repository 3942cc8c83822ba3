/*
 * Loads the stored preferences into the page's checkboxes and radio buttons when the page is
 * built, and writes them back to Settings each time the page disappears, so there is no separate
 * save step.
 */
using Syncfusion.XForms.Buttons;
using DewPoint.Resources;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DewPoint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            this.InitializeComponent();
            cbHideHumidityEst.IsChecked = Settings.HideEstimateIndoorHumidity;
            cbShowWetBulbOption.IsChecked = Settings.ShowWetBulbOption;

            // Any stored value other than "KPH", including an unset one, selects the MPS button.
            if (Settings.WindUnits=="KPH")
            {
                this.rbKPH.IsChecked = true;
            }
            else
            {
                this.rbMPS.IsChecked = true;
            }
            this.cbEnableAutoData.IsChecked = Settings.EnableAutoWeatherDataFill;
        }

        protected override void OnDisappearing()
        {
            Settings.HideEstimateIndoorHumidity = cbHideHumidityEst.IsChecked;
            Settings.ShowWetBulbOption = cbShowWetBulbOption.IsChecked;
            // Turning off the wet-bulb option also resets the stored mode choice to the dew point
            // label.
            if (!cbShowWetBulbOption.IsChecked)
            {
                Settings.CurrnetModeChoice = "Dew Point:";
            }
            // If neither radio button is checked, "MPS" is saved.
            if (this.rbKPH.IsChecked == true)
            {
                Settings.WindUnits = "KPH";
            }
            else
            {
                Settings.WindUnits = "MPS";
            }
            if (this.cbEnableAutoData.IsChecked)
            {
                Settings.EnableAutoWeatherDataFill = true;
            } else
            {
                Settings.EnableAutoWeatherDataFill = false;
            }
        }
    }
}
