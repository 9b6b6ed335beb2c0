/*
 * Plays levels through Play: starting one from the level select, clearing it by following the
 * ball, losing lives, continuing for coins, restarting, pausing, dragging the paddle and aiming
 * the release. Steps go to Play.Do as text commands, and Restart checks what survives a relaunch.
 * Several asserts rely on levels 1 and 2 starting with 16 bricks and two lives.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests
{
    [Fact]
    public void StartingALevelBuildsItsBricksPaddleAndBallAfterTheTutorials()
    {
        var play = new Play().Menu().Do("click MenuManager.ShowLevelSelect", "click LevelButton1/LevelButton.SelectLevel", "wait 0.5");
        GameManager game = play.Game;
        Assert.Equal("Level1", game.currentLevelBrickContainer.name);
        Assert.Equal(16, game.currentLevelBrickCount);
        Assert.Equal(16, play.Bricks().Count);
        GameObject ball = Assert.Single(game.activeBalls);
        // Before release the single ball is a child of the paddle, so it moves with it.
        Assert.Same(game.paddleGO.transform, ball.transform.parent);
        Assert.Equal(GameManager.PlayState.STARTING, game.playState);
        Assert.True(play.Active("tutorialPanelGO"));
        // Escape on the first tutorial panel brings up the second; closing that marks the tutorial
        // as shown.
        play.Do("key Escape", "wait 0.3");
        Assert.True(play.Active("tutorial2PanelGO"));
        play.Do("click GameManager.CloseTutorial2Panel", "wait 0.3");
        Assert.False(play.Active("tutorial2PanelGO"));
        Assert.True(game.isTutorialShowed);
        Assert.Contains("touchPanelRow1Text: Level 1", play.Show());
    }

    [Fact]
    public void AClassicLevelPlayedToTheEndIsCompletedAndSaved()
    {
        var play = new Play().Level(1).Do("click GameManager.ReleaseBall 100,0");
        Assert.Equal(GameManager.PlayState.PLAYING, play.Game.playState);
        for (int i = 0; i < 30 && !play.Active("levelCompletedPanelGO"); i++)
        {
            // The loop stops as soon as the completion panel shows, and after 30 calls of
            // Follow(5) a level not yet cleared fails on the assert below.
            play.Follow(5);
        }
        Assert.True(play.Active("levelCompletedPanelGO"));
        string screen = play.Show();
        Assert.Contains("levelCompletedLevelText: Level 1", screen);
        Assert.Contains("levelCompletedCoinsFirstTimeText: 25", screen);
        Assert.Equal(3, new[] { "levelCompletedStar1", "levelCompletedStar2", "levelCompletedStar3" }.Count(play.Active));
        Assert.Equal(1, play.Game.levelCompleted);
        // At least the 50 starting coins, the 25 first-time reward and four more.
        Assert.True(play.Game.coins >= 50 + 25 + 4);
        Assert.Contains(play.log, l => l.StartsWith("[leaderboard] CLASSIC_LEADERBOARD_ID <- "));
        play.Restart();
        Assert.Equal(1, play.Game.levelCompleted);
        Assert.Equal(3, play.Game.levelStats[1].stars);
    }

    [Fact]
    public void LosingTheLastLifeFailsTheLevelAndCoinsBuyAContinue()
    {
        // Missing the ball released at -350 takes lifes from 2 to 1; a second loss ends the game.
        var play = new Play().Level(1).Do("click GameManager.ReleaseBall -350,0").Miss(20);
        Assert.Equal(1, play.Game.lifes);
        Assert.Equal(GameManager.PlayState.BALL_LOST, play.Game.playState);
        play.Do("wait 1.5", "click GameManager.ReleaseBall -350,0").Miss(20).Do("wait 2");
        Assert.True(play.Active("levelFailedPanelGO"));
        Assert.Equal(GameManager.PlayState.GAME_OVER, play.Game.playState);

        play.Do("click GameManager.ButtonContinueAfterLevelFailedForCoins", "wait 0.3");
        Assert.True(play.Active("shopPanelGO"));
        play.Game.coins = 350;
        // With too few coins the first click opened the shop; with 350 the continue costs 300,
        // leaving 350 - 300 = 50, one life and one new ball.
        play.Do("click GameManager.ButtonContinueAfterLevelFailedForCoins", "wait 0.3");
        Assert.Equal(50, play.Game.coins);
        Assert.Equal(1, play.Game.lifes);
        Assert.Single(play.Game.activeBalls);
        Assert.False(play.Active("levelFailedPanelGO"));
        Assert.Equal(GameManager.PlayState.PLAYING, play.Game.playState);
    }

    [Fact]
    public void AFailedLevelRestartsOrGoesBackToTheMenus()
    {
        var play = new Play().Level(2);
        play.Game.lifes = 1;
        // Setting lifes to 1 and putting the ball out of play fails the level without playing it.
        play.Game.BallIsOutOfPlay(play.Game.activeBalls[0]);
        play.Do("wait 2");
        Assert.True(play.Active("levelFailedPanelGO"));
        play.Do("click GameManager.ButtonRestart", "wait 0.5");
        Assert.Equal(2, play.Game.lifes);
        Assert.Equal(16, play.Bricks().Count);
        Assert.False(play.Active("levelFailedPanelGO"));
        play.Do("click GameManager.ShowLevelSelectButtonClick");
        Assert.True(play.Active("levelSelectPanelGO"));
        play.Do("click GameManager.BackToMainMenuButtonClick");
        Assert.True(play.Active("mainMenuPanelGO"));
        Assert.False(play.Active("gamePanelGO"));
    }

    [Fact]
    public void PauseFreezesTheBallAndEscapeResumes()
    {
        var play = new Play().Level(1).Do("click GameManager.ReleaseBall 100,0", "wait 0.2", "key Escape", "wait 0.3");
        Assert.True(play.Active("pausePanelGO"));
        Assert.Equal(GameManager.PlayState.PAUSED, play.Game.playState);
        Vector3 at = play.Game.activeBalls[0].transform.position;
        play.Do("wait 1");
        // While paused the ball must not move over a whole second, and it moves again once Escape
        // resumes.
        Assert.Equal(at, play.Game.activeBalls[0].transform.position);
        play.Do("key Escape", "wait 0.3");
        Assert.False(play.Active("pausePanelGO"));
        Assert.Equal(GameManager.PlayState.PLAYING, play.Game.playState);
        play.Do("wait 0.2");
        Assert.NotEqual(at, play.Game.activeBalls[0].transform.position);
    }

    [Fact]
    public void DraggingMovesThePaddleWithinTheBorders()
    {
        var play = new Play().Level(1);
        play.Do("drag 60");
        Assert.Equal(0.8f, play.Game.paddleGO.transform.position.x, 2);
        play.Do("drag 1000");
        // A huge drag clamps the paddle centre at 3 - 1.4 / 2 = 2.3.
        Assert.Equal(3 - 1.4f / 2, play.Game.paddleGO.transform.position.x, 2);
    }

    [Fact]
    public void TheTapSetsTheReleaseAngle()
    {
        var play = new Play().Level(1).Do("click GameManager.ReleaseBall 175,0");
        Vector2 velocity = play.Game.activeBalls[0].GetComponent<Rigidbody2D>().velocity;
        // A tap at 175 gives x/y = 0.5 at speed 5.1, about (2.28, 4.56), since 5.1 / √1.25 ≈ 4.56.
        Assert.Equal(0.5f, velocity.x / velocity.y, 2);
        Assert.Equal(5.1f, velocity.magnitude, 2);
    }
}
