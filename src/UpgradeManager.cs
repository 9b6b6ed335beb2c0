/*
 * Keeps one Upgrade per UpgradeType in availableUpgrades, in enum order, so an enum value is also
 * a list index. The getters turn levels into gameplay values and prices. LoadData lays saved
 * levels over a fresh list, and BuyUpgrade checks the cap and the coins, charges, levels up, saves
 * and refreshes the popup's texts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class Upgrade
{
    public UpgradeManager.UpgradeType type;
    public int level;
}

/// <summary>
/// Upgrades bought for coins. Each getter gives its value from its upgrade's level; level 0 is the
/// game's starting value and every level up to maxLevel costs more than the one before.
/// </summary>
public class UpgradeManager : MonoBehaviour
{
    public enum UpgradeType { PADDLE_SIZE, DROP_CHANCE, MAGNET_TIME, ROCKET_TIME, FIREBALL_TIME, BOMB_RADIUS, COIN_AMOUNT }

    public GameObject upgradesPopupGo;
    public List<Text> levelTexts = new List<Text>(); //one for each UpgradeType, in its order
    /// <summary>
    /// Read at the same index as levelTexts, so it needs at least as many entries or UpdateTexts
    /// throws.
    /// </summary>
    public List<Text> priceTexts = new List<Text>();
    public int maxLevel = 2;
    public int priceStep = 200;

    public List<Upgrade> availableUpgrades = StartingUpgrades();

    static List<Upgrade> StartingUpgrades()
    {
        List<Upgrade> upgrades = new List<Upgrade>();
        // Enum.GetValues returns the values in ascending order, 0 to 6 here, so entry i holds type
        // i.
        foreach (UpgradeType type in Enum.GetValues(typeof(UpgradeType)))
        {
            upgrades.Add(new Upgrade { type = type, level = 0 });
        }
        return upgrades;
    }

    public void LoadData(List<Upgrade> _upgrades)
    {
        // Starting from a fresh list means types missing from the save stay at level 0, and a type
        // saved twice keeps its later level.
        availableUpgrades = StartingUpgrades();
        foreach (Upgrade saved in _upgrades)
        {
            availableUpgrades[(int)saved.type].level = saved.level;
        }
    }

    int GetLevel(UpgradeType _type)
    {
        return availableUpgrades[(int)_type].level;
    }

    /// <summary>
    /// Dividing by maxLevel + 1 stops the top level one step short of the maximum: with the numbers
    /// below and maxLevel 2, sizes are 1.4, 1.8 and 2.2.
    /// </summary>
    public float GetPaddleStartingSize()
    {
        //paddleDefaultSizeX (1.4) at level 0, growing toward paddleMaxSizeX (2.6) and leaving room for the bigger bonus
        return GameManager.paddleDefaultSizeX + GetLevel(UpgradeType.PADDLE_SIZE) * (GameManager.instance.paddleMaxSizeX - GameManager.paddleDefaultSizeX) / (maxLevel + 1);
    }

    public float GetfallingElementDropPercentage()
    {
        //low, medium, high: 5, 10, 15
        return 5 + 5 * GetLevel(UpgradeType.DROP_CHANCE);
    }

    /// <summary>
    /// 10, 12.5 and 15 s for levels 0 to 2; the rocket and fireball times below follow the same
    /// rule.
    /// </summary>
    public float GetMagnetBonusTime()
    {
        return 10 + 2.5f * GetLevel(UpgradeType.MAGNET_TIME);
    }

    public float GetRocketBonusTime()
    {
        return 10 + 2.5f * GetLevel(UpgradeType.ROCKET_TIME);
    }

    public float GetFireballBonusTime()
    {
        return 10 + 2.5f * GetLevel(UpgradeType.FIREBALL_TIME);
    }

    public float GetBombRadius()
    {
        return 1 + 0.25f * GetLevel(UpgradeType.BOMB_RADIUS);
    }

    public int GetFallingCoinMaxAmount()
    {
        return 6 + GetLevel(UpgradeType.COIN_AMOUNT);
    }

    /// <summary>
    /// Cost of the next level: with priceStep 200, going from level 0 to 1 costs 200 and from 1 to
    /// 2 costs 400.
    /// </summary>
    public int GetPrice(UpgradeType _type)
    {
        return priceStep * (GetLevel(_type) + 1);
    }

    public void OpenUpgradesPopup()
    {
        AudioManager.instance.Click();
        UpdateTexts();
        GameManager.instance.ShowTransformWithAnimation(upgradesPopupGo, 1);
    }

    public void CloseUpgradesPopup()
    {
        AudioManager.instance.Click();
        GameManager.instance.HideTransformWithAnimation(upgradesPopupGo, 1);
    }

    /// <summary>
    /// _type indexes availableUpgrades, which StartingUpgrades builds in UpgradeType order. At the
    /// top level it only plays the click; short of coins it opens the not-enough-money popup and
    /// changes nothing.
    /// </summary>
    public void BuyUpgrade(int _type)
    {
        AudioManager.instance.Click();
        Upgrade upgrade = availableUpgrades[_type];
        if (upgrade.level >= maxLevel)
        {
            return;
        }
        int price = GetPrice(upgrade.type);
        if (GameManager.instance.coins < price)
        {
            GameManager.instance.OpenNotEnoughMoneyToUpgradePopup();
            return;
        }
        GameManager.instance.coins -= price;
        upgrade.level++;
        GameManager.instance.UpdateCoinsText();
        MenuManager.instance.UpdateTexts();
        GameManager.instance.SaveGame();
        UpdateTexts();
    }

    void UpdateTexts()
    {
        // Stops at the shorter of levelTexts and availableUpgrades, so upgrades without a label
        // are simply not shown.
        for (int i = 0; i < levelTexts.Count && i < availableUpgrades.Count; i++)
        {
            Upgrade upgrade = availableUpgrades[i];
            levelTexts[i].text = "Level " + (upgrade.level + 1) + "/" + (maxLevel + 1);
            priceTexts[i].text = upgrade.level >= maxLevel ? "MAX" : GetPrice(upgrade.type).ToString();
        }
    }
}
