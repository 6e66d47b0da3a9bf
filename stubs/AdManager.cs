// Stand-in for the game's ad service: nothing is fetched or shown; what would be shown is recorded in
// shown for the example to print.
using System.Collections;
using System.Collections.Generic;

public class AdManager {

	public static AdManager Instance = new AdManager ();
	public bool interstitialReady;
	public List<string> shown = new List<string> ();

	public void ShowBanner () {
		shown.Add ("banner");
	}

	// An interstitial is loaded and waits to be shown.
	public void InterstitialTime () {
		interstitialReady = true;
	}

	public IEnumerator ShowInterstitialNow () {
		shown.Add ("interstitial");
		interstitialReady = false;
		yield break;
	}
}
