/*
 * Moves one ball through a brick-breaker level with 2D physics. The ball stays kinematic until
 * ReleaseBall or SetMoving frees it. After that, each FixedUpdate rescales its speed to
 * maxVelocity, while GameManager's play state decides whether the body is simulated at all. Bonus
 * toggles set maxVelocity to a multiple of defaultMaxVelocity and rescale the current velocity at
 * once. Trigger contacts handle the bottom edge, bumpers and teleports through DOTween moves, and
 * isTeleporting pauses the speed correction during those moves. Solid collisions set isAfterBounce
 * for the next FixedUpdate and dispatch by tag to GameManager, AudioManager or the object that was
 * hit.
 */
using DG.Tweening;
using UnityEngine;

public class Ball : MonoBehaviour
{
    /// <summary>
    /// Serves as the launch impulse, as the range of random pushes, as the base of the small
    /// anti-stall force (divided by 20, so 15 at the default) and as the scale of paddle
    /// deflection.
    /// </summary>
    public float ballInitialVelocity = 300f;
    /// <summary>
    /// Every speed bonus multiplies this value: 5.1 * 1.3 = 6.63 when faster, 5.1 * 0.75 = 3.825
    /// when slower and 5.1 * 0.8 = 4.08 when bigger; turning a bonus off restores it.
    /// </summary>
    private float defaultMaxVelocity = 5.1f;
    private float maxVelocity = 5.1f;
    private Rigidbody2D rb2D;
    /// <summary>
    /// Once LevelCompleted sets this, FixedUpdate only decays the speed and skips all other logic.
    /// </summary>
    private bool isLevelCompleted;
    /// <summary>
    /// False while the ball rests on the paddle. ReleaseBall refuses to run when it is true, and a
    /// magnet catch clears it again.
    /// </summary>
    public bool isReleased;
    private Vector3 defaultBallScale;
    /// <summary>
    /// Set by every solid collision and cleared by the first anti-stall nudge in FixedUpdate.
    /// Because both axis checks share it, a single bounce yields at most one nudge.
    /// </summary>
    private bool isAfterBounce;
    private int sideBounceCount;
    /// <summary>
    /// True while a DOTween move carries the ball into a bumper or teleport, so that FixedUpdate's
    /// speed correction does not fight the tween.
    /// </summary>
    private bool isTeleporting;
    /// <summary>
    /// Exit teleport of the last jump. A trigger on that same object is ignored so the ball is not
    /// sent straight back; any solid collision or bumper entry clears it.
    /// </summary>
    private GameObject lastTeleportGameObject;
    /// <summary>
    /// Snapshot taken in FixedUpdate before contacts resolve, so the fireball branch in
    /// OnCollisionEnter2D can undo the bounce and keep the ball's course.
    /// </summary>
    private Vector2 velocityBeforeCollision;

    public GameObject fireballParticleGO;
    public ParticleSystem fireballParticle;

    public GameObject slowBallParticleGO;
    public ParticleSystem slowBallParticle;

    public GameObject fastBallParticleGO;
    public ParticleSystem fastBallParticle;

    public GameObject explosiveBallParticleGO;
    public ParticleSystem explosiveBallParticle;

