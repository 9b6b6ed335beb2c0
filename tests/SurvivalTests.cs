/*
 * Plays survival mode, reached from the menu through its tutorial panel. It checks how the brick
 * field moves, how missed bricks end a run, how a run is continued for coins or an ad, and what
 * the finish panel records. Follow keeps the ball in play while time passes, and moving the brick
 * container down by hand is what makes bricks count as missed.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SurvivalTests
{
    static Play Survival()
    {
        // The tutorial panel shows on the first visit and is closed by StartSurvivalMode.
        var play = new Play().Menu().Do("click MenuManager.SurvivalModeButtonClick", "wait 0.3");
        Assert.True(play.Active("survivalModeTutorialPanelGo"));
        return play.Do("click MenuManager.StartSurvivalMode", "wait 0.5");
    }

    [Fact]
    public void TheSurvivalLevelSlidesDownAndSpeedsUpEveryFortySeconds()
    {
        var play = Survival().Do("click GameManager.ReleaseBall 0,0");
        // Survival uses the level named Level5000 and starts at speed 1.
        Assert.Equal("Level5000", play.Game.currentLevelBrickContainer.name);
        Assert.Contains("surviveModeSpeedText: Speed: 1", play.Show());
        float y = play.Game.currentLevelBrickContainer.position.y;
        // After 20 of the 40 seconds the next-move bar is about half full, accepted as 0.4x or
        // 0.5x, and the field has already slid down more than 0.5.
        play.Follow(20);
        Assert.Matches("surviveModeNextMoveProgressBarImage: fill 0.[45]", play.Show());
        Assert.True(play.Game.currentLevelBrickContainer.position.y < y - 0.5f);
        // At 41 seconds the speed rises to 2, and the first brick has been deactivated.
        play.Follow(21);
        Assert.Contains("surviveModeSpeedText: Speed: 2", play.Show());
        Assert.False(play.Game.currentLevelBrickContainer.Cast<Transform>().First().gameObject.activeSelf);
    }

    [Fact]
    public void TenMissedBricksFailTheRunWhichContinuesThenFinishesWithRecords()
    {
        var play = Survival().Do("click GameManager.ReleaseBall 0,0");
        // Moving the field down 8.2 units reaches 10 of 10 missed bricks, which fails the run with
        // 5 continues left.
        play.Game.currentLevelBrickContainer.position += new Vector3(0, -8.2f);
        play.Do("wait 0.5");
        Assert.True(play.Active("levelFailedSurviveModePanelGO"));
        Assert.Contains("missedBricksCountText: 10/10", play.Show());
        Assert.Contains("levelFailedSurviveModePanelContinuesText: Continues remaining: 5", play.Show());

        play.Game.coins = 300;
        play.Do("click GameManager.ButtonContinueAfterLevelFailedForCoinsSurviveLevel", "wait 0.5");
        // A coin continue takes the 300 coins held and lowers the missed count from 10 to 5.
        Assert.Equal(0, play.Game.coins);
        Assert.Contains("missedBricksCountText: 5/10", play.Show());
        Assert.Equal(GameManager.PlayState.PLAYING, play.Game.playState);
        // Another 6.5 units bring the count back to the limit and leave 4 continues, and the ad
        // continue resumes play.
        play.Game.currentLevelBrickContainer.position += new Vector3(0, -6.5f);
        play.Do("wait 0.5");
        Assert.Contains("Continues remaining: 4", play.Show());
        play.Do("click GameManager.ButtonContinueAfterLevelFailedForAdSurviveLevel", "wait 0.5");
        Assert.Equal(GameManager.PlayState.PLAYING, play.Game.playState);

        // The finish panel shows the 12 coins caught, with new records for bricks and time on this
        // first run; doubling then adds 24, so coins go from 0 to 12 + 24 = 36.
        play.Game.catchedCoinsAtCurrentLevel = 12;
        play.Do("wait 1", "click GameManager.SurviveModeFinishButton", "wait 0.5");
        Assert.True(play.Active("surviveModeFinishPanelGo"));
        int destroyed = int.Parse(play.Game.surviveModeCompletedBricksText.text);
        Assert.True(destroyed >= 10);
        Assert.Contains("surviveModeCompletedCoinsText: 12", play.Show());
        Assert.True(play.Active("surviveModeCompletedBrickNewRecordGo"));
        Assert.True(play.Active("surviveModeCompletedTimeNewRecordGo"));
        // The destroyed brick count is posted to the survival leaderboard.
        Assert.Contains("[leaderboard] SURVIVE_LEADERBOARD_ID <- " + destroyed, play.log);
        Assert.True(play.Active("surviveModeDoubleCoinsButtonGo"));
        play.Do("click GameManager.SurviveModeDoubleCoinsButtonClick");
        Assert.False(play.Active("surviveModeDoubleCoinsButtonGo"));
        Assert.Equal(12 + 24, play.Game.coins);
        Assert.Contains("surviveModeDoubleBonusEarnedCoinsText: +24", play.Show());

        play.Restart();
        // After the first run the tutorial is skipped, survival opens straight on Level5000, and
        // the brick record is kept across the restart.
        play.Do("key Escape", "wait 0.3", "click MenuManager.SurvivalModeButtonClick", "wait 0.1");
        Assert.False(play.Active("survivalModeTutorialPanelGo"));
        Assert.Equal("Level5000", play.Game.currentLevelBrickContainer.name);
        Assert.Contains("destroyedBricksCountRecordText: Record: " + destroyed, play.Show());
    }
}
