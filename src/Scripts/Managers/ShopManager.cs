/*
 * Wraps Unity IAP for the game and stays alive as a single instance across scene loads. Initialize
 * rewrites every catalog product id to the store prefix plus its last dotted segment and starts
 * the store, and OnInitialized later stores the controller that IsInitialized, GetProduct and
 * prices rely on. Each store purchase arrives in ProcessPurchase, which builds a
 * PotentialPurchaseOffer and then either grants it locally through ProcessPurchaseInternal or
 * hands it to ShopVerificationOnSWIM. ProcessPurchaseInternal uses the IsPurchase and
 * IsDeeplinkPurchase flags to choose between restore, completed purchase and failed delivery. Shop
 * popups share one popupHandler slot, so only one can be open at a time.
 */
#region Using
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
#endregion

public class ShopManager : MonoBehaviour, IStoreListener
{
  private const string APPLE_ID_PREFIX = "com.fennoren.modernpioneer.";
  private const string GOOGLE_ID_PREFIX = "com.fennoren.modernpioneer.";
  #region Generic
  private IStoreController storeController;
  private IExtensionProvider storeExtensionProvider;
  #endregion

  #region Events
  public event System.Action InitializationCompleted;

  public event System.Action ProductCatalogCompleted;

  public event System.Action<Product> PurchaseCompleted;

  public event System.Action<Product, PurchaseFailureReason> PurchaseFaild;

  public event System.Action VerifiedPurchase;
  #endregion

  #region Editor Settings
  /// <summary>
  /// Scene names in which purchases can be processed; ProcessPurchase exits to the menu when the
  /// loaded scene is not in this list.
  /// </summary>
  [Header("Settings")] [Space(2)] [SerializeField] private string[] sceneAssignedToTheShop;
  #endregion

  #region Public Fields
  public ShopItem MediumHCPack;
  #endregion
  #region Chests
  [Header("Chests")]
  public List<TokenCurrencyChest> Chests;

  public ChestOpeningPanelHandler ChestOpeningPanel;
  #endregion
  #region Private Static Fields
  /// <summary>
  /// Set by the first Awake that passes its checks, and cleared in OnDestroy only by that same
  /// object.
  /// </summary>
  private static ShopManager instance;
  #endregion
  #region Private Fields
  /// <summary>
  /// Marks a purchase the player started; ProcessPurchaseInternal uses it to tell a fresh purchase
  /// from a restore, and it is reset once a purchase is handled or fails.
  /// </summary>
  private bool isPurchase;
  private bool isRestore;
  private bool isDeeplinkPurchase;
  private bool isFakePurchase;
  /// <summary>
  /// Keeps RestorePurchase from asking for a second restore notification until ClosePopup clears
  /// it.
  /// </summary>
  private bool isRestorePopupVisible;
  /// <summary>
  /// Remote setting read in Start; when true, the no-internet message uses the platform popup and
  /// ClosePopup leaves popupHandler alone.
  /// </summary>
  private bool showNativePopup;
  private HashSet<ProductDefinition> listOfProductsToRefreshe = new HashSet<ProductDefinition>();
  /// <summary>
  /// Static so that purchases arriving close together schedule only one delayed save;
  /// SaveShopDataToProfile clears it after saving.
  /// </summary>
  private static bool saveDataToProfile;
  protected ShopVerificationOnSWIM VerificationOnSWIM = new ShopVerificationOnSWIM();
  #endregion
  #region Private Members
  /// <summary>
  /// Loaded in Initialize, whose loop rewrites the ids of its items in place.
  /// </summary>
  private ProductCatalog catalog;
  private PurchaseEventArgs purchseEventArgs;
  /// <summary>
  /// Non-null while a shop popup is open; every Show method returns early while it is set, and
  /// ClosePopup releases it.
  /// </summary>
  private PopupHandler popupHandler;
  /// <summary>
  /// Prefab that GenerateShopPopup instantiates under MainCanvas for each popup.
  /// </summary>
  public PopupHandler popupHandlerRef;
  #endregion
  #region Private BackingFields

  /// <summary>
  /// Offer being bought right now; ProcessPurchase builds it when it is null, and
  /// ResetPotencialPurchaseOffer clears it together with its saved copy.
  /// </summary>
  private PotentialPurchaseOffer potentialPurchaseOffer;
  /// <summary>
  /// Only used to add one ShopPurchaser to this object; GenerateShopPurchaser later finds that
  /// component with GetComponent.
  /// </summary>
  private ShopPurchaser recentlyUsedPurchaser;
  #endregion
  #region Public Properties
  public static ShopManager Instance
  {
    get
    {
      return instance;
    }
  }

