/*
 * Wraps a Google Mobile Ads banner and an interstitial, keeping all of their state in static
 * fields. RequestBanner creates a single bottom banner on its first call and loads an ad on every
 * call. ShowBanner reveals the banner only once a load has finished and SetBannerInvisible has not
 * suppressed it. RequestInterstitial creates the interstitial once, wires handlers that track the
 * ready and loading flags, and then tries a load. ShowInterstitial either shows a ready ad and
 * defers onAdFinished until it closes, or calls onAdFinished at once. It expects
 * RequestInterstitial to have run first.
 */
using System;
using GoogleMobileAds;
using UnityEngine;
using GoogleMobileAds.Api;

public class BCGoogleAds {

	static GoogleMobileAds.Api.BannerView currentBanner = null;
	static bool bannerReady = false;
	static bool bannerInvisible;
	static GoogleMobileAds.Api.InterstitialAd iad = null;
	static bool isIsReady = false;
	static bool isIsLoading = false;
	static System.Action adFinished = null;
	
	public static void SetBannerInvisible(bool b){
		BCGoogleAds.bannerInvisible = b;
	}

	public static void RequestBanner(){
		if(BCGoogleAds.currentBanner == null)
		{
			string adUnitId = "YOUR_BANNER_AD_UNIT_ID";

			BCGoogleAds.currentBanner = new GoogleMobileAds.Api.BannerView(adUnitId, AdSize.Banner, AdPosition.Bottom);
			bannerReady = false;
			
			// The first load hides the banner so it stays hidden until ShowBanner. The handler
			// then swaps itself for OnAdLoadedUsual, so later reloads only mark the banner ready.
			BCGoogleAds.currentBanner.OnAdLoaded += OnAdLoadedFirstTime;
		}
		
		AdRequest.Builder builder = new AdRequest.Builder();
		
		AdRequest request = builder.Build();
		BCGoogleAds.currentBanner.LoadAd(request);
	}
	private static void OnAdLoadedFirstTime(object sender, System.EventArgs e){
		bannerReady = true;
		BCGoogleAds.currentBanner.Hide();
		BCGoogleAds.currentBanner.OnAdLoaded -= OnAdLoadedFirstTime;
		BCGoogleAds.currentBanner.OnAdLoaded += OnAdLoadedUsual;
	}
	private static void OnAdLoadedUsual(object sender, System.EventArgs e){
		bannerReady = true;
	}
	
	public static void ShowBanner(){
		if (bannerInvisible) {
			return;
		}
		if (BCGoogleAds.currentBanner == null) {
			return;
		}
		if (BCGoogleAds.bannerReady) {
			BCGoogleAds.currentBanner.Show();
		}
	}
	
	public static void HideBanner(){
		if (BCGoogleAds.currentBanner == null) {
			return;
		}
		BCGoogleAds.currentBanner.Hide();
	}
	
	public static void RequestInterstitial(){
		if (BCGoogleAds.iad == null) {
			BCGoogleAds.isIsReady = false;
			BCGoogleAds.isIsLoading = false;

			string adUnitId = "YOUR_INTERSTITIAL_AD_UNIT_ID";

			BCGoogleAds.iad = new GoogleMobileAds.Api.InterstitialAd(adUnitId);
			// The flags stay in step with the ad's life: a finished load means ready, a failed
			// load clears both flags, and a close clears ready.
			BCGoogleAds.iad.OnAdLoaded += (object sender, EventArgs e) => {
				BCGoogleAds.isIsReady = true;
				BCGoogleAds.isIsLoading = false;
			};
			BCGoogleAds.iad.OnAdFailedToLoad += (object sender, AdFailedToLoadEventArgs e) => {
				BCGoogleAds.isIsReady = false;
				BCGoogleAds.isIsLoading = false;
			};
			// Closing does not start the next load; a later RequestInterstitial or
			// TryLoadInterstitial must do that.
			BCGoogleAds.iad.OnAdClosed += (object sender, EventArgs e) => {
				BCGoogleAds.isIsReady = false;
				if(adFinished != null){
					adFinished();
				}
			};
		}
		TryLoadInterstitial();
	}
	
	public static void TryLoadInterstitial(){
		// A load is skipped while one is in flight or an ad is already available, so repeated
		// calls cost nothing.
		if (BCGoogleAds.isIsLoading) {
			return;
		}
		if (BCGoogleAds.iad == null) {
			return;
		}
		if (BCGoogleAds.iad.IsLoaded()){
			return;
		}
		if (BCGoogleAds.isIsReady) {
			return;
		}
		BCGoogleAds.isIsLoading = true;

		AdRequest.Builder builder = new AdRequest.Builder();
				
		AdRequest request = builder.Build();
		BCGoogleAds.iad.LoadAd(request);
	}
	
	public static void ShowInterstitial(System.Action onAdFinished){
		if (BCGoogleAds.iad.IsLoaded () && BCGoogleAds.isIsReady) {
			// The stored action is run by the OnAdClosed handler, and each successful show
			// replaces it.
			adFinished = onAdFinished;
			BCGoogleAds.iad.Show();
		}
		else {
			// When no ad is ready, the caller's continuation runs right away, so flow never waits
			// on an ad.
			onAdFinished();
		}
	}
}
