/*
 * When lastDailyRewardUsed falls on an earlier date than today (an unset field holds
 * DateTime.MinValue), Start adds dailyRewardCoins, stamps the time, saves, refreshes the coin
 * texts and shows the popup that CloseDailyRewardPopup later hides.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Grants the coin reward once a day, at the first start on a day after the last reward.
/// </summary>
public class DailyRewardManager : MonoBehaviour
{
    public DateTime lastDailyRewardUsed;
    public int dailyRewardUsedCount;

    public GameObject dailyRewardPopupGo;
    public Text dailyRewardText;
    public int dailyRewardCoins = 50;

    void Start()
    {
        // Only dates are compared: a reward taken at 23:59 allows the next one at 00:01, and a
        // stamp dated after today grants nothing until that date has passed.
        if (lastDailyRewardUsed.Date < DateTime.Now.Date)
        {
            GameManager.instance.coins += dailyRewardCoins;
            dailyRewardUsedCount++;
            lastDailyRewardUsed = DateTime.Now;
            GameManager.instance.SaveGame();
            GameManager.instance.UpdateCoinsText();
            MenuManager.instance.UpdateTexts();
            dailyRewardText.text = "+" + dailyRewardCoins;
            GameManager.instance.ShowTransformWithAnimation(dailyRewardPopupGo, 1);
        }
    }

    public void CloseDailyRewardPopup()
    {
        AudioManager.instance.Click();
        GameManager.instance.HideTransformWithAnimation(dailyRewardPopupGo, 1);
    }
}
