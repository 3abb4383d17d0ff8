/*
 * Drives PaymentManager through the stub store and stub dialogs. The static constructor loads a
 * scene, buys the unlimited protection with payment on and then calls Init, so the shop opens once
 * already owning a product. Each test's constructor loads a fresh scene and resets payment,
 * timeScale and console capture. Buy starts a purchase and confirms its dialog.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using Product = PaymentManager.ShopProduct;

// PaymentManager, Time and the store are static: the tests live in one class, so xunit runs them one at a time.
public class PaymentManagerTests
{
    /// <summary>
    /// This is the single shared store instance, so its purchased set and product list carry over
    /// from test to test.
    /// </summary>
    static readonly AndroidInAppPurchaseManager store = AndroidInAppPurchaseManager.Instance;
    static readonly GameManager restoredGame;
    readonly GameManager game;
    readonly StringWriter shown = new StringWriter();

    // The shop opens once per run, with a product the store already owns.
    static PaymentManagerTests()
    {
        // The scene is loaded before Init, so the product the store already owns has a GameManager
        // to apply to, which the first test checks.
        restoredGame = LoadScene();
        store.pays = true;
        store.Purchase("com.incarparking.miami.unlimited_crash_protections");
        // Payment is switched off again, so later purchases fail unless a test turns it on.
        store.pays = false;
        PaymentManager.Init();
    }

    public PaymentManagerTests()
    {
        // Loading a scene runs Awake, which replaces both Instance properties, so unlocks made by
        // earlier tests don't reach this test's game.
        game = LoadScene();
        store.pays = false;
        Time.timeScale = 1f;
        // The stub dialogs write through Console, so the tests search this writer for the texts
        // that were shown.
        Console.SetOut(shown);
    }

    static GameManager LoadScene()
    {
        GameManager scene = new GameObject().AddComponent<GameManager>();
        scene.carDatas = new[] { new CarData { name = "Coupe" }, new CarData { name = "Buggy" }, new CarData { name = "Cruiser" } };
        new GameObject().AddComponent<GuiManager>();
        return scene;
    }

    static void Buy(Product product)
    {
        PaymentManager.Purchase(product);
        AndroidDialog.Press(AndroidDialogResult.YES);
    }

    [Fact]
    public void OpeningTheShopRestoresOwnedProducts()
    {
        Assert.True(restoredGame.UnlimitedCrashProtectionPurchased);
        Assert.False(restoredGame.AdsRemover);
        // RetrieveProducDetails fills Products from the registered SKUs, so this counts the SKUs
        // that Init registered.
        Assert.Equal(21, store.Inventory.Products.Count);
    }

    [Fact]
    public void PaidPurchaseAppliesProductAndRunsOnAfterPurchasedOnce()
    {
        int calls = 0;
        PaymentManager.OnAfterPurchased = () => calls++;
        store.pays = true;

        Buy(Product.AdsRemover);

        Assert.True(game.AdsRemover);
        Assert.Equal(1, calls);
        // The test expects the callback to be cleared after it runs, which keeps it to one call.
        Assert.Null(PaymentManager.OnAfterPurchased);
    }

    [Fact]
    public void ConsumingOwnedPackAddsProtectionsToCurrentModeOnly()
    {
        game.gameMode = 2;
        store.pays = true;
        Buy(Product.PackCrashProtections1);

        PaymentManager.Consume(Product.PackCrashProtections1);
        AndroidDialog.Press(AndroidDialogResult.YES);

        // With gameMode 2, only index 2 gets the pack's 10 protections, and the pack must be
        // removed from the purchased set when it is consumed.
        Assert.Equal(new[] { 0, 0, 10, 0 }, game.crashProtections);
        Assert.False(store.Inventory.IsProductPurchased("com.incarparking.miami.pack_crash_protections_1"));
    }

    [Fact]
    public void CatalogueProductsChangeWhatTheyName()
    {
        store.pays = true;

        Buy(Product.UnlockAllModes);
        Assert.Equal(new[] { true, true, true, true }, game.unlockedModes);
        // Unlocking all modes is expected to grant ad removal as well.
        Assert.True(game.AdsRemover);

        Buy(Product.UnlockLocation0);
        Assert.Equal(game.levelsPerLocation, game.openLevels[0]);
        // The level selection is expected to be rebuilt for location 0, so all 10 buttons are
        // open.
        Assert.All(GuiManager.Instance.levelButtonsOpen, Assert.True);

        Buy(Product.UnlimitedCrashProtections);
        Assert.True(game.UnlimitedCrashProtectionPurchased);

        Buy(Product.UnlockCar2);
        Assert.Equal(new[] { false, false, true }, Array.ConvertAll(game.carDatas, car => car.unlocked));
        Buy(Product.UnlockAllCars);
        Assert.All(game.carDatas, car => Assert.True(car.unlocked));
    }

    [Fact]
    public void DeclinedResumesUnlessPausedOrEnded()
    {
        PaymentManager.Purchase(Product.AdsRemover);
        // The game is expected to stop while a dialog is open. Pressing NO resumes it only when
        // the game is neither paused nor ended.
        Assert.Equal(0f, Time.timeScale);
        AndroidDialog.Press(AndroidDialogResult.NO);
        Assert.Equal(1f, Time.timeScale);

        game.gamePause = true;
        PaymentManager.Purchase(Product.AdsRemover);
        AndroidDialog.Press(AndroidDialogResult.NO);
        Assert.Equal(0f, Time.timeScale);

        game.gamePause = false;
        game.gameEnd = true;
        PaymentManager.Consume(Product.AdsRemover);
        AndroidDialog.Press(AndroidDialogResult.NO);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(game.AdsRemover);
    }

    [Fact]
    public void UnpaidOrNotOwnedShowsFailureAndAppliesNothing()
    {
        Buy(Product.UnlockAllCars);
        Assert.Contains("Product Purchase Failed", shown.ToString());
        // The constructor left pays false, so the store answers NotPaid and no car changes.
        Assert.All(game.carDatas, car => Assert.False(car.unlocked));

        // This pack was never bought, so the store answers ItemNotOwned. The expected text is
        // matched exactly as the code prints it.
        PaymentManager.Consume(Product.PackCrashProtections2);
        AndroidDialog.Press(AndroidDialogResult.YES);
        Assert.Contains("Product Cousume Failed", shown.ToString());
        Assert.Equal(0, game.CrashProtectionFromMode);
    }

    [Fact]
    public void CarTitlesNameTheCarOrUnknownPastTheEnd()
    {
        // The expected titles show that UnlockCar1 names carDatas[1], and that UnlockCar3, which
        // points past the three cars, falls back to "Unknown Car".
        PaymentManager.Purchase(Product.UnlockCar1);
        AndroidDialog.Press(AndroidDialogResult.NO);
        PaymentManager.Purchase(Product.UnlockCar3);
        AndroidDialog.Press(AndroidDialogResult.NO);

        Assert.Contains("Do you want to unlock Buggy?", shown.ToString());
        Assert.Contains("Do you want to unlock Unknown Car?", shown.ToString());
    }
}
