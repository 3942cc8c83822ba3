using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DewPoint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// True from the start until the main page's first automatic weather retrieval.
        /// </summary>
        public static bool IsAppStarted { get; set; } = true;

        /// <summary>
        /// When the main page last retrieved the weather automatically.
        /// </summary>
        public static DateTime AutoLoadTime { get; set; }

        public App()
        {
            InitializeComponent();

            // The pages push each other and draw their NavigationPage.TitleView.
            MainPage = new NavigationPage(new MainPage());
        }
    }
}
