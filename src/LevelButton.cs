/*
 * A level-select button whose visuals and settings are set in the inspector. Init chooses which
 * backgrounds, lock, stars and pin are visible from the lock state, star count and whether this is
 * the next level to play. SelectLevel copies the settings into a LevelData and hands it to
 * MenuManager, but only once Init has unlocked the button. AnimateIn pops the button in by scaling
 * it up from zero. The bouncing pin tween is tagged with a fixed id, which OnDisable uses to kill
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class LevelButton : MonoBehaviour {

    public GameObject backgroundGO;
    public GameObject lockedBackgroundGO;
    public GameObject bossBackgroundGO;

    public GameObject lockGO;
    public GameObject starsGO;

    public GameObject stars1GO;
    public GameObject stars2GO;
    public GameObject stars3GO;
    public GameObject pinGO;

    public GameObject timedLevelImageGo;
    public GameObject colorizedLevelImageGo;

    public Text levelText;

    public int level;
    public bool isBossLevel;
    public bool isBigBossLevel;
    public int bossElementCount = 8; // starting brick, add +3 on each level
    public bool isBossElementBreakable;

    public int hitNeededForKill = 1;
    public bool isChestReward;
    public int background = 1; // 1 = normal bck, 2 - second background. (every FOURTH level can have second background)

    public bool isTimedLevel;
    public int timedLevelTime = 10;

    public bool isColorChangingLevel;

    /// <summary>
    /// Starts true, so a button that Init never reached ignores clicks; Init overwrites it.
    /// </summary>
    bool isLocked = true;

    public void SelectLevel() {
        if (isLocked) {
            return;
        }
        // LevelData has no big-boss field, so isBigBossLevel only affects the visuals picked in
        // Init.
        LevelData levelData = new LevelData { level = level, isBossLevel = isBossLevel, bossElementCount = bossElementCount, background = background, isBossElementBreakable = isBossElementBreakable, hitNeededForKill = hitNeededForKill, isChestReward = isChestReward, isTimedLevel = isTimedLevel, timedLevelTime = timedLevelTime, isColorChangingLevel = isColorChangingLevel };
        MenuManager.instance.SelectLevel(levelData);
    }


    public void Init(bool isLocked, int starCount, bool isNextLevel) {
        this.isLocked = isLocked;
        levelText.text = level.ToString();

        if (isTimedLevel)
        {
            timedLevelImageGo.SetActive(true);
        }
        else
        {
            timedLevelImageGo.SetActive(false);
        }

        if (isColorChangingLevel)
        {
            colorizedLevelImageGo.SetActive(true);
        }
        else
        {
            colorizedLevelImageGo.SetActive(false);
        }

        // LOCKED
        if (isLocked) {
            // Boss and big-boss levels keep the boss background even when locked; only ordinary
            // locked levels get the locked background.
            if (isBossLevel || isBigBossLevel) {
                bossBackgroundGO.SetActive(true);
                backgroundGO.SetActive(false);
                lockedBackgroundGO.SetActive(false);
            } else {
                bossBackgroundGO.SetActive(false);
                backgroundGO.SetActive(false);
                lockedBackgroundGO.SetActive(true);
            }

            pinGO.SetActive(false);

            lockGO.SetActive(true);
            starsGO.SetActive(false);
            levelText.gameObject.SetActive(false);
        }

        // UNLOCKED
        else {
            if (isBossLevel || isBigBossLevel) {
                bossBackgroundGO.SetActive(true);
                backgroundGO.SetActive(false);
                lockedBackgroundGO.SetActive(false);
            } else {
                bossBackgroundGO.SetActive(false);
                backgroundGO.SetActive(true);
                lockedBackgroundGO.SetActive(false);
            }

            levelText.gameObject.SetActive(true);
            lockGO.SetActive(false);
            starsGO.SetActive(true);
            pinGO.SetActive(false);

            // The next level to play shows a pin instead of stars: the pin starts at y 70 and
            // moves to 80 and back every 0.5 s, looping forever (-1).
            if (isNextLevel) {
                // show bouncing pin
                pinGO.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 70);
                pinGO.SetActive(true);

                Sequence mySequence = DOTween.Sequence();
                mySequence.Append(pinGO.transform.GetComponent<RectTransform>().DOAnchorPosY(80, 0.5f, false));
                mySequence.SetLoops(-1, LoopType.Yoyo);
                mySequence.Play();
                mySequence.SetId("twId");

                starsGO.SetActive(false);
            }

            // show stars
            if (starCount >= 1) {
                stars1GO.SetActive(true);
            }
            if (starCount >= 2) {
                stars2GO.SetActive(true);
            }
            if (starCount >= 3) {
                stars3GO.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Every button tags its pin tween with the same id, so disabling any one button kills the pin
    /// tweens of all buttons.
    /// </summary>
    private void OnDisable()
    {
        // kill all tweens with a certain ID
        DOTween.Kill("twId", true);
    }


    /// <summary>
    /// The scale is reset to zero first, so the 0.4 s grow to 1 (with OutBack overshoot) always
    /// starts from nothing, after the given delay.
    /// </summary>
    public void AnimateIn(float _delay = 0f) {
        // first hide, then anim in
        transform.localScale = Vector3.zero;
        transform.DOScale(1, 0.4f).SetEase(Ease.OutBack).SetDelay(_delay);
    }
}
