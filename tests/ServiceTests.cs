/*
 * Checks the game's store, ads, sign-in, leaderboard and share hooks, whose outcomes are read from
 * UI text and from lines the hooks write to play.log. With no store initialised, a purchase fails.
 * PaidStore is handed to IAPManager through OnInitialized, so that a purchase reaches
 * ProcessPurchase. Play clears IAPManager's static store fields, so each test starts with no
 * store.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ServiceTests
{
    // A store that is paid: the one way a test reaches ProcessPurchase.
    class PaidStore : IStoreController, IExtensionProvider
    {
        /// <summary>
        /// This is the listener that InitiatePurchase reports to, and it must be set before any
        /// purchase.
        /// </summary>
        public IStoreListener listener;
        public ProductCollection products { get; } = new ProductCollection();

        /// <summary>
        /// A purchase succeeds at once: ProcessPurchase is called with the product, and there is no
        /// failure path.
        /// </summary>
        public void InitiatePurchase(Product _product) => listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = _product });
    }

    [Fact]
    public void TheStoreAnswersUnpaidAndAddsNothing()
    {
        // With no store the price shows n/a, and a buy fails with PaymentDeclined, keeps the 50
        // starting coins and closes the shop.
        var play = new Play().Menu().Do("click MenuManager.OpenShopPanel", "wait 0.3");
        Assert.True(play.Active("shopPanelGO"));
        Assert.Contains("gold1Text: n/a", play.Show());
        play.Do("click IAPManager.Buy1", "wait 0.3");
        Assert.Equal(50, play.Game.coins);
        Assert.False(play.Active("shopPanelGO"));
        Assert.Contains("afterIapBuyPopupText: FAIL. Product: 'coins1', PurchaseFailureReason: PaymentDeclined", play.Show());
        play.Do("key Escape", "wait 0.3");
        Assert.False(play.Active("afterIapBuyPopupGo"));
    }

    [Fact]
    public void APaidPurchaseAddsItsCoinsAndSaves()
    {
        var play = new Play().Menu();
        // The game's own IAPManager is the listener, and OnInitialized hands it the store with the
        // four coin products.
        var store = new PaidStore { listener = play.Game.iapManager };
        store.products.all.AddRange(new[] { "coins1", "coins2", "coins3", "coins4" }.Select(id => new Product(id)));
        play.Game.iapManager.OnInitialized(store, store);
        play.Do("click MenuManager.OpenShopPanel", "wait 0.3", "click IAPManager.Buy2", "wait 0.3");
        // coins2 gives 2500, and coins1, coins3 and coins4 give 700, 5500 and 9500, so the total
        // is 50 + 18200 = 18250; the restart shows that it was saved.
        Assert.Equal(50 + 2500, play.Game.coins);
        Assert.Contains("afterIapBuyPopupText: You got 2500 coins!", play.Show());
        Assert.False(play.Active("shopPanelGO"));
        play.Do("click IAPManager.Buy1", "click IAPManager.Buy3", "click IAPManager.Buy4");
        Assert.Equal(50 + 2500 + 700 + 5500 + 9500, play.Game.coins);
        play.Restart();
        Assert.Equal(50 + 2500 + 700 + 5500 + 9500, play.Game.coins);
    }

    [Fact]
    public void AContinueByAnAdGivesOneLife()
    {
        var play = new Play().Level(1).Do("click GameManager.ReleaseBall 0,0");
        play.Game.lifes = 1;
        // With one life left, losing the ball fails the level; the ad continue brings back one
        // life and one ball, and logs ad_complete.
        play.Game.BallIsOutOfPlay(play.Game.activeBalls[0]);
        play.Do("wait 2", "click GameManager.ButtonContinueAfterLevelFailedForAd", "wait 0.3");
        Assert.Equal(1, play.Game.lifes);
        Assert.Single(play.Game.activeBalls);
        Assert.False(play.Active("levelFailedPanelGO"));
        Assert.Contains("[analytics] ad_complete", play.log);
    }

    [Fact]
    public void SignInIsSkippedOnceCancelledAndTheLeaderboardSignsInFirst()
    {
        // The prefs file marks a cancelled sign-in, so the start makes no sign-in attempt.
        var play = new Play("Game", path => File.WriteAllText(Path.Combine(path, "playerprefs.txt"), "isUserCancelledLogin=1\n")).Menu();
        Assert.False(play.Game.googlePlayManager.isUserAuthenticated);
        Assert.DoesNotContain(play.log, l => l.StartsWith("[sign-in]"));
        // The level stat gives a score to post; opening the leaderboard signs in first, then posts
        // GetSumScore and logs the best.
        play.Game.levelStats[1] = new LevelStat { stars = 3, time = 40 };
        play.Do("click GooglePlayManager.ShowLeaderboard");
        Assert.True(play.Game.googlePlayManager.isUserAuthenticated);
        Assert.Contains("[leaderboard] CLASSIC_LEADERBOARD_ID <- " + play.Game.GetSumScore(), play.log);
        Assert.Contains(play.log, l => l.StartsWith("[leaderboard] CLASSIC_LEADERBOARD_ID: best "));
        // The sign-in is kept across a restart.
        play.Restart();
        Assert.True(play.Game.googlePlayManager.isUserAuthenticated);
    }

    [Fact]
    public void TheShareDialogSharesTheGameText()
    {
        var play = new Play().Menu().Do("click GameManager.OpenShareDialog");
        Assert.Contains(play.log, l => l.StartsWith("[share] ") && l.Contains("arcade game"));
    }
}