  public bool IsPurchase
  {
    get
    {
      return isPurchase;
    }
    set
    {
      isPurchase = value;
    }
  }

  public bool IsRestore
  {
    get
    {
      return isRestore;
    }
    set
    {
      isRestore = value;
    }
  }

  public bool IsDeeplinkPurchase
  {
    get
    {
      return isDeeplinkPurchase;
    }
    set
    {
      isDeeplinkPurchase = value;
    }
  }

  public bool IsFakePurchase
  {
    get
    {
      return isFakePurchase;
    }
    set
    {
      isFakePurchase = value;
    }
  }
  #endregion
  #region MonoBehaviour Functions
  /// <summary>
  /// Destroys this object before the first tutorial gameplay is completed, and destroys any second
  /// copy, so at most one manager survives; the survivor persists across scene loads.
  /// </summary>
  protected virtual void Awake()
  {
    if(!GameData.Instance.tutorialFirstGameplayCompleted || instance != null)
    {
      Destroy(this.gameObject);

      return;
    }
    instance = this;
    DontDestroyOnLoad(this.gameObject);
    if(!Instance.IsInitialized())
    {
      Initialize();
    }
  }

  void Start()
  {
    // The attribute defaults to false, so the in-game popup is used unless the remote setting
    // enables the native one.
    showNativePopup = SWRVE.GetResourceAttribute<bool>("InternetConnectionPopup", "ShowNativePopup", false);
  }

  public void ForceShopInitialize()
  {
    Initialize();
  }
  /// <summary>
  /// Returns early once OnInitialized has stored the controller, so calling this again after
  /// success changes nothing.
  /// </summary>
  protected virtual void Initialize()
  {
    if(IsInitialized())
    {
      return;
    }
    if(recentlyUsedPurchaser == null)
    {
      recentlyUsedPurchaser = this.gameObject.AddComponent<ShopPurchaser>();
    }
    catalog = ProductCatalog.LoadDefaultCatalog();
    StandardPurchasingModule module = StandardPurchasingModule.Instance();
    module.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;
    ConfigurationBuilder builder = ConfigurationBuilder.Instance(module);
    // Example: a catalog id "a.b.medium_hc" becomes the prefix followed by "medium_hc"; later
    // lookups pass only the suffix, so GetProduct finds the product only because of this rewrite.
    foreach(ProductCatalogItem item in catalog.allProducts)
    {
      string shortenedId = item.id.Split('.').ToList().Last();
      item.id = ShopManager.GetProductIdPrefix() + shortenedId;
      builder.AddProduct(item.id, item.type);
    }
    // Initialization is asynchronous: the result comes back through OnInitialized or
    // OnInitializeFailed on this listener.
    UnityPurchasing.Initialize(this, builder);

    //Valid DEBUG commands
    ConsoleCommandManager.RegisterConsoleCommand("shopOfr", DebugListShopOffers, "displays all shop offers names and prices");
    ConsoleCommandManager.RegisterConsoleCommand("shopInfo", DebugShopInfo, "displays debug info about shop");

    // Raised right after the store request is sent, before the store is ready; subscribers that
    // need products should listen to ProductCatalogCompleted instead.
    if(InitializationCompleted != null) InitializationCompleted();

  }

  /// <summary>
  /// Both fields are set only in OnInitialized, so this stays false until the store reports
  /// success.
  /// </summary>
  public bool IsInitialized()
  {
    return storeController != null && storeExtensionProvider != null;
  }

  /// <summary>
  /// Tries to start the store again when the app resumes and the store is still not ready.
  /// </summary>
  protected virtual void OnApplicationPause(bool pause)
  {
    if(!pause)
    {
      if(!IsInitialized())
      {
        Initialize();
      }
    }
  }

  /// <summary>
  /// Apple and Google stores return their own constant; any other store, such as the editor, falls
  /// back to the Google prefix.
  /// </summary>
  public static string GetProductIdPrefix()
  {
    AppStore store = Utils.GetCurrentAppStore();

    if(store == AppStore.AppleAppStore)
    {
      return APPLE_ID_PREFIX;
    }
    else if(store == AppStore.GooglePlay)
    {
      return GOOGLE_ID_PREFIX;
    }
    else
    {
      // Editor result
      return GOOGLE_ID_PREFIX;
    }
  }

  private void SetPurchaseArgs(PurchaseEventArgs currentArgs)
  {
    purchseEventArgs = currentArgs;
  }

  public PurchaseEventArgs GetPurchaseArgs()
  {
    return purchseEventArgs;
  }

