/*
 * Shows the shared AdControlView on Android as a Google Mobile Ads banner. When no native control
 * exists yet, it builds an AdView, starts loading an ad and sets that view as the native control.
 * It then subscribes to the element's RaiseRefreshAd event, so each raise replaces the banner with
 * a newly loaded one. The adView field holds the current banner and is shared by creation and
 * refresh.
 */
using Android.Content;
using Android.Gms.Ads;
using DewPoint.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(AdControlView), typeof(DewPoint.Android.Helpers.AdViewRenderer))]
namespace DewPoint.Android.Helpers
{
    public class AdViewRenderer : ViewRenderer
    {
        Context context;

        AdView adView;
        private readonly string adUnitId = "ca-app-pub-0000000000000000/0000000000";
        private readonly AdSize adSize = AdSize.SmartBanner;

        public AdViewRenderer(Context _context) : base(_context)
        {
            context = _context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);

            // Control stays non-null once set, so later element changes reuse the existing banner.
            if (Control == null)
            {
                CreateAdView();
                SetNativeControl(adView);
            }
            if (e.NewElement != null)
            {
                AdControlView view = (AdControlView)e.NewElement;
                view.RaiseRefreshAd += HandleRefreshAd;
            }
            if (e.OldElement != null)
            {
                AdControlView view = (AdControlView)e.OldElement;
                // Detaching the old element stops a replaced view from still triggering refreshes
                // here.
                view.RaiseRefreshAd -= HandleRefreshAd;
            }
        }

        /// <summary>
        /// Each refresh destroys the current AdView, then builds a new one with its own ad request
        /// and swaps it in as the native control.
        /// </summary>
        private void HandleRefreshAd()
        {
            adView.Destroy();
            CreateAdView();
            SetNativeControl(adView);
        }

        AdView CreateAdView()
        {
            // Overwrites the shared field; callers read the field rather than the return value.
            adView = new AdView(context);
            adView.AdSize = adSize;
            adView.AdUnitId = adUnitId;

            var layout = new global::Android.Widget.LinearLayout.LayoutParams(global::Android.Views.ViewGroup.LayoutParams.WrapContent, global::Android.Views.ViewGroup.LayoutParams.WrapContent);

            adView.LayoutParameters = layout;

            var requestbuilder = new AdRequest.Builder();
            requestbuilder.AddKeyword("weather");

            adView.LoadAd(requestbuilder.Build());

            return adView;
        }
    }
}
