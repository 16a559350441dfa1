using System;
using UnityEngine;
using UnityEngine.Purchasing;

#pragma warning disable 618

/// <summary>
/// Listener handed to UnityPurchasing.Initialize, so the store callbacks below arrive here. The
/// store controller and extension provider are static, so they outlive this component and a later
/// instance skips setup.
/// </summary>
public class Purchaser : MonoBehaviour, IStoreListener
{
    // UnityIAP: must have this class and this script pinned to gameobject
    public static Purchaser instance = null;

    // retrievable settings
    public static bool isWhale = false; // bought item "Whale"
    public static bool isDolphin = false; // bought item "Dolphin"

    void Awake()
    {
        if (instance != null)
        {
            // A second Purchaser only logs this error; it still replaces the static instance
            // below.
            Debug.LogError("Purchaser should be null");
        }
        instance = this;

    }

    public static Purchaser getInstance()
    {
        return instance;
    }

    // Unity IAP objects 
    public static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    // Unity IAP - product IDs
    public static string kProductIDConsumable120 = "120coins";
    public static string kProductIDConsumable640 = "640coins";
    public static string kProductIDConsumableHearts = "16continues";

    /// <summary>
    /// Index 0 is a placeholder so the character id can index this array directly. Registration and
    /// ProcessPurchase both start at 1, so the empty id is never registered or matched.
    /// </summary>
    public static string[] kProductIDNonConsumableChars = new string[]{
		string.Empty,       // empty to take care of first level
		"duberry",
        "edric",
        "bishop",
		"alyssa",
		"duberryskin",
		"edricskin",
		"bishopskin",
		"alyssaskin",
	};

    void Start()
    {
        // Saved flags are read before store setup, so they hold their stored values even if
        // initialization never succeeds.
        loadRecord();

        // If we haven't set up the Unity Purchasing reference
        if (m_StoreController == null)
        {
            // Begin to configure our connection to Purchasing
            InitializePurchasing();
        }
    }

    public void InitializePurchasing()
    {
        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            // ... we are done here.
            return;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Add consumable products
        builder.AddProduct(kProductIDConsumable120, ProductType.Consumable);
        builder.AddProduct(kProductIDConsumable640, ProductType.Consumable);

        // non consumable (buyable one time)
        for (int i = 1; i < kProductIDNonConsumableChars.Length; i++)
            builder.AddProduct(kProductIDNonConsumableChars[i], ProductType.NonConsumable);


        // The result arrives asynchronously through OnInitialized or OnInitializeFailed. Until
        // then IsInitialized stays false and every buy or restore request is refused.
        UnityPurchasing.Initialize(this, builder);

    }

    private bool IsInitialized()
    {
        // Both references are assigned together in OnInitialized, so either one being null means
        // setup has not finished.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void BuyCoins(int coins)
    {
        // Maps the coin amount shown in the shop to a product: 500 buys kProductIDConsumable120
        // and 1200 buys kProductIDConsumable640. Any other amount does nothing.
        if (coins == 500) BuyProductID(kProductIDConsumable120);
        if (coins == 1200) BuyProductID(kProductIDConsumable640);
    }

    public void BuyChar(int charId)
    {
        // charId indexes kProductIDNonConsumableChars directly, so a negative or too large value
        // throws IndexOutOfRangeException.
        BuyProductID(kProductIDNonConsumableChars[charId]);
    }

    public void BuyContinues()
    {
        BuyProductID(kProductIDConsumableHearts);
    }

    /// <summary>
    /// Problems here are only logged. The outcome of a started purchase arrives later in
    /// ProcessPurchase or OnPurchaseFailed.
    /// </summary>
    void BuyProductID(string productId)
    {
        // If Purchasing has been initialized ...
        if (IsInitialized())
        {
            // ... look up the Product reference with the general product identifier and the Purchasing system's products collection. - https://docs.unity3d.com/ScriptReference/Purchasing.ProductCollection.WithID.html
            Product product = m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // ... buy the product
                m_StoreController.InitiatePurchase(product);
                // Asynchronously. Events are raised to confirm the success or failure of the purchase
            }
            // Otherwise ...
            else
            {
                //	... report the product look-up failure situation
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        // Otherwise ...
        else
        {
            // ... report the fact Purchasing has not succeeded initializing yet.
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google Pay.
    // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // ... begin restoring purchases
            Debug.Log("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) => {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then no purchases are available to be restored.
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        // Otherwise ...
        else
        {
            // We are not running on an Apple device. No work is necessary to restore purchases.
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }


    //  
    // --- IStoreListener
    //
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        Debug.Log("OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check InitializationFailureReason for more information.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// Ids are compared ordinally, so case must match the registered id exactly. Every branch,
    /// including an unrecognized id, returns Complete, so the store does not deliver the same
    /// purchase again.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        bool isChar = false;
        for (int i = 1; i < kProductIDNonConsumableChars.Length; i++)
        {
            if (String.Equals(args.purchasedProduct.definition.id, kProductIDNonConsumableChars[i], StringComparison.Ordinal))
            {
                isChar = true;
                break;
            }
        }

        if (isChar)
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            // Any character product sets isWhale; no per-character ownership is recorded here.
            isWhale = true;
            saveRecord();
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDConsumable120, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            // The 120 product grants 500 coins and marks isDolphin. Coins are saved through GameUI
            // first, then the flag, and only then is the shop closed.
            GameUI.totalCoins += 500;
            GameUI.GetInstance().saveRecord();
            isDolphin = true;
            saveRecord();
            GameUI.GetInstance().closeShop();
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDConsumable640, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            // The 640 product grants 1200 coins and marks isWhale, in the same save order as
            // above.
            GameUI.totalCoins += 1200;
            GameUI.GetInstance().saveRecord();
            isWhale = true;
            saveRecord();
            GameUI.GetInstance().closeShop();
        }
        // Or ... an unknown product has been purchased by this user.
        else
        {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        // Return a flag indicating wither this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
        // saving purchased products to the cloud, and when that save is delayed. 
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }

    public void saveRecord()
    {
        // Flags are stored as 1 or 0 ints, and Save writes them out immediately instead of waiting
        // for the app to quit.
        PlayerPrefs.SetInt("isWhale", isWhale ? 1 : 0);
        PlayerPrefs.SetInt("isDolphin", isDolphin ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void loadRecord()
    {
        // Missing keys read as 0, so on a fresh install both flags load as false.
        isWhale = PlayerPrefs.GetInt("isWhale") > 0;
        isDolphin = PlayerPrefs.GetInt("isDolphin") > 0;
    }
}