  /// <summary>
  /// Relies on SetPurchaseArgs having run first, because it reads the product id and type from the
  /// stored purchase arguments.
  /// </summary>
  private void GenerateShopPurchaser()
  {
    ShopPurchaser purchaser = GetComponent<ShopPurchaser>();
    purchaser.IsPurchaserReady = true;
    purchaser.ChangeProductID(GetPurchaseArgs().purchasedProduct.definition.id);
    purchaser.GenerateListOfProducts();
    purchaser.TypeOfProduct = GetPurchaseArgs().purchasedProduct.definition.type;
  }
  #endregion
  #region Private Members

  private void DebugShopInfo()
  {
    DebugConversionRate();
    DebugAveragePurchaseCost();
    DebugListVerifiedPurchases();
  }


  private void DebugAveragePurchaseCost()
  {
  }

  private void DebugListVerifiedPurchases()
  {
    StringBuilder builder = new StringBuilder();

    List<string> ids = GameData.Instance.GetVerifiedPurchasesIds();

    builder.AppendLine("Verified purchases: ");
    for(int i = 0; i < ids.Count; i++)
    {
      builder.AppendLine(ShopManager.GetProductIdPrefix() + ids[i]);
    }

  }

  
  private void DebugConversionRate()
  {
  }

  private void DebugListShopOffers()
  {
    StringBuilder builder = new StringBuilder();
    Product[] products = storeController.products.all;

    for(int i = 0; i < products.Length; i++)
    {
      ProductMetadata metadata = products[i].metadata;

      builder.AppendLine(string.Format("{0}: {1}", metadata.localizedTitle, metadata.localizedPriceString));
    }

  }
  #endregion
  #region Public Members

  /// <summary>
  /// Falls back to the localized buy-button text when the product cannot be found, for example
  /// before the store is initialized.
  /// </summary>
  public string GetLocalizedPriceString(string productIdSuffix, ShopPurchaser activePurchaser)
  {
    Product product = GetProduct(GetProductIdPrefix() + productIdSuffix);

    if(product != null)
    {      
      return product.metadata.localizedPriceString;              
    }
    else
    {
      return Localizer.text("BUY_BUTTON");
    }    
  }

  public float GetProductLocalizedPrice(string productIdSuffix)
  {
    Product product = GetProduct(GetProductIdPrefix() + productIdSuffix);

    if(product != null)
    {
      
      // The store reports the price as a decimal; it is cast to float here, and 0 is returned when
      // the product is missing.
      return (float)product.metadata.localizedPrice; 
    }
    else
    {
      return 0;
    }
  }

  /// <summary>
  /// Returns 0 for non-paying users; for paying users it averages at most the last five recorded
  /// dollar prices.
  /// </summary>
  public float GetAverageDollarPurchaseCost()
  {
    float averagePurchasecost = 0;

    if(GameData.Instance.IsPayingUser())
    {
      List<float> validPurchases = new List<float>(GameData.Instance.GetVerifiedPurchasesDollarsPrices());


      // Example: with 8 prices the first 3 are removed, leaving entries 3 to 7.
      if(validPurchases.Count > 5)
      {
        validPurchases.RemoveRange(0, validPurchases.Count - 5);
      }

      // LINQ Average throws on an empty list, so a paying user is expected to have at least one
      // recorded price.
      averagePurchasecost = validPurchases.Average();

    }

    return averagePurchasecost;
  }

  /// <summary>
  /// Uses the medium_hc pack as a reference: its fixed dollar value is divided by its local store
  /// price to give dollars per unit of local currency.
  /// </summary>
  public float GetLocalCurrencyToDollarConversionRate()
  {
    float mediumHCPriceLocalCurrency = GetProductLocalizedPrice("medium_hc");
    // The value in cents is divided by 100, so this holds dollars, for example 499 cents gives
    // 4.99.
    float mediumHCPriceInCents = MediumHCPack.ValueInCents / 100.0f;
    // Example: 4.99 dollars over a local price of 4.49 gives a rate of about 1.111, which other
    // prices are multiplied by.
    float conversionRate = (mediumHCPriceInCents / mediumHCPriceLocalCurrency);
    return (conversionRate);
  }

  /// <summary>
  /// Accepts a full or short id, because only the text after the last dot is used; example: a local
  /// price of 9.0 at rate 1.111 gives about 10.0 dollars.
  /// </summary>
  public float GetProductDollarPrice(string productId)
  {
    string shortenedId = productId.Split('.').ToList().Last();
    return (GetProductLocalizedPrice(shortenedId) * GetLocalCurrencyToDollarConversionRate());
  }

