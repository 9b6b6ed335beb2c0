/*
 * A projectile that stays still until Launch is called, then moves straight up at 6 units per
 * second through Rigidbody2D.MovePosition in FixedUpdate, holding still while the game is paused.
 * Hitting a brick reports it to GameManager as a ball hit and destroys the rocket; hitting a
 * border just destroys it.
 */
using UnityEngine;

public class Rocket : MonoBehaviour
{
    public Rigidbody2D rb2D;

    private bool isLaunched = false;

    void FixedUpdate()
    {
        if(!isLaunched)
            return;
        
        if(GameManager.instance.playState == GameManager.PlayState.PAUSED) return;

        // With Unity's default fixed step of 0.02 s, that is 0.12 units per physics step.
        rb2D.MovePosition(rb2D.position + new Vector2(0, 6) * Time.fixedDeltaTime);
    }

    public void Launch()
    {
        isLaunched = true;
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.tag == "Brick")
        {
            GameManager.instance.BrickHitByBall(collision.gameObject);
            Destroy(gameObject);
        }
        
        if (collision.gameObject.tag == "Border")
        {
            Destroy(gameObject);
        }
    }
}
