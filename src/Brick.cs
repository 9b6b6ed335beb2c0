/*
 * Handles one brick, whose behaviour is chosen by inspector flags. Hit runs a priority chain that
 * mostly ends in Kill: level-completed guard, colour toggle, unbreakable, big-boss counting,
 * lightning, bomb, explosive bonus, then multi-stage. Kill is the one place that marks the brick
 * destroyed, disables its collider, runs key, mother, health and drop effects, and notifies
 * GameManager and audio. Teleport bricks never pass Kill. Update swings bumpers back and forth and
 * lets a big boss drop bad items on a timer. StartLevel and SpawnChildren scale bricks in with
 * DOTween.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class Brick : MonoBehaviour
{
    /// <summary>
    /// An unbreakable brick only plays a bounce sound unless Hit is forced. AutoKill skips it.
    /// </summary>
    public bool isBreakable = true;
    /// <summary>
    /// The explosive bonus uses half of this value as its search radius.
    /// </summary>
    public float bombRadius = 1f;
    private float animationTime = 0.4f;

    //BIG BOSS
    public bool isBigBoss;
    public int bigBossHitNeeded = 20;
    private int bigBossHitCount;
    /// <summary>
    /// Increases after each group of children spawns, so hits 5, 10 and 15 release groups 1, 2 and
    /// 3 at the default of 20 hits.
    /// </summary>
    private int bigBossMotherId = 1;
    private float bigBossDropInterval = 4f;
    /// <summary>
    /// Time before which no new drop happens. Update moves it forward by bigBossDropInterval after
    /// each attempt.
    /// </summary>
    private float bigBossLastDropTime;
    public Image bigBossHealthBarImage;

    // BONUS
    public bool isForceDropFallingElement;
    public FallingElement.FallingElementType forceDropFallingElementType;


    //BUMPER
    public bool isDestroyed;
    public bool isBumper;
    public float maxRotationAngle = 45;
    public float rotationSpeed = 20f;
    /// <summary>
    /// Bumpers swing between this start angle and the start plus maxRotationAngle.
    /// </summary>
    private float startRotationZ;

    //TELEPORT
    public bool isTeleportIn;
    public bool isTeleportOut;
    public bool isTeleportOnlyEntrance;
    public bool isTeleportOutForceDownDirection;
    public int teleportId;

    //HEALTH
    public bool isHealth;

    //KEY
    public bool isKey;
    public bool isLock;
    public int keyId;

    //MOTHER
    public bool isMother;
    public bool isChildren;
    public int motherId;
    public int childrenId;

    //LIGHTNING
    public bool isLightningBonus;

    //BOMB
    public bool isBomb;

    //MULTI STAGE
    public bool isMultiStage;
    public Sprite stageASprite;
    public Sprite stageBSprite;
    public Sprite stageCSprite;
    /// <summary>
    /// 'a' becomes 'b', and 'b' becomes 'c'. Any other value, including the default '\0', makes the
    /// next hit kill the brick.
    /// </summary>
    public char currentStage;

    //COLOR CHANGING
    public bool isColorChanging;
    public Sprite colorChangingGood;
    public Sprite colorChangingBad1;
    public Sprite colorChangingBad2;

    // COMPONENTS
    private SpriteRenderer spriteRenderer;
    private Collider2D myCollider2D;

    

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        myCollider2D = GetComponent<Collider2D>();
    }

    // Start is called before the first frame update
    void Start()
    {
        if (isBumper)
        {
          startRotationZ = transform.eulerAngles.z;
        }
    }

    void Update()
    {
        //BUMPER
        if (isBumper)
        {
            if (transform.eulerAngles.z > startRotationZ + maxRotationAngle || transform.eulerAngles.z < startRotationZ)
            {
                // Leaving the allowed angle range reverses the swing direction.
                rotationSpeed *= -1;
            }
            transform.Rotate(Vector3.forward * Time.deltaTime * rotationSpeed);
        }

        //BOSS BIG
        if (isBigBoss && bigBossLastDropTime < Time.time  && GameManager.instance.playState == GameManager.PlayState.PLAYING)
        {
            bigBossLastDropTime = Time.time + bigBossDropInterval;
            // A 90 percent chance per interval; the integer Range excludes 100. The integer
            // Range(-1, 1) shifts the drop by -1 or 0.
            if (Random.Range(0,100) < 90) 
            {
                GameManager.instance.fallingElementsManager.CreateBadFallingElement(gameObject.transform.position + new Vector3(Random.Range(-1, 1), 0, 0));
            }
        }
    }

    void BigBossGoldDrop()
    {
        // Drops eleven coins: one at the centre and pairs at ±0.3 to ±0.7.
        GameManager.instance.fallingElementsManager.CreateSelectedFallingElement(gameObject.transform.position, FallingElement.FallingElementType.COIN);
        GameManager.instance.fallingElementsManager.CreateSelectedFallingElement(gameObject.transform.position + new Vector3(0.3f, 0, 0), FallingElement.FallingElementType.COIN);
        GameManager.instance.fallingElementsManager.CreateSelectedFallingElement(gameObject.transform.position + new Vector3(-0.3f, 0, 0), FallingElement.FallingElementType.COIN);
        GameManager.instance.fallingElementsManager.CreateSelectedFallingElement(gameObject.transform.position + new Vector3(0.4f, 0, 0), FallingElement.FallingElementType.COIN);
        GameManager.instance.fallingElementsManager.CreateSelectedFallingElement(gameObject.transform.position + new Vector3(-0.4f, 0, 0), FallingElement.FallingElementType.COIN);
        GameManager.instance.fallingElementsManager.CreateSelectedFallingElement(gameObject.transform.position + new Vector3(0.5f, 0, 0), FallingElement.FallingElementType.COIN);
        GameManager.instance.fallingElementsManager.CreateSelectedFallingElement(gameObject.transform.position + new Vector3(-0.5f, 0, 0), FallingElement.FallingElementType.COIN);
        GameManager.instance.fallingElementsManager.CreateSelectedFallingElement(gameObject.transform.position + new Vector3(0.6f, 0, 0), FallingElement.FallingElementType.COIN);
        GameManager.instance.fallingElementsManager.CreateSelectedFallingElement(gameObject.transform.position + new Vector3(-0.6f, 0, 0), FallingElement.FallingElementType.COIN);
        GameManager.instance.fallingElementsManager.CreateSelectedFallingElement(gameObject.transform.position + new Vector3(0.7f, 0, 0), FallingElement.FallingElementType.COIN);
        GameManager.instance.fallingElementsManager.CreateSelectedFallingElement(gameObject.transform.position + new Vector3(-0.7f, 0, 0), FallingElement.FallingElementType.COIN);
    }


    public void Hit(bool forceKill = false)
    {
        // Hits are ignored once the level is complete.
        if (GameManager.instance.playState == GameManager.PlayState.LEVEL_COMPLETED)
        {
            return;
        }

        //COLOR CHANGING
        if(isColorChanging)
        {
            // The sprite toggles between good and bad1 and reports each change. Any other sprite
            // is left as it is, and this kind of brick never dies through Hit.
            if (GetComponent<SpriteRenderer>().sprite == colorChangingGood)
            {
                //"Change to BAD"
                GetComponent<SpriteRenderer>().sprite = colorChangingBad1;
                GameManager.instance.BrickColorChangedToBad();
            }
            else if (GetComponent<SpriteRenderer>().sprite == colorChangingBad1)
            {
                //"Change to GOOD"
                GetComponent<SpriteRenderer>().sprite = colorChangingGood;
                GameManager.instance.BrickColorChangedToGood();
            }
            //"END OF COLORCHANGING"
            return;
        }
        // forceKill bypasses the unbreakable check.
        if (!isBreakable && !forceKill)
        {
            if (!isBreakable)
            {
                AudioManager.instance.PaddleBounce();
            }
            
            return;
        }
        // Stops repeat hits on a brick that Kill already handled but has not destroyed yet.
        if (isDestroyed)
        {
            return;
        }

        //BIG BOSS
        if (isBigBoss)
        {
            // With 20 hits needed: children spawn at hits 5, 10 and 15; coins drop at hit 10 (20 /
            // 2); a gift drops at hit 14 (20 - 6); and hit 20 spawns group 99, drops coins and
            // kills the boss.
            bigBossHitCount++;
            if (bigBossHitCount >= bigBossHitNeeded)
            {
                GameManager.instance.SpawnChildrensForMotherId(99);
                BigBossGoldDrop();
                Kill();
            }
            else
            {
                AudioManager.instance.PaddleBounce();
                if (bigBossHitCount % 5 == 0)
                {
                    GameManager.instance.SpawnChildrensForMotherId(bigBossMotherId);
                    bigBossMotherId++;
                }

                if (bigBossHitCount == bigBossHitNeeded / 2)
                {
                    BigBossGoldDrop();
                }

                if (bigBossHitCount == bigBossHitNeeded - (bigBossHitNeeded / 3))
                {
                    GameManager.instance.fallingElementsManager.CreateSelectedFallingElement(gameObject.transform.position, FallingElement.FallingElementType.GIFT);
                }
                
                // The health bar shows the fraction of hits remaining, e.g. 14 of 20 gives 0.3.
                bigBossHealthBarImage.fillAmount = 1 - ((float)bigBossHitCount / bigBossHitNeeded);
            }
            return;
        }

        //LIGHTNING BONUS
        if (isLightningBonus)
        {
            AudioManager.instance.Lightning();
            // Kill(false) keeps the object alive for HandleLightning's overlap query. Kill has
            // already disabled this collider, so the query cannot find this brick again.
            Kill(false);
            HandleLightning();
            Destroy(gameObject);
            return;
        }

        //BOMB
        if (isBomb)
        {
            AudioManager.instance.Bomb();
            Kill(false);
            // Radius comes from the upgrade manager, not from bombRadius.
            GameManager.instance.HandleBomb(transform.position, GameManager.instance.upgradeManager.GetBombRadius());
            Destroy(gameObject);
            return;
        }

        //EXPLOSIVE BONUS
        if (GameManager.instance.isExplosiveBonusActive)
        {
            Kill(false);
            GameManager.instance.particleAnimationManager.PlayExplosive(transform.position);
            // Neighbours within bombRadius / 2 are killed directly rather than hit, so they do not
            // start their own chain reactions.
            Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, bombRadius/2);
            for (int i = 0; i < hitColliders.Length; i++)
            {
                if (!object.ReferenceEquals(hitColliders[i].gameObject, gameObject) && hitColliders[i].gameObject.tag == "Brick")
                {
                    hitColliders[i].GetComponent<Brick>().Kill();
                }
            }
            Destroy(gameObject);
            
            return;
        }

        //MULTI-STAGE
        if (isMultiStage)
        {
            // The fireball or bigger-ball bonus skips the stages and breaks the brick outright.
            if (GameManager.instance.isFireballBonusActive || GameManager.instance.isBiggerBallBonusActive)
            {
                Kill();
            }
            else
            {
                if (forceKill)
                {
                    Kill();
                    return;
                }

                if (currentStage == 'a')
                {
                    spriteRenderer.sprite = stageBSprite;
                    currentStage = 'b';
                    AudioManager.instance.PaddleBounce();
                    GameManager.instance.particleAnimationManager.PlayBrickHit(transform.position);
                }
                else if (currentStage == 'b')
                {
                    spriteRenderer.sprite = stageCSprite;
                    currentStage = 'c';
                    AudioManager.instance.PaddleBounce();
                    GameManager.instance.particleAnimationManager.PlayBrickHit(transform.position);
                }
                else
                {
                    Kill();
                }
            }
        }
        else
        {
            Kill();
        }
    }

    void HandleLightning()
    {
        GameManager.instance.particleAnimationManager.PlayLightning(transform.position);
        // Nearby bricks receive an unforced Hit, so they run their own rules and can chain further
        // lightning or bombs.
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, 1.5f);
        for (int i = 0; i < hitColliders.Length; i++)
        {
            if (hitColliders[i].gameObject.tag == "Brick")
            {
                hitColliders[i].GetComponent<Brick>().Hit();
            }
        }
    }

    public void OpenLock()
    {
        // A lock opened by its key goes through the normal Kill path.
        Kill();
    }

    public void SpawnChildren(float _delay)
    {
        gameObject.SetActive(true);
        // Children appear from zero scale and grow to full size after the given delay.
        gameObject.transform.localScale = Vector3.zero;
        gameObject.transform.DOScale(1, animationTime).SetDelay(_delay);
    }

    public void AutoKill()
    {
        if (isBreakable)
        {
            // Only breakable bricks are removed, and they are destroyed at once.
            Kill(true);
        }
    }

    private void Kill(bool withDestroy = true)
    {
        // Teleport entrances and exits cannot be destroyed.
        if (isTeleportIn || isTeleportOut)
        {
            return;
        }
        if (isDestroyed)
        {
            return;
        }
        isDestroyed = true;
        // The collider is turned off first so that overlap queries and the ball stop seeing this
        // brick.
        myCollider2D.enabled = false;

        if (isKey)
        {
            GameManager.instance.OpenLocksWithId(keyId);
        }

        if (isMother)
        {
            GameManager.instance.SpawnChildrensForMotherId(motherId);
        }

        if (isHealth)
        {
            GameManager.instance.ActivateLifeBonus(transform.position);
        }

        if (isForceDropFallingElement)
        {
            GameManager.instance.fallingElementsManager.CreateSelectedFallingElement(transform.position, forceDropFallingElementType);
        }
        else
        {
            GameManager.instance.fallingElementsManager.CreateFallingElement(gameObject);
        }

        // Counted for every kill, including forced kills of unbreakable bricks. BrickKilled is
        // reported only for breakable ones.
        GameManager.instance.currentLevelKilledBricksWithoutMultiballBonus++;
        //CLASSIC HIT
        if (isBreakable)
        {
            GameManager.instance.BrickKilled();
        }
        AudioManager.instance.BrickBreak();
        GameManager.instance.particleAnimationManager.PlayBreak(transform.position);
        // With withDestroy false, the caller destroys the object after its own effect.
        if (withDestroy)
        {
            Destroy(gameObject);
        }
    }

    public void StartLevel(float delay = 0)
    {
        if (isChildren)
        {
            // Children stay hidden until their mother calls SpawnChildren.
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.transform.localScale = Vector3.zero;
            gameObject.transform.DOScale(1, animationTime).SetDelay(delay);
        }
    }

    public void Shake()
    {
        gameObject.transform.DOShakeScale(0.3f, 0.2f, 5, 90, true).OnComplete(
            () => {
                // Resets scale to one after the shake, in case the shake leaves it distorted.
                gameObject.transform.localScale = Vector3.one;
            }
        );
    }
}