    void Awake()
    {
        rb2D = GetComponent<Rigidbody2D>();
        // Kinematic until release, so gravity and contacts cannot move the ball while it waits.
        rb2D.isKinematic = true;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Scale is stored once so that the bigger-ball bonus can tween back to it.
        defaultBallScale = transform.localScale;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void TurnOnFireballParticle()
    {
        fireballParticleGO.SetActive(true);
        fireballParticle.Play(true);
    }

    public void TurnOffFireballParticle()
    {
        fireballParticleGO.SetActive(false);
        fireballParticle.Play(true);
    }

    public void TurnOnExplosiveParticle()
    {
        explosiveBallParticleGO.SetActive(true);
        explosiveBallParticle.Play(true);
    }

    public void TurnOffExplosiveParticle()
    {
        explosiveBallParticleGO.SetActive(false);
        explosiveBallParticle.Play(true);
    }


    public void TurnOnFasterBonus()
    {
        fastBallParticleGO.SetActive(true);
        fastBallParticle.Play(true);
        maxVelocity = defaultMaxVelocity * 1.3f;
        // Keeps the direction but applies the new speed at once. FixedUpdate would apply it on the
        // next step anyway.
        rb2D.velocity = rb2D.velocity.normalized * maxVelocity;
    }

    public void TurnOffFasterBonus()
    {
        fastBallParticleGO.SetActive(false);
        fastBallParticle.Play(false);
        maxVelocity = defaultMaxVelocity;
        rb2D.velocity = rb2D.velocity.normalized * maxVelocity;
    }

    public void TurnOnBiggerBallBonus()
    {
        // Grows to 1.7 times the stored scale over 1.5 s while the speed limit drops to 0.8 times
        // the default.
        transform.DOScale(defaultBallScale * 1.7f, 1.5f);
        maxVelocity = defaultMaxVelocity * 0.8f;
        rb2D.velocity = rb2D.velocity.normalized * maxVelocity;
    }

    public void TurnOffBiggerBallBonus()
    {
        transform.DOScale(defaultBallScale, 1.5f);
        maxVelocity = defaultMaxVelocity;
        rb2D.velocity = rb2D.velocity.normalized * maxVelocity;
    }

    public void TurnOnSlowerBonus()
    {
        slowBallParticleGO.SetActive(true);
        slowBallParticle.Play(true);
        maxVelocity = defaultMaxVelocity * 0.75f;
        rb2D.velocity = rb2D.velocity.normalized * maxVelocity;
    }

    public void TurnOffSlowerBonus()
    {
        slowBallParticleGO.SetActive(false);
        slowBallParticle.Play(false);
        maxVelocity = defaultMaxVelocity;
        rb2D.velocity = rb2D.velocity.normalized * maxVelocity;
    }

    public void LevelCompleted()
    {
        // Shrinks the ball to nothing over 0.8 s. Meanwhile FixedUpdate multiplies maxVelocity by
        // 0.8 each step: 5.1, 4.08, 3.26 and so on.
        transform.DOScale(0f, 0.8f);
        isLevelCompleted = true;
    }

    public void SetMoving()
    {
        isReleased = true;
        rb2D.isKinematic = false;
        // Each component is drawn from -300 to 300 at the default, so the direction is random.
        // FixedUpdate then normalises the speed to maxVelocity.
        Vector2 force = new Vector2(Random.Range(-ballInitialVelocity, ballInitialVelocity), Random.Range(-ballInitialVelocity, ballInitialVelocity));
        rb2D.AddForce(force, ForceMode2D.Impulse);
    }

    public void ReleaseBall(Vector2 localCursor)
    {
        // Guards against a second release while the ball is already moving.
        if (isReleased) return;
        AudioManager.instance.BallReleased();
        isReleased = true;
        rb2D.isKinematic = false;
        // Re-enables the collider that the magnet catch disabled.
        GetComponent<CircleCollider2D>().enabled = true;
        isTeleporting = false;
        //PICK THE POSITION IN PADDLE{
        float howFarIsUp = localCursor.x / 350;
        //}PICK THE POSITION IN PADDLE
        rb2D.AddForce(
            new Vector2(ballInitialVelocity * howFarIsUp, ballInitialVelocity),
            ForceMode2D.Impulse
        );
        rb2D.velocity = rb2D.velocity.normalized * maxVelocity;
    }

    public void DEVSetVelocity()
    {
        // Sets a nearly horizontal velocity. FixedUpdate then scales it down to maxVelocity.
        rb2D.velocity = new Vector2(ballInitialVelocity, 0.1f);
    }

    void FixedUpdate()
    {
        if (isLevelCompleted)
        {
            // Geometric decay that slows the ball to a stop while it shrinks.
            maxVelocity *= 0.8f;
            rb2D.velocity = rb2D.velocity.normalized * maxVelocity;
            return;
        }
        // Recorded before this step's contacts are solved, for use by the fireball branch.
        velocityBeforeCollision = rb2D.velocity;
        // The body is simulated only while the level is playing or completing. Any other state
        // freezes the ball and skips the speed correction.
        if (GameManager.instance.playState == GameManager.PlayState.PLAYING || GameManager.instance.playState == GameManager.PlayState.LEVEL_COMPLETED)
        {
            rb2D.simulated = true;
        }
        else
        {
            rb2D.simulated = false;
            return;
        }

        //BUG HUNTING CODE
        if (!isTeleporting && isReleased)
        {
            //REFLECT UP DOWN
            if (rb2D.velocity.y <= 0.8 && rb2D.velocity.y >= -0.8)
            {
                // If a bounce left the vertical speed within ±0.8, a small force pushes it further
                // in its own sign. This prevents near-horizontal loops between side walls.
                if (isAfterBounce)
                {
                    isAfterBounce = false;
                    if (rb2D.velocity.y < 0)
                    {
                        rb2D.AddForce(new Vector2(0, -ballInitialVelocity / 20));
                    }
                    else
                    {
                        rb2D.AddForce(new Vector2(0, ballInitialVelocity / 20));
                    }
                }

            }

            //REFLECT LEFT RIGHT
            if (rb2D.velocity.x <= 0.3 && rb2D.velocity.x >= -0.3)
            {
                // The same idea for a near-vertical path: a horizontal speed within ±0.3 gains 0.1
                // in its sign, and exactly 0 is pushed right.
                if (isAfterBounce)
                {
                    isAfterBounce = false;
                    if (rb2D.velocity.x < 0)
                    {
                        rb2D.velocity -= new Vector2(0.1f, 0);
                    }
                    else
                    {
                        rb2D.velocity += new Vector2(0.1f, 0);
                    }
                }
            }
            // Holds the speed at maxVelocity every step. A zero velocity stays zero because its
            // normalised form is zero.
            rb2D.velocity = rb2D.velocity.normalized * maxVelocity;
        }
        //"DRAW" RAY FOR DEBUG
        Debug.DrawRay(transform.position, rb2D.velocity, Color.green);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.tag == "Bottom")
        {
            // Losing the ball is reported to GameManager. Other trigger checks still run for this
            // contact.
            GameManager.instance.BallIsOutOfPlay(gameObject);
        }

        //TELEPORT TO BUMPER
        if (collision.gameObject.tag == "Brick" && collision.gameObject.GetComponent<Brick>().isBumper)
        {
            isTeleporting = true;
            // Stops the ball so it can glide onto the bumper's centre over 0.3 s.
            rb2D.velocity = Vector2.zero;
            transform.DOMove(collision.gameObject.transform.position, 0.3f, false).OnComplete(() =>
            {
                // Fires along the bumper's current local right axis, which Brick.Update keeps
                // swinging. Jitter of up to ±0.5 per axis is then added, and FixedUpdate restores
                // the speed.
                rb2D.velocity = collision.gameObject.transform.right * maxVelocity;
                rb2D.velocity += new Vector2(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f));
                isTeleporting = false;

            });
            // Cleared so that a teleport entered right after a bumper is not ignored.
            lastTeleportGameObject = null;
        }

