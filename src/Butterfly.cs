/*
 * Drives one butterfly enemy. On Start it rolls a toughness tier that sets the hits needed, the
 * coin drop chance and the tint; StartFlying then places it, grows it in and pushes it off.
 * FixedUpdate keeps it moving at constant speed and freezes the body while play is paused. Ball
 * collisions count toward Kill, which may drop a coin, plays a death effect, tells
 * ButterflyManager the butterfly is gone and destroys it.
 */
using DG.Tweening;
using UnityEngine;

public class Butterfly : MonoBehaviour
{
    private bool isAfterBounce;
    private Rigidbody2D rb2D;

    public SpriteRenderer spriteRenderer;

    private int hitCount = 0;

    private bool isKilled;

    private int hitNeedsForKill = 2;

    public float initialForce = 60f;

    private float maxVelocity = 0.9f;

    private int dropPercentage = 15;

    void Awake()
    {
        rb2D = GetComponent<Rigidbody2D>();
    }

    // Start is called before the first frame update
    void Start()
    {
        // The roll is 0 to 99. Below 50 (half the time) it needs 1 hit with a 15 drop value, 50 to
        // 79 (30 percent) needs 2 hits with 30, and 80 to 99 (20 percent) needs 3 hits with 50.
        int _roll = Random.Range(0, 100);
        if (_roll < 50)
        {
            hitNeedsForKill = 1;
            dropPercentage = 15;
        }
        else if (_roll < 80)
        {
            hitNeedsForKill = 2;
            dropPercentage = 30;
        }
        else
        {
            hitNeedsForKill = 3;
            dropPercentage = 50;
        }

        // The tint shows toughness: green for one hit, white for two, light blue for three.
        if (hitNeedsForKill == 1)
        {
            spriteRenderer.color = new Color32(0, 255, 0, 255);
        }
        else if (hitNeedsForKill == 2)
        {
            spriteRenderer.color = new Color32(255, 255, 255, 255);
        }
        else if (hitNeedsForKill == 3)
        {
            spriteRenderer.color = new Color32(124, 172, 250, 255);
        }
    }

    public void StartFlying()
    {
        // Spawns at a child named ButterflySpawnPosition of the current level's brick container if
        // one exists. Otherwise it uses a random x within ±2.63 at y 4.16.
        Transform _butterflySpawnPositionTransform = GameManager.instance.currentLevelBrickContainer.Find("ButterflySpawnPosition");
        if (_butterflySpawnPositionTransform != null)
        {
            transform.position = _butterflySpawnPositionTransform.position;
        }
        else
        {
            transform.position = new Vector3(Random.Range(-2.63f, 2.63f), 4.16f);
        }
        // The scale is read before it is zeroed, so the butterfly grows back to its prefab size
        // over 0.9 s.
        Vector3 _endScale = transform.localScale;
        transform.localScale = Vector3.zero;
        transform.DOScale(_endScale, 0.9f).SetEase(Ease.OutQuad);
        // Each force component is random within ±initialForce; FixedUpdate rescales the speed to
        // maxVelocity anyway.
        rb2D.AddForce(new Vector2(Random.Range(-initialForce, initialForce), Random.Range(-initialForce, initialForce)));
    }

    private void BallHit()
    {
        hitCount++;
        // Fireball or bigger-ball bonuses make any hit lethal, and hitNeedsForKill stays 1 for the
        // rest of this butterfly's life.
        if (GameManager.instance.isFireballBonusActive || GameManager.instance.isBiggerBallBonusActive)
        {
            hitNeedsForKill = 1;
        }
        if (hitCount >= hitNeedsForKill)
        {
            Kill();
        }
        else
        {
            GameManager.instance.particleAnimationManager.PlayButterflyHit(transform.position);
        }
    }
   
    public void Kill()
    {
        // Destroy waits for the end of the frame, so a second hit or call in this frame is ignored.
        if (isKilled)
        {
            return;
        }
        isKilled = true;
        // The comparison is inclusive: with dropPercentage 15 the values 0 to 15 succeed, which is
        // 16 chances in 100.
        if (Random.Range(0, 100) <= dropPercentage)
        {
            GameManager.instance.fallingElementsManager.CreateSelectedFallingElement(gameObject.transform.position, FallingElement.FallingElementType.COIN);
        }
        GameManager.instance.particleAnimationManager.PlayButterflyDeath(transform.position);
        GameManager.instance.butterflyManager.Dead();
        Destroy(gameObject);
    }

    private void OnCollisionEnter2D(Collision2D coll)
    {
        isAfterBounce = true;
        if (coll.gameObject.tag == "Ball")
        {
            BallHit();
        }
        // After a first contact with another butterfly or a Dragon-tagged object, physics stops
        // colliding that pair.
        if (coll.gameObject.tag == "Butterfly")
        {
            Physics2D.IgnoreCollision(coll.gameObject.GetComponent<Collider2D>(), gameObject.GetComponent<Collider2D>());
        }
        if (coll.gameObject.tag == "Dragon")
        {
            Physics2D.IgnoreCollision(coll.gameObject.GetComponent<Collider2D>(), gameObject.GetComponent<Collider2D>());
        }
    }

    void FixedUpdate()
    {
        if (GameManager.instance.playState == GameManager.PlayState.PAUSED)
        {
            // Turning simulation off freezes the body while paused; the next unpaused step
            // switches it back on.
            rb2D.simulated = false;
            return;
        }
        rb2D.simulated = true;
        // Near-vertical motion (x speed within ±0.05) or falling below y -2.5 picks a fresh
        // heading with a positive y and a random x.
        if (rb2D.velocity.x <= 0.05f && rb2D.velocity.x >= -0.05f)
        {
            rb2D.velocity = new Vector2(Random.Range(-maxVelocity, maxVelocity), maxVelocity).normalized * maxVelocity;
        }
        if (transform.position.y < -2.5f)
        {
            rb2D.velocity = new Vector2(Random.Range(-maxVelocity, maxVelocity), maxVelocity).normalized * maxVelocity;
        }
        // Speed is forced to 0.9 every step. For example, a velocity of (0.3, 0.4) has length 0.5
        // and becomes (0.54, 0.72).
        rb2D.velocity = (rb2D.velocity.normalized * maxVelocity);
    }
}
