/*
 * Represents one pickup that drops straight down from where it is spawned and applies its effect
 * when caught. After instantiation the caller must call Init, which reports the spawn to
 * GameManager and picks the sprite for the type. FixedUpdate then moves the body down at a speed
 * chosen in Awake, and it does not move while the game is paused. Catch applies the effect for the
 * type through GameManager and destroys the object; leaving the camera view destroys it too. Both
 * paths report the removal to GameManager, matching the spawn report made in Init.
 */
using UnityEngine;

public class FallingElement : MonoBehaviour {

    private Rigidbody2D rb2D;
    private SpriteRenderer spriteRenderer;
    /// <summary>
    /// Only the y part is set, once in Awake, so each pickup keeps its own fall speed for its whole
    /// life.
    /// </summary>
    private Vector2 velocity;
    public GameObject coinCatchTextPrefab;
    /// <summary>
    /// Init and Catch branch on each of these members. A new member needs a sprite case in Init and
    /// an effect case in Catch; without them it falls with the prefab's default sprite and, when
    /// caught, is only counted as removed and destroyed.
    /// </summary>
    public enum FallingElementType
    {
        COIN,
        MULTIBALL,
        SHIELD,
        SHIELD_LEFT,
        SHIELD_RIGHT,
        MAGNET,
        BIGGER,
        SMALLER,
        LIFE,
        FIREBALL,
        ROCKET,
        GIFT,
        FASTER,
        SLOWER,
        EXPLOSIVE,
        REVERSE,
        MEGA_COIN,
        BIGGER_BALL,
        TIME,
        HAMMER,
        RAINBOW
        
    }

    public FallingElementType fallingElementType;

    /// <summary>
    /// Awake runs during Instantiate, before the caller reaches Init, so the cached renderer is
    /// ready when Init sets the sprite.
    /// </summary>
    private void Awake() {
        rb2D = gameObject.GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        // Float Range returns a value between the two bounds, so each element falls at 2.1 to 3.3
        // units per second.
        velocity = new Vector2(0, Random.Range(-2.1f, -3.3f));
    }

