using System;
using Xamarin.Forms;

namespace DewPoint.Controls
{
    /// <summary>
    /// The ad banner; each platform's renderer draws it and loads a new ad on RaiseRefreshAd.
    /// </summary>
    public class AdControlView : View
    {
        public event Action RaiseRefreshAd;

        public void RefreshAd()
        {
            RaiseRefreshAd?.Invoke();
        }
    }
}