        //TELEPORT
        if (collision.gameObject.tag == "Brick" && collision.gameObject.GetComponent<Brick>().isTeleportIn)
        {
            // The ball is sitting on the exit it just arrived at, so this trigger must not start
            // another jump.
            if (object.ReferenceEquals(lastTeleportGameObject, collision.gameObject))
            {
                return;
            }
            Transform teleportOut;

            // The only difference between the two lookups is the last flag, which is passed to
            // GetTeleportWithId.
            if (collision.gameObject.GetComponent<Brick>().isTeleportOnlyEntrance)
            {
                teleportOut = GameManager.instance.GetTeleportWithId(collision.gameObject.GetComponent<Brick>().teleportId, collision.gameObject, true);
            }
            else
            {
                teleportOut = GameManager.instance.GetTeleportWithId(collision.gameObject.GetComponent<Brick>().teleportId, collision.gameObject, false);
            }
            // If no exit is found, the trigger is ignored and the ball keeps moving.
            if (teleportOut != null)
            {
                isTeleporting = true;
                lastTeleportGameObject = teleportOut.gameObject;
                // Tints the exit green during the transit. The arrival callback sets it back to
                // white.
                teleportOut.GetComponent<SpriteRenderer>().color = new Color32(0, 255, 98, 255);
                Vector3 originalScale = transform.localScale;
                // Velocity is saved before being zeroed, because a force-down exit reuses it.
                Vector2 originalVelocity = rb2D.velocity;
                rb2D.velocity = Vector2.zero;
                // Runs in sequence: glide to the entrance (0.3 s), shrink to zero (0.2 s), jump to
                // the exit, then restore the saved scale.
                transform.DOMove(collision.gameObject.transform.position, 0.3f, false).OnComplete(() =>
                {
                    transform.DOScale(0, 0.2f).OnComplete(
                        () =>
                        {
                            transform.position = teleportOut.position;
                            transform.localScale = originalScale;
                            if (teleportOut.GetComponent<Brick>().isTeleportOutForceDownDirection)
                            {
                                // Keeps the horizontal part and forces the vertical part downward,
                                // e.g. (2, 3) becomes (2, -3).
                                rb2D.velocity = new Vector2(originalVelocity.x, -Mathf.Abs(originalVelocity.y));
                            }
                            else
                            {
                                // Any other exit gets a random push, since the velocity is zero at
                                // this point.
                                rb2D.AddForce(new Vector2(Random.Range(-ballInitialVelocity, ballInitialVelocity), Random.Range(-ballInitialVelocity, ballInitialVelocity)));
                            }
                            teleportOut.GetComponent<SpriteRenderer>().color = new Color32(255, 255, 255, 255);
                            isTeleporting = false;
                        }
                    );
                });
            }
        }
    }

    void OnCollisionEnter2D(Collision2D coll)
    {
        // Any solid contact arms the anti-stall nudge and clears the teleport memory.
        isAfterBounce = true;
        lastTeleportGameObject = null;

        //BOSS
        if (coll.gameObject.tag == "BossElement")
        {
            AudioManager.instance.SideBounce();
            coll.gameObject.GetComponent<BossElement>().BallHit();
        }

        //BRICK
        if (coll.gameObject.tag == "Brick")
        {
            GameManager.instance.BrickHitByBall(coll.gameObject);
            if (GameManager.instance.isFireballBonusActive)
            {
                // With the fireball active, the pre-collision velocity is restored, so the ball
                // continues through bricks instead of bouncing.
                rb2D.velocity = Vector2.zero;
                rb2D.velocity = velocityBeforeCollision;
            }
        }

        //BUTTERFLY
        if (coll.gameObject.tag == "Butterfly")
        {
            AudioManager.instance.SideBounce();
            if (GameManager.instance.isFireballBonusActive)
            {
                rb2D.velocity = Vector2.zero;
                rb2D.velocity = velocityBeforeCollision;
            }
        }

        //BORDER
        if (coll.gameObject.tag == "Border")
        {
            AudioManager.instance.SideBounce();
        }

        //BORDER SHIELD
        if (coll.gameObject.tag == "BorderShield")
        {
            AudioManager.instance.SideBounce();
            // Hitting a shield border uses up the full shield bonus if it is active; the half
            // shields below work the same way per side.
            if (GameManager.instance.isShieldBonusActive)
            {
                GameManager.instance.DeactivateShieldBonus();
            }
        }

        //BORDER SHIELD LEFT
        if (coll.gameObject.tag == "BorderShieldLeft")
        {
            AudioManager.instance.SideBounce();
            if (GameManager.instance.isHalfLeftShieldBonusActive)
            {
                GameManager.instance.DeactivateShieldLeftBonus();
            }
        }

        //BORDER SHIELD RIGHT
        if (coll.gameObject.tag == "BorderShieldRight")
        {
            AudioManager.instance.SideBounce();
            if (GameManager.instance.isHalfRightShieldBonusActive)
            {
                GameManager.instance.DeactivateShieldRightBonus();
            }
        }
        
        //DRAGON
        if (coll.gameObject.tag == "Dragon")
        {
            coll.gameObject.GetComponent<Dragon>().BallHit();
        }

        //BALL
        if (coll.gameObject.tag == "Ball")
        {
            // After their first contact, the two balls ignore each other for good.
            Physics2D.IgnoreCollision(coll.gameObject.GetComponent<Collider2D>(), GetComponent<Collider2D>());
        }

        //PADDLE
        if (coll.gameObject.tag == "Paddle")
        {
            AudioManager.instance.PaddleBounce();
            if (GameManager.instance.isMagnetBonusActive)
            {
                // A magnet catch makes the ball kinematic, stops it, disables its collider and
                // parents it to the paddle until ReleaseBall.
                isReleased = false;
                rb2D.isKinematic = true;
                rb2D.velocity = Vector3.zero;
                GetComponent<CircleCollider2D>().enabled = false;
                transform.SetParent(coll.gameObject.transform);
                float ballHeight = GetComponent<SpriteRenderer>().bounds.size.y;
                float paddleHeight = coll.gameObject.GetComponent<SpriteRenderer>().bounds.size.y;
                // Places the ball on top of the paddle: half the ball's height plus half the
                // paddle's height above the paddle's origin.
                transform.localPosition = new Vector3(transform.localPosition.x, ballHeight / 2 + paddleHeight / 2, transform.localPosition.z);
            }
            else
            {

                Collider2D col = coll.collider;
                float paddlePosition = col.gameObject.transform.position.x;
        
                float ballPosition = transform.position.x;
                // Clears the horizontal speed; the paddle offset alone then decides the new
                // sideways direction.
                rb2D.velocity = new Vector2(0, rb2D.velocity.y);
        
                if(ballPosition < paddlePosition){
                    // The offset is divided by the half-width the ball's centre can cover. With a
                    // paddle 2 wide, a ball 0.4 wide and the ball 0.4 left of centre: 0.4 / (1 -
                    // 0.2) = 0.5, so the force is -150 and the ball heads left. A dead-centre hit
                    // adds no force and is left to the anti-stall nudge.
                    float percentage = (paddlePosition-ballPosition)/(col.bounds.size.x/2 - transform.GetComponent<Collider2D>().bounds.size.x/2);
                    rb2D.AddForce(new Vector2(ballInitialVelocity*-percentage,0));
                }
                else if(ballPosition > paddlePosition){ 
                    float percentage = (paddlePosition-ballPosition)/(col.bounds.size.x/2 - transform.GetComponent<Collider2D>().bounds.size.x/2);
                    rb2D.AddForce(new Vector2(ballInitialVelocity*-percentage,0));
                }
            }

        }
    }
    
}
