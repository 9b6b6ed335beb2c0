/*
 * Tracks game start and game over with static flags and reacts to the Jump button. The first press
 * hides the main menu; after game over, a press clears both flags and reloads the MainGame scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager_script : MonoBehaviour
{
    public GameObject mainMenuPanel;
    public GameObject gameOverPanel;

    public static bool startGame = false;
    public static bool gameOver;
    // Update is called once per frame
    void Update()
    {
        if (Input.GetButtonDown("Jump") && !startGame)
        {
            startGame = true;
            mainMenuPanel.SetActive(false);
        }

        if (Input.GetButtonDown("Jump") && gameOver)
        {
            startGame = false;
            gameOver = false;
            SceneManager.LoadScene("MainGame");
        }
    }
}
