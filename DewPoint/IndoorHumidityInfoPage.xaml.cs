/*
 * Code-behind for a Xamarin.Forms page whose content is defined entirely in its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DewPoint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndoorHumidityInfoPage : ContentPage
    {
        public IndoorHumidityInfoPage()
        {
            // Builds the XAML-defined elements; none of them exist until this call returns.
            InitializeComponent();
        }
    }
}
