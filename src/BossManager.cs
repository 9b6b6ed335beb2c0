/*
 * Spawns a boss made of several elements at one random point and sends each along a closed,
 * looping Catmull-Rom path through the waypoints, with staggered delays. It keeps the list of
 * elements so their tweens can be paused, resumed or killed together. Only on boss levels, Update
 * pauses the tweens when play leaves PLAYING (except for BALL_LOST) and resumes them on return.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class BossManager : MonoBehaviour
{
    public GameObject bossElementPrefabGo;
    private float tweenDuration = 14f;
    public Transform[] waypoints;

    /// <summary>
    /// Tracks the pause state so Pause and Resume run only on transitions, not every frame.
    /// </summary>
    private bool isTweensPaused;
    /// <summary>
    /// Cleared by SpawnBoss and shrunk through ElementKilled.
    /// </summary>
    private List<GameObject> elements = new List<GameObject>();


    // Update is called once per frame
    void Update()
    {
        if (!GameManager.instance.currentLevelData.isBossLevel)
        {
            return;
        }
        if (GameManager.instance.playState == GameManager.PlayState.PLAYING && isTweensPaused)
        {
            isTweensPaused = false;
            ResumeTweens();
        }
        else
        {
            // BALL_LOST is excluded, so the boss keeps moving while a ball is lost.
            if (GameManager.instance.playState != GameManager.PlayState.PLAYING && GameManager.instance.playState != GameManager.PlayState.BALL_LOST && !isTweensPaused)
            {
                isTweensPaused = true;
                PauseTweens();
            }
        }
    }

    public void KillTweens()
    {
        foreach (GameObject element in elements)
        {
            element.transform.DOKill();
        }
    }

    public void PauseTweens()
    {
        foreach (GameObject element in elements)
        {
            element.transform.DOPause();
        }
    }

    public void ResumeTweens()
    {
        foreach (GameObject element in elements)
        {
            element.transform.DOPlay();
        }
    }

    public void ElementKilled(GameObject element)
    {
        elements.Remove(element);
    }

    public void SpawnBoss(int _elementCount = 8)
    {
        // x lies in [-2.5, 2.5] and y between -3 and 4. All elements start at this same point.
        Vector3 spawnPosition = new Vector3(Random.Range(-2.5f, 2.5f), Random.Range(4f, -3.0f), 0);
        elements.Clear();

        Vector3[] path = new Vector3[waypoints.Length];
        int i = 0;
        foreach (Transform waypoint in waypoints)
        {
            path[i] = new Vector3(waypoint.position.x, waypoint.position.y, waypoint.position.z);
            i++;
        }
        int spriteIndex = 0;
        // Sprite indices cycle 0, 1, 2. Element j gets sorting order 30 - j, so with 8 elements
        // the orders run 29 down to 22 and earlier elements draw on top.
        for (int j = 1; j <= _elementCount; j++)
        {
            elements.Add(SpawnElement(j, spriteIndex, spawnPosition));
            spriteIndex++;
            if (spriteIndex >= 3)
            {
                spriteIndex = 0;
            }
        }
        float delay = 0;
        foreach (GameObject element in elements)
        {
            element.transform.DOPath(path, tweenDuration, PathType.CatmullRom, PathMode.Full3D, 5, Color.red).SetOptions(true).SetEase(Ease.Linear).SetDelay(delay).
            SetLoops(-1);
            // Each element starts 14 / 100 = 0.14 s after the previous one, so the eighth trails
            // the first by 0.98 s along the path.
            delay += tweenDuration / 100f;
        }
        // Tweens start paused; Update resumes them once play is PLAYING.
        PauseTweens();
    }

    GameObject SpawnElement(int index, int spriteIndex, Vector3 _spawnPosition)
    {
        GameObject _gameObject = Instantiate(bossElementPrefabGo, GameManager.instance.activeElementsContainer.transform);
        _gameObject.transform.position = _spawnPosition;
        _gameObject.GetComponent<BossElement>().SetOrderInLayer(30 - index, spriteIndex);
        return _gameObject;
    }
}