  /// <summary>
  /// Clears both the in-memory offer and its saved copy; the restore path passes false and instead
  /// schedules SaveShopDataToProfile.
  /// </summary>
  private void ResetPotencialPurchaseOffer(bool saveProfile = true)
  {
    potentialPurchaseOffer = null;
    GameData.Instance.CurrentOfferName = string.Empty;
    GameData.Instance.CurrentOfferItems.Clear();
    if(saveProfile)
    {
      GameData.Instance.savePlayerData();
    }
  }

  public PotentialPurchaseOffer GetPotencialPurchaseOffer()
  {
    return potentialPurchaseOffer;
  }

  /// <summary>
  /// Grants again only the non-consumable items of the shop offer whose suffix matches the restored
  /// product, then refreshes offer tiles and asks for the restore notification.
  /// </summary>
  private void RestorePurchase(PurchaseEventArgs args)
  {
    string productId = args.purchasedProduct.definition.id;
    List<ShopOffer> listOfAvailableOffers = new List<ShopOffer>();

    ShopSpecialOfferTileHandler specialOfferTileHandler = new ShopSpecialOfferTileHandler();
    ShopCustomOfferTileHandler  customOfferTileHandler  = new ShopCustomOfferTileHandler();

    // Builds the list of non-consumable offers with at most one entry per transaction suffix.
    foreach(ShopOffer soffer in ShopOffersManager.Instance.ShopOffersList)
    {
      bool IsCurrentProductToConsum = (GetProduct(GetProductIdPrefix() + soffer.TransactionIdSuffix).definition.type == ProductType.NonConsumable);
      var IsListOfAvailableOffersContainsThisItem = listOfAvailableOffers.Exists(x => (x.TransactionIdSuffix == soffer.TransactionIdSuffix));

      if(IsCurrentProductToConsum && !IsListOfAvailableOffersContainsThisItem)
      {
        listOfAvailableOffers.Add(soffer);
      }

    }

    string purchasedItemProductIdSuffix = productId.Split('.').ToList().Last();

    // Records the suffix only when no stored restored id already contains it, so repeated restores
    // of one product are recorded once.
    if(!GameData.Instance.GetRestoredPurchasesIds().Exists(x => x.Contains(purchasedItemProductIdSuffix)))
    {
      float valueInDollars = (GetProductLocalizedPrice(purchasedItemProductIdSuffix) * GetLocalCurrencyToDollarConversionRate());
      GameData.Instance.AddRestoredPurchase(purchasedItemProductIdSuffix);
    }

    // When no non-consumable offer matches the suffix, nothing is granted and only an error is
    // logged.
    ShopOffer currentPurchase = listOfAvailableOffers.FirstOrDefault(x => x.TransactionIdSuffix.Equals(purchasedItemProductIdSuffix));
    if(currentPurchase != null)
    {
      for(int i = 0; i < currentPurchase.ShopItems.Count; i++)
      {
        if(currentPurchase.ShopItems[i].IsNonConsumable)
        {
          currentPurchase.ShopItems[i].AssignItemToUserAccount();
        }

      }
    }
    else
    {
      Debug.LogError("SHOP: ProcessRestored FAIL! Something went wrong!");
    }
    FadeManager.Instance.Fade.SetActive(false);

    if(specialOfferTileHandler == null)
    {
      specialOfferTileHandler = FindObjectOfType<ShopSpecialOfferTileHandler>();
    }

    if(customOfferTileHandler == null)
    {
      customOfferTileHandler = FindObjectOfType<ShopCustomOfferTileHandler>();
    }

    if(specialOfferTileHandler != null)
    {
      specialOfferTileHandler.ChangeDisplayedOffer();
    }

    if(customOfferTileHandler != null)
    {
      customOfferTileHandler.ChangeDisplayedOffer();
    }

    // Only the first restore in a batch asks for the notification; later ones are skipped until
    // ClosePopup resets the flag.
    if(!isRestorePopupVisible)
    {
      ShowRestorePopup();
    }
  }

  /// <summary>
  /// Only the registered instance clears the static field, so copies destroyed in Awake leave it
  /// untouched.
  /// </summary>
  protected virtual void OnDestroy()
  {
    if(instance == this)
    {
      instance = null;
    }
  }

  /// <summary>
  /// Returns null before the store is initialized or for an empty id; for an unknown id the result
  /// is what WithID returns, which is null.
  /// </summary>
  public Product GetProduct(string productID)
  {
    if(storeController != null && storeController.products != null && !string.IsNullOrEmpty(productID))
    {
      return storeController.products.WithID(productID);
    }

    return null;
  }

