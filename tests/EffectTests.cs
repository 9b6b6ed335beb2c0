/*
 * Checks effects that run each frame: the FPS label read back from GUI.lastLabel, a rotating
 * sprite, menu and panel intro animations, muting through AudioManager, and the separate MainGame
 * prototype driven by the Jump button and the Horizontal axis.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EffectTests
{
    [Fact]
    public void FpsLabelRotationAndUiAnimationsRunEachFrame()
    {
        var play = new Play().Menu().Do("wait 2");
        Assert.Matches("ms \\(60 fps\\)", GUI.lastLabel);
        float z = play.Find("RotatingEffect").transform.eulerAngles.z;
        play.Do("wait 0.5");
        // The effect turns 45 degrees in half a second; Mathf.Repeat wraps the expected angle, so
        // a start of 330 expects 15.
        Assert.Equal(Mathf.Repeat(z + 45, 360), play.Find("RotatingEffect").transform.eulerAngles.z, 1);
        Assert.Equal(0, play.Find("playButtonGO").GetComponent<RectTransform>().anchoredPosition.x, 2);

        RectTransform coins = play.Game.levelCompletedCoinsText.GetComponent<RectTransform>();
        play.Game.ShowTransformWithAnimation(play.Game.levelCompletedPanelGO);
        Assert.Equal(-100, coins.anchoredPosition.y, 1);
        Assert.Equal(0, coins.GetComponent<CanvasGroup>().alpha);
        play.Do("wait 0.6");
        Assert.Equal(0, coins.anchoredPosition.y, 1);
        Assert.Equal(1, coins.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(Vector3.one, play.Game.levelCompletedPanelGO.transform.localScale);
    }

    [Fact]
    public void SoundsPlayOnlyWhenTheSoundIsOn()
    {
        var play = new Play().Menu();
        AudioSource effects = play.Find("commonOneShootAudioSource").GetComponent<AudioSource>();
        AudioManager.instance.BallSpawn();
        Assert.Same(AudioManager.instance.ballSpawn, effects.lastOneShot);
        play.Do("click MenuManager.ToggleSoundButton");
        // Clearing the last one-shot first means a null afterwards proves neither Win nor
        // PaddleBounce played with sound off.
        effects.lastOneShot = null;
        AudioManager.instance.Win();
        AudioManager.instance.PaddleBounce();
        Assert.Null(effects.lastOneShot);
    }

    [Fact]
    public void ThePrototypeEndsWhenTheBallIsLostAndJumpRestartsIt()
    {
        var play = new Play("MainGame").Do("button Jump");
        Assert.True(GameManager_script.startGame);
        Assert.False(play.Active("mainMenuPanel"));
        play.Do("axis Horizontal -1", "wait 2");
        // Holding the axis at -1 for two seconds leaves the paddle at x = -2.4, and by then the
        // game is over with the Ball object removed.
        Assert.Equal(-2.4f, play.Find("Paddle").transform.position.x, 2);
        Assert.True(GameManager_script.gameOver);
        Assert.True(play.Active("gameOverPanel"));
        Assert.DoesNotContain(Host.Objects(), g => g.name == "Ball");
        play.Do("axis Horizontal 0", "button Jump", "wait 0.1");
        Assert.False(GameManager_script.gameOver);
        Assert.True(play.Active("mainMenuPanel"));
        Assert.Contains(Host.Objects(), g => g.name == "Ball");
    }
}
