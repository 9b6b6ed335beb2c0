/*
 * Covers everything before play: preloading, the main menu with coins, score and daily reward, the
 * sound toggle, Escape handling, the level select map, the rate and contact links and the
 * developer mode. Each test drives its own Play with Play.Do commands, reads the screen through
 * Play.Show and checks play.log. Restart shows which settings and flags are kept between launches.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void PreloadingFillsTheBarThenLoadsTheGame()
    {
        var play = new Play("Preloading");
        Preloading preloading = play.Find("Preloading").GetComponent<Preloading>();
        play.Do("wait 0.6");
        // Partway through, the bar is neither empty nor full; by 1.1 seconds the Preloading object
        // is destroyed and the game is up.
        Assert.InRange(preloading.loadingBarFill.fillAmount, 0.01f, 0.99f);
        play.Do("wait 0.5");
        Assert.False(preloading);
        Assert.True(play.Game);
        Assert.Contains("[playButtonGO]", play.Show());
    }

    [Fact]
    public void MainMenuShowsCoinsScoreAndTheDailyReward()
    {
        var play = new Play().Do("wait 1");
        string screen = play.Show();
        Assert.Contains("coinsText: 50", screen);
        Assert.Contains("scoreText: 0", screen);
        Assert.Contains("dailyRewardText: +50", screen);
        // The first launch pays a daily reward of 50; a relaunch leaves coins at 50 with no popup,
        // so it is not paid twice.
        Assert.Equal(1, play.Game.dailyRewardManager.dailyRewardUsedCount);

        play.Restart();
        play.Do("wait 1");
        Assert.Equal(50, play.Game.coins);
        Assert.False(play.Active("dailyRewardPopupGo"));
    }

    [Fact]
    public void SoundSettingIsKeptAndStopsTheMusic()
    {
        var play = new Play().Menu();
        Assert.True(play.Find("musicAudioSource").GetComponent<AudioSource>().isPlaying);
        play.Do("click MenuManager.ToggleSoundButton");
        Assert.False(play.Find("musicAudioSource").GetComponent<AudioSource>().isPlaying);
        Assert.True(play.Active("soundButtonSoundOffGO"));

        play.Restart();
        play.Do("wait 0.1");
        // Sound off is kept across a relaunch as MenuManager.sound 0, and the music stays stopped
        // until toggled back on.
        Assert.Equal(0, MenuManager.instance.sound);
        Assert.False(play.Find("musicAudioSource").GetComponent<AudioSource>().isPlaying);
        play.Do("click MenuManager.ToggleSoundButton");
        Assert.True(play.Find("musicAudioSource").GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void EscapeClosesThePopupThenAsksToExitAndExitQuits()
    {
        var play = new Play().Do("wait 0.5");
        // Escape closes the open popup first, and only a second Escape opens the exit panel; a
        // third closes it.
        play.Do("key Escape", "wait 0.3");
        Assert.False(play.Active("dailyRewardPopupGo"));
        Assert.False(play.Active("exitGamePanelGO"));
        play.Do("key Escape", "wait 0.3");
        Assert.True(play.Active("exitGamePanelGO"));
        play.Do("key Escape", "wait 0.3");
        Assert.False(play.Active("exitGamePanelGO"));
        Assert.False(Host.Execute("click MenuManager.ExitButton", TextWriter.Null));
        Assert.Contains("[quit]", play.log);
    }

    [Fact]
    public void LevelSelectShowsLocksStarsPinIconsAndChests()
    {
        var play = new Play().Menu();
        // With 7 levels done, level 8 is the next open one and carries the pin, while levels 9 to
        // 11 are locked but still show their colour, timed and boss icons.
        play.Game.levelCompleted = 7;
        play.Game.levelStats[1] = new LevelStat { stars = 3, time = 40 };
        play.Game.levelStats[2] = new LevelStat { stars = 1, time = 40 };
        play.Do("click MenuManager.ShowLevelSelect");
        string screen = play.Show();
        // Each expected line ends in \n, so no marker may follow it; level 1 shows three stars and
        // no pin.
        Assert.Contains("level 1 open stars 3\n", screen);
        Assert.Contains("level 2 open stars 1\n", screen);
        Assert.Contains("level 8 open stars 0 pin\n", screen);
        Assert.Contains("level 9 locked stars 0 colour\n", screen);
        Assert.Contains("level 10 locked stars 0 timed\n", screen);
        Assert.Contains("level 11 locked stars 0 boss\n", screen);
        Assert.True(play.Find("Chest14").GetComponent<ChestRewardUi>().closedGo.activeSelf);
    }

    [Fact]
    public void ChoosingALevelOpensTheRatePanelTheChestOrComingSoon()
    {
        var play = new Play().Menu();
        play.Game.levelCompleted = 60;
        // Without a rating, choosing level 5 opens the rate panel and leaves the game out of play;
        // once that panel is closed, the last click on level 5 starts it.
        play.Do("click MenuManager.ShowLevelSelect", "click LevelButton5/LevelButton.SelectLevel", "wait 0.3");
        Assert.True(play.Active("ratePanelGO"));
        Assert.Equal(GameManager.PlayState.NOT_IN_GAME, play.Game.playState);
        play.Do("click MenuManager.CloseRatePanel", "wait 0.3", "click LevelButton7/LevelButton.SelectLevel", "wait 0.3");
        // Level 7 opens the chest reward popup, and level 55 the coming soon panel, which Escape
        // closes.
        Assert.True(play.Active("popupGo"));
        play.Do("click ChestRewardManager.CloseChestRewardPopup", "wait 0.3", "click LevelButton55/LevelButton.SelectLevel", "wait 0.3");
        Assert.True(play.Active("comingSoonPanelGO"));
        play.Do("key Escape", "wait 0.3");
        Assert.False(play.Active("comingSoonPanelGO"));
        play.Do("click LevelButton5/LevelButton.SelectLevel");
        Assert.Equal(5, play.Game.currentLevelData.level);
    }

    [Fact]
    public void ALockedLevelCannotBeChosen()
    {
        // On a fresh save level 3 is locked, so its click neither starts play nor leaves the
        // select panel.
        var play = new Play().Menu().Do("click MenuManager.ShowLevelSelect", "click LevelButton3/LevelButton.SelectLevel");
        Assert.Equal(GameManager.PlayState.NOT_IN_GAME, play.Game.playState);
        Assert.True(play.Active("levelSelectPanelGO"));
    }

    [Fact]
    public void RateMarketMoreGamesAndContactOpenTheirUrls()
    {
        var play = new Play().Menu();
        play.Do("click MenuManager.OpenRatePanel", "wait 0.3", "click MenuManager.OpenMarket", "wait 0.3");
        // Opening the market marks the game rated; both that and the game-is-live flag must
        // survive the relaunch.
        Assert.True(play.Game.isRated);
        Assert.Contains(play.log, l => l.StartsWith("[url] market://details?id="));
        play.Do("click MenuManager.OpenMoreGamesPanel", "click MenuManager.OpenWordFantasy", "click MenuManager.OpenContactPanel", "wait 0.3", "click MenuManager.SendEmailButtonClick", "wait 0.3");
        Assert.Contains(play.log, l => l.StartsWith("[url] mailto:"));
        Assert.False(play.Active("contactPanelGo"));
        play.Do("click MenuManager.OpenGameIsLivePanel", "wait 0.3");
        Assert.True(play.Active("gameIsLiveRatePanelGO"));
        play.Restart();
        Assert.True(play.Game.isRated);
        Assert.True(play.Game.isGameIsLivePanelShowed);
    }

    [Fact]
    public void DevModeOpensLevelsGivesCoinsAndKillsAll()
    {
        var play = new Play().Menu();
        for (int i = 0; i < 14; i++)
        {
            play.Do("click GameManager.DEVActivateClick");
        }
        // Fourteen clicks are not enough; the fifteenth turns dev mode on, opening 54 levels and
        // setting coins to 50000.
        Assert.False(play.Game.devModeActivated);
        play.Do("click GameManager.DEVActivateClick");
        Assert.Equal(54, play.Game.levelCompleted);
        Assert.Equal(50000, play.Game.coins);
        // Marking the game rated keeps the rate panel, which an unrated game showed for level 5
        // above, from replacing the level start.
        play.Game.isRated = true;
        play.Do("click MenuManager.ShowLevelSelect", "click LevelButton20/LevelButton.SelectLevel", "wait 1");
        Assert.True(play.Active("devModeKillAllButtonGo"));
        play.Do("click GameManager.ReleaseBall 0,0", "click GameManager.DEVSetBallsVelocity", "wait 0.1");
        // The dev velocity button gives a sideways speed above 5, and kill-all completes the level
        // within 1.5 seconds.
        Assert.True(play.Game.activeBalls[0].GetComponent<Rigidbody2D>().velocity.x > 5);
        play.Do("click GameManager.DEVKillAll", "wait 1.5");
        Assert.True(play.Active("levelCompletedPanelGO"));
    }
}
