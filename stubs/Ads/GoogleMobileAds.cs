// Stand-in for the Google Mobile Ads plug-in (GoogleMobileAds.Api): nothing ever loads. LoadAd raises
// OnAdFailedToLoad (when the game listens) with a "no fill" message; an interstitial is never loaded, so
// Show does nothing; a banner keeps only whether it was asked to show or hide.
using System;

namespace GoogleMobileAds.Api
{
    public enum AdPosition { Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight, Center }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public class AdRequest
    {
        AdRequest() { }

        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class BannerView
    {
        public bool IsShown { get; private set; }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            IsShown = true;
        }

        public void LoadAd(AdRequest request)
        {
            var failed = OnAdFailedToLoad;
            if (failed != null) failed(this, new AdFailedToLoadEventArgs { Message = "No fill" });
        }

        public void Show() { IsShown = true; }
        public void Hide() { IsShown = false; }
    }

    public class InterstitialAd
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClosed;

        public InterstitialAd(string adUnitId) { }

        public bool IsLoaded() { return false; }

        public void LoadAd(AdRequest request)
        {
            var failed = OnAdFailedToLoad;
            if (failed != null) failed(this, new AdFailedToLoadEventArgs { Message = "No fill" });
        }

        public void Show() { }
    }
}
