/*
 * Handles one hittable boss piece. It counts ball hits and sometimes drops a bad falling element.
 * When the level allows breaking and enough hits land, it reports its death to the boss manager,
 * plays a death effect and destroys itself.
 */
using DG.Tweening;
using UnityEngine;

public class BossElement : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;

    public Sprite[] sprites;

    private int hitCount = 0;

    // Start is called before the first frame update
    void Start()
    {

    }

    /// <summary>
    /// Sets the sorting order and picks a sprite; _spriteIndex must be a valid index into sprites.
    /// </summary>
    public void SetOrderInLayer(int _order, int _spriteIndex)
    {
        spriteRenderer.sortingOrder = _order;
        spriteRenderer.sprite = sprites[_spriteIndex];
    }

    public void BallHit()
    {
        hitCount++;
        // Random.Range(0, 100) returns 0 to 99, and only 61 to 99 drop an element, which is a 39
        // percent chance per hit.
        if (Random.Range(0, 100) > 60)
        {
            GameManager.instance.fallingElementsManager.CreateBadFallingElement(gameObject.transform.position);
        }
        if (GameManager.instance.currentLevelData.isBossElementBreakable)
        {
            if (hitCount >= GameManager.instance.currentLevelData.hitNeededForKill)
            {
                GameManager.instance.bossManager.ElementKilled(gameObject);
                GameManager.instance.particleAnimationManager.PlayButterflyDeath(transform.position);
                Destroy(gameObject);
            }
            else
            {
                GameManager.instance.particleAnimationManager.PlayButterflyHit(transform.position);
            }
        }
        else
        {
            GameManager.instance.particleAnimationManager.PlayButterflyHit(transform.position);
        }
    }

    /// <summary>
    /// Reports to the boss manager whenever the object is destroyed, and kills any DOTween tweens
    /// on this transform.
    /// </summary>
    void OnDestroy()
    {
        GameManager.instance.bossManager.ElementKilled(gameObject);
        transform.DOKill(false);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