  /// <summary>
  /// Stores the offer name and each item's asset name; GeneratePotencialPurchaseOffer reloads these
  /// names from Resources under Config/ShopItems, so the names must match asset paths there.
  /// </summary>
  public void SavePotencialPurchaseOffer(string offerName, List<ShopItem> offerItems)
  {
    GameData.Instance.CurrentOfferName = offerName;
    GameData.Instance.CurrentOfferItems = new List<string>();
    foreach(var item in offerItems)
    {
      GameData.Instance.CurrentOfferItems.Add(item.name);
    }

    GameData.Instance.savePlayerData();
  }

  public void ConsumeItem(Product product, ShopItem item)
  {
    ConsumeItems(product, new List<ShopItem>() { item });
  }

  /// <summary>
  /// Tags each item with the override source, or "Purchase" when the override is empty, before
  /// assigning it to the player.
  /// </summary>
  public void ConsumeItems(Product product, List<ShopItem> items, string PurchaseSourceOverride = "")
  {
    string productId = product.definition.id;
    string productIdSuffix = productId.Split('.').ToList().Last();
    float valueInDollars = (GetProductLocalizedPrice(productIdSuffix) * GetLocalCurrencyToDollarConversionRate());
    for (int i = 0; i < items.Count; i++)
    {
      items[i].PurchaseSource = PurchaseSourceOverride.Length == 0 ? "Purchase" : PurchaseSourceOverride;
      items[i].AssignItemToUserAccount();
   
    }    

    // Syncs the profile only when that manager exists and the player is logged in through
    // Facebook.
    if (SWIMManager.Instance != null && FBManager.IsLoggedIn)
    {
      SWIMManager.Instance.SyncProfile();
    }

  }

  /// <summary>
  /// Requires an initialized store; the outcome arrives later in ProcessPurchase or
  /// OnPurchaseFailed.
  /// </summary>
  public void InitiatePurchaseOnShopManager(Product product)
  {
    storeController.InitiatePurchase(product);
  }

  public IAppleExtensions GetAppleExtension()
  {
    return storeExtensionProvider.GetExtension<IAppleExtensions>();
  }

  #endregion

  #region Popup Functions
  /// <summary>
  /// Sets the visible flag even if no MenuStateManager is found, so further requests are ignored
  /// until ClosePopup.
  /// </summary>
  private void ShowRestorePopup()
  {
    isRestorePopupVisible = true;
    MenuStateManager MenuStateRef = GameObject.FindObjectOfType<MenuStateManager>();
    if(MenuStateRef != null)
    {
      MenuStateRef.ShowRestoreNotification();
    }
  }

  public void ShowNoInternetPopup()
  {
    // The in-game popup respects the single popup slot; the native popup does not use it.
    if(!showNativePopup)
    {      
      if (popupHandler != null)
      {
        return;
      }
      GenerateShopPopup(
       Localizer.text("SYS_NO_CONNECTION_TITLE"),
       Localizer.text("SYS_NO_CONNECTION_MESSAGE"),
       "InternetConnectionCheckPopup",
       Localizer.text("RESTORE_POPUP_OK"),
       "NoInternet",
       "0.100.0");
    }
    else
    {
      // Closing the native popup goes through ClosePopup, which with the native setting only
      // resets the restore flag.
      Utils.showNativePopup(Localizer.text("SYS_NO_CONNECTION_TITLE"), Localizer.text("SYS_NO_CONNECTION_MESSAGE"), Localizer.text("RESTORE_POPUP_OK"), () =>
      {
        ClosePopup();
        AndroidBackButtonManager.Instance.SetAndroidBackButton(null);
      }, null);
    }
  }

  /// <summary>
  /// Like the other shop popups, it does nothing while another one is open.
  /// </summary>
  public void ShowPopupShopIsNotInitialized()
  {
    if(popupHandler != null)
    {
      return;
    }
    GenerateShopPopup(
          Localizer.text("NOT_INITIALIZED_TITLE"),
          Localizer.text("NOT_INITIALIZED_MESSAGE_ANDROID"),
          "NotInitializedPopup",
          Localizer.text("NOT_INITIALIZED_POPUP_OK"),
          "NotInitialized",
          String.Empty);
  }

  public void ShowPopupShopPurchaseFailed()
  {
    if(popupHandler != null)
    {
      return;
    }

    GenerateShopPopup(
          Localizer.text("PURCHASE_FAILED"),
          Localizer.text("PURCHASE_FAILED_MESSAGE"),
          "PurchaseFailedPopup",
          Localizer.text("PURCHASE_FAILED_OK"),
          "PurchaseFailed",
          String.Empty);
  }

