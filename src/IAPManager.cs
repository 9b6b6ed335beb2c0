using System;
using UnityEngine;

// Import UnityEngine.Purchasing so you can access methods specific to Unity IAP.
using UnityEngine.Purchasing;

using UnityEngine.UI;
using DG.Tweening;

public class IAPManager : MonoBehaviour, IStoreListener
{
    // Get product ids from Unity services
    // https://developers.google.com/android/blog/2017/09/launch-your-in-app-purchases-faster
    // Purchase testing: https://unity3d.com/learn/tutorials/topics/cross-platform/implementing-professional-in-app-purchases-unity-iap

    // keys to identify purchaseable products added to Purchasing module
    public static string keyGold1 = "coins1";
    public static string keyGold2 = "coins2";
    public static string keyGold3 = "coins3";
    public static string keyGold4 = "coins4";

    public bool isInitializeSuccess;
    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;

    public Text gold1Text;
    public Text gold2Text;
    public Text gold3Text;
    public Text gold4Text;

    public GameObject afterIapBuyPopupGo;
    public Text afterIapBuyPopupText;

    public Button gold1Button;
    public Button gold2Button;
    public Button gold3Button;
    public Button gold4Button;

    public Button mainMenuShopButton;
    public Text mainMenuShopButtonText;

    void Start()
    {
        if (m_StoreController == null)
        {
            InitializePurchasing();
        }
    }

    public void CloseAfterPopup()
    {
        GameManager.instance.HideTransformWithAnimation(afterIapBuyPopupGo, 3);
    }

    #region IAP FUNCTIONS

    public void InitializePurchasing()
    {
        if (IsInitialized())
        {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(keyGold1, ProductType.Consumable);
        builder.AddProduct(keyGold2, ProductType.Consumable);
        builder.AddProduct(keyGold3, ProductType.Consumable);
        builder.AddProduct(keyGold4, ProductType.Consumable);
        UnityPurchasing.Initialize(this, builder);
    }
     
    public bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void Buy1()
    {
        // we have to know what product we want to buy, so we pass it id
        BuyProductID(keyGold1);
    }
    public void Buy2()
    {
        BuyProductID(keyGold2);
    }
    public void Buy3()
    {
        BuyProductID(keyGold3);
    }
    public void Buy4()
    {
        BuyProductID(keyGold4);
    }


    void BuyProductID(string productId)
    {
        // If Purchasing has been initialized ...
        if (IsInitialized())
        {
            // ... look up the Product reference with the general product identifier and the Purchasing 
            // system's products collection.
            Product product = m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    #endregion IAP FUNCTIONS

    #region INTERFACE IMPLEMENTATION
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        gold1Text.text = m_StoreController.products.WithID(keyGold1).metadata.localizedPriceString;
        gold2Text.text = m_StoreController.products.WithID(keyGold2).metadata.localizedPriceString;
        gold3Text.text = m_StoreController.products.WithID(keyGold3).metadata.localizedPriceString;
        gold4Text.text = m_StoreController.products.WithID(keyGold4).metadata.localizedPriceString;
        isInitializeSuccess = true;

        gold1Button.interactable = true;
        gold2Button.interactable = true;
        gold3Button.interactable = true;
        gold4Button.interactable = true;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // A consumable product has been purchased by this user.
        if (String.Equals(args.purchasedProduct.definition.id, keyGold1, StringComparison.Ordinal))
        {
            // The consumable item has been successfully purchased, add 700 coins to the player's balance.
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            GameManager.instance.coins += 700;
            afterIapBuyPopupText.text = "You got 700 coins!";
            GameManager.instance.ShowTransformWithAnimation(afterIapBuyPopupGo, 3);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, keyGold2, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            GameManager.instance.coins += 2500;
            afterIapBuyPopupText.text = "You got 2500 coins!";
            GameManager.instance.ShowTransformWithAnimation(afterIapBuyPopupGo, 3);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, keyGold3, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            GameManager.instance.coins += 5500;
            afterIapBuyPopupText.text = "You got 5500 coins!";
            GameManager.instance.ShowTransformWithAnimation(afterIapBuyPopupGo, 3);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, keyGold4, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            GameManager.instance.coins += 9500;
            afterIapBuyPopupText.text = "You got 9500 coins!";
            GameManager.instance.ShowTransformWithAnimation(afterIapBuyPopupGo, 3);
        }
        else // we can not recognize id, it should be impossible but anyways
        {
            afterIapBuyPopupText.text = String.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id);
            GameManager.instance.ShowTransformWithAnimation(afterIapBuyPopupGo, 3);
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }
        

        // Close menu
        MenuManager.instance.CloseShopPanel();

        // Update texts
        MenuManager.instance.UpdateTexts();
        GameManager.instance.UpdateCoinsText();

        // Save game after receiving rewards
        GameManager.instance.SaveGame();

        return PurchaseProcessingResult.Complete;
    }



    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. 
        // Consider sharing this reason with the user to guide their troubleshooting actions.
        MenuManager.instance.CloseShopPanel();
        afterIapBuyPopupText.text = string.Format("FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason);
        GameManager.instance.ShowTransformWithAnimation(afterIapBuyPopupGo, 3);
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }
    #endregion INTERFACE IMPLEMENTATION
}
