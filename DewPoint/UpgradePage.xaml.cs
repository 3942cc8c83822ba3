/*
 * Shows the upgrade page, checks whether the upgrade was already bought, and shows the purchase
 * controls only when it was not.
 */
using DewPoint.Resources;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DewPoint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpgradePage : ContentPage
    {
        public UpgradePage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            lblUpgrade.Text = 
                AppResource.UpgradePage1 + Environment.NewLine + Environment.NewLine +
                AppResource.ThankYou;
            
            // When the stored flag is already set, the store is not queried and no visibility is
            // changed here.
            if (!Settings.UpgradePurchased)
            {
                if (!await InAppBilling.WasItemPurchased())
                {
                    lblUpgrade.IsVisible = true;
                    lblPrice.IsVisible = true;
                    lblUpgraded1.IsVisible = false;
                    lblUpgraded2.IsVisible = false;
                    btnUpgrade.IsVisible = true;
                }
                else
                {
                    // Storing the flag lets later appearances skip the store query.
                    Settings.UpgradePurchased = true;
                }
            }
        }

        private async void btnUpgrade_Clicked(object sender, EventArgs e)
        {
            // This handler changes no controls; visibility is set again only on the next
            // OnAppearing.
            await InAppBilling.Process();
        }
    }
}
