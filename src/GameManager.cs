/*
 * Runs one level of the brick breaking game from setup to result, and also holds the player's
 * saved progress. StartLevel clones a level template, counts its breakable bricks, spawns the
 * paddle with a held ball and sets STARTING. ReleaseBall switches to PLAYING, and from then on
 * Update ticks the bonus timers, the level clocks and, in survive mode, the sinking brick
 * container. Bricks and balls report back through BrickKilled, BallIsOutOfPlay and LifeLost, which
 * lead to LevelCompleted, LevelFailed, LevelFailedTimedLevel or SurviveModeFailed and then to
 * their coin or ad continues. Delayed steps use Invoke, so CancelInvokes has to run before a new
 * level or a menu change, and LoadGame runs once from Awake while SaveGame is called after rewards
 * and purchases.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using UnityEngine.U2D;
using System;
using System.IO;
using System.Linq;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Static handle other scripts use to reach the running manager; Awake always points it at the
    /// newest instance.
    /// </summary>
    public static GameManager instance = null;

    /// <summary>
    /// Phase of the current level. Update advances the level clocks, the survive drift and the
    /// last-bricks timer only in PLAYING, and LEVEL_COMPLETED makes colour changes, life loss and
    /// ball release return early.
    /// </summary>
    public enum PlayState { NOT_IN_GAME, STARTING, PLAYING, BALL_LOST, GAME_OVER, LEVEL_COMPLETED, PAUSED }

    public static class PopupOpenType
    {
        public const int SCALE = 1; //the scale animation over the first background overlay
    }

    //MANAGER REFERENCES
    public ParticleAnimationManager particleAnimationManager;
    public GooglePlayManager googlePlayManager;
    public DailyRewardManager dailyRewardManager;
    public BossManager bossManager;
    public FallingElementsManager fallingElementsManager;
    public CollectiblesManager collectiblesManager;
    public UpgradeManager upgradeManager;
    public BonusManager bonusManager;
    public DragonManager dragonManager;
    public ButterflyManager butterflyManager;
    public ChestRewardManager chestRewardManager;
    public PoolManager poolManager;
    public IAPManager iapManager;

    //OTHER REFERENCES
    public GameObject mainCanvasGO;
    public GameObject activeElementsContainer;
    public GameObject brickContainer; //also the levels container
    /// <summary>
    /// Live clone of the current level template; StartLevel destroys and replaces it each time, and
    /// survive mode moves it down the screen.
    /// </summary>
    public Transform currentLevelBrickContainer;
    public SpriteAtlas fallingElementsAtlas;
    public SpriteAtlas cubimalAtlas;
    public Texture2D elementsTexture;
    /// <summary>
    /// Balls in play or waiting on the paddle; SpawnNewBall adds to it, BallIsOutOfPlay removes
    /// from it, and a removal that leaves it empty costs a life.
    /// </summary>
    public List<GameObject> activeBalls = new List<GameObject>();
    public GameObject fallingElementPrefab;
    public GameObject ballPrefabGO;
    public GameObject paddlePrefabGO;
    /// <summary>
    /// Paddle created by StartLevel under activeElementsContainer; null until the first level
    /// starts, and every paddle bonus reads it without a null check.
    /// </summary>
    [System.NonSerialized]
    public GameObject paddleGO = null;
    public GameObject flyingLifePrefabGo;
    public GameObject paddleSpawnPositionGO;

    //COMMON VARIABLES
    [System.NonSerialized]
    public int levelsCount = 60;
    /// <summary>
    /// Cap used by ActivateLifeBonus; UpdateLifesText can draw at most three life icons.
    /// </summary>
    public int maxLifes = 3;
    public bool isRated = false;

    public bool isTutorialShowed = false;
    public bool isSurvivalModeTutorialShowed = false;
    public bool isRatePanelClosedAtCurrentSession = false;
    public bool isGameIsLivePanelShowed = false;

    /// <summary>
    /// Lives left in a normal level. StartLevel resets it to startingLifes (2), one below maxLifes,
    /// so the third icon can only come from a life bonus; GetEarnedStars turns what is left into
    /// stars.
    /// </summary>
    [System.NonSerialized]
    public int lifes = 0;
    private int startingLifes = 2;
    /// <summary>
    /// Number of breakable bricks in the current level, counted once in StartLevel; BrickKilled
    /// compares kills against it for completion and for the dragon chances, and Update for the
    /// stall timer.
    /// </summary>
    public int currentLevelBrickCount = 0;
    public int currentLevelKilledBrickCount = 0;
    public int currentLevelKilledBricksWithoutMultiballBonus = 0;
    public int currentLevelScore = 0;

    /// <summary>
    /// Total colour changing bricks and how many are good right now; BrickColorChangedToGood ends
    /// the level once the good count reaches the total.
    /// </summary>
    public int currentLevelColorChangingBrickCount = 0;
    public int currentLevelColorChangingBrickGoodCount = 0;
    [System.NonSerialized]
    public int coins = 0;
    /// <summary>
    /// Coins paid by the last finished level or survive run, kept so the double-coins ad callbacks
    /// can pay twice this amount afterwards.
    /// </summary>
    private int earnedCoinsAtCurrentLevel;
    /// <summary>
    /// Gifts carried between levels; LevelCompleted and SurviveModeFinishButton add the gifts
    /// caught in the level, and SaveGame stores the total.
    /// </summary>
    public int notOpenedGifts = 0;

    public int catchedGiftsAtCurrentLevel = 0;
    public int catchedCoinsAtCurrentLevel = 0;

    /// <summary>
    /// Seconds played in the current level; shown on the result panels, turned into score and
    /// stored as the time record.
    /// </summary>
    float levelTime;
    /// <summary>
    /// Seconds left on a timed level; Update fails the level when it reaches zero, a continue sets
    /// it to 30 and a time bonus adds 5.
    /// </summary>
    float levelTimeForCountdown;

    /// <summary>
    /// Data of the level being played; StartLevel replaces it and ButtonRestart passes it back in
    /// to replay the same level.
    /// </summary>
    [System.NonSerialized]
    public LevelData currentLevelData = new LevelData();

    //UI VARIABLES
    public GameObject lifeContainerGo;
    public GameObject life1GO;
    public GameObject life2GO;
    public GameObject life3GO;

    public Image surviveModeNextMoveProgressBarImage;
    public GameObject surviveModeNextMoveProgressContainerGo;

    public Text touchPanelRow1Text;
    public Text touchPanelRow2Text;
    public Text giftCountTextAtTouchPanel;
    public Text coinCountTextAtTouchPanel;
    public Text missedBricksCountText;
    public Text surviveModeSpeedText;
    public Text destroyedBricksCountText;
    public Text destroyedBricksCountRecordText;
    public Text coinsText;

    public Text levelCompletedLevelText;
    public Text levelCompletedTimeText;
    public Text levelCompletedScoreText;
    public Text levelCompletedCoinsText;
    public Text levelCompletedCoinsCompletedText;
    public Text levelCompletedCoinsFirstTimeText;
    public Text levelCompletedCoinsCatchedText;
    public Text levelCompletedGiftsText;
    public GameObject levelCompletedStar1;
    public GameObject levelCompletedStar2;
    public GameObject levelCompletedStar3;
    public GameObject levelCompletedScoreNewRecordGo;
    public GameObject levelCompletedTimeNewRecordGo;
    public GameObject levelCompletedFirstTimeCompletionGo;

    [Header("Survive mode completed")]
    public Text surviveModeCompletedTimeText;
    public Text surviveModeCompletedBricksText;
    public Text surviveModeCompletedCoinsText;
    public Text surviveModeCompletedGiftsText;
    public GameObject surviveModeCompletedBrickNewRecordGo;
    public GameObject surviveModeCompletedTimeNewRecordGo;
    public Button surviveModeDoubleCoinsButton;
    public GameObject surviveModeDoubleCoinsButtonGo;
    public GameObject surviveModeDoubleBonusEarnedGo;
    public Text surviveModeDoubleBonusEarnedCoinsText;

    public Text logText;

    public GameObject mainMenuPanelGO;
    public GameObject levelSelectPanelGO;
    public GameObject gamePanelGO;
    public GameObject gameBackgroundGO;
    public GameObject commonPopupBackgroundOverlay; //for pause panel etc.
    public GameObject commonPopupBackgroundOverlay2; //for level completed, level failed panels etc.
    public GameObject commonPopupBackgroundOverlay3; //for rate panel, not enough money to upgrade panel etc.
    public GameObject levelCompletedPanelGO;
    public GameObject levelFailedPanelGO;
    public GameObject levelFailedTimedLevelPanelGO;
    public GameObject levelFailedSurviveModePanelGO;
    public Text levelFailedSurviveModePanelContinuesText;
    public GameObject surviveModeFinishPanelGo;

    public GameObject pausePanelGO;
    public GameObject internetConnectionRequiredPopupGO;
    public GameObject tutorialPanelGO;
    public GameObject tutorial2PanelGO;
    public GameObject timedLevelPanelGo;
    public GameObject colorizedLevelPanelGo;
    public Text timedLevelMaxTimeText;
    public GameObject notEnoughMoneyToBuyUpgradePopupGo;

    /// <summary>
    /// Show-and-hide animation of the info text, kept so a new message can kill the running one
    /// before starting its own.
    /// </summary>
    private Sequence infoTextSequence;
    public GameObject infoPanelTextGO;
    public Text infoPanelText;
    public Text levelTimeText;
    public GameObject timedLevelTextGo;

    public Button watchAVideoButton;

    public Button doubleCoinsButton;
    public GameObject doubleCoinsButtonGo;
    public GameObject doubleBonusEarnedGo;
    public Text doubleBonusEarnedCoinsText;

    /// <summary>
    /// Price of one continue, shared by the normal, timed and survive continue buttons; with fewer
    /// coins the shop opens instead.
    /// </summary>
    private const int continueCoinCost = 300;

    /// <summary>
    /// Highest level number ever completed; LevelCompleted raises it only when the current level is
    /// higher and pays the first-time bonus at that moment.
    /// </summary>
    [System.NonSerialized]
    public int levelCompleted = 0;

    public PlayState playState;

    /// <summary>
    /// Paddle widths are sprite renderer widths in world units; the bigger and smaller paddle
    /// bonuses compare the current width against paddleMaxSizeX and paddleMinSizeX before tweening.
    /// </summary>
    public const float paddleDefaultSizeX = 1.4f;
    public float paddleMaxSizeX = 2.6f;
    public float paddleMinSizeX = 0.5f;

    /// <summary>
    /// Seconds spent with at most two breakable bricks left; once it reaches
    /// lastElementTimeBeforeKill (20) Update calls KillLastElements to end a stalled level.
    /// </summary>
    private double lastElementTime;
    private const double lastElementTimeBeforeKill = 20;

    public ParticleSystem lifeIsLostParticleSystem;
    public ParticleSystem ballAppearParticleSystem;

    /// <summary>
    /// Shield flags have no timer; they stay set until the matching Deactivate method runs. The
    /// timed bonuses below pair a flag with a remaining time that Update counts down to call their
    /// Deactivate method.
    /// </summary>
    public bool isShieldBonusActive = false;
    public GameObject bottomShieldGO;
    public bool isHalfLeftShieldBonusActive = false;
    public GameObject bottomShieldHalfLeftGO;
    public bool isHalfRightShieldBonusActive = false;
    public GameObject bottomShieldHalfRightGO;

    public bool isMagnetBonusActive = false;
    private double magnetBonusRemainingTime;

    [System.NonSerialized]
    public bool isExplosiveBonusActive = false;
    private double explosiveBonusRemainingTime;
    private const double explosiveBonusTime = 10.0f;

    [System.NonSerialized]
    public bool isReverseBonusActive = false;
    private double reverseBonusRemainingTime;
    private const double reverseBonusTime = 10.0f;


    [System.NonSerialized]
    public bool isFireballBonusActive = false;
    private double fireballBonusRemainingTime;

    [System.NonSerialized]
    public bool isFasterBonusActive = false;
    private double fasterBonusRemainingTime;
    private const double fasterBonusTime = 15.0f;
    [System.NonSerialized]
    public bool isSlowerBonusActive = false;
    private double slowerBonusRemainingTime;
    private const double slowerBonusTime = 15.0f;
    [System.NonSerialized]
    public bool isBiggerBallBonusActive = false;
    private double biggerBallBonusRemainingTime;
    private const double biggerBallBonusTime = 15.0f;

    public GameObject rocketPrefabGO;

    public bool isRocketBonusActive = false;
    private double rocketBonusRemainingTime;
    /// <summary>
    /// Time.time at which the next pair of rockets may fire; with rocketBonusShootTime at 0.4 s, a
    /// 2 s rocket bonus fires about five pairs.
    /// </summary>
    private float rocketBonusNextShootTime = 0;
    private const float rocketBonusShootTime = 0.4f;

    public bool isGiftDroppedAtCurrentLevel = false;

    [System.NonSerialized]
    private int fallingElementDropPercentageHigh = 15;
    private int fallingElementDropPercentageMedium = 10;
    private int fallingElementDropPercentageLow = 5;

    public GameObject gameBackgroundsContainerGo;
    public GameObject gameBackground1Go;
    public GameObject gameBackground2Go;
    public GameObject gameBackground3Go;
    public GameObject gameBackground4Go;
    public GameObject gameBackground5Go;

    // SURVIVE GAME MODE
    public List<FallingElement.FallingElementType> activeFallingElements = new List<FallingElement.FallingElementType>();
    public int maxActiveFallingElements = 2;
    /// <summary>
    /// Continues left in a survive run; StartLevel resets it to 5, each coin or ad continue takes
    /// one, and SurviveModeFailed offers the continue panel only while at least one remains.
    /// </summary>
    private int surviveModeContinuesRemainingCount = 5;
    /// <summary>
    /// Best survive results; loaded and saved with the game and raised by SurviveModeFinishButton
    /// when a run beats them.
    /// </summary>
    private int surviveModeRecordBricksDestroyed = 0;
    private int surviveModeRecordTime = 0;
    /// <summary>
    /// Seconds since the last speed step; every 40 s (surviveGameModeMoveSpeedIncreasingTime) the
    /// drift speed grows by 0.03 units per second and this counter restarts at zero.
    /// </summary>
    private float surviveGameModeSpeedTime = 0;
    /// <summary>
    /// Downward drift of the brick container in units per second; StartLevel sets it to one step
    /// (0.03) and continues lower it by two steps.
    /// </summary>
    private float surviveGameModeMoveSpeed = 0;
    private float surviveGameModeMoveSpeedIncreasingTime = 40;
    private float surviveGameModeMoveSpeedIncreasingAmount = 0.03f;
    /// <summary>
    /// Duration in seconds of the catch-up tween in MoveCurrentLevelBrickContainer.
    /// </summary>
    private float surviveGameModeMoveAnimationTime = 1;
    private Vector3 currentLevelBrickContainerPositionForMove;
    /// <summary>
    /// Bricks that fell below y -4 in this run; reaching surviveGameModeMaximumMissedBricksCount
    /// (10) ends the run, and a continue sets it back to 5.
    /// </summary>
    private int surviveGameModeMissedBricksCount = 0;
    private int surviveGameModeMaximumMissedBricksCount = 10;
    private int surviveGameModeDestroyedBricksCount = 0;
    /// <summary>
    /// True while a DOTween move of the container runs; Update skips the constant drift meanwhile,
    /// and MoveCurrentLevelBrickContainer refuses to start a second tween.
    /// </summary>
    private bool surviveGameModeIsMovingByTween = false;

    /// <summary>
    /// Best result per level number; HandleLevelStats fills it, GetSumScore adds it up and SaveGame
    /// stores it.
    /// </summary>
    public Dictionary<int, LevelStat> levelStats = new Dictionary<int, LevelStat>();
    /// <summary>
    /// Level number the dev unlock writes into levelCompleted.
    /// </summary>
    [System.NonSerialized]
    public int maximumPlayableLevel = 54;

    //DEV
    [System.NonSerialized]
    public bool devModeActivated = false;
    /// <summary>
    /// Taps counted toward dev mode by DEVActivateClick.
    /// </summary>
    private int devModeActivateCount = 0;
    public GameObject devModeKillAllButtonGo;

    /// <summary>
    /// Passes on upgradeManager's drop percentage truncated to a whole number.
    /// </summary>
    public int GetfallingElementDropPercentage()
    {
        return (int)upgradeManager.GetfallingElementDropPercentage();
    }

    /// <summary>
    /// Per-frame driver. Bonus timers are counted down first and do not look at playState; the
    /// survive drift, the level clocks and the stall timer run only while PLAYING.
    /// </summary>
    private void Update()
    {
        if (isReverseBonusActive)
        {
            reverseBonusRemainingTime -= Time.deltaTime;
            if (reverseBonusRemainingTime <= 0)
            {
                DeactivateReverseBonus();
            }
        }
        if (isMagnetBonusActive)
        {
            magnetBonusRemainingTime -= Time.deltaTime;
            if (magnetBonusRemainingTime <= 0)
            {
                DeactivateMagnetBonus();
            }
        }
        if (isFireballBonusActive)
        {
            fireballBonusRemainingTime -= Time.deltaTime;
            if (fireballBonusRemainingTime <= 0)
            {
                DeactivateFireballBonus();
            }
        }
        if (isExplosiveBonusActive)
        {
            explosiveBonusRemainingTime -= Time.deltaTime;
            if (explosiveBonusRemainingTime <= 0)
            {
                DeactivateExplosiveBonus();
            }
        }
        if (isFasterBonusActive)
        {
            fasterBonusRemainingTime -= Time.deltaTime;
            if (fasterBonusRemainingTime <= 0)
            {
                DeactivateFasterBonus();
            }
        }
        if (isBiggerBallBonusActive)
        {
            biggerBallBonusRemainingTime -= Time.deltaTime;
            if (biggerBallBonusRemainingTime <= 0)
            {
                DeactivateBiggerBallBonus();
            }
        }
        if (isSlowerBonusActive)
        {
            slowerBonusRemainingTime -= Time.deltaTime;
            if (slowerBonusRemainingTime <= 0)
            {
                DeactivateSlowerBonus();
            }
        }
        if (isRocketBonusActive)
        {
            rocketBonusRemainingTime -= Time.deltaTime;
            if (rocketBonusRemainingTime <= 0)
            {
                DeactivateRocketBonus();
            }
            // When the bonus starts after a pause in firing, rocketBonusNextShootTime lies in the
            // past, so the first pair launches at once and the next follows 0.4 s later.
            if (rocketBonusNextShootTime <= Time.time)
            {
                rocketBonusNextShootTime = Time.time + rocketBonusShootTime;
                LaunchRocket();
            }
        }

        if (playState == PlayState.PLAYING)
        {
            if (currentLevelData.isSurviveGameMode)
            {
                // A running tween controls the container's position, so the constant drift is left
                // out until it completes and the two moves do not overlap.
                if (!surviveGameModeIsMovingByTween)
                {
                    // Drift scales with frame time: at speed 0.03 and 60 frames per second the
                    // container sinks 0.0005 units per frame.
                    currentLevelBrickContainer.position -= new Vector3(0, surviveGameModeMoveSpeed, 0) * Time.deltaTime;
                }

                surviveGameModeSpeedTime += Time.deltaTime;
                if (surviveGameModeSpeedTime >= surviveGameModeMoveSpeedIncreasingTime)
                {
                    surviveGameModeSpeedTime = 0;
                    surviveGameModeMoveSpeed += surviveGameModeMoveSpeedIncreasingAmount;

                    UpdateSurviveModeBricksText();
                }
                // Shows how close the next speed step is; 30 of 40 seconds fills the bar to 0.75.
                surviveModeNextMoveProgressBarImage.fillAmount = surviveGameModeSpeedTime / surviveGameModeMoveSpeedIncreasingTime;

                // Every child is checked each frame: anything above y 5 stays hidden until it
                // scrolls into view.
                foreach (Transform b in currentLevelBrickContainer)
                {
                    if (b.transform.position.y > 5.0f)
                    {
                        b.gameObject.SetActive(false);
                    }
                    else
                    {
                        b.gameObject.SetActive(true);
                    }
                    // A brick below y -4 adds one to the missed count and is removed with
                    // AutoKill; the text is refreshed at once.
                    if (b.transform.position.y < -4.0f)
                    {
                        surviveGameModeMissedBricksCount++;
                        if (b.GetComponent<Brick>())
                        {
                            b.GetComponent<Brick>().AutoKill();
                        }
                        UpdateSurviveModeBricksText();
                        // Reaching the limit breaks out of the scan so SurviveModeFailed runs only
                        // once in this frame.
                        if (surviveGameModeMissedBricksCount >= surviveGameModeMaximumMissedBricksCount)
                        {
                            playState = PlayState.GAME_OVER;
                            SurviveModeFailed();
                            break;
                        }
                    }
                }
            }

            // Timed levels count levelTime up for records and levelTimeForCountdown down for
            // failure; outside PLAYING neither moves.
            if (currentLevelData.isTimedLevel)
            {
                levelTime += Time.deltaTime;
                levelTimeForCountdown -= Time.deltaTime;
                if (levelTimeForCountdown <= 0)
                {
                    LevelFailedTimedLevel();
                }
            }
            else
            {
                levelTime += Time.deltaTime;
            }
            // With at most two breakable bricks left, for example 28 of 30 killed, the stall timer
            // starts adding up; only StartLevel resets it to zero.
            if (currentLevelBrickCount - 2 <= currentLevelKilledBrickCount)
            {
                lastElementTime += Time.deltaTime;
            }
            if (lastElementTime >= lastElementTimeBeforeKill)
            {
                KillLastElements();
            }
        }
    }

    /// <summary>
    /// Keeps one manager: if another already exists, its GameObject is destroyed immediately and
    /// this one takes its place. LoadGame runs here, before any Start, so coins, stats and the
    /// sub-managers' saved data are in place before menus read them; the sub-manager references
    /// must already be assigned.
    /// </summary>
    void Awake()
    {
        //Check if instance already exists
        if (instance == null)
        {
            //if not, set instance to this
            instance = this;
        }
        //If instance already exists and it's not this:
        else
        {
            //Then destroy the old one and take its place, so there is only ever one instance of a GameManager.
            DestroyImmediate(instance.gameObject);
            instance = this;
        }
        LoadGame();
    }

    public void LogText(string text)
    {
        return;
    }

    void Start()
    {
        // Balls never bounce off each other, since collisions between two objects on BallLayer are
        // switched off for the whole 2D physics scene.
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("BallLayer"), LayerMask.NameToLayer("BallLayer"), true);

        playState = PlayState.NOT_IN_GAME;
    }

    /// <summary>
    /// Tweens the container down by _moveAmount over surviveGameModeMoveAnimationTime with an ease
    /// in and out. A call made while a tween runs is dropped, not queued, and the flag is cleared
    /// in the tween's completion callback.
    /// </summary>
    void MoveCurrentLevelBrickContainer(float _moveAmount = 0.1f)
    {
        if(surviveGameModeIsMovingByTween)
        {
            return;
        }
        surviveGameModeIsMovingByTween = true;
        currentLevelBrickContainer.DOMoveY(currentLevelBrickContainer.position.y - _moveAmount, surviveGameModeMoveAnimationTime).SetEase(Ease.InOutQuad).OnComplete(() =>
        {
            surviveGameModeIsMovingByTween = false;
        });
    }

    /// <summary>
    /// Resets all per-level state and builds the level described by levelData, ending in STARTING
    /// with one ball held on the paddle. Invokes are cancelled first so a pending LevelCompleted,
    /// LevelFailed or ball respawn from the previous attempt cannot fire into the new one.
    /// </summary>
    public void StartLevel (LevelData levelData)
    {
        CancelInvokes ();
        currentLevelData = levelData;

        AnalyticsEvent.LevelStart(currentLevelData.level);

        bonusManager.hiddenOpenButtonGo.SetActive(true);
        bonusManager.isBonusPanelOpen = false;
        bonusManager.inGameBonusGameAreaOverlayGo.SetActive(false);
        bonusManager.bonusOpenContainerGo.SetActive(false);

        butterflyManager.StartLevel();

        levelCompletedPanelGO.SetActive(false);
        levelFailedPanelGO.SetActive(false);

        // Destroy takes effect at the end of the frame, so the old clone is still a child of
        // brickContainer when the template loop below hides it too.
        if (currentLevelBrickContainer != null)
        {
            Destroy(currentLevelBrickContainer.gameObject);
        }
        // Removes the old paddle, released balls and other live objects parented under
        // activeElementsContainer.
        foreach (Transform a in activeElementsContainer.transform)
        {
            Destroy(a.gameObject);
        }

        foreach (Transform g in gameBackgroundsContainerGo.transform)
        {
            g.gameObject.SetActive(false);
        }

        // Background values 1 to 5 select the matching object; any other value falls back to the
        // first background.
        if (currentLevelData.background == 1)
        {
            gameBackground1Go.SetActive(true);
        }
        else if (currentLevelData.background == 2)
        {
            gameBackground2Go.SetActive(true);
        }
        else if (currentLevelData.background == 3)
        {
            gameBackground3Go.SetActive(true);
        }
        else if (currentLevelData.background == 4)
        {
            gameBackground4Go.SetActive(true);
        }
        else if (currentLevelData.background == 5)
        {
            gameBackground5Go.SetActive(true);
        }
        else
        {
            gameBackground1Go.SetActive(true);
        }


        // Flags are cleared without calling their Deactivate methods, because the paddle and
        // released balls that carried those effects are destroyed above.
        isReverseBonusActive = false;
        isFasterBonusActive = false;
        isSlowerBonusActive = false;
        isMagnetBonusActive = false;
        bottomShieldGO.SetActive(false);
        bottomShieldHalfLeftGO.SetActive(false);
        bottomShieldHalfRightGO.SetActive(false);
        isShieldBonusActive = isHalfLeftShieldBonusActive = isHalfRightShieldBonusActive = false;
        isRocketBonusActive = isFireballBonusActive = isExplosiveBonusActive = isBiggerBallBonusActive = false;

        // Emptied because its objects are being destroyed.
        activeBalls.Clear();

        lifes = startingLifes;
        levelTime = 0;
        if (currentLevelData.isTimedLevel)
        {
            levelTimeForCountdown = currentLevelData.timedLevelTime;
        }
        if (currentLevelData.isTimedLevel)
        {
            // A countdown is drawn in yellow and an ordinary count-up clock in white.
            levelTimeText.color = new Color32(255, 255, 0, 255);
        }
        else
        {
            levelTimeText.color = new Color32(255, 255, 255, 255);
        }
        surviveGameModeSpeedTime = 0.0f;
        // Survive speed restarts at one step, which UpdateSurviveModeBricksText shows as "Speed:
        // 1".
        surviveGameModeMoveSpeed = surviveGameModeMoveSpeedIncreasingAmount;
        surviveModeNextMoveProgressBarImage.fillAmount = 0.0f;
        surviveModeContinuesRemainingCount = 5;
        surviveGameModeMissedBricksCount = 0;
        surviveGameModeDestroyedBricksCount = 0;

        // Survive mode swaps the life icons and level label for the missed, speed and
        // destroyed-brick counters.
        if(currentLevelData.isSurviveGameMode)
        {
            lifeContainerGo.SetActive(false);
            surviveModeNextMoveProgressContainerGo.SetActive(true);
            touchPanelRow1Text.gameObject.SetActive(false);
            missedBricksCountText.gameObject.SetActive(true);
            surviveModeSpeedText.gameObject.SetActive(true);
            destroyedBricksCountText.gameObject.SetActive(true);
            destroyedBricksCountRecordText.gameObject.SetActive(true);
            UpdateSurviveModeBricksText();
        } else
        {
            lifeContainerGo.SetActive(true);
            surviveModeNextMoveProgressContainerGo.SetActive(false);
            touchPanelRow1Text.gameObject.SetActive(true);
            missedBricksCountText.gameObject.SetActive(false);
            surviveModeSpeedText.gameObject.SetActive(false);
            destroyedBricksCountText.gameObject.SetActive(false);
            destroyedBricksCountRecordText.gameObject.SetActive(false);
        }

        UpdateLifesText();
        UpdateCoinsText();
        touchPanelRow1Text.text = "Level " + currentLevelData.level;
        touchPanelRow2Text.text = "Tap here to release the ball";
        catchedCoinsAtCurrentLevel = 0;
        UpdateCatchedCoinsText();

        //instantiate new level and remove the last one
        foreach (Transform a in brickContainer.transform)
        {
            // Every level template sits under brickContainer. All are hidden, and the one named
            // "Level" plus the level number is cloned and activated, so the template itself is
            // never played and can be cloned again on restart.
            a.gameObject.SetActive(false);
        }
        currentLevelBrickContainer = Instantiate(brickContainer.transform.Find("Level" + currentLevelData.level), brickContainer.transform);
        currentLevelBrickContainer.gameObject.SetActive(true);
        currentLevelColorChangingBrickGoodCount = 0;
        currentLevelColorChangingBrickCount = 0;
        // Only breakable bricks count toward completion; unbreakable ones stay in place without
        // blocking it.
        int tempBrickCount = 0;
        float addY = 0;
        foreach (Transform a in currentLevelBrickContainer)
        {
            if (a.GetComponent<Brick>() && a.GetComponent<Brick>().isBreakable)
            {
                tempBrickCount++;
            }
            // Outside survive mode each brick gets an offset that grows by 0.01 per child in
            // hierarchy order, so the fourth child gets 0.03.
            if(!currentLevelData.isSurviveGameMode && a.GetComponent<Brick>())
            {
                a.GetComponent<Brick>().StartLevel(addY);
            }
            if (a.GetComponent<Brick>() && a.GetComponent<Brick>().isColorChanging)
            {
                currentLevelColorChangingBrickCount++;
            }
            addY += 0.01f;
        }
        // Set after the loop so completion checks always compare against the finished count.
        currentLevelBrickCount = tempBrickCount;

        currentLevelKilledBrickCount = 0;
        currentLevelKilledBricksWithoutMultiballBonus = 0;
        lastElementTime = 0;

        activeFallingElements.Clear();

        

        isGiftDroppedAtCurrentLevel = false;

        catchedGiftsAtCurrentLevel = 0;
        UpdateCatchedGiftsText();

        paddleGO = Instantiate(paddlePrefabGO, activeElementsContainer.transform);
        // Tweens the paddle sprite width from its prefab width to the upgraded starting width over
        // 0.8 s, keeping the height.
        DOTween.To(() => paddleGO.GetComponent<SpriteRenderer>().size, x => paddleGO.GetComponent<SpriteRenderer>().size = x, new Vector2(upgradeManager.GetPaddleStartingSize(), paddleGO.GetComponent<SpriteRenderer>().size.y), 0.8f).SetEase(Ease.Linear);

        AudioManager.instance.BallSpawn();
        // The first ball is a child of the paddle, 0.31 units above it, and follows it until
        // ReleaseBall.
        SpawnNewBall(paddleGO.transform, new Vector3(0, 0.31f, 0));

        // The clock label refreshes twice a second instead of every frame; CancelInvokes stops
        // this repeat.
        InvokeRepeating("UpdateLevelTimeText", 0, 0.5f);

        playState = PlayState.STARTING;

        // The tutorial opens on level 1 until CloseTutorialPanel marks it as shown.
        if (currentLevelData.level == 1 && !isTutorialShowed)
        {
            OpenTutorialPanel();
        }

        // Boss levels ask bossManager to spawn the boss with the element count from the level
        // data.
        if (currentLevelData.isBossLevel)
        {
            bossManager.SpawnBoss(currentLevelData.bossElementCount);
        }

        // Timed and colour changing levels explain their rule in a popup over the second overlay
        // at start.
        if (currentLevelData.isTimedLevel)
        {
            timedLevelMaxTimeText.text = "You need to break all elements in " + currentLevelData.timedLevelTime + " seconds to complete the level!";
            timedLevelTextGo.SetActive(true);
            ShowTransformWithAnimation(timedLevelPanelGo, 2);
        }
        else
        {
            timedLevelTextGo.SetActive(false);
        }

        if (currentLevelData.isColorChangingLevel)
        {
            ShowTransformWithAnimation(colorizedLevelPanelGo, 2);
        }
    }

    /// <summary>
    /// Called when a colour changing brick turns bad; the good count never drops below zero. It is
    /// ignored after completion so changes during the finishing delay leave the count alone.
    /// </summary>
    public void BrickColorChangedToBad()
    {
        if (playState == PlayState.LEVEL_COMPLETED)
            return;

        currentLevelColorChangingBrickGoodCount--;
        if (currentLevelColorChangingBrickGoodCount < 0)
        {
            currentLevelColorChangingBrickGoodCount = 0;
        }
    }

    /// <summary>
    /// Called when a brick turns good. With 6 colour changing bricks, the sixth good one tells the
    /// balls, sets LEVEL_COMPLETED and shows the result 1 s later; the early return stops a second
    /// completion.
    /// </summary>
    public void BrickColorChangedToGood()
    {
        if (playState == PlayState.LEVEL_COMPLETED)
            return;

        currentLevelColorChangingBrickGoodCount++;
        if (currentLevelColorChangingBrickGoodCount >= currentLevelColorChangingBrickCount)
        {
            SetBallsToLevelCompleted();
            playState = PlayState.LEVEL_COMPLETED;
            Invoke("LevelCompleted", 1.0f);
        }
    }

    /// <summary>
    /// Notifies every ball through Ball.LevelCompleted while they still exist; LevelCompleted
    /// destroys them afterwards.
    /// </summary>
    private void SetBallsToLevelCompleted()
    {
        foreach (GameObject a in activeBalls)
        {
            a.GetComponent<Ball>().LevelCompleted();
        }
    }

    /// <summary>
    /// Ends a stalled level by running AutoKill on every brick except the big boss, unbreakable
    /// ones included since only isBigBoss is checked. Colour changing and survive levels are left
    /// alone.
    /// </summary>
    public void KillLastElements()
    {
        if (currentLevelData.isColorChangingLevel)
        {
            return;
        }
        if (currentLevelData.isSurviveGameMode)
        {
            return;
        }
        foreach (Transform a in currentLevelBrickContainer)
        {
            if (a.GetComponent<Brick>() && !a.GetComponent<Brick>().isBigBoss)
            {
                a.GetComponent<Brick>().AutoKill();
            }
        }
    }

    public void UpdateSurviveModeContinuesRemainingText()
    {
        levelFailedSurviveModePanelContinuesText.text = "Continues remaining: " + surviveModeContinuesRemainingCount;
    }
    /// <summary>
    /// Speed is shown in steps: 0.09 divided by the 0.03 step gives "Speed: 3".
    /// </summary>
    public void UpdateSurviveModeBricksText()
    {
        missedBricksCountText.text = "" + surviveGameModeMissedBricksCount + "/" + surviveGameModeMaximumMissedBricksCount;
        surviveModeSpeedText.text = "Speed: " + (surviveGameModeMoveSpeed / surviveGameModeMoveSpeedIncreasingAmount).ToString("0");
        destroyedBricksCountText.text = "Destroyed bricks: " + surviveGameModeDestroyedBricksCount;
        destroyedBricksCountRecordText.text = "Record: " + surviveModeRecordBricksDestroyed;
    }

    /// <summary>
    /// Formats two-digit minutes and seconds; hours are dropped, so 3725 s shows "02:05". Timed
    /// levels show the time left, others the time played.
    /// </summary>
    public void UpdateLevelTimeText()
    {
        if (currentLevelData.isTimedLevel)
        {
            TimeSpan time = TimeSpan.FromSeconds(levelTimeForCountdown);
            levelTimeText.text = string.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
        }
        else
        {
            TimeSpan time = TimeSpan.FromSeconds(levelTime);
            levelTimeText.text = string.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
        }
    }

    /// <summary>
    /// Picks a random teleport brick with the given id, other than _teleportInGameObject; with
    /// _onlyOut only exit teleports qualify. Returns null when nothing matches. The int
    /// Random.Range excludes its upper bound, so each candidate can be picked.
    /// </summary>
    public Transform GetTeleportWithId (int _id, GameObject _teleportInGameObject, bool _onlyOut = false)
    {
        List<Transform> tempList = new List<Transform>();
        foreach (Transform t in currentLevelBrickContainer)
        {
            if(t.GetComponent<Brick>() == null)
            {
                continue;
            }
            if(t.GetComponent<Brick>().isTeleportOut || t.GetComponent<Brick>().isTeleportIn)
            {
                if (t.GetComponent<Brick>().teleportId == _id && !object.ReferenceEquals(t.gameObject, _teleportInGameObject))
                {
                    if (_onlyOut)
                    {
                        if (t.GetComponent<Brick>().isTeleportOut)
                        {
                            tempList.Add(t);
                        }
                    } else
                    {
                        tempList.Add(t);
                    }
                }
            }
        }

        if (tempList.Count() == 0)
        {
            return null;
        }
        return tempList[UnityEngine.Random.Range(0, tempList.Count())];
    }

    /// <summary>
    /// Opens every lock brick whose keyId equals _id; bricks without a Brick component are skipped.
    /// </summary>
    public void OpenLocksWithId (int _id)
    {
        foreach (Transform t in currentLevelBrickContainer)
        {
            if (t.GetComponent<Brick>() && t.GetComponent<Brick>().isLock && t.GetComponent<Brick>().keyId == _id)
            {
                t.GetComponent<Brick>().OpenLock();
            }
        }
    }

    /// <summary>
    /// Spawns every child brick tied to the mother id, passing offsets 0, 0.05, 0.10 and so on in
    /// hierarchy order.
    /// </summary>
    public void SpawnChildrensForMotherId (int _id)
    {
        float addX = 0;
        foreach (Transform t in currentLevelBrickContainer)
        {
            if (t.GetComponent<Brick>() && t.GetComponent<Brick>().isChildren && t.GetComponent<Brick>().childrenId == _id)
            {
                t.GetComponent<Brick>().SpawnChildren(addX);
                addX += 0.05f;
            }
        }
    }

    /// <summary>
    /// Counts a destroyed brick for both the level and the survive run. Dragon chances come at
    /// exactly half and exactly a quarter of the breakable count, both by integer division, at 40
    /// and 30 percent; with 21 bricks those are kills 10 and 5. Colour changing levels never
    /// complete here; BrickColorChangedToGood ends them.
    /// </summary>
    public void BrickKilled ()
    {
        currentLevelKilledBrickCount++;
        surviveGameModeDestroyedBricksCount++;

        UpdateSurviveModeBricksText();

        if (currentLevelKilledBrickCount == Mathf.FloorToInt(currentLevelBrickCount / 2))
        {
            if (UnityEngine.Random.Range(0, 100) < 40)
            {
                dragonManager.SpawnDragon();
            }
        }
        if (currentLevelKilledBrickCount == Mathf.FloorToInt(currentLevelBrickCount / 4))
        {
            if (UnityEngine.Random.Range(0, 100) < 30)
            {
                dragonManager.SpawnDragon();
            }
        }

        if (currentLevelData.isColorChangingLevel)
        {
        }
        else if (currentLevelData.isSurviveGameMode)
        {
            //Check if Survive Mode can move container to top
            float topMostElementY = 100;
            // topMostElementY starts at 100 and keeps the smallest y among bricks not yet
            // destroyed, which is the lowest brick in the container.
            float comparedY = 3.0f;
            foreach (Transform b in currentLevelBrickContainer)
            {
                if (b.GetComponent<Brick>())
                {
                    if (b.GetComponent<Brick>().isDestroyed)
                    {
                        continue;
                    }
                    if (b.transform.position.y < topMostElementY)
                    {
                        topMostElementY = b.transform.position.y;
                    }
                }
            }
            // If even that lowest brick is above y 3, the container is tweened down so it lands at
            // 3; a lowest brick at 4.2 gives a move of 1.2.
            if (topMostElementY > comparedY)
            {
                MoveCurrentLevelBrickContainer(topMostElementY - comparedY);
            }

            // A cleared survive run skips the one-second delay and goes straight to the finish
            // panel.
            if (currentLevelKilledBrickCount >= currentLevelBrickCount)
            {
                playState = PlayState.LEVEL_COMPLETED;
                SetBallsToLevelCompleted();
                SurviveModeFinishButton();
            }
        }
        else
        {
            // Normal and timed levels wait 1 s before showing the result; LEVEL_COMPLETED
            // meanwhile blocks life loss and ball release.
            if (currentLevelKilledBrickCount >= currentLevelBrickCount)
            {
                playState = PlayState.LEVEL_COMPLETED;
                SetBallsToLevelCompleted();
                Invoke("LevelCompleted", 1.0f);
            }
        }
    }

    /// <summary>
    /// Shows the result of a normal or timed level and pays for it. Coins are a random 4 to 9, plus
    /// 25 and half the level number on a first completion, plus coins caught; level 7 for the first
    /// time with a roll of 6 and 12 caught pays 6 + 28 + 12 = 46. Stats and total score are
    /// updated, then the game is saved.
    /// </summary>
    void LevelCompleted ()
    {
        pausePanelGO.SetActive(false);
        commonPopupBackgroundOverlay.SetActive(false);
        bonusManager.isBonusPanelOpen = false;
        bonusManager.inGameBonusGameAreaOverlayGo.SetActive(false);
        bonusManager.bonusOpenContainerGo.SetActive(false);

        AudioManager.instance.Win();
        AnalyticsEvent.LevelComplete(currentLevelData.level);

        // Balls and live objects are destroyed so nothing keeps hitting bricks or dropping items
        // behind the result panel.
        foreach (GameObject a in activeBalls)
        {
            Destroy(a);
        }
        activeBalls.Clear ();

        foreach (Transform a in activeElementsContainer.transform)
        {
            Destroy(a.gameObject);
        }

        // Resets the double-coins offer for this result.
        doubleBonusEarnedGo.SetActive(false);
        doubleCoinsButtonGo.SetActive(true);

        int coinsAtCompleted = UnityEngine.Random.Range(4, 10);
        int coinsAtFirstTimeCompleted = 0;

        // levelCompleted only goes up, so replaying an earlier level pays no first-time bonus.
        if (levelCompleted < currentLevelData.level)
        {
            levelCompleted = currentLevelData.level;
            coinsAtFirstTimeCompleted = 25 + (currentLevelData.level / 2);
        }

        earnedCoinsAtCurrentLevel = coinsAtCompleted + coinsAtFirstTimeCompleted + catchedCoinsAtCurrentLevel;
        coins += earnedCoinsAtCurrentLevel;
        UpdateCoinsText();

        TimeSpan time = TimeSpan.FromSeconds(levelTime);

        levelCompletedLevelText.text = "Level " + currentLevelData.level;
        levelCompletedTimeText.text = string.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
        levelCompletedCoinsCompletedText.text = coinsAtCompleted.ToString();
        levelCompletedCoinsFirstTimeText.text = coinsAtFirstTimeCompleted.ToString();
        levelCompletedCoinsCatchedText.text = catchedCoinsAtCurrentLevel.ToString();
        levelCompletedCoinsText.text = earnedCoinsAtCurrentLevel.ToString();
        levelCompletedGiftsText.text = catchedGiftsAtCurrentLevel.ToString();

        //Add the gifts that are earned but not opened yet
        notOpenedGifts += catchedGiftsAtCurrentLevel;

        int stars = GetEarnedStars();

        // Stars pop in with an OutBack scale; for three stars they start at 0.4, 0.6 and 0.8 s,
        // for fewer stars they start almost at once.
        if (stars == 3)
        {
            levelCompletedStar1.transform.localScale = Vector3.zero;
            levelCompletedStar1.SetActive(true);
            levelCompletedStar1.transform.DOScale(1, 0.3f).SetDelay(0.4f).SetEase(Ease.OutBack);
            levelCompletedStar2.transform.localScale = Vector3.zero;
            levelCompletedStar2.SetActive(true);
            levelCompletedStar2.transform.DOScale(1, 0.3f).SetDelay(0.6f).SetEase(Ease.OutBack);
            levelCompletedStar3.transform.localScale = Vector3.zero;
            levelCompletedStar3.SetActive(true);
            levelCompletedStar3.transform.DOScale(1, 0.3f).SetDelay(0.8f).SetEase(Ease.OutBack);
        }
        else if (stars == 2)
        {
            levelCompletedStar1.transform.localScale = Vector3.zero;
            levelCompletedStar1.SetActive(true);
            levelCompletedStar1.transform.DOScale(1, 0.3f).SetEase(Ease.OutBack);
            levelCompletedStar2.transform.localScale = Vector3.zero;
            levelCompletedStar2.SetActive(true);
            levelCompletedStar2.transform.DOScale(1, 0.3f).SetDelay(0.1f).SetEase(Ease.OutBack);
            levelCompletedStar3.SetActive(false);
        }
        else if (stars == 1)
        {
            levelCompletedStar1.transform.localScale = Vector3.zero;
            levelCompletedStar1.SetActive(true);
            levelCompletedStar1.transform.DOScale(1, 0.3f).SetEase(Ease.OutBack);
            levelCompletedStar2.SetActive(false);
            levelCompletedStar3.SetActive(false);
        }
        else
        {
            levelCompletedStar1.SetActive(false);
            levelCompletedStar2.SetActive(false);
            levelCompletedStar3.SetActive(false);
        }

        // Stats use whole seconds, so 47.8 s is stored as 47.
        HandleLevelStats(stars, (int)levelTime);

        // Posts the sum of all level scores together with the highest completed level through
        // googlePlayManager.
        googlePlayManager.PostScore(GetSumScore(), levelCompleted);

        ShowTransformWithAnimation(levelCompletedPanelGO);
        SaveGame();
    }

    /// <summary>
    /// Stars from lives left: 2 or more gives 3, 1 gives 2, anything else 1. Levels start with 2
    /// lives, so losing no ball earns 3 stars.
    /// </summary>
    private int GetEarnedStars()
    {
        if (lifes >= 2)
        {
            return 3;
        }
        else if (lifes == 1)
        {
            return 2;
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// Scores this run and merges it into levelStats. For a level played before, the record markers
    /// compare against the stored entry, then its best time keeps the smaller value and its stars
    /// the larger, updated field by field. A first completion stores the new stat and shows no
    /// record markers.
    /// </summary>
    private void HandleLevelStats(int _stars, int _time)
    {
        levelCompletedScoreNewRecordGo.SetActive(false);
        levelCompletedTimeNewRecordGo.SetActive(false);

        LevelStat tempLevelStat = new LevelStat();
        tempLevelStat.time = _time;
        tempLevelStat.stars = _stars;
        tempLevelStat.isTimedLevel = currentLevelData.isTimedLevel;
        int currentLevelScore = GetScore(tempLevelStat);
        levelCompletedScoreText.text = currentLevelScore.ToString();

        if (levelStats.ContainsKey(currentLevelData.level))
        {
            // The previous score is recomputed from the stored best time and best stars, which may
            // come from different runs.
            int previousScore = GetScore(levelStats[currentLevelData.level]);
            if (previousScore < currentLevelScore)
            {
                levelCompletedScoreNewRecordGo.SetActive(true);
            }

            int previousTimeRecord = levelStats[currentLevelData.level].time;
            if (previousTimeRecord > _time)
            {
                levelCompletedTimeNewRecordGo.SetActive(true);
            }
            
            //Handle time for successive replays
            if (levelStats[currentLevelData.level].time > _time)
            {
                levelStats[currentLevelData.level].time = _time;
            }

            //Handle stars for successive replays
            if (levelStats[currentLevelData.level].stars < _stars)
            {
                levelStats[currentLevelData.level].stars = _stars;
            }
        }
        else
        {
            levelStats.Add(currentLevelData.level, tempLevelStat);
        }
    }

    /// <summary>
    /// Score for one level stat. Normal levels: 12 times (400 / time) by integer division plus 20
    /// per star, so 50 s with 3 stars gives 96 + 60 = 156, and any time over 400 s leaves only the
    /// star points. Timed levels: up to 90 s, 12 times (time / 4) plus star points, so 40 s gives
    /// 120 + 60 = 180; above 90 s it is 300 plus star points.
    /// </summary>
    public int GetScore(LevelStat _levelStat)
    {
        // A time of zero or less is raised to 1 before dividing, and the change is written into
        // the LevelStat passed in.
        if(_levelStat.time <= 0)
        {
            _levelStat.time = 1;
        }
        if (_levelStat.isTimedLevel)
        {
            if(_levelStat.time > 90)
            {
                return 300 + _levelStat.stars * 20;
            } else
            {
                return 12 * (_levelStat.time / 4) + _levelStat.stars * 20;
            }
        }
        return 12 * (400 / _levelStat.time) + _levelStat.stars * 20;
    }

    public int GetSumScore()
    {
        int sum = 0;
        foreach(var kvp in levelStats)
        {
            sum += GetScore(kvp.Value);
        }
        return sum;
    }

    /// <summary>
    /// Instantiates a ball under parent keeping its world position, then sets its local position,
    /// plays the appear particles where it stands and adds it to activeBalls. isMoving starts the
    /// ball at once, which the multiball copies use.
    /// </summary>
    public void SpawnNewBall (Transform parent, Vector3 _position, bool isMoving = false)
    {
        GameObject tempGO = Instantiate(ballPrefabGO, parent, true);
        tempGO.transform.localPosition = _position;
        if(isMoving)
            tempGO.GetComponent<Ball>().SetMoving();
        ballAppearParticleSystem.gameObject.transform.position = tempGO.transform.position;
        ballAppearParticleSystem.Play(true);
        activeBalls.Add(tempGO);
    }

    /// <summary>
    /// Releases only the first ball still held, so one tap launches one ball; reparenting it to
    /// activeElementsContainer stops it following the paddle. Ignored after completion; otherwise
    /// the state becomes PLAYING.
    /// </summary>
    public void ReleaseBall (Vector2 localCursor)
    {
        if(playState == PlayState.LEVEL_COMPLETED)
        {
            return;
        }
        bonusManager.CloseBonusContainer();
        butterflyManager.ReleaseBall();
        touchPanelRow2Text.text = "Paddle control";
        playState = PlayState.PLAYING;
        
        foreach (GameObject a in activeBalls)
        {
            if (!a.GetComponent<Ball>().isReleased)
            {
                a.transform.SetParent(activeElementsContainer.transform);
                a.GetComponent<Ball>().ReleaseBall(localCursor);
                break;
            }
        }
    }

    /// <summary>
    /// The ball leaves activeBalls before its 0.5 s shrink, so the count is already correct; a life
    /// is lost only when no ball remains.
    /// </summary>
    public void BallIsOutOfPlay (GameObject ball)
    {
        activeBalls.Remove (ball);
        ball.transform.DOScale(0, 0.5f).OnComplete(() =>
        {
            Destroy(ball);
        });

        if (activeBalls.Count <= 0)
        {
            LifeLost ();
        }
    }

    /// <summary>
    /// In survive mode no life is taken and a ball respawns after 1.5 s. Otherwise one life goes:
    /// at zero LevelFailed runs 1.5 s later, else the state becomes BALL_LOST and a new ball
    /// appears 1.5 s later. Ignored once the level is complete.
    /// </summary>
    public void LifeLost()
    {
        if(playState == PlayState.LEVEL_COMPLETED)
        {
            return;
        }

        if(currentLevelData.isSurviveGameMode)
        {
            lifeIsLostParticleSystem.Play(true);
            Invoke("SpawnNewBallAfterLifeIsLost", 1.5f);
            return;
        }
        lifeIsLostParticleSystem.Play(true);
        lifes--;
        UpdateLifesText();
        AudioManager.instance.BallLost();
        if (lifes <= 0)
        {
            Invoke("LevelFailed", 1.5f);
        } else
        {
            playState = PlayState.BALL_LOST;
            Invoke("SpawnNewBallAfterLifeIsLost", 1.5f);
        }
    }

    /// <summary>
    /// Clears the fireball, explosive, slower, faster and rocket flags; magnet and reverse keep
    /// running on their own timers. The new ball waits on the paddle for the next release.
    /// </summary>
    private void SpawnNewBallAfterLifeIsLost()
    {
        isFireballBonusActive = false;
        isExplosiveBonusActive = false;
        isSlowerBonusActive = false;
        isFasterBonusActive = false;
        isRocketBonusActive = false;
        AudioManager.instance.BallSpawn();
        SpawnNewBall(paddleGO.transform, new Vector3(0, 0.31f, 0));
    }

    public void UpdateCoinsText ()
    {
        coinsText.text = coins.ToString();
    }

    /// <summary>
    /// Shows one icon per life from 0 to 3; a value above 3 leaves the icons as they are.
    /// </summary>
    public void UpdateLifesText()
    {
        if (lifes <= 0)
        {
            life1GO.SetActive(false);
            life2GO.SetActive(false);
            life3GO.SetActive(false);
        }
        else if (lifes == 1)
        {
            life1GO.SetActive(true);
            life2GO.SetActive(false);
            life3GO.SetActive(false);
        }
        else if (lifes == 2)
        {
            life1GO.SetActive(true);
            life2GO.SetActive(true);
            life3GO.SetActive(false);
        }
        else if (lifes == 3)
        {
            life1GO.SetActive(true);
            life2GO.SetActive(true);
            life3GO.SetActive(true);
        }
    }

    /// <summary>
    /// Reached from Update when too many bricks were missed. With continues left it shows the
    /// continue panel, otherwise it finishes the run at once.
    /// </summary>
    void SurviveModeFailed()
    {
        pausePanelGO.SetActive(false);
        commonPopupBackgroundOverlay.SetActive(false);
        bonusManager.isBonusPanelOpen = false;
        bonusManager.inGameBonusGameAreaOverlayGo.SetActive(false);
        bonusManager.bonusOpenContainerGo.SetActive(false);
        AudioManager.instance.Lose();
        playState = PlayState.GAME_OVER;
        UpdateSurviveModeContinuesRemainingText();
        if (surviveModeContinuesRemainingCount >= 1)
        {
            ShowTransformWithAnimation(levelFailedSurviveModePanelGO);
        } else
        {
            SurviveModeFinishButton();
        }
    }

    /// <summary>
    /// Ends a survive run: only caught coins are paid, caught gifts carry over, the brick and time
    /// records rise when beaten, the brick count is posted, the game is saved and the finish panel
    /// shown. BrickKilled also calls it when all bricks are cleared.
    /// </summary>
    public void SurviveModeFinishButton ()
    {
        commonPopupBackgroundOverlay.SetActive(false);
        levelFailedSurviveModePanelGO.SetActive(false);
        surviveModeDoubleBonusEarnedGo.SetActive(false);
        surviveModeDoubleCoinsButtonGo.SetActive(true);

        earnedCoinsAtCurrentLevel = catchedCoinsAtCurrentLevel;
        coins += earnedCoinsAtCurrentLevel;
        UpdateCoinsText();

        TimeSpan time = TimeSpan.FromSeconds(levelTime);

        surviveModeCompletedTimeText.text = string.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
        surviveModeCompletedCoinsText.text = earnedCoinsAtCurrentLevel.ToString();
        surviveModeCompletedGiftsText.text = catchedGiftsAtCurrentLevel.ToString();

        //Add the gifts that are earned but not opened yet
        notOpenedGifts += catchedGiftsAtCurrentLevel;

        surviveModeCompletedBrickNewRecordGo.SetActive(false);
        surviveModeCompletedTimeNewRecordGo.SetActive(false);
        surviveModeCompletedBricksText.text = surviveGameModeDestroyedBricksCount.ToString();
        if (surviveModeRecordBricksDestroyed < surviveGameModeDestroyedBricksCount)
        {
            surviveModeCompletedBrickNewRecordGo.SetActive(true);
            surviveModeRecordBricksDestroyed = surviveGameModeDestroyedBricksCount;
        }
        // The time record is kept in whole seconds.
        if (surviveModeRecordTime < (int)levelTime)
        {
            surviveModeCompletedTimeNewRecordGo.SetActive(true);
            surviveModeRecordTime = (int)levelTime;
        }

        googlePlayManager.PostSurvivalScore(surviveGameModeDestroyedBricksCount);
        SaveGame();
        ShowTransformWithAnimation(surviveModeFinishPanelGo);
    }

    /// <summary>
    /// Normal failure: closes pause and bonus UI, sets GAME_OVER and shows the panel with the
    /// continue options.
    /// </summary>
    void LevelFailed()
    {
        AnalyticsEvent.LevelFail(currentLevelData.level);

        pausePanelGO.SetActive(false);
        commonPopupBackgroundOverlay.SetActive(false);
        bonusManager.isBonusPanelOpen = false;
        bonusManager.inGameBonusGameAreaOverlayGo.SetActive(false);
        bonusManager.bonusOpenContainerGo.SetActive(false);
        AudioManager.instance.Lose();
        playState = PlayState.GAME_OVER;
        ShowTransformWithAnimation(levelFailedPanelGO);
    }

    /// <summary>
    /// Timed failure, same steps but with the timed level panel.
    /// </summary>
    void LevelFailedTimedLevel()
    {
        AnalyticsEvent.LevelFail(currentLevelData.level);

        pausePanelGO.SetActive(false);
        commonPopupBackgroundOverlay.SetActive(false);
        bonusManager.isBonusPanelOpen = false;
        bonusManager.inGameBonusGameAreaOverlayGo.SetActive(false);
        bonusManager.bonusOpenContainerGo.SetActive(false);
        AudioManager.instance.Lose();
        playState = PlayState.GAME_OVER;
        ShowTransformWithAnimation(levelFailedTimedLevelPanelGO);
    }

    /// <summary>
    /// Continue after the last life: paddle back to its spawn point, a fresh ball on it, state
    /// PLAYING.
    /// </summary>
    void ContinueAfterNoMoreLife()
    {
        paddleGO.transform.position = paddleSpawnPositionGO.transform.position;
        SpawnNewBall(paddleGO.transform, new Vector3(0, 0.31f, 0));
        playState = PlayState.PLAYING;
    }

    /// <summary>
    /// Continue after time ran out: the balls still in play are destroyed first, then one fresh
    /// ball is placed on the paddle.
    /// </summary>
    void ContinueAfterNoMoreTime()
    {
        paddleGO.transform.position = paddleSpawnPositionGO.transform.position;
        foreach (GameObject a in activeBalls)
        {
            Destroy(a);
        }
        activeBalls.Clear();
        //Spawn new ball
        SpawnNewBall(paddleGO.transform, new Vector3(0, 0.31f, 0));
        playState = PlayState.PLAYING;
    }
    void ContinueAfterSurviveFailed()
    {
        // Subtracting a negative y raises the container by 6 units, pushing the bricks back up
        // before play resumes.
        currentLevelBrickContainer.position -= new Vector3(0, -6, 0);
        playState = PlayState.PLAYING;
    }

    /// <summary>
    /// Spends 300 coins to continue with one life and saves at once; with fewer coins the shop
    /// opens and nothing changes.
    /// </summary>
    public void ButtonContinueAfterLevelFailedForCoins()
    {
        Analytics.CustomEvent("ButtonContinueAfterLevelFailedForCoins");
        if (coins >= continueCoinCost)
        {
            coins -= continueCoinCost;
            UpdateCoinsText();
            SaveGame();
            HideTransformWithAnimation(levelFailedPanelGO);
            lifes = 1;
            UpdateLifesText();
            ContinueAfterNoMoreLife();
        } else
        {
            MenuManager.instance.OpenShopPanel();
        }
    }

    /// <summary>
    /// Shows a rewarded ad when one is ready; the continue is granted only in AdCallback, otherwise
    /// the connection popup opens.
    /// </summary>
    public void ButtonContinueAfterLevelFailedForAd()
    {
        Analytics.CustomEvent("ButtonContinueAfterLevelFailedForAd");

        if (Advertisement.IsReady())
        {
            AnalyticsEvent.AdStart();
            var options = new ShowOptions { resultCallback = AdCallback };
            Advertisement.Show(options);
        } else
        {
            OpenInternetConnectionRequiredPopup();
        }
    }

    /// <summary>
    /// A finished ad grants the same continue as paying coins; a skipped or failed ad grants
    /// nothing and the failure panel stays open.
    /// </summary>
    public void AdCallback(ShowResult result)
    {
        watchAVideoButton.interactable = true;
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");
                AnalyticsEvent.AdComplete();
                HideTransformWithAnimation(levelFailedPanelGO);
                lifes = 1;
                UpdateLifesText();
                ContinueAfterNoMoreLife();
                break;
            case ShowResult.Skipped:
                AnalyticsEvent.AdSkip();
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }
    }

    /// <summary>
    /// Timed continue for coins: the countdown is set to 30 s, not extended, and a fresh ball is
    /// placed.
    /// </summary>
    public void ButtonContinueAfterLevelFailedForCoinsTimedLevel()
    {
        if (coins >= continueCoinCost)
        {
            coins -= continueCoinCost;
            UpdateCoinsText();
            SaveGame();
            HideTransformWithAnimation(levelFailedTimedLevelPanelGO);
            levelTimeForCountdown = 30;
            UpdateLevelTimeText();
            ContinueAfterNoMoreTime();
        }
        else
        {
            MenuManager.instance.OpenShopPanel();
        }
    }

    public void ButtonContinueAfterLevelFailedForAdTimedLevel()
    {
        if (Advertisement.IsReady())
        {
            AnalyticsEvent.AdStart();
            var options = new ShowOptions { resultCallback = AdCallbackTimedLevel };
            Advertisement.Show(options);
        }
        else
        {
            OpenInternetConnectionRequiredPopup();
        }
    }

    public void AdCallbackTimedLevel(ShowResult result)
    {
        watchAVideoButton.interactable = true;
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");
                AnalyticsEvent.AdComplete();
                HideTransformWithAnimation(levelFailedTimedLevelPanelGO);
                levelTimeForCountdown = 30;
                UpdateLevelTimeText();
                ContinueAfterNoMoreTime();
                break;
            case ShowResult.Skipped:
                AnalyticsEvent.AdSkip();
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }
    }

    /// <summary>
    /// Survive continue for coins: one continue is used, missed bricks drop to 5 of 10, and the
    /// speed falls by two steps but not below one, so 0.15 becomes 0.09 and 0.06 becomes 0.03.
    /// </summary>
    public void ButtonContinueAfterLevelFailedForCoinsSurviveLevel()
    {
        if (coins >= continueCoinCost)
        {
            coins -= continueCoinCost;
            UpdateCoinsText();
            surviveModeContinuesRemainingCount--;
            SaveGame();
            HideTransformWithAnimation(levelFailedSurviveModePanelGO);
            surviveGameModeMissedBricksCount = surviveGameModeMaximumMissedBricksCount - 5;
            surviveGameModeMoveSpeed -= surviveGameModeMoveSpeedIncreasingAmount * 2;
            if(surviveGameModeMoveSpeed < surviveGameModeMoveSpeedIncreasingAmount)
            {
                surviveGameModeMoveSpeed = surviveGameModeMoveSpeedIncreasingAmount;
            }
            UpdateSurviveModeBricksText();
            ContinueAfterSurviveFailed();
        }
        else
        {
            MenuManager.instance.OpenShopPanel();
        }
    }

    /// <summary>
    /// Ad-based survive continue; the reward is applied in AdCallbackSurviveLevel.
    /// </summary>
    public void ButtonContinueAfterLevelFailedForAdSurviveLevel()
    {
        if (Advertisement.IsReady())
        {
            AnalyticsEvent.AdStart();
            var options = new ShowOptions { resultCallback = AdCallbackSurviveLevel };
            Advertisement.Show(options);
        }
        else
        {
            OpenInternetConnectionRequiredPopup();
        }
    }

    /// <summary>
    /// Same reward as the coin path on a finished ad; here the continue is counted after the
    /// container moves, and nothing is saved.
    /// </summary>
    public void AdCallbackSurviveLevel(ShowResult result)
    {
        watchAVideoButton.interactable = true;
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");
                AnalyticsEvent.AdComplete();
                HideTransformWithAnimation(levelFailedSurviveModePanelGO);
                surviveGameModeMissedBricksCount = surviveGameModeMaximumMissedBricksCount - 5;
                surviveGameModeMoveSpeed -= surviveGameModeMoveSpeedIncreasingAmount * 2;
                if (surviveGameModeMoveSpeed < surviveGameModeMoveSpeedIncreasingAmount)
                {
                    surviveGameModeMoveSpeed = surviveGameModeMoveSpeedIncreasingAmount;
                }
                UpdateSurviveModeBricksText();
                ContinueAfterSurviveFailed();
                surviveModeContinuesRemainingCount--;
                break;
            case ShowResult.Skipped:
                AnalyticsEvent.AdSkip();
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }
    }

    /// <summary>
    /// Disables the button while the ad plays; the callback enables it again whatever the result.
    /// </summary>
    public void DoubleCoinsButtonClick ()
    {
        if(Advertisement.IsReady())
        {
            doubleCoinsButton.interactable = false;
            Analytics.CustomEvent("DoubleCoinsButtonClick");
            AnalyticsEvent.AdStart();
            var options = new ShowOptions { resultCallback = AdCallbackDoubleCoins };
            Advertisement.Show(options);
        } else
        {
            OpenInternetConnectionRequiredPopup();
        }
    }

    /// <summary>
    /// Adds twice the coins already paid, so a 46 coin result ends with 138 in total, and hides the
    /// button so the offer works once per result. Not saved here.
    /// </summary>
    public void AdCallbackDoubleCoins(ShowResult result)
    {
        doubleCoinsButton.interactable = true;
        switch (result)
        {
            case ShowResult.Finished:
                AnalyticsEvent.AdComplete();
                Debug.Log("The ad was successfully shown.");
                coins += earnedCoinsAtCurrentLevel * 2;
                UpdateCoinsText();
                doubleBonusEarnedCoinsText.text = "+" + (earnedCoinsAtCurrentLevel * 2).ToString();
                doubleBonusEarnedGo.SetActive(true);
                doubleCoinsButtonGo.SetActive(false);
                break;
            case ShowResult.Skipped:
                AnalyticsEvent.AdSkip();
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }
    }

    /// <summary>
    /// Survive version of the double-coins offer; its result is handled by
    /// SurviveModeAdCallbackDoubleCoins.
    /// </summary>
    public void SurviveModeDoubleCoinsButtonClick()
    {
        if (Advertisement.IsReady())
        {
            Analytics.CustomEvent("SurviveModeDoubleCoinsButtonClick");
            AnalyticsEvent.AdStart();
            surviveModeDoubleCoinsButton.interactable = false;
            var options = new ShowOptions { resultCallback = SurviveModeAdCallbackDoubleCoins};
            Advertisement.Show(options);
        }
        else
        {
            OpenInternetConnectionRequiredPopup();
        }
    }

    /// <summary>
    /// Pays twice the survive run's caught coins on a finished ad and hides the offer.
    /// </summary>
    public void SurviveModeAdCallbackDoubleCoins(ShowResult result)
    {
        surviveModeDoubleCoinsButton.interactable = true;
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");
                AnalyticsEvent.AdComplete();
                coins += earnedCoinsAtCurrentLevel * 2;
                UpdateCoinsText();
                surviveModeDoubleBonusEarnedCoinsText.text = "+" + (earnedCoinsAtCurrentLevel * 2).ToString();
                surviveModeDoubleBonusEarnedGo.SetActive(true);
                surviveModeDoubleCoinsButtonGo.SetActive(false);
                break;
            case ShowResult.Skipped:
                AnalyticsEvent.AdSkip();
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }
    }

    /// <summary>
    /// Hides the pause panel and the failure or finish panel of the current mode, then starts the
    /// same level again.
    /// </summary>
    public void ButtonRestart ()
    {
        AudioManager.instance.Click();
        HideTransformWithAnimation(pausePanelGO);
        if(currentLevelData.isTimedLevel)
        {
            HideTransformWithAnimation(levelFailedTimedLevelPanelGO);
        } 
        else if (currentLevelData.isSurviveGameMode)
        {
            HideTransformWithAnimation(surviveModeFinishPanelGo);
        }
        else
        {
            HideTransformWithAnimation(levelFailedPanelGO);
        }
        StartLevel(currentLevelData);
    }

    /// <summary>
    /// Pending invokes are cancelled so nothing from the level fires while menus are open.
    /// </summary>
    public void BackToMainMenuButtonClick ()
    {
        CancelInvokes();
        MenuManager.instance.OpenMainMenu();
    }

    public void ShowLevelSelectButtonClick ()
    {
        CancelInvokes();
        MenuManager.instance.ShowLevelSelect();
    }

    /// <summary>
    /// CancelInvoke with no arguments stops every pending Invoke and InvokeRepeating on this
    /// component, including the clock refresh.
    /// </summary>
    void CancelInvokes ()
    {
        CancelInvoke();
    }

    /// <summary>
    /// Direct ball hits pass false; bomb hits pass true.
    /// </summary>
    public void BrickHitByBall(GameObject brickGameObject)
    {
        brickGameObject.GetComponent<Brick>().Hit(false);
    }

    /// <summary>
    /// Plays the bomb effect, waits 0.2 s, then hits every collider tagged "Brick" within
    /// bombRadius of _position.
    /// </summary>
    public IEnumerator HandleBombDelayed (Vector3 _position, float bombRadius)
    {
        instance.particleAnimationManager.PlayBomb(_position);
        yield return new WaitForSeconds(0.2f);
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(_position, bombRadius);
        int i = 0;
        while (i < hitColliders.Length)
        {
            if (hitColliders[i].gameObject.tag == "Brick")
            {
                hitColliders[i].GetComponent<Brick>().Hit(true);
            }
            i++;
        }
    }

    /// <summary>
    /// The coroutine runs on the static instance.
    /// </summary>
    public void HandleBomb(Vector3 _position, float bombRadius)
    {
        StartCoroutine(instance.HandleBombDelayed(_position, bombRadius));
    }

    /// <summary>
    /// ReceiveCoins goes straight to the wallet; CatchCoins only adds to the level tally that is
    /// paid when the level ends.
    /// </summary>
    public void ReceiveCoins(int coinAmount)
    {
        coins += coinAmount;
        UpdateCoinsText();
    }

    public void CatchCoins(int coinAmount)
    {
        catchedCoinsAtCurrentLevel += coinAmount;
        UpdateCatchedCoinsText();
    }

    public void UpdateCatchedCoinsText()
    {
        coinCountTextAtTouchPanel.text = catchedCoinsAtCurrentLevel.ToString();
    }

    /// <summary>
    /// Overlay id 1, 2 or anything else for the third overlay. The overlay fades from 0 to 1 over
    /// 0.2 s while the panel scales up from zero with an OutBack ease.
    /// </summary>
    public void ShowTransformWithAnimation (GameObject _gameObject, int backgroundOverlayId = 1)
    {
        if(backgroundOverlayId == 1)
        {
            CanvasGroup tempCanvasGroup = commonPopupBackgroundOverlay.GetComponent<CanvasGroup>();
            tempCanvasGroup.alpha = 0;
            commonPopupBackgroundOverlay.SetActive(true);
            tempCanvasGroup.DOFade(1, 0.2f);
        }
        else if (backgroundOverlayId == 2)
        {
            CanvasGroup tempCanvasGroup = commonPopupBackgroundOverlay2.GetComponent<CanvasGroup>();
            tempCanvasGroup.alpha = 0;
            commonPopupBackgroundOverlay2.SetActive(true);
            tempCanvasGroup.DOFade(1, 0.2f);
        } else
        {
            CanvasGroup tempCanvasGroup = commonPopupBackgroundOverlay3.GetComponent<CanvasGroup>();
            tempCanvasGroup.alpha = 0;
            commonPopupBackgroundOverlay3.SetActive(true);
            tempCanvasGroup.DOFade(1, 0.2f);
        }
        _gameObject.transform.localScale = Vector3.zero;
        _gameObject.SetActive(true);
        _gameObject.transform.DOScale(1, 0.2f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Reverse of ShowTransformWithAnimation; overlay and panel are deactivated only when their 0.2
    /// s tweens complete.
    /// </summary>
    public void HideTransformWithAnimation(GameObject _gameObject, int backgroundOverlayId = 1)
    {
        if (backgroundOverlayId == 1)
        {
            commonPopupBackgroundOverlay.GetComponent<CanvasGroup>().DOFade(0, 0.2f).OnComplete(() =>
            {
                commonPopupBackgroundOverlay.SetActive(false);
            });
        }
        else if (backgroundOverlayId == 2)
        {
            commonPopupBackgroundOverlay2.GetComponent<CanvasGroup>().DOFade(0, 0.2f).OnComplete(() =>
            {
                commonPopupBackgroundOverlay2.SetActive(false);
            });
        }
        else
        {
            commonPopupBackgroundOverlay3.GetComponent<CanvasGroup>().DOFade(0, 0.2f).OnComplete(() =>
            {
                commonPopupBackgroundOverlay3.SetActive(false);
            });
        }
        _gameObject.transform.DOScale(0, 0.2f).SetEase(Ease.InBack).OnComplete(() =>
        {
            _gameObject.SetActive(false);
        });
        
    }

    /// <summary>
    /// PAUSED stops the level clocks and survive drift in Update; the bonus timers there do not
    /// check playState.
    /// </summary>
    public void ButtonPause()
    {
        AudioManager.instance.Click();
        playState = PlayState.PAUSED;
        ShowTransformWithAnimation (pausePanelGO);
    }

    /// <summary>
    /// Resumes with PLAYING and closes the bonus container.
    /// </summary>
    public void ClosePausedPanel()
    {
        AudioManager.instance.Click();
        playState = PlayState.PLAYING;
        HideTransformWithAnimation(pausePanelGO);
        bonusManager.CloseBonusContainer();
    }

    #region BONUSES

    /// <summary>
    /// The shield starts at world y -7 and slides to local y -4.6 in 0.3 s; activating it again
    /// while active does nothing and it has no timer.
    /// </summary>
    public void ActivateShieldBonus()
    {
        if (isShieldBonusActive == false)
        {
            ShowInfoText("Shield activated!");
            float yPos = -4.6f;
            bottomShieldGO.transform.position = new Vector3(0, -7, 0);
            isShieldBonusActive = true;
            bottomShieldGO.SetActive(true);
            bottomShieldGO.transform.DOLocalMoveY(yPos, 0.3f);
        }
    }
    /// <summary>
    /// Slides the shield back to y -7 but leaves it active; StartLevel hides it.
    /// </summary>
    public void DeactivateShieldBonus()
    {
        isShieldBonusActive = false;
        bottomShieldGO.transform.DOLocalMoveY(-7, 0.3f);
    }

    /// <summary>
    /// Left half starts at x -1.62; otherwise like the full shield.
    /// </summary>
    public void ActivateShieldLeftBonus()
    {
        if (isHalfLeftShieldBonusActive == false)
        {
            ShowInfoText("Shield activated!");
            float yPos = -4.6f;
            bottomShieldHalfLeftGO.transform.position = new Vector3(-1.62f, -7, 0);
            isHalfLeftShieldBonusActive = true;
            bottomShieldHalfLeftGO.SetActive(true);
            bottomShieldHalfLeftGO.transform.DOLocalMoveY(yPos, 0.3f);
        }
    }
    public void DeactivateShieldLeftBonus()
    {
        isHalfLeftShieldBonusActive = false;
        bottomShieldHalfLeftGO.transform.DOLocalMoveY(-7, 0.3f);
    }

    /// <summary>
    /// Right half starts at x 1.68; otherwise like the full shield.
    /// </summary>
    public void ActivateShieldRightBonus()
    {
        if (isHalfRightShieldBonusActive == false)
        {
            ShowInfoText("Shield activated!");
            float yPos = -4.6f;
            bottomShieldHalfRightGO.transform.position = new Vector3(1.68f, -7, 0);
            isHalfRightShieldBonusActive = true;
            bottomShieldHalfRightGO.SetActive(true);
            bottomShieldHalfRightGO.transform.DOLocalMoveY(yPos, 0.3f);
        }
    }
    public void DeactivateShieldRightBonus()
    {
        isHalfRightShieldBonusActive = false;
        bottomShieldHalfRightGO.transform.DOLocalMoveY(-7, 0.3f);
    }

    /// <summary>
    /// Adds two moving balls at the first ball's position, only when at least one ball exists.
    /// </summary>
    public void ActivateMultiballBonus()
    {
        if (activeBalls.Count() > 0)
        {
            ShowInfoText("Multiball activated!");
            SpawnNewBall(activeElementsContainer.transform, activeBalls[0].transform.position, true);
            SpawnNewBall(activeElementsContainer.transform, activeBalls[0].transform.position, true);
        }
    }

    /// <summary>
    /// The duration comes from upgradeManager; a second catch restarts the timer.
    /// </summary>
    public void ActivateMagnetBonus()
    {
        ShowInfoText("Magnet activated!");
        magnetBonusRemainingTime = upgradeManager.GetMagnetBonusTime();
        isMagnetBonusActive = true;
        paddleGO.GetComponent<Paddle>().ActivateMagnetBonus();
    }
    /// <summary>
    /// Ends the magnet and releases the first held ball with a fixed cursor value of (350, 1).
    /// </summary>
    public void DeactivateMagnetBonus()
    {
        isMagnetBonusActive = false;
        paddleGO.GetComponent<Paddle>().DeactivateMagnetBonus();
        foreach (GameObject a in activeBalls)
        {
            if (!a.GetComponent<Ball>().isReleased)
            {
                a.transform.SetParent(activeElementsContainer.transform);
                a.GetComponent<Ball>().ReleaseBall(new Vector2(350, 1));
                break;
            }
        }
    }

    /// <summary>
    /// Duration from upgradeManager; Update fires the rockets while the flag is set.
    /// </summary>
    public void ActivateRocketBonus()
    {
        rocketBonusRemainingTime = upgradeManager.GetRocketBonusTime();
        isRocketBonusActive = true;
    }
    public void DeactivateRocketBonus()
    {
        isRocketBonusActive = false;
    }
    /// <summary>
    /// Paddle controls are reversed for 10 s.
    /// </summary>
    public void ActivateReverseBonus()
    {
        reverseBonusRemainingTime = reverseBonusTime;
        isReverseBonusActive = true;
        paddleGO.GetComponent<Paddle>().ActivateReverseBonus();
    }
    public void DeactivateReverseBonus()
    {
        isReverseBonusActive = false;
        paddleGO.GetComponent<Paddle>().DeactivateReverseBonus();
    }
    /// <summary>
    /// Faster and slower cancel each other: the slower flag is cleared without calling
    /// TurnOffSlowerBonus, then every current ball gets the faster bonus for 15 s.
    /// </summary>
    public void ActivateFasterBonus()
    {
        isSlowerBonusActive = false;
        foreach (GameObject a in activeBalls)
        {
            a.GetComponent<Ball>().TurnOnFasterBonus();
        }
        fasterBonusRemainingTime = fasterBonusTime;
        isFasterBonusActive = true;
    }
    public void DeactivateFasterBonus()
    {
        isFasterBonusActive = false;
        foreach (GameObject a in activeBalls)
        {
            a.GetComponent<Ball>().TurnOffFasterBonus();
        }
    }
    /// <summary>
    /// Every current ball grows for 15 s; balls spawned later are not changed here.
    /// </summary>
    public void ActivateBiggerBallBonus()
    {
        foreach (GameObject a in activeBalls)
        {
            a.GetComponent<Ball>().TurnOnBiggerBallBonus();
        }
        biggerBallBonusRemainingTime = biggerBallBonusTime;
        isBiggerBallBonusActive = true;
    }
    public void DeactivateBiggerBallBonus()
    {
        isBiggerBallBonusActive = false;
        foreach (GameObject a in activeBalls)
        {
            a.GetComponent<Ball>().TurnOffBiggerBallBonus();
        }
    }
    /// <summary>
    /// Adds 5 s to the countdown on timed levels only.
    /// </summary>
    public void ActivateFallingTimeBonus(Vector3 catchPosition)
    {
        if (currentLevelData.isTimedLevel)
        {
            levelTimeForCountdown += 5;
            UpdateLevelTimeText();
        }
    }

    /// <summary>
    /// Kills every butterfly and hits every dragon once under the butterfly container.
    /// </summary>
    public void ActivateFallingHammerBonus()
    {
        foreach (Transform t in butterflyManager.butterflyContainerTransform)
        {
            if (t.GetComponent<Butterfly>())
            {
                t.GetComponent<Butterfly>().Kill();
            }
            if (t.GetComponent<Dragon>())
            {
                t.GetComponent<Dragon>().BallHit();
            }
        }
    }

    /// <summary>
    /// Runs AutoKill on up to five active breakable bricks other than the big boss, in hierarchy
    /// order.
    /// </summary>
    public void ActivateFallingRainbowBonus()
    {
        int destroyedCounter = 0;
        foreach (Transform t in currentLevelBrickContainer)
        {
            if(t.GetComponent<Brick>() && t.gameObject.activeSelf && !t.GetComponent<Brick>().isBigBoss && t.GetComponent<Brick>().isBreakable)
            {
                t.GetComponent<Brick>().AutoKill();
                destroyedCounter++;
            }
            if(destroyedCounter >= 5)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Mirror of ActivateFasterBonus: clears the faster flag and slows every current ball for 15 s.
    /// </summary>
    public void ActivateSlowerBonus()
    {
        isFasterBonusActive = false;
        foreach (GameObject a in activeBalls)
        {
            a.GetComponent<Ball>().TurnOnSlowerBonus();
        }
        slowerBonusRemainingTime = slowerBonusTime;
        isSlowerBonusActive = true;
    }
    public void DeactivateSlowerBonus()
    {
        isSlowerBonusActive = false;
        foreach (GameObject a in activeBalls)
        {
            a.GetComponent<Ball>().TurnOffSlowerBonus();
        }
    }
    /// <summary>
    /// Explosion effects on every current ball for 10 s.
    /// </summary>
    public void ActivateExplosiveBonus()
    {
        ShowInfoText("Explosive ball activated!");
        explosiveBonusRemainingTime = explosiveBonusTime;
        isExplosiveBonusActive = true;
        foreach (GameObject a in activeBalls)
        {
            a.GetComponent<Ball>().TurnOnExplosiveParticle();
        }
    }
    public void DeactivateExplosiveBonus()
    {
        isExplosiveBonusActive = false;
        foreach (GameObject a in activeBalls)
        {
            a.GetComponent<Ball>().TurnOffExplosiveParticle();
        }
    }
    /// <summary>
    /// Fires only while PLAYING: two rockets at the paddle's centre plus and minus its width over
    /// 2.2, so width 1.4 gives about ±0.64.
    /// </summary>
    public void LaunchRocket()
    {
        if (playState != PlayState.PLAYING)
            return;

        GameObject tempRocket = Instantiate(rocketPrefabGO, activeElementsContainer.transform);
        tempRocket.transform.position = paddleGO.transform.position + new Vector3(paddleGO.GetComponent<Paddle>().spriteRenderer.size.x / 2.2f, 0, 0);
        tempRocket.GetComponent<Rocket>().Launch();
        tempRocket = Instantiate(rocketPrefabGO, activeElementsContainer.transform);
        tempRocket.transform.position = paddleGO.transform.position - new Vector3(paddleGO.GetComponent<Paddle>().spriteRenderer.size.x / 2.2f, 0, 0);
        tempRocket.GetComponent<Rocket>().Launch();
    }

    /// <summary>
    /// Duration from upgradeManager; every current ball shows the fireball effect.
    /// </summary>
    public void ActivateFireballBonus()
    {
        fireballBonusRemainingTime = upgradeManager.GetFireballBonusTime();
        isFireballBonusActive = true;
        foreach (GameObject a in activeBalls)
        {
            a.GetComponent<Ball>().TurnOnFireballParticle();
        }
    }

    public void DeactivateFireballBonus()
    {
        isFireballBonusActive = false;
        foreach (GameObject a in activeBalls)
        {
            a.GetComponent<Ball>().TurnOffFireballParticle();
        }
    }

    /// <summary>
    /// Grows the width by 0.4 over 0.35 s when it is below paddleMaxSizeX; the check uses the width
    /// before growth, so 2.4 grows to 2.8.
    /// </summary>
    public void ActivateBiggerPaddleBonus()
    {
        if (paddleGO.GetComponent<SpriteRenderer>().size.x < paddleMaxSizeX)
        {
            DOTween.To(() => paddleGO.GetComponent<SpriteRenderer>().size, x => paddleGO.GetComponent<SpriteRenderer>().size = x, paddleGO.GetComponent<SpriteRenderer>().size + new Vector2(0.4f, 0), 0.35f).SetEase(Ease.Linear);
        }
    }

    /// <summary>
    /// Shrinks by 0.3 when the width is above paddleMinSizeX, so 0.6 shrinks to 0.3.
    /// </summary>
    public void ActivateSmallerPaddleBonus()
    {
        if (paddleGO.GetComponent<SpriteRenderer>().size.x > paddleMinSizeX)
        {
            DOTween.To(() => paddleGO.GetComponent<SpriteRenderer>().size, x => paddleGO.GetComponent<SpriteRenderer>().size = x, paddleGO.GetComponent<SpriteRenderer>().size - new Vector2(0.3f, 0), 0.35f).SetEase(Ease.Linear);
        }
    }

    /// <summary>
    /// Adds a life up to maxLifes. An icon flies from the catch point to the slot for the new life
    /// in 1 s, and the life icons update only when it arrives, though lifes has already gone up.
    /// </summary>
    public void ActivateLifeBonus(Vector3 catchPosition)
    {
        if (lifes < maxLifes)
        {
            lifes++;
            GameObject flyingLife = Instantiate(flyingLifePrefabGo, mainCanvasGO.transform);
            Vector3 lifeTargetPos;
            if (lifes == 2)
            {
                lifeTargetPos = life2GO.transform.position;
            }
            else
            {
                lifeTargetPos = life3GO.transform.position;
            }
            flyingLife.transform.position = catchPosition;
            flyingLife.transform.DOMove(lifeTargetPos + new Vector3(0.29f, 0, 0), 1).OnComplete(() =>
            {
                UpdateLifesText();
                Destroy(flyingLife);
            });
        }
    }

    public void GiftCatch()
    {
        catchedGiftsAtCurrentLevel++;
        UpdateCatchedGiftsText();
    }

    public void UpdateCatchedGiftsText()
    {
        giftCountTextAtTouchPanel.text = catchedGiftsAtCurrentLevel.ToString();
    }

    #endregion BONUSES

    #region PANELS

    /// <summary>
    /// Small popups such as this one use the third overlay.
    /// </summary>
    public void OpenInternetConnectionRequiredPopup()
    {
        AudioManager.instance.Click();
        ShowTransformWithAnimation(internetConnectionRequiredPopupGO, 3);
    }

    public void CloseInternetConnectionRequiredPopup()
    {
        AudioManager.instance.Click();
        HideTransformWithAnimation(internetConnectionRequiredPopupGO, 3);
    }

    public void OpenNotEnoughMoneyToUpgradePopup()
    {
        ShowTransformWithAnimation(notEnoughMoneyToBuyUpgradePopupGo, 3);
    }

    public void CloseNotEnoughMoneyToUpgradePopup()
    {
        HideTransformWithAnimation(notEnoughMoneyToBuyUpgradePopupGo, 3);
    }

    /// <summary>
    /// Kills any running message, then scales the text in over 0.2 s, holds 1.5 s, scales out over
    /// 0.2 s and hides it.
    /// </summary>
    public void ShowInfoText(string _text)
    {
        if (infoTextSequence != null)
        {
            infoTextSequence.Kill();
        }
        infoPanelText.text = _text;
        infoPanelTextGO.transform.localScale = Vector3.zero;
        infoPanelTextGO.SetActive(true);
        infoTextSequence = DOTween.Sequence();
        infoTextSequence.Append(infoPanelTextGO.transform.DOScale(1, 0.2f).SetEase(Ease.OutBack));
        infoTextSequence.Append(infoPanelTextGO.transform.DOScale(0, 0.2f).SetEase(Ease.InBack).SetDelay(1.5f));
        infoTextSequence.OnComplete(() =>
        {
            infoPanelTextGO.SetActive(false);
        });
    }

    #endregion PANELS

    /// <summary>
    /// Keeps one entry per falling element; Remove drops a single matching entry, so several of one
    /// type are counted correctly.
    /// </summary>
    public void FallingElementSpawned (FallingElement.FallingElementType type)
    {
        activeFallingElements.Add(type);
    }

    public void FallingElementRemoved(FallingElement.FallingElementType type)
    {
        activeFallingElements.Remove(type);
    }

    #region TUTORIAL

    public void OpenTutorialPanel()
    {
        AudioManager.instance.Click();
        ShowTransformWithAnimation(tutorialPanelGO, 3);
    }

    /// <summary>
    /// On level 1 before the tutorial was marked shown, the first panel closes at once without
    /// animation, the flag is set, stored at the next SaveGame, and the second panel opens;
    /// otherwise it is an animated close.
    /// </summary>
    public void CloseTutorialPanel()
    {
        AudioManager.instance.Click();
        if (currentLevelData.level == 1 && !isTutorialShowed)
        { //only first time level 1 closes tutorial1
            tutorialPanelGO.SetActive(false);
            commonPopupBackgroundOverlay3.SetActive(false);
            isTutorialShowed = true;
            OpenTutorial2Panel();
        } else
        {
            HideTransformWithAnimation(tutorialPanelGO, 3);
        }
    }

    public void OpenTutorial2Panel()
    {
        AudioManager.instance.Click();
        ShowTransformWithAnimation(tutorial2PanelGO, 3);
    }

    public void CloseTutorial2Panel()
    {
        AudioManager.instance.Click();
        HideTransformWithAnimation(tutorial2PanelGO, 3);
    }

    public void CloseTimedLevelPanel()
    {
        AudioManager.instance.Click();
        HideTransformWithAnimation(timedLevelPanelGo, 2);
    }

    public void CloseColorizedLevelPanel()
    {
        AudioManager.instance.Click();
        HideTransformWithAnimation(colorizedLevelPanelGo, 2);
    }
    #endregion TUTORIAL

    /// <summary>
    /// Opens the native share sheet with a fixed subject and promotional text.
    /// </summary>
    public void OpenShareDialog()
    {
        Analytics.CustomEvent("OpenShareDialog");
        new NativeShare()
            .SetSubject("Brick Breaker 2").SetText("An arcade game where you can test your breakout skills in a huge variety of levels. https://play.google.com/store/apps/details?id=com.elnozo.brick_breaker2")
            .Share();
    }

    public void OpenShareDialogAtLevelCompleted()
    {
        Analytics.CustomEvent("OpenShareDialogAtLevelCompleted");
        StartCoroutine(TakeScreenshotAndShare(currentLevelData.level));
    }

    /// <summary>
    /// Waits for the end of the frame so ReadPixels copies the finished frame. Writes a
    /// screen-sized RGB24 PNG to the temporary cache under a fixed name, overwritten on each share,
    /// then destroys the texture once it is encoded.
    /// </summary>
    IEnumerator TakeScreenshotAndShare (int _level)
    {
        yield return new WaitForEndOfFrame();
        Texture2D ss = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        ss.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        ss.Apply();
        string filePath = Path.Combine(Application.temporaryCachePath, "brick_breaker_2.png");
        File.WriteAllBytes(filePath, ss.EncodeToPNG());
        // To avoid memory leaks
        Destroy(ss);

        string shareText = string.Format("I completed level {0} in Brick Breaker 2. Can you beat it?", _level);

        new NativeShare()
            .AddFile(filePath)
            .SetSubject("Brick Breaker 2").SetText(shareText + " https://play.google.com/store/apps/details?id=com.elnozo.brick_breaker2")
            .Share();
    }


    /// <summary>
    /// Debug helper that sets every ball's velocity through Ball.DEVSetVelocity.
    /// </summary>
    public void DEVSetBallsVelocity()
    {
        foreach (GameObject a in activeBalls)
        {
            a.GetComponent<Ball>().DEVSetVelocity();
        }
    }

    /// <summary>
    /// Runs AutoKill on every breakable brick, so completion follows through the usual BrickKilled
    /// path.
    /// </summary>
    public void DEVKillAll()
    {
        foreach (Transform a in currentLevelBrickContainer)
        {
            if (a.GetComponent<Brick>() && a.GetComponent<Brick>().isBreakable)
            {
                a.GetComponent<Brick>().AutoKill();
            }
        }
    }


    /// <summary>
    /// From the 15th tap on, each tap unlocks levels up to maximumPlayableLevel, sets coins to
    /// 50000 and shows the kill-all button; nothing is saved here.
    /// </summary>
    public void DEVActivateClick()
    {
        devModeActivateCount++;
        if (devModeActivateCount >= 15)
        {
            Analytics.CustomEvent("DevModeActivated");
            devModeActivated = true;
            instance.levelCompleted = maximumPlayableLevel;
            coins = 50000;
            devModeKillAllButtonGo.SetActive(true);
        }
    }

    /// <summary>
    /// Copies lasting progress from this manager and its sub-managers into SaveData; per-level
    /// state such as lives or the current level is not stored.
    /// </summary>
    public void SaveGame()
    {
        SaveData data = new SaveData();
        data.levelCompleted = levelCompleted;
        data.levelStats = levelStats;
        data.coins = coins;
        data.notOpenedGifts = notOpenedGifts;
        data.isRated = isRated;
        data.lastDailyRewardUsed = dailyRewardManager.lastDailyRewardUsed;
        data.dailyRewardUsedCount = dailyRewardManager.dailyRewardUsedCount;
        data.isTutorialShowed = isTutorialShowed;
        data.isSurvivalModeTutorialShowed = isSurvivalModeTutorialShowed;
        data.collectedCollectibles = collectiblesManager.collectedCollectibles;
        data.availableUpgrades = upgradeManager.availableUpgrades;
        data.collectedChestRewards = chestRewardManager.collectedChestRewards;
        data.surviveModeRecordBricksDestroyed = surviveModeRecordBricksDestroyed;
        data.surviveModeRecordTime = surviveModeRecordTime;
        data.isGameIsLivePanelShowed = isGameIsLivePanelShowed;
        SaveManager.Save(data);
    }

    /// <summary>
    /// Reads only when a save exists; otherwise field initializers and inspector values stay.
    /// Upgrades go through upgradeManager.LoadData instead of a direct assignment.
    /// </summary>
    public void LoadGame()
    {
        if (SaveManager.IsSaveExists())
        {
            SaveData data = SaveManager.Load();
            levelCompleted = data.levelCompleted;
            levelStats = data.levelStats;
            coins = data.coins;
            notOpenedGifts = data.notOpenedGifts;
            isRated = data.isRated;
            dailyRewardManager.lastDailyRewardUsed = data.lastDailyRewardUsed;
            dailyRewardManager.dailyRewardUsedCount = data.dailyRewardUsedCount;
            isTutorialShowed = data.isTutorialShowed;
            isSurvivalModeTutorialShowed = data.isSurvivalModeTutorialShowed;
            collectiblesManager.collectedCollectibles = data.collectedCollectibles;
            upgradeManager.LoadData(data.availableUpgrades);
            chestRewardManager.collectedChestRewards = data.collectedChestRewards;
            surviveModeRecordBricksDestroyed = data.surviveModeRecordBricksDestroyed;
            surviveModeRecordTime = data.surviveModeRecordTime;
            isGameIsLivePanelShowed = data.isGameIsLivePanelShowed;
        }
    }
}
