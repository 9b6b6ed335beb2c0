/*
 * Waits 0.5 s after Start, then loads the "Game" scene asynchronously in a coroutine and copies
 * the load progress into the loading bar fill each frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Preloading : MonoBehaviour
{
    public Image loadingBarFill;
    public bool isLoaded;

    void Start()
    {
        Invoke("StartLoad", 0.5f);
    }

    void StartLoad()
    {
        StartCoroutine(AsynchronousLoad());
    }

    IEnumerator AsynchronousLoad()
    {
        AsyncOperation async = SceneManager.LoadSceneAsync("Game");

        while (!async.isDone)
        {
            // isLoaded becomes true once progress passes 0.8 and is never reset here.
            if(async.progress > 0.8f)
                isLoaded = true;
            
            loadingBarFill.fillAmount = async.progress;
            yield return null;
        }
    }
}
