/*
 * Implements Unity IAP's IStoreListener for a single non-consumable product. The constructor
 * registers the product and starts initialization. Until OnInitialized stores the controller,
 * hasPurchased answers false and purchase requests do nothing. Successful initialization and each
 * processed purchase are passed on through two static events. Both events start with an empty
 * handler, so they can be raised without null checks.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class Purchasing : IStoreListener {

    public static readonly string REMOVE_ADS = "remove_ads";

    public static event _OnInitialized OnInitializedHook = () => { };
    public delegate void _OnInitialized();

    public static event _OnCompletePurchase OnCompletePurchase = () => { };
    public delegate void _OnCompletePurchase();

    public static Purchasing instance;

    private IStoreController controller;
    private IExtensionProvider extensions;

    public Purchasing() {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(REMOVE_ADS, ProductType.NonConsumable,
          new IDs { { REMOVE_ADS, "GooglePlay" } });
        UnityPurchasing.Initialize(this, builder);
        instance = this;
    }

    public bool hasPurchased(string key) {
        if(controller!= null)
            return controller.products.WithID(key).hasReceipt;

        return false;
    }

    public string getPriceOf(string key) {
        if (controller != null)
            return controller.products.WithID(key).metadata.localizedPriceString;

        // A fixed price text is returned until the store has initialized.
        return "$10.00 USD";
    }

    public void onPurchaseIntent(string productId) {
        if (controller != null) {
            controller.InitiatePurchase(productId);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
        this.controller = controller;
        this.extensions = extensions;

        if(OnInitializedHook != null) {
            OnInitializedHook();
        }

        Debug.Log("Purchasing Initialized Correctly");
    }

    public void OnInitializeFailed(InitializationFailureReason error) {
        Debug.Log("Purchasing Initialized Failed");
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
        // Every purchase event is passed to listeners and marked Complete at once. Listeners then
        // reread hasPurchased for the product they care about.
        OnCompletePurchase();
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p) {
    }
}
