/*
 * Exercises the special brick kinds by starting a fixed level, releasing the ball and then calling
 * GameManager.BrickHitByBall directly on a chosen brick, so each hit lands exactly where intended.
 * The First helper picks the first brick of a kind from Play.Bricks. Short waits between hits let
 * delayed effects such as explosions, spawns and life icons finish before the asserts. The
 * teleport and bumper cases instead place the ball just under a brick and set its velocity.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BrickTests
{
    static Brick First(Play _play, System.Func<Brick, bool> _kind) => _play.Bricks().First(_kind);

    [Fact]
    public void ABombBreaksTheBricksAroundItAndLightningSpreads()
    {
        var play = new Play().Level(3).Do("click GameManager.ReleaseBall 0,0");
        Brick bomb = First(play, b => b.isBomb);
        Vector3 at = bomb.transform.position;
        play.Game.BrickHitByBall(bomb.gameObject);
        play.Do("wait 0.5");
        // Assert.False on a brick relies on UnityEngine.Object's bool conversion, which is false
        // once the object is destroyed.
        Assert.False(bomb);
        // Bricks closer than 0.9 to the bomb must be gone, and some farther than 1.1 must remain;
        // the band between is left unchecked.
        Assert.DoesNotContain(play.Bricks(), b => (b.transform.position - at).magnitude < 0.9f);
        Assert.Contains(play.Bricks(), b => (b.transform.position - at).magnitude > 1.1f);

        Brick lightning = First(play, b => b.isLightningBonus);
        at = lightning.transform.position;
        play.Game.BrickHitByBall(lightning.gameObject);
        play.Do("wait 0.1");
        Assert.DoesNotContain(play.Bricks(), b => (b.transform.position - at).magnitude < 1.4f);
        // The level is taken to start with 16 bricks, so with 9 left the kill count must be 7.
        Assert.Equal(16 - play.Bricks().Count, play.Game.currentLevelKilledBrickCount);
    }

    [Fact]
    public void UnbreakableStaysAndMultiStageTakesThreeHits()
    {
        var play = new Play().Level(2).Do("click GameManager.ReleaseBall 0,0");
        Brick wall = First(play, b => !b.isBreakable);
        play.Game.BrickHitByBall(wall.gameObject);
        Brick multi = First(play, b => b.isMultiStage);
        play.Game.BrickHitByBall(multi.gameObject);
        play.Game.BrickHitByBall(multi.gameObject);
        play.Do("wait 0.1");
        Assert.True(wall);
        Assert.True(multi);
        // Two hits move the multi-stage brick to stage 'c' with the stage C sprite, and the third
        // destroys it.
        Assert.Equal('c', multi.currentStage);
        Assert.Same(multi.stageCSprite, multi.GetComponent<SpriteRenderer>().sprite);
        play.Game.BrickHitByBall(multi.gameObject);
        play.Do("wait 0.1");
        Assert.False(multi);
    }

    [Fact]
    public void AKeyOpensItsLocksAndAMotherSpawnsHerChildren()
    {
        var play = new Play().Level(4).Do("click GameManager.ReleaseBall 0,0");
        Brick lockBrick = First(play, b => b.isLock);
        play.Game.BrickHitByBall(lockBrick.gameObject);
        play.Do("wait 0.1");
        Assert.True(lockBrick);
        play.Game.BrickHitByBall(First(play, b => b.isKey).gameObject);
        play.Do("wait 0.1");
        Assert.DoesNotContain(play.Bricks(), b => b.isLock);

        play = new Play().Level(5).Do("click GameManager.ReleaseBall 0,0");
        // Children start inactive and are switched on by the mother's hit; a local scale of one
        // after a second means they end at full size.
        Assert.All(play.Bricks().Where(b => b.isChildren), b => Assert.False(b.gameObject.activeSelf));
        play.Game.BrickHitByBall(First(play, b => b.isMother).gameObject);
        play.Do("wait 1");
        Assert.All(play.Bricks().Where(b => b.isChildren), b => Assert.True(b.gameObject.activeSelf));
        Assert.Equal(Vector3.one, First(play, b => b.isChildren).transform.localScale);
    }

    [Fact]
    public void AHealthBrickGivesALifeAndAForcedDropFalls()
    {
        var play = new Play().Level(6).Do("click GameManager.ReleaseBall 0,0");
        play.Game.BrickHitByBall(First(play, b => b.isHealth).gameObject);
        // One health hit raises lifes to 3 at once, while the third life icon only shows after the
        // 1.2 second wait.
        Assert.Equal(3, play.Game.lifes);
        play.Do("wait 1.2");
        Assert.True(play.Active("life3GO"));
        play.Game.BrickHitByBall(First(play, b => b.isForceDropFallingElement).gameObject);
        Assert.Contains(FallingElement.FallingElementType.MULTIBALL, play.Game.activeFallingElements);
    }

    [Fact]
    public void TeleportsAndBumpersSendTheBallOn()
    {
        var play = new Play().Level(7).Do("click GameManager.ReleaseBall 0,0");
        GameObject ball = play.Game.activeBalls[0];
        Brick exit = First(play, b => b.isTeleportOut);
        // The ball starts 0.3 below the entrance at 5.1 upward, so it gets there in about 0.3 /
        // 5.1 ≈ 0.06 s, inside the first 0.1 second wait.
        ball.transform.position = First(play, b => b.isTeleportIn).transform.position + new Vector3(0, -0.3f);
        ball.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 5.1f);
        play.Do("wait 0.1");
        // The exit's red channel drops to 0 while the teleport is in use and is back to 1 half a
        // second later, with the ball past x = 2.
        Assert.Equal(0, exit.GetComponent<SpriteRenderer>().color.r);
        play.Do("wait 0.5");
        Assert.True(ball.transform.position.x > 2);
        Assert.Equal(1, exit.GetComponent<SpriteRenderer>().color.r);

        play = new Play().Level(8).Do("click GameManager.ReleaseBall 0,0");
        ball = play.Game.activeBalls[0];
        Brick bumper = First(play, b => b.isBumper);
        play.Do("wait 0.5");
        // The bumper turns on its own, and a ball sent straight up into it must survive the
        // contact with a sideways speed above 3.
        Assert.NotEqual(0, bumper.transform.eulerAngles.z);
        ball.transform.position = bumper.transform.position + new Vector3(0, -0.3f);
        ball.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 5.1f);
        play.Do("wait 0.4");
        Assert.True(bumper);
        Vector2 velocity = ball.GetComponent<Rigidbody2D>().velocity;
        Assert.True(velocity.x > 3, velocity.ToString());
    }

    [Fact]
    public void TheBigBossCallsItsChildrenAndDiesAfterTwentyHits()
    {
        var play = new Play().Level(12).Do("click GameManager.ReleaseBall 0,0");
        Brick boss = First(play, b => b.isBigBoss);
        for (int i = 0; i < 5; i++)
        {
            play.Game.BrickHitByBall(boss.gameObject);
        }
        // Twenty hits kill the boss, so each takes 1/20 of the bar: 1 - 5 × 0.05 = 0.75, and by
        // then only the child with id 1 has been called.
        Assert.Equal(0.75f, boss.bigBossHealthBarImage.fillAmount, 3);
        Assert.True(play.Bricks().First(b => b.isChildren && b.childrenId == 1).gameObject.activeSelf);
        Assert.False(play.Bricks().First(b => b.isChildren && b.childrenId == 2).gameObject.activeSelf);
        for (int i = 0; i < 15; i++)
        {
            play.Game.BrickHitByBall(boss.gameObject);
        }
        play.Do("wait 0.1");
        Assert.False(boss);
        Assert.All(play.Bricks(), b => Assert.True(b.gameObject.activeSelf));
    }

    [Fact]
    public void AColourLevelIsCompletedWhenAllBricksAreGood()
    {
        var play = new Play().Level(9).Do("wait 0.3", "click GameManager.CloseColorizedLevelPanel", "click GameManager.ReleaseBall 0,0");
        var bricks = play.Bricks();
        play.Game.BrickHitByBall(bricks[0].gameObject);
        play.Game.BrickHitByBall(bricks[0].gameObject);
        // Two hits leave the first brick on colorChangingBad1; the loop then gives every brick one
        // more hit, which must make the level complete.
        Assert.Same(bricks[0].colorChangingBad1, bricks[0].GetComponent<SpriteRenderer>().sprite);
        foreach (Brick b in bricks)
        {
            play.Game.BrickHitByBall(b.gameObject);
        }
        Assert.Equal(GameManager.PlayState.LEVEL_COMPLETED, play.Game.playState);
        play.Do("wait 1.5");
        Assert.True(play.Active("levelCompletedPanelGO"));
    }
}
