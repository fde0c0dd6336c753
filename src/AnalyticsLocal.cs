/*
 * Sends Unity Analytics custom events for menu actions, one static method per event, so a button
 * handler reports with a single call and no arguments. Each method sends the event named by one of
 * the string constants. Only the three methods that open other games attach a parameter
 * dictionary, keyed by OPEN_INTENT. All the other methods send the bare event name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsLocal {


    /// <summary>
    /// These values are the event names Analytics records, so changing one sends later events under
    /// a new name.
    /// </summary>
    public static readonly string SHARED = "SHARED";
    public static readonly string PLAY = "PLAY";
    public static readonly string EARNT_FROM = "EARNT_FROM";
    /// <summary>
    /// OPEN_INTENT is used only as a parameter key inside the dictionaries below, never as an event
    /// name of its own.
    /// </summary>
    public static readonly string OPEN_INTENT = "OPEN_INTENT";
    public static readonly string WATCH_AD = "WATCH_AD";
    public static readonly string PURCHASE_SKINS = "PURCHASE_SKINS";
    public static readonly string PURCHASE_NO_ADS = "PURCHASE_NO_ADS";
    public static readonly string WIZARD_ROYALE = "WIZARD_ROYALE";
    public static readonly string WARIN_SPACE = "WARIN_SPACE";
    public static readonly string SHIP_WRECKED = "SHIP_WRECKED";
    public static readonly string WEBSITE = "WEBSITE";
    public static readonly string FACEBOOK = "FACEBOOK";
    public static readonly string DISCORD = "DISCORD";
    public static readonly string REDDIT = "REDDIT";
    public static readonly string ANDROID_APP_INTENT = "ANDROID_APP_INTENT";



    public static void Shared() {
        Analytics.CustomEvent(SHARED);
    }

    public static void AndroidAppIntent() {
        Analytics.CustomEvent(ANDROID_APP_INTENT);
    }

    public static void WebsiteOpen() {
        Analytics.CustomEvent(WEBSITE);
    }

    public static void Play() {
        Analytics.CustomEvent(PLAY);
    }

    public static void WatchAds() {
        Analytics.CustomEvent(WATCH_AD);
    }

    public static void OpenFacebook() {
        Analytics.CustomEvent(FACEBOOK);
    }

    public static void OpenDiscord() {
        Analytics.CustomEvent(DISCORD);
    }

    public static void OpenReddit() {
        Analytics.CustomEvent(REDDIT);
    }

    public static void OpenWarinSpace() {
        // The parameter value repeats the event name, so all three open-game events also share one
        // OPEN_INTENT parameter and can be grouped by it.
        Analytics.CustomEvent(WARIN_SPACE,  new Dictionary<string, object> {
           { OPEN_INTENT, WARIN_SPACE }
        });
    }

    public static void OpenShipWrecked() {
        Analytics.CustomEvent(SHIP_WRECKED, new Dictionary<string, object> {
           { OPEN_INTENT, SHIP_WRECKED }
        });
    }

    public static void OpenWizardRoyale() {
        Analytics.CustomEvent(WIZARD_ROYALE, new Dictionary<string, object> {
           { OPEN_INTENT, WIZARD_ROYALE }
        });
    }

    public static void PurchaseSkinsIntent() {
        Analytics.CustomEvent(PURCHASE_SKINS);
    }

    /// <summary>
    /// PurchaseManager sends this before asking the store to buy, so the event is recorded even
    /// when the store is not ready or the purchase fails.
    /// </summary>
    public static void PurchaseNoAdsIntent() {
        Analytics.CustomEvent(PURCHASE_NO_ADS);
    }
}
