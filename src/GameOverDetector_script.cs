/*
 * When a Ball-tagged object hits this collider, it destroys the ball, sets the static game-over
 * flag and shows the panel.
 */
using UnityEngine;

public class GameOverDetector_script : MonoBehaviour
{
    public GameObject gameOverPanel;
    
    private void OnCollisionEnter2D(Collision2D coll)
    {
        if(coll.gameObject.tag == "Ball")
        {
            Destroy(coll.gameObject);
            GameManager_script.gameOver = true;
            gameOverPanel.SetActive(true);
        }
    }
}