  public void ShowPopupShopOfferFinished()
  {
    if(popupHandler != null)
    {
      return;
    }
    GenerateShopPopup(
     Localizer.text("OFFER_FINISHED"),
     Localizer.text("OFFER_FINISHED_MESSAGE"),
     "OfferFinishedPopup",
     Localizer.text("OFFER_FINISHED_OK"),
     "OfferFinished",
     String.Empty);
  }

  /// <summary>
  /// Builds a popup under the canvas named MainCanvas and stores it in popupHandler; the error code
  /// picks between a plain popup and an error-report popup.
  /// </summary>
  private void GenerateShopPopup(string header, string popupText, string popupTitle, string popupButton, string typeOfPopup, string errorCodeString = "")
  {
    Canvas popupHandlerParent = GameObject.Find("MainCanvas").GetComponent<Canvas>();
    popupHandler = Instantiate(popupHandlerRef);
    popupHandler.transform.SetParent(popupHandlerParent.transform, false);
    // Without an error code the popup has one button and the Android back key; both close it and
    // clear the back key callback.
    if(errorCodeString == string.Empty)
    {
      popupHandler.ShowPopup(header.ToUpper(),
        popupText.ToUpper(),
        popupTitle,
        popupButton.ToUpper(),
        string.Empty,
        string.Empty,
        string.Empty,
        true,
        false,
        false,
        () =>
        {
          ClosePopup();
          AndroidBackButtonManager.Instance.SetAndroidBackButton(null);
        },
        null,
        null);
      AndroidBackButtonManager.Instance.SetAndroidBackButton(() =>
      {
        ClosePopup();
        AndroidBackButtonManager.Instance.SetAndroidBackButton(null);
      });
    }
    else
    {
      // With an error code, for example "0.100.0", the message ends with "(error: 0.100.0)", a
      // report button sends that code through ErrorReporting, and the back buttons are disabled.
      ErrorReporting ErrorReportingRef = popupHandler.GetComponent<ErrorReporting>();
      popupHandler.DisableAndroidBackButton();      
      popupHandler.ShowPopup(header.ToUpper(),
       popupText.ToUpper() + "\n(error: " + errorCodeString + ")",
       popupTitle,
       popupButton.ToUpper(),
       string.Empty,
       Localizer.text("REPORT_ISSUE"),
       string.Empty,
       false,
       true,
       false,
       () =>
       {
         ClosePopup();
         AndroidBackButtonManager.Instance.SetAndroidBackButton(null);
       },
       null,
       () =>
       {
         ErrorReportingRef.ReportIssue(errorCodeString, string.Empty);
       });
      // Clicks no longer close the popup on their own, so the report button leaves it open and
      // only the OK callback closes it.
      popupHandler.AutoCloseOnButtonClick = false;
      popupHandler.BackButton.gameObject.SetActive(false);
    }
       

  }

  /// <summary>
  /// Frees the single popup slot so the next Show method can open a popup.
  /// </summary>
  private void ClosePopup()
  {
    if(!showNativePopup)
    {
      popupHandler.ClosePopup();
      popupHandler = null;
    }
    isRestorePopupVisible = false;
  }
  #endregion

  #region IStoreListener Members
  /// <summary>
  /// Storing both values is what makes IsInitialized true; ProductCatalogCompleted tells listeners
  /// that product data can now be read.
  /// </summary>
  public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
  {
    storeController = controller;
    storeExtensionProvider = extensions;

    if(ProductCatalogCompleted != null)
    {
      ProductCatalogCompleted();
    }
    CrashlyticsHelper.SetKeyValue<bool>("SHOP_Initialized", true);
    CrashlyticsHelper.Log("SHOP Initialized");
  }

  public void OnInitializeFailed(InitializationFailureReason error)
  {
  }

