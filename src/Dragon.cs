/*
 * Drives a flying enemy that crosses the play area sideways and turns into a falling coin or gift
 * when the ball strikes it. StartFlying picks a side at random, grows the sprite in and starts an
 * endless vertical bob. Update then pushes the dragon sideways on each unpaused frame until it
 * passes the far edge, where StartDisappear shrinks and destroys it. BallHit and StartDisappear
 * each guard themselves with a flag, so repeated calls have no further effect.
 */
using UnityEngine;
using DG.Tweening;
using Random = UnityEngine.Random;

public class Dragon : MonoBehaviour {

    public bool isFlying;
    public bool isDisappearing;
    private bool isHit;

    public enum FlyingDirection
    {
        RIGHT,
        LEFT
    }

    public FlyingDirection flyingDirection;

    public SpriteRenderer spriteRenderer;


    private void Start(){
    }

    public void BallHit()
    {
        // Destroy waits for the end of the frame, so a second hit in this frame drops nothing more.
        if (isHit)
        {
            return;
        }
        isHit = true;
        GameObject go = Instantiate(GameManager.instance.fallingElementPrefab, GameManager.instance.activeElementsContainer.transform);
        go.transform.position = gameObject.transform.position;
        // Range over ints excludes 100, so 30 of the 100 values (0 to 29) give a gift: a 30%
        // chance, against 70% for a coin.
        if (UnityEngine.Random.Range(0, 100) < 30)
        {
            go.GetComponent<FallingElement>().Init(FallingElement.FallingElementType.GIFT);
        }else
        {
            go.GetComponent<FallingElement>().Init(FallingElement.FallingElementType.COIN);
        }

        GameManager.instance.particleAnimationManager.PlayBreak(transform.position);

        Destroy(gameObject);
    }

    public void StartFlying()
    {
        // isFlying is never cleared in this class, so a dragon can be launched only once.
        if (isFlying) {
            return;
        }

        Vector3 startScale = transform.localScale;
        transform.localScale = Vector3.zero;
        transform.DOScale(startScale, 0.9f).SetEase(Ease.OutQuad);
        // Going right means starting at the left edge, x = -2.5, with the sprite unflipped; going
        // left starts at x = 2.5 with the sprite mirrored.
        if (Random.Range(0, 2) == 0)
        {
            flyingDirection = FlyingDirection.RIGHT;
            spriteRenderer.flipX = false;
            Vector3 startPosition = new Vector3(-2.5f, Random.Range(3.0f, -2.5f), 0);
            transform.position = startPosition;
        }else
        {
            flyingDirection = FlyingDirection.LEFT;
            spriteRenderer.flipX = true;
            Vector3 startPosition = new Vector3(2.5f, Random.Range(3.0f, -2.5f), 0);
            transform.position = startPosition;
        }

        
        
        isFlying = true;

        // DOMoveY drives only the y coordinate, so this endless swing of 0.7 units, taking 2
        // seconds each way, runs alongside the x drift that Update applies.
        transform.DOMoveY(transform.position.y + 0.7f, 2f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad);
        

    }

    private void Update() {
        if (GameManager.instance.playState == GameManager.PlayState.PAUSED)
        {
            return;
        }

        if (isFlying)
        {
            if (flyingDirection == FlyingDirection.RIGHT)
            {
                // At 0.4 units per second, the trip from -2.5 to past 2.4 covers 4.9 units and
                // takes about 12.3 seconds.
                transform.position += new Vector3(1f, 0, 0) * Time.deltaTime*0.4f;
                if (transform.position.x > 2.4f)
                {
                    StartDisappear();
                }
            }else
            {
                transform.position += new Vector3(-1f, 0, 0) * Time.deltaTime * 0.4f;
                if (transform.position.x <-2.4f)
                {
                    StartDisappear();
                }
            }
        }
    }

    void StartDisappear()
    {
        // Update keeps calling this on every frame once the edge is passed, so the flag lets the
        // shrink tween start only once.
        if (isDisappearing){
            return;
        }
        isDisappearing = true;
        transform.DOScale(0, 0.4f).SetEase(Ease.InQuad).OnComplete(()=> {
            Destroy(gameObject);
        });
    }

    private void OnBecameInvisible() {
    }

    void ResetPosition(){

    }


}
