/*
 * Parses a semicolon-separated command string and applies each space-separated command. Commands
 * grant currencies, XP, tokens, weapons, tiers and chests, switch menu panels, open URLs, or pass
 * unknown text to the console command manager. A string containing "bundle" is handled in two
 * passes. The first execute call only records the prices, the IAP id and the string in statics,
 * then sets _executeBundle. LateUpdate then either charges coins and gems and replays the string
 * with executeBundle true, or starts an in-app purchase whose completion, PurchaseComplete, does
 * the replay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;

public class Deeplink : MonoBehaviour
{
    public MenuPanelsManager panelsManager;

    public MenuNavigationBar navigationBar;

    public MenuPanel gearPanel;

    public NavigationButton gearButton;

    public MenuPanel shopPanel;

    public NavigationButton shopButton;

    public MenuPanel weaponsPanel;

    public NavigationButton weaponsButton;

    public MenuPanel skillsPanel;

    public NavigationButton skillsButton;

    public MenuPanel spaceBasePanel;

    public NavigationButton spaceBaseButton;

    public MenuPanel liveEventsPanel;

    public NavigationButton liveEventsButton;

    public MenuPanel galaxyMapPanel;

    public NavigationButton galaxyMapButton;

    public GameObject dailyTasksPanel;

    /// <summary>
    /// Bundle state is static, so it outlives any single instance between the execute call that
    /// records it and the LateUpdate that acts on it.
    /// </summary>
    private static bool _isBundle = false;

    private static string _bundleDeeplink = null;

    private static int _bundlePriceCoins = 0;

    private static int _bundlePriceGems = 0;
    
    
    /// <summary>
    /// This is cleared after the product list is generated; _lastBundleIAP keeps the id for the
    /// purchase made on the next frame.
    /// </summary>
    private static string _bundleIAP = null;
    
    private static string _lastBundleIAP = null;

    /// <summary>
    /// This is set at the end of execute when the string was a bundle and the call was not already
    /// the replay pass.
    /// </summary>
    private static bool _executeBundle = false;
    
    private ShopPurchaser shopPurchaser;

    /// <summary>
    /// This is filled just before BuyProductID and cleared in PurchaseComplete, so it is non-null
    /// only during a deeplink in-app purchase.
    /// </summary>
    private List<ShopItem> deepLinkShopItems = null;

    public List<ShopItem> DeepLinkShopItems =>  deepLinkShopItems;

    private static bool purchaserRegistered = false;

    #region Singleton

    private static Deeplink _instance = null;
    
    public static Deeplink Instance
    {
        get
        {
            // Unity's object truthiness treats a destroyed instance as false, so this returns null
            // rather than a destroyed object.
            if (_instance)
            {
                return _instance;
            }

            return null;
        }
    }

    #endregion
    

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            // A second Deeplink destroys its own GameObject, so the first one stays the only
            // instance.
            Destroy(gameObject);
        }
    }

    void LateUpdate()
    {
        if (!purchaserRegistered)
        {
            if (ShopManager.Instance != null)
            {
                purchaserRegistered = true;
            }
        }

        // A bundle with an IAP takes two frames. The first frame prepares the purchaser for the
        // product; the next frame, with _bundleIAP now null, checks prices and calls BuyProductID.
        // A bundle without an IAP reaches the price check on the first frame.
        if (_executeBundle)
        {
            if (!String.IsNullOrEmpty(_bundleIAP))
            {
                shopPurchaser = ShopManager.Instance.GetComponent<ShopPurchaser>();
                // ChangeProductID and GenerateListOfProducts set up the purchaser for this one
                // product before BuyProductID runs on the following frame.
                shopPurchaser.ChangeProductID(_bundleIAP);
                shopPurchaser.GenerateListOfProducts();
                // Moving the id into _lastBundleIAP and clearing _bundleIAP is what sends the next
                // LateUpdate into the else branch.
                _lastBundleIAP = _bundleIAP;
                _bundleIAP = null;
                
            }
            else
            {
                // The flag is cleared before the price check, so an unaffordable bundle is dropped
                // rather than retried every frame.
                _executeBundle = false;

                // Example: with coinsprice 500 and gemsprice 10, a player holding 600 coins and 10
                // gems pays both and the bundle proceeds. With 9 gems, nothing is spent and the
                // contents are not granted.
                if (GameData.Instance.getCoins() >= _bundlePriceCoins && GameData.Instance.getGems() >= _bundlePriceGems)
                {
                    GameData.Instance.spendCoins(_bundlePriceCoins);
                    GameData.Instance.spendGems(_bundlePriceGems);

                    // For IAP bundles, coins and gems are spent here too, then the real purchase
                    // starts; the contents are granted only in PurchaseComplete.
                    if (_lastBundleIAP != null)
                    {
                        // These flags mark the coming purchase as a deeplink bundle for
                        // ShopManager; PurchaseComplete resets IsDeeplinkPurchase.
                        ShopManager.Instance.IsPurchase                 = false;
                        ShopManager.Instance.IsDeeplinkPurchase         = true;
                        // The items are built before BuyProductID so they are available through
                        // DeepLinkShopItems while the purchase runs.
                        deepLinkShopItems                               = generateShopItemsFromDeeplink(_bundleDeeplink);
                        shopPurchaser.BuyProductID(_lastBundleIAP);
                        _lastBundleIAP = null;

                    }
                    else
                    {
                        // Non-IAP bundles replay the stored string with executeBundle true, which
                        // grants its contents immediately.
                        execute(_bundleDeeplink, true);
                    }
                }
            }
        }
    }
    
   /// <summary>
   /// Runs when the deeplink IAP completes. It grants the bundle by replaying the stored string,
   /// then clears the purchase flag, the item list and the purchaser. It relies on shopPurchaser
   /// having been set by LateUpdate.
   /// </summary>
   public  void PurchaseComplete(Product product)
    {
        execute(_bundleDeeplink, true);
        ShopManager.Instance.IsDeeplinkPurchase     = false;
        deepLinkShopItems                           = null;
        shopPurchaser.ResetPurchaser();
        shopPurchaser                               = null;
    }

    void changeMenuPanel(MenuPanel menuPanel, NavigationButton navigationButton)
    {
        panelsManager.ChangeActivePanel(menuPanel);

        // The navigation button is optional; a null one leaves the bar unchanged.
        if (navigationButton)
        {
            navigationBar.ChangeActiveButton(navigationButton);
        }
    }

    void openURL(string link)
    {
        string url = string.Empty;
        string fallback = string.Empty;

        if (link.StartsWith("fb://"))
        {
            url = link;

            fallback = link.Replace("fb://profile?id=", "https://facebook.com/").Replace("fb://", "https://facebook.com/");
        }
        else if (link.Contains("facebook.com/"))
        {
            fallback = link;

            string facebookProtocol = link.Contains("www.facebook.com/") ? "www.facebook.com/" : "facebook.com/";

            url = "fb://" + link.Replace(facebookProtocol, "profile?id=").Replace("https://", string.Empty).Replace("http://", string.Empty);
        }

        // Trailing slashes are removed from the app url only; the fallback keeps them.
        url = url.TrimEnd('/');

        // Both stay empty for non-Facebook links, which go straight to the else branch.
        if (url != string.Empty || fallback != string.Empty)
        {
            float timeStart = Time.timeSinceLevelLoad;

            Application.OpenURL(url);

            // The fallback is opened as well only when less than one second of level time passed
            // across the first OpenURL call.
            if (Time.timeSinceLevelLoad - timeStart <= 1.0f)
            {
                Application.OpenURL(fallback);
            }
        }
        else
        {
            Application.OpenURL(link);
        }
    }
    
    /// <summary>
    /// Uses the same command parsing as execute, but builds one ShopItem describing each grant
    /// command instead of applying it. Bundle, price, iap and menu commands, and unmatched ones,
    /// produce no item. addtoken and addskills read args[2], so they expect a count after the name.
    /// </summary>
    List<ShopItem> generateShopItemsFromDeeplink(string deeplink)
    {
        List<ShopItem> shopItems = new List<ShopItem>();

        string[] commands = deeplink.Split(';');
        
        for (int i = 0; i < commands.Length; ++i)
        {
           
            // Each item starts with zero coins and gems, so only the field its command sets
            // carries a value.
            ShopItem item                       = ScriptableObject.CreateInstance(typeof(ShopItem)) as ShopItem;
            item.GemsAmount                     = 0;
            item.CoinsAmount                    = 0;
            string command                      = commands[i].Trim();
            string[] args                       = command.Split(' ');
            for (int j = 0; j < args.Length; ++j)
            {
                args[j] = args[j].Trim();
            }

            int amount = 0;
            if (args.Length > 1)
            {
                // TryParse leaves amount at 0 for a non-numeric argument, so "addcoins abc" yields
                // a zero-coin item.
                int.TryParse(args[1], out amount);
            }

            string stringKey = null;
            if (args.Length > 1 && !String.IsNullOrEmpty(args[1]))
            {
                stringKey = args[1].Trim();
            }
            
            if (args[0].Length > 0)
            {
                switch (args[0].ToLower())
                {
                    case "addcoins":
                        item.Name                       = "DEEPLINK_OFFER_COINS_" + amount;
                        item.PurchaseSource             = "Deeplink";
                        item.CoinsAmount                = amount;
                        shopItems.Add(item);
                        break;
                    case "addchest":
                        item.Name                       = "DEEPLINK_OFFER_CHEST_" + args[1].ToUpper();
                        item.PurchaseSource             = "Deeplink";
                        item.Chest                      =
                            ShopManager.Instance.Chests.Find(x => x.ChestName.ToUpper().Equals(args[1].ToUpper()));
                        if (item.Chest != null)
                        {
                            ShopManager.Instance.ChestOpeningPanel.ChestsConfigs.Add(item.Chest);
                        }
                        shopItems.Add(item);
                        break;
                    case "addgems":
                        item.Name                       = "DEEPLINK_OFFER_GEMS_" + amount;
                        item.PurchaseSource             = "Deeplink";
                        item.GemsAmount                 = amount;
                        shopItems.Add(item);
                        break;
                    case "addcrystals":
                        item.Name                       = "DEEPLINK_OFFER_CRYSTALS_" + amount;
                        item.PurchaseSource             = "Deeplink";
                        item.CrystalsAmount             = amount;
                        shopItems.Add(item);
                        break;
                    case "addxp":
                        item.Name                       = "DEEPLINK_OFFER_XP_" + amount;
                        item.PurchaseSource             = "Deeplink";
                        GameData.Instance.addXp(amount);
                        shopItems.Add(item);
                        break;
                    case "addtoken":
                        item.Tokens                     = new List<string>();
                        // For tokens, the count is the third argument: "addtoken ABC 3" gives an
                        // item named DEEPLINK_OFFER_TOKENS_ABC_3 holding three ABC entries.
                        int.TryParse(args[2], out amount);
                        item.Name                       = "DEEPLINK_OFFER_TOKENS_" + args[1].ToUpper() + "_" + amount;
                        item.PurchaseSource             = "Deeplink";
                        for (int j = 0; j < amount; ++j)
                        {
                            item.Tokens.Add(args[1].ToUpper());
                        }
                        shopItems.Add(item);
                        break;
                    case "addskills":
                        item.SkillCards                 = new List<string>();
                        int.TryParse(args[2], out amount);
                        item.Name                       = "DEEPLINK_OFFER_SKILL_" + args[1].ToUpper() + "_" + amount;
                        item.PurchaseSource             = "Deeplink";
                        // The skill card is stored as a single "NAME count" string, with the count
                        // text copied unparsed.
                        item.SkillCards.Add(args[1].ToUpper() + " " + args[2]);
                        shopItems.Add(item);
                        break;
                    case "addweapon":
                        item.WeaponIds                  = new List<WeaponIds>();
                        item.Name                       = "DEEPLINK_OFFER_" + args[1].ToUpper();
                        item.PurchaseSource             = "Deeplink";
                        // Enum.Parse throws if WEAPON_PLAYER_ plus the upper-cased name is not a
                        // WeaponIds member.
                        item.WeaponIds.Add((WeaponIds) Enum.Parse(typeof(WeaponIds), "WEAPON_PLAYER_" + args[1].ToUpper()));
                        shopItems.Add(item);
                        break;
                    case "setarmourtier":
                        item.Name                       = "DEEPLINK_OFFER_ARMOUR_TIER_" + amount;
                        item.PurchaseSource             = "Deeplink";
                        item.ArmourTier                 = amount;
                        shopItems.Add(item);
                        break;
                    case "setrobottier":
                        item.Name                       = "DEEPLINK_OFFER_ROBOT_TIER_" + amount;
                        item.PurchaseSource             = "Deeplink";
                        item.RobotTier                  = amount;
                        shopItems.Add(item);
                        break;
                    case "bundle":
                    case "coinsprice":
                    case "gemsprice":
                    case "iap":
                    case "menushop":
                    case "menugear":
                    case "menuweapons":
                    case "menuskills":
                    case "menuspacebase":
                    case "menuliveevents":
                    case "menudailyrewards":
                    case "menueventrewards":
                    case "menudailytasks":
                        break;
                    default:
                        break;
                }
            }
        }

        return shopItems;
    }

    /// <summary>
    /// Opens the galaxy map, activates the daily tasks panel, then selects the tab one frame later.
    /// </summary>
    private IEnumerator showDailyTasksPanel(int tabIndex)
    {
        changeMenuPanel(galaxyMapPanel, galaxyMapButton);
        dailyTasksPanel.SetActive(true);
        yield return null; //Wait for the DailyTasks panel to initialize
        dailyTasksPanel.GetComponent<DailyLoginPopup>().TabPress(tabIndex);
    }

    public void execute(string deeplink, bool executeBundle = false)
    {
        // The chest list is reset at the start of each call, so only this string's addchest
        // commands decide whether the chest panel opens at the end.
        if (ShopManager.Instance != null && ShopManager.Instance.ChestOpeningPanel != null)
        {
            ShopManager.Instance.ChestOpeningPanel.ChestsConfigs = new List<TokenCurrencyChest>();
        }
        else
        {
            Debug.LogError("Deeplink::execute() error[code 1]: ShopManager is null, or one of its members, assignment failed.");
        }
        string[] commands = deeplink.Split(';');

        // A normal call resets bundle state; the replay pass keeps the prices and flag recorded by
        // the first pass.
        if (!executeBundle)
        {
            _isBundle = false;
            _bundlePriceCoins = 0;
            _bundlePriceGems = 0;
        }

        for (int i = 0; i < commands.Length; ++i)
        {
            string command = commands[i].Trim();
            string[] args = command.Split(' ');
            for (int j = 0; j < args.Length; ++j)
            {
                args[j] = args[j].Trim();
            }

            int amount = 0;
            if (args.Length > 1)
            {
                // amount is the integer in the second argument, or 0 when that argument is missing
                // or not numeric; commands use it as a count or a tier.
                int.TryParse(args[1], out amount);
            }

            string stringKey = null;
            if (args.Length > 1 && !String.IsNullOrEmpty(args[1]))
            {
                stringKey = args[1].Trim();
            }            

            // Only the first pass records bundle metadata.
            if (!executeBundle)
            {
                switch (args[0].ToLower())
                {
                    case "bundle":
                        _isBundle = true;
                        _bundleDeeplink = deeplink;
                        break;
                    case "coinsprice":
                        _bundlePriceCoins = amount;
                        break;
                    case "gemsprice":
                        _bundlePriceGems = amount;
                        break;
                    case "iap":
                        // stringKey keeps the product id in its original case, unlike the
                        // upper-cased names used by the grant commands.
                        _bundleIAP = stringKey;
                        break;
                }
            }

            // Grants run only on the replay pass, or when no "bundle" command has been seen yet in
            // this string.
            if (executeBundle || !_isBundle)
            {
                // A trailing ';' yields an empty command whose args[0] is empty, and this check
                // skips it.
                if (args[0].Length > 0)
                {
                    switch (args[0].ToLower())
                    {
                        case "addcoins":
                            GameData.Instance.addCoins(amount, "Deeplink", true);
                            break;
                        case "addchest":
                            TokenCurrencyChest chest = ShopManager.Instance.Chests.Find(x => x.ChestName.ToUpper().Equals(args[1].ToUpper()));
                            if (chest != null)
                            {
                                ShopManager.Instance.ChestOpeningPanel.ChestsConfigs.Add(chest);
                            }
                            break;
                        case "addgems":
                            GameData.Instance.addGems(amount, "Deeplink", true);
                            break;
                        case "addcrystals":
                            GameData.Instance.addCrystals(amount, "Deeplink");
                            break;
                        case "addxp":
                            GameData.Instance.addXp(amount);
                            break;
                        case "menushop":
                            changeMenuPanel(shopPanel, shopButton);
                            break;
                        case "menugear":
                            changeMenuPanel(gearPanel, gearButton);
                            break;
                        case "menuweapons":
                            changeMenuPanel(weaponsPanel, weaponsButton);
                            break;
                        case "menuskills":
                            changeMenuPanel(skillsPanel, skillsButton);
                            break;
                        case "menuspacebase":
                            changeMenuPanel(spaceBasePanel, spaceBaseButton);
                            break;
                        case "menuliveevents":
                            changeMenuPanel(liveEventsPanel, liveEventsButton);
                            break;
                        case "addtoken":
                            // addtoken grants the count given as the third argument, or one token
                            // when only a name is given. "addtoken" alone grants nothing but still
                            // sends the skill status event.
                            if (args.Length > 2)
                            {
                                int.TryParse(args[2], out amount);
                                GameData.Instance.addTokens(args[1].ToUpper(), amount);
                            }
                            else if (args.Length > 1)
                            {
                                GameData.Instance.addTokens(args[1].ToUpper(), 1);
                            }
                            GameData.Instance.SendSkillStatusEvent();
                            break;
                        case "addweapon":
                            if (args.Length > 1)
                            {
                                // addweapon records the upper-cased name through AddBoughtSkillId
                                // and saves at once.
                                GameData.Instance.AddBoughtSkillId(args[1].ToUpper());
                                GameData.Instance.savePlayerData();
                            }
                            break;
                        case "setarmourtier":
                            GameData.Instance.setPlayerArmourTier(amount);
                            break;
                        case "setrobottier":
                            GameData.Instance.setRobotTier(amount);
                            break;
                        case "bundle":
                        case "coinsprice":
                        case "gemsprice":
                        case "iap":
                            break;
                        default:
                            // Unrecognised commands containing "://" are opened as links;
                            // everything else goes to the console command manager. This means any
                            // registered console command, such as "deco 1", can be triggered from
                            // a deeplink.
                            if (command.Contains("://"))
                            {
                                openURL(command);
                            }
                            else
                            {
                                ConsoleCommandManager.CallConsoleCommand(command);
                            }
                            break;
                    }
                }
            }
        }
        
        // The chest panel opens only when an addchest in this call found a chest.
        if (ShopManager.Instance != null && ShopManager.Instance.ChestOpeningPanel != null && ShopManager.Instance.ChestOpeningPanel.ChestsConfigs != null)
        {
            if (ShopManager.Instance.ChestOpeningPanel.ChestsConfigs.Count > 0)
            {
                if (ShopManager.Instance.ChestOpeningPanel.gameObject != null) 
                { 
                    ShopManager.Instance.ChestOpeningPanel.gameObject.SetActive(true);
                }
                else
                {
                    Debug.LogError("Deeplink::execute() error[code 3]: ShopManager is null, or one of its members, assignment failed.");

                }

            }
        }
        else
        {
            Debug.LogError("Deeplink::execute() error[code 2]: ShopManager is null, or one of its members, assignment failed.");

        }
        // Player data is saved after every call, including the first pass of a bundle that has
        // granted nothing yet.
        GameData.Instance.savePlayerData();

        // This arms LateUpdate only after a first bundle pass; the replay pass clears it, so each
        // bundle is processed once.
        _executeBundle = (_isBundle && !executeBundle);
    }
}
