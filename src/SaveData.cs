/*
 * Serializable container for all persisted progress, which SaveManager writes as JSON. Collections
 * start empty rather than null, so a new SaveData can be filled straight away.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SaveData
{
    /// <summary>
    /// New objects get 1; a loaded file's stored value replaces it.
    /// </summary>
    public int fileVersion = 1;
    public int levelCompleted;
    public int coins;
    public Dictionary<int, LevelStat> levelStats = new Dictionary<int, LevelStat>();
    public bool isRated;
    public bool isGameIsLivePanelShowed = false;
    public int notOpenedGifts = 0;
    public List<string> collectedCollectibles = new List<string>();
    public List<Upgrade> availableUpgrades = new List<Upgrade>();
    public DateTime lastDailyRewardUsed;
    public int dailyRewardUsedCount;
    public List<int> collectedChestRewards = new List<int>();
    public bool isTutorialShowed;
    public bool isSurvivalModeTutorialShowed;
    public int surviveModeRecordBricksDestroyed;
    public int surviveModeRecordTime;
}
