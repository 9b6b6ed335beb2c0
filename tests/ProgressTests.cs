/*
 * Checks that progress survives a new start of the app, and that the menu screens which spend or
 * grant progress change it as expected. Tests change GameManager fields or press buttons, then
 * call Play.Restart, which starts the scene again on the same data folder, so only what was
 * written to disk comes back. One test instead writes a save file through the beforeStart hook
 * before the first start, to check the defaults for values the save lacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ProgressTests
{
    [Fact]
    public void ProgressIsSavedAndLoadedAcrossStarts()
    {
        // Each kind of progress is given a value that differs from a fresh start, and SaveGame
        // writes them all to savedGame.gd in the data folder.
        var play = new Play().Menu();
        GameManager game = play.Game;
        game.coins = 1234;
        game.levelCompleted = 6;
        game.levelStats[3] = new LevelStat { stars = 2, time = 50, isTimedLevel = true };
        game.notOpenedGifts = 2;
        game.upgradeManager.availableUpgrades[(int)UpgradeManager.UpgradeType.BOMB_RADIUS].level = 2;
        game.collectiblesManager.collectedCollectibles.Add("Cubimal3");
        game.chestRewardManager.collectedChestRewards.Add(7);
        game.isTutorialShowed = true;
        game.SaveGame();
        Assert.True(File.Exists(Path.Combine(play.dataPath, "savedGame.gd")));

        // Restart gives a new GameManager, so game must be read again.
        play.Restart();
        game = play.Game;
        Assert.Equal(1234, game.coins);
        Assert.Equal(6, game.levelCompleted);
        Assert.Equal(2, game.levelStats[3].stars);
        Assert.True(game.levelStats[3].isTimedLevel);
        Assert.Equal(2, game.notOpenedGifts);
        // BOMB_RADIUS at level 2 reads back as radius 1.5; with no upgrade it is 1.
        Assert.Equal(1.5f, game.upgradeManager.GetBombRadius());
        Assert.Equal(new[] { "Cubimal3" }, game.collectiblesManager.collectedCollectibles);
        Assert.Equal(new[] { 7 }, game.chestRewardManager.collectedChestRewards);
        // Daily reward state is saved too: the date is today, and a restart on the same day leaves
        // the count at 1.
        Assert.Equal(DateTime.Now.Date, game.dailyRewardManager.lastDailyRewardUsed.Date);
        Assert.Equal(1, game.dailyRewardManager.dailyRewardUsedCount);
        Assert.True(game.isTutorialShowed);
    }

    [Fact]
    public void ASaveWithoutUpgradesStartsFromTheGameValues()
    {
        // The save is written before the start with only coins and today's reward date, so every
        // upgrade value must come from the game's defaults.
        var play = new Play("Game", path => File.WriteAllText(Path.Combine(path, "savedGame.gd"), "{\"coins\": 7, \"lastDailyRewardUsed\": \"" + DateTime.Now.ToString("o") + "\"}"));
        UpgradeManager upgrades = play.Game.upgradeManager;
        Assert.Equal(7, play.Game.coins);
        // The defaults are paddle 1.4, drop chance 5 percent, 10 seconds each for magnet, rocket
        // and fireball, bomb radius 1 and at most 6 coins from a falling coin.
        Assert.Equal(1.4f, upgrades.GetPaddleStartingSize(), 3);
        Assert.Equal(5, play.Game.GetfallingElementDropPercentage());
        Assert.Equal(10, upgrades.GetMagnetBonusTime());
        Assert.Equal(10, upgrades.GetRocketBonusTime());
        Assert.Equal(10, upgrades.GetFireballBonusTime());
        Assert.Equal(1, upgrades.GetBombRadius());
        Assert.Equal(6, upgrades.GetFallingCoinMaxAmount());
    }

    [Fact]
    public void AnUpgradeCostsMoreEachLevelUpToTheTop()
    {
        // The first paddle-size level costs 200, more than the coins of a fresh start, so the buy
        // fails, shows a popup and leaves the level at 0.
        var play = new Play().Menu().Do("click UpgradeManager.OpenUpgradesPopup", "wait 0.3");
        Assert.Contains("upgradePADDLE_SIZEPrice: 200", play.Show());
        play.Do("click UpgradeManager.BuyUpgrade 0", "wait 0.3");
        Assert.True(play.Active("notEnoughMoneyToBuyUpgradePopupGo"));
        Assert.Equal(0, play.Game.upgradeManager.availableUpgrades[0].level);
        play.Do("click GameManager.CloseNotEnoughMoneyToUpgradePopup", "wait 0.3");

        // 650 coins pay for two levels: 650 - 200 - 400 = 50, so the second level costs 400, after
        // which the upgrade is at the top and its price shows MAX.
        play.Game.coins = 650;
        play.Do("click UpgradeManager.BuyUpgrade 0", "click UpgradeManager.BuyUpgrade 0");
        Assert.Equal(50, play.Game.coins);
        Assert.Contains("coinsText: 50", play.Show());
        Assert.Contains("upgradePADDLE_SIZEPrice: MAX", play.Show());
        Assert.Contains("upgradePADDLE_SIZELevel: Level 3/3", play.Show());
        // At the top a further buy takes no coins, and the paddle starts at 2.2 instead of 1.4.
        play.Game.coins = 5000;
        play.Do("click UpgradeManager.BuyUpgrade 0");
        Assert.Equal(5000, play.Game.coins);
        Assert.Equal(2.2f, play.Game.upgradeManager.GetPaddleStartingSize(), 3);

        play.Restart();
        // Escape closes the upgrades popup.
        play.Do("key Escape").Do("click UpgradeManager.OpenUpgradesPopup", "wait 0.3", "key Escape", "wait 0.3");
        Assert.False(play.Active("upgradesPopupGo"));
        play.Level(1);
        // After a restart, the bought size applies to the paddle of a newly started level.
        Assert.Equal(2.2f, play.Game.paddleGO.GetComponent<SpriteRenderer>().size.x, 3);
    }

    [Fact]
    public void AChestGivesOneRewardThatIsRecorded()
    {
        var play = new Play().Menu();
        // Play.Level would mark the level 7 chest as collected, so the level is selected by hand
        // to reach the chest screen.
        play.Game.levelCompleted = 6;
        play.Game.isRated = true;
        int coins = play.Game.coins;
        play.Do("click MenuManager.ShowLevelSelect", "click LevelButton7/LevelButton.SelectLevel", "wait 0.3");
        Assert.Contains("levelText: You've reached level 7!", play.Show());
        // Two chests are pressed but only the first one pressed opens, and its reward is at least
        // 127 coins or one gift.
        play.Do("click ChestRewardManager.OpenChest2", "click ChestRewardManager.OpenChest1");
        ChestRewardManager chests = play.Game.chestRewardManager;
        Assert.True(chests.chest2OpenGo.activeSelf);
        Assert.False(chests.chest1OpenGo.activeSelf);
        Assert.True(play.Game.coins >= coins + 127 || play.Game.notOpenedGifts == 1);
        // The reward is recorded under level 7, and the level 7 chest shows as opened in the list.
        Assert.Equal(new[] { 7 }, chests.collectedChestRewards);
        Assert.True(play.Find("Chest7").GetComponent<ChestRewardUi>().openedGo.activeSelf);
        // After the chest screen, the level itself can be started.
        play.Do("click ChestRewardManager.ContinueButtonClick", "wait 0.3", "click LevelButton7/LevelButton.SelectLevel");
        Assert.Equal(7, play.Game.currentLevelData.level);
        play.Restart();
        Assert.Equal(new[] { 7 }, play.Game.chestRewardManager.collectedChestRewards);
    }

    [Fact]
    public void AGiftBoxUnlocksOneCollectible()
    {
        var play = new Play().Menu().Do("click MenuManager.OpenCollectiblesPanel");
        CollectiblesManager collectibles = play.Game.collectiblesManager;
        // Every collectible starts locked; with no gifts, opening the box unlocks nothing and
        // shows no panel.
        Assert.All(Scenes.collectibleNames, n => Assert.True(play.Find(n).GetComponent<Collectible>().lockImageGo.activeSelf));
        play.Do("click CollectiblesManager.OpenGiftBox", "wait 0.3");
        Assert.Empty(collectibles.collectedCollectibles);
        Assert.False(play.Active("boxOpenPanelGo"));

        play.Game.notOpenedGifts = 1;
        // One gift unlocks exactly one collectible, uses up the gift and shows that collectible's
        // sprite in both the box panel and the collection.
        play.Do("click CollectiblesManager.OpenGiftBox", "wait 0.3");
        string unlocked = Assert.Single(collectibles.collectedCollectibles);
        Assert.Equal(0, play.Game.notOpenedGifts);
        Assert.True(play.Active("boxOpenPanelGo"));
        Assert.Equal(unlocked, collectibles.boxOpenCollectibleImage.sprite.name);
        Collectible shown = play.Find(unlocked).GetComponent<Collectible>();
        Assert.True(shown.collectibleImageGo.activeSelf);
        Assert.Equal(unlocked, shown.collectibleImage.sprite.name);

        // Escape closes one panel at a time: first the box panel, then the collectibles panel.
        play.Do("key Escape", "wait 0.3");
        Assert.False(play.Active("boxOpenPanelGo"));
        Assert.True(play.Active("collectiblesPanelGO"));
        play.Do("key Escape");
        Assert.True(play.Active("mainMenuPanelGO"));
        play.Restart();
        Assert.Equal(new[] { unlocked }, play.Game.collectiblesManager.collectedCollectibles);
    }
}
