/*
 * Runs the in-game bonus shop. A button slides the bonus panel in, pauses play and fades in an
 * overlay, and closing the panel reverses all three. Each bonus button records its type in
 * bonusForMovie, then either spends coins and activates the bonus through GameManager or opens the
 * not-enough-coins popup. From that popup the player can go to the shop or watch an ad, and a
 * finished ad closes the popup and panel and activates whatever bonusForMovie holds.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.Advertisements;

public class BonusManager : MonoBehaviour
{
    public GameObject inGameBonusGameAreaOverlayGo;
    public GameObject bonusOpenContainerGo;
    public GameObject hiddenOpenButtonGo;
    public GameObject notEnoughCoinsPopupGo;

    public Button watchAMovieButton;

    /// <summary>
    /// Set true only when the slide-in tween completes and set false when the slide-out completes,
    /// so it stays false during the 0.2 s opening animation.
    /// </summary>
    public bool isBonusPanelOpen = false;
    /// <summary>
    /// Remembers the last bonus button pressed so that AdCallback grants that bonus; it is reset to
    /// NONE after a finished ad.
    /// </summary>
    public BonusManager.BonusType bonusForMovie = BonusManager.BonusType.NONE;

    public enum BonusType
    {
        NONE = 0,
        MULTIBALL = 1,
        EXPLOSIVE = 2,
        FIREBALL = 3,
        SHIELD = 4,
        ROCKET = 5,
        MAGNET = 6,
        BIGGER = 7
    }

    public void OpenBonusContainer()
    {
        AudioManager.instance.Click();
        Analytics.CustomEvent("OpenBonusContainer");
        // The click sound and analytics event fire even when the panel is already open; only the
        // opening steps are skipped.
        if (isBonusPanelOpen)
        {
            return;
        }
        hiddenOpenButtonGo.SetActive(false);
        // Alpha is zeroed before activation so the overlay fades in from transparent instead of
        // appearing fully visible for a frame.
        CanvasGroup gameAreaOverlayCanvasGroup = inGameBonusGameAreaOverlayGo.GetComponent<CanvasGroup>();
        gameAreaOverlayCanvasGroup.alpha = 0;
        inGameBonusGameAreaOverlayGo.SetActive(true);
        gameAreaOverlayCanvasGroup.DOFade(1, .2f);
        // Pausing stops butterfly physics and spawning, because both check playState every step.
        GameManager.instance.playState = GameManager.PlayState.PAUSED;
        // The panel is placed at anchored x 240 and slid to -64 over 0.2 s; CloseBonusContainer
        // slides it back to 240 before deactivating it.
        bonusOpenContainerGo.GetComponent<RectTransform>().anchoredPosition = new Vector2(240f, 0f);
        bonusOpenContainerGo.SetActive(true);
        bonusOpenContainerGo.GetComponent<RectTransform>().DOAnchorPosX(-64f, 0.2f, false).SetEase(Ease.OutQuad).OnComplete(delegate
        {
            isBonusPanelOpen = true;
        });
    }

    public void CloseBonusContainerButtonClick()
    {
        AudioManager.instance.Click();
        CloseBonusContainer();
    }

    /// <summary>
    /// Play resumes at once, while the overlay and panel are hidden only after their 0.2 s tweens
    /// finish. Purchases and a finished ad also call this, which is why it plays no click sound.
    /// </summary>
    public void CloseBonusContainer()
    {
        hiddenOpenButtonGo.SetActive(true);
        inGameBonusGameAreaOverlayGo.GetComponent<CanvasGroup>().DOFade(0f, .2f).OnComplete(delegate
        {
            inGameBonusGameAreaOverlayGo.SetActive(false);
        });
        GameManager.instance.playState = GameManager.PlayState.PLAYING;
        bonusOpenContainerGo.GetComponent<RectTransform>().DOAnchorPosX(240f, 0.2f, false).SetEase(Ease.InQuad).OnComplete(delegate
        {
            bonusOpenContainerGo.SetActive(false);
            isBonusPanelOpen = false;
        });
    }

    private void Start()
    {
        bonusOpenContainerGo.SetActive(false);
        hiddenOpenButtonGo.SetActive(true);
    }

    public void ShowNotEnoughCoinsPopup()
    {
        Analytics.CustomEvent("BonusContainerShowNotEnoughCoinsPopup");
        // Shown when a bonus costs more than the player has; the caller has already set
        // bonusForMovie, so the popup's ad button rewards that bonus.
        GameManager.instance.ShowTransformWithAnimation(notEnoughCoinsPopupGo, GameManager.PopupOpenType.SCALE);
    }

    public void CloseNotEnoughCoinsPopup()
    {
        AudioManager.instance.Click();
        GameManager.instance.HideTransformWithAnimation(notEnoughCoinsPopupGo, GameManager.PopupOpenType.SCALE);
    }

    public void GetMoreInTheShopButtonPress()
    {
        AudioManager.instance.Click();
        // Hides the shared popup backdrop and the popup directly, without the scale animation,
        // before switching to the shop panel.
        GameManager.instance.commonPopupBackgroundOverlay.SetActive(false);
        notEnoughCoinsPopupGo.SetActive(false);
        MenuManager.instance.OpenShopPanel();
    }

    /// <summary>
    /// If no ad is ready, the internet-required popup is shown instead.
    /// </summary>
    public void ActivateByWatchAMovieButtonPress()
    {
        Analytics.CustomEvent("BonusContainerActivateByWatchAMovieButtonPress");
        if (Advertisement.IsReady())
        {
            // Disabled until AdCallback runs so a second press cannot start another ad; AdCallback
            // re-enables it for every result.
            watchAMovieButton.interactable = false;
            ShowOptions options = new ShowOptions {
                resultCallback = AdCallback
            };
            Advertisement.Show(options);
            return;
        }
        GameManager.instance.OpenInternetConnectionRequiredPopup();
    }

    public void AdCallback(ShowResult result)
    {
        watchAMovieButton.interactable = true;
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown. bonusForMovie:" + this.bonusForMovie);
                // Closing the popup and the panel also sets play back to PLAYING before the bonus
                // starts.
                CloseNotEnoughCoinsPopup();
                CloseBonusContainer();
                // A finished ad grants the bonus without deducting any coins.
                if (bonusForMovie == BonusManager.BonusType.MULTIBALL)
                {
                    GameManager.instance.ActivateMultiballBonus();
                }
                else if (bonusForMovie == BonusManager.BonusType.EXPLOSIVE)
                {
                    GameManager.instance.ActivateExplosiveBonus();
                }
                else if (bonusForMovie == BonusManager.BonusType.FIREBALL)
                {
                    GameManager.instance.ActivateFireballBonus();
                }
                else if (bonusForMovie == BonusManager.BonusType.SHIELD)
                {
                    GameManager.instance.ActivateShieldBonus();
                }
                else if (bonusForMovie == BonusManager.BonusType.MAGNET)
                {
                    GameManager.instance.ActivateMagnetBonus();
                }
                else if (bonusForMovie == BonusManager.BonusType.BIGGER)
                {
                    GameManager.instance.ActivateBiggerPaddleBonus();
                }
                // Reset so that a later ad shown without first pressing a bonus button grants
                // nothing.
                bonusForMovie = BonusManager.BonusType.NONE;
                break;
            // Skipped and failed ads only log. The popups stay open and bonusForMovie keeps its
            // value, so the player can try again.
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }
    }

    /// <summary>
    /// All six buy methods share this flow. Prices are 120 coins for multiball, 310 for explosive,
    /// 350 for fireball, 220 for shield, and 90 each for magnet and bigger.
    /// </summary>
    public void MultiballButtonPress()
    {
        Analytics.CustomEvent("MultiballButtonPress");
        AudioManager.instance.Click();
        // Recorded before the coin check so the ad path knows which bonus was wanted if the player
        // cannot pay.
        bonusForMovie = BonusType.MULTIBALL;
        // The check is inclusive. With exactly 120 coins the purchase succeeds and leaves 0; with
        // 100 coins the popup opens and the balance is unchanged.
        if (GameManager.instance.coins >= 120)
        {
            GameManager.instance.coins = GameManager.instance.coins - 120;
            GameManager.instance.UpdateCoinsText();
            // The deduction is saved before the panel closes and the bonus starts.
            GameManager.instance.SaveGame();
            CloseBonusContainer();
            GameManager.instance.ActivateMultiballBonus();
            return;
        }
        ShowNotEnoughCoinsPopup();
    }

    public void ExplosiveButtonPress()
    {
        Analytics.CustomEvent("ExplosiveButtonPress");
        AudioManager.instance.Click();
        bonusForMovie = BonusType.EXPLOSIVE;
        if (GameManager.instance.coins >= 310)
        {
            GameManager.instance.coins = GameManager.instance.coins - 310;
            GameManager.instance.UpdateCoinsText();
            GameManager.instance.SaveGame();
            CloseBonusContainer();
            GameManager.instance.ActivateExplosiveBonus();
            return;
        }
        ShowNotEnoughCoinsPopup();
    }

    public void FireballButtonPress()
    {
        Analytics.CustomEvent("FireballButtonPress");
        AudioManager.instance.Click();
        bonusForMovie = BonusType.FIREBALL;
        if (GameManager.instance.coins >= 350)
        {
            GameManager.instance.coins = GameManager.instance.coins - 350;
            GameManager.instance.UpdateCoinsText();
            GameManager.instance.SaveGame();
            CloseBonusContainer();
            GameManager.instance.ActivateFireballBonus();
            return;
        }
        ShowNotEnoughCoinsPopup();
    }

    public void ShieldButtonPress()
    {
        Analytics.CustomEvent("ShieldButtonPress");
        AudioManager.instance.Click();
        bonusForMovie = BonusType.SHIELD;
        if (GameManager.instance.coins >= 220)
        {
            GameManager.instance.coins = GameManager.instance.coins - 220;
            GameManager.instance.UpdateCoinsText();
            GameManager.instance.SaveGame();
            CloseBonusContainer();
            GameManager.instance.ActivateShieldBonus();
            return;
        }
        ShowNotEnoughCoinsPopup();
    }

    public void MagnetButtonPress()
    {
        Analytics.CustomEvent("MagnetButtonPress");
        AudioManager.instance.Click();
        bonusForMovie = BonusType.MAGNET;
        // Magnet and bigger both cost 90, so a balance of 100 coins leaves 10 after buying either
        // one.
        if (GameManager.instance.coins >= 90)
        {
            GameManager.instance.coins = GameManager.instance.coins - 90;
            GameManager.instance.UpdateCoinsText();
            GameManager.instance.SaveGame();
            CloseBonusContainer();
            GameManager.instance.ActivateMagnetBonus();
            return;
        }
        ShowNotEnoughCoinsPopup();
    }

    public void BiggerButtonPress()
    {
        Analytics.CustomEvent("BiggerButtonPress");
        AudioManager.instance.Click();
        bonusForMovie = BonusType.BIGGER;
        if (GameManager.instance.coins >= 90)
        {
            GameManager.instance.coins = GameManager.instance.coins - 90;
            GameManager.instance.UpdateCoinsText();
            GameManager.instance.SaveGame();
            CloseBonusContainer();
            GameManager.instance.ActivateBiggerPaddleBonus();
            return;
        }
        ShowNotEnoughCoinsPopup();
    }
}