  /// <summary>
  /// Called by the store for each purchase or restored transaction; returning Complete confirms it
  /// right away, while Pending leaves it pending until ConfirmPendingPurchase is called.
  /// </summary>
  public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
  {
    // A purchase outside the shop scenes starts a return to the menu, but processing goes on below
    // without waiting for the new scene.
    if(sceneAssignedToTheShop.Any(x => x == Application.loadedLevelName) == false)
    {
      this.StartCoroutine(LoadSceneAssignedToTheShop());
    }

    string productIdSuffix = args.purchasedProduct.definition.id.Split('.').ToList().Last();
    float productPrice = (GetProductLocalizedPrice(productIdSuffix) * GetLocalCurrencyToDollarConversionRate());
    CrashlyticsHelper.SetKeyValue<bool>("Purchasing_Now", true);
    CrashlyticsHelper.Log("User starts microtransaction.");
    // Keeps an offer that was already prepared, for example by a UI purchaser, and otherwise
    // builds one from this product's suffix.
    if(GetPotencialPurchaseOffer() == null)
    {
      GeneratePotencialPurchaseOffer(productIdSuffix, args.purchasedProduct.definition.id);
    }

    // Until Swrve is ready nothing is granted and the transaction stays pending, so the store can
    // deliver it again later.
    if (!Utils.isSwrveInitializedAndDownloadedResources())
    { 
      CrashlyticsHelper.SetKeyValue<bool>("Purchasing_Now", false);
      CrashlyticsHelper.Log("User ends microtransaction.");
      CrashlyticsHelper.SetKeyValue<int>("Total_Bought_IAPs", GameData.Instance.getTotalNumberOfPurchasedIAPS());
      return PurchaseProcessingResult.Pending;
    }
    // In the editor, or when server verification is turned off, items are granted locally and the
    // purchase is recorded as verified with its dollar price.
    if ((Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor) || (SWIMManager.Instance.CallSWIMIAPVerification == false))
    {
      ProcessPurchaseInternal(args, IsRestore);
      GameData.Instance.AddVerifiedPurchase(productIdSuffix, productPrice);

      if(VerifiedPurchase != null)
      {
        VerifiedPurchase();
      }

      CrashlyticsHelper.SetKeyValue<bool>("Purchasing_Now", false);
      CrashlyticsHelper.Log("User ends microtransaction.");
      CrashlyticsHelper.SetKeyValue<int>("Total_Bought_IAPs", GameData.Instance.getTotalNumberOfPurchasedIAPS());
      return PurchaseProcessingResult.Complete;
    }

    // Verification runs as a coroutine while Complete is returned at once; the offer is never null
    // here because it was built above.
    this.StartCoroutine(VerificationOnSWIM.PurchaseVerification(
                            args,
                            IsRestore,
                            productIdSuffix,
                            productPrice,
                            GetPotencialPurchaseOffer().Offer.ShopItems));

    CrashlyticsHelper.SetKeyValue<bool>("Purchasing_Now", false);
    CrashlyticsHelper.Log("User ends microtransaction.");
    CrashlyticsHelper.SetKeyValue<int>("Total_Bought_IAPs", GameData.Instance.getTotalNumberOfPurchasedIAPS());
    return PurchaseProcessingResult.Complete;
  }

  /// <summary>
  /// Leaves for the menu and then waits until one of the shop scenes is the loaded level.
  /// </summary>
  private IEnumerator LoadSceneAssignedToTheShop()
  {
    GameData.Instance.exitToMenu();
    yield return new WaitUntil(() => sceneAssignedToTheShop.Any(x => x == Application.loadedLevelName));
  }

  /// <summary>
  /// Waits a real-time second before saving, so several purchases processed together share one
  /// save.
  /// </summary>
  private  IEnumerator SaveShopDataToProfile()
  {
    yield return CoroutineUtils.Realtime.WaitFor1000Ms;
    GameData.Instance.savePlayerData();
    saveDataToProfile = false;
  }
  #endregion

  /// <summary>
  /// Picks the offer items in this order: the given offer, deeplink items, the saved offer restored
  /// from Resources, the shop offer with this suffix, and finally a placeholder "UNKNOWN_ITEM".
  /// </summary>
  public void GeneratePotencialPurchaseOffer(string productIdSuffix, string id, ShopOffer offer = null)
  {
    List<ShopItem> items = new List<ShopItem>();
    PotentialPurchaseOffer potencialPurchaseOffer = new PotentialPurchaseOffer();
    if(offer != null)
    {
      potencialPurchaseOffer.Id = id;
      potencialPurchaseOffer.Offer = offer;
    }
    else
    {
      {
        offer = new ShopOffer();
        if(IsDeeplinkPurchase == true)
        {
          items = Deeplink.Instance.DeepLinkShopItems;
        }
        else if(!string.IsNullOrEmpty(GameData.Instance.CurrentOfferName)
                && GameData.Instance.CurrentOfferItems != null)
        {
          string configPath = "Config/ShopItems/";
          var itemsIst = GameData.Instance.CurrentOfferItems;
          items = new List<ShopItem>();
          for(int i = 0; i < itemsIst.Count; i++)
          {
            items.Add(Resources.Load(configPath + itemsIst[i]) as ShopItem);
          }
          offer.Name = GameData.Instance.CurrentOfferName;
        }
        else if(ShopOffersManager.Instance.ShopOffersList.Any(x => x.TransactionIdSuffix == productIdSuffix))
        {
          // Reuses the ShopItems list of the first offer with this suffix itself, not a copy.
          items = ShopOffersManager.Instance.ShopOffersList.FirstOrDefault(x => x.TransactionIdSuffix == productIdSuffix).ShopItems;
          offer.Name = "SPECIAL_OFFER";
        }
        else
        {
          // Builds a fresh placeholder item so that an unrecognized product still gets an offer to
          // pass along.
          items.Clear();
          items.Add((ScriptableObject.CreateInstance("ShopItem")) as ShopItem);
          items[0].Name = "UNKNOWN_ITEM";
          items[0].PurchaseSource = "Unknown";

          offer.Name = "UNKNOWN_OFFER";
        }

        // The lowercase suffix must name a member of suffix, otherwise Enum.Parse throws; the
        // branch with a given offer does not set this field.
        offer.ProductSuffix = (suffix)System.Enum.Parse(typeof(suffix), productIdSuffix.ToLower());

        offer.TransactionIdSuffix = productIdSuffix;
        offer.ShopItems = items;
        potencialPurchaseOffer.Id = id;
        potencialPurchaseOffer.Offer = offer;
      }
    }

    potentialPurchaseOffer = potencialPurchaseOffer;
  }

