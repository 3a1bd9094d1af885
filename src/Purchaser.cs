/*
 * Wraps Unity IAP for the game's in-app purchases: it registers product IDs, initializes the
 * store, starts purchases and passes their results back to the caller. Start must run first; it
 * builds the ID lists from the platform's package or bundle ID and hands them to
 * UnityPurchasing.Initialize, which later calls OnInitialized or OnInitializeFailed. The store
 * controller and extension provider are static and set only in OnInitialized, and both must be
 * present before BuyProductID or RestorePurchases do any work. Purchase results arrive
 * asynchronously in ProcessPurchase or OnPurchaseFailed and go to the callbacks saved by the
 * latest BuyProductID call.
 */
using Stores;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Singleton listener: the private constructor makes the static instance the only object that Unity
/// IAP calls back into.
/// </summary>
public class Purchaser : IStoreListener {
	public static Purchaser instance = new Purchaser();
	/// <summary>
	/// Static, so it is shared by all callers; Start treats a null controller as the sign that
	/// initialization has not yet succeeded.
	/// </summary>
	private static IStoreController m_StoreController;          
    private static IExtensionProvider m_StoreExtensionProvider;
    /// <summary>
    /// Full store product IDs, filled by SetupIAPItem and read by InitializePurchasing; the list an
    /// ID sits in decides whether it is registered as consumable or non-consumable.
    /// </summary>
    private List<string> iapsConsumable = new List<string>();
    private List<string> iapsNoneConsumable = new List<string>();
    /// <summary>
    /// Callbacks from the most recent BuyProductID. A later call replaces them, so the result of an
    /// earlier pending purchase goes to the newer callbacks.
    /// </summary>
    private System.Action<Product> onItemPurchased;
    private System.Action<Product, PurchaseFailureReason> onItemPurchaseFailed;
    private static System.Action<bool> ik;

	private Purchaser() {}

	/// <summary>
	/// After a failed initialization the controller is still null, so calling Start again retries
	/// InitializePurchasing.
	/// </summary>
	public void Start (){
		SetupIAPItem();
		if (m_StoreController == null) {
            InitializePurchasing();
        }
	}

	/// <summary>
	/// Prefixes every ID with the app's store ID; with P as the package ID, the first becomes
	/// "P.kibidango.1". On platforms other than Android and iOS the prefix is empty, giving
	/// ".kibidango.1".
	/// </summary>
	void SetupIAPItem(){
		string packageId = string.Empty;
        if (Application.platform == RuntimePlatform.Android) {
            packageId = GameConfig.instance.packageId;
        } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
            packageId = GameConfig.instance.bundleId;
        }

		// ---------Consumable items--------------
		iapsConsumable.Add(packageId + ".kibidango.1");
		iapsConsumable.Add(packageId + ".kibidango.3");
		iapsConsumable.Add(packageId + ".kibidango.5");
		iapsConsumable.Add(packageId + ".kibidango.7");
		iapsConsumable.Add(packageId + ".kibidango.12");
		iapsConsumable.Add(packageId + ".kibidango.30");
		iapsConsumable.Add(packageId + ".kibidango.55");
		// These side_story IDs, with an underscore, are consumable, while the sidestory IDs below
		// are non-consumable; the two spellings are distinct products.
		iapsConsumable.Add(packageId + ".side_story.240");
		iapsConsumable.Add(packageId + ".side_story.360");
		iapsConsumable.Add(packageId + ".side_story.600");

		// ---------None consumable items--------------
		iapsNoneConsumable.Add(packageId + ".sidestory.240");
		iapsNoneConsumable.Add(packageId + ".sidestory.360");
		iapsNoneConsumable.Add(packageId + ".sidestory.600");
	}

	/// <summary>
	/// Called only from Start, after SetupIAPItem, because the builder registers whatever the ID
	/// lists hold at this point.
	/// </summary>
	void InitializePurchasing() {
        // If we have already connected to Purchasing ...
        if (IsInitialized()) {
            return;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(
            StandardPurchasingModule.Instance());

        // Add a product to sell / restore by way of its identifier.
        foreach(var iap in iapsConsumable){
			builder.AddProduct(iap, ProductType.Consumable);
		}
		
		foreach(var iap in iapsNoneConsumable){
			builder.AddProduct(iap, ProductType.NonConsumable);
		}

        // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
        // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized(){
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

	/// <summary>
	/// Early failures (store not ready, or product unknown or unavailable) reach
	/// onItemPurchaseFailed at once with a null product and ProductUnavailable. Otherwise the
	/// result comes later, through the listener methods below.
	/// </summary>
	public void BuyProductID(string productId, System.Action<Product> onItemPurchased, System.Action<Product, PurchaseFailureReason> onItemPurchaseFailed){
		this.onItemPurchased = onItemPurchased;
		this.onItemPurchaseFailed = onItemPurchaseFailed;

        // If Purchasing has been initialized ...
        if (IsInitialized()) {
            // ... look up the Product reference with the general product identifier and the Purchasing 
            // system's products collection.
            Product product = m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase) {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                // asynchronously.
                m_StoreController.InitiatePurchase(product);
            }
            // Otherwise ...
            else {
                // ... report the product look-up failure situation  
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
				if (this.onItemPurchaseFailed != null){
					this.onItemPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
				}
            }
        }
        // Otherwise ...
        else {
            // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
            // retrying initiailization.
            Debug.Log("BuyProductID FAIL. Not initialized.");
			if (this.onItemPurchaseFailed != null){
				this.onItemPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
			}
        }
    }



    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
    // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
    public void RestorePurchases() {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized()) {
            // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer) {
            // ... begin restoring purchases
            Debug.Log("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) => {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        // Otherwise ...
        else {
            // We are not running on an Apple device. No work is necessary to restore purchases.
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }
	  
    //  
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        Debug.Log("OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;
    }


    /// <summary>
    /// Only logs; the static references stay null, so purchases keep failing as not initialized
    /// until a later Start succeeds.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error) {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// Also receives purchases restored by the store, which go to whatever onItemPurchased is held
    /// at that moment; if none is held, nothing is reported.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
		if (onItemPurchased != null){
			onItemPurchased(args.purchasedProduct);
		}

		// Complete tells Unity IAP the transaction is finished, so a consumable can be bought
		// again; granting the item therefore has to happen in the callback above, before this
		// return.
		return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Unlike the early failures in BuyProductID, the product here comes from the store, and its
    /// store-specific ID is what gets logged.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
		if (onItemPurchaseFailed != null){
			onItemPurchaseFailed(product, failureReason);
		}              
    }
}
