using System.Collections.Generic;
using UnityEngine;

// The chest assets by name, loaded from the resources once.
public class ChestsConfig {

    public const string ChestsResourcePath = "Config/TokenCurrencyChests/";

    private static ChestsConfig instance;

    private Dictionary<string, TokenCurrencyChest> chests = new Dictionary<string, TokenCurrencyChest>();

    public static ChestsConfig Instance {
        get {
            if(instance == null) {
                instance = new ChestsConfig();
            }
            return instance;
        }
    }

    public TokenCurrencyChest GetChest(string chestName) {
        TokenCurrencyChest chest;
        if(!chests.TryGetValue(chestName, out chest)) {
            chest = Resources.Load<TokenCurrencyChest>(ChestsResourcePath + chestName);
            chests[chestName] = chest;
        }
        return chest;
    }
}
