/*
 * Runs the level-reward chest popup. Opening it resets three closed chests and decides the reward
 * in advance: a gift box 30 percent of the time, otherwise a coin amount scaled by level. The
 * first chest the player taps reveals that reward, and isOpened blocks the other two. Claiming
 * records the level in collectedChestRewards, credits the reward, saves, and refreshes the
 * ChestRewardUi markers under chestRewardsParentTransform.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChestRewardManager : MonoBehaviour
{
    /// <summary>
    /// Levels whose chest has been claimed; this list decides which markers show as opened.
    /// </summary>
    public List<int> collectedChestRewards = new List<int>();

    public Transform chestRewardsParentTransform;

    public GameObject popupGo;
    public Text levelText;

    public GameObject chest1OpenGo;
    public GameObject chest1CloseGo;
    public GameObject chest1TextGo;
    public Text chest1Text;

    public GameObject chest2OpenGo;
    public GameObject chest2CloseGo;
    public GameObject chest2TextGo;
    public Text chest2Text;

    public GameObject chest3OpenGo;
    public GameObject chest3CloseGo;
    public GameObject chest3TextGo;
    public Text chest3Text;

    public GameObject continueButtonGo;

    /// <summary>
    /// True once a chest in the current popup has been opened; it is reset each time the popup
    /// opens.
    /// </summary>
    public bool isOpened = false;

    private int selectedLevel;
    private int coinsAmount;
    private bool isGift;

    // Start is called before the first frame update
    void Start()
    {
        UpdateLevelChests();
    }

    public void OpenChestRewardPopup(int _selectedLevel)
    {
        isOpened = false;
        selectedLevel = _selectedLevel;
        levelText.text = "You've reached level " + selectedLevel + "!";
        chest1OpenGo.SetActive(false);
        chest1TextGo.SetActive(false);
        chest1CloseGo.SetActive(true);

        chest2OpenGo.SetActive(false);
        chest2TextGo.SetActive(false);
        chest2CloseGo.SetActive(true);

        chest3OpenGo.SetActive(false);
        chest3TextGo.SetActive(false);
        chest3CloseGo.SetActive(true);

        continueButtonGo.SetActive(false);

        // The reward is fixed here, before a chest is chosen, so whichever chest is tapped shows
        // the same outcome.
        if (Random.Range(0, 100) < 30)
        {
            isGift = true;
        }
        else
        {
            isGift = false;
        }
        // The upper bound is exclusive, so at level 5 the amount is 125 to 154 coins.
        coinsAmount = Random.Range(120 + selectedLevel, 150 + selectedLevel);
        GameManager.instance.ShowTransformWithAnimation(popupGo, GameManager.PopupOpenType.SCALE);
    }

    public void CloseChestRewardPopup()
    {
        GameManager.instance.HideTransformWithAnimation(popupGo, GameManager.PopupOpenType.SCALE);
    }

    public void ContinueButtonClick()
    {
        CloseChestRewardPopup();
    }

    private void ChestOpened()
    {
        if (isGift)
        {
            // A gift is only added to the count of unopened gifts, while coins go straight into
            // the balance.
            GameManager.instance.notOpenedGifts++;
        }
        else
        {
            GameManager.instance.coins += coinsAmount;
        }
        collectedChestRewards.Add(selectedLevel);
        // The game is saved before the coins text and chest markers refresh.
        GameManager.instance.SaveGame();
        GameManager.instance.UpdateCoinsText();
        UpdateLevelChests();
    }

    private void UpdateLevelChests()
    {
        foreach (Transform _tempCurrentElement in chestRewardsParentTransform)
        {
            ChestRewardUi _tempUi = _tempCurrentElement.GetComponent<ChestRewardUi>();
            // Unity's object-to-bool conversion skips children that have no ChestRewardUi
            // component.
            if (_tempUi == true)
            {
                if (collectedChestRewards.Contains(_tempUi.level))
                {
                    _tempUi.SetToOpened();
                }
                else
                {
                    _tempUi.SetToClosed();
                }
            }
        }
    }

    public void OpenChest1()
    {
        if (isOpened)
        {
            return;
        }
        isOpened = true;
        // The continue button stays hidden until a chest is opened.
        continueButtonGo.SetActive(true);
        chest1OpenGo.SetActive(true);
        chest1TextGo.SetActive(true);
        chest1CloseGo.SetActive(false);
        SetChestText(chest1Text);
        ChestOpened();
    }

    private void SetChestText(Text chestText)
    {
        if (isGift)
        {
            chestText.text = "1 gift box";
        }
        else
        {
            chestText.text = coinsAmount + " coins";
        }
    }

    public void OpenChest2()
    {
        if (isOpened)
        {
            return;
        }
        isOpened = true;
        continueButtonGo.SetActive(true);
        chest2OpenGo.SetActive(true);
        chest2TextGo.SetActive(true);
        chest2CloseGo.SetActive(false);
        SetChestText(chest2Text);
        ChestOpened();
    }

    public void OpenChest3()
    {
        if (isOpened)
        {
            return;
        }
        isOpened = true;
        continueButtonGo.SetActive(true);
        chest3OpenGo.SetActive(true);
        chest3TextGo.SetActive(true);
        chest3CloseGo.SetActive(false);
        SetChestText(chest3Text);
        ChestOpened();
    }
}
