/*
 * Sells in-app products on Android. A static table maps each ShopProduct to a store SKU, the
 * confirmation dialog text, and a callback that grants the content through GameManager. Init
 * registers every SKU with AndroidInAppPurchaseManager, subscribes to its purchase, consume and
 * billing-setup events, and loads the store. Once billing connects, product details are retrieved
 * and every product the inventory reports as purchased is granted again. Purchase and Consume
 * pause the game behind a yes/no dialog and, on YES, hand the SKU to the billing manager. The
 * resulting events arrive in OnProductPurchased or OnProductConsumed, which route into
 * UnlockProducts like the restore path does.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PaymentManager
{
    /// <summary>
    /// Used both in the dialog text of the first pack and as the amount that pack adds.
    /// </summary>
    public const int PACK_CRASH_PROTECTIONS_1 = 5;         // how many protections
    public const int PACK_CRASH_PROTECTIONS_2 = 50;         // how many protections
    /// <summary>
    /// Every ShopItem id is this prefix plus a suffix. UnlockProducts compares the store's SKU to
    /// the id with exact string equality, so the full id must match the store's product id
    /// character for character.
    /// </summary>
    private const string IAP_PREFIX = "com.incarparking.miami.";
    /// <summary>
    /// One-shot hook: UnlockProducts invokes it after the first matched product is granted and then
    /// sets it to null. A caller must assign it again before each purchase it wants to follow.
    /// </summary>
    public static Action OnAfterPurchased;
    /// <summary>
    /// Built when the class is first used, so GameManager.Instance and its carDatas must already
    /// exist at that point. Message texts and car titles are fixed at that moment and do not follow
    /// later changes to freeProtectionForFun, freeProtectionForKids or car names. Every ShopProduct
    /// value has an entry here, which Purchase and Consume rely on when they index this dictionary.
    /// </summary>
    private static readonly Dictionary<ShopProduct, ShopItem> shopProducts =
        new Dictionary<ShopProduct, ShopItem>()
        {
        {
        ShopProduct.UnlockFunMode, new ShopItem
        {
            id = IAP_PREFIX + "unlock_fun_mode",
            title = "Do you want to Unlock Fun Mode?",
            message = "Get " + GameManager.Instance.freeProtectionForFun + " crash protections and more time!",
            OnPurchased = () =>
            {
                // Modes are passed by number: 1 here for Fun, 2 for Kids and 3 for Invincible in
                // the entries below.
                GameManager.Instance.UnlockMode(1);
            }
        }
        },

        {
        ShopProduct.UnlockKidsMode, new ShopItem
        {
            id = IAP_PREFIX + "unlock_kids_mode",
            title = "Do you want to Unlock Kids Mode?",
            message = "Get " + GameManager.Instance.freeProtectionForKids + " crash protections and more time!",
            OnPurchased = () =>
            {
                GameManager.Instance.UnlockMode(2);
            }
        }
        },

        {
        ShopProduct.UnlockInvincibleMode, new ShopItem
        {
            id = IAP_PREFIX + "unlock_invincible_mode",
            title = "Do you want to Unlock Invincible Mode?",
            message = "Crash all you want! In this game mode, you are invincible and get more time!",
            OnPurchased = () =>
            {
                GameManager.Instance.UnlockMode(3);
            }
        }
        },

        {
        ShopProduct.UnlockAllModes, new ShopItem
        {
            id = IAP_PREFIX + "unlock_all_modes",
            title = "Do you want to Unlock All Game Modes?",
            message = "Unlock all Fun, Kids, and Invincible game modes! Plus, you get all ads removed.",
            OnPurchased = () =>
            {
                // This bundle also sets AdsRemover, as its message promises. Buying it after
                // AdsRemover only sets the same flag to true again.
                GameManager.Instance.UnlockAllModes();
                GameManager.Instance.AdsRemover = true;
            }
        }
        },

        {
        ShopProduct.UnlockLocation0, new ShopItem
        {
            id = IAP_PREFIX + "unlock_location_0",
            title = "Do you want to Unlock All Levels?",
            message = "This will immediately unlock all levels on this location for you!",
            OnPurchased = () =>
            {
                GameManager.Instance.UnlockAllLevels(0);
                // The level-selection screen for location 0 is rebuilt right after the unlock so
                // it shows the newly opened levels.
                GuiManager.Instance.PrepareLevelSelection(0);
            }
        }
        },

        {
        ShopProduct.PackCrashProtections1, new ShopItem
        {
            id = IAP_PREFIX + "pack_crash_protections_1",
            title = "Do you want to buy Crash Protections?",
            message = "Get crash protections for current game mode, so you can crash up to " + PACK_CRASH_PROTECTIONS_1 + " times and not have to worry about anything! Have fun!",
            OnPurchased = () =>
            {
                // Adds to the current count rather than replacing it: with 2 protections left,
                // this pack leaves 7.
                GameManager.Instance.CrashProtectionFromMode += PACK_CRASH_PROTECTIONS_1;
            }
        }
        },

        {
        ShopProduct.PackCrashProtections2, new ShopItem
        {
            id = IAP_PREFIX + "pack_crash_protections_2",
            title = "Do you want to buy Crash Protections?",
            message = "Get crash protections for current game mode, so you can crash up to " + PACK_CRASH_PROTECTIONS_2 + " times and not have to worry about anything! Have fun!",
            OnPurchased = () =>
            {
                GameManager.Instance.CrashProtectionFromMode += PACK_CRASH_PROTECTIONS_2;
            }
        }
        },

        {
        ShopProduct.UnlimitedCrashProtections, new ShopItem
        {
            id = IAP_PREFIX + "unlimited_crash_protections",
            title = "Do you want to buy Unlimited Crash Protections?",
            message = "Drive as crazy as you want! Now you NEVER have to worry about crashing ever again! You get UNLIMITED crash protections!",
            OnPurchased = () =>
            {
                // Only raises a flag; the counted protections that the packs add are left
                // untouched.
                GameManager.Instance.UnlimitedCrashProtectionPurchased = true;
            }
        }
        },

        {
        ShopProduct.AdsRemover, new ShopItem
        {
            id = IAP_PREFIX + "ads_remover",
            title = "Do you want to buy Ads Remover?",
            message = "You get all ads removed!",
            OnPurchased = () =>
            {
                GameManager.Instance.AdsRemover = true;
            }
        }
        },

        {
        ShopProduct.UnlockAllCars, new ShopItem
        {
            id = IAP_PREFIX + "unlock_all_cars",
            title = "Do you want to unlock All Cars?",
            message = "Unlock all cars and choose the ride you like!",
            OnPurchased = () =>
            {
                GameManager.Instance.UnlockAllCars();
            }
        }
        },

        {
        ShopProduct.UnlockCar1, new ShopItem
        {
            id = IAP_PREFIX + "unlock_car_1",
            title = "Do you want to unlock " + GetCarName(1) + "?",
            message = "Unlock this car and ride it now!",
            OnPurchased = () =>
            {
                // The title above and this call use the same number, so the name shown comes from
                // the carDatas entry with the index being unlocked. Car index 0 is not sold in
                // this table.
                GameManager.Instance.UnlockCar(1);
            }
        }
        },

        {
        ShopProduct.UnlockCar2, new ShopItem
        {
            id = IAP_PREFIX + "unlock_car_2",
            title = "Do you want to unlock " + GetCarName(2) + "?",
            message = "Unlock this car and ride it now!",
            OnPurchased = () =>
            {
                GameManager.Instance.UnlockCar(2);
            }
        }
        },

        {
        ShopProduct.UnlockCar3, new ShopItem
        {
            id = IAP_PREFIX + "unlock_car_3",
            title = "Do you want to unlock " + GetCarName(3) + "?",
            message = "Unlock this car and ride it now!",
            OnPurchased = () =>
            {
                GameManager.Instance.UnlockCar(3);
            }
        }
        },

        {
        ShopProduct.UnlockCar4, new ShopItem
        {
            id = IAP_PREFIX + "unlock_car_4",
            title = "Do you want to unlock " + GetCarName(4) + "?",
            message = "Unlock this car and ride it now!",
            OnPurchased = () =>
            {
                GameManager.Instance.UnlockCar(4);
            }
        }
        },

        {
        ShopProduct.UnlockCar5, new ShopItem
        {
            id = IAP_PREFIX + "unlock_car_5",
            title = "Do you want to unlock " + GetCarName(5) + "?",
            message = "Unlock this car and ride it now!",
            OnPurchased = () =>
            {
                GameManager.Instance.UnlockCar(5);
            }
        }
        },

        {
        ShopProduct.UnlockCar6, new ShopItem
        {
            id = IAP_PREFIX + "unlock_car_6",
            title = "Do you want to unlock " + GetCarName(6) + "?",
            message = "Unlock this car and ride it now!",
            OnPurchased = () =>
            {
                GameManager.Instance.UnlockCar(6);
            }
        }
        },

        {
        ShopProduct.UnlockCar7, new ShopItem
        {
            id = IAP_PREFIX + "unlock_car_7",
            title = "Do you want to unlock " + GetCarName(7) + "?",
            message = "Unlock this car and ride it now!",
            OnPurchased = () =>
            {
                GameManager.Instance.UnlockCar(7);
            }
        }
        },

        {
        ShopProduct.UnlockCar8, new ShopItem
        {
            id = IAP_PREFIX + "unlock_car_8",
            title = "Do you want to unlock " + GetCarName(8) + "?",
            message = "Unlock this car and ride it now!",
            OnPurchased = () =>
            {
                GameManager.Instance.UnlockCar(8);
            }
        }
        },

        {
        ShopProduct.UnlockCar9, new ShopItem
        {
            id = IAP_PREFIX + "unlock_car_9",
            title = "Do you want to unlock " + GetCarName(9) + "?",
            message = "Unlock this car and ride it now!",
            OnPurchased = () =>
            {
                GameManager.Instance.UnlockCar(9);
            }
        }
        },

        {
        ShopProduct.UnlockCar10, new ShopItem
        {
            id = IAP_PREFIX + "unlock_car_10",
            title = "Do you want to unlock " + GetCarName(10) + "?",
            message = "Unlock this car and ride it now!",
            OnPurchased = () =>
            {
                GameManager.Instance.UnlockCar(10);
            }
        }
        },

        {
        ShopProduct.UnlockCar11, new ShopItem
        {
            id = IAP_PREFIX + "unlock_car_11",
            title = "Do you want to unlock " + GetCarName(11) + "?",
            message = "Unlock this car and ride it now!",
            OnPurchased = () =>
            {
                GameManager.Instance.UnlockCar(11);
            }
        }
        },
        };
    /// <summary>
    /// Returns the name of carDatas[index], or "Unknown Car" when index is at or past the array
    /// length. For example, with 8 entries, cars 8 to 11 get that placeholder in their titles.
    /// </summary>
    private static string GetCarName(int index)
    {
        if (index >= GameManager.Instance.carDatas.Length)
        {
            return "Unknown Car";
        }

        return GameManager.Instance.carDatas[index].name;
    }
    /// <summary>
    /// Keys of shopProducts; each value selects one SKU, dialog text and grant action.
    /// </summary>
    public enum ShopProduct
    {
        UnlockFunMode,
        UnlockKidsMode,
        UnlockInvincibleMode,
        UnlockAllModes,
        UnlockLocation0,
        PackCrashProtections1,
        PackCrashProtections2,
        UnlimitedCrashProtections,
        AdsRemover,
        UnlockAllCars,
        UnlockCar1,
        UnlockCar2,
        UnlockCar3,
        UnlockCar4,
        UnlockCar5,
        UnlockCar6,
        UnlockCar7,
        UnlockCar8,
        UnlockCar9,
        UnlockCar10,
        UnlockCar11,
    }
    /// <summary>
    /// One sellable product. id is the store SKU, title and message fill the confirmation dialog,
    /// and OnPurchased applies the content to GameManager.
    /// </summary>
    internal class ShopItem
    {
        public string id;
        public string title;
        public string message;
        public Action OnPurchased;
    }

    /// <summary>
    /// Safe to call more than once: only the first call registers products and attaches handlers,
    /// but every call reloads the store.
    /// </summary>
    public static void Init()
    {
        if (!IsInitialized)
        {
            foreach (ShopItem item in shopProducts.Values)
                AndroidInAppPurchaseManager.instance.AddProduct(item.id);

            // Purchases and consumptions both end in UnlockProducts, so a consumable pack and a
            // one-time unlock are granted by the same path.
            AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
            AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;
            // This handler is attached only once, on the first Init, and removes itself when it
            // fires. A later LoadStore therefore does not repeat product retrieval or restoration.
            AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;
            IsInitialized = true;
        }

        // Runs on every call, outside the IsInitialized guard.
        AndroidInAppPurchaseManager.Instance.LoadStore();
    }

    /// <summary>
    /// Finds the ShopItem whose id equals the SKU, runs its grant action, then fires and clears
    /// OnAfterPurchased. An SKU with no matching item changes nothing and leaves OnAfterPurchased
    /// set. The break stops after the first match.
    /// </summary>
    private static void UnlockProducts(string productIdentifier)
    {
        foreach (ShopItem item in shopProducts.Values)
        {
            if (productIdentifier == item.id)
            {
                item.OnPurchased();
                if (OnAfterPurchased != null)
                {
                    OnAfterPurchased();
                    // Cleared after use, so one assignment serves only one grant. During
                    // restoration this includes a product restored from the inventory.
                    OnAfterPurchased = null;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Sets Time.timeScale to 0 while the dialog is open. On YES the purchase request is sent and
    /// timeScale is left at 0 by this handler. On any other result the game resumes only if it is
    /// neither paused nor ended.
    /// </summary>
    public static void Purchase(ShopProduct product)
    {
        Time.timeScale = 0f;
        // Indexing throws if the product has no entry; the id is captured for use in the dialog
        // callback.
        var productId = shopProducts[product].id;
        AndroidDialog dialog = AndroidDialog.Create(shopProducts[product].title, shopProducts[product].message);
        dialog.ActionComplete += delegate (AndroidDialogResult obj)
        {
            if (obj == AndroidDialogResult.YES)
            {
                AndroidInAppPurchaseManager.Instance.Purchase(productId);
                return;
            }

            if (!GameManager.Instance.gamePause && !GameManager.Instance.gameEnd)
            {
                Time.timeScale = 1f;
            }
        };
    }

    /// <summary>
    /// Same dialog and time handling as Purchase, but asks the billing manager to consume the SKU.
    /// The grant then arrives through OnProductConsumed.
    /// </summary>
    public static void Consume(ShopProduct product)
    {
        Time.timeScale = 0f;
        var productId = shopProducts[product].id;
        AndroidDialog dialog = AndroidDialog.Create(shopProducts[product].title, shopProducts[product].message);
        dialog.ActionComplete += delegate (AndroidDialogResult obj)
        {
            if (obj == AndroidDialogResult.YES)
            {
                AndroidInAppPurchaseManager.Instance.Consume(productId);
                return;
            }

            if (!GameManager.Instance.gamePause && !GameManager.Instance.gameEnd)
            {
                Time.timeScale = 1f;
            }
        };
    }

    /// <summary>
    /// On success the purchased SKU is granted through UnlockProducts. On failure a message shows
    /// the response code and text. The response is logged either way.
    /// </summary>
    private static void OnProductPurchased(BillingResult result)
    {
        if (result.isSuccess)
        {
            UnlockProducts(result.purchase.SKU);
        }
        else
        {
            AndroidMessage.Create("Product Purchase Failed", result.response.ToString() + " " + result.message);
        }

        Debug.Log("Purchased Responce: " + result.response.ToString() + " " + result.message);
    }

    /// <summary>
    /// Mirrors OnProductPurchased for consumption: a successful consume grants the product again,
    /// which is how repeatable packs add protections each time.
    /// </summary>
    private static void OnProductConsumed(BillingResult result)
    {
        if (result.isSuccess)
        {
            UnlockProducts(result.purchase.SKU);
        }
        else
        {
            AndroidMessage.Create("Product Cousume Failed", result.response.ToString() + " " + result.message);
        }

        Debug.Log("Cousume Responce: " + result.response.ToString() + " " + result.message);
    }

    /// <summary>
    /// Guards the one-time registration in Init; set only after products and handlers are added.
    /// </summary>
    static bool IsInitialized;
    /// <summary>
    /// Removes itself first so it runs once. The connection result is always shown to the player.
    /// Product details are requested only on success, and their completion handler is attached
    /// before the request is made.
    /// </summary>
    private static void OnBillingConnected(BillingResult result)
    {
        AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;
        if (result.isSuccess)
        {
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinised;
            AndroidInAppPurchaseManager.Instance.RetrieveProducDetails();
        }

        AndroidMessage.Create("Connection Responce", result.response.ToString() + " " + result.message);
        Debug.Log("Connection Responce: " + result.response.ToString() + " " + result.message);
    }

    /// <summary>
    /// Detaches itself like OnBillingConnected. On success owned products are re-granted; on
    /// failure the response is shown.
    /// </summary>
    private static void OnRetrieveProductsFinised(BillingResult result)
    {
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetrieveProductsFinised;
        if (result.isSuccess)
        {
            UpdateStoreData();
        }
        else
        {
            AndroidMessage.Create("Connection Responce", result.response.ToString() + " " + result.message);
        }
    }

    /// <summary>
    /// Re-grants every product the inventory marks as purchased. Products still owned are therefore
    /// reapplied each time this restoration runs, and repeated grants only set the same unlocks or
    /// flags again.
    /// </summary>
    private static void UpdateStoreData()
    {
        foreach (var p in AndroidInAppPurchaseManager.instance.Inventory.Products)
        {
            if (AndroidInAppPurchaseManager.instance.Inventory.IsProductPurchased(p.SKU))
            {
                UnlockProducts(p.SKU);
            }
        }
    }
}