    public void Init(FallingElementType _fallingElementType) {
        // The spawn is reported from the argument before the field is set.
        GameManager.instance.FallingElementSpawned(_fallingElementType);

        fallingElementType = _fallingElementType;
        // Each sprite is looked up by name in the falling-elements atlas, so these strings must
        // match the atlas entries exactly as written.
        if(fallingElementType == FallingElementType.COIN)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("FallingCoin");
        }else if(fallingElementType == FallingElementType.SHIELD)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("FallingShield");
        } else if (fallingElementType == FallingElementType.SHIELD_LEFT)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("FallingShieldLeft");
        }
        else if (fallingElementType == FallingElementType.SHIELD_RIGHT)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("FallingShieldRight");
        }
        else if (fallingElementType == FallingElementType.MULTIBALL)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("FallingMultiball");
        }else if(fallingElementType == FallingElementType.MAGNET)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("FallingMagnet");
        }else if(fallingElementType== FallingElementType.BIGGER)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("fallingBigger");
        }else if(fallingElementType == FallingElementType.SMALLER)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("fallingSmaller");
        }
        else if(fallingElementType == FallingElementType.LIFE)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("fallingLife");
        }else if(fallingElementType == FallingElementType.FIREBALL)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("fallingFireball");
        }else if(fallingElementType == FallingElementType.ROCKET)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("fallingRocket");
        }else if(fallingElementType == FallingElementType.GIFT)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("FallingGift");
        }else if(fallingElementType == FallingElementType.FASTER)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("fallingFaster");
        }else if(fallingElementType == FallingElementType.SLOWER)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("fallingSlower");
        }else if(fallingElementType == FallingElementType.EXPLOSIVE)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("fallingExplosiveBall");
        }else if(fallingElementType == FallingElementType.REVERSE)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("fallingReverse");
        }else if(fallingElementType == FallingElementType.MEGA_COIN)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("FallingMegaCoin");
        }else if(fallingElementType == FallingElementType.BIGGER_BALL)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("FallingBiggerBall");
        }else if(fallingElementType == FallingElementType.TIME)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("FallingTime");
        }else if(fallingElementType == FallingElementType.HAMMER)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("FallingHammer");
        }else if(fallingElementType == FallingElementType.RAINBOW)
        {
            spriteRenderer.sprite = GameManager.instance.fallingElementsAtlas.GetSprite("FallingRainbow");
        }
        

    }

    public void Catch()
    {
        AudioManager.instance.FallingElementCatch();
        // The removal is reported first, before any effect that may itself spawn further elements.
        GameManager.instance.FallingElementRemoved(fallingElementType);
        if (fallingElementType == FallingElementType.COIN)
        {
            // Range over ints excludes the upper bound: if the upgrade manager's maximum is 6, a
            // coin gives 2 to 5.
            int amount = UnityEngine.Random.Range(2, GameManager.instance.upgradeManager.GetFallingCoinMaxAmount());
            GameManager.instance.CatchCoins(amount);
            // The floating "+amount" text comes from the pool manager and appears at the catch
            // point.
            GameManager.instance.poolManager.SpawnCoinCatchText(transform.position, "+"+ amount);
        }
        else if (fallingElementType == FallingElementType.SHIELD)
        {
            GameManager.instance.ActivateShieldBonus();
        }else  if (fallingElementType == FallingElementType.SHIELD_LEFT)
        {
            GameManager.instance.ActivateShieldLeftBonus();
        }
        else if (fallingElementType == FallingElementType.SHIELD_RIGHT)
        {
            GameManager.instance.ActivateShieldRightBonus();
        }
        else if (fallingElementType == FallingElementType.MULTIBALL)
        {
            GameManager.instance.ActivateMultiballBonus();
        }else if(fallingElementType == FallingElementType.MAGNET)
        {
            GameManager.instance.ActivateMagnetBonus();
        }else if(fallingElementType == FallingElementType.BIGGER)
        {
            GameManager.instance.ActivateBiggerPaddleBonus();
        }else if(fallingElementType == FallingElementType.SMALLER)
        {
            GameManager.instance.ActivateSmallerPaddleBonus();
        }else if(fallingElementType == FallingElementType.LIFE)
        {
            // LIFE and TIME are the only effects that receive the catch position.
            GameManager.instance.ActivateLifeBonus(transform.position);
        }else if(fallingElementType == FallingElementType.FIREBALL)
        {
            GameManager.instance.ActivateFireballBonus();
        }else if(fallingElementType == FallingElementType.ROCKET)
        {
            GameManager.instance.ActivateRocketBonus();
        }else if(fallingElementType == FallingElementType.GIFT)
        {
            GameManager.instance.GiftCatch();
        }else if(fallingElementType == FallingElementType.FASTER)
        {
            GameManager.instance.ActivateFasterBonus();
        }else if(fallingElementType == FallingElementType.SLOWER)
        {
            GameManager.instance.ActivateSlowerBonus();
        }else if(fallingElementType == FallingElementType.EXPLOSIVE)
        {
            GameManager.instance.ActivateExplosiveBonus();
        }else if(fallingElementType == FallingElementType.REVERSE)
        {
            GameManager.instance.ActivateReverseBonus();
        }else if(fallingElementType == FallingElementType.MEGA_COIN)
        {
           
            // Lays a row of coins at height 4.2, starting at x = -2.6 and stepping by 0.4 toward
            // 2.6. Each coin goes through CreateSelectedFallingElement, so none of the drop limits
            // in CreateFallingElement apply, and each is reported as spawned by its own Init.
            for (float i = -2.6f; i <= 2.6f; i+=0.4f)
            {
                GameManager.instance.fallingElementsManager.CreateSelectedFallingElement(new Vector3(i, 4.2f, 0f), FallingElementType.COIN);
            }


        }else if(fallingElementType == FallingElementType.BIGGER_BALL)
        {
            GameManager.instance.ActivateBiggerBallBonus();
        }else if(fallingElementType == FallingElementType.TIME)
        {
            GameManager.instance.ActivateFallingTimeBonus(transform.position);
        }else if(fallingElementType == FallingElementType.HAMMER)
        {
            GameManager.instance.ActivateFallingHammerBonus();
        }else if(fallingElementType == FallingElementType.RAINBOW)
        {
            GameManager.instance.ActivateFallingRainbowBonus();
        }

        // Destroy takes effect at the end of the frame, after every call above has run.
        Destroy(gameObject);
    }



    /// <summary>
    /// Runs on the physics step, so the fall speed does not depend on the frame rate.
    /// </summary>
    private void FixedUpdate() {
        if (GameManager.instance.playState == GameManager.PlayState.PAUSED)
        {
            return;
        }
        // For example, at a velocity of -3 and a fixed step of 0.02 s, the element drops 0.06
        // units per step.
        rb2D.MovePosition(rb2D.position + velocity * Time.fixedDeltaTime);
    }

    /// <summary>
    /// Leaving the camera view counts as a miss: the element is unregistered and destroyed without
    /// applying any effect.
    /// </summary>
    private void OnBecameInvisible() {
        GameManager.instance.FallingElementRemoved(fallingElementType);
        Destroy(gameObject);
    }

}
