/*
 * Connects the store wrapper to the menu. It creates the Purchasing instance on Start, then
 * rechecks the remove-ads product whenever the store finishes initializing or completes a
 * purchase. Owning the product sets the persistent unlock flag, which other scripts listen for,
 * and hides the remove-ads button. The price label is refreshed from the store on each check.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class PurchaseManager : MonoBehaviour {

    public GameObject RemoveAdsButton;
    public Text removeAdsCost;
    public static PurchaseManager instance;

    public Purchasing purchasing;

    // Use this for initialization
    void Start() {
        instance = this;
        purchasing = new Purchasing();
        Purchasing.OnInitializedHook += OnInit;
        Purchasing.OnCompletePurchase += OnCompletePurcahse;
    }

    public void OnCompletePurcahse() {
        checkItems();
        print("On purchase complete");
    }

    public void OnInit() {
        checkItems();
    }

    void checkItems() {
        // This only ever sets the unlock flag to true; nothing in this check sets it back to
        // false.
        if (purchasing.hasPurchased(Purchasing.REMOVE_ADS)) {
            PlayerPrefsHandler.setHasUnlocked(true);
        }

        removeAdsCost.text = purchasing.getPriceOf(Purchasing.REMOVE_ADS);
        RemoveAdsButton.SetActive(!purchasing.hasPurchased(Purchasing.REMOVE_ADS));
    }

    public delegate void _OnHasRemovedAds();
    public static event _OnHasRemovedAds OnHasRemovedAds = () => { };

    public delegate void _OnHasShared();
    public static event _OnHasShared OnUnlockedSkins = () => { };

    // Update is called once per frame
    void Update () {
        
	}

    public void OnPurchaseNoAdsIntent() {
        AnalyticsLocal.PurchaseNoAdsIntent();
        // Analytics is sent before the store call, so the attempt is recorded even when
        // onPurchaseIntent does nothing because the store is not ready.
        OnPurchaseIntent(Purchasing.REMOVE_ADS);
    }


    void OnPurchaseIntent(string key) {
        purchasing.onPurchaseIntent(key);
    }
}
