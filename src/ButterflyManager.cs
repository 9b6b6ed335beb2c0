/*
 * Spawns butterflies during play. Every 5 seconds while playing, a roll may spawn one, with odds
 * that fall as more butterflies are alive, up to 3 alive at once and 10 per level. Butterfly.Kill
 * calls Dead to free a slot, and StartLevel and ReleaseBall push the next check later.
 */
using UnityEngine;

public class ButterflyManager : MonoBehaviour
{
    public GameObject butterflyPrefabGo;

    public Transform butterflyContainerTransform;

    public int activeButterlyCount = 0;

    private int currentLevelAllTimeButterflyCount = 0;

    private float lastSpawnCheckTime = 0f;

    private int maxButterflyCount = 3;

    private int maxButterflyPerLevelCount = 10;

    private float spawnCheckInterval = 5f;

    public void SpawnButterfly()
    {
        // Both counters rise only here, and the per-level total does not fall until StartLevel
        // resets it.
        if (activeButterlyCount < maxButterflyCount && currentLevelAllTimeButterflyCount < maxButterflyPerLevelCount)
        {
            activeButterlyCount++;
            currentLevelAllTimeButterflyCount++;
            GameObject _tempButterfly = Instantiate(butterflyPrefabGo, butterflyContainerTransform);
            _tempButterfly.GetComponent<Butterfly>().StartFlying();
        }
    }

    public void StartLevel()
    {
        activeButterlyCount = 0;
        currentLevelAllTimeButterflyCount = 0;
        foreach (Transform child in butterflyContainerTransform)
        {
            Destroy(child.gameObject);
        }
        // A check fires once lastSpawnCheckTime + 5 has passed, so the first comes 5.5 + 5 = 10.5
        // s after the level starts; after ReleaseBall it comes 6 + 5 = 11 s later.
        lastSpawnCheckTime = Time.time + spawnCheckInterval * 1.1f;
    }

    public void ReleaseBall()
    {
        lastSpawnCheckTime = Time.time + spawnCheckInterval * 1.2f;
    }

    public void Dead()
    {
        // Clamped so that extra calls cannot push the count below zero.
        activeButterlyCount--;
        if (activeButterlyCount < 0)
        {
            activeButterlyCount = 0;
        }
    }

    void Update()
    {
        if (GameManager.instance.playState != GameManager.PlayState.PLAYING)
        {
            return;
        }
        if ((lastSpawnCheckTime + spawnCheckInterval) < Time.time)
        {
            lastSpawnCheckTime = Time.time;
            int _spawnChanceCount;
            // The spawn chance per check is 60 percent with none alive, 30 with one, and 15 with
            // two or more.
            if (activeButterlyCount == 0)
            {
                _spawnChanceCount = 60;
            }
            else if (activeButterlyCount == 1)
            {
                _spawnChanceCount = 30;
            }
            else
            {
                _spawnChanceCount = 15;
            }
            if (Random.Range(0, 100) < _spawnChanceCount)
            {
                SpawnButterfly();
            }
        }
    }
}
