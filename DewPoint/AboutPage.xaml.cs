/*
 * Shows the About page with the installed app version, read through Xamarin.Essentials version
 * tracking, in its version label.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DewPoint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
            lblVersion.Text = "Version " + VersionTracking.CurrentVersion;
        }
    }
}
