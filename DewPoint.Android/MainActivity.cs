/*
 * Launches the Android app: the launcher activity sets up Xamarin.Essentials, Xamarin.Forms and
 * the mobile ads SDK, then loads the shared App, and hands permission results to
 * Xamarin.Essentials before the base activity sees them.
 */
using Android.App;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;

namespace DewPoint.Android
{
    /// <summary>
    /// Declaring these configuration changes keeps the activity alive through rotation, resizing or
    /// a night-mode switch instead of recreating it, so App is not rebuilt.
    /// </summary>
    [Activity(Label = "Dew Point", Theme = "@style/Theme.AppCompat.Light.DarkActionBar", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Xamarin.Essentials also gives the billing plugin its current activity.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            MobileAds.Initialize(ApplicationContext);
            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
