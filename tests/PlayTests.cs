/*
 * Plays levels through Play and checks both what the player sees and what GameManager holds:
 * falling elements and their drop chance, the bonus panel and its prices, bonuses across levels,
 * timed and boss levels, flying enemies and the level-completed rewards. Each test builds a fresh
 * Play, which runs the game in its own data folder with a seeded random generator. It drives the
 * game with click, wait and drag commands, then reads results from GameManager fields, from the
 * "name: value" text of Show() and from the log. Tests run one at a time because Play sets
 * process-wide state.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests
{
    /// <summary>
    /// Creates an element of _type _height above the paddle centre and returns the last
    /// FallingElement under activeElementsContainer, so it relies on the new element being added as
    /// the last child. At the default 0.6 the element reaches the paddle within the short waits the
    /// tests use, and a height of 1 is used for a second drop in the same wait.
    /// </summary>
    static FallingElement Drop(Play _play, FallingElement.FallingElementType _type, float _height = 0.6f)
    {
        Vector3 above = _play.Game.paddleGO.transform.position + new Vector3(0, _height);
        _play.Game.fallingElementsManager.CreateSelectedFallingElement(above, _type);
        return _play.Game.activeElementsContainer.Children<FallingElement>().Last();
    }

    [Fact]
    public void TheDropChanceComesFromTheUpgrade()
    {
        // The ball is released first so that the level is in play before elements are created.
        var play = new Play().Level(1).Do("click GameManager.ReleaseBall 0,0");
        // DROP_CHANCE at upgrade level 2 gives 15 percent, against 5 percent with no upgrade in
        // ProgressTests.
        play.Game.upgradeManager.availableUpgrades[(int)UpgradeManager.UpgradeType.DROP_CHANCE].level = 2;
        Assert.Equal(15, play.Game.GetfallingElementDropPercentage());
        int drops = 0;
        // 400 tries at 15 percent give about 60 drops on average, and the range 35 to 95 allows
        // for chance; Play seeds the generator with 7, so a run repeats.
        for (int i = 0; i < 400; i++)
        {
            play.Game.fallingElementsManager.CreateFallingElement(play.Game.paddleGO);
            drops += play.Game.activeFallingElements.Count;
            // Clearing after each try keeps Count to the drop of that one try instead of a running
            // total.
            play.Game.activeFallingElements.Clear();
        }
        Assert.InRange(drops, 35, 95);
    }

    [Fact]
    public void CaughtElementsTakeEffectAndMissedOnesAreRemoved()
    {
        var play = new Play().Level(1).Do("click GameManager.ReleaseBall 0,0");
        Drop(play, FallingElement.FallingElementType.COIN);
        play.Do("wait 0.5");
        // A caught coin gives between 2 and 5 coins, and the same amount shows on the touch panel
        // counter and as the +n popup text.
        Assert.InRange(play.Game.catchedCoinsAtCurrentLevel, 2, 5);
        Assert.Contains("coinCountTextAtTouchPanel: " + play.Game.catchedCoinsAtCurrentLevel, play.Show());
        Assert.Contains("text: +" + play.Game.catchedCoinsAtCurrentLevel, play.Show());
        Drop(play, FallingElement.FallingElementType.SHIELD);
        Drop(play, FallingElement.FallingElementType.MULTIBALL, 1);
        play.Do("wait 0.8");
        // The shield puts a bottom shield at y -4.6, and multiball turns the one ball into 3.
        Assert.True(play.Game.isShieldBonusActive);
        Assert.Contains("infoPanelTextGO: Multiball activated!", play.Show());
        Assert.Equal(-4.6f, play.Game.bottomShieldGO.transform.position.y, 2);
        Assert.Equal(3, play.Game.activeBalls.Count);
        Drop(play, FallingElement.FallingElementType.BIGGER);
        play.Do("wait 0.8");
        // The bigger bonus widens the paddle from the starting 1.4 to 1.8 in both the sprite and
        // the collider, so hits follow the drawn width.
        Assert.Equal(1.8f, play.Game.paddleGO.GetComponent<SpriteRenderer>().size.x, 2);
        Assert.Equal(1.8f, play.Game.paddleGO.GetComponent<BoxCollider2D>().bounds.size.x, 2);
        Drop(play, FallingElement.FallingElementType.MAGNET);
        Drop(play, FallingElement.FallingElementType.ROCKET, 1);
        play.Do("wait 0.8");
        Assert.True(play.Game.isMagnetBonusActive);
        Assert.True(play.Game.isRocketBonusActive);
        Assert.True(play.Game.activeElementsContainer.Children<Rocket>().Any());

        // The paddle goes to the far left, and the life element is put at x 2 just below the
        // paddle's y of -4, so it cannot be caught and falls out of play.
        play.Game.paddleGO.transform.position = new Vector3(-2.2f, -4);
        FallingElement missed = Drop(play, FallingElement.FallingElementType.LIFE, 0);
        missed.transform.position = new Vector3(2, -4.5f);
        play.Do("wait 0.6");
        // A destroyed Unity object compares as false, so this checks that the missed element was
        // destroyed and that its type has left activeFallingElements.
        Assert.False(missed);
        Assert.DoesNotContain(FallingElement.FallingElementType.LIFE, play.Game.activeFallingElements);
    }

    [Fact]
    public void TheBonusPanelPausesAndSellsBonusesForCoinsOrAnAd()
    {
        var play = new Play().Level(1).Do("click GameManager.ReleaseBall 0,0", "click BonusManager.OpenBonusContainer", "wait 0.3");
        // Opening the bonus panel pauses play until a bonus is chosen.
        Assert.Equal(GameManager.PlayState.PAUSED, play.Game.playState);
        Assert.True(play.Game.bonusManager.isBonusPanelOpen);
        play.Game.coins = 200;
        play.Do("click BonusManager.MultiballButtonPress", "wait 0.3");
        // 200 coins less the multiball price leave 80, so multiball costs 120; buying it also
        // closes the panel and resumes play.
        Assert.Equal(80, play.Game.coins);
        Assert.Equal(3, play.Game.activeBalls.Count);
        Assert.Equal(GameManager.PlayState.PLAYING, play.Game.playState);
        Assert.False(play.Game.bonusManager.isBonusPanelOpen);

        play.Do("click BonusManager.OpenBonusContainer", "wait 0.3", "click BonusManager.FireballButtonPress", "wait 0.3");
        // With 80 coins left the fireball cannot be bought, so the not-enough-coins popup opens;
        // watching an ad instead grants the bonus and closes the popup.
        Assert.True(play.Active("notEnoughCoinsPopupGo"));
        play.Do("click BonusManager.ActivateByWatchAMovieButtonPress", "wait 0.3");
        Assert.True(play.Game.isFireballBonusActive);
        Assert.False(play.Active("notEnoughCoinsPopupGo"));
        Assert.Contains("[ads] video ad shown to the end", play.log);

        // After the shield press, the get-more-in-the-shop button opens the shop panel.
        play.Do("click BonusManager.OpenBonusContainer", "wait 0.3", "click BonusManager.ShieldButtonPress", "wait 0.3", "click BonusManager.GetMoreInTheShopButtonPress", "wait 0.3");
        Assert.True(play.Active("shopPanelGO"));
    }

    [Fact]
    public void BonusesOfALevelThatEndedWithThemUpDoNotCarryIntoTheNextAndTheShieldCanBeBoughtAgain()
    {
        // Level 2 is finished with shield, rocket and fireball all active.
        var play = new Play().Level(2).Do("click GameManager.ReleaseBall 0,0");
        play.Game.coins = 440;
        play.Do("click BonusManager.OpenBonusContainer", "wait 0.3", "click BonusManager.ShieldButtonPress", "wait 0.5");
        Drop(play, FallingElement.FallingElementType.ROCKET);
        Drop(play, FallingElement.FallingElementType.FIREBALL, 1);
        // DEVKillAll clears the bricks so the level completes, and the bonuses are still on at the
        // completed panel.
        play.Do("wait 0.8", "click GameManager.DEVKillAll", "wait 1.5");
        Assert.True(play.Active("levelCompletedPanelGO"));
        Assert.True(play.Game.isShieldBonusActive && play.Game.isRocketBonusActive && play.Game.isFireballBonusActive);
        // Going on to level 3 from the completed panel must turn off rocket and fireball and
        // remove any rockets left in the container.
        play.Do("click GameManager.ShowLevelSelectButtonClick", "click LevelButton3/LevelButton.SelectLevel", "wait 1", "click GameManager.ReleaseBall 0,0", "wait 1");
        Assert.False(play.Game.isRocketBonusActive || play.Game.isFireballBonusActive);
        Assert.Empty(play.Game.activeElementsContainer.Children<Rocket>());
        // The shield bought on level 3 shows again at y -4.6 with its activation message.
        play.Do("click BonusManager.OpenBonusContainer", "wait 0.3", "click BonusManager.ShieldButtonPress", "wait 0.5");
        Assert.True(play.Active("bottomShieldGO"));
        Assert.Equal(-4.6f, play.Game.bottomShieldGO.transform.position.y, 2);
        Assert.Contains("infoPanelTextGO: Shield activated!", play.Show());
    }

    [Fact]
    public void ATimedLevelFailsAtZeroAndAnAdGivesThirtySeconds()
    {
        // Level 10 is a timed level, and its panel shows the 60 seconds given.
        var play = new Play().Level(10).Do("wait 0.3");
        Assert.True(play.Active("timedLevelPanelGo"));
        Assert.Contains("60 seconds", play.Show());
        play.Do("click GameManager.CloseTimedLevelPanel", "click GameManager.ReleaseBall 0,0", "wait 1");
        // One second after release the clock reads 00:59.
        Assert.Contains("levelTimeText: 00:59", play.Show());
        // The force-drop brick is moved just above the paddle and hit directly, so its element
        // falls straight onto the paddle.
        Brick time = play.Bricks().First(b => b.isForceDropFallingElement);
        time.transform.position = play.Game.paddleGO.transform.position + new Vector3(0, 0.6f);
        play.Game.BrickHitByBall(time.gameObject);
        play.Do("wait 1");
        // After one more second the clock reads 01:03 instead of 00:58, so the caught element
        // added time.
        Assert.Contains("levelTimeText: 01:03", play.Show());
        // Lifting the bricks 20 units out of reach means no brick is broken, so only the clock can
        // end the level; Follow keeps the ball on the paddle for 66 seconds, more than the 63
        // left.
        play.Game.currentLevelBrickContainer.position += new Vector3(0, 20);
        play.Follow(66);
        Assert.True(play.Active("levelFailedTimedLevelPanelGO"));
        play.Do("click GameManager.ButtonContinueAfterLevelFailedForAdTimedLevel", "wait 0.3");
        // An ad continue sets the clock to 30 seconds, and 29 is accepted in case a second ticks
        // over during the wait.
        Assert.Matches("levelTimeText: 00:(30|29)", play.Show());
        Assert.Equal(GameManager.PlayState.PLAYING, play.Game.playState);
        Assert.False(play.Active("levelFailedTimedLevelPanelGO"));
    }

    [Fact]
    public void BossElementsLoopTheirPathPauseWithTheGameAndDie()
    {
        // Level 11 has four boss elements under activeElementsContainer.
        var play = new Play().Level(11);
        BossElement[] elements = play.Game.activeElementsContainer.Children<BossElement>().ToArray();
        Assert.Equal(4, elements.Length);
        Vector3 at = elements[0].transform.position;
        // The elements stay still until the ball is released, and again while the game is paused.
        play.Do("wait 1");
        Assert.Equal(at, elements[0].transform.position);
        play.Do("click GameManager.ReleaseBall 0,0", "wait 1");
        Assert.NotEqual(at, elements[0].transform.position);
        play.Do("click GameManager.ButtonPause", "wait 0.1");
        at = elements[0].transform.position;
        play.Do("wait 1");
        Assert.Equal(at, elements[0].transform.position);
        play.Do("click GameManager.ClosePausedPanel", "wait 0.5");
        Assert.NotEqual(at, elements[0].transform.position);
        // The first hit leaves the element alive and the second destroys it; the 0.1 second wait
        // lets Unity finish the destroy before the null check.
        elements[0].BallHit();
        Assert.True(elements[0]);
        elements[0].BallHit();
        play.Do("wait 0.1");
        Assert.False(elements[0]);
    }

    [Fact]
    public void ButterfliesAndDragonsFlyDropAndDieToTheHammer()
    {
        var play = new Play().Level(1).Do("click GameManager.ReleaseBall 0,0");
        // A butterfly and a dragon are spawned into the same container.
        play.Game.butterflyManager.SpawnButterfly();
        play.Game.dragonManager.SpawnDragon();
        play.Do("wait 1");
        Transform flyers = play.Game.butterflyManager.butterflyContainerTransform;
        Butterfly butterfly = flyers.Children<Butterfly>().Single();
        Dragon dragon = flyers.Children<Dragon>().Single();
        Vector3 at = dragon.transform.position;
        Assert.True(butterfly.GetComponent<Rigidbody2D>().velocity.magnitude > 0.5f);
        play.Do("wait 1");
        Assert.NotEqual(at.x, dragon.transform.position.x);
        play.Game.lifes = 3;
        // A hammer caught on the paddle kills both flyers and leaves at least one gift or coin
        // among the active falling elements.
        play.Game.fallingElementsManager.CreateSelectedFallingElement(play.Game.paddleGO.transform.position + new Vector3(0, 0.6f), FallingElement.FallingElementType.HAMMER);
        play.Do("wait 0.5");
        Assert.False(butterfly);
        Assert.False(dragon);
        Assert.Equal(0, play.Game.butterflyManager.activeButterlyCount);
        Assert.Contains(play.Game.activeFallingElements, t => t == FallingElement.FallingElementType.GIFT || t == FallingElement.FallingElementType.COIN);
    }

    [Fact]
    public void ACompletedLevelDoublesItsCoinsByAnAdAndSharesAScreenshot()
    {
        // DEVKillAll finishes level 1 at once, and the wait lets the completed panel with its coin
        // count appear.
        var play = new Play().Level(1).Do("click GameManager.ReleaseBall 0,0", "click GameManager.DEVKillAll", "wait 1.5");
        int coins = play.Game.coins;
        int earned = int.Parse(play.Game.levelCompletedCoinsText.text);
        play.Do("click GameManager.DoubleCoinsButtonClick");
        // The double button adds twice the earned amount to the coins held, so 50 held and 30
        // earned give 110; the button then hides.
        Assert.Equal(coins + 2 * earned, play.Game.coins);
        Assert.Contains("doubleBonusEarnedCoinsText: +" + 2 * earned, play.Show());
        Assert.False(play.Active("doubleCoinsButtonGo"));

        play.Do("click GameManager.OpenShareDialogAtLevelCompleted", "wait 0.1");
        // Sharing writes exactly one screenshot into the cache folder under the test's data folder
        // and logs its path together with the level.
        string png = Directory.GetFiles(Path.Combine(play.dataPath, "cache"), "*.png").Single();
        byte[] bytes = File.ReadAllBytes(png);
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, bytes.Take(4));
        // Bytes 16 to 19 are read as a big-endian 32-bit number, so 0, 0, 4, 56 gives 4*256+56 =
        // 1080.
        Assert.Equal(1080, bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19]);
        Assert.Contains(play.log, l => l.StartsWith("[share] ") && l.Contains("level 1") && l.Contains(png));
    }
}
