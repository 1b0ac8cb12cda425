/*
 * Sets up and sells one non-consumable product through Unity IAP, acting as the store listener.
 * InitIAP registers the product with its store-specific IDs and starts initialization. The store
 * then calls OnInitialized or OnInitializeFailed, and after a purchase request it calls
 * ProcessPurchase or OnPurchaseFailed. Each of these outcomes is reported to a JavaScript side
 * through AppManager.SendJSCallBack, and a recognized purchase is stored in PlayerPrefs. The
 * controller and extension provider are static and shared by every instance, and buying only works
 * once initialization has filled them.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using belvevik;


public class Purchaser : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Assigned in Awake, so it holds whichever instance woke last.
    /// </summary>
    public static Purchaser instance;

    public static string kProduct = "removeadd";
    private static string kProductNameAppleSubscription =  "com.ralvilio.zalrolor.noads"; 
    private static string kProductNameGooglePlaySubscription =  "com.ralvilio.zalrolor.noads"; 

    /// <summary>
    /// Stays null until OnInitialized runs; InitIAP and BuyProductID test these fields to tell
    /// whether setup has finished.
    /// </summary>
    private static IStoreController m_StoreController;          
    private static IExtensionProvider m_StoreExtensionProvider; 

    void Awake () {
        instance = this;
    }

    public void InitIAP () {
        // Both fields stay null until OnInitialized, so a second call made while the first is
        // still pending also reaches Initialize.
        if (m_StoreController == null && m_StoreExtensionProvider == null) {
            var configurationBuilder = ConfigurationBuilder.Instance ( StandardPurchasingModule.Instance());  
            // Both store entries use the same ID, so "removeadd" maps to that ID on either store.
            configurationBuilder.AddProduct (kProduct, UnityEngine.Purchasing.ProductType.NonConsumable, new IDs (){ { kProductNameAppleSubscription, AppleAppStore.Name }, { kProductNameGooglePlaySubscription, GooglePlay.Name }, });            
                
                
            
            UnityPurchasing.Initialize (this, configurationBuilder);
        }
    }

    private void BuyProductID (string productId) {
        if ( m_StoreController != null  && m_StoreExtensionProvider != null) {        
            Product product = m_StoreController.products.WithID (productId);

            // An unknown ID or an unavailable product is only logged here; no JavaScript callback
            // is sent for it or for the uninitialized case.
            if (product != null && product.availableToPurchase) {
                BelvevikDebug.LogLine (string.Format ("Purchasing product asychronously: '{0}'", product.definition.id));             
                m_StoreController.InitiatePurchase (product);
            } else {
                BelvevikDebug.LogLine ("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        } else {
            BelvevikDebug.LogLine ("BuyProductID FAIL. Not initialized.");
        }
    }

    public void BuyRemoveAdd () {
        BuyProductID ("removeadd"); 
    }

    public void OnInitialized (IStoreController controller, IExtensionProvider extensions) {
        BelvevikDebug.LogLine ("OnInitialized: PASS");
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
		AppManager.SendJSCallBack("exposedCallbacks.iapState('initialized');", false, false);
    }

    public void OnInitializeFailed (InitializationFailureReason error) {
        BelvevikDebug.LogLine ("OnInitializeFailed InitializationFailureReason:" + error);
    	AppManager.SendJSCallBack("exposedCallbacks.iapState('initializationFailure');", false, false);
    }

    public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs args) {
        // Uses an ordinal match against kProduct; any other ID takes the unrecognized branch.
        if (String.Equals (args.purchasedProduct.definition.id, kProduct, StringComparison.Ordinal)) {
			AppManager.SendJSCallBack("exposedCallbacks.appPurchaseState('ProcessPurchase_good');", false, false);
			
            BelvevikDebug.LogLine (string.Format ("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			// Sets the productRemoveAdds key to 1 to record the purchase.
			PlayerPrefs.SetInt("productRemoveAdds", 1);
        } else {
			AppManager.SendJSCallBack("exposedCallbacks.appPurchaseState('ProcessPurchase_unrecognized');", false, false);
            BelvevikDebug.LogLine (string.Format ("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        // Complete is returned from both branches, so Unity IAP treats every delivered purchase as
        // finished, including unrecognized ones.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason) {
        BelvevikDebug.LogLine (string.Format ("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        AppManager.SendJSCallBack("exposedCallbacks.appPurchaseState('ProcessPurchase_failed');", false, false);
    }

}
