/*
 * Drives the front-end screens by toggling which of the main menu, level select, game and
 * collectibles panels is active, animating the menu buttons in, keeping the sound setting in
 * PlayerPrefs and mapping the Escape key to whichever popup or panel is on top. Most popups open
 * and close through GameManager.instance's ShowTransformWithAnimation and
 * HideTransformWithAnimation. Coins, progress, stars and rating flags are read from and written to
 * GameManager.instance. Both GameManager.instance and AudioManager.instance are used without null
 * checks, so they must exist before Start or any button handler runs.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// Single live instance, set in Awake; a newer MenuManager replaces an older one.
    /// </summary>
    public static MenuManager instance;

    public GameObject titleGO;
    public GameObject playButtonGO;
    public GameObject playSurvivalButtonGO;
    public GameObject shopButtonGO;
    public GameObject leaderboardButtonGO;
    public GameObject upgradesButtonGO;
    public GameObject collectiblesButtonGO;
    public GameObject mainMenuPanelGO;
    public GameObject levelSelectPanelGO;
    public GameObject gamePanelGO;
    public GameObject collectiblesPanelGO;
    public GameObject levelButtonsScrollView;
    /// <summary>
    /// Content RectTransform that SnapTo moves to scroll the level list.
    /// </summary>
    public GameObject levelButtonsContainer;
    /// <summary>
    /// Its children are read in order as level buttons, with the first child taken as level 1.
    /// </summary>
    public GameObject levelButtonsContainer2;
    public Text scoreText;
    public Text coinsText;
    public GameObject ratePanelGO;
    public GameObject gameIsLiveRatePanelGO;
    public GameObject exitGamePanelGO;
    public GameObject shopPanelGO;
    public GameObject moreGamesPanelGO;
    public GameObject comingSoonPanelGO;
    public GameObject contactPanelGo;
    public GameObject soundButtonSoundOnGO;
    public GameObject soundButtonSoundOffGO;
    public GameObject survivalModeTutorialPanelGo;
    
    /// <summary>
    /// 1 means sound on and any other value means off; it mirrors the PlayerPrefs key "sound".
    /// </summary>
    public int sound;

    private void Awake()
    {
        // When an instance already exists, its GameObject is destroyed at once and this one takes
        // over. Assigning after the destroy means this object ends up as instance even if the old
        // object's OnDestroy clears the field.
        if(instance == null)
            instance = this;
        else
        {
            DestroyImmediate(instance.gameObject);
            instance = this;
        }
    }

    private void OnDestroy()
    {
        // Only the current instance clears the static, so destroying a stale duplicate leaves the
        // live reference alone.
        if (instance == this)
        {
            instance = null;
        }
    }

    void Start()
    {
        // Starts on the main menu with level select and game hidden; the collectibles panel is
        // left as it is in the scene.
        mainMenuPanelGO.SetActive(true);
        
        levelSelectPanelGO.SetActive(false);
        gamePanelGO.SetActive(false);
        AnimateButtons();
        
        // Defaults to 1 when the key has never been saved, so sound starts on.
        sound = PlayerPrefs.GetInt("sound", 1);
        // This also starts or stops the music, so playback follows the saved setting at launch.
        UpdateSoundButtonState();
        
        UpdateTexts();
    }

    public void ToggleSoundButton()
    {
        // Flips between 0 and 1 and saves the result; any stored value other than 1 is treated as
        // off and becomes 1.
        if(sound == 1)
        {
            sound = 0;
            
            PlayerPrefs.SetInt("sound", 0);
        }
        else
        {
            sound = 1;
            
            PlayerPrefs.SetInt("sound", 1);
        }
        
        AudioManager.instance.Click();
        
        UpdateSoundButtonState();
    }

    private void UpdateSoundButtonState()
    {
        // Shows exactly one of the two sound button images and starts or stops music to match
        // sound.
        if(sound == 1)
        {
            AudioManager.instance.StartMusic();
            soundButtonSoundOnGO.SetActive(true);
            soundButtonSoundOffGO.SetActive(false);
        }
        else
        {
            AudioManager.instance.StopMusic();
            soundButtonSoundOnGO.SetActive(false);
            soundButtonSoundOffGO.SetActive(true);
        }
    }

    public void AnimateButtons()
    {
        // Each button is placed 500 units to the left or right, keeping its y, then tweened back
        // to x 0 over 0.5 s. Buttons therefore always end at x 0, whatever x they had in the
        // layout.
        playButtonGO.GetComponent<RectTransform>().anchoredPosition = new Vector2(-500, playButtonGO.GetComponent<RectTransform>().anchoredPosition.y);
        playButtonGO.GetComponent<RectTransform>().DOAnchorPosX(0, 0.5f);
        
        playSurvivalButtonGO.GetComponent<RectTransform>().anchoredPosition = new Vector2(500, playSurvivalButtonGO.GetComponent<RectTransform>().anchoredPosition.y);
        playSurvivalButtonGO.GetComponent<RectTransform>().DOAnchorPosX(0, 0.5f);
        
        shopButtonGO.GetComponent<RectTransform>().anchoredPosition = new Vector2(-500, shopButtonGO.GetComponent<RectTransform>().anchoredPosition.y);
        shopButtonGO.GetComponent<RectTransform>().DOAnchorPosX(0, 0.5f);
        
        upgradesButtonGO.GetComponent<RectTransform>().anchoredPosition = new Vector2(500, upgradesButtonGO.GetComponent<RectTransform>().anchoredPosition.y);
        upgradesButtonGO.GetComponent<RectTransform>().DOAnchorPosX(0, 0.5f);
        
        collectiblesButtonGO.GetComponent<RectTransform>().anchoredPosition = new Vector2(-500, collectiblesButtonGO.GetComponent<RectTransform>().anchoredPosition.y);
        collectiblesButtonGO.GetComponent<RectTransform>().DOAnchorPosX(0, 0.5f);
        
        // The title starts at y 200 and drops to y 0 with an OutBack ease, so it overshoots
        // slightly before settling.
        titleGO.GetComponent<RectTransform>().anchoredPosition = new Vector2(titleGO.GetComponent<RectTransform>().anchoredPosition.x, 200);
        titleGO.GetComponent<RectTransform>().DOAnchorPosY(0, 0.5f).SetEase(Ease.OutBack);
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            // On the main menu, one press closes every open popup. The check below reads
            // activeSelf again after those closes, so whether the same press also opens the exit
            // panel depends on whether the hide calls deactivate their panels at once.
            if (mainMenuPanelGO.activeSelf)
            {
                if(ratePanelGO.activeSelf)
                    CloseRatePanel();
                if(exitGamePanelGO.activeSelf)
                    CloseExitPanel();
                if(shopPanelGO.activeSelf)
                    CloseShopPanel();
                if(moreGamesPanelGO.activeSelf)
                    CloseMoreGamesPanel();
                if(contactPanelGo.activeSelf)
                    CloseContactPanel();
                if(GameManager.instance.dailyRewardManager.dailyRewardPopupGo.activeSelf)
                    GameManager.instance.dailyRewardManager.CloseDailyRewardPopup();
                if (GameManager.instance.iapManager.afterIapBuyPopupGo.activeSelf)
                    GameManager.instance.iapManager.CloseAfterPopup();
                if (GameManager.instance.internetConnectionRequiredPopupGO.activeSelf)
                    GameManager.instance.CloseInternetConnectionRequiredPopup();
                if (GameManager.instance.upgradeManager.upgradesPopupGo.activeSelf)
                    GameManager.instance.upgradeManager.CloseUpgradesPopup();
                if (GameManager.instance.notEnoughMoneyToBuyUpgradePopupGo.activeSelf)
                    GameManager.instance.CloseNotEnoughMoneyToUpgradePopup();
                
                // The exit confirmation opens only when none of these popups is active.
                if (!ratePanelGO.activeSelf && !exitGamePanelGO.activeSelf && !shopPanelGO.activeSelf &&
                    !GameManager.instance.internetConnectionRequiredPopupGO.activeSelf && 
                    !GameManager.instance.iapManager.afterIapBuyPopupGo.activeSelf && 
                    !moreGamesPanelGO.activeSelf && 
                    !GameManager.instance.dailyRewardManager.dailyRewardPopupGo.activeSelf && 
                    !GameManager.instance.upgradeManager.upgradesPopupGo.activeSelf && 
                    !GameManager.instance.notEnoughMoneyToBuyUpgradePopupGo.activeSelf &&
                    !contactPanelGo.activeSelf)
                {
                    AudioManager.instance.Click();
                    GameManager.instance.ShowTransformWithAnimation(exitGamePanelGO, 1);
                }
            }
            
            // In game, one press does one thing, in this priority: close pause (unless the
            // tutorial is up), close tutorial, close the bonus container, close the
            // not-enough-coins popup, close the shop, else pause. The main menu section runs
            // first, so a panel that a later section activates is not handled again in the same
            // frame.
            if (gamePanelGO.activeSelf)
            {
                if (GameManager.instance.pausePanelGO.activeSelf && !GameManager.instance.tutorialPanelGO.activeSelf)
                {
                    GameManager.instance.ClosePausedPanel();
                }
                else if (GameManager.instance.tutorialPanelGO.activeSelf)
                {
                    GameManager.instance.CloseTutorialPanel();
                }
                else if (GameManager.instance.bonusManager.bonusOpenContainerGo.activeSelf && !GameManager.instance.bonusManager.notEnoughCoinsPopupGo.activeSelf && !shopPanelGO.activeSelf)
                {
                    GameManager.instance.bonusManager.CloseBonusContainer();
                }
                else if (GameManager.instance.bonusManager.notEnoughCoinsPopupGo.activeSelf && !shopPanelGO.activeSelf)
                {
                    GameManager.instance.bonusManager.CloseNotEnoughCoinsPopup();
                }
                else if (shopPanelGO.activeSelf)
                {
                    CloseShopPanel();
                }
                else if(!GameManager.instance.timedLevelPanelGo.activeSelf)
                {
                    // Pauses only when no level end, rate, shop, tutorial or bonus panel is
                    // showing and the timed level panel is hidden.
                    if (!GameManager.instance.levelCompletedPanelGO.activeSelf && 
                        !GameManager.instance.levelFailedPanelGO.activeSelf && 
                        !ratePanelGO.activeSelf && 
                        !shopPanelGO.activeSelf && 
                        !GameManager.instance.tutorialPanelGO.activeSelf && 
                        !GameManager.instance.bonusManager.bonusOpenContainerGo.activeSelf && 
                        !GameManager.instance.bonusManager.notEnoughCoinsPopupGo.activeSelf)
                        GameManager.instance.ButtonPause();
                }
            }
            
            if (levelSelectPanelGO.activeSelf)
            {
                // Coming Soon closes first. Otherwise the press returns to the main menu, unless
                // the chest reward popup is open, in which case it does nothing here.
                if (comingSoonPanelGO.activeSelf)
                {
                    CloseComingSoonPanel();
                }
                else if(!GameManager.instance.chestRewardManager.popupGo.activeSelf)
                {
                    OpenMainMenu();
                }
            }
            
            if (collectiblesPanelGO.activeSelf)
            {
                // An open gift box panel closes first; only a press with it closed leaves
                // collectibles.
                if(GameManager.instance.collectiblesManager.boxOpenPanelGo.activeSelf)
                {
                    GameManager.instance.collectiblesManager.CloseGiftBoxPanel();
                }
                else
                {
                    OpenMainMenu();
                }
            }
        }
    }

    public void OpenMainMenu()
    {
        // Clears in-game panels and bonus state before the intro animation and the text refresh,
        // then shows only the main menu.
        CloseAllPopup();
        
        AudioManager.instance.Click();
        
        AnimateButtons();
        UpdateTexts();
        
        mainMenuPanelGO.SetActive(true);
        levelSelectPanelGO.SetActive(false);
        gamePanelGO.SetActive(false);
        collectiblesPanelGO.SetActive(false);
    }

    public void OpenCollectiblesPanel()
    {
        AudioManager.instance.Click();
        
        // The collectibles manager prepares its content before its panel becomes visible.
        GameManager.instance.collectiblesManager.OpenPanel();
        
        collectiblesPanelGO.SetActive(true);
        
        mainMenuPanelGO.SetActive(false);
        levelSelectPanelGO.SetActive(false);
        gamePanelGO.SetActive(false);
    }

    void CloseAllPopup()
    {
        // Hides the overlays, the level end and pause panels and the bonus container. It shows the
        // hidden bonus open button and sets isBonusPanelOpen to false so the bonus state matches
        // what is on screen. Shop, rate and other menu popups are not touched.
        GameManager.instance.commonPopupBackgroundOverlay.SetActive(false);
        GameManager.instance.commonPopupBackgroundOverlay2.SetActive(false);
        GameManager.instance.levelCompletedPanelGO.SetActive(false);
        GameManager.instance.levelFailedPanelGO.SetActive(false);
        GameManager.instance.levelFailedTimedLevelPanelGO.SetActive(false);
        GameManager.instance.levelFailedSurviveModePanelGO.SetActive(false);
        GameManager.instance.surviveModeFinishPanelGo.SetActive(false);
        
        GameManager.instance.pausePanelGO.SetActive(false);
        GameManager.instance.bonusManager.hiddenOpenButtonGo.SetActive(true);
        GameManager.instance.bonusManager.isBonusPanelOpen = false;
        GameManager.instance.bonusManager.inGameBonusGameAreaOverlayGo.SetActive(false);
        GameManager.instance.bonusManager.bonusOpenContainerGo.SetActive(false);
    }

    public void SurvivalModeButtonClick()
    {
        AudioManager.instance.Click();
        
        // The first press shows the survival tutorial instead of starting and sets the flag; later
        // presses start straight away.
        if (!GameManager.instance.isSurvivalModeTutorialShowed)
        {
            GameManager.instance.isSurvivalModeTutorialShowed = true;
            GameManager.instance.ShowTransformWithAnimation(survivalModeTutorialPanelGo, 1);
        }
        else
        {
            StartSurvivalMode();
        }
    }

    public void StartSurvivalMode()
    {
        AudioManager.instance.Click();
        
        // Hides the overlay and the tutorial panel whether or not they were shown, so this works
        // from both the tutorial and the direct path.
        GameManager.instance.commonPopupBackgroundOverlay.SetActive(false);
        survivalModeTutorialPanelGo.SetActive(false);
        
        mainMenuPanelGO.SetActive(false);
        levelSelectPanelGO.SetActive(false);
        gamePanelGO.SetActive(true);

        // Survival runs on a LevelData built here rather than one taken from a level button: level
        // 5000, background 1, not a boss level, with isSurviveGameMode set.
        LevelData levelDataTemp = new LevelData();
        levelDataTemp.level = 5000;
        levelDataTemp.isBossLevel = false;
        levelDataTemp.background = 1;
        levelDataTemp.isSurviveGameMode = true;
        
        Analytics.CustomEvent("survivalModeStart");
        
        GameManager.instance.StartLevel(levelDataTemp);
    }

    public void ShowLevelSelect()
    {
        AudioManager.instance.Click();
        
        CloseAllPopup();
        
        mainMenuPanelGO.SetActive(false);
        levelSelectPanelGO.SetActive(true);
        gamePanelGO.SetActive(false);

        // Example: with levelCompleted 10, levels 1 to 11 are unlocked and level 11 is current, so
        // the list snaps to it.
        int levelCompleted = GetLevelCompleted();

        int currentLevel = 1;
        float animationDelay = 0;
        foreach (Transform tr in levelButtonsContainer2.transform)
        {
            bool isLocked = true;
            int starsCollectedAmount = 0;
            bool isCurrentLevel = false;

            if (levelCompleted + 1 >= currentLevel)
                isLocked = false;

            if (levelCompleted + 1 == currentLevel)
            {
                isCurrentLevel = true;
            }

            if (isCurrentLevel)
            {
                SnapTo(tr.GetComponent<RectTransform>());
            }
            
            starsCollectedAmount = GetStarsCollectedAmount(currentLevel);
            tr.GetComponent<LevelButton>().Init(isLocked, starsCollectedAmount, isCurrentLevel);

            // Only buttons strictly between levelCompleted - 6 and levelCompleted + 14 animate in,
            // each 0.05 s after the one before. With levelCompleted 10 that is levels 5 to 23,
            // with delays from 0 to 0.9 s. Other buttons are initialised but not animated.
            if (levelCompleted - 6 < currentLevel && levelCompleted + 14 > currentLevel)
            {
                tr.GetComponent<LevelButton>().AnimateIn(animationDelay);
                animationDelay += 0.05f;
            }
            
            currentLevel++;
        }
    }

    public void SnapTo(RectTransform target)
    {
        // Forces the layout to rebuild so the positions read below are current.
        Canvas.ForceUpdateCanvases();

        ScrollRect _scrollRect = levelButtonsScrollView.GetComponent<ScrollRect>();
        RectTransform _contentPanel = levelButtonsContainer.GetComponent<RectTransform>();
        
        Vector2 a = _scrollRect.transform.InverseTransformPoint(_contentPanel.position);
        Vector2 b = _scrollRect.transform.InverseTransformPoint(target.position);
        // The content position and the target position are both converted into the scroll view's
        // local space. Their difference is the content offset that brings the target to the scroll
        // view's origin. The y offset is then lowered by a further 250 units, and x is kept.
        Vector2 c = a - b;
        _contentPanel.anchoredPosition = new Vector2(_contentPanel.anchoredPosition.x, c.y - 250f);
    }

    int GetLevelCompleted()
    {
        return GameManager.instance.levelCompleted;
    }
    
    int GetStarsCollectedAmount(int _level)
    {
        // Levels with no entry in levelStats report 0 stars.
        if (GameManager.instance.levelStats.ContainsKey(_level))
        {
            return GameManager.instance.levelStats[_level].stars;
        }

        return 0;
    }

    public void SelectLevel(LevelData levelData)
    {
        // Levels above maximumPlayableLevel open Coming Soon instead of starting.
        if (GameManager.instance.maximumPlayableLevel >= levelData.level)
        {
            AudioManager.instance.Click();

            // Priority on a playable level: the rate prompt (when not rated, not dismissed this
            // session, and the level is one of those listed), then an uncollected chest reward,
            // and only then starting the level. The level does not start on a call that opens a
            // popup. Example: level 15 when unrated opens the rate panel; once it is closed the
            // session flag is set, so the next call proceeds.
            if (!GameManager.instance.isRated && !GameManager.instance.isRatePanelClosedAtCurrentSession &&
                (levelData.level == 5 || levelData.level == 15 || levelData.level == 26 || levelData.level == 34 || levelData.level == 45 ||
                        levelData.level == 53 || levelData.level == 60 || levelData.level == 70)
                )
                 OpenRatePanel();
            else if (levelData.isChestReward &&
                      !GameManager.instance.chestRewardManager.collectedChestRewards.Contains(levelData.level))
                GameManager.instance.chestRewardManager.OpenChestRewardPopup(levelData.level);
            else
            {
                mainMenuPanelGO.SetActive(false);
                levelSelectPanelGO.SetActive(false);
                gamePanelGO.SetActive(true);

                GameManager.instance.StartLevel(levelData);   
            }
        }
        else
        {
            AudioManager.instance.Click();
            
            Analytics.CustomEvent("OpenComingSoonPanel");
            
            GameManager.instance.ShowTransformWithAnimation(comingSoonPanelGO, 1);
        }
    }

    public void CloseComingSoonPanel()
    {
        Analytics.CustomEvent("CloseComingSoonPanel");
        
        AudioManager.instance.Click();
        
        GameManager.instance.HideTransformWithAnimation(comingSoonPanelGO, 1);
    }

    public void ExitButton()
    {
        Application.Quit();
    }

    public void CloseExitPanel()
    {
        AudioManager.instance.Click();
        
        GameManager.instance.HideTransformWithAnimation(exitGamePanelGO, 1);
    }

    public void OpenRatePanel()
    {
        Analytics.CustomEvent("OpenRatePanel");
        
        AudioManager.instance.Click();

        GameManager.instance.ShowTransformWithAnimation(ratePanelGO, 1);
    }

    public void CloseRatePanel()
    {
        Analytics.CustomEvent("CloseRatePanel");

        // Once set, this flag stops SelectLevel from showing the rate prompt again.
        GameManager.instance.isRatePanelClosedAtCurrentSession = true;
        
        AudioManager.instance.Click();
        
        GameManager.instance.HideTransformWithAnimation(ratePanelGO, 1);
    }
    
    public void OpenGameIsLivePanel()
    {
        AudioManager.instance.Click();

        // The flag is saved before the panel appears, so it counts as shown even if the app closes
        // while the panel is up.
        GameManager.instance.isGameIsLivePanelShowed = true;
        
        GameManager.instance.SaveGame();

        GameManager.instance.ShowTransformWithAnimation(gameIsLiveRatePanelGO, 1);
    }
    
    public void CloseGameIsLivePanel()
    {
        // Sets the same session flag as closing the rate panel, so it also suppresses
        // SelectLevel's rate prompt.
        GameManager.instance.isRatePanelClosedAtCurrentSession = true;
        
        AudioManager.instance.Click();
        
        GameManager.instance.HideTransformWithAnimation(gameIsLiveRatePanelGO, 1);
    }

    public void OpenMarket()
    {
        Analytics.CustomEvent("OpenMarket");

        // Marking the game as rated and saving before leaving the app keeps the rate prompt from
        // returning. The three close calls run whichever panel led here, and each logs its own
        // event and click.
        GameManager.instance.isRated = true;
        GameManager.instance.SaveGame();
        CloseRatePanel();
        
        CloseComingSoonPanel();
        
        CloseGameIsLivePanel();
        
        Application.OpenURL("market://details?id=com.elnozo.brick_breaker2");
    }
    
    /// <summary>
    /// Each of these store links logs an event and then opens a store page through a market URL; no
    /// panel is closed.
    /// </summary>
    public void OpenTapAdventures()
    {
        Analytics.CustomEvent("OpenTapAdventures");
        
        Application.OpenURL("market://details?id=com.elnozo.tap_adventures");
    }
    
    public void OpenWordFantasy()
    {
        Analytics.CustomEvent("OpenWordFantasy");
        
        Application.OpenURL("market://details?id=com.elnozo.wordconnect");
    }
    
    public void OpenMemoryMatching()
    {
        Analytics.CustomEvent("OpenMemoryMatching");
        
        Application.OpenURL("market://details?id=com.elnozo.food_memory");
    }

    public void OpenMoreGamesPanel()
    {
        Analytics.CustomEvent("OpenMoreGamesPanel");
        
        AudioManager.instance.Click();

        GameManager.instance.ShowTransformWithAnimation(moreGamesPanelGO, 1);
    }
    
    public void CloseMoreGamesPanel()
    {
        AudioManager.instance.Click();
        
        GameManager.instance.HideTransformWithAnimation(moreGamesPanelGO, 1);
    }
    
    public void OpenShopPanel()
    {
        AnalyticsEvent.ScreenVisit("Shop");

        AudioManager.instance.Click();

        // The shop opens only after the IAP manager has initialised; otherwise the
        // internet-required popup is shown.
        if (GameManager.instance.iapManager.IsInitialized())
        {
            // Uses 2 as the second argument, matching CloseShopPanel, while the other panels use
            // 1.
            GameManager.instance.ShowTransformWithAnimation(shopPanelGO, 2);
        }
        else
        {
            GameManager.instance.OpenInternetConnectionRequiredPopup();
        }
    }
    
    public void CloseShopPanel()
    {
        AudioManager.instance.Click();
        
        GameManager.instance.HideTransformWithAnimation(shopPanelGO, 2);
    }

    public void OpenContactPanel()
    {
        AudioManager.instance.Click();
        
        GameManager.instance.ShowTransformWithAnimation(contactPanelGo, 1);
    }
    
    public void CloseContactPanel()
    {
        AudioManager.instance.Click();
        
        GameManager.instance.HideTransformWithAnimation(contactPanelGo, 1);
    }

    public void SendEmailButtonClick()
    {
        // Opens the device mail client with a prefilled subject, then closes the contact panel.
        Application.OpenURL("mailto:support@studio.example?subject=LevelEditor&body=");
        CloseContactPanel();
    }

    /// <summary>
    /// Refreshes the coin and score labels from GameManager. Within this class it is called only
    /// from Start and OpenMainMenu.
    /// </summary>
    public void UpdateTexts()
    {
        coinsText.text = GameManager.instance.coins.ToString();
        scoreText.text = GameManager.instance.GetSumScore().ToString();
    }
}
