/*
 * Opens outside links from menu buttons and records each one through AnalyticsLocal. Store pages
 * are opened by package name, first with the market scheme and, off Android, also through the
 * Google Play web page. openHTML uses that store route whenever a package name is given, and
 * otherwise opens the plain link. The adblock check and the Facebook share button both write the
 * unlock flag in PlayerPrefsHandler, which SkinManager and Pregame's advert rule read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SocialLinkManager : MonoBehaviour {
    [SerializeField]
    Transform ShareContainer;

    public static SocialLinkManager instance;
    // Use this for initialization
    void Start () {
        instance = this;
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void onAdblockCheck(int b) {
        // A value of 0 counts as adblock on and clears the unlock; any other value sets it. So
        // every check that reports 0 locks skins again.
        bool adblockEnabled = b == 0;
        PlayerPrefsHandler.setHasUnlocked(!adblockEnabled);
    }

    public void openAndroid(string androidPackageName) {
        bool didGoToActivity = false;
        Application.OpenURL("market://details?id=" + androidPackageName);
        // Only Android has a store for the market scheme; elsewhere the web store opens.
        didGoToActivity = Application.platform == RuntimePlatform.Android;

        if (!didGoToActivity) {
            Application.OpenURL("https://play.google.com/store/apps/details?id=" + androidPackageName);
        }
    }

    public void openHTML(string link, string androidPackageName) {
        bool didGoToActivity = false;
        // When a package name is given, the link argument is not opened at all, even off Android;
        // the store page opens instead.
        if(androidPackageName != string.Empty) {
            openAndroid(androidPackageName);
            didGoToActivity = true;
        } 

        if(!didGoToActivity) {
            Application.OpenURL(link);
        }
    }

    public void openHTML(string link) {
        openHTML(link, string.Empty);
    }

    public void openWebsiteIntent() {
        openHTML("http://studio.example");
        AnalyticsLocal.WebsiteOpen();
    }

    public void openAndroidIntent() {
        openAndroid("com.Velvavex.Tenk.io");
        AnalyticsLocal.AndroidAppIntent();
    }

    public void openShipWreckedIntent() {
        openHTML("http://shipwrecked.example", "com.Velvavex.shipwreckedspace");
        AnalyticsLocal.OpenShipWrecked();
    }

    public void openWizardRoyaleIntent() {
        openAndroid("com.Velvavex.WarOfWizards");
        AnalyticsLocal.OpenWizardRoyale();
    }

    public void openWarInIntent() {
        openHTML("http://warin.example", "com.velvavexSoftware.warin");
        AnalyticsLocal.OpenWarinSpace();
    }

    public void openRedditIntent() {
        // Passing string.Empty sends these straight to the web link.
        openHTML("https://www.reddit.com/r/Tenkio/", string.Empty);
        AnalyticsLocal.OpenReddit();
    }
    public void openDiscordIntent() {
        openHTML("https://discord.gg/Eqru4f6", string.Empty);
        AnalyticsLocal.OpenDiscord();
    }
    public void openFacebookIntent() {
        bool didGoToActivity = false;
        Application.OpenURL("fb://page/1755916564649411");
        // Only a phone can have the app for the fb scheme; elsewhere the web page opens.
        didGoToActivity = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;

        if (!didGoToActivity) {
            Application.OpenURL("https://www.facebook.com/pg/odessatenk.io");
        }

        AnalyticsLocal.OpenFacebook();
    }

    public void facebookShareInent() {
        Application.OpenURL("https://www.facebook.com/sharer/sharer.php?u=https%3A//www.facebook.com/pg/odessatenk.io");
        // The unlock is granted as soon as the share page is opened, whether or not anything is
        // posted.
        PlayerPrefsHandler.setHasUnlocked(true);
        AnalyticsLocal.Shared();
    }

    IEnumerator delayedShare() {
        yield return new WaitForSeconds(0f);
        PlayerPrefsHandler.setHasUnlocked(true);
    }
}
