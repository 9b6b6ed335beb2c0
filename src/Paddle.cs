/*
 * Moves the paddle sideways from finger drags reported by Lean Touch's OnFingerSet. It subscribes
 * in OnEnable and unsubscribes in OnDisable, so a disabled paddle gets no input. Movement is
 * inverted while GameManager's reverse bonus is active and is clamped between fixed x limits, each
 * narrowed by half the sprite width. Trigger contact with "FallingElement" objects catches them;
 * the bonus methods only switch particle effects on and off.
 */
using UnityEngine;

public class Paddle : MonoBehaviour
{
    public Boundary boundary;
    public float paddleSpeed;
    public ParticleSystem magnetBonusParticleSystem;
    public ParticleSystem reverseBonusParticleSystem;
    public SpriteRenderer spriteRenderer;

    private void Awake()
    {
        // Replaces any value set in the inspector with this object's own SpriteRenderer, whose
        // size drives the clamp.
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    void Start()
    {
    }
    
    protected virtual void OnEnable()
    {
        Lean.Touch.LeanTouch.OnFingerSet += FingerSet;
    }

    protected virtual void OnDisable()
    {
        Lean.Touch.LeanTouch.OnFingerSet -= FingerSet;
    }

    public void ActivateMagnetBonus()
    {
        magnetBonusParticleSystem.gameObject.SetActive(true);
        magnetBonusParticleSystem.Play(true);
    }
    
    public void DeactivateMagnetBonus()
    {
        magnetBonusParticleSystem.Stop();
        magnetBonusParticleSystem.gameObject.SetActive(false);
    }
    
    public void ActivateReverseBonus()
    {
        reverseBonusParticleSystem.gameObject.SetActive(true);
        reverseBonusParticleSystem.Play(true);
    }
    
    public void DeactivateReverseBonus()
    {
        reverseBonusParticleSystem.Stop();
        reverseBonusParticleSystem.gameObject.SetActive(false);
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        // Catches the element and plays the catch effect at its position.
        if (coll.gameObject.tag == "FallingElement")
        {
            coll.gameObject.GetComponent<FallingElement>().Catch();
            GameManager.instance.particleAnimationManager.PlayFallingItemCatch(coll.gameObject.transform.position);
        }
    }

    void FingerSet(Lean.Touch.LeanFinger finger)
    {
        // Drags are ignored while paused or after game over.
        if(GameManager.instance.playState == GameManager.PlayState.PAUSED || GameManager.instance.playState == GameManager.PlayState.GAME_OVER) return;
        
        Vector2 touchDelta = finger.ScaledDelta;

        if (finger.StartedOverGui)
        {

        }
        

        // The delta is the finger's move in this frame, so it is not scaled by the frame time again.
        float movementSpeedTempRatio = 0.8f / 60f;

        // Example: a ScaledDelta.x of 60 moves 60 × 0.8 / 60 = 0.8 units, or -0.8 with the reverse
        // bonus.
        if (GameManager.instance.isReverseBonusActive)
        {
            transform.Translate(-touchDelta.x * movementSpeedTempRatio, 0f, 0f);
        }
        else
        {
            transform.Translate(touchDelta.x * movementSpeedTempRatio, 0f, 0f);
        }
        
        // Example: with a sprite 1 unit wide, x is held between -2.46 and 2.5.
        float minX = -2.96f + spriteRenderer.size.x / 2f;
        float maxX = 3f - spriteRenderer.size.x / 2f;
        
        if(transform.position.x <= minX)
            transform.position = new Vector3(minX, transform.position.y, transform.position.z);
        if(transform.position.x >= maxX)
            transform.position = new Vector3(maxX, transform.position.y, transform.position.z);
    }

    void Update()
    {
    }
}
