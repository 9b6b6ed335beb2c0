using System;

[Serializable]
public class LevelData
{
    public int level = 1;
    public bool isBossLevel;
    public int bossElementCount = 8; // starting brick, add +3 on each level
    public bool isBossElementBreakable;

    public int hitNeededForKill = 1;
    public bool isChestReward;
    public int background = 1; // 1 = normal bck, 2 - second background. (every FOURTH level can have second background)

    public bool isTimedLevel;
    public int timedLevelTime = 10;

    public bool isColorChangingLevel;

    public bool isSurviveGameMode;
}

[Serializable]
public class LevelStat
{
    public int stars;
    public int time;
    public bool isTimedLevel;
}
