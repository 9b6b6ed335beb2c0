/*
 * Plays one-shot particle effects at world positions. Bombs use two preassigned systems and switch
 * to the second when the first is still playing. Lightning, explosive and catch effects each reuse
 * one object, which is moved and restarted on every call. Break, butterfly and brick-hit effects
 * come from pools of child objects: the first inactive child is moved, activated and played. When
 * every child is active the call plays nothing, so children have to be deactivated after they
 * finish to become reusable.
 */
using UnityEngine;

public class ParticleAnimationManager : MonoBehaviour
{
    public GameObject bombGO;
    public ParticleSystem bombParticle;
    
    public GameObject bombGO2;
    public ParticleSystem bombParticle2;
    
    public GameObject explosiveBallParticleGO;
    public ParticleSystem explosiveBallParticleSystem;
    
    public GameObject fallingItemCatchParticleGO;
    public ParticleSystem fallingItemCatchParticleSystem;
    
    public GameObject breakParticlePoolParentGO;

    public GameObject lightningParticleGO;
    public ParticleSystem lightningParticleSystem;
    
    public GameObject butterflyDeathParticlePoolParentGO;
    public GameObject butterflyHitParticlePoolParentGO;
    public GameObject brickHitParticlePoolGO;

    public void PlayBomb(Vector3 _position)
    {
        // With both systems busy, a further call goes to the second one again, moved to the new
        // position.
        if (!bombParticle.isPlaying)
        {
            // Bomb, lightning and explosive effects sit 0.2 units below the given point and keep
            // its z.
            bombGO.transform.position = new Vector3(_position.x, _position.y - 0.2f, _position.z);
            bombParticle.Play(true);
        }
        else
        {
            bombGO2.transform.position = new Vector3(_position.x, _position.y - 0.2f, _position.z);
            bombParticle2.Play(true);
        }
    }
    
    public void PlayLightning(Vector3 _position)
    {
        lightningParticleGO.SetActive(true);
        lightningParticleGO.transform.position = new Vector3(_position.x, _position.y - 0.2f, _position.z);
        lightningParticleSystem.Play(true);
    }
    
    public void PlayFallingItemCatch(Vector3 _position)
    {
        fallingItemCatchParticleGO.SetActive(true);
        // The catch effect keeps x and y but forces z to 0.
        fallingItemCatchParticleGO.transform.position = new Vector3(_position.x, _position.y, 0);
        fallingItemCatchParticleSystem.Play(true);
    }
    
    public void PlayExplosive(Vector3 _position)
    {
        explosiveBallParticleGO.SetActive(true);
        explosiveBallParticleGO.transform.position = new Vector3(_position.x, _position.y - 0.2f, _position.z);
        explosiveBallParticleSystem.Play(true);
    }

    public void PlayBreak(Vector3 _position)
    {
        foreach (Transform child in breakParticlePoolParentGO.transform)
        {
            // A child counts as free only while inactive; break stops the search so one call uses
            // exactly one child.
            if (!child.gameObject.activeSelf)
            {
                child.transform.position = _position;
                
                child.gameObject.SetActive(true);
                child.GetComponent<ParticleSystem>().Play(true);
                break;
            }
        }
    }

    public void PlayButterflyDeath(Vector3 _position)
    {
        foreach (Transform child in butterflyDeathParticlePoolParentGO.transform)
        {
            if (!child.gameObject.activeSelf)
            {
                child.transform.position = _position;
                
                child.gameObject.SetActive(true);
                child.GetComponent<ParticleSystem>().Play(true);
                break;
            }
        }
    }
    
    public void PlayButterflyHit(Vector3 _position)
    {
        foreach (Transform child in butterflyHitParticlePoolParentGO.transform)
        {
            if (!child.gameObject.activeSelf)
            {
                child.transform.position = _position;
                
                child.gameObject.SetActive(true);
                child.GetComponent<ParticleSystem>().Play(true);
                break;
            }
        }
    }
    
    public void PlayBrickHit(Vector3 _position)
    {
        foreach (Transform child in brickHitParticlePoolGO.transform)
        {
            if (!child.gameObject.activeSelf)
            {
                child.transform.position = _position;
                
                child.gameObject.SetActive(true);
                child.GetComponent<ParticleSystem>().Play(true);
                break;
            }
        }
    }
}