  /// <summary>
  /// Stores the arguments, then takes one of three branches: restoring a non-consumable, granting
  /// an active or deeplink purchase, or treating the transaction as an unavailable product; every
  /// branch confirms the pending purchase with the store.
  /// </summary>
  public void ProcessPurchaseInternal(PurchaseEventArgs args, bool isRestored)
  {
    SetPurchaseArgs(args);

    if (VerifiedPurchase != null)
    {
      VerifiedPurchase();
    }

    // The purchaser component is only prepared when nothing listens to PurchaseCompleted.
    if (PurchaseCompleted == null && IsPurchase)
    {
      GenerateShopPurchaser();
    }

    // A restore applies only to non-consumables when no player purchase is running; the saved
    // offer is cleared without saving because a delayed save is scheduled below.
    if (isRestored && !IsPurchase && args.purchasedProduct.definition.type == ProductType.NonConsumable)
    {
      GameData.Instance.TurnOnNewOfferForRestore();
      RestorePurchase(args);
      ResetPotencialPurchaseOffer(false);
      if (saveDataToProfile == false)
      { //immidiately after a purchase or a restore - player data should be saved to the cloud. 
        //if no immediate save happens here - purchase will be stored as backupone.
        saveDataToProfile = true;
        this.StartCoroutine(SaveShopDataToProfile());
      }
      storeController.ConfirmPendingPurchase(args.purchasedProduct);
    }
    else if (IsPurchase || IsDeeplinkPurchase == true)
    {
      // Player purchases and deeplink purchases are handed to PurchaseCompleted listeners, and the
      // saved offer is cleared with an immediate save.
      IsPurchase = false;

      if (PurchaseCompleted != null)
      {
        PurchaseCompleted(GetPurchaseArgs().purchasedProduct);
      }
      
      ResetPotencialPurchaseOffer(true);
      if (saveDataToProfile == false)
      { //immidiately after a purchase or a restore - player data should be saved to the cloud. 
        //if no immediate save happens here - purchase will be stored as backupone.
        saveDataToProfile = true;
        this.StartCoroutine(SaveShopDataToProfile());
      }
      storeController.ConfirmPendingPurchase(args.purchasedProduct);
      
    }
    else
    {
      // Anything else is reported as ProductUnavailable and shown as a finished offer, yet the
      // transaction is still confirmed so the store stops redelivering it.
      IsPurchase = false;

      if (PurchaseFaild != null)
      {
        PurchaseFaild(args.purchasedProduct, PurchaseFailureReason.ProductUnavailable);
      }

      ShowPopupShopOfferFinished();
      ResetPotencialPurchaseOffer(true);
      if (saveDataToProfile == false)
      { //immidiately after a purchase or a restore - player data should be saved to the cloud. 
        //if no immediate save happens here - purchase will be stored as backupone.
        saveDataToProfile = true;
        this.StartCoroutine(SaveShopDataToProfile());
      }
      storeController.ConfirmPendingPurchase(args.purchasedProduct);
      
    }
  }

  /// <summary>
  /// Shows the failure popup, notifies listeners, clears the purchase flag and the saved offer, and
  /// confirms the product so it does not stay pending.
  /// </summary>
  public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
  {
    ShowPopupShopPurchaseFailed();
    if(PurchaseFaild != null)
    {
      PurchaseFaild(product, failureReason);
    }
    IsPurchase = false;
    ResetPotencialPurchaseOffer(true);
    storeController.ConfirmPendingPurchase(product);
  }

}
