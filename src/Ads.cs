/*
 * Initializes Unity Ads in Start when the platform supports it, storing show options and a static
 * reference to itself. ShowAd records analytics and shows the configured placement, returning
 * whether ads are supported, while HandleShowResult logs the outcome.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class Ads : MonoBehaviour {

	ShowOptions options;
	public static Ads instance;

	string gameId = "UNITY_ADS_GAME_ID";

	public string placementId = "rewardedVideo";

	void Start () {
		gameId = "UNITY_ADS_GAME_ID";

		if (Advertisement.isSupported) {
			Advertisement.Initialize(gameId, true);
		}
		options = new ShowOptions{
			resultCallback = this.HandleShowResult
		};
		instance = this;
	}

	public bool ShowAd () {
		print ("Starting show ad");
		if (Advertisement.isSupported) {
			print ("Cannot show ad");
			AnalyticsLocal.WatchAds();
			Advertisement.Show (placementId, options);
		}
		return Advertisement.isSupported;
	}

	private void HandleShowResult(ShowResult result)
	{
		if (result == ShowResult.Finished)
		{
			Debug.Log("Video completed - Offer a reward to the player");
	
		}
		else if (result == ShowResult.Skipped)
		{
			Debug.LogWarning("Video was skipped - Do NOT reward the player");

		}
		else if (result == ShowResult.Failed)
		{
			Debug.LogError("Video failed to show");
		}

		// Runs for every result, including skipped and failed, so the pregame flow continues
		// either way.
		Pregame.instance.SkipAdPlay ();
	}
}
